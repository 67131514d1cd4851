/*
 * Draws onto a bitmap through a graphics object created from it.
 */
using System.Drawing;

namespace Splash
{
	public class ImageCanvas : NetCanvas
	{
		public ImageCanvas(Bitmap bitmap)
			: base(Graphics.FromImage(bitmap), false)
		{
		}

		protected override void Dispose(bool disposing)
		{
			// Nulled after disposal so a second dispose call skips it.
			gr?.Dispose();
			gr = null;
			base.Dispose(disposing);
		}
		public void Clear(Color c)
		{
			gr.Clear(c);
		}

		public void DrawImage(Bitmap bitmap, RectangleF destination)
		{
			//	Just blat it on as is
			gr.DrawImage(bitmap, destination);
		}
	}
}
