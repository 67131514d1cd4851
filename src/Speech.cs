/*
 * Speaks text through one synthesizer kept for the object's life, rereading volume, speed and
 * voice from the current settings before each utterance so that changes apply from the next call.
 */
using System;
using System.Linq;
using System.Speech.Synthesis;

namespace Splash
{
    /// <summary>
    /// Speaks text aloud, with the voice, volume and speed chosen in the settings
    /// </summary>
    public class Speech : IDisposable
    {
        private readonly SpeechSynthesizer m_Synthesizer = new SpeechSynthesizer();

        /// <summary>Speaks the text (without waiting), stopping anything still being spoken</summary>
        public void Speak(string text)
        {
            if (string.IsNullOrEmpty(text))
                return;
            ApplySettings();
            // Cancelling first means a new call interrupts earlier speech rather than queueing
            // behind it.
            m_Synthesizer.SpeakAsyncCancelAll();
            m_Synthesizer.SpeakAsync(text);
        }

        private void ApplySettings()
        {
            AppliedConfig config = Globals.Root.CurrentConfig;
            if (config == null)
                return;
            // Stored values are clamped to the synthesizer's ranges, volume 0 to 100 and rate -10
            // to 10; e.g. a stored speed of 15 becomes 10.
            m_Synthesizer.Volume = Math.Max(0, Math.Min(100, config.ReadInteger(Config.Speech_Volume, 100)));
            m_Synthesizer.Rate = Math.Max(-10, Math.Min(10, config.ReadInteger(Config.Speech_Speed, 0)));
            string voice = config.ReadString(Config.Speech_Voice);
            // The voice is selected only if it is installed; otherwise the voice already in use
            // stays.
            if (!string.IsNullOrEmpty(voice) && m_Synthesizer.GetInstalledVoices().Any(installed => installed.VoiceInfo.Name == voice))
                m_Synthesizer.SelectVoice(voice);
        }

        public void Dispose()
        {
            m_Synthesizer.Dispose();
        }
    }
}
