using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Splash
{
    /// <summary>
    /// A grid of cells (TableCell, held in order along the rows) into which text is typed.  It is created by dragging or
    /// clicking its opposite corners; the rows can be made taller or shorter by dragging the grab spots of the cells
    /// </summary>
    public class Table : Shape.Container
    {
        private const int DEFAULTROWS = 3;
        private const int DEFAULTCOLUMNS = 3;
        private static readonly SizeF DEFAULTSIZE = new SizeF(60, 24);
        private const float MINIMUMROW = 3;

        private List<float> m_RowHeights = new List<float>();
        private List<float> m_ColumnWidths = new List<float>();
        private PointF m_Start;

        public Table()
        {
            FillStyle.Pattern = FillStyleC.Patterns.Empty;
            LineStyle.Width = 0.3f;
        }

        public override Shapes ShapeCode => Shapes.Table;

        public override AllowedActions Allows => AllowedActions.TransformMove | AllowedActions.Copy | AllowedActions.Delete | AllowedActions.ChangeLevel | AllowedActions.HasColour | AllowedActions.Group;

        public override GeneralFlags Flags => GeneralFlags.NoIntersections | GeneralFlags.NotWithinContainer;

        public override LabelModes LabelMode => LabelModes.NotSupported;

        public override bool Degenerate => m_Shapes.Count == 0;

        public int Rows => m_RowHeights.Count;
        public int Columns => m_ColumnWidths.Count;

        public TableCell Cell(int row, int column) => (TableCell)m_Shapes[row * Columns + column];

        /// <summary>The cell at the point (null if none)</summary>
        public TableCell CellAt(PointF point) => m_Shapes.OfType<TableCell>().FirstOrDefault(cell => cell.Bounds.Contains(point));

        #region Creation
        public override VerbResult Start(ClickPosition position)
        {
            m_Start = position.Snapped;
            SetRectangle(new RectangleF(m_Start, SizeF.Empty));
            return VerbResult.Continuing;
        }

        public override VerbResult Float(ClickPosition position)
        {
            SetRectangle(Geometry.RectangleFromPoints(m_Start, position.Snapped));
            return VerbResult.Continuing;
        }

        public override VerbResult Choose(ClickPosition position)
        {
            Float(position);
            return Complete(position);
        }

        public override VerbResult Complete(ClickPosition position)
        {
            CreateCells();
            return VerbResult.Completed;
        }

        public override VerbResult CompleteRetrospective()
        {
            CreateCells();
            return VerbResult.Completed;
        }

        /// <summary>Divides the rectangle (or one of the default size, if it is too small) into the default number of cells</summary>
        private void CreateCells()
        {
            if (m_Shapes.Count > 0)
                return;
            RectangleF rectangle = m_Rectangle;
            if (rectangle.Width < DEFAULTCOLUMNS * MINIMUMROW || rectangle.Height < DEFAULTROWS * MINIMUMROW)
                rectangle = new RectangleF(m_Start, DEFAULTSIZE);
            m_RowHeights = Enumerable.Repeat(rectangle.Height / DEFAULTROWS, DEFAULTROWS).ToList();
            m_ColumnWidths = Enumerable.Repeat(rectangle.Width / DEFAULTCOLUMNS, DEFAULTCOLUMNS).ToList();
            SetRectangle(rectangle);
            for (int index = 0; index < DEFAULTROWS * DEFAULTCOLUMNS; index++)
                m_Shapes.Add(TableCell.CreateForTable(this));
            Layout(null);
        }
        #endregion

        #region Layout and grab spots
        /// <summary>Places the cells from the row heights and column widths (and arranges their contents)</summary>
        private void Layout(Transaction transaction)
        {
            SetRectangle(new RectangleF(m_Rectangle.Location, new SizeF(m_ColumnWidths.Sum(), m_RowHeights.Sum())));
            float y = m_Rectangle.Y;
            for (int row = 0; row < Rows; row++)
            {
                float x = m_Rectangle.X;
                for (int column = 0; column < Columns; column++)
                {
                    TableCell cell = Cell(row, column);
                    cell.SetRectangle(new RectangleF(x, y, m_ColumnWidths[column], m_RowHeights[row]));
                    cell.FinishedModifyingContents(transaction);
                    x += m_ColumnWidths[column];
                }
                y += m_RowHeights[row];
            }
            DiscardBounds();
        }

        /// <summary>The grab spots in the middle of the top and bottom of the cell, which move the edges of its row (ShapeIndex is the number of the edge from the top)</summary>
        internal List<GrabSpot> GetGrabsForCell(TableCell cell)
        {
            int row = m_Shapes.IndexOf(cell) / Math.Max(Columns, 1);
            RectangleF bounds = cell.Bounds;
            return new List<GrabSpot>
            {
                new GrabSpot(cell, GrabTypes.CellTopCentre, new PointF(bounds.X + bounds.Width / 2, bounds.Top), row),
                new GrabSpot(cell, GrabTypes.CellBottomCentre, new PointF(bounds.X + bounds.Width / 2, bounds.Bottom), row + 1)
            };
        }

        public override bool StartGrabMove(GrabMovement grab)
        {
            return grab.GrabType == GrabTypes.CellTopCentre || grab.GrabType == GrabTypes.CellBottomCentre || grab.GrabType == GrabTypes.Move;
        }

        /// <summary>Moves the edge of a row: the top edge of the table moves the table; any other edge changes the height of the row above it</summary>
        protected internal override void DoGrabMove(GrabMovement move)
        {
            if (move.GrabType != GrabTypes.CellTopCentre && move.GrabType != GrabTypes.CellBottomCentre)
            {
                base.DoGrabMove(move);
                return;
            }
            float y = move.Current.Snapped.Y;
            int edge = move.ShapeIndex;
            if (edge == 0)
            {
                float height = m_RowHeights[0] + m_Rectangle.Top - y;
                if (height < MINIMUMROW)
                    return;
                m_RowHeights[0] = height;
                m_Rectangle.Y = y;
            }
            else
            {
                float top = m_Rectangle.Top + m_RowHeights.Take(edge - 1).Sum();
                if (y - top < MINIMUMROW)
                    return;
                m_RowHeights[edge - 1] = y - top;
            }
            Layout(null);
        }
        #endregion

        #region Clicks
        /// <summary>Double-clicking types in the cell under the mouse</summary>
        public override void DoDoubleClick(EditableView view, ClickPosition.Sources source)
        {
            PointF point = view.ClientToData(view.CursorPositionLocalAction);
            (CellAt(point) ?? m_Shapes.OfType<TableCell>().FirstOrDefault())?.DoDoubleClick(view, source);
        }

        public override string DoubleClickText() => Strings.Item("Edit_Text", false);

        /// <summary>Clicking on the table with the table tool types in the cell clicked</summary>
        public override VerbResult ClickExisting(ClickPosition position)
        {
            TableCell cell = CellAt(position.Exact);
            if (cell == null || IsProtected(ProtectOptions.Text))
                return VerbResult.Unexpected;
            cell.CreateLabel(null);
            return VerbResult.Unchanged;
        }
        #endregion

        #region Drawing
        /// <summary>The cells are drawn, then the lines between them</summary>
        protected override void InternalDraw(Canvas gr, DrawResources resources)
        {
            Stroke pen = resources.MainPen;
            resources.MainPen = null;
            base.InternalDraw(gr, resources);
            resources.MainPen = pen;
            if (pen == null)
                return;
            float y = m_Rectangle.Top;
            for (int row = 0; row <= Rows; row++)
            {
                gr.DrawLine(m_Rectangle.Left, y, m_Rectangle.Right, y, pen);
                if (row < Rows)
                    y += m_RowHeights[row];
            }
            float x = m_Rectangle.Left;
            for (int column = 0; column <= Columns; column++)
            {
                gr.DrawLine(x, m_Rectangle.Top, x, m_Rectangle.Bottom, pen);
                if (column < Columns)
                    x += m_ColumnWidths[column];
            }
        }
        #endregion

        #region Data
        public override void ApplyTransformation(Transformation transformation)
        {
            base.ApplyTransformation(transformation);
            m_RowHeights = m_RowHeights.Select(height => { transformation.TransformScalar(ref height); return height; }).ToList();
            m_ColumnWidths = m_ColumnWidths.Select(width => { transformation.TransformScalar(ref width); return width; }).ToList();
        }

        public override void EditorModified()
        {
            base.EditorModified();
            Layout(null);
        }

        public override void Load(DataReader reader)
        {
            base.Load(reader);
            m_RowHeights = reader.ReadListCustom(r => r.ReadSingle());
            m_ColumnWidths = reader.ReadListCustom(r => r.ReadSingle());
        }

        public override void Save(DataWriter writer)
        {
            base.Save(writer);
            writer.WriteListCustom(m_RowHeights, (w, height) => w.Write(height));
            writer.WriteListCustom(m_ColumnWidths, (w, width) => w.Write(width));
        }

        public override void CopyFrom(Datum other, CopyDepth depth, Mapping mapID)
        {
            base.CopyFrom(other, depth, mapID);
            Table table = (Table)other;
            m_RowHeights = new List<float>(table.m_RowHeights);
            m_ColumnWidths = new List<float>(table.m_ColumnWidths);
            m_Start = table.m_Start;
        }
        #endregion
    }

    /// <summary>
    /// The text typed in a table cell: it is as wide as the cell (see SetHorizontal), wraps within it, and is placed
    /// vertically by the cell
    /// </summary>
    public class CellText : TextLine
    {
        private const float MARGIN = 1;

        public CellText()
        { }

        /// <param name="left">The left end of the line on which the text starts</param>
        /// <param name="right">The right end</param>
        public CellText(PointF left, PointF right)
        {
            m_Origin = left;
            m_Width = Math.Max(right.X - left.X, 2 * MARGIN + 1);
            m_Label = "";
            CreateText();
        }

        public override Shapes ShapeCode => Shapes.CellText;

        public override AllowedActions Allows => AllowedActions.Typing | AllowedActions.HasColour;

        public override bool Degenerate => false;

        public override void CreateText()
        {
            if (Text == null)
                Text = new SimpleTextEngine(this);
        }

        /// <summary>Sets the left and right of the text (the edges of the cell)</summary>
        public void SetHorizontal(float left, float right)
        {
            m_Origin.X = left;
            m_Width = Math.Max(right - left, 2 * MARGIN + 1);
            ClearTextCache();
        }

        public override float TextAllowedWidth => m_Width - 2 * MARGIN;

        protected override void SetTextTransforms()
        {
            SetTextTransforms(new PointF(m_Origin.X + MARGIN, m_Origin.Y), 0, new SizeF(TextAllowedWidth, 0));
        }

        /// <summary>The text is as wide as the cell (so that the cell only moves it vertically)</summary>
        protected override RectangleF CalculateBounds()
        {
            RectangleF text = CalculateTextBounds(true);
            return new RectangleF(m_Origin.X, text.Top, m_Width, text.Height);
        }

        /// <summary>Typing which changes the text lets the cell arrange it again</summary>
        public override VerbResult CombinedKey(Keys key, char ch, Page page, bool simulated, EditableView fromView)
        {
            VerbResult result = base.CombinedKey(key, ch, page, simulated, fromView);
            if (result == VerbResult.Continuing)
            {
                DiscardBounds();
                (Parent as IShapeContainer)?.FinishedModifyingContents(null);
            }
            return result;
        }
    }
}
