/*
 * Builds a cached list of the installed font families on first use, keeping only those a Font can
 * be created from. Three structures share one index, a name list, a name-to-index map and a family
 * list, so a face can be found by name or position. Name and CreateFont don't fill the cache, so
 * CheckInstalledFonts, IndexOfFontFace or FontFaceFromIndex must run before them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
// ReSharper disable LocalizableElement

namespace Splash
{
    public static class SystemFonts
    {
        // Support for reading installed fonts looked up by index (for tree view, or performance)
        internal static List<FontFamily> CheckInstalledFonts()
        {
            // The cache counts as filled once any name is stored; if no font loaded, the next call
            // scans again.
            if (g_Names.Count > 0)
                return g_Families; // Parallel array needed for direct index access

            using (var installed = new InstalledFontCollection())
            foreach (var candidate in installed.Families)
            {
                // Under Mono a family can be listed more than once; the first is kept.
                if (g_NameLookup.ContainsKey(candidate.Name)) continue;
                Font f;
                try
                {
                    // Creating a small regular font tests whether the family can be used; families
                    // that throw are skipped, and the test font is disposed once the family is
                    // recorded.
                    f = new Font(candidate.Name, 10, FontStyle.Regular);
                }
                catch (Exception)
                {
                    f = null;
                }

                if (f == null) continue;

                // The index stored here equals the position in g_Names and g_Families, which keeps
                // the three aligned.
                g_NameLookup.Add(candidate.Name, g_Names.Count);
                g_Names.Add(candidate.Name);
                g_Families.Add(candidate);
                f.Dispose();
            }
            return g_Families;
        }
        private static readonly List<string> g_Names = new List<string>();
        
        private static readonly Dictionary<string, int> g_NameLookup = new Dictionary<string, int>();
        private static readonly List<FontFamily> g_Families = new List<FontFamily>();

        public static int IndexOfFontFace(string font)
        {
            CheckInstalledFonts();
            // The lookup is case-sensitive, so "arial" gives -1 when the installed name is
            // "Arial".
            return g_NameLookup.ContainsKey(font) ? g_NameLookup[font] : -1;
        }

        public static string FontFaceFromIndex(int index)
        {
            CheckInstalledFonts();
            // An index outside the list gives "" and not an exception.
            return index >= 0 && index < g_Names.Count ? g_Names[index] : "";
        }

        public static int Count => g_Names.Count;

        public static string Name(int index)
        {
            // Throws for an index outside the list, and also while the cache is still empty.
            return g_Names[index];
        }

        public static Font CreateFont(int index, float size, FontStyle style)
        {
            // Uses the same index as Name, so both must come from the same filled cache.
            return new Font(g_Families[index], size, style);
        }
    }
}
