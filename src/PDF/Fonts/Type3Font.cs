/*
 * Handles Type 3 fonts, whose glyphs are PDF content streams instead of an outline font program.
 * DoPrepare reads the widths, the encoding, the glyph procedures, the bounding box and the matrix.
 * GetCharProc then maps a code through the encoding to a glyph name and its stream. Widths come
 * only from the /Widths array, and metrics are derived from the bounding box. No Windows TrueType
 * substitute can be made.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

namespace Splash.PDF.Fonts
{
  public class Type3Font : PDFFont
  {
    internal int FirstChar { get; private set; }
    internal int LastChar { get; private set; }
    private RectangleF BBox;

    internal float[] Widths { get; private set; }
    public Matrix Matrix { get; private set; }

    private Dictionary<string, PDFStream> m_CharProcs;

    public Type3Font(Dictionary<string, Element> rawContent, Reader source) : base(rawContent, source)
    {
      // FirstChar and LastChar bound the codes that have entries in Widths.
      FirstChar = (int)Contents["FirstChar"].ReadNumber();
      LastChar = (int)Contents["LastChar"].ReadNumber();
      if (FontName == null)
        FontName = "Type3Font";
    }

    protected override void DoPrepare()
    {
      if (Descriptor != null)
        return;
      base.DoPrepare();

      Widths = ((PDFArray)Contents["Widths"].Actualise()).ToFloatArray();
      Encoding = NameEncoding.GetEncodingFromPDF( Contents["Encoding"] );

      var charProcs = (PDFDictionary) this[ "CharProcs" ].Actualise();
      m_CharProcs = new Dictionary<string, PDFStream>();
      // Each CharProcs entry is resolved to its stream up front and keyed by glyph name for
      // GetCharProc.
      foreach (var kvp in charProcs.Contents )
      {
        m_CharProcs.Add( kvp.Key, (PDFStream) kvp.Value.Actualise() );
      }

      BBox = ((PDFArray)this["FontBBox"]).ToRectangle();
      Matrix = ((PDFArray)this["FontMatrix"]).ToMatrix();
    }

    public PDFStream GetCharProc(char c)
    {
      string name = (Encoding as NameEncoding).CharacterNameFromCode(c);
      // Returns null when the code has no name in the encoding or the name has no procedure.
      if (name == null || !m_CharProcs.ContainsKey(name))
        return null;
      return m_CharProcs[name];
    }

    public float GetCharWidth(char c)
    {
      if (c < FirstChar || c > LastChar)
        return 0;
      // Indexes relative to FirstChar. For example, with FirstChar 32, code 65 ('A') reads
      // Widths[33]. Codes outside the range have width 0.
      return Widths[c - FirstChar];
    }

    public override string RecodeStringForRender(string str)
    {
      return str;
    }

    public override float GetStringWidth(string str)
    {
      return str.Sum(c => GetCharWidth(c));
    }

    public override float GetStringWidth(char c)
    {
      return GetCharWidth(c);
    }

    public override float GetCellAscent()
    {
      // Splits the box height three to one between ascent and descent. A height of 1000 gives an
      // ascent of 750 and a descent of -250.
      return BBox.Height * 3 / 4;
    }

    public override float GetCellDescent()
    {
      return -BBox.Height / 4;
    }

    public override float GetEmHeight()
    {
      return BBox.Height;
    }

    protected override TTF CreateWindowsCompatibleTTF(NameEncoding PDFEncoding, string nameToUse, PDFFont PDFContainer)
    {
      throw new InvalidOperationException("Type 3 font cannot create Win TTF");
    }
  }
}
