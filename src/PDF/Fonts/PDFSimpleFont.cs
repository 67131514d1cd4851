using System;
using System.Drawing;
using System.Drawing.Text;

namespace Splash.PDF.Fonts
{
  public abstract class PDFSimpleFont : PDFFont
  {
    internal int FirstChar { get; }
    internal int LastChar { get; }

    internal float[] Widths { get; private set; }

    public readonly string SubsetCode;

    protected PDFSimpleFont(System.Collections.Generic.Dictionary<string, Element> rawContent, Reader source) : base(rawContent, source)
    {
      if (Contents.ContainsKey("FirstChar"))
        FirstChar = (int)Contents["FirstChar"].ReadNumber();
      if (Contents.ContainsKey("LastChar"))
        LastChar = (int)Contents["LastChar"].ReadNumber();

      if (FontName.Length > 7 && FontName[6] == '+')
      {
        SubsetCode = FontName.Substring(0, 6 );
        FontName = FontName.Substring(7);
      }
    }

    /// <summary>
    /// Same as /basename but with a subset code instead.
    /// </summary>
    protected string OriginalFontName
    {
      get
      {
        return !String.IsNullOrEmpty(SubsetCode) ? SubsetCode + "+" + FontName : FontName;
      }
    }

    protected override void DoPrepare()
    {
      if (Descriptor != null)
        return;
      base.DoPrepare();

      if (ContainsKey("Widths"))
        Widths = ((PDFArray)Contents["Widths"].Actualise()).ToFloatArray();

      if (Contents.ContainsKey("Encoding"))
      {
        Encoding = NameEncoding.GetEncodingFromPDF(Contents["Encoding"]);
      }

      var encryptedData = Descriptor.StreamData;

      //We are adding 2 rules to the standard embedded font extraction.
      // 1) If there is a family name and any of the 'standard 14' fonts, use that instead
      // 2) if there is no embedded font at all use Windows substitute instead AND we may not have embedded substitutes!
      if ((PDFFont.UseWindowsFontsWherePossible && !WindowsSubWillFail) || encryptedData == null)
      {
        var parts = FontName.Split(new char[] { ',', '-' }, 2);
        var styleDeduced = DeduceStyle(parts);
        string mainPart = parts[0];

        //Fix: Deal with the suffixes that it turns out can be suffixed on to windows font names
        //e.g. TimesNewRomansPS produced by Acrobat.  Who knows why!
        //This crude remover is particularly inefficient if the string is already valid!
        var genericFontFamily = Splash.PDF.Fonts.PDFFont.FindWindowsFamily(mainPart);
        if (genericFontFamily == null && encryptedData == null && mainPart.EndsWith("MT"))
          genericFontFamily = PDFFont.FindWindowsFamily(mainPart.Substring(0, mainPart.Length - 2));

        if (genericFontFamily == null && encryptedData == null && mainPart.EndsWith("PSMT"))
          genericFontFamily = PDFFont.FindWindowsFamily(mainPart.Substring(0, mainPart.Length - 4));

        if (genericFontFamily == null && encryptedData == null && mainPart.EndsWith("PS"))
          genericFontFamily = PDFFont.FindWindowsFamily(mainPart.Substring(0, mainPart.Length - 2));

        if (genericFontFamily == null && encryptedData == null)
        {
          switch (mainPart)
          {
            case "Times":
              // we need to rename Times back to TimesNewRoman
              genericFontFamily = PDFFont.FindWindowsFamily("TimesNewRoman");
              break;
            case "Courier":
            case "CourierStd":
              genericFontFamily = PDFFont.FindWindowsFamily("Courier New");
              break;
            case "Helvetica":
              genericFontFamily = PDFFont.FindWindowsFamily("HelvLight");

              //if not default to nearest normal font
              if (genericFontFamily == null)
                genericFontFamily = PDFFont.FindWindowsFamily("Arial");

              break;
          }
        }

        if (genericFontFamily == null && encryptedData == null)
        {
          Globals.NonFatalOperationalError("Cannot find system font: " + mainPart + " using generic instead", true);
          genericFontFamily = FontFamily.GenericSansSerif;
        }

        // 1) If there is a name of any sort, this can be determined as 'resolved'
        // because the final ResolveName will translate to a PostScript family name (GenericFamilyName)
        // and this will be used as the system font.
        // e.g. 4JKXYHRV+Times-Roman     241.63 | fallback: TimesNewRoman
        if (genericFontFamily != null)
        {

          if (styleDeduced==null && encryptedData != null)
          {
            WindowsFont = null;
          }
          else
          {
            WindowsFont = genericFontFamily;
            WindowsFontIsSystem = true;
            UseFontStyle = styleDeduced.GetValueOrDefault();
          }

          if (WindowsFont != null)
            UsingWindowsSubstitute = true;
        }
      }
    }

    /// <summary>
    ///  Some few PDFs contain fonts that we cannot replace with ANY Windows substitute.
    /// </summary>
    private bool WindowsSubWillFail
    {
      get
      {
        //e.g. SR24453_1-s2.0-S0277379112001055-main.pdf Pagination subset
        //[ 300 ( , ) 457 ( - ) 618 ( 3 ) 857 ( 0 ) 1140 ( ) ] TJ
        if (FontName.Contains("Symbol")) //WMCI-4-Mathematics_of_Computation.pdf
          return true;

        //The entire char set is confined within one character!
        if (FirstChar == 33 && LastChar == 33)
          return true;

        EnsureUnicodeCMap();
        if (m_ToUnicodeCMap?.ContainsInvalidOutputs() ?? false)
          return true;

        return false;
      }
    }

    private FontStyle? DeduceStyle(string[] parts)
    {
      FontStyle? styleDeduced = FontStyle.Regular;

      //first: from the name itself:
      if (parts.Length == 2)
      {
        switch (parts[1])
        {
          case "Regular":
            break;

          //BoldMT revealed via product.pdf  (subset) QAU894+BoldMT
          //".ArialBoldMT"
          case "Bold":
          case "BoldMT":
            styleDeduced = FontStyle.Bold;
            break;

          case "Italic":
            styleDeduced = FontStyle.Italic;
            break;

          case "BoldItalic":
            styleDeduced = FontStyle.Bold | FontStyle.Italic;
            break;

          default:
            styleDeduced = null;
            //good place to break for debugging
            break;
        }
      }

      // /FontWeight, /ItalicAngle
      // Things look a little messy at the moment because I am trying to remain
      // backwards compatible with the implementation after parts are extracted from the
      // name itself .. this really needs to be cleaned after testing!!!
      const string nameOfItalicAngle = "ItalicAngle";
      const string nameOfFontWeight = "FontWeight";

      //Promote the FontStyle deduced from 'Descriptor'
      if (!styleDeduced.HasValue && Descriptor.ContainsKey(nameOfFontWeight) && Descriptor.ContainsKey(nameOfItalicAngle))
      {
        styleDeduced = FontStyle.Regular;

        if (Descriptor.GetFloat(nameOfItalicAngle) != 0)
          styleDeduced |= FontStyle.Italic;

        //OK, this is about the threshold? Maybe a bit higher?
        if (Descriptor.GetFloat(nameOfFontWeight) >= 600)
          styleDeduced |= FontStyle.Bold;
      }

      return styleDeduced;
    }
    
    public override float GetStringWidth(string str)
    {
      //UseWinFonts sometimes needs Widths
      if (TTFData != null && TTFData.WidthMismatch && Widths != null && Descriptor.MissingWidth > 0)
      {
        float result = 0;
        foreach (char c in str)
        {
          if (c < FirstChar || c > LastChar)
            result += Descriptor.MissingWidth;
          else
            result += Widths[c - FirstChar];
        }
        return result / TTFData.UnitsPerEm;
      }
      else
        return base.GetStringWidth(str);
    }

    public override float GetStringWidth(char c)
    {
      //UseWinFonts sometimes needs Widths
      if (TTFData != null && TTFData.WidthMismatch && Widths != null && Descriptor.MissingWidth > 0)
      {
        if (c < FirstChar || c > LastChar)
          return (float)Descriptor.MissingWidth / TTFData.UnitsPerEm;
        else
          return Widths[c - FirstChar] / TTFData.UnitsPerEm;
      }
      else
        return base.GetStringWidth(c);
    }

    public override void IterateProvidedWidths(Action<int, float> function)
    {
      if (Widths == null)
        return; //e.g. in-built PDF font, the database already has the correct widths!
      for (int i = FirstChar; i <= LastChar; i++)
        function.Invoke( i, Widths[i-FirstChar]);
    }
  }
}
