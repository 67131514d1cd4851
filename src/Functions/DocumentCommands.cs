/*
 * Verbs for the document and its pages: printing, closing and cycling through open documents,
 * exporting the current page as an image, metafile, SVG or document of its own, importing an
 * image, the worksheet wizard, switching between teacher and pupil, and adding a shape to the
 * document's palette. Each class overrides Trigger to do its work and IsApplicable2 to say when it
 * may run. The export verbs ask for a file with FileDialog.ShowSave and then hand the page and
 * file to a static Export method, which does the writing without any dialog. Printing builds a
 * PrintDocument whose BeginPrint and PrintPage handlers share the page counters that the handlers
 * capture.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Splash.Functions
{
    /// <summary>
    /// Prints the document: through the print dialog, straight to the default printer (Direct), or in the print preview (Preview)
    /// </summary>
    internal class PrintDocument : Verb
    {
        /// <summary>
        /// Trigger tests Preview before Direct, so if both are set the preview is shown and nothing
        /// is sent straight to the printer.
        /// </summary>
        public bool Direct;
        public bool Preview;

        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            // The view may be null here, so the ongoing operation is concluded only when there is
            // one.
            pnlView?.ConcludeOngoing(false);
            try
            {
                // The print document is disposed only after whichever dialog or print run has
                // finished with it.
                using (System.Drawing.Printing.PrintDocument print = CreatePrintDocument(Action.CurrentDocument))
                {
                    if (Preview)
                    {
                        using (PrintPreviewDialog dialog = new PrintPreviewDialog { Document = print })
                            dialog.ShowDialog();
                    }
                    else if (Direct)
                        print.Print();
                    else
                        using (PrintDialog dialog = new PrintDialog { Document = print, AllowSomePages = true, UseEXDialog = true })
                        {
                            // The range offered in the dialog covers every page, numbered from 1
                            // to the document's page count.
                            dialog.PrinterSettings.FromPage = 1;
                            dialog.PrinterSettings.ToPage = Action.CurrentDocument.Count;
                            if (dialog.ShowDialog() == DialogResult.OK)
                                print.Print();
                        }
                }
            }
            catch (Exception ex) when (!Globals.Root.IsDebug)
            {
                // Outside debug builds a failure is reported as a message instead of escaping; in
                // debug the filter does not match, so the exception passes on.
                PlatformUtilities.Message(Strings.Item("Print_Failed", ex.Message));
            }
        }

        /// <summary>Prints the pages of the document (those chosen in the printer settings), each scaled to fit within the margins of the paper</summary>
        internal static System.Drawing.Printing.PrintDocument CreatePrintDocument(Document document)
        {
            System.Drawing.Printing.PrintDocument print = new System.Drawing.Printing.PrintDocument { DocumentName = Path.GetFileNameWithoutExtension(document.FilenameWithExtension(".splash")) };
            // Both handlers capture these counters, and BeginPrint sets them again at the start of
            // every print run, so each run starts from its own range.
            int index = 0, last = 0;
            print.BeginPrint += (sender, e) =>
            {
                PrinterSettings settings = print.PrinterSettings;
                bool some = settings.PrintRange == PrintRange.SomePages;
                // The dialog's pages are numbered from 1 and the counters from 0. For FromPage 2
                // and ToPage 5 in a 3-page document, index = 1 and last = min(3, 5) - 1 = 2, so
                // the second and third pages print.
                index = some ? Math.Max(0, settings.FromPage - 1) : 0;
                last = some ? Math.Min(document.Count, settings.ToPage) - 1 : document.Count - 1;
            };
            print.PrintPage += (sender, e) =>
            {
                Page page = document.Page(index);
                Rectangle area = e.MarginBounds;
                // The same factor is used for both axes, so the page keeps its shape and fits the
                // tighter margin. For a 650 by 900 margin area and a 210 by 297 page, the ratios
                // are 3.10 and 3.03, so the scale is 3.03.
                float scale = Math.Min(area.Width / page.PhysicalSize.Width, area.Height / page.PhysicalSize.Height);
                // The page is drawn from its own origin, so the graphics are first moved to the
                // top-left corner of the margins.
                e.Graphics.TranslateTransform(area.Left, area.Top);
                page.DrawPage(e.Graphics, scale, null);
                index++;
                // The print job keeps asking for pages until index has passed last.
                e.HasMorePages = index <= last;
            };
            return print;
        }

        public override bool MightOpenModalDialog => true;

        public override bool IsApplicable2(EditableView pnlView) => !Activities.IsPDFImport;
    }

    /// <summary>
    /// Closes the current document (asking about any changes); the last document is replaced by a new blank one
    /// </summary>
    internal class CloseDocument : Verb
    {
        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            // If the user chooses not to discard the changes, the document stays open.
            if (!Globals.WindowsRoot.Editor.CheckDiscard(Action.CurrentDocument))
                return;
            Globals.WindowsRoot.CloseCurrentDocument();
        }

        public override bool MightOpenModalDialog => true;

        /// <summary>
        /// The verb cannot be used in exam mode or during a PDF import.
        /// </summary>
        public override bool IsApplicable2(EditableView pnlView) => !Globals.Root.CurrentConfig.ReadBoolean(Config.Exam_Mode, false) && !Activities.IsPDFImport;
    }

    /// <summary>
    /// Moves to the next (Delta 1) or previous (Delta -1) of the open documents, wrapping round
    /// </summary>
    internal class IterateDocument : Verb
    {
        public int Delta;

        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            int count = Globals.Root.DocumentsCount;
            // In C# the % operator keeps the sign of the left side, so the count is added and % is
            // applied again to wrap below zero. With 3 documents, index 0 and Delta -1: (-1 % 3 +
            // 3) % 3 = 2, which is the last document.
            Globals.Root.SelectDocumentAtIndex(((Globals.Root.DocumentIndex + Delta) % count + count) % count);
        }

        /// <summary>
        /// The verb is only offered when there are at least two documents to move between, and this
        /// also keeps count above zero for the modulo.
        /// </summary>
        public override bool IsApplicable2(EditableView pnlView) => Globals.Root.DocumentsCount > 1;
    }

    /// <summary>
    /// Saves the current page as an image file, in the format given (PNG or JPEG)
    /// </summary>
    internal class ExportImage : Verb
    {
        /// <summary>The name of the format shown to the user (also the file extension)</summary>
        public string extension;
        /// <summary>
        /// The format the bitmap is encoded with when it is saved; it should agree with extension.
        /// </summary>
        public ImageFormat format;
        /// <summary>The resolution of the image</summary>
        public const float DPI = 150;

        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            // The filter becomes "name|*.ext", and its '|' makes FileDialog use it. The default
            // name is the document's file name with this extension, without its folder.
            string file = FileDialog.ShowSave(FileDialog.Context.Export, extension + "|*." + extension.ToLower(), Path.GetFileName(Action.CurrentDocument.FilenameWithExtension("." + extension.ToLower())));
            if (string.IsNullOrEmpty(file))
                return;
            Export(Action.CurrentPage, file, format);
        }

        internal static void Export(Page page, string file, ImageFormat format)
        {
            // The page is rendered at the fixed DPI, and the bitmap is disposed once it has been
            // written.
            using (Bitmap image = page.CreatePageImage(DPI))
                image.Save(file, format);
        }

        public override bool MightOpenModalDialog => true;

        public override bool UseOperationLogic => true;
    }

    /// <summary>
    /// Saves the current page as a Windows metafile (vector graphics)
    /// </summary>
    internal class ExportEMF : Verb
    {
        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            string file = FileDialog.ShowSave(FileDialog.Context.Export, "EMF|*.emf", Path.GetFileName(Action.CurrentDocument.FilenameWithExtension(".emf")));
            if (string.IsNullOrEmpty(file))
                return;
            try
            {
                Export(Action.CurrentPage, file);
            }
            catch (Exception ex) when (!Globals.Root.IsDebug)
            {
                PlatformUtilities.Message(Strings.Item("Export_Failed", ex.Message));
            }
        }

        internal static void Export(Page page, string file)
        {
            // The 1 by 1 bitmap exists only to give the metafile a reference device context.
            // GetHdc must be matched by ReleaseHdc, which the finally block does even if drawing
            // fails.
            using (Graphics reference = Graphics.FromImage(new Bitmap(1, 1)))
            {
                IntPtr hdc = reference.GetHdc();
                try
                {
                    // The metafile frame is the page's PhysicalSize, taken as millimetres.
                    // EmfPlusDual writes both EMF and EMF+ records.
                    using (Metafile metafile = new Metafile(file, hdc, new RectangleF(PointF.Empty, page.PhysicalSize), MetafileFrameUnit.Millimeter, EmfType.EmfPlusDual))
                    using (Graphics gr = Graphics.FromImage(metafile))
                    {
                        // Setting millimetres as the unit lets DrawPage at scale 1 match the frame
                        // set above.
                        gr.PageUnit = GraphicsUnit.Millimeter;
                        page.DrawPage(gr, 1, null);
                    }
                }
                finally
                {
                    reference.ReleaseHdc(hdc);
                }
            }
        }

        public override bool MightOpenModalDialog => true;
    }

    /// <summary>
    /// Saves the current page as SVG (vector graphics)
    /// </summary>
    internal class ExportSVG : Verb
    {
        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            string file = FileDialog.ShowSave(FileDialog.Context.Export, "SVG|*.svg", Path.GetFileName(Action.CurrentDocument.FilenameWithExtension(".svg")));
            if (string.IsNullOrEmpty(file))
                return;
            Export(Action.CurrentPage, file);
        }

        internal static void Export(Page page, string file)
        {
            using (SvgCanvas canvas = new SvgCanvas(page.PhysicalSize))
            {
                // Before drawing, the origin is moved across by the margin and down by the margin
                // plus the page height. EndTransform closes that transform before the file is
                // saved.
                canvas.TranslateTransform(page.Margin, page.Margin + page.Size.Height);
                page.DrawPage(canvas, 1);
                canvas.EndTransform();
                canvas.Save(file);
            }
        }

        public override bool MightOpenModalDialog => true;

        public override bool UseOperationLogic => true;
    }

    /// <summary>
    /// Saves the current page as a document of its own
    /// </summary>
    internal class ExportPageAsDocument : Verb
    {
        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            pnlView.ConcludeOngoing(false);
            string file = FileDialog.ShowSave(FileDialog.Context.Document, "Splash!|*.splash", Path.GetFileName(Action.CurrentDocument.FilenameWithExtension(".splash")));
            if (string.IsNullOrEmpty(file))
                return;
            Export(Action.CurrentDocument, Action.CurrentPage, file);
        }

        /// <summary>Saves a document holding a copy of the page (with the settings and images of the document it is in)</summary>
        internal static void Export(Document document, Page page, string file)
        {
            // The document is built from this page and this document, and is saved without
            // changing the open document.
            Document export = document.CreatePageDocument(page);
            export.SaveFile(file);
        }

        public override bool MightOpenModalDialog => true;

        public override bool UseOperationLogic => true;

        /// <summary>
        /// The verb is not offered when the document is a palette within another.
        /// </summary>
        public override bool IsApplicable2(EditableView pnlView) => !Action.CurrentDocument.IsPaletteWithin;
    }

    /// <summary>
    /// Places an image from a file on the page
    /// </summary>
    internal class ImportImage : Verb
    {
        /// <summary>
        /// The bracketed keys in the filter are translated by FileDialog before it is shown.
        /// </summary>
        public const string FILTER = "[Filter_Images]|*.png;*.jpg;*.jpeg;*.gif;*.bmp;*.tif;*.tiff;*.emf;*.wmf|[Filter_All]|*.*";

        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            string file = FileDialog.ShowOpen(FileDialog.Context.Image, FILTER, "");
            if (string.IsNullOrEmpty(file))
                return;
            // The file is opened read-only, and the stream is closed as soon as ImportImage
            // returns.
            using (Stream stream = new FileStream(file, FileMode.Open, FileAccess.Read))
                pnlView.ImportImage(stream);
        }

        public override bool MightOpenModalDialog => true;

        public override bool IsApplicable2(EditableView pnlView) => !Activities.IsPDFImport;
    }

    /// <summary>
    /// Opens the wizard which makes a worksheet from the current document
    /// </summary>
    internal class WorksheetWizard : Verb
    {
        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            frmWizard.Display(new WizardWorksheetFull());
        }

        public override bool MightOpenModalDialog => true;

        /// <summary>
        /// Only a teacher can use the wizard, and not on a palette or during a PDF import.
        /// </summary>
        public override bool IsApplicable2(EditableView pnlView) => Globals.Root.User == Users.Teacher && !Action.CurrentDocument.IsPaletteWithin && !Activities.IsPDFImport;
    }

    /// <summary>
    /// Switches from teacher mode back to the user (pupil)
    /// </summary>
    internal class UserUser : Verb
    {
        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            Globals.Root.User = Users.User;
        }

        public override bool IsApplicable2(EditableView pnlView) => Globals.Root.User == Users.Teacher;
    }

    /// <summary>
    /// Switches to teacher mode, once the document's password (if it has one) is typed
    /// </summary>
    internal class UserTeacher : Verb
    {
        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            string password = Action.CurrentDocument.Password;
            // With no password the loop is skipped. After each wrong attempt, wrong becomes true,
            // so the next prompt can say so. If the user cancels (null), the method returns and
            // the user does not change.
            for (bool wrong = false; !string.IsNullOrEmpty(password); wrong = true)
            {
                string typed = frmPDFPassword.Ask(pnlView?.FindForm(), wrong, "Teacher");
                if (typed == null)
                    return;
                // Only hashes are compared, because the document holds the password in hashed
                // form.
                if (Document.HashPassword(typed) == password)
                    break;
            }
            Globals.Root.User = Users.Teacher;
        }

        public override bool MightOpenModalDialog => true;

        public override bool IsApplicable2(EditableView pnlView) => Globals.Root.User != Users.Teacher && !Globals.Root.CurrentConfig.ReadBoolean(Config.Exam_Mode, false);
    }

    /// <summary>
    /// Adds a copy of the selected shape to the palette of shapes of this document (in its user settings)
    /// </summary>
    internal class AddShapeToPalette : Verb
    {
        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            // IsApplicable2 allows this only when exactly one shape is selected, so First always
            // finds that shape.
            Shape shape = Action.CurrentPage.SelectedShapes.First();
            Config settings = Action.CurrentDocument.GetCreateUserSettings(transaction);
            // The settings are given to the transaction before PaletteShapes is changed, so the
            // addition is part of this transaction.
            transaction.Edit(settings);
            // The palette keeps a clone of the shape, so later changes to the page do not reach
            // it. Thumbnails are made at 32, 48 and 64 pixels.
            Config.PaletteShape paletteShape = new Config.PaletteShape
            {
                Shape = (Shape)shape.Clone(new Mapping()),
                Name = Strings.Item("Shape_" + shape.ShapeCode),
                Thumbnail32 = new MemoryImage(CreateThumbnail(shape, 32)),
                Thumbnail48 = new MemoryImage(CreateThumbnail(shape, 48)),
                Thumbnail64 = new MemoryImage(CreateThumbnail(shape, 64))
            };
            settings.PaletteShapes.Add(paletteShape);
            // Views of the settings are told that they have changed.
            Globals.Notify(Globals.Notifications.SettingsChanged);
        }

        /// <summary>An image of the shape, fitted into a square of the given size</summary>
        internal static Bitmap CreateThumbnail(Shape shape, int size)
        {
            Bitmap image = new Bitmap(size, size);
            RectangleF bounds = shape.RefreshBounds();
            // One pixel is left free on each side, and Math.Max(1, ...) stops shapes with no size
            // from dividing by zero. For bounds of 100 by 50 and a size of 32, the scale is 30 /
            // 100 = 0.3.
            float scale = (size - 2) / Math.Max(1, Math.Max(bounds.Width, bounds.Height));
            using (Graphics gr = Graphics.FromImage(image))
            {
                gr.Clear(Color.Transparent);
                gr.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                // Each transform here is prepended, so points go through them in reverse order:
                // the shape's centre moves to the origin, is scaled, and then lands at the centre
                // of the image.
                gr.TranslateTransform(size / 2f, size / 2f);
                gr.ScaleTransform(scale, scale);
                gr.TranslateTransform(-Geometry.Centre(bounds).X, -Geometry.Centre(bounds).Y);
                using (NetCanvas canvas = new NetCanvas(gr))
                    shape.Draw(canvas, scale, scale, null, InvalidationBuffer.NotApplicable);
            }
            return image;
        }

        /// <summary>
        /// The shape must be the only one selected, must allow copying, and the document must not
        /// be a palette within another.
        /// </summary>
        public override bool IsApplicable2(EditableView pnlView) => Action.CurrentPage.SelectedCount == 1 && Action.CurrentPage.SelectionAllAllow(Shape.AllowedActions.Copy) && !Action.CurrentDocument.IsPaletteWithin;
    }
}
