// Stand-in for Siberix.Graphics.Image (the Siberix PDF library): a picture to place in the PDF, through PDFsharp.
using System.IO;
using PdfSharp.Drawing;

namespace Siberix.Graphics {
	public class Image {
		internal readonly XImage Value;

		/// <summary>
		/// Reads the picture from the start of the stream.  PDFsharp reads JPEG, PNG and BMP; other pictures are turned into PNG first.
		/// </summary>
		public Image(Stream stream) {
			if (stream.CanSeek) {
				stream.Position = 0;
			}
			var data = new MemoryStream();
			stream.CopyTo(data);
			data.Position = 0;
			try {
				Value = XImage.FromStream(data);
			} catch (System.Exception) {
				data.Position = 0;
				var png = new MemoryStream();
				using (var picture = new System.Drawing.Bitmap(data)) {
					picture.Save(png, System.Drawing.Imaging.ImageFormat.Png);
				}
				png.Position = 0;
				Value = XImage.FromStream(png);
			}
		}
	}
}
