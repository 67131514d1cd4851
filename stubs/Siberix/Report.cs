// Stand-in for Siberix.Report.Report (the Siberix PDF library), writing the document through PDFsharp.
using System.Collections.Generic;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using Siberix.Graphics;

namespace Siberix.Report {
	/// <summary>
	/// A PDF document being written: pages are added, drawn on through their canvas, then saved.
	/// </summary>
	public class Report {
		private readonly PdfDocument m_Document = new PdfDocument();
		private readonly List<PageCanvas> m_Canvases = new List<PageCanvas>();

		/// <summary>
		/// Adds a page of the given size in points (1/72 inch) and returns the canvas drawing on it.
		/// The canvas measures in points from the upper left corner of the page, Y downwards.
		/// </summary>
		public ICanvas AddPage(float width, float height) {
			var page = m_Document.AddPage();
			page.Width = XUnit.FromPoint(width);
			page.Height = XUnit.FromPoint(height);
			var canvas = new PageCanvas(XGraphics.FromPdfPage(page));
			m_Canvases.Add(canvas);
			return canvas;
		}

		/// <summary>
		/// Finishes every page and writes the PDF file.
		/// </summary>
		public void Save(string file) {
			foreach (var canvas in m_Canvases) {
				canvas.Close();
			}
			m_Document.Save(file);
		}
	}
}
