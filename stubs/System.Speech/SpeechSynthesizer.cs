// Stand-in for System.Speech.Synthesis.SpeechSynthesizer (System.Speech, absent from Mono): speaks through espeak-ng
// where it is installed, and otherwise says nothing.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace System.Speech.Synthesis {
	public class SpeechSynthesizer : IDisposable {
		/// <summary>
		/// The espeak-ng program, or null where it is not installed.
		/// </summary>
		private static readonly string g_Program = FindProgram();
		private static ReadOnlyCollection<InstalledVoice> g_Voices;

		private readonly object m_Lock = new object();
		/// <summary>
		/// Speaking queued by SpeakAsync; each part waits for the one before.
		/// </summary>
		private Task m_Queue = Task.FromResult(0);
		/// <summary>
		/// Raised by SpeakAsyncCancelAll, so that speaking queued before it is dropped.
		/// </summary>
		private int m_Generation;
		private Process m_Speaking;
		private VoiceInfo m_Voice;

		/// <summary>
		/// Speed from -10 (a third of normal) to 10 (three times normal).
		/// </summary>
		public int Rate { get; set; }
		/// <summary>
		/// Loudness from 0 to 100.
		/// </summary>
		public int Volume { get; set; } = 100;

		private static string FindProgram() {
			foreach (var folder in (Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator)) {
				if (folder.Length > 0 && File.Exists(Path.Combine(folder, "espeak-ng"))) {
					return Path.Combine(folder, "espeak-ng");
				}
			}
			return null;
		}

		/// <summary>
		/// The voices that espeak-ng offers (none where it is not installed).
		/// </summary>
		public ReadOnlyCollection<InstalledVoice> GetInstalledVoices() {
			if (g_Voices == null) {
				var voices = new List<InstalledVoice>();
				if (g_Program != null) {
					// Lines after the heading: priority, language, age/gender, name (spaces written as _), file, other languages
					var start = new ProcessStartInfo(g_Program, "--voices") { UseShellExecute = false, RedirectStandardOutput = true };
					using (var process = Process.Start(start)) {
						process.StandardOutput.ReadLine();
						string line;
						while ((line = process.StandardOutput.ReadLine()) != null) {
							var parts = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
							if (parts.Length >= 4) {
								voices.Add(new InstalledVoice(new VoiceInfo(parts[3].Replace('_', ' '), parts[1])));
							}
						}
						process.WaitForExit();
					}
				}
				g_Voices = voices.AsReadOnly();
			}
			return g_Voices;
		}

		/// <summary>
		/// Speaks with the installed, enabled voice of this name; fails with ArgumentException where there is none.
		/// </summary>
		public void SelectVoice(string name) {
			foreach (var voice in GetInstalledVoices()) {
				if (voice.Enabled && voice.VoiceInfo.Name == name) {
					m_Voice = voice.VoiceInfo;
					return;
				}
			}
			throw new ArgumentException("No enabled voice is installed with the name: " + name, nameof(name));
		}

		/// <summary>
		/// Speaks the text after anything already queued, without waiting.
		/// </summary>
		public void SpeakAsync(string text) {
			lock (m_Lock) {
				var generation = m_Generation;
				var arguments = "--stdin -a " + Math.Max(0, Math.Min(100, Volume)) + " -s " + (int) Math.Round(175 * Math.Pow(3, Math.Max(-10, Math.Min(10, Rate)) / 10.0));
				if (m_Voice != null) {
					arguments += " -v " + m_Voice.Language;
				}
				m_Queue = m_Queue.ContinueWith(previous => Speak(text, arguments, generation));
			}
		}

		private void Speak(string text, string arguments, int generation) {
			if (g_Program == null) {
				return;
			}
			Process process;
			lock (m_Lock) {
				if (generation != m_Generation) {
					return;
				}
				process = Process.Start(new ProcessStartInfo(g_Program, arguments) { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardError = true });
				m_Speaking = process;
			}
			using (process) {
				process.StandardInput.Write(text);
				process.StandardInput.Close();
				// Its complaints (such as a missing sound card) are not shown
				process.StandardError.ReadToEnd();
				process.WaitForExit();
				lock (m_Lock) {
					m_Speaking = null;
				}
			}
		}

		/// <summary>
		/// Stops what is being spoken and drops what is queued.
		/// </summary>
		public void SpeakAsyncCancelAll() {
			lock (m_Lock) {
				m_Generation++;
				try {
					m_Speaking?.Kill();
				} catch (InvalidOperationException) {
					// It had already finished
				} catch (ComponentModel.Win32Exception) {
					// It is finishing
				}
			}
		}

		public void Dispose() {
			SpeakAsyncCancelAll();
		}
	}

	public class InstalledVoice {
		public VoiceInfo VoiceInfo { get; }
		public bool Enabled { get; set; } = true;

		internal InstalledVoice(VoiceInfo voice) {
			VoiceInfo = voice;
		}
	}

	public class VoiceInfo {
		public string Name { get; }
		/// <summary>
		/// The espeak-ng language that selects this voice.
		/// </summary>
		internal readonly string Language;

		internal VoiceInfo(string name, string language) {
			Name = name;
			Language = language;
		}
	}
}
