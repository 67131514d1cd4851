using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Splash.PDF.Fonts
{
    /// <summary>
    /// Base of the PDF font classes: the font dictionary with its descriptor, encoding and Unicode mapping, and the
    /// Windows font which draws it (an installed font, or the embedded font program loaded into a private collection)
    /// </summary>
    public abstract class PDFFont : PDFDictionary, IDisposable
    {
        /// <summary>
        /// Draw with an installed font of the same name rather than the embedded font program where that is possible
        /// </summary>
        public static bool UseWindowsFontsWherePossible = false;

        /// <summary>Size of the font used when measuring glyphs of a Windows font</summary>
        private const float MEASURESIZE = 1000;

        /// <summary>The font name (/BaseFont), without any subset prefix</summary>
        public string FontName { get; protected set; }

        /// <summary>The name under which the font was last selected from a resource dictionary</summary>
        public string ResourceName { get; internal set; }

        public FontDescriptor Descriptor { get; private set; }

        /// <summary>The embedded font program, or null</summary>
        protected byte[] EmbeddedData { get; private set; }

        /// <summary>Maps character codes to glyph names or CIDs</summary>
        public FontEncoding Encoding { get; protected set; }

        /// <summary>Bytes in each character code of a string shown in this font</summary>
        public int BytesPerChar { get; protected set; } = 1;

        /// <summary>The /ToUnicode mapping, or null</summary>
        protected StringEncoding m_ToUnicodeCMap;

        /// <summary>The font program loaded into Windows, or null when an installed font is used</summary>
        public TTF TTFData { get; private set; }

        /// <summary>The family drawing this font, once known</summary>
        protected FontFamily WindowsFont;

        /// <summary>True if WindowsFont is an installed font</summary>
        protected bool WindowsFontIsSystem;

        protected FontStyle UseFontStyle = FontStyle.Regular;

        /// <summary>True if an installed font is drawn in place of the font program, so strings are drawn as Unicode</summary>
        public bool UsingWindowsSubstitute { get; protected set; }

        private bool m_Prepared;
        private bool m_UnicodeChecked;
        private bool m_MeaningfulUnicode;
        private Dictionary<int, float> m_ProvidedWidths;
        private readonly Dictionary<char, float> m_MeasuredWidths = new Dictionary<char, float>();
        private PrivateFontCollection m_Collection;
        private IntPtr m_FontMemory = IntPtr.Zero;
        private static readonly Bitmap g_MeasureImage = new Bitmap(1, 1);

        protected PDFFont(Dictionary<string, Element> rawContent, Reader source) : base(source, rawContent)
        {
            FontName = GetSafeString("BaseFont");
        }

        /// <summary>
        /// Reads the font's descriptor, encoding and program; done once, before the font is used
        /// </summary>
        public void Prepare()
        {
            if (m_Prepared)
                return;
            m_Prepared = true;
            DoPrepare();
        }

        protected virtual void DoPrepare()
        {
            Descriptor = ActualiseField<FontDescriptor>("FontDescriptor", "FontDescriptor") ?? new FontDescriptor(Source, new Dictionary<string, Element>());
            Descriptor.Prepare();
            EmbeddedData = Descriptor.StreamData;
        }

        #region Unicode
        /// <summary>
        /// Loads the /ToUnicode mapping if there is one, and notes whether the mapping gives each code its own text
        /// </summary>
        protected void EnsureUnicodeCMap()
        {
            if (m_UnicodeChecked)
                return;
            m_UnicodeChecked = true;
            Prepare();
            if (m_ToUnicodeCMap == null && ContainsKey("ToUnicode"))
            {
                CMap map = (Contents["ToUnicode"] as ObjectReference)?.ForceToCMap();
                if (map != null)
                {
                    map.Prepare(CMap.Types.ToUnicode);
                    m_ToUnicodeCMap = map.Mapping as StringEncoding;
                }
            }
            if (m_ToUnicodeCMap != null)
            {
                int[] codes = m_ToUnicodeCMap.PossibleCharacterCodes();
                m_MeaningfulUnicode = codes.Select(code => m_ToUnicodeCMap.UnicodeFromCharCode(code)).Distinct().Count() == codes.Length;
            }
            else
                m_MeaningfulUnicode = BytesPerChar == 1;
        }

        /// <summary>
        /// True if the text of this font can be recovered as Unicode, each code giving different text
        /// </summary>
        public virtual bool HasMeaningfulUnicodeMapping
        {
            get
            {
                EnsureUnicodeCMap();
                return m_MeaningfulUnicode;
            }
        }

        /// <summary>
        /// The Unicode text of a string of character codes
        /// </summary>
        public string ToUnicode(string str)
        {
            EnsureUnicodeCMap();
            var result = new StringBuilder();
            for (int i = 0; i < str.Length; i += BytesPerChar)
            {
                int code = BytesPerChar == 2 && i + 1 < str.Length ? (str[i] << 8) + str[i + 1] : str[i];
                string mapped = m_ToUnicodeCMap?.UnicodeFromCharCode(code);
                if (!string.IsNullOrEmpty(mapped) && mapped[0] != '\0')
                    result.Append(mapped);
                else
                    result.Append(ToUnicode((char)code));
            }
            return result.ToString();
        }

        /// <summary>
        /// The Unicode character of a character code, through /ToUnicode, else the glyph name of the encoding; else the code itself
        /// </summary>
        public virtual char ToUnicode(char c)
        {
            EnsureUnicodeCMap();
            string mapped = m_ToUnicodeCMap?.UnicodeFromCharCode(c);
            if (!string.IsNullOrEmpty(mapped) && mapped[0] != '\0')
                return mapped[0];
            string name = (Encoding as NameEncoding)?.CharacterNameFromCode(c);
            if (name != null)
            {
                char unicode = FontEncoding.GlyphNameToUnicode(name);
                if (unicode != '\0')
                    return unicode;
            }
            return c;
        }

        /// <summary>
        /// The character code showing a Unicode character, or 0 if the font has none
        /// </summary>
        public char FromUnicode(char unicode)
        {
            EnsureUnicodeCMap();
            if (m_ToUnicodeCMap != null)
                return (char)m_ToUnicodeCMap.ReverseCodeFromUnicode(unicode.ToString());
            if (Encoding is NameEncoding names)
                return names.CharacterCodeFromName(FontEncoding.UnicodeToGlyphName(unicode));
            return unicode;
        }
        #endregion

        #region Drawing
        /// <summary>
        /// The string to draw with the Windows font for a string of character codes
        /// </summary>
        public virtual string RecodeStringForRender(string str)
        {
            if (UsingWindowsSubstitute)
                return ToUnicode(str);
            Dictionary<char, char> remap = TTFData?.RemapForRender;
            if (remap == null)
                return str;
            return new string(str.Select(c => remap.TryGetValue(c, out char to) ? to : c).ToArray());
        }

        /// <summary>
        /// Makes the Windows font family for this font: the installed font where one is used, otherwise the font
        /// program is loaded into the given collection
        /// </summary>
        /// <returns>True if WindowsFont is available</returns>
        protected internal virtual bool EnsureFontFamily(PrivateFontCollection colToUse)
        {
            Prepare();
            if (WindowsFont != null && (WindowsFontIsSystem || colToUse == m_Collection))
                return true;
            if (colToUse == null)
                return false;
            if (m_FontMemory == IntPtr.Zero)
            {
                // Family names are limited to 31 characters
                string name = "PDF" + Guid.NewGuid().ToString("N").Substring(0, 20);
                TTFData = CreateWindowsCompatibleTTF(Encoding as NameEncoding, name, this);
                if (TTFData == null)
                    return false;
                byte[] data = TTFData.WriteToMemory();
                // GDI+ reads the font from this memory for as long as the collection is used, so it is kept until the font is disposed
                m_FontMemory = Marshal.AllocCoTaskMem(data.Length);
                Marshal.Copy(data, 0, m_FontMemory, data.Length);
                m_FontMemoryLength = data.Length;
                m_FontFamilyName = name;
            }
            string[] before = colToUse.Families.Select(family => family.Name).ToArray();
            colToUse.AddMemoryFont(m_FontMemory, m_FontMemoryLength);
            m_Collection = colToUse;
            // Some font systems name the family from the font's other name records, so failing our name it is the family just added
            WindowsFont = colToUse.Families.FirstOrDefault(family => family.Name == m_FontFamilyName)
                ?? colToUse.Families.FirstOrDefault(family => !before.Contains(family.Name));
            UseFontStyle = FontStyle.Regular;
            return WindowsFont != null;
        }

        private int m_FontMemoryLength;
        private string m_FontFamilyName;

        /// <summary>
        /// Converts the font program into a TrueType/OpenType font which Windows can load, named as given
        /// </summary>
        protected abstract TTF CreateWindowsCompatibleTTF(NameEncoding PDFEncoding, string nameToUse, PDFFont PDFContainer);

        /// <summary>
        /// A font for drawing the result of RecodeStringForRender, or null if there is none
        /// </summary>
        public virtual Font GetWindowsFont(PrivateFontCollection colToUse, float pixelSize)
        {
            if (!EnsureFontFamily(colToUse) || WindowsFont == null)
                return null;
            return new Font(WindowsFont, pixelSize, AvailableStyle, GraphicsUnit.Pixel);
        }

        private FontStyle AvailableStyle => new[] { UseFontStyle, FontStyle.Regular, FontStyle.Italic, FontStyle.Bold, FontStyle.Bold | FontStyle.Italic }.FirstOrDefault(WindowsFont.IsStyleAvailable);

        /// <summary>
        /// Finds an installed font family by name, ignoring spaces and case, or null
        /// </summary>
        public static FontFamily FindWindowsFamily(string name)
        {
            string wanted = name.Replace(" ", "");
            using (var installed = new InstalledFontCollection())
            {
                FontFamily found = installed.Families.FirstOrDefault(family => string.Equals(family.Name.Replace(" ", ""), wanted, StringComparison.OrdinalIgnoreCase));
                return found == null ? null : new FontFamily(found.Name);
            }
        }

        public virtual float GetEmHeight()
        {
            return FamilyMetric(family => family.GetEmHeight(AvailableStyle), 1000);
        }

        public virtual float GetCellAscent()
        {
            return FamilyMetric(family => family.GetCellAscent(AvailableStyle), Descriptor?.GetFloat("Ascent", 800) ?? 800);
        }

        public virtual float GetCellDescent()
        {
            return FamilyMetric(family => family.GetCellDescent(AvailableStyle), -(Descriptor?.GetFloat("Descent", -200) ?? -200));
        }

        /// <summary>
        /// A metric of the Windows font, else (with no font, or one which cannot report its metrics, as a font loaded from
        /// memory under Mono) the descriptor's value, in thousandths of an em
        /// </summary>
        private float FamilyMetric(Func<FontFamily, int> metric, float fromDescriptor)
        {
            if (WindowsFont != null)
            {
                try
                {
                    if (metric(WindowsFont) > 0 && WindowsFont.GetEmHeight(AvailableStyle) > 0)
                        return metric(WindowsFont);
                }
                catch (ArgumentException)
                {
                }
            }
            return fromDescriptor;
        }
        #endregion

        #region Widths
        /// <summary>
        /// Calls the function with each character code and width (in thousandths of the font size) given in the PDF
        /// </summary>
        public virtual void IterateProvidedWidths(Action<int, float> function)
        {
        }

        /// <summary>
        /// The advance of a string, as a proportion of the font size
        /// </summary>
        public virtual float GetStringWidth(string str)
        {
            return str.Sum(c => GetStringWidth(c));
        }

        /// <summary>
        /// The advance of a character, as a proportion of the font size: the width given in the PDF, else the width
        /// measured from the Windows font, else the font's missing or default width
        /// </summary>
        public virtual float GetStringWidth(char c)
        {
            if (m_ProvidedWidths == null)
            {
                Prepare();
                m_ProvidedWidths = new Dictionary<int, float>();
                IterateProvidedWidths((code, width) => m_ProvidedWidths[code] = width);
            }
            if (m_ProvidedWidths.TryGetValue(c, out float provided))
                return provided / 1000;
            if (m_ProvidedWidths.Count == 0 && (WindowsFont != null || EnsureFontFamily(null)))
            {
                if (!m_MeasuredWidths.TryGetValue(c, out float measured))
                {
                    using (var font = new Font(WindowsFont, MEASURESIZE, AvailableStyle, GraphicsUnit.Pixel))
                    using (var format = new StringFormat(StringFormat.GenericTypographic))
                    using (var graphics = System.Drawing.Graphics.FromImage(g_MeasureImage))
                    {
                        format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
                        measured = graphics.MeasureString(ToUnicode(c).ToString(), font, PointF.Empty, format).Width / MEASURESIZE;
                    }
                    m_MeasuredWidths.Add(c, measured);
                }
                return measured;
            }
            float missing = this is CIDDescendantFont ? GetFloat("DW", 1000) : Descriptor?.MissingWidth ?? 0;
            return missing / 1000;
        }
        #endregion

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (m_FontMemory != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(m_FontMemory);
                m_FontMemory = IntPtr.Zero;
            }
        }
    }
}
