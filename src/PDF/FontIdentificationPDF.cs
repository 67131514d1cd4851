/*
 * Wraps one embedded document font so it can be compared with candidate installed fonts, and
 * remembers those comparisons across runs. Metrics are measured from a rendered Windows version of
 * the font for the chosen test characters. A difference score averages the per-character
 * differences over up to four characters that both fonts have. Known matches sit in a static
 * dictionary keyed by font name, which EnsureLoaded must fill before AddToList or SaveMatches use
 * it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using Splash.PDF.Fonts;

namespace Splash.PDF
{
    /// <summary>
    /// Identifies a PDF font and loads its associated metric object
    /// </summary>
    /// <remarks>A FontIdentificationPDF is created for each font in a PDF document, and then this may or may not be
    /// matched with a proposed windows font, here encapsulated in a FontIdentificationWINDOWS</remarks>
    public class FontIdentificationPDF : FontIdentification
    {
        public PDFFont PDF;
        private bool MetricsGenerated;
        public Qualities Quality;
        /// <summary>
        /// The numeric values are written to the cache as ints, so changing them alters the meaning
        /// of entries already saved.
        /// </summary>
        public enum Qualities
        {
            NotDone,
            NoMatch,
            OK = 5,
            AutoName = 8,
            Exact = 10
        }
        public List<string> Samples;

        public FontIdentificationPDF(PDFFont original)
        {
            PDF = original;
            PDFName = original.FontName;
            Samples = new List<string>();
        }

        public override void Save(DataWriter writer)
        {
            base.Save(writer);
            writer.Write((int)Quality);
            // The write order (base data, then Quality, then PDFName) must mirror the reading
            // constructor exactly.
            writer.WriteOptionalString(PDFName);
        }

        public FontIdentificationPDF(DataReader reader)
            : base(reader)
        {
            Quality = (Qualities)reader.ReadInt32();
            PDFName = reader.ReadOptionalString();
            MetricsGenerated = true;
        }


        internal void GenerateMetrics(IEnumerable<char> chars, PrivateFontCollection useFontCollection)
        {
            MetricsGenerated = true;
            // The font is rendered at size 80 and disposed once all characters are measured.
            using (var actFont = PDF.GetWindowsFont(useFontCollection, 80))
            {
                foreach (var ch in chars)
                {
                    var asc = PDF.FromUnicode(ch);
                    // Characters the font cannot map (FromUnicode gives 0) are skipped, and
                    // characters already measured are not added again, so repeated calls only add
                    // new entries; each entry is measured on the mapped code but keyed by the
                    // Unicode character.
                    if (!Metrics.ContainsKey(ch) && asc != 0)
                    {
                        Metrics.Add(ch, new CharacterMetrics(actFont, (char) asc));
                    }
                }
            }
        }

        /// <summary>
        /// Runs lazily as an iterator, so nothing happens until the result is enumerated. Only
        /// characters newly taken from the standard set are yielded. For example, with two mappable
        /// characters already selected, at most two standard characters are yielded.
        /// </summary>
        internal IEnumerable<char> SetTestChars(List<char> alreadySelected)
        {
            TestCharacters = new List<char>();
            foreach (var ch in alreadySelected)
            {
                if (TestCharacters.Count >= 4) break;
                if (PDF.FromUnicode(ch) != 0)
                    TestCharacters.Add(ch);
            }
            var src = FontIdentification.StandardTestCharacters;
            foreach (var ch in src)
            {
                if (TestCharacters.Count >= 4) break;
                if (alreadySelected.Contains(ch)) continue;
                if (PDF.FromUnicode(ch) != 0)
                {
                    TestCharacters.Add(ch);
                    yield return ch;
                }
            }
        }

        /// <summary>
        /// Averages over at most four characters present in both metric sets; for example,
        /// differences of 2 and 4 give 3.
        /// </summary>
        internal float DifferenceTo(FontIdentificationWindows other, IEnumerable<char> chars)
        {
            int used = 0;
            float sumOfDifference = 0;
            foreach (var ch in chars)
            {
                if (Metrics.ContainsKey(ch) && other.Metrics.ContainsKey(ch))
                {
                    ++used;
                    var difference = Metrics[ch].Difference(other.Metrics[ch]);
                    sumOfDifference += difference;
                    if (used >= 4) break;
                }
            }
            // With no shared character the result is MaxValue, so that candidate ranks as the
            // worst match.
            if (used < 1) return float.MaxValue;
            return sumOfDifference / used;
        }

        static private string CacheFile
        {
            get
            {
                return Path.Combine(Globals.Root.SharedFolder, "fontmatches.cache");
            }
        }

        internal static Dictionary<string, FontIdentificationPDF> SavedMatches;

        /// <summary>
        /// Finds or loads the previously saved PDF -> Windows Font associations
        /// </summary>
        internal static void EnsureLoaded()
        {
            // Loads only once per process; later calls keep the dictionary in memory.
            if (SavedMatches != null) return;
            SavedMatches = new Dictionary<string, FontIdentificationPDF>();
            if (File.Exists(CacheFile))
            {
                using (var reader = new DataReader(CacheFile, FileMarkers.FontIdentificationPDF))
                {
                    int c = reader.ReadInt32();
                    while (c-- > 0)
                    {
                        var fid = new FontIdentificationPDF(reader);
                        // Dictionary.Add throws if the file holds the same font name twice.
                        SavedMatches.Add(fid.PDFName, fid);
                    }

                }
            }
        }

        internal static void SaveMatches()
        {
            using (var writer =
    new DataWriter(CacheFile, FileMarkers.FontIdentificationPDF, -1))
            {
                writer.Write(SavedMatches.Count());
                foreach (var f in SavedMatches.Values)
                {
                    f.Save(writer);
                }
            } 
        }

        internal static void AddToList(FontIdentificationPDF add)
        {
            // The first stored match for a name is kept, and later ones for that name are ignored.
            if (!SavedMatches.ContainsKey(add.PDFName))
            {
                SavedMatches.Add(add.PDFName, add);
            }
        }
    }
}
