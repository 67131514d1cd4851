using System;
using System.Collections.Generic;
using System.Linq;

namespace Splash.PDF.Fonts
{
  /// <summary>
  /// Mapping encodings between codes, characters, and glyphs
  /// </summary>
  public class CMap : PDFStream
  {
    public FontEncoding Mapping { get; private set; }
    public Types MapType { get; private set; }
    public int Dimensions { get; private set; }

    public readonly List<Range> Codespace = new List<Range>();
    private int m_CurrentObjectSize = -1;

    /// <summary>
    /// The CMap type dictates the expected output
    /// of the operators. Particular the beginbfchar and
    /// beginbfrange operators can map their sources to
    /// strings or names.
    /// With this knowledge, it is possible to detect errors
    /// in fonts.
    /// </summary>
    public enum Types { ToUnicode, PDFFont, Generic }

    /// <summary>
    /// Source KVPs
    /// are in hexadecimal format
    /// </summary>
    public CMap(PDFDictionary dictionary, byte[] data, Reader source) : base(dictionary, data, source)
    {
    }

    public void Prepare( Types mapType )
    {
      if ( Mapping != null )
        return;

      MapType = mapType;
      Dimensions = 1;
      switch ( MapType )
      {
        case Types.ToUnicode:
          Mapping = new StringEncoding();
          break;

        case Types.PDFFont:
          Mapping = new CIDEncoding();
          break;

        case Types.Generic:
          Mapping = new CMapEncoding();
          break;

        default:
          throw new ArgumentException( "mapType" );
      }

      byte[] data = GetByteContents();
      var reader = new PostscriptReader(data);
      reader.RunAll((commandName, parameters) =>
            {
              switch (commandName)
              {
                case "findresource":
                  // CID cmap needs a dictionary to find
                  // the standard CMaps
                  parameters.Push( PDFDictionary.CreateObject(new Dictionary<string, Element>() ));
                  return true;

                case "begincmap":
                  // Any 'definitions' are lost forever with this implementation!
                  // not normally problem
                  parameters.Clear();
                  return true;

                case "endcmap":
                  reader.Stop();
                  break;

                case "begincodespacerange":
                  //'n'
                  if (m_CurrentObjectSize >= 0)
                  {
                    Globals.NonFatalOperationalError("Nested beginXXX commands within CMap reader: may not be interpreted correctly?", true );
                  }
                  if (parameters.Count != 1)
                    throw new Exception(commandName + " expected 1 parameter");
                  m_CurrentObjectSize = (int)parameters.Pull().ReadNumber();
                  parameters.Clear();
                  return true;

                case "endcodespacerange":
                  //{<start> <end>}n
                  if (parameters.Count % 2 > 0)
                    throw new Exception("Odd number of elements in codespacerange");
                  for (int i = 0; i < parameters.Count; i += 2)
                  {
                    PDFString low = (PDFString)parameters[i];
                    PDFString high = (PDFString)parameters[i + 1];
                    Codespace.Add( new Range( HexStringToInt(low), HexStringToInt(high), low.Content.Length ) );
                    Dimensions = Math.Max( Dimensions, low.Content.Length );
                  }
                  m_CurrentObjectSize = -1;
                  parameters.Clear();
                  return true;

                case "endcidchar":
                case "endbfchar":
                  endbfchar(parameters);
                  break;

                case "endcidrange":
                case "endbfrange":
                  endbfrange(parameters);
                  break;

                case "beginbfrange":
                case "begincidrange":
                case "begincidchar":
                case "beginbfchar":
                  if (m_CurrentObjectSize >= 0)
                  {
                    Globals.NonFatalOperationalError("Nested beginXXX commands within CMap reader: may not be interpreted correctly?", true );
                  }

                  if (parameters.Count != 1)
                    throw new Exception(commandName + " expected 1 parameter");
                  m_CurrentObjectSize = (int)parameters.Pull().ReadNumber();
                  parameters.Clear();
                  return true;

                case "defineresource": //Ignore placing stuff into dictionaries!
                  return true;

                default:
                  throw new Exception("Unexpected CMap command: " + commandName );
              }

              return true;
            });
    }

    private void endbfchar(Reader.ParameterStack parameters)
    {
      if (parameters.Count % 2 > 0)
        throw new Exception("Odd number of elements in bfchar");
      //<source> <dest>
      for (int i = 0; i < parameters.Count; i += 2)
      {
        int sourceInt = HexStringToInt((PDFString)parameters[i]);

        switch ( MapType )
        {
          case Types.ToUnicode:
            string unicode = ReprocessToUnicodeOutput((PDFString)parameters[i + 1]);
            (Mapping as StringEncoding).Add(sourceInt, unicode);
            break;

          case Types.PDFFont:
            int glyph = HexStringToInt(parameters[i+1]);
            (Mapping as CIDEncoding).Add(sourceInt, glyph);
            break;

          case Types.Generic:
            object target = parameters[i+1];
            if (target is PDFName)
              target = (target as PDFName).Content;
            else if (target is PDFString)
              target = HexStringToInt(target as PDFString);
            else
              throw new Exception(" Unexpected output type in bfchar:" + target.GetType());

            (Mapping as CMapEncoding).Add(sourceInt, target);
            break;
        }
      }

      parameters.Clear();
      m_CurrentObjectSize = -1;
    }

    /// <summary>
    /// There are different ways of encoding UTF16BE strings in PDF.
    /// </summary>
    private static string ReprocessToUnicodeOutput(Element original)
    {
      //As string
      var pdfString = original as PDFString;
      if (pdfString != null)
      {
        //convert to unsigned
        byte[] unsigned = new byte[pdfString.Content.Length];
        for (int i = 0; i < unsigned.Length; i++)
          unsigned[i] = (byte)pdfString.Content[i];
        return System.Text.Encoding.BigEndianUnicode.GetString(unsigned);
      }

      var pdfInt = original as PDFInteger;
      if (pdfInt != null)
      {
        //As integer
        return ((char)pdfInt.Content).ToString();
      }
      throw new Exception("cmap, did not expect: "+original.GetType().ToString() );

    }

    private void endbfrange(Reader.ParameterStack parameters)
    { //<<start> <end> <source>>* -or- <<start> <end> {<source><source><source>}>*
      for (int i = 0; i < parameters.Count; i += 3)
      {
        int from = HexStringToInt((PDFString)parameters[i]);
        int to = HexStringToInt((PDFString)parameters[i+1]);

        // This bit is part of the PDF 1.6 standard (no equivalent in 1.5?)
        var namedReferences = parameters[i+2] as PDFArray;
        if (namedReferences != null)
        {
          switch (MapType)
          {
            case Types.PDFFont:
              throw new Exception("bfrange using names not expected");
            case Types.Generic:
            {
              int namedCount = RangeLength(from, to, namedReferences.Contents.Count());
              for (int j = 0; j < namedCount; j++)
              {
                PDFName name = (PDFName)namedReferences.Contents[j];
                (Mapping as CMapEncoding).Add(from + j, name.Content);
              }
            }
            break;

            case Types.ToUnicode:
            {
              int stringCount = RangeLength(from, to, namedReferences.Contents.Count());
              for (int j = 0; j < stringCount; j++)
              {
                string unicode = ReprocessToUnicodeOutput(((PDFString)namedReferences.Contents[j]));
                (Mapping as StringEncoding).Add(from + j, unicode);
              }
            }
            break;
          }
          continue;
        } //<<start> <end> {<source><source><source>}>*

        switch (MapType)
        {
          case Types.PDFFont:
            int glyphStart = HexStringToInt(parameters[i+2]);
            int glyphCount = RangeLength(from, to, ushort.MaxValue + 1);
            for (int j = 0; j < glyphCount; j++)
            {
              (Mapping as CIDEncoding).Add(from + j, glyphStart + j);
            }
            break;

          case Types.Generic:
            throw new Exception("Value bfrange output not expected in this CMap");

          case Types.ToUnicode:
            char unicodeStart = ReprocessToUnicodeOutput(parameters[i+2])[0];

            //to.CompareTo( from ) + 1 meant that a bad definition
            //stopped the loop properly terminating. This caused an exception which was severe as
            // it massively slowed Splash3
            int charCount = RangeLength(from, to, char.MaxValue - unicodeStart + 1);
            for (int j = 0; j < charCount; j++)
            {
              string unicode = ((char)(unicodeStart + j)).ToString();
              (Mapping as StringEncoding).Add(from + j, unicode);
            }
            break;
        }

      }
      parameters.Clear();
      m_CurrentObjectSize = -1;
    }

    /// <summary>
    /// Number of codes in the range from..to, limited to at most <paramref name="limit"/>.
    /// </summary>
    private static int RangeLength(int from, int to, int limit)
    {
      long length = (long)to - from + 1;
      if (length <= 0 || limit <= 0)
        return 0;
      return (int)Math.Min(length, limit);
    }

    /// <summary>
    /// Interpret a given glyph code as stored in a PDFString.
    /// This may, or may not, need processing -- but in any case it
    /// will be dependent on the SimpleFont/CIDFont decision within this
    /// PDF.
    /// </summary>
    private static int HexStringToInt(Element source)
    {
      var pdfString = source as PDFString;

      if (pdfString != null)
      {
        //PDFString which contains a code in a PDFString
        int returnValue = 0;
        string data = pdfString.Content;
        for (int i = 0; i < data.Length; i++)
        {
          char c = data[i];
          returnValue <<= 8;
          returnValue += c;
        }

        return returnValue;
      }

      var pdfInt = source as PDFInteger;
      if (pdfInt != null)
      {
        return pdfInt.Content;
      }
      throw new Exception("cmap value not understood");
    }

    public struct Range
    {
      public int Start;
      public int End;
      public int Dimensions;

      public Range( int start, int end, int dimensions )
      {
        Start = start;
        End = end;
        Dimensions = dimensions;
      }
    }
  }
}
