using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;

namespace Splash
{
    public partial class EditableView
    {
        #region Prompts and status
        /// <summary>Raised when the prompts or status text change</summary>
        public event System.Action PromptsChanged;

        /// <summary>Advice on what the user can do next (from the ongoing shape, the selected shape or the tool)</summary>
        public List<Shape.Prompt> Prompts { get; private set; } = new List<Shape.Prompt>();

        /// <summary>Information about the ongoing or selected shape (its size etc.), or a message about the last action</summary>
        public string StatusText { get; private set; } = "";

        /// <summary>A message shown as the status text until the prompts are next updated</summary>
        private string m_StatusMessage;

        private void SetStatusText(string text)
        {
            m_StatusMessage = text;
            UpdatePrompts();
        }

        /// <summary>Collects the prompts and status text for what the user is doing now</summary>
        private void UpdatePrompts()
        {
            List<Shape.Prompt> prompts = new List<Shape.Prompt>();
            string status = "";
            if (m_SettingOrigin)
                prompts.Add(new Shape.Prompt(Shape.ShapeVerbs.Choose, "SetOrigin_Click", "SetOrigin_Click", "Verb_SetOrigin"));
            else if (OngoingShape != null)
            {
                prompts.AddRange(OngoingShape.GetPrompts() ?? new List<Shape.Prompt>());
                status = OngoingShape.StatusInformation(true);
            }
            else if (Shape.GetClass(EffectiveTool) == Shape.Classes.Selector)
            {
                if (CurrentPage?.SelectedCount == 1)
                {
                    Shape selected = CurrentPage.SelectedShapes.First();
                    prompts.AddRange(selected.GetPrompts() ?? new List<Shape.Prompt>());
                    status = selected.StatusInformation(false);
                }
            }
            else
            {
                if (m_ToolShape == null)
                {
                    try
                    {
                        m_ToolShape = Shape.CreateShape(EffectiveTool);
                    }
                    catch (InvalidDataException)
                    { }
                }
                if (m_ToolShape != null)
                    prompts.AddRange(m_ToolShape.GetPrompts() ?? new List<Shape.Prompt>());
            }
            if (m_StatusMessage != null)
                status = m_StatusMessage;
            m_StatusMessage = null;
            Prompts = prompts;
            StatusText = status ?? "";
            PromptsChanged?.Invoke();
        }
        #endregion

        #region Text flow and excluded area
        private bool m_ShowTextFlow;

        /// <summary>True to show the order in which the user moves between the shapes into which they can type</summary>
        public bool ShowTextFlow
        {
            get { return m_ShowTextFlow; }
            set
            {
                if (value == m_ShowTextFlow)
                    return;
                m_ShowTextFlow = value;
                InvalidateAll(InvalidationBuffer.All);
            }
        }

        /// <summary>Recalculates the shapes into which the user can type (after the protection changes)</summary>
        public void RefreshTypingFlow()
        {
            CurrentPage?.DecacheUserTextShapes();
            if (ShowTextFlow)
                InvalidateAll(InvalidationBuffer.All);
        }

        private void DrawTextFlow(Canvas canvas, float scale)
        {
            if (!ShowTextFlow)
                return;
            int index = 1;
            PointF previous = PointF.Empty;
            using (Stroke pen = canvas.CreateStroke(Color.DarkOrange, 1.5f / scale))
            using (Fill fill = canvas.CreateFill(Color.DarkOrange))
            using (Font font = new Font(FontFamily.GenericSansSerif, 8 / scale))
                foreach (Shape shape in CurrentPage.UserTextShapes)
                {
                    PointF centre = shape.Centre;
                    if (index > 1)
                        canvas.DrawLine(previous, centre, pen);
                    canvas.Ellipse(Geometry.RectangleFromPoint(centre, 8 / scale), null, fill);
                    canvas.DrawString(index.ToString(), font, canvas.WhiteBrush, Geometry.RectangleFromPoint(centre, 8 / scale), GraphicsUtilities.StringFormatCentreCentre);
                    previous = centre;
                    index++;
                }
        }

        private bool m_DisplayExcludedArea = true;

        /// <summary>True to shade the area of a page with restricted creation in which the user cannot create shapes</summary>
        public bool DisplayExcludedArea
        {
            get { return m_DisplayExcludedArea; }
            set
            {
                m_DisplayExcludedArea = value;
                InvalidateAll(InvalidationBuffer.ExcludedArea);
            }
        }

        private void DrawExcludedArea(Canvas canvas, float scale)
        {
            if (!DisplayExcludedArea || !CurrentPage.EffectiveRestrictCreation)
                return;
            // Drawn grey on a mask, on which the permitted area is drawn white, which is left clear over the page
            RectangleF area = RectangleF.Intersect(CurrentPage.Bounds, canvas.ClipBounds);
            if (area.Width <= 0 || area.Height <= 0)
                return;
            using (Bitmap mask = new Bitmap((int)Math.Ceiling(area.Width * scale), (int)Math.Ceiling(area.Height * scale)))
            {
                using (Graphics gr = Graphics.FromImage(mask))
                using (NetCanvas maskCanvas = new NetCanvas(gr))
                {
                    gr.Clear(Color.FromArgb(80, Color.Gray));
                    gr.ScaleTransform(scale, scale);
                    gr.TranslateTransform(-area.X, -area.Y);
                    CurrentPage.DrawPermittedAreaShapes(maskCanvas, scale, scale);
                }
                mask.MakeTransparent(Color.White);
                ((NetCanvas)canvas).Underlying.DrawImage(mask, area);
            }
        }
        #endregion

        #region Images
        /// <summary>Draws the page (or just the selected shapes) as an image, at the current zoom</summary>
        public Image CreateImage(bool selectedOnly, bool includeBackground, bool includeSelection)
        {
            RectangleF area = selectedOnly ? CurrentPage.SelectedRefreshBoundary() : CurrentPage.Bounds;
            if (area.IsEmpty)
                area = CurrentPage.Bounds;
            float scale = PixelsPerUnit;
            Bitmap image = new Bitmap(Math.Max(1, (int)Math.Ceiling(area.Width * scale)), Math.Max(1, (int)Math.Ceiling(area.Height * scale)));
            using (Graphics gr = Graphics.FromImage(image))
            {
                gr.SmoothingMode = SmoothingMode.AntiAlias;
                gr.ScaleTransform(scale, scale);
                gr.TranslateTransform(-area.X, -area.Y);
                using (NetCanvas canvas = new NetCanvas(gr))
                {
                    if (includeBackground)
                        CurrentPage.DrawBackground(canvas, scale, scale);
                    if (selectedOnly)
                    {
                        foreach (Shape shape in CurrentPage.Shapes.Where(CurrentPage.IsShapeSelected))
                            shape.Draw(canvas, scale, scale, null, InvalidationBuffer.NotApplicable);
                    }
                    else
                        CurrentPage.DrawShapes(canvas, scale, scale, null, false, InvalidationBuffer.NotApplicable);
                    if (includeSelection)
                        CurrentPage.DrawSelected(canvas, null, scale, scale, false);
                }
            }
            return image;
        }

        /// <summary>Adds the image (read from the stream) to the page as a new shape, within the visible part of the page</summary>
        public void ImportImage(Stream stream)
        {
            if (CurrentPage == null)
                return;
            ConcludeOngoing(false);
            MemoryImage data;
            SizeF size;
            using (Image image = Image.FromStream(stream))
            {
                data = new MemoryImage(image);
                size = new SizeF(image.Width * 25.4f / Math.Max(1, image.HorizontalResolution), image.Height * 25.4f / Math.Max(1, image.VerticalResolution));
            }
            RectangleF area = ViewableArea(true);
            float reduce = Math.Min(1, Math.Min(area.Width / size.Width, area.Height / size.Height));
            size = new SizeF(size.Width * reduce, size.Height * reduce);
            PointF centre = Geometry.Centre(area);
            SharedImage shared = CurrentDocument.AddSharedBitmapFromMemoryImage(data);
            ImageShape shape = new ImageShape(shared, new RectangleF(centre.X - size.Width / 2, centre.Y - size.Height / 2, size.Width, size.Height));
            Transaction transaction = new Transaction();
            transaction.Create(shape);
            CurrentPage.AddNew(shape, transaction);
            CurrentPage.SelectOnly(shape);
            Globals.Root.StoreNewTransaction(transaction);
            InvalidateAll(InvalidationBuffer.All);
        }
        #endregion
    }
}
