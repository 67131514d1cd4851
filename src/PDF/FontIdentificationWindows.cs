/*
 * Keeps, for each installed font family and style, a record of character metrics, held in one
 * static dictionary shared by the whole process. EnsureCacheLoaded fills the dictionary once from
 * a cache file in the shared folder, then adds an empty entry for any installed family and style
 * not already present. GenerateMetrics fills in missing characters and marks the list dirty.
 * SaveCache writes the whole dictionary back only when it is dirty. Entries marked Unusable stay
 * in the cache.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

// ReSharper disable once CheckNamespace
namespace Splash.PDF
{
    internal class FontIdentificationWindows : FontIdentification, IComparable<FontIdentificationWindows>
    {
        // Authoritative list of available fonts
        public bool Unusable; // set permanently when unusable
        public float CachedDifference; // next to last match
        /// <summary>
        /// Null until EnsureCacheLoaded runs; keyed by family name and style.
        /// </summary>
        internal static Dictionary<FontID, FontIdentificationWindows> SystemFonts;
        /// <summary>
        /// Set whenever entries or metrics are added, and cleared by SaveCache.
        /// </summary>
        private static bool SystemListDirty;

        public FontIdentificationWindows(FontID id)
        {
            WindowsName = id.Name;
            WindowsStyle = id.Style;
        }

        /// <summary>
        /// Appends Unusable after the base fields; the reading constructor reads it last, in the
        /// same order.
        /// </summary>
        public override void Save(DataWriter writer)
        {
            base.Save(writer);
            writer.Write(Unusable);
        }

        public FontIdentificationWindows(DataReader reader)
        : base(reader)
        {
            Unusable = reader.ReadBoolean();
        }

        internal static void EnsureCacheLoaded()
        {
            // Runs only once; later calls return straight away even if fonts were installed in the
            // meantime.
            if (SystemFonts != null) // loaded already
                return;

            SystemFonts = new Dictionary<FontID, FontIdentificationWindows>();
            if (File.Exists(CacheFile))
            {
                using (DataReader cache = new DataReader(CacheFile, FileMarkers.CacheFont))
                {
                    // The cache starts with a font count, followed by that many serialized
                    // entries.
                    for (int iFont = cache.ReadInt32(); iFont > 0; iFont--)
                    {
                        FontIdentificationWindows system = new FontIdentificationWindows(cache);
                        SystemFonts.Add(system.ID, system);
                    }
                }
            }
            ScanSystemFonts();
        }

        /// <summary>
        /// Each family is entered in four styles; new entries carry no metrics until
        /// GenerateMetrics is called.
        /// </summary>
        private static void ScanSystemFonts()
        {
            FontStyle[] possibleStyles =
            {
                // We don't include unusable styles: Underline, Strikeout
                FontStyle.Regular,
                FontStyle.Bold,
                FontStyle.Italic,
                FontStyle.Bold | FontStyle.Italic,
            };
            List<FontFamily> installed = Splash.SystemFonts.CheckInstalledFonts();
            foreach (FontFamily family in installed)
            {
                foreach (FontStyle style in possibleStyles)
                {
                    FontID testID = new FontID(family.Name, style);
                    if (!SystemFonts.ContainsKey(testID))
                    {
                        SystemFonts.Add(testID, new FontIdentificationWindows(testID));
                        SystemListDirty = true;
                    }
                }
            }
        }

        private static string CacheFile => Path.Combine(Globals.Root.SharedFolder, "systemfontmetrics.cache");

        internal static void SaveCache()
        {
            if (!SystemListDirty)
                return;

            using (DataWriter cache = new DataWriter(CacheFile, FileMarkers.CacheFont))
            {
                // Unusable fonts go in cache now, plus metrics
                cache.Write(SystemFonts.Count());
                foreach (FontIdentificationWindows winFont in SystemFonts.Values)
                    winFont.Save(cache);
            }
            SystemListDirty = false;
        }

        // ReSharper disable once UnusedMember.Global
        public static char[] PreferredMetricChars()
        {
            // Algorithm to find characters included in a high proportion of Windows system fonts
            EnsureCacheLoaded();
            Dictionary<char, int> commonChars = new Dictionary<char, int>();
            int usableWindows = 0;
            foreach (FontIdentificationWindows fi in SystemFonts.Values)
            {
                if (fi.Unusable)
                    continue;

                usableWindows++;
                foreach (char c in fi.Metrics.Keys)
                {
                    if (commonChars.ContainsKey(c))
                        commonChars[c] += 1;
                    else
                        commonChars[c] = 1;
                }
            }
            int minAll = commonChars.Any() ? commonChars.Values.Max() : 0;
            int diffBuffer = usableWindows - minAll;
            // The threshold is the highest per-character count, less the shortfall from the number
            // of usable fonts (capped at 20), less 5. For example, with 100 usable fonts and a top
            // count of 90: 90 − 10 − 5 = 75. If fewer than 4 characters reach the threshold, it
            // drops by 20 each time until it is 0 or below, at which point every character
            // qualifies.
            int minimumOccurrences = minAll - Math.Min(diffBuffer, 20) - 5;
            while (minimumOccurrences > 0 && commonChars.Values.Count(v => v >= minimumOccurrences) < 4)
                minimumOccurrences -= 20;
            return commonChars
                .Where(pair => pair.Value >= minimumOccurrences)
                .Select(pair => pair.Key)
                .ToArray();
        }

        /// <summary>
        /// Uses a pixel-sized test font and measures only characters not measured yet. The list is
        /// marked dirty even when nothing new was added.
        /// </summary>
        public void GenerateMetrics(IEnumerable<char> chars)
        {
            using (Font testFont = new Font(WindowsName, METRICFONTSIZE, WindowsStyle, GraphicsUnit.Pixel))
            {
                foreach (char c in chars)
                    if (!Metrics.ContainsKey(c))
                        Metrics.Add(c, new CharacterMetrics(testFont, c));
            }
            SystemListDirty = true;
        }

        public override string ToString()
        {
            return WindowsName + " " + WindowsStyle;
        }

        /// <summary>
        /// Orders by family name first, then by style value.
        /// </summary>
        public int CompareTo(FontIdentificationWindows other)
        {
            int result = WindowsName.CompareTo(other.WindowsName);
            if (result == 0)
                result = WindowsStyle.CompareTo(other.WindowsStyle);
            return result;
        }

        public string StyleNameLocal
        {
            get
            {
                switch (WindowsStyle)
                {
                    case FontStyle.Regular:
                        return "";
                    case FontStyle.Bold:
                        return Strings.Item("Font_Bold");
                    case FontStyle.Italic:
                        return Strings.Item("Font_Italic");
                    case FontStyle.Bold | FontStyle.Italic:
                        return Strings.Item("Font_Bold") + "+" + Strings.Item("Font_Italic");
                }
                // Any other style combination falls back to the enum's own text.
                return WindowsStyle.ToString();
            }
        }

        public string FullName => WindowsName + " " + StyleNameLocal;
    }
}
