using System;
using System.Collections.Generic;
using System.IO;

namespace Splash.Functions
{
    /// <summary>
    /// Saves the document (or only the current page) as a PDF file, each page drawn through the PDFCanvas
    /// </summary>
    internal class ExportPDF : Verb
    {
        /// <summary>True to export only the current page</summary>
        private readonly bool m_CurrentPageOnly;

        /// <summary>PDF points per mm</summary>
        private const float POINTSPERMM = 72 / 25.4f;

        public ExportPDF(bool currentPageOnly)
        {
            m_CurrentPageOnly = currentPageOnly;
        }

        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            pnlView?.ConcludeOngoing(false);
            string file = FileDialog.ShowSave(FileDialog.Context.Export, "PDF|*.pdf", Path.GetFileName(Action.CurrentDocument.FilenameWithExtension(".pdf")));
            if (string.IsNullOrEmpty(file))
                return;
            try
            {
                Export(m_CurrentPageOnly ? new[] { Action.CurrentPage } : Action.CurrentDocument.Pages, file);
            }
            catch (Exception ex) when (!Globals.Root.IsDebug)
            {
                PlatformUtilities.Message(Strings.Item("Export_Failed", ex.Message));
            }
        }

        /// <summary>Writes the pages to the PDF file, each as a page of its physical size</summary>
        internal static void Export(IEnumerable<Page> pages, string file)
        {
            Siberix.Report.Report report = new Siberix.Report.Report();
            foreach (Page page in pages)
            {
                Siberix.Graphics.ICanvas pdfPage = report.AddPage(page.PhysicalSize.Width * POINTSPERMM, page.PhysicalSize.Height * POINTSPERMM);
                using (PDFCanvas canvas = new PDFCanvas(pdfPage, report))
                {
                    canvas.ScaleTransform(POINTSPERMM, POINTSPERMM);
                    canvas.TranslateTransform(page.Margin, page.Margin + page.Size.Height);
                    page.DrawPage(canvas, POINTSPERMM);
                    canvas.EndTransform();
                    canvas.EndTransform();
                }
            }
            report.Save(file);
        }

        public override bool MightOpenModalDialog => true;

        public override bool UseOperationLogic => true;

        public override bool IsApplicable2(EditableView pnlView) => !Activities.IsPDFImport;
    }
}
