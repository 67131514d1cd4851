// Stand-in for the fonts of Siberix.Graphics (the Siberix PDF library): fonts read from TrueType files, through PDFsharp.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Fonts;

namespace Siberix.Graphics {
	/// <summary>
	/// A font read from a TrueType file, at a size.
	/// </summary>
	public class Font {
		internal readonly XFont Value;

		static Font() {
			if (GlobalFontSettings.FontResolver == null) {
				GlobalFontSettings.FontResolver = new FileFontResolver();
			}
		}

		/// <summary>
		/// Fails when the file cannot be read as a TrueType font.
		/// </summary>
		public Font(string fontFile, float size) {
			// The file's full path is the family name by which PDFsharp asks for it
			Value = new XFont(Path.GetFullPath(fontFile), size);
		}

		/// <summary>
		/// Hands PDFsharp the fonts, each named by its file's path.
		/// </summary>
		private class FileFontResolver : IFontResolver {
			public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic) {
				if (!File.Exists(familyName)) {
					return null;
				}
				// The file gives one face; other styles are simulated
				return new FontResolverInfo(familyName, isBold, isItalic);
			}

			public byte[] GetFont(string faceName) {
				return File.ReadAllBytes(faceName);
			}
		}
	}
}

namespace Siberix.Graphics.Fonts {
	/// <summary>
	/// Arial, or what the machine has in its place.
	/// </summary>
	public class Arial : Font {
		private static string g_File;

		public Arial(float size) : base(FontFile, size) {
		}

		/// <summary>
		/// The Arial file in the system fonts folder, else the file that fontconfig gives for Arial, else the first TrueType file found.
		/// </summary>
		private static string FontFile {
			get {
				if (g_File == null) {
					g_File = FindFile();
				}
				return g_File;
			}
		}

		private static string FindFile() {
			var fonts = Environment.GetFolderPath(Environment.SpecialFolder.Fonts);
			if (!string.IsNullOrEmpty(fonts) && System.IO.File.Exists(Path.Combine(fonts, "arial.ttf"))) {
				return Path.Combine(fonts, "arial.ttf");
			}
			try {
				var start = new ProcessStartInfo("fc-match", "-f %{file} Arial:fontformat=TrueType") { UseShellExecute = false, RedirectStandardOutput = true };
				using (var process = Process.Start(start)) {
					var file = process.StandardOutput.ReadToEnd().Trim();
					process.WaitForExit();
					if (System.IO.File.Exists(file)) {
						return file;
					}
				}
			} catch (Exception) {
				// No fontconfig: look through the font folders instead
			}
			var folders = new List<string> { fonts, "/usr/share/fonts", "/usr/local/share/fonts", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".fonts") };
			foreach (var folder in folders) {
				if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder)) {
					foreach (var file in Directory.EnumerateFiles(folder, "*.ttf", SearchOption.AllDirectories)) {
						return file;
					}
				}
			}
			throw new FileNotFoundException("No TrueType font file found for Arial");
		}
	}
}
