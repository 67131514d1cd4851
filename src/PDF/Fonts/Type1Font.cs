using System.Linq;

namespace Splash.PDF.Fonts
{
  public class Type1Font : PDFSimpleFont
  {
    private bool Compact;

    //Basic information about the font, as passed in its embedded data
    private CFFProgram CFFData;

    //ditto in the original format
    private OriginalType1 Type1FontProgram;


    public Type1Font(System.Collections.Generic.Dictionary<string, Element> rawContent, Reader source) : base(rawContent, source)
    {
    }

    protected override void DoPrepare()
    {
      base.DoPrepare();

      if (Descriptor.ContainsKey("FontFile3"))
        Compact = true;

      if (Compact) //Unlikely to be all that common
      {
        CFFData = new CFFProgram(EmbeddedData);
        CFFData.Parse();
      }
      else
      {
        //Only loaded once
        if (Descriptor.ContainsKey("FontFile"))
        {
          Type1FontProgram = new OriginalType1( (PDFStream)Descriptor["FontFile"].Actualise());
          Type1FontProgram.Parse();
          CFFData = (CFFProgram)Type1FontProgram.CreateCFF();
        }
      }
    }

    protected override TTF CreateWindowsCompatibleTTF(NameEncoding PDFEncoding, string nameToUse, PDFFont PDFContainer)
    {
      //Since encoding vectors won't change, so long as we use a CFF based Type1 font, one CFF file
      //can be used for all cases ever.

      if (PDFEncoding == null && !CFFData.HasCustomEncoding)
      {
        //Grab the encoding out of the original Type1Font, it will be drawn afterwards.
        PDFEncoding = Type1FontProgram?.MakeEncoding() ?? NameEncoding.GetEncodingFromPDF(PDFDictionary.CreateObject(new System.Collections.Generic.Dictionary<string, Element>()));
      }

      var returnValue = new TTF(CFFData, PDFEncoding, nameToUse, (Type1Font)PDFContainer);

      //Detect where widths are float numbers
      if (ContainsKey("Widths"))
      {
        if ((((PDFArray)Contents["Widths"].Actualise()).Contents).Any(e => e is PDFReal))
          returnValue.WidthMismatch = true;
      }

      return returnValue;
    }
  }
}
