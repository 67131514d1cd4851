using System;
using System.Drawing;

namespace Splash
{
    /// <summary>
    /// The background of a page, with its grid: plain, square, ruled, graph or isometric.  The grid is also what points
    /// snap to.  Plain, no paper, square and ruled are drawn here; the graph and isometric papers are subclasses
    /// </summary>
    public partial class Paper : Datum
    {
        public enum Papers : byte
        {
            Plain,
            /// <summary>Not even a background colour: the page is transparent</summary>
            NoPaper,
            Square,
            Ruled,
            Graph,
            Isometric,
            /// <summary>Isometric with horizontal lines</summary>
            IsometricH
        }

        public static readonly Color DEFAULTGRIDCOLOUR = Color.FromArgb(255, 160, 200, 255);
        public const float DefaultSpacing = 10;

        public Papers PaperType { get; private set; }
        /// <summary>Spacing of the grid (mm)</summary>
        public float X;
        public float Y;
        /// <summary>Every this many lines of graph paper is a major line</summary>
        public int GraphMultiple;
        public Color GridColour;
        public bool GridVisible = true;
        /// <summary>Size of dots, in pixels, when the grid is drawn as dots</summary>
        public float DotSize = 2;
        protected bool m_Dotted;
        /// <summary>The point of the page (relative to the bottom left) from which the grid is measured</summary>
        public PointF Origin;

        protected Stroke m_PenMajor;
        protected Stroke m_PenMinor;

        protected Paper(Papers type)
        {
            PaperType = type;
            CheckProperties();
        }

        /// <summary>Only for CreateNew</summary>
        private Paper()
            : this(Papers.Plain)
        { }

        /// <summary>Creates a paper of the given type, taking the spacing and colour of the old paper (if any)</summary>
        public static Paper CreateNew(Papers type, Paper old)
        {
            Paper paper;
            switch (type)
            {
                case Papers.Graph:
                    paper = new GraphPaper();
                    break;
                case Papers.Isometric:
                case Papers.IsometricH:
                    paper = new IsometricPaper(type);
                    break;
                default:
                    paper = new Paper(type);
                    break;
            }
            if (old != null)
            {
                paper.X = old.X;
                paper.Y = old.Y;
                paper.GridColour = old.GridColour;
                paper.GridVisible = old.GridVisible;
                paper.Origin = old.Origin;
                paper.m_Dotted = old.m_Dotted;
                paper.CheckProperties();
            }
            return paper;
        }

        /// <summary>Fills in any properties which are not set; called from the constructor</summary>
        protected virtual void CheckProperties()
        {
            if (X < 1)
                X = DefaultSpacing;
            if (Y < 1)
                Y = X;
            if (GridColour.IsEmpty)
                GridColour = DEFAULTGRIDCOLOUR;
        }

        public float XInterval => X;
        public float YInterval => Y;

        /// <summary>Sets the spacing of the grid; a multiple below 1 leaves the multiple unchanged</summary>
        public void SetIntervals(float x, float y, int multiple)
        {
            X = x;
            Y = y;
            if (multiple >= 1)
                GraphMultiple = multiple;
        }

        public override byte TypeByte => PaperType == Papers.NoPaper ? (byte)FileMarkers.NoPaper : (byte)FileMarkers.PlainPaper;

        #region Snapping
        /// <summary>True if this paper has a grid to which points can snap</summary>
        public bool HasGrid => PaperType != Papers.Plain && PaperType != Papers.NoPaper;

        /// <summary>The grid point nearest to the point</summary>
        public virtual PointF SnapPoint2(PointF pt)
        {
            if (!HasGrid)
                return pt;
            float x = (float)Math.Round((pt.X - Origin.X) / X) * X + Origin.X;
            float y = (float)Math.Round((pt.Y + Origin.Y) / Y) * Y - Origin.Y;
            if (PaperType == Papers.Ruled)
                x = pt.X;
            return new PointF(x, y);
        }

        /// <summary>The step in which a length at the given angle (radians) changes when snapping to the grid</summary>
        public float ScalarSnapStep(float indicativeAngle, bool forceSmall)
        {
            if (!HasGrid)
                return forceSmall ? 1 : 0;
            return Math.Abs(Math.Sin(indicativeAngle)) > Math.Abs(Math.Cos(indicativeAngle)) ? Y : X;
        }

        /// <summary>The angles of the lines of the grid (radians); if first90 only those within the first 90 degrees</summary>
        public virtual float[] GetRelevantAngles(bool first90)
        {
            return HasGrid ? new[] { 0, (float)Math.PI / 2 } : new float[0];
        }
        #endregion

        #region Drawing
        /// <summary>Draws the grid (the background colour is drawn by the page)</summary>
        public void Draw(Canvas gr, Page page, float zoom)
        {
            if (!GridVisible || !HasGrid)
                return;
            PreparePens(gr, zoom);
            // some papers (isometric) draw lines running past the page, leaving the page to cut them
            gr.IntersectClip(page.Bounds);
            try
            {
                DrawInternal(gr, page, zoom);
            }
            finally
            {
                gr.RestoreClip();
                m_PenMajor?.Dispose();
                m_PenMinor?.Dispose();
                m_PenMajor = null;
                m_PenMinor = null;
            }
        }

        protected virtual void PreparePens(Canvas gr, float zoom)
        {
            m_PenMajor = gr.CreateStroke(GridColour, 0.2f);
            m_PenMinor = gr.CreateStroke(GridColour, 0.1f);
        }

        /// <summary>Draws lines every X and Y across the page (only horizontal lines for ruled paper); the major pen every GraphMultiple lines</summary>
        protected virtual void DrawInternal(Canvas gr, Page page, float zoom)
        {
            SizeF size = page.Size;
            // The lines start at the first one on the page, counted from the origin so that the major lines stay on it
            int index = (int)Math.Ceiling(-Origin.Y / Y);
            for (float y = -Origin.Y - index * Y; y > -size.Height; y -= Y, index++)
                gr.DrawLine(0, y, size.Width, y, IsMajor(index) ? m_PenMajor : m_PenMinor);
            if (PaperType == Papers.Ruled)
                return;
            index = (int)Math.Ceiling(-Origin.X / X);
            for (float x = Origin.X + index * X; x < size.Width; x += X, index++)
                gr.DrawLine(x, 0, x, -size.Height, IsMajor(index) ? m_PenMajor : m_PenMinor);
        }

        private bool IsMajor(int index) => GraphMultiple <= 1 || index % GraphMultiple == 0;
        #endregion

        #region Data
        public override void Load(DataReader reader)
        {
            base.Load(reader);
            PaperType = (Papers)reader.ReadByte();
            X = reader.ReadSingle();
            Y = reader.ReadSingle();
            GraphMultiple = reader.ReadInt32();
            GridColour = reader.ReadColour();
            GridVisible = reader.ReadBoolean();
            DotSize = reader.ReadSingle();
            m_Dotted = reader.ReadBoolean();
            Origin = reader.ReadPointF();
            CheckProperties();
        }

        public override void Save(DataWriter writer)
        {
            base.Save(writer);
            writer.Write((byte)PaperType);
            writer.Write(X);
            writer.Write(Y);
            writer.Write(GraphMultiple);
            writer.Write(GridColour);
            writer.Write(GridVisible);
            writer.Write(DotSize);
            writer.Write(m_Dotted);
            writer.Write(Origin);
        }

        public override void CopyFrom(Datum other, CopyDepth depth, Mapping mapID)
        {
            base.CopyFrom(other, depth, mapID);
            Paper paper = (Paper)other;
            PaperType = paper.PaperType;
            X = paper.X;
            Y = paper.Y;
            GridColour = paper.GridColour;
            GridVisible = paper.GridVisible;
            DotSize = paper.DotSize;
            m_Dotted = paper.m_Dotted;
            Origin = paper.Origin;
        }

        public override bool IdenticalTo(Datum other, bool checkStyles = true)
        {
            return other is Paper paper && paper.PaperType == PaperType && paper.X == X && paper.Y == Y && paper.GraphMultiple == GraphMultiple
                && paper.GridColour.ToArgb() == GridColour.ToArgb() && paper.GridVisible == GridVisible && paper.m_Dotted == m_Dotted && paper.Origin == Origin;
        }

        public override Datum CreateInstance() => CreateNew(PaperType, null);
        #endregion
    }
}
