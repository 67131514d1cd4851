using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Splash
{
    /// <summary>
    /// A button showing the image of a page (made when first needed, by an ImageManager) and its page number; clicking it
    /// selects or deselects the page
    /// </summary>
    [ToolboxItem(false)]
    public class WizardPageButton : Control
    {
        public readonly int PageIndex;
        private readonly Func<int, Image> m_GetImage;
        private readonly ImageManager m_Manager;
        private bool m_Selected;
        private Image m_Image;
        private bool m_Requested;
        private bool m_Failed;

        /// <summary>Gives the number shown for the page from its index (by default the index counting from 1)</summary>
        public Func<int, string> PageNumberFunction;

        /// <summary>Raised when the user clicks the button (not when Selected is set by the program)</summary>
        public event EventHandler UserChangedSelected;

        /// <param name="getImage">Makes the image of the page (from the index); may be called on another thread</param>
        public WizardPageButton(int pageIndex, Func<int, Image> getImage, ImageManager manager)
        {
            PageIndex = pageIndex;
            m_GetImage = getImage;
            m_Manager = manager;
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
            Cursor = Cursors.Hand;
        }

        public bool Selected
        {
            get { return m_Selected; }
            set
            {
                m_Selected = value;
                Invalidate();
            }
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            Selected = !Selected;
            UserChangedSelected?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (!m_Requested)
            {
                m_Requested = true;
                m_Manager.Request(this);
            }
            int textHeight = Font.Height + 2;
            Rectangle area = new Rectangle(4, 4, Width - 8, Height - 8 - textHeight);
            if (m_Selected)
                e.Graphics.FillRectangle(SystemBrushes.Highlight, ClientRectangle);
            if (m_Image != null)
                e.Graphics.DrawImage(m_Image, GraphicsUtilities.CalcDestRect(m_Image.Size, area));
            else if (m_Failed)
                using (Pen cross = new Pen(Color.Red, 3))
                {
                    e.Graphics.DrawLine(cross, area.Left, area.Top, area.Right, area.Bottom);
                    e.Graphics.DrawLine(cross, area.Left, area.Bottom, area.Right, area.Top);
                }
            string number = PageNumberFunction?.Invoke(PageIndex) ?? (PageIndex + 1).ToString();
            TextRenderer.DrawText(e.Graphics, number, Font, new Rectangle(0, Height - textHeight, Width, textHeight), m_Selected ? SystemColors.HighlightText : ForeColor, TextFormatFlags.HorizontalCenter);
        }

        /// <summary>Called (on the UI thread) when the image is made, or has failed</summary>
        private void SetImage(Image image, bool failed)
        {
            m_Image = image;
            m_Failed = failed;
            Invalidate();
        }

        /// <summary>Discards the image (it is made again if the button is painted again)</summary>
        private void ReleaseImage()
        {
            m_Image?.Dispose();
            m_Image = null;
            m_Requested = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                m_Image?.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Makes the images of the buttons which use it, in the background one at a time (or straight away), and reports pages
        /// whose image cannot be made
        /// </summary>
        public class ImageManager : IDisposable
        {
            private readonly bool m_Background;
            private readonly bool m_FailuresAreWarnings;
            private readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
            private Task m_Queue = Task.FromResult(0);
            private readonly List<WizardPageButton> m_Made = new List<WizardPageButton>();

            /// <summary>Raised (on the UI thread) when a page's image fails, if failures are only warnings</summary>
            public event Action RenderWarningRequired;
            /// <summary>Raised (on the UI thread) when a page's image fails, unless failures are only warnings</summary>
            public event Action FailedWarningRequired;

            /// <param name="background">True to make the images on another thread (otherwise they are made when first painted)</param>
            /// <param name="failuresAreWarnings">True if a page whose image fails is reported as a warning, rather than a failure</param>
            public ImageManager(bool background, bool failuresAreWarnings)
            {
                m_Background = background;
                m_FailuresAreWarnings = failuresAreWarnings;
            }

            internal void Request(WizardPageButton button)
            {
                if (m_Cancel.IsCancellationRequested)
                    return;
                if (m_Background)
                    m_Queue = m_Queue.ContinueWith(previous => Make(button), m_Cancel.Token, TaskContinuationOptions.LazyCancellation, TaskScheduler.Default);
                else
                    Make(button);
            }

            private void Make(WizardPageButton button)
            {
                Image image = null;
                bool failed = false;
                try
                {
                    image = button.m_GetImage(button.PageIndex);
                }
                catch (Exception ex) when (!(ex is OperationCanceledException))
                {
                    Globals.NonFatalOperationalError("Page image " + button.PageIndex + " failed: " + ex.Message, true);
                    failed = true;
                }
                System.Action deliver = () =>
                {
                    if (button.IsDisposed || m_Cancel.IsCancellationRequested)
                    {
                        image?.Dispose();
                        return;
                    }
                    button.SetImage(image, failed);
                    m_Made.Add(button);
                    if (failed)
                        (m_FailuresAreWarnings ? RenderWarningRequired : FailedWarningRequired)?.Invoke();
                };
                if (button.InvokeRequired)
                    button.BeginInvoke(deliver);
                else
                    deliver();
            }

            /// <summary>Discards the images made (any button painted again makes its image again)</summary>
            public void ReleaseAllImages()
            {
                foreach (WizardPageButton button in m_Made)
                    button.ReleaseImage();
                m_Made.Clear();
            }

            /// <summary>Stops making images (waiting for any being made)</summary>
            public void Dispose()
            {
                m_Cancel.Cancel();
                try
                {
                    m_Queue.Wait();
                }
                catch (AggregateException)
                { }
            }
        }
    }
}
