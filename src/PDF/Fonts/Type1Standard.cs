/*
 * Stands in for the standard 14 PDF fonts, which carry no embedded data. The constructor maps each
 * standard name to an installed family and a FontStyle, and rejects any other name. Rendering then
 * uses that system font: EnsureFontFamily loads the family on demand, and, for Helvetica variants
 * only, falls back to a bundled font file when the family cannot be created. Strings are passed to
 * the renderer through ToUnicode. Building a TTF is refused.
 */
using System;
using Splash.Equations;
using System.Drawing;
using System.Drawing.Text;

namespace Splash.PDF.Fonts
{
  //Recorded font names:
  //TimesNewRomanPSMT
  //TimesNewRomanPS-BoldMT
  //TimesNewRomanPS-ItalicMT
  //TimesNewRomanPS-BoldItalicMT

  public class Type1Standard : PDFFont
  {
    //Guarantee to provide a different font from this one:
    readonly string FamilyName;

    /// <summary>
    /// Name of the font file supplied with the program, used when the
    /// family is not installed on the system.
    /// </summary>
    string AltFile;

    /// <summary>
    /// FontName must already hold one of the standard 14 names when the base constructor returns.
    /// Otherwise construction throws. Any style not set here keeps UseFontStyle's existing value.
    /// </summary>
    public Type1Standard(System.Collections.Generic.Dictionary<string, Element> rawContent, Reader source) : base(rawContent, source)
    {
      switch (FontName)
      {
        case "Times-Roman":
          FamilyName = "Times New Roman";
          break;
        case "Times-Bold":
          FamilyName = "Times New Roman";
          UseFontStyle = FontStyle.Bold;
          break;
        case "Times-Italic":
          FamilyName = "Times New Roman";
          UseFontStyle = FontStyle.Italic;
          break;
        case "Times-BoldItalic":
          FamilyName = "Times New Roman";
          UseFontStyle = FontStyle.Bold | FontStyle.Italic;
          break;
        case "Helvetica":
          //Shows up as a legacy
          FamilyName = "HelvLight";
          // Only the Helvetica variants set AltFile, so only they have a fallback when the system
          // family is missing.
          AltFile = "HL";
          break;
        case "Helvetica-Bold":
          FamilyName = "HelvLight";
          AltFile = "HL";
          UseFontStyle = FontStyle.Bold;
          break;
        case "Helvetica-Oblique":
          FamilyName = "HelvLight";
          AltFile = "HL";
          UseFontStyle = FontStyle.Italic;
          break;
        case "Helvetica-BoldOblique":
          FamilyName = "HelvLight";
          AltFile = "HL";
          UseFontStyle = FontStyle.Bold | FontStyle.Italic;
          break;
        case "Courier":
          FamilyName = "Courier New";
          break;
        case "Courier-Bold":
          FamilyName = "Courier New";
          UseFontStyle = FontStyle.Bold;
          break;
        case "Courier-Oblique":
          FamilyName = "Courier New";
          UseFontStyle = FontStyle.Italic;
          break;
        case "Courier-BoldOblique":
          FamilyName = "Courier New";
          UseFontStyle = FontStyle.Bold | FontStyle.Italic;
          break;
        case "Symbol":
          FamilyName = "Symbol";
          break;
        case "ZapfDingbats":
          FamilyName = "Wingdings";
          break;
        default:
          throw new Exception("Unknown standard 14 font name:" + FontName);
      }
    }

    protected override void DoPrepare()
    {
      base.DoPrepare();

      if (Contents.ContainsKey("Encoding"))
      {
        Encoding = NameEncoding.GetEncodingFromPDF(Contents["Encoding"]);
      }
    }

    /// <summary>
    /// EnsureFontFamily runs first so WindowsFont is set before the Font is built. The size is in
    /// pixels, not points.
    /// </summary>
    public override Font GetWindowsFont(PrivateFontCollection colToUse, float pixelSize)
    {
      EnsureFontFamily(null);
      return new Font( WindowsFont, pixelSize, UseFontStyle, GraphicsUnit.Pixel);
    }

    public override float GetCellAscent()
    {
      // Reads WindowsFont directly, so GetWindowsFont or EnsureFontFamily must have run first.
      return WindowsFont.GetCellAscent(UseFontStyle);
    }

    public override float GetEmHeight()
    {
      return WindowsFont.GetEmHeight(UseFontStyle);
    }

    public override string RecodeStringForRender(string str)
    {
      return ToUnicode(str);
    }

    /// <summary>
    /// The font family is owned here and released on dispose. Nulling it lets a later
    /// EnsureFontFamily call create it again.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);
      if ( disposing )
      {
        WindowsFont?.Dispose();
        WindowsFont = null;
      }
    }

    /// <summary>
    /// Not applicable to Type1 Standard fonts
    /// </summary>
    protected override TTF CreateWindowsCompatibleTTF(NameEncoding PDFEncoding, string nameToUse, PDFFont PDFContainer)
    {
      throw new InvalidOperationException("CreateWindowsCompatibleTTF on Standard1 font");
    }

    //we have to override this because it can fail in use on e.g. Windows 10, TimesNewRoman
    //and we need to substitute HL from our own font.
    protected internal override bool EnsureFontFamily(PrivateFontCollection colToUse)
    {
      if (WindowsFont != null)
        return true;

      // Creating a FontFamily for a name that is not installed throws, and this is what triggers
      // the fallback.
      try
      {
        WindowsFont = new FontFamily(FamilyName);
      }
      catch
      {
        if (AltFile != null)
        {
          try
          {
            // Loads the bundled file named by AltFile and builds a family from its bytes. A
            // failure here is swallowed so the check below reports it.
            WindowsFont = Equation.FontFromBytes(Licence.Encryption.GetEncryptedFile(AltFile));
          }
          catch
          {
            //continue to the next condition
          }
        }
      }

      // Reached with no family when the system font is missing and there is no AltFile, or the
      // fallback failed. Courier, Times, Symbol and ZapfDingbats have no fallback.
      if (WindowsFont == null)
        throw new Exception("Font not available: " + FontName);

      return true;
    }
  }
}
