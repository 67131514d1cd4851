/*
 * Represents a point marker as a single vertex, drawn as a plus, cross, square, circle, triangle
 * or filled circle whose half-extent comes from the nested style's size. Creation ends on the
 * first click: Start resets both styles and stores the snapped point, and Choose and Complete only
 * move that point. CreatePath builds a GraphicsPath from the marker type and size.
 * SetStyleParameter discards that path when either value changes, and clears the bounds on any
 * style change. PrepareDraw picks a brush for the solid type and a pen for the others, and
 * InternalDraw then strokes or fills the path to match. Save writes the base data, then the type
 * byte, then the size byte, and Load reads them back in that order.
 */
namespace Splash
{
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System;
    public class Marker : Lined
    {
        #region Constructors

        public Marker()
        {
            MarkerStyle = new MarkerStyleC();
        }

        /// <summary>
        /// Creates a marker already placed at location, so no interactive Start is needed to give
        /// it its one vertex.
        /// </summary>
        public Marker(PointF location, float radius, MarkerStyleC.Types type)
        {
            MarkerStyle = new MarkerStyleC();
            LineStyle.SetDefaults();
            MarkerStyle.SetDefaults();
            Vertices.Add(location);
            MarkerStyle.MarkerType = type;
            // Math.Round rounds halves to even, so a radius of 2.5 gives 2, while 0.3 rounds to 0
            // and Math.Max lifts it to 1.
            MarkerStyle.Size = (byte)Math.Max(1.0, Math.Round(radius));
        }

        public override Shapes ShapeCode => Shapes.Marker;

        public override PointF Centre => Vertices[0];

        /// <summary>
        /// Type and size are served by the nested marker style. LinePattern returns null, so no
        /// dash pattern is offered for markers. Every other parameter falls through to the line
        /// style handling in the base class.
        /// </summary>
        public override StyleBase StyleObjectForParameter(Parameters parameter, bool applyingDefault = false)
        {
            switch (parameter)
            {
                case Parameters.MarkerType:
                case Parameters.MarkerSize:
                    return MarkerStyle;
                case Parameters.LinePattern:
                    return null;
            }

            return base.StyleObjectForParameter(parameter, applyingDefault);
        }
        #endregion



        public override LabelModes LabelMode => LabelModes.NotSupported;

        public override string StatusInformation(bool ongoing)
        {
            return "X = " + Measures.FormatLengthWithoutUnits(Vertices[0].X) + ", Y = " + Measures.FormatLengthWithoutUnits(Vertices[0].Y);
        }

        public override AllowedActions Allows => base.Allows & (~AllowedActions.Rubbery);
        public override GeneralFlags Flags => base.Flags & (~GeneralFlags.ShowParts) | GeneralFlags.DisallowResetToolAfterCreation | GeneralFlags.NoIntersections;

        protected override LineLogics LineLogic => LineLogics.Custom;

        public override PalettePurpose[] GetPalettesToExpand(bool onSelection)
        {
            return new[] { (PalettePurpose)Parameters.MarkerType };
        }

        public PointF Position
        {
            get => Vertices[0];
            set => Vertices[0] = value;
        }

        #region Interactivity
        /// <summary>
        /// Both styles are reset and any existing vertices are replaced by the single snapped
        /// point. Returning Completed ends creation after one click. Position, bounds and path all
        /// read Vertices[0], so this vertex must exist before they are used.
        /// </summary>
        public override VerbResult Start(ClickPosition position)
        {
            LineStyle.SetDefaults();
            MarkerStyle.SetDefaults();
            Vertices.Clear();
            Vertices.Add(position.Snapped);

            return VerbResult.Completed;
        }

        public override VerbResult Cancel(ClickPosition position)
        {
            return VerbResult.Unexpected;
        }

        /// <summary>
        /// Only moves the one vertex; it builds no other state.
        /// </summary>
        public override VerbResult Choose(ClickPosition position)
        {
            Vertices[0] = position.Snapped;
            return VerbResult.Completed;
        }

        public override VerbResult Complete(ClickPosition position)
        {
            Vertices[0] = position.Snapped;
            return VerbResult.Completed;
        }

        public override VerbResult CompleteRetrospective()
        {
            return VerbResult.Completed;
        }

        /// <summary>
        /// Accepts every point passed to it, because the marker has no finer shape to test against.
        /// </summary>
        public override bool HitTestDetailed(PointF clickPoint, float scale, bool treatAsFilled)
        {
            return true;
        }

        #endregion

        #region As visual object
        /// <summary>
        /// The bounds form a square of side twice the size around the vertex. Size 2 at (10,10)
        /// gives (8,8,4,4). The solid circle draws inside only half of this square.
        /// </summary>
        protected override RectangleF CalculateBounds()
        {
            var radius = MarkerStyle.Size;
            return new RectangleF(Vertices[0].X - radius, Vertices[0].Y - radius, radius * 2, radius * 2);
        }
        protected override void CreatePath()
        {
            var centre = Vertices[0];
            var size = (float)MarkerStyle.Size;
            m_Path = new GraphicsPath();

            switch (MarkerStyle.MarkerType)
            {
                // StartFigure keeps the two strokes as separate figures, so no connecting segment
                // joins the end of one to the start of the next.
                case MarkerStyleC.Types.Plus:
                    m_Path.AddLine(centre.X - size, centre.Y, centre.X + size, centre.Y);
                    m_Path.StartFigure();
                    m_Path.AddLine(centre.X, centre.Y - size, centre.X, centre.Y + size);
                    break;
                case MarkerStyleC.Types.Cross:
                    m_Path.AddLine(centre.X - size, centre.Y - size, centre.X + size, centre.Y + size);
                    m_Path.StartFigure();
                    m_Path.AddLine(centre.X + size, centre.Y - size, centre.X - size, centre.Y + size);
                    break;
                case MarkerStyleC.Types.Square:
                    m_Path.StartFigure();
                    // Only three sides are added, running top-right to top-left to bottom-left to
                    // bottom-right. CloseFigure then supplies the fourth side, from bottom-right
                    // back to top-right.
                    m_Path.AddLine(centre.X + size, centre.Y - size, centre.X - size, centre.Y - size);
                    m_Path.AddLine(centre.X - size, centre.Y - size, centre.X - size, centre.Y + size);
                    m_Path.AddLine(centre.X - size, centre.Y + size, centre.X + size, centre.Y + size);
                    m_Path.CloseFigure();
                    break;
                case MarkerStyleC.Types.Circle:
                    m_Path.AddEllipse(centre.X - size, centre.Y - size, size * 2, size * 2);
                    break;
                case MarkerStyleC.Types.SolidCircle:
                    // Halving the size keeps the filled dot visually smaller; size 2 gives a
                    // circle of radius 1.
                    size /= 2;
                    m_Path.AddEllipse(centre.X - size, centre.Y - size, size * 2, size * 2);
                    break;
                case MarkerStyleC.Types.Triangle:
                    m_Path.StartFigure();
                    // Within one figure GraphicsPath joins consecutive lines, so the right base
                    // corner connects to the apex. The apex line then runs to the bottom-left
                    // corner, where the figure started, which completes the triangle.
                    m_Path.AddLine(centre.X - size, centre.Y + size, centre.X + size, centre.Y + size);
                    m_Path.AddLine(centre.X, centre.Y - size, centre.X - size, centre.Y + size);
                    m_Path.CloseFigure();
                    break;
            }
        }

        public override bool IsCut(Scissors scissors)
        {
            return false;
        }

        public override System.Collections.Generic.List<Target> GenerateTargets(UserSocket floating)
        {
            return new System.Collections.Generic.List<Target>{new Target(this, Vertices[0], Target.Types.Vertex, floating, Target.Priorities.Vertex, (float)(Math.PI / 2))};
        }

        public override System.Collections.Generic.List<GrabSpot> GetGrabSpots(float scale)
        {
            return new System.Collections.Generic.List<GrabSpot>();
        }

        private bool IsSolid
        {
            get
            {
                switch (MarkerStyle.MarkerType)
                {
                    case MarkerStyleC.Types.SolidCircle:
                        return true;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// The solid type is filled with the line colour, and EdgeAlpha replaces the colour's alpha
        /// only when it is below 255. Outline types use the shared pen setup instead.
        /// </summary>
        protected override void PrepareDraw(DrawResources resources)
        {
            if (IsSolid)
            {
                var colour = resources.EdgeAlpha == 255 ? LineStyle.Colour : Color.FromArgb(resources.EdgeAlpha, LineStyle.Colour);
                resources.MainBrush = resources.Graphics.CreateFill(colour);
            }
            else
            {
                DefaultPrepareLineDraw(resources, LineStyle);
            }
        }

        /// <summary>
        /// Outline types always have their path stroked. The solid type is stroked only while
        /// highlighted and is filled whenever a brush exists. Square, circle and triangle also get
        /// a tiny centre dot, but only at full opacity.
        /// </summary>
        protected override void InternalDraw(Canvas gr, DrawResources resources)
        {
            EnsurePath(false);
            var solid = IsSolid;
            var cross = false;
            switch (MarkerStyle.MarkerType)
            {
                case MarkerStyleC.Types.Square:
                case MarkerStyleC.Types.Circle:
                case MarkerStyleC.Types.Triangle:
                    cross = true;
                    break;
            }

            if (resources.MainPen != null)
            {
                if (!solid || resources.Highlight)
                {
                    gr.Path(m_Path, resources.MainPen, null);
                    if (cross && resources.EdgeAlpha == 255)
                    {
                        // 25.4 divided by the horizontal DPI is about 0.265 at 96 DPI. It serves
                        // as both the stroke width and the line length, which gives a dot roughly
                        // one device pixel across at the vertex.
                        var pixel = 25.4f / gr.DpiX;
                        Stroke stroke = gr.CreateStroke(resources.MainPen.Color, pixel);
                        gr.DrawLine(Vertices[0].X - pixel / 2, Vertices[0].Y, Vertices[0].X + pixel / 2, Vertices[0].Y, stroke);
                        // A new stroke is created on every draw, so it is disposed here to avoid
                        // leaking it.
                        stroke.Dispose();
                    }
                }
            }

            if (resources.MainBrush != null && solid)
            {
                gr.Path(m_Path, null, resources.MainBrush);
            }
        }
        #endregion

        /// <summary>
        /// Prepares a fixed black, 1-wide solid-line sample at (18,18). The marker style is left as
        /// it stands.
        /// </summary>
        public void InitialiseGUISample()
        {
            LineStyle.Colour = Color.Black;
            LineStyle.Width = 1f;
            LineStyle.Pattern = DashStyle.Solid;
            Vertices.Clear();
            Vertices.Add(new PointF(18f, 18f));
        }

        #region Styling

        public override void SetStyleParameter(Parameters parameter, int newValue, StyleBase.Reason reason)
        {
            base.SetStyleParameter(parameter, newValue, reason);
            // Bounds are cleared for every parameter because size affects them. The path is
            // discarded only for size and type, since colour or width changes do not alter the
            // geometry.
            m_Bounds = RectangleF.Empty;
            switch (parameter)
            {
                case Parameters.MarkerSize:
                case Parameters.MarkerType:
                    DiscardPath();
                    break;
            }
        }

        /// <summary>
        /// The cast throws if other is not a Marker. From User depth upward, the values are copied
        /// into this marker's own style object. At shallower depths the other marker's style object
        /// is shared by reference, so a later change made through either marker affects both.
        /// </summary>
        public override void CopyFrom(Datum other, CopyDepth depth, Mapping mapID)
        {
            base.CopyFrom(other, depth, mapID);
            var mark = (Marker)other;
            if (depth >= CopyDepth.User)
                MarkerStyle.CopyFrom(mark.MarkerStyle);
            else
                MarkerStyle = mark.MarkerStyle;
        }
        #endregion

        #region File I/O
        /// <summary>
        /// The order written here must stay identical to the order Load reads.
        /// </summary>
        public override void Save(DataWriter writer)
        {
            base.Save(writer);
            MarkerStyle.Write(writer);
        }

        public override void Load(DataReader reader)
        {
            base.Load(reader);
            // Load replaces the style object with a new one, which breaks any sharing set up by a
            // shallow CopyFrom.
            MarkerStyle = MarkerStyleC.Read(reader);
        }
        #endregion
        public MarkerStyleC MarkerStyle;
        public class MarkerStyleC : StyleBase
        {
            /// <summary>
            /// Saved files store these values as bytes 0 to 5, so reordering the members would
            /// change what existing files load as.
            /// </summary>
            public enum Types : byte { Plus, Cross, Square, Circle, Triangle, SolidCircle }

            public byte Size;
            public Types MarkerType;

            private static readonly Parameters[] Applicable = { Parameters.MarkerSize, Parameters.MarkerType };

            public void SetDefaults()
            {
                Size = 2;
                MarkerType = Types.Plus;
            }

            /// <summary>
            /// The stored format is one type byte followed by one size byte, the order Read
            /// expects.
            /// </summary>
            public void Write(DataWriter writer)
            {
                writer.Write((byte)MarkerType);
                writer.Write(Size);
            }

            public static MarkerStyleC Read(DataReader reader)
            {
                var style = new MarkerStyleC();
                style.MarkerType = (Marker.MarkerStyleC.Types)reader.ReadByte();
                style.Size = reader.ReadByte();
                return style;
            }

            public override void CopyFrom(StyleBase other)
            {
                var mSO = (MarkerStyleC)other;
                MarkerType = mSO.MarkerType;
                Size = mSO.Size;
            }

            /// <summary>
            /// Returns 0 for any parameter this style does not own.
            /// </summary>
            public override int ParameterValue(Parameters parameter)
            {
                switch (parameter)
                {
                    case Parameters.MarkerType:
                        return (byte)MarkerType;
                    case Parameters.MarkerSize:
                        return Size;
                }
                return 0;
            }

            /// <summary>
            /// Casting to byte keeps only the low eight bits, so a size of 258 becomes 2.
            /// </summary>
            public override void SetParameterValue(int value, Parameters parameter, Reason reason)
            {
                switch (parameter)
                {
                    case Parameters.MarkerType:
                        MarkerType = (Types)(byte)value;
                        break;
                    case Parameters.MarkerSize:
                        Size = (byte)value;
                        break;
                }
            }

            /// <summary>
            /// Returns the same static array on every call.
            /// </summary>
            public override Parameters[] ApplicableParameters()
            {
                return Applicable;
            }

            /// <summary>
            /// The cast throws if other is not a MarkerStyleC. Two styles count as identical only
            /// when both size and type match.
            /// </summary>
            public override bool IdenticalTo(StyleBase other)
            {
                var nother = (MarkerStyleC)other;
                if (Size != nother.Size) return false;
                if (MarkerType != nother.MarkerType) return false;
                return true;
            }
        }
    }
}
