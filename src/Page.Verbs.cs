using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

namespace Splash
{
    public partial class Page
    {
        /// <summary>Tells every shape on the page that its environment (such as the paper) has changed</summary>
        public void NotifySettingsChanged(Shape.EnvironmentChanges change)
        {
            foreach (Shape shape in m_Shapes)
                shape.NotifyEnvironmentChanged(change);
            DiscardThumbnail();
        }

        /// <summary>Replaces each selected group with the shapes within it, which are then selected</summary>
        public void Ungroup(Transaction transaction)
        {
            List<Shape> released = new List<Shape>();
            List<Shape> groups = m_Selected.Where(shape => shape is IGroup).ToList();
            if (groups.Count == 0)
                return;
            transaction.Edit(this);
            foreach (Shape group in groups)
            {
                List<Shape> contents = ((IGroup)group).Contents.ToList();
                foreach (Shape shape in contents)
                    transaction.Edit(shape);
                transaction.Delete(group);
                ContentSubstitute(group, contents);
                group.Status = Shape.StatusValues.Deleted;
                released.AddRange(contents);
            }
            FinishedModifyingContents(transaction);
            SelectOnly(released);
        }

        /// <summary>Removes every shape from the page</summary>
        public void Clear(Transaction transaction)
        {
            foreach (Shape shape in m_Shapes.ToList())
                Delete(shape, transaction);
        }

        #region Drawing the whole page
        /// <summary>The size of the whole page (including the margins) in pixels at the given resolution</summary>
        public Size PixelSize(float dpi) => new Size((int)(PhysicalSize.Width * dpi / 25.4f), (int)(PhysicalSize.Height * dpi / 25.4f));

        /// <summary>Draws the whole page (including the margins, but not the selection) with the top left of the paper at the origin of the graphics</summary>
        /// <param name="pixelsPerMM">The scale of the graphics, in its own units per mm</param>
        public void DrawPage(Graphics gr, float pixelsPerMM, StaticView view)
        {
            if (Paper.PaperType != Paper.Papers.NoPaper)
                using (Brush paper = new SolidBrush(BackgroundColour))
                    gr.FillRectangle(paper, 0, 0, PhysicalSize.Width * pixelsPerMM, PhysicalSize.Height * pixelsPerMM);
            GraphicsState state = gr.Save();
            gr.SmoothingMode = SmoothingMode.AntiAlias;
            gr.TranslateTransform(Margin * pixelsPerMM, (Margin + Size.Height) * pixelsPerMM);
            gr.ScaleTransform(pixelsPerMM, pixelsPerMM);
            using (NetCanvas canvas = new NetCanvas(gr, true))
                DrawPage(canvas, pixelsPerMM);
            gr.Restore(state);
        }

        /// <summary>Draws the page onto a canvas which is already transformed to data coordinates</summary>
        public void DrawPage(Canvas canvas, float pixelsPerMM)
        {
            DrawBackground(canvas, pixelsPerMM, pixelsPerMM);
            DrawShapes(canvas, pixelsPerMM, pixelsPerMM, null, false, InvalidationBuffer.NotApplicable);
        }

        /// <summary>An image of the whole page at the given resolution</summary>
        public Bitmap CreatePageImage(float dpi)
        {
            Size size = PixelSize(dpi);
            Bitmap image = new Bitmap(System.Math.Max(1, size.Width), System.Math.Max(1, size.Height));
            image.SetResolution(dpi, dpi);
            using (Graphics gr = Graphics.FromImage(image))
            {
                gr.Clear(Color.White);
                DrawPage(gr, dpi / 25.4f, null);
            }
            return image;
        }
        #endregion
    }
}
