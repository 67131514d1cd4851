// Stand-in for the canvas of Siberix.Graphics (the Siberix PDF library): drawing on a PDF page, through PDFsharp.
using System;
using System.Collections.Generic;
using System.Drawing;
using PdfSharp.Drawing;

namespace Siberix.Graphics {
	/// <summary>
	/// Whether a shape is filled with the Brush, outlined with the Pen, or both.
	/// </summary>
	public enum PaintMode {
		Fill,
		Stroke,
		Both
	}

	public enum HorizontalAlignment {
		Left,
		Center,
		Right
	}

	public enum VerticalAlignment {
		Top,
		Center,
		Bottom
	}

	/// <summary>
	/// Draws on one page. Angles are in degrees, clockwise; transformations apply before those already made.
	/// </summary>
	public interface ICanvas {
		Pen Pen { get; set; }
		Brush Brush { get; set; }
		Font Font { get; set; }

		void SaveState();
		void RestoreState();
		void Translate(float x, float y);
		void Rotate(float x, float y, float degrees);
		void Scale(float x, float y);
		void Transform(Matrix matrix);
		/// <summary>
		/// Saves the state and limits drawing to the rectangle, until RestoreClip.
		/// </summary>
		void SaveClip(float x, float y, float width, float height);
		void RestoreClip();

		/// <summary>
		/// Writes text whose upper left corner is at the point, breaking lines only where the text does.
		/// </summary>
		void DrawString(PointF start, string text);
		/// <summary>
		/// Writes text wrapped to the width of the rectangle, placed within it by the alignments.
		/// </summary>
		void DrawString(RectangleF rect, string text, HorizontalAlignment horizontal, VerticalAlignment vertical);
		/// <summary>
		/// The size of the text wrapped to the width.
		/// </summary>
		SizeF MeasureText(string text, float width);

		void DrawArc(float x, float y, float width, float height, float startAngle, float endAngle, PaintMode mode);
		void DrawBezier(PointF[] points);
		void DrawLine(float x1, float y1, float x2, float y2);
		void DrawLine(PointF a, PointF b);
		void DrawLines(PointCollection points);
		void DrawEllipse(RectangleF rect, PaintMode mode);
		void DrawPie(float x, float y, float width, float height, float startAngle, float endAngle, PaintMode mode);
		void DrawPolygon(PointCollection points, PaintMode mode);
		void DrawRectangle(RectangleF rect, PaintMode mode);
		void DrawImage(Image image, float x, float y, float width, float height);

		/// <summary>
		/// Begins a shape built from MoveTo, LineTo and CurveTo, painted by EndShape.
		/// </summary>
		void StartShape(PaintMode mode);
		void MoveTo(PointF pt);
		void LineTo(PointF pt);
		void CurveTo(PointF control1, PointF control2, PointF end);
		void EndShape();
	}

	/// <summary>
	/// The canvas of a page of a Report.
	/// </summary>
	internal class PageCanvas : ICanvas {
		private readonly XGraphics m_Graphics;
		/// <summary>
		/// States saved by SaveState and SaveClip, the latest on top.
		/// </summary>
		private readonly Stack<XGraphicsState> m_States = new Stack<XGraphicsState>();
		/// <summary>
		/// The figures of the shape being built between StartShape and EndShape, each a list of lines (2 points) and curves (4 points).
		/// </summary>
		private List<List<XPoint[]>> m_Figures;
		private PaintMode m_ShapeMode;
		private XPoint m_Current;

		public PageCanvas(XGraphics graphics) {
			m_Graphics = graphics;
		}

		public Pen Pen { get; set; }
		public Brush Brush { get; set; }
		public Font Font { get; set; }

		internal void Close() {
			m_Graphics.Dispose();
		}

		#region State
		public void SaveState() {
			m_States.Push(m_Graphics.Save());
		}

		public void RestoreState() {
			m_Graphics.Restore(m_States.Pop());
		}

		public void Translate(float x, float y) {
			m_Graphics.TranslateTransform(x, y, XMatrixOrder.Prepend);
		}

		public void Rotate(float x, float y, float degrees) {
			m_Graphics.RotateAtTransform(degrees, new XPoint(x, y), XMatrixOrder.Prepend);
		}

		public void Scale(float x, float y) {
			m_Graphics.ScaleTransform(x, y, XMatrixOrder.Prepend);
		}

		public void Transform(Matrix matrix) {
			m_Graphics.MultiplyTransform(matrix.Value, XMatrixOrder.Prepend);
		}

		public void SaveClip(float x, float y, float width, float height) {
			SaveState();
			m_Graphics.IntersectClip(new XRect(x, y, width, height));
		}

		public void RestoreClip() {
			RestoreState();
		}
		#endregion

		#region Text
		public void DrawString(PointF start, string text) {
			WriteLines(Lines(text, double.MaxValue), new XRect(start.X, start.Y, 0, 0), HorizontalAlignment.Left, VerticalAlignment.Top);
		}

		public void DrawString(RectangleF rect, string text, HorizontalAlignment horizontal, VerticalAlignment vertical) {
			WriteLines(Lines(text, rect.Width), new XRect(rect.X, rect.Y, rect.Width, rect.Height), horizontal, vertical);
		}

		public SizeF MeasureText(string text, float width) {
			var lines = Lines(text, width);
			double widest = 0;
			foreach (var line in lines) {
				widest = Math.Max(widest, m_Graphics.MeasureString(line, Font.Value).Width);
			}
			return new SizeF((float) widest, (float) (lines.Count * Font.Value.GetHeight()));
		}

		/// <summary>
		/// Splits the text into lines at its line breaks and, where a line is wider than the width, between words.
		/// </summary>
		private List<string> Lines(string text, double width) {
			var lines = new List<string>();
			foreach (var paragraph in text.Replace("\r\n", "\n").Split('\n')) {
				var line = "";
				foreach (var word in paragraph.Split(' ')) {
					var longer = line.Length == 0 ? word : line + " " + word;
					if (line.Length > 0 && m_Graphics.MeasureString(longer, Font.Value).Width > width) {
						lines.Add(line);
						line = word;
					} else {
						line = longer;
					}
				}
				lines.Add(line);
			}
			return lines;
		}

		private void WriteLines(List<string> lines, XRect area, HorizontalAlignment horizontal, VerticalAlignment vertical) {
			var height = Font.Value.GetHeight();
			var y = area.Y;
			if (vertical == VerticalAlignment.Center) {
				y += (area.Height - lines.Count * height) / 2;
			} else if (vertical == VerticalAlignment.Bottom) {
				y += area.Height - lines.Count * height;
			}
			var brush = (Brush ?? Brushes.Black).ToX(new XRect(area.X, y, area.Width, lines.Count * height));
			// Kept within a saved state, as a transparent fill is (see SolidColorBrush)
			var state = m_Graphics.Save();
			foreach (var line in lines) {
				var x = area.X;
				var width = m_Graphics.MeasureString(line, Font.Value).Width;
				if (horizontal == HorizontalAlignment.Center) {
					x += (area.Width - width) / 2;
				} else if (horizontal == HorizontalAlignment.Right) {
					x += area.Width - width;
				}
				m_Graphics.DrawString(line, Font.Value, brush, x, y, XStringFormats.TopLeft);
				y += height;
			}
			m_Graphics.Restore(state);
		}
		#endregion

		#region Shapes
		/// <summary>
		/// Fills the path with the Brush and outlines it with the Pen, as the mode says.
		/// </summary>
		private void Paint(XGraphicsPath path, XRect bounds, PaintMode mode) {
			if (mode != PaintMode.Stroke && Brush != null) {
				Brush.Fill(m_Graphics, path, bounds);
			}
			if (mode != PaintMode.Fill && Pen != null) {
				m_Graphics.DrawPath(Pen.ToX(), path);
			}
		}

		private static XRect Bounds(IEnumerable<XPoint> points) {
			var bounds = XRect.Empty;
			foreach (var pt in points) {
				bounds.Union(pt);
			}
			return bounds;
		}

		private static XRect ToX(RectangleF rect) {
			return new XRect(rect.X, rect.Y, rect.Width, rect.Height);
		}

		private static XPoint ToX(PointF pt) {
			return new XPoint(pt.X, pt.Y);
		}

		public void DrawArc(float x, float y, float width, float height, float startAngle, float endAngle, PaintMode mode) {
			var path = new XGraphicsPath();
			path.AddArc(x, y, width, height, startAngle, endAngle - startAngle);
			Paint(path, new XRect(x, y, width, height), mode);
		}

		public void DrawBezier(PointF[] points) {
			var path = new XGraphicsPath();
			path.AddBeziers(Array.ConvertAll(points, ToX));
			Paint(path, XRect.Empty, PaintMode.Stroke);
		}

		public void DrawLine(float x1, float y1, float x2, float y2) {
			var path = new XGraphicsPath();
			path.AddLine(x1, y1, x2, y2);
			Paint(path, XRect.Empty, PaintMode.Stroke);
		}

		public void DrawLine(PointF a, PointF b) {
			DrawLine(a.X, a.Y, b.X, b.Y);
		}

		public void DrawLines(PointCollection points) {
			var path = new XGraphicsPath();
			path.AddLines(points.Points);
			Paint(path, XRect.Empty, PaintMode.Stroke);
		}

		public void DrawEllipse(RectangleF rect, PaintMode mode) {
			var path = new XGraphicsPath();
			path.AddEllipse(ToX(rect));
			Paint(path, ToX(rect), mode);
		}

		public void DrawPie(float x, float y, float width, float height, float startAngle, float endAngle, PaintMode mode) {
			// PDFsharp 6.2 adds nothing for AddPie, so the pie is the arc joined to the centre
			var path = new XGraphicsPath();
			path.AddArc(x, y, width, height, startAngle, endAngle - startAngle);
			path.AddLine(x + width / 2, y + height / 2, x + width / 2, y + height / 2);
			path.CloseFigure();
			Paint(path, new XRect(x, y, width, height), mode);
		}

		public void DrawPolygon(PointCollection points, PaintMode mode) {
			var path = new XGraphicsPath();
			path.AddPolygon(points.Points);
			Paint(path, Bounds(points.Points), mode);
		}

		public void DrawRectangle(RectangleF rect, PaintMode mode) {
			var path = new XGraphicsPath();
			path.AddRectangle(ToX(rect));
			Paint(path, ToX(rect), mode);
		}

		public void DrawImage(Image image, float x, float y, float width, float height) {
			m_Graphics.DrawImage(image.Value, x, y, width, height);
		}

		public void StartShape(PaintMode mode) {
			m_Figures = new List<List<XPoint[]>>();
			m_ShapeMode = mode;
		}

		public void MoveTo(PointF pt) {
			m_Figures.Add(new List<XPoint[]>());
			m_Current = ToX(pt);
		}

		public void LineTo(PointF pt) {
			m_Figures[m_Figures.Count - 1].Add(new[] { m_Current, ToX(pt) });
			m_Current = ToX(pt);
		}

		public void CurveTo(PointF control1, PointF control2, PointF end) {
			m_Figures[m_Figures.Count - 1].Add(new[] { m_Current, ToX(control1), ToX(control2), ToX(end) });
			m_Current = ToX(end);
		}

		/// <summary>
		/// Paints the shape.  PDFsharp 6.2 ignores StartFigure, so the figures are parted by closing them for the fill, and stroked one by one.
		/// </summary>
		public void EndShape() {
			var fill = new XGraphicsPath();
			var points = new List<XPoint>();
			foreach (var figure in m_Figures) {
				AddFigure(fill, figure);
				fill.CloseFigure();
				foreach (var segment in figure) {
					points.AddRange(segment);
				}
			}
			if (m_ShapeMode != PaintMode.Stroke) {
				Paint(fill, Bounds(points), PaintMode.Fill);
			}
			if (m_ShapeMode != PaintMode.Fill) {
				foreach (var figure in m_Figures) {
					var stroke = new XGraphicsPath();
					AddFigure(stroke, figure);
					Paint(stroke, XRect.Empty, PaintMode.Stroke);
				}
			}
			m_Figures = null;
		}

		private static void AddFigure(XGraphicsPath path, List<XPoint[]> figure) {
			foreach (var segment in figure) {
				if (segment.Length == 2) {
					path.AddLine(segment[0], segment[1]);
				} else {
					path.AddBezier(segment[0], segment[1], segment[2], segment[3]);
				}
			}
		}
		#endregion
	}
}
