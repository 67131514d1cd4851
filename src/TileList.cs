/*
 * A Windows Forms panel that lays out images in a wrapping grid of equal cells and lets the user
 * reorder them, or move them into another such panel, by dragging. One list holds the tiles, and a
 * tile's index in it decides its cell. Every change to that list ends in TilesChanged, which
 * resizes the scroll area and repaints. A left press selects the tile under the mouse, and moving
 * far enough starts a drag that carries the source list and the tile. The list that receives the
 * drop works out an insert index, removes the tile from its source, inserts it and raises
 * TileMoved.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Splash
{
    /// <summary>
    /// Images (tiles) in rows, in order.  Tiles are dragged to move them within the list or to another TileList
    /// </summary>
    [DefaultEvent(nameof(TileMoved))]
    public class TileList : Panel, IEnumerable<TileList.Tile>
    {
        /// <summary>An item in the list, shown by its image</summary>
        public class Tile
        {
            public Image Image;
        }

        /// <summary>What is dragged</summary>
        private class DraggedTile
        {
            public TileList Source;
            public Tile Tile;
        }

        private const int IMAGEMARGIN = 4;

        /// <summary>
        /// Display order: the tile at index i is drawn at row i / Columns, column i % Columns.
        /// </summary>
        private readonly List<Tile> m_Tiles = new List<Tile>();
        private Tile m_Selected;
        private Point m_MouseDownAt;
        /// <summary>
        /// True only between a left press and either the release or the start of a drag, so one
        /// press starts at most one drag.
        /// </summary>
        private bool m_MouseDown;

        /// <summary>Raised on the list into which a tile was dropped</summary>
        public event EventHandler TileMoved;

        public TileList()
        {
            DoubleBuffered = true;
            ResizeRedraw = true;
        }

        public Size TileSize { get; set; } = new Size(48, 48);

        /// <summary>Whether the selected tile is shown highlighted</summary>
        [DefaultValue(true)]
        public bool AllowSelection { get; set; } = true;

        /// <summary>True if the tiles cannot be reordered within this list (though they can be dragged in and out)</summary>
        [DefaultValue(false)]
        public bool NoRearrange { get; set; }

        /// <summary>The tile last pressed with the mouse; null if the mouse was last pressed away from the tiles</summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public Tile Selected => m_Selected;

        public void Add(Tile tile)
        {
            Insert(m_Tiles.Count, tile);
        }

        public void Remove(Tile tile)
        {
            m_Tiles.Remove(tile);
            if (m_Selected == tile)
                m_Selected = null;
            TilesChanged();
        }

        public void Clear()
        {
            m_Tiles.Clear();
            m_Selected = null;
            TilesChanged();
        }

        public IEnumerator<Tile> GetEnumerator() => m_Tiles.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => m_Tiles.GetEnumerator();

        private void Insert(int index, Tile tile)
        {
            // Clamping lets an index beyond the end append the tile rather than throw.
            m_Tiles.Insert(Math.Min(index, m_Tiles.Count), tile);
            TilesChanged();
        }

        private void TilesChanged()
        {
            // Ceiling division, e.g. 7 tiles in 3 columns gives (7 + 2) / 3 = 3 rows, and 0 tiles
            // gives 0 rows. Only the height is set, so the grid scrolls vertically only.
            int rows = (m_Tiles.Count + Columns - 1) / Columns;
            AutoScrollMinSize = new Size(AutoScrollMinSize.Width, rows * TileSize.Height);
            Invalidate();
        }

        #region Positions
        /// <summary>
        /// There is at least one column even when the panel is narrower than a tile or
        /// TileSize.Width is 0, e.g. a width of 200 with 48-pixel tiles gives 4 columns.
        /// </summary>
        private int Columns => Math.Max(1, ClientSize.Width / Math.Max(1, TileSize.Width));

        private Rectangle TileBounds(int index)
        {
            // AutoScrollPosition is zero or negative, so adding it shifts the cells up and left as
            // the panel scrolls. Unscrolled, index 5 in 4 columns sits at (48, 48).
            return new Rectangle(index % Columns * TileSize.Width + AutoScrollPosition.X, index / Columns * TileSize.Height + AutoScrollPosition.Y, TileSize.Width, TileSize.Height);
        }

        /// <summary>The tile at the point; null if none</summary>
        private Tile TileAt(Point point)
        {
            for (int index = 0; index < m_Tiles.Count; index++)
                if (TileBounds(index).Contains(point))
                    return m_Tiles[index];
            return null;
        }

        /// <summary>The index at which a tile dropped at the point goes</summary>
        private int InsertIndexAt(Point point)
        {
            // Adding half a tile width rounds to the nearest gap between cells, e.g. X = 70 with
            // 48-pixel tiles gives (70 + 24) / 48 = 1, before the second tile. A column equal to
            // Columns means after the last tile of that row.
            int column = Math.Min(Columns, Math.Max(0, (point.X - AutoScrollPosition.X + TileSize.Width / 2) / TileSize.Width));
            int row = Math.Max(0, (point.Y - AutoScrollPosition.Y) / TileSize.Height);
            // Capping at the count makes drops below or after the last tile append.
            return Math.Min(m_Tiles.Count, row * Columns + column);
        }
        #endregion

        #region Drawing and mouse
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            for (int index = 0; index < m_Tiles.Count; index++)
            {
                Rectangle bounds = TileBounds(index);
                // Cells outside the area being repainted are skipped.
                if (!bounds.IntersectsWith(e.ClipRectangle))
                    continue;
                // The highlight fills the whole cell, while the image is drawn inset by
                // IMAGEMARGIN.
                if (AllowSelection && m_Tiles[index] == m_Selected)
                    using (SolidBrush br = new SolidBrush(GUIUtilities.ORANGESELECT))
                        e.Graphics.FillRectangle(br, bounds);
                Image image = m_Tiles[index].Image;
                if (image == null)
                    continue;
                bounds.Inflate(-IMAGEMARGIN, -IMAGEMARGIN);
                e.Graphics.DrawImage(image, GraphicsUtilities.CalcDestRect(image.Size, bounds), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, Enabled ? GUIUtilities.DrawImageNormal : GUIUtilities.DrawImageDisableNearGrey);
            }
        }

        protected override void OnResize(EventArgs eventargs)
        {
            base.OnResize(eventargs);
            TilesChanged();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // A press away from the tiles clears the selection.
            m_Selected = TileAt(e.Location);
            m_MouseDown = e.Button == MouseButtons.Left;
            m_MouseDownAt = e.Location;
            Invalidate();
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!m_MouseDown || m_Selected == null)
                return;
            Size drag = SystemInformation.DragSize;
            // Movement within half the system drag size on both axes does not count as a drag,
            // e.g. a 4x4 DragSize ignores moves of up to 2 pixels.
            if (Math.Abs(e.X - m_MouseDownAt.X) <= drag.Width / 2 && Math.Abs(e.Y - m_MouseDownAt.Y) <= drag.Height / 2)
                return;
            // Cleared first so that mouse moves after the drag has ended do not start another
            // drag.
            m_MouseDown = false;
            DoDragDrop(new DraggedTile { Source = this, Tile = m_Selected }, DragDropEffects.Move);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            m_MouseDown = false;
            base.OnMouseUp(e);
        }
        #endregion

        #region Dropping
        private DraggedTile GetDragged(DragEventArgs e)
        {
            DraggedTile dragged = e.Data.GetData(typeof(DraggedTile)) as DraggedTile;
            // Refuses data that is not a tile and, when NoRearrange is set, tiles from this same
            // list. Tiles from other lists are still accepted.
            if (dragged == null || dragged.Source == this && NoRearrange)
                return null;
            return dragged;
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);
            e.Effect = GetDragged(e) != null ? DragDropEffects.Move : DragDropEffects.None;
        }

        protected override void OnDragDrop(DragEventArgs e)
        {
            base.OnDragDrop(e);
            DraggedTile dragged = GetDragged(e);
            if (dragged == null)
                return;
            // The drop point arrives in screen coordinates.
            int index = InsertIndexAt(PointToClient(new Point(e.X, e.Y)));
            // Removing a tile shifts the later tiles back by one. For A,B,C,D, dropping A at index
            // 3 (before D) becomes index 2, giving B,C,A,D.
            if (dragged.Source == this && m_Tiles.IndexOf(dragged.Tile) < index)
                index--;
            // Removing through the source also clears its selection if that tile was selected, and
            // repaints it.
            dragged.Source.Remove(dragged.Tile);
            Insert(index, dragged.Tile);
            // Raised only after the tile is in its new place, and only on the receiving list.
            TileMoved?.Invoke(this, EventArgs.Empty);
        }
        #endregion
    }
}
