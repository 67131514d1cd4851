/*
 * Holds the line, fill and text style values of shapes behind one abstract interface, so the
 * parameters UI can read and set any style as plain integers keyed by Parameters without knowing
 * its type. Each concrete style sets its defaults in its constructor, copies and compares field by
 * field, and scales fractional values to ints in hundredths. Each also writes its fields to a
 * DataWriter, and its static Read must consume exactly what Write produced, in the same order and
 * widths.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Splash
{
    public abstract partial class Shape
    {
        /// <summary>
        /// A set of style values of a shape which the user can change through the parameters (see Parameters)
        /// </summary>
        public abstract class StyleBase
        {
            /// <summary>Why a style parameter is being changed</summary>
            public enum Reason
            {
                /// <summary>The user chose a value for the selected shapes</summary>
                UserChanged,
                /// <summary>A value is being applied to everything on the page</summary>
                ApplyToPage,
                /// <summary>A value is passed on from a containing shape</summary>
                Propagation,
                Other
            }

            /// <summary>
            /// Each subclass lists only the parameters it handles. ParameterValue returns 0 for any
            /// other parameter, and SetParameterValue ignores any other parameter.
            /// </summary>
            public abstract Parameters[] ApplicableParameters();
            public abstract void CopyFrom(StyleBase other);
            public abstract bool IdenticalTo(StyleBase other);
            public abstract int ParameterValue(Parameters parameter);
            public abstract void SetParameterValue(int value, Parameters parameter, Reason reason);
        }

        public class LineStyleC : StyleBase
        {
            public Color Colour;
            /// <summary>In data units (mm)</summary>
            public float Width;
            public DashStyle Pattern;

            /// <summary>
            /// One shared static array is handed out by ApplicableParameters, so callers must not
            /// modify it.
            /// </summary>
            private static readonly Parameters[] Applicable = { Parameters.LineColour, Parameters.LineWidth, Parameters.LinePattern };

            public LineStyleC()
            {
                // Read builds through this constructor too, so the defaults are set first and then
                // overwritten by the values read.
                SetDefaults();
            }

            public void SetDefaults()
            {
                Colour = Color.Black;
                Width = 1;
                Pattern = DashStyle.Solid;
            }

            public override Parameters[] ApplicableParameters() => Applicable;

            public override void CopyFrom(StyleBase other)
            {
                // Other must be a LineStyleC; any other style type makes the cast throw
                // InvalidCastException.
                LineStyleC line = (LineStyleC)other;
                Colour = line.Colour;
                Width = line.Width;
                Pattern = line.Pattern;
            }

            public override bool IdenticalTo(StyleBase other)
            {
                // Colours are compared by ARGB value, so a named colour and an unnamed colour with
                // the same components count as identical. Widths are compared exactly, with no
                // tolerance.
                return other is LineStyleC line && Colour.ToArgb() == line.Colour.ToArgb() && Width == line.Width && Pattern == line.Pattern;
            }

            /// <summary>The width is given in hundredths of the data unit</summary>
            public override int ParameterValue(Parameters parameter)
            {
                switch (parameter)
                {
                    case Parameters.LineColour: return Colour.ToArgb();
                    // For example, a width of 0.35 gives 35, and 35 sets it back to 0.35. Anything
                    // finer than 0.01 is lost by the rounding.
                    case Parameters.LineWidth: return (int)Math.Round(Width * 100);
                    case Parameters.LinePattern: return (int)Pattern;
                }
                return 0;
            }

            public override void SetParameterValue(int value, Parameters parameter, Reason reason)
            {
                switch (parameter)
                {
                    case Parameters.LineColour:
                        Colour = Color.FromArgb(value);
                        break;
                    case Parameters.LineWidth:
                        Width = value / 100f;
                        break;
                    case Parameters.LinePattern:
                        Pattern = (DashStyle)value;
                        break;
                }
            }

            public LineStyleC Clone()
            {
                LineStyleC copy = new LineStyleC();
                copy.CopyFrom(this);
                return copy;
            }

            public void Write(DataWriter writer)
            {
                writer.Write(Colour);
                writer.Write(Width);
                // The pattern is stored in a single byte, so Read must take one byte here.
                writer.Write((byte)Pattern);
            }

            public static LineStyleC Read(DataReader reader)
            {
                // Object initializer assignments run in the order written, so the reads happen in
                // the same order as Write.
                return new LineStyleC { Colour = reader.ReadColour(), Width = reader.ReadSingle(), Pattern = (DashStyle)reader.ReadByte() };
            }
        }

        public class FillStyleC : StyleBase
        {
            /// <summary>The hatch patterns have the same order as HatchStyle, from Horizontal</summary>
            public enum Patterns
            {
                /// <summary>
                /// Empty and Solid are negative so that Horizontal is 0 and the hatch values line
                /// up with HatchStyle.
                /// </summary>
                Empty = -2,
                Solid = -1,
                Horizontal = 0,
                Vertical,
                ForwardDiagonal,
                BackwardDiagonal,
                Cross,
                DiagonalCross,
                /// <summary>Uses the Texture image</summary>
                Texture = 100
            }

            public Color Colour;
            public Patterns Pattern;
            /// <summary>
            /// CopyFrom assigns the same SharedImage object rather than a copy.
            /// </summary>
            public SharedImage Texture;

            private static readonly Parameters[] Applicable = { Parameters.FillColour, Parameters.FillPattern };

            public FillStyleC()
            {
                SetDefaults();
            }

            public void SetDefaults()
            {
                Colour = Color.White;
                Pattern = Patterns.Solid;
                Texture = null;
            }

            public override Parameters[] ApplicableParameters() => Applicable;

            public override void CopyFrom(StyleBase other)
            {
                FillStyleC fill = (FillStyleC)other;
                Colour = fill.Colour;
                Pattern = fill.Pattern;
                Texture = fill.Texture;
            }

            public override bool IdenticalTo(StyleBase other)
            {
                return other is FillStyleC fill && Colour.ToArgb() == fill.Colour.ToArgb() && Pattern == fill.Pattern && Texture == fill.Texture;
            }

            public override int ParameterValue(Parameters parameter)
            {
                switch (parameter)
                {
                    case Parameters.FillColour: return Colour.ToArgb();
                    case Parameters.FillPattern: return (int)Pattern;
                }
                return 0;
            }

            public override void SetParameterValue(int value, Parameters parameter, Reason reason)
            {
                switch (parameter)
                {
                    case Parameters.FillColour:
                        Colour = Color.FromArgb(value);
                        // Only a user's colour choice turns an empty fill solid. ApplyToPage or
                        // Propagation changes only the colour, so unfilled shapes stay unfilled.
                        if (Pattern == Patterns.Empty && reason == Reason.UserChanged)
                            Pattern = Patterns.Solid;
                        break;
                    case Parameters.FillPattern:
                        Pattern = (Patterns)value;
                        break;
                }
            }

            /// <summary>Creates the fill for drawing this on the canvas; null if nothing is filled</summary>
            public Fill CreateFill(Canvas gr, int alpha, float scale)
            {
                // The colour's own alpha is scaled by the requested alpha. For example, alpha 128
                // with an opaque colour gives 128*255/255 = 128, and with Colour.A of 128 it gives
                // 128*128/255 = 64 after integer division.
                Color colour = Color.FromArgb(alpha * Colour.A / 255, Colour);
                switch (Pattern)
                {
                    case Patterns.Empty:
                        return null;
                    case Patterns.Solid:
                        return gr.CreateFill(colour);
                    case Patterns.Texture:
                        // A Texture pattern with no image attached falls back to a solid fill in
                        // the colour.
                        return Texture == null ? gr.CreateFill(colour) : gr.CreateTextureBrush(Texture, scale);
                    default:
                        // The hatch background is fully transparent, so only the hatch lines are
                        // painted.
                        return gr.CreateHatchBrush(colour, Color.FromArgb(0, Color.White), Pattern);
                }
            }

            public void Write(DataWriter writer)
            {
                writer.Write(Colour);
                // Unlike the line pattern, this is written as an int because the values include
                // -2, -1 and 100, and Read reads it with ReadInt32.
                writer.Write((int)Pattern);
                // With no texture, Guid.Empty is written in its place.
                writer.Write(Texture?.ID ?? Guid.Empty);
            }

            /// <summary>The texture is only identified by ID here; it is found in the document by UpdateReferencesObjectsCreated</summary>
            public static FillStyleC Read(DataReader reader, out Guid textureID)
            {
                FillStyleC fill = new FillStyleC { Colour = reader.ReadColour(), Pattern = (Patterns)reader.ReadInt32() };
                // The ID is only returned to the caller here. Texture keeps its default of null
                // from the constructor until it is resolved.
                textureID = reader.ReadGuid();
                return fill;
            }
        }

        public class TextStyleC : StyleBase
        {
            public Color Colour;
            /// <summary>In points</summary>
            public float Size;
            public string Face;
            public FontStyle Style;
            public StringAlignment Alignment;
            public StringAlignment VerticalAlignment;

            public const string DEFAULTFACE = "Arial";
            public const float DEFAULTSIZE = 12;

            /// <summary>
            /// Text parameters include the face and both alignments, all carried as ints through
            /// ParameterValue and SetParameterValue.
            /// </summary>
            private static readonly Parameters[] Applicable = { Parameters.TextColour, Parameters.FontSize, Parameters.FontStyle, Parameters.FontFace, Parameters.TextAlignment, Parameters.TextVerticalAlignment };

            public TextStyleC()
            {
                SetDefaults();
            }

            public void SetDefaults()
            {
                Colour = Color.Black;
                Size = DEFAULTSIZE;
                Face = DEFAULTFACE;
                Style = FontStyle.Regular;
                Alignment = StringAlignment.Near;
                VerticalAlignment = StringAlignment.Near;
            }

            public override Parameters[] ApplicableParameters() => Applicable;

            public override void CopyFrom(StyleBase other)
            {
                TextStyleC text = (TextStyleC)other;
                Colour = text.Colour;
                Size = text.Size;
                Face = text.Face;
                Style = text.Style;
                Alignment = text.Alignment;
                VerticalAlignment = text.VerticalAlignment;
            }

            public virtual TextStyleC Clone()
            {
                TextStyleC copy = new TextStyleC();
                copy.CopyFrom(this);
                return copy;
            }

            public override bool IdenticalTo(StyleBase other)
            {
                return other is TextStyleC text && Colour.ToArgb() == text.Colour.ToArgb() && Size == text.Size && Face == text.Face && Style == text.Style
                    && Alignment == text.Alignment && VerticalAlignment == text.VerticalAlignment;
            }

            /// <summary>The size is given in hundredths of a point; the face as its index in SystemFonts</summary>
            public override int ParameterValue(Parameters parameter)
            {
                switch (parameter)
                {
                    case Parameters.TextColour: return Colour.ToArgb();
                    // For example, a size of 10.5 points gives 1050, and SetParameterValue(1050)
                    // sets 10.5 back.
                    case Parameters.FontSize: return (int)Math.Round(Size * 100);
                    case Parameters.FontStyle: return (int)Style;
                    case Parameters.FontFace: return SystemFonts.IndexOfFontFace(Face);
                    case Parameters.TextAlignment: return (int)Alignment;
                    case Parameters.TextVerticalAlignment: return (int)VerticalAlignment;
                }
                return 0;
            }

            public override void SetParameterValue(int value, Parameters parameter, Reason reason)
            {
                switch (parameter)
                {
                    case Parameters.TextColour:
                        Colour = Color.FromArgb(value);
                        break;
                    case Parameters.FontSize:
                        Size = value / 100f;
                        break;
                    case Parameters.FontStyle:
                        Style = (FontStyle)value;
                        break;
                    case Parameters.FontFace:
                        // An index with no face name, which comes back as an empty string, leaves
                        // the current Face unchanged.
                        if (SystemFonts.FontFaceFromIndex(value) != "")
                            Face = SystemFonts.FontFaceFromIndex(value);
                        break;
                    case Parameters.TextAlignment:
                        Alignment = (StringAlignment)value;
                        break;
                    case Parameters.TextVerticalAlignment:
                        VerticalAlignment = (StringAlignment)value;
                        break;
                }
            }

            /// <summary>Creates the font for this style (the caller must dispose it)</summary>
            public Font CreateFont()
            {
                try
                {
                    // If the constructor rejects these values with an ArgumentException, the
                    // generic sans-serif family is tried with the same size and style.
                    return new Font(Face, Size, Style, GraphicsUnit.Point);
                }
                catch (ArgumentException)
                {
                    return new Font(FontFamily.GenericSansSerif, Size, Style, GraphicsUnit.Point);
                }
            }

            public virtual void Write(DataWriter writer)
            {
                writer.Write(Colour);
                writer.Write(Size);
                // A null Face is written as the default face, so Read never gets a missing string.
                writer.Write(Face ?? DEFAULTFACE);
                writer.Write((int)Style);
                // Both alignments are stored as single bytes, matching the two ReadByte calls in
                // Read.
                writer.Write((byte)Alignment);
                writer.Write((byte)VerticalAlignment);
            }

            public static TextStyleC Read(DataReader reader)
            {
                // The reads run in the same order as Write: colour, size, face, style as an int,
                // then the two alignment bytes.
                return new TextStyleC
                {
                    Colour = reader.ReadColour(),
                    Size = reader.ReadSingle(),
                    Face = reader.ReadString(),
                    Style = (FontStyle)reader.ReadInt32(),
                    Alignment = (StringAlignment)reader.ReadByte(),
                    VerticalAlignment = (StringAlignment)reader.ReadByte()
                };
            }
        }
    }
}
