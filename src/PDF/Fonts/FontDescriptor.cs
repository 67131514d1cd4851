/*
 * Reads a font descriptor's /MissingWidth, embedded font program and /Flags. Prepare loads the
 * first font file it finds and keeps its bytes in StreamData, so later readers need no further
 * stream decoding.
 */
using System;
using System.Collections.Generic;

namespace Splash.PDF.Fonts
{
  /// <summary>
  /// Define the characteristics of a font. Holds references to font files.
  /// </summary>
  public class FontDescriptor : PDFDictionary
  {
    [Flags]
    public enum FontFlags
    {
      FixedPitch = 1,
      Serif = 2,
      Symbolic = 4,
      Script = 8,
      Nonsymbolic = 32,
      Italic = 64,
      AllCap = 65536,
      SmallCap = 131072,
      ForceBold = 262144
    }

    public int MissingWidth { get; private set; }
    public PDFStream File;
    public FontFlags Flags;
    public byte[] StreamData { get; private set; }

    public FontDescriptor(Reader source, Dictionary<string, Element> contents) : base(source, contents)
    {
    }

    public void Prepare()
    {
      if (ContainsKey("MissingWidth"))
      {
        MissingWidth = ((PDFInteger)Contents["MissingWidth"]).Content;
      }
      // The font file and Flags are only loaded while File is still null. If no font file was
      // found, a later call runs this block again.
      if (File == null)
      {
        Element file = null;
        // Precedence is FontFile, then FontFile2, then FontFile3. Only the first key present is
        // used, even if several exist.
        if (Contents.ContainsKey("FontFile"))
          file = Contents["FontFile"];
        else if (Contents.ContainsKey("FontFile2"))
          file = Contents["FontFile2"];
        else if (Contents.ContainsKey("FontFile3")) //Recently they have started sneaking 'font programs' into
          file = Contents["FontFile3"]; //other locations such as FontFile

        if (file != null)
        {
          File = (PDFStream)file.Actualise();
          StreamData = File.GetByteContents();
        }

        // When /Flags is absent, the default int.MinValue is cast to the enum. That sets only the
        // top bit, which matches none of the declared flags.
        Flags = (FontFlags) GetInteger( "Flags", int.MinValue);
      }
    }
  }
}
