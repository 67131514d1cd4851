// Stand-in for the brushes of Siberix.Graphics (the Siberix PDF library): solid, linear and radial gradient, texture.
using System;
using PdfSharp.Drawing;

namespace Siberix.Graphics {
	/// <summary>
	/// How the inside of shapes and text is filled.
	/// </summary>
	public abstract class Brush {
		/// <summary>
		/// Fills the path, whose bounds are given.
		/// </summary>
		internal virtual void Fill(XGraphics graphics, XGraphicsPath path, XRect bounds) {
			graphics.DrawPath(ToX(bounds), path);
		}

		/// <summary>
		/// The PDFsharp brush for text and plain fills within the bounds.
		/// </summary>
		internal abstract XBrush ToX(XRect bounds);
	}

	public class SolidColorBrush : Brush {
		public readonly Color Color;

		public SolidColorBrush(Color colour) {
			Color = colour;
		}

		internal override void Fill(XGraphics graphics, XGraphicsPath path, XRect bounds) {
			if (Color.A == 255) {
				base.Fill(graphics, path, bounds);
			} else {
				// PDFsharp 6.2 leaves the transparency in force for gradients drawn later, so it is kept within a saved state
				var state = graphics.Save();
				base.Fill(graphics, path, bounds);
				graphics.Restore(state);
			}
		}

		internal override XBrush ToX(XRect bounds) {
			return new XSolidBrush(Color.ToX());
		}
	}

	public static class Brushes {
		public static readonly Brush White = new SolidColorBrush(System.Drawing.Color.White);
		public static readonly Brush Black = new SolidColorBrush(System.Drawing.Color.Black);
		public static readonly Brush Blue = new SolidColorBrush(System.Drawing.Color.Blue);
	}

	/// <summary>
	/// Changes from one colour to the other across the filled area, in the direction of the angle.
	/// </summary>
	public class LinearGradientBrush : Brush {
		private readonly Color m_Start;
		private readonly Color m_End;
		private readonly float m_Angle;

		/// <param name="angle">Direction of the change in degrees, clockwise from the X axis.</param>
		public LinearGradientBrush(Color start, Color end, float angle) {
			m_Start = start;
			m_End = end;
			m_Angle = angle;
		}

		internal override XBrush ToX(XRect bounds) {
			// The gradient runs through the centre, far enough both ways to reach the corners
			var radians = m_Angle * Math.PI / 180;
			var dx = Math.Cos(radians);
			var dy = Math.Sin(radians);
			var half = (Math.Abs(bounds.Width * dx) + Math.Abs(bounds.Height * dy)) / 2;
			var centre = bounds.Center;
			return new XLinearGradientBrush(new XPoint(centre.X - dx * half, centre.Y - dy * half), new XPoint(centre.X + dx * half, centre.Y + dy * half), m_Start.ToX(), m_End.ToX());
		}
	}

	/// <summary>
	/// Changes from the centre colour at the focus to the edge colour on an ellipse.  The points are fractions of the filled area's bounds:
	/// the ellipse has its centre at Centre and radii of Radius times half the bounds; the focus is where the centre colour lies.
	/// </summary>
	public class RadialGradientBrush : Brush {
		private readonly Color m_CentreColour;
		private readonly Color m_EdgeColour;
		private readonly float m_Angle;
		private readonly Point m_Centre;
		private readonly Point m_Radius;
		private readonly Point m_Focus;
		/// <summary>
		/// Number of rings that the gradient is painted in.
		/// </summary>
		private const int STEPS = 64;

		/// <param name="angle">Rotation of the ellipse in degrees.</param>
		public RadialGradientBrush(Color centreColour, Color edgeColour, float angle, Point centre, Point radius, Point focus) {
			m_CentreColour = centreColour;
			m_EdgeColour = edgeColour;
			m_Angle = angle;
			m_Centre = centre;
			m_Radius = radius;
			m_Focus = focus;
		}

		internal override void Fill(XGraphics graphics, XGraphicsPath path, XRect bounds) {
			// PDFsharp 6.2 paints radial gradients black, so the gradient is painted as rings within the path
			var state = graphics.Save();
			graphics.IntersectClip(path);
			var centre = new XPoint(bounds.X + m_Centre.X * bounds.Width, bounds.Y + m_Centre.Y * bounds.Height);
			var focus = new XPoint(bounds.X + m_Focus.X * bounds.Width, bounds.Y + m_Focus.Y * bounds.Height);
			graphics.RotateAtTransform(m_Angle, centre);
			var radiusX = m_Radius.X * bounds.Width / 2;
			var radiusY = m_Radius.Y * bounds.Height / 2;
			// Outside the ellipse is the edge colour
			var outside = Math.Max(bounds.Width, bounds.Height) + Math.Max(radiusX, radiusY);
			graphics.DrawRectangle(new XSolidBrush(m_EdgeColour.ToX()), centre.X - outside, centre.Y - outside, outside * 2, outside * 2);
			for (int step = STEPS; step > 0; step--) {
				double fraction = (double) step / STEPS;
				var x = focus.X + (centre.X - focus.X) * fraction;
				var y = focus.Y + (centre.Y - focus.Y) * fraction;
				var colour = m_CentreColour.Towards(m_EdgeColour, fraction - 0.5 / STEPS);
				graphics.DrawEllipse(new XSolidBrush(colour.ToX()), x - radiusX * fraction, y - radiusY * fraction, radiusX * fraction * 2, radiusY * fraction * 2);
			}
			graphics.Restore(state);
		}

		internal override XBrush ToX(XRect bounds) {
			return new XSolidBrush(m_CentreColour.Towards(m_EdgeColour, 0.5).ToX());
		}
	}

	/// <summary>
	/// Fills with copies of an image laid side by side.
	/// </summary>
	public class TextureBrush : Brush {
		private readonly Image m_Image;
		private readonly float m_Angle;
		private readonly float m_Scale;

		/// <param name="angle">Rotation of the tiles in degrees.</param>
		/// <param name="scale">Size of a tile per image pixel.</param>
		public TextureBrush(Image image, float angle, float scale) {
			m_Image = image;
			m_Angle = angle;
			m_Scale = scale;
		}

		internal override void Fill(XGraphics graphics, XGraphicsPath path, XRect bounds) {
			var state = graphics.Save();
			graphics.IntersectClip(path);
			var image = m_Image.Value;
			var width = image.PixelWidth * m_Scale;
			var height = image.PixelHeight * m_Scale;
			if (width <= 0 || height <= 0) {
				graphics.Restore(state);
				return;
			}
			var area = bounds;
			if (m_Angle != 0) {
				// Rotated tiles must cover the bounds whichever way they turn
				var centre = bounds.Center;
				graphics.RotateAtTransform(m_Angle, centre);
				var half = Math.Sqrt(bounds.Width * bounds.Width + bounds.Height * bounds.Height) / 2;
				area = new XRect(centre.X - half, centre.Y - half, half * 2, half * 2);
			}
			for (var y = area.Y; y < area.Bottom; y += height) {
				for (var x = area.X; x < area.Right; x += width) {
					graphics.DrawImage(image, x, y, width, height);
				}
			}
			graphics.Restore(state);
		}

		internal override XBrush ToX(XRect bounds) {
			// Text cannot show the texture; it is drawn in black
			return XBrushes.Black;
		}
	}
}
