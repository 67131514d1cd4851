using System;
using System.Text;

namespace Splash.PDF.Fonts
{
  public class TrueTypeFont : PDFSimpleFont
  {
    TTF OriginalTTFData;
    private bool DoCharMappingByName;
    bool Has31CMap;
    bool Has10CMap;

    public TrueTypeFont(System.Collections.Generic.Dictionary<string, Element> rawContent, Reader source) 
            : base(rawContent, source)
    {
    }

    protected override void DoPrepare()
    {
      base.DoPrepare();

      // Check if font uses a standard encoding and therefore may have a hard-wired internal encoding
      if (((Encoding as NameEncoding)?.IsStandard).GetValueOrDefault(false))
        DoCharMappingByName = true;

      if (WindowsFont != null )
        OriginalTTFData = null;
      else
      {
        OriginalTTFData = new TTF(EmbeddedData, ResourceName);
        OriginalTTFData.Parse();
        OriginalTTFData.RepairPDFTTFFont(this);

        Has31CMap = OriginalTTFData.HasCMap(3, 1);
        Has10CMap = OriginalTTFData.HasCMap(1, 0);

        //for nonsymbolic truetype fonts, the characters are mapped by name
        //through the encoding (12.5.6.6)
        if ( (Descriptor.Flags & FontDescriptor.FontFlags.Nonsymbolic) != 0)
          DoCharMappingByName = true;
      }
    }

    protected override TTF CreateWindowsCompatibleTTF(NameEncoding PDFEncoding, string nameToUse, PDFFont PDFContainer)
    {
      //Just rename and the TrueType fonts should be okay because their data encoding tables will be correct and appropriate ! 
      OriginalTTFData.SetName(nameToUse);
      return OriginalTTFData;
    }

    public override string RecodeStringForRender(string str)
    {
      if (UsingWindowsSubstitute)
        return ToUnicode(str);

      var returnValue = new StringBuilder();
      foreach (char unprocessed in str) //This says char not glyphID
      {
        char character = unprocessed;

        if (Encoding != null && DoCharMappingByName )
        {
          //MS Word needs codepage 31 with a list of Windows chars, this is more complicated
          var nameFromPDFEncoding = ((NameEncoding)Encoding).CharacterNameFromCode(character);
          if (nameFromPDFEncoding != null)
          {
            if ( Has31CMap )
              character = FontEncoding.GlyphNameToUnicode(nameFromPDFEncoding);
            else if ( Has10CMap )
              character = NameEncoding.MacOSEncoding.CharacterCodeFromName(nameFromPDFEncoding);

            if (character == 0) //invalid mapping, do not substitute, or glyphs not found
              character = unprocessed;
          }
        }

        //The RemapForRender here is a hack that means that we can get the correct glyph
        //back out of symbolic truetype fonts which would otherwise not work
        //this is actually to correct for the windows implementation of a symbolic truetype
        //so that it can find the glyph within the TTF table framework.
        //PDF specs say not to do this mapping.
        if (TTFData?.RemapForRender?.ContainsKey(character) ?? false)
          character = TTFData.RemapForRender[character];

        returnValue.Append(character);
      }

      return returnValue.ToString();
    }
  }
}
