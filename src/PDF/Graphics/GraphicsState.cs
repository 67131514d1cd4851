using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

namespace Splash.PDF.Graphics
{
    /// <summary>
    /// Encapsulates the rendering engine's "Graphics State",
    /// the variables that affect how it draws.
    /// </summary>
    public sealed class
        GraphicsState
    {
        /// <summary>
        /// The text state, accessed via the operators that begin
        /// with T. TextState is a hefty sub-object, created
        /// when the text marker is first seen.
        /// </summary>
        public Object TextState;
        /// <summary>
        /// Current transformation matrix, adjusted for the PreScale setting.
        /// </summary>
        public
            Matrix CTM { get; private set; } = new Matrix();

        /// <summary>
        /// Line cap definition
        /// </summary>
        public int LineCap = 0;

        /// <summary>
        /// Line Join definition
        /// </summary>
        public int LineJoin = 0;

        /// <summary>
        /// Pattern of dash display
        /// </summary>
        public float[] DashPattern = null;

        /// <summary>
        /// Start phase of dash - i.e. offset along pattern
        /// </summary>
        public float DashStartPhase = 0;


        /// <summary>
        /// Whether we are allowed to adjust line width to a minimum width
        /// </summary>
        public bool StrokeAdjustment = false;

        /// <summary>
        /// Whether to blend normally or use the blend table
        /// Is a PDF Name that must be converted via the interpreter.
        /// </summary>
        public Blending.Modes BlendMode = Blending.Modes.Normal;

        /// <summary>
        /// Not currently used.
        /// </summary>
        public SMask SoftMask = null;


        /// <summary>
        /// Table 138
        /// The effects of this parameter depend on whether it appears
        /// in an ExtGState dictionary or in an optional content group
        /// /AIS dictionary (from spec.)
        ///
        /// A flag specifying whether the current soft mask and alpha constant
        /// parameters are to be interpreted as shape values (true) or
        /// opacity values (false). This flag also governs the interpretation
        /// of the SMask entry, if any, in an image dictionary;
        /// see Table 146 and 'Mask Shape and Opacity' (from spec.)
        /// </summary>
        public bool AlphaSourceIsShape = false;

        /// <summary>
        /// Number of additional units of whitespace to add
        /// after each glyph occurrence.
        /// </summary>
        public float CharacterSpacing = 0.0f;

        /// <summary>
        /// Additional horizontal spacing for showing "space" character.
        /// Only for 1 byte fonts.
        /// Is added to character spacing if the font glyph is at character code 32.
        /// Only code 32 is allowed but only in single byte fonts.
        /// </summary>
        public float WordSpacing = 0.0f;

        /// <summary>
        /// Distance from one text line to the next in vertical direction
        /// Unscaled text units?
        /// </summary>
        public float Leading = 0.0f;

        /// <summary>
        /// Selected font: PDFFont subtype
        /// </summary>
        public PDF.Fonts.PDFFont TextFont = null;

        /// <summary>
        /// Upper limits for the mitre limit and the line width
        /// </summary>
        public const float MAXMITRELIMIT = 50f, MAXLINEWIDTH = 50f;

        /// <summary>
        /// Precalculation of the horizontal scaling percentage expressed as ratio
        /// * 100
        /// </summary>
        public float HorizontalScaling = 100f;


        /// <summary>
        /// Requested <br/>
        /// Fill: Text glyph interior is painted with the current nonstroking colour <br/>
        /// (nonstroking is for operations that fill the glyph interior) <br/>
        /// Stroke: Glyph contour painted with current stroking colour <br/>
        /// FillAndStroke: Glyph interior is filled AND contour is stroked
        ///       <br/>
        /// Invisible: Not painted at all <br /> <br />
        /// Clipping modes convert the glyph into an outline and add it to the
        /// clipping path.
        /// From spec. 9.2.4 Text Rendering Mode
        /// </summary>
        public enum TextRenderingModes
        {
            Fill,
            Stroke,
            FillAndStroke,
            Invisible,
            FillAndClip,
            StrokeAndClip,
            FillStrokeAndClip,
            Clip
        };

        /// <summary>
        /// Requested text rendering mode
        /// </summary>
        public TextRenderingModes TextRenderingMode = TextRenderingModes.Fill;


        /// <summary>
        /// Additional distance to either mimic subscripts or superscripts
        /// (Basically a vertical shift up or down)
        /// </summary>
        public float TextRise = 0.0f;

        /// <summary>
        /// From ExtGState. Set to false to allow previous glyphs to remain
        /// when new laid
        /// </summary>
        public bool TextKnockout;

        /// <summary>
        /// Current rendering Colour Space. Colour space is part of text rendering
        /// state. NB. Pattern colour space doesn't exist for text rendering.
        /// </summary>
        public ColourSpace
            StrokeColourSpace = ColourSpace.DeviceGray,
            FillColourSpace = ColourSpace.DeviceGray;

        /// <summary>
        /// Stroking colour - colours like text outlines and fills shapes.
        /// NB. System drawing takes a single colour per scanline, so images must
        /// be rendered to a region of this vector graphic, not as part of it.
        /// NB2. Patterns are not available in text fills - only alpha and colour.
        /// </summary>
        public PDFColour
            StrokeColour = new PDFColour(ColourSpace.DeviceRGB, new float[] { 0, 0, 0, 0 }, System.Drawing.Color.Black),
            FillColour = new PDFColour(ColourSpace.DeviceRGB, new float[] { 0, 0, 0, 0 }, System.Drawing.Color.Black);


        /// <summary>
        /// Line width, in points
        /// </summary>
        public float LineWidth = 1;

        /// <summary>
        /// If joins meet at angle less than half this value
        /// you get a different line joint. It tries to become a straight
        /// one to avoid becoming very large. Sets the maximum such offset.
        /// </summary>
        public float MitreLimit = 10.0f;

        /// <summary>
        /// How to handle conversion from the document colour model
        /// to the device colour model
        /// </summary>
        public enum Intents
        {
            AbsoluteColorimetric,
            RelativeColorimetric,
            Saturation,
            Perceptual
        };

        /// <summary>
        /// Defaults to relative colorimetric intent.
        /// Familiar user-facing colour space intents.
        /// </summary>
        public Intents RenderingIntent = Intents.RelativeColorimetric;

        /// <summary>
        /// Standardises colour definition names for the PDF standard.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static Intents IntentFromName(PDFName name)
        {
            switch(name.Content)
            {
                case "AbsoluteColorimetric":
                    return Intents.AbsoluteColorimetric;
                case "RelativeColorimetric":
                    return Intents.RelativeColorimetric;
                case "Saturation":
                    return Intents.Saturation;
                case "Perceptual":
                    return Intents.Perceptual;
                default:
                    Globals.NonFatalOperationalError("Unknown RenderingIntent: " + name.Content, true);
                    return Intents.RelativeColorimetric;
            }
        }


        /// <summary>
        /// Strength of current stroke - 0 -> transparent, 1 -> opaque
        /// </summary>
        public float StrokeAlphaConstant = 1;
        /// <summary>
        /// Strength of current fill - 0 -> transparent, 1 -> opaque
        /// Note, alpha is expressed RGB/(255*255) so: <br />
        /// 0.5 * 0.5 -> 0.25 = 0.5^2
        /// </summary>
        public float FillAlphaConstant = 1;

        public float PreScale
        {
            get
            {
                return m_PreScale;
            }
            set
            {

                if (m_PreScale == value)
                    return;

                float adjustBy = value / m_PreScale;

                CTM.Scale(1f / adjustBy, 1f / adjustBy);
                if (ClippingPath != null)
                {
                    Matrix sm2 = new Matrix(adjustBy, 0, 0, adjustBy, 0, 0);
                    ClippingPath.Transform(sm2);
                }
                m_PreScale = value;
                SetChanged();
            }
        }
        private float m_PreScale = 1f;

        /// <summary>
        /// Gets the current CTM with the PreScale removed
        /// </summary>
        public Matrix CTMWithoutPreScale
        {
            get
            {
                if (m_PreScale == 1f)
                    return CTM;
                Matrix r = CTM.Clone();
                r.Scale(m_PreScale, m_PreScale);
                return r;
            }
        }



        public void AdjustCTM(Matrix multiplyBy, bool adjustClip = true)
        {
            CTM.Scale(m_PreScale, m_PreScale);
            CTM.Multiply(multiplyBy);
            CTM.Scale(1f / m_PreScale, 1f / m_PreScale);
            // CTM Can ONLY be adjusted by coordinate system transition.

            if ((ClippingPath != null) & adjustClip)
            {
                Matrix inv = Geometry.GetInverse(multiplyBy);
                ClippingPath.Transform(new Matrix(1f / m_PreScale, 0, 0, 1f / m_PreScale, 0, 0));
                ClippingPath.Transform(inv);
                ClippingPath.Transform(new Matrix(m_PreScale, 0, 0, m_PreScale, 0, 0));

                if (!(ClipSimpleRectangle.IsEmpty))
                    ClipSimpleRectangle = Geometry.TransformRectangle(inv, ClipSimpleRectangle);
            }

            SetChanged();
        }


        #region Conversion between PDF Gfx types and GDI+

        public LineCap NetLineCap
        {
            get
            {
                switch (LineCap)
                {
                    case 0: return System.Drawing.Drawing2D.LineCap.Flat;
                    case 1: return System.Drawing.Drawing2D.LineCap.Round;
                    case 2: return System.Drawing.Drawing2D.LineCap.Square;
                }
                Globals.NonFatalOperationalError("Unexpected LineCap: " + LineCap.ToString(), true);
                return System.Drawing.Drawing2D.LineCap.Square;
            }
            set
            {
                switch (value & ~System.Drawing.Drawing2D.LineCap.AnchorMask)
                {
                    case System.Drawing.Drawing2D.LineCap.Flat: LineCap = 0; break;
                    case System.Drawing.Drawing2D.LineCap.Round: LineCap = 1; break;
                    case System.Drawing.Drawing2D.LineCap.Square: LineCap = 2; break;
                    default:
                        Globals.NonFatalOperationalError("Unsupported Drawing2D.LineCap: " + value.ToString(), true);
                        LineCap = 1; break;
                }
            }
        }
        public DashCap NetDashCap
        {
            get
            {
                switch (LineCap)
                {
                    case 0: return DashCap.Flat;
                    case 1: return DashCap.Round;
                    case 2: return DashCap.Triangle;
                }
                return DashCap.Flat;
            }
        }

        public LineJoin NetLineJoin
        {
            get
            {
                switch (LineJoin)
                {
                    case 0: return System.Drawing.Drawing2D.LineJoin.MiterClipped;
                    case 1: return System.Drawing.Drawing2D.LineJoin.Round;
                    case 2: return System.Drawing.Drawing2D.LineJoin.Bevel;
                    default:
                        Globals.NonFatalOperationalError("Unexpected LineJoin: " + LineJoin.ToString(), true);
                        return System.Drawing.Drawing2D.LineJoin.Miter;
                }
            }
            set
            {
                switch (value)
                {
                    case System.Drawing.Drawing2D.LineJoin.MiterClipped:
                    case System.Drawing.Drawing2D.LineJoin.Miter: LineJoin = 0; break;
                    case System.Drawing.Drawing2D.LineJoin.Round: LineJoin = 1; break;
                    case System.Drawing.Drawing2D.LineJoin.Bevel: LineJoin = 2; break;
                    default:
                        Globals.NonFatalOperationalError("Unsupported LineJoin colour " + value.ToString(), true);
                        LineJoin = 0;
                        break;
                }
            }
        }
        #endregion

        public void ApplyBlendingModeName(string name)
        {
            switch (name)
            {
                case "Normal":
                case "Compatible":
                    BlendMode = Blending.Modes.Normal;
                    break;
                case "Multiply":
                    BlendMode = Blending.Modes.Multiply;
                    break;
                case "Darken":
                    BlendMode = Blending.Modes.Darken;
                    break;
                case "Lighten":
                    BlendMode = Blending.Modes.Lighten;
                    break;
                case "Color":
                    BlendMode = Blending.Modes.Color;
                    break;
                case "Luminosity":
                    BlendMode = Blending.Modes.Luminosity;
                    break;
                case "Hue":
                    BlendMode = Blending.Modes.Hue;
                    break;
                case "Saturation":
                    BlendMode = Blending.Modes.Saturation;
                    break;
                case "Screen":
                    BlendMode = Blending.Modes.Screen;
                    break;
                case "Overlay":
                    BlendMode = Blending.Modes.Overlay;
                    break;
                case "SoftLight":
                    BlendMode = Blending.Modes.SoftLight;
                    break;
                case "HardLight":
                    BlendMode = Blending.Modes.HardLight;
                    break;
                case "Difference":
                    BlendMode = Blending.Modes.Difference;
                    break;
                case "ColorDodge":
                    BlendMode = Blending.Modes.ColorDodge;
                    break;
                case "ColorBurn":
                    BlendMode = Blending.Modes.ColorBurn;
                    break;
                default:
                    Globals.NonFatalOperationalError("Blend mode ignored: " + name, true);
                    break;
            }
        }

        public Region ClippingPath { get; private set; }
        public RectangleF ClipSimpleRectangle { get; private set; }

        /// <summary>
        /// Clone the entire graphics state.
        /// </summary>
        public
            GraphicsState Clone()
        {
            GraphicsState gs = (GraphicsState)this.MemberwiseClone();
            gs.CTM = CTM.Clone();
            gs.ClippingPath = (Region)ClippingPath?.Clone();
            return gs;
        }

        /// <summary>
        /// Change the font and size in this graphics state, modifying the object
        /// </summary>
        internal void
            SetFont(Fonts.PDFFont font, float size)
        {
            TextFont = font;
            TextFontSize = size;
            SetChanged();
        }


        public float TextFontSize = float.NaN;

        /// <summary>
        /// Creates or resuses a readonly snapshot of this state
        /// </summary>
        /// <returns></returns>
        public GraphicsState GetSnapshot()
        {
            if (IdenticalSnapshot == null)
                IdenticalSnapshot = Clone();
            return IdenticalSnapshot;
        }

        private GraphicsState IdenticalSnapshot = null;
        /// <summary>
        /// Discard any identical snapshot - next call to snapshot gets a fresh copy
        /// </summary>
        public void
            SetChanged()
        {
            IdenticalSnapshot = null;
        }

        /// <summary>
        /// Sets a new CTM and corrects for the Prescale setting
        /// </summary>
        /// <param name="newCTMWithoutPreScale"></param>
        public void SetCTM(Matrix newCTMWithoutPreScale)
        {
            CTM = newCTMWithoutPreScale.Clone();
            if (m_PreScale != 1f)
                CTM.Scale(1f / m_PreScale, 1f / m_PreScale);
            SetChanged();
        }

        /// <summary>
        /// Set/replace a clip region with an intersection of the existing clip.
        /// </summary>
        /// <param name="path"></param>
        public void ClipTo(GraphicsPath path)
        {
            if (m_PreScale != 1f)
            {
                path = (GraphicsPath)path.Clone();
                path.Transform(new Matrix(PreScale, 0, 0, PreScale, 0, 0));
            }
            if (ClippingPath == null)
                ClippingPath = new Region(path);
            else
                ClippingPath.Intersect(path);

            ClipSimpleRectangle = RectangleF.Empty;
            SetChanged();
        }
        public void ClipTo(GraphicsPath path, RectangleF equivalentRectangle)
        {
            // PreScale is applied.
            if (m_PreScale != 1f)
            {
                path = (GraphicsPath)path.Clone();
                path.Transform(new Matrix(PreScale, 0, 0, PreScale, 0, 0));
                equivalentRectangle = Geometry.MultiplyBy(equivalentRectangle, PreScale);
            }

            if (ClippingPath == null)
            {
                ClippingPath = new Region(path);
                ClipSimpleRectangle = equivalentRectangle;
            }
            else
            {
                if (!ClipSimpleRectangle.IsEmpty)
                    ClipSimpleRectangle = RectangleF.Intersect(ClipSimpleRectangle, equivalentRectangle);
                ClippingPath.Intersect(path);
            }
            SetChanged();
        }

        public void ClipTo(RectangleF equivalentRectangle)
        {
            // PreScale is applied.
            if (m_PreScale != 1f)
                equivalentRectangle = Geometry.MultiplyBy(equivalentRectangle, PreScale);

            if (ClippingPath == null)
            {
                ClippingPath = new Region(equivalentRectangle);
                ClipSimpleRectangle = equivalentRectangle;
            }
            else
            {
                if (!ClipSimpleRectangle.IsEmpty)
                    ClipSimpleRectangle = RectangleF.Intersect(ClipSimpleRectangle, equivalentRectangle);

                ClippingPath.Intersect(equivalentRectangle);
            }


            SetChanged();
        }

        /// <summary>
        /// Unset any defined clipping region, disabling the effect
        /// </summary>
        public void ClearClip()
        {
            ClippingPath = null;
            ClipSimpleRectangle = RectangleF.Empty;
            SetChanged();
        }

        internal readonly struct ClipState
        {
            public readonly Region Path;
            public readonly RectangleF SimpleRectangle;

            public ClipState(Region path, RectangleF simpleRectangle)
            {
                Path = path;
                SimpleRectangle = simpleRectangle;
            }
        }

        internal ClipState GetClipState()
        {
            return new ClipState((Region)ClippingPath?.Clone(), ClipSimpleRectangle);
        }

        internal void RestoreClipState(ClipState state)
        {
            ClippingPath = state.Path;
            ClipSimpleRectangle = state.SimpleRectangle;
            SetChanged();
        }

        public void SetClip(Region newClip)
        {
            if (PreScale != 1f)
            {
                newClip.Transform(new Matrix(PreScale, 0, 0, PreScale, 0, 0));
            }

            ClippingPath = newClip;
            ClipSimpleRectangle = RectangleF.Empty;
            SetChanged();
        }

        /// <summary>
        /// Retrives the outer bounds of the current clip region adjusted by the prescale factor.
        /// Use outside the interpreter to find the unadjusted clipping region.
        /// </summary>
        /// <returns></returns>
        public RectangleF GetPreScaledClippingBounds()
        {
            if (!ClipSimpleRectangle.IsEmpty)
                return ClipSimpleRectangle;
            return (ClippingPath ?? new Region()).GetBounds(NetCanvas.DummyGraphics);
        }

        public void SetColourSpace(ColourSpace space, bool stroke)
        {
            if (stroke)
                StrokeColourSpace = space;
            else
                FillColourSpace = space;
            SetChanged();
        }

        public void SetColour(PDFColour col, bool stroke)
        {
            if (stroke)
                StrokeColour = col;
            else
                FillColour = col;
            SetChanged();
        }

    }
}
