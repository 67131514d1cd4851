using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Splash.PDF;

namespace Splash
{
    /// <summary>
    /// The wizard which makes a document from the pages of a PDF file (wizBackFileStart, wizBackPages2, then the worksheet
    /// tools and options).  The pages are converted into editable shapes (PDFImport); if that fails for the file, each page
    /// is instead drawn as an image (in the background: Conversion) which becomes the background of a page
    /// </summary>
    public class WizardBackFileState : WizardWorksheet
    {
        /// <summary>Points per millimetre</summary>
        private const float POINTSPERMM = 72 / 25.4f;

        public string File;
        /// <summary>The number of pages in the file (0 until it has been read)</summary>
        public int Pages;
        /// <summary>For each page of the file, true if it is to be included in the document</summary>
        public bool[] IncludePages = new bool[0];

        private PDFReader m_Reader;
        /// <summary>The file which m_Reader read</summary>
        private string m_ReaderFile;
        private bool m_NewPDFFail;
        private bool m_Abandoned;
        private bool m_RenderFailed;
        private CancellationTokenSource m_Cancel;
        /// <summary>The image of each page, once drawn by the background conversion</summary>
        private Bitmap[] m_Images;
        private int m_ConvertedPages;

        public WizardBackFileState(string file)
            : base(new Document(false))
        {
            File = file;
            Title = Strings.Item("Intro_Create_UseFileBackground");
        }

        public override IWizardPage CreateFirstPage() => new wizBackFileStart(File);

        #region File and pages
        /// <summary>True if the pages are converted into shapes (false once that has failed for this file)</summary>
        public bool IsNewPDF => !m_NewPDFFail;

        public bool NewPDFFail => m_NewPDFFail;

        /// <summary>True if the image of any page has failed to be drawn</summary>
        public bool NewPDFWarnings => m_RenderFailed;

        /// <summary>The catalog of the PDF file (null until it has been read)</summary>
        public Catalog PDFCatalog => m_Reader?.Root;

        /// <summary>Records that converting the file into shapes has failed, so that the pages are converted to images instead</summary>
        public void SetNewPDFFailed()
        {
            m_NewPDFFail = true;
            Pages = 0;
        }

        /// <summary>An image of the page (reduced to the size of the page buttons)</summary>
        public Image GetPageImage(int index, CancellationToken cancel)
        {
            Size size = new Size(wizBackPages2.PAGEPREVIEWSIZE, wizBackPages2.PAGEPREVIEWSIZE);
            if (m_Images?[index] != null)
                return new Bitmap(m_Images[index], GraphicsUtilities.CalcDestSize(m_Images[index].Size, size));
            try
            {
                return DrawPage(index, size, cancel);
            }
            catch (Exception ex) when (!(ex is OperationCanceledException))
            {
                m_RenderFailed = true;
                throw;
            }
        }

        private Bitmap DrawPage(int index, Size maxSize, CancellationToken cancel)
        {
            using (RenderProcessor processor = RenderProcessor.ForPageIntoBitmap(m_Reader.Root.LinearPages[index], maxSize))
                return (Bitmap)processor.Execute(cancel);
        }
        #endregion

        #region Conversion
        /// <summary>The conversion of the pages to images running in the background (null if there is none)</summary>
        public Task Conversion { get; private set; }

        /// <summary>The number of pages converted to images so far</summary>
        public int ConvertedPages => m_ConvertedPages;

        /// <summary>True if the user stopped the conversion (e.g. gave no password, or went back while it ran)</summary>
        public bool IsAbandoned => m_Abandoned;

        /// <summary>
        /// Reads the file (asking for its password if it has one) and, if converting into shapes has failed, starts converting
        /// its pages to images.  False if the file cannot be read or the user gave no password
        /// </summary>
        public bool StartConversion()
        {
            m_Abandoned = false;
            if (m_Reader == null || m_ReaderFile != File)
            {
                CloseFile();
                try
                {
                    m_Reader = PDFImport.OpenFile(File, Form);
                }
                catch (Exception ex) when (!Globals.Root.IsDebug)
                {
                    Globals.Root.LogPermanent.WriteLine("PDF read failed: " + File + ": " + ex);
                    SetNewPDFFailed();
                    return false;
                }
                if (m_Reader == null)
                {
                    m_Abandoned = true;
                    return false;
                }
                m_ReaderFile = File;
            }
            Pages = m_Reader.Root.LinearPages.Count;
            IncludePages = Enumerable.Repeat(true, Pages).ToArray();
            if (!IsNewPDF)
            {
                m_Cancel = new CancellationTokenSource();
                m_Images = new Bitmap[Pages];
                m_ConvertedPages = 0;
                CancellationToken cancel = m_Cancel.Token;
                Conversion = Task.Run(() => ConvertToImages(cancel), cancel);
            }
            return true;
        }

        private void ConvertToImages(CancellationToken cancel)
        {
            for (int index = 0; index < Pages; index++)
            {
                try
                {
                    m_Images[index] = DrawPage(index, Size.Empty, cancel);
                }
                catch (Exception ex) when (!(ex is OperationCanceledException))
                {
                    Globals.NonFatalOperationalError("PDF page " + index + " could not be drawn: " + ex.Message, true);
                    m_RenderFailed = true;
                }
                m_ConvertedPages = index + 1;
            }
        }

        /// <summary>Stops the conversion of the pages to images (they must be converted again)</summary>
        public void AbandonConversion()
        {
            m_Abandoned = true;
            m_Cancel?.Cancel();
            try
            {
                Conversion?.Wait();
            }
            catch (AggregateException)
            { }
            Conversion = null;
            m_Images = null;
            Pages = 0;
        }

        /// <summary>The page which follows the reading (and any conversion) of the file: the choice of pages; null if the file could not be read</summary>
        public IWizardPage GetPostConversionPage(IWizardPage existingNext)
        {
            if (Pages <= 0)
                return null;
            if (!(existingNext is wizBackPages2))
                existingNext = new wizBackPages2();
            return existingNext;
        }
        #endregion

        /// <summary>Makes the document of the pages chosen, with the settings chosen in the worksheet pages, and shows it</summary>
        public override void Complete()
        {
            Document document;
            if (IsNewPDF)
                document = PDFImport.CreateDocument(m_Reader, IncludePages);
            else
            {
                document = new Document(true);
                for (int index = 0; index < Pages; index++)
                {
                    if (!IncludePages[index])
                        continue;
                    Splash.Page page = new Splash.Page();
                    SizeF size = m_Reader.Root.LinearPages[index].BoundingBoxWithRotate.Size;
                    page.SetSize(new SizeF(size.Width / POINTSPERMM, size.Height / POINTSPERMM), 0);
                    if (m_Images[index] != null)
                        page.BackgroundImage = document.AddSharedBitmapFromMemoryImage(new MemoryImage(m_Images[index]));
                    document.AddPage(page, null, -1);
                }
            }
            document.DisplayName = Path.GetFileNameWithoutExtension(File);
            document.ProtectionMode = Document.ProtectionMode;
            document.UserSettings = Document.UserSettings;
            document.UserSettings.Document = document;
            document.Page(0).TypedAnswers = Document.Page(0).TypedAnswers;
            Globals.WindowsRoot.WindowsEditor.DisplayNewDocument(document);
            // the pages converted into shapes still refer to the file, so it is left open for them
            if (!IsNewPDF)
                CloseFile();
        }

        public override void Cancelled()
        {
            AbandonConversion();
            CloseFile();
        }

        private void CloseFile()
        {
            m_Reader?.Dispose();
            m_Reader = null;
            m_ReaderFile = null;
        }
    }
}
