// Stand-in for the drawing values of Siberix.Graphics (the Siberix PDF library): colour, point, matrix and pen.
using System.Drawing;
using PdfSharp.Drawing;

namespace Siberix.Graphics {
	/// <summary>
	/// A colour with transparency.
	/// </summary>
	public struct Color {
		public readonly byte A;
		public readonly byte R;
		public readonly byte G;
		public readonly byte B;

		public Color(System.Drawing.Color colour) {
			A = colour.A;
			R = colour.R;
			G = colour.G;
			B = colour.B;
		}

		public static implicit operator Color(System.Drawing.Color colour) {
			return new Color(colour);
		}

		internal XColor ToX() {
			return XColor.FromArgb(A, R, G, B);
		}

		/// <summary>
		/// The colour a fraction of the way from this colour to another.
		/// </summary>
		internal Color Towards(Color other, double fraction) {
			return System.Drawing.Color.FromArgb(Mix(A, other.A, fraction), Mix(R, other.R, fraction), Mix(G, other.G, fraction), Mix(B, other.B, fraction));
		}

		private static int Mix(byte from, byte to, double fraction) {
			return (int) System.Math.Round(from + (to - from) * fraction);
		}
	}

	/// <summary>
	/// A point (used by gradients as a fraction of the filled area).
	/// </summary>
	public struct Point {
		public readonly float X;
		public readonly float Y;

		public Point(float x, float y) {
			X = x;
			Y = y;
		}

		public Point(PointF pt) : this(pt.X, pt.Y) {
		}
	}

	/// <summary>
	/// The vertices of a polyline or polygon.
	/// </summary>
	public class PointCollection {
		internal readonly XPoint[] Points;

		public PointCollection(PointF[] points) {
			Points = System.Array.ConvertAll(points, pt => new XPoint(pt.X, pt.Y));
		}
	}

	/// <summary>
	/// An affine transformation.
	/// </summary>
	public class Matrix {
		internal readonly XMatrix Value;

		public Matrix(System.Drawing.Drawing2D.Matrix matrix) {
			var e = matrix.Elements;
			Value = new XMatrix(e[0], e[1], e[2], e[3], e[4], e[5]);
		}
	}

	public enum DashStyle {
		Solid,
		Dash,
		Dot,
		DashDot,
		DashDotDot,
		Custom
	}

	public enum LineCap {
		Butt,
		Round,
		Square
	}

	public enum LineJoin {
		Miter,
		Round,
		Bevel
	}

	/// <summary>
	/// How lines and outlines are drawn. A pen is not changed once made.
	/// </summary>
	public class Pen {
		public readonly Color Color;
		public readonly float Width;
		public readonly DashStyle Style;
		/// <summary>
		/// Dash and gap lengths in multiples of the width, or null for the pattern of the Style.
		/// </summary>
		public readonly float[] Pattern;
		public readonly System.Drawing.Drawing2D.LineCap Cap;
		public readonly LineJoin Join;
		public readonly float MiterLimit;

		public Pen(Color colour, float width, DashStyle style, LineCap cap, LineJoin join, float miterLimit)
			: this(colour, width, style, null, cap == LineCap.Round ? System.Drawing.Drawing2D.LineCap.Round : (cap == LineCap.Square ? System.Drawing.Drawing2D.LineCap.Square : System.Drawing.Drawing2D.LineCap.Flat), join, miterLimit) {
		}

		public Pen(Color colour, float width, DashStyle style, float[] pattern, System.Drawing.Drawing2D.LineCap cap, LineJoin join, float miterLimit) {
			Color = colour;
			Width = width;
			Style = style;
			Pattern = pattern;
			Cap = cap;
			Join = join;
			MiterLimit = miterLimit;
		}

		internal XPen ToX() {
			var pen = new XPen(Color.ToX(), Width) {
				LineJoin = Join == LineJoin.Round ? XLineJoin.Round : (Join == LineJoin.Bevel ? XLineJoin.Bevel : XLineJoin.Miter),
				MiterLimit = MiterLimit
			};
			switch (Cap) {
				case System.Drawing.Drawing2D.LineCap.Round:
				case System.Drawing.Drawing2D.LineCap.RoundAnchor:
					pen.LineCap = XLineCap.Round;
					break;
				case System.Drawing.Drawing2D.LineCap.Square:
				case System.Drawing.Drawing2D.LineCap.SquareAnchor:
					pen.LineCap = XLineCap.Square;
					break;
				default:
					pen.LineCap = XLineCap.Flat;
					break;
			}
			if (Pattern != null && Pattern.Length > 0) {
				pen.DashPattern = System.Array.ConvertAll(Pattern, length => (double) length);
			} else if (Style != DashStyle.Custom) {
				pen.DashStyle = (XDashStyle) Style;
			}
			return pen;
		}
	}
}
