/*
 * Extension methods that translate values between System.Drawing and Siberix graphics types, so
 * drawing code written against .NET types can drive a Siberix canvas. Colours and dash styles
 * convert both ways, as do line joins, while points and string alignments convert only towards
 * Siberix. Each conversion is a stateless switch or constructor call, so the methods can be called
 * in any order. Enum values outside the listed cases raise ArgumentException rather than falling
 * back to a default.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Siberix.Graphics;
using Siberix.Report;
using Point = Siberix.Graphics.Point;
using Color = System.Drawing.Color;
using DashStyle = Siberix.Graphics.DashStyle;
using LineJoin = Siberix.Graphics.LineJoin;

namespace Splash {
	internal static class PDFSupport {
		#region Graphics.Color
		/// <summary>
		/// DebuggerStepThrough makes the debugger step over these one-line helpers instead of into
		/// them, which keeps stepping through drawing code short.
		/// </summary>
		[System.Diagnostics.DebuggerStepThrough]
		public static Siberix.Graphics.Color ToSiberix(this Color col) {
			return new Siberix.Graphics.Color(col);
		}
		#endregion
		#region Report.Point
		[System.Diagnostics.DebuggerStepThrough]
		public static Point ToSiberix(this PointF pt) {
			return new Point(pt);
		}
		#endregion
		#region Color
		[System.Diagnostics.DebuggerStepThrough]
		public static Color ToNet(this Siberix.Graphics.Color col) {
			// Rebuilds the .NET colour from its alpha, red, green and blue parts in that order, so
			// transparency is kept: a Siberix colour with A = 128 comes back half transparent.
			return Color.FromArgb(col.A, col.R, col.G, col.B);
		}
		#endregion
		#region CanvasAlignment
		[System.Diagnostics.DebuggerStepThrough]
		public static HorizontalAlignment ToSiberixHorizontal(this StringAlignment alignment) {
			// Near maps to Left and Far to Right; any other value, such as an integer cast to
			// StringAlignment, throws ArgumentException.
			switch (alignment) {
				case StringAlignment.Near:
					return HorizontalAlignment.Left;
				case StringAlignment.Center:
					return HorizontalAlignment.Center;
				case StringAlignment.Far:
					return HorizontalAlignment.Right;
				default:
					throw new ArgumentException();
			}
		}
		#endregion
		#region CanvasAlignment
		[System.Diagnostics.DebuggerStepThrough]
		public static VerticalAlignment ToSiberixVertical(this StringAlignment alignment) {
			// Same three-way mapping on the vertical axis, with Near as the top and Far as the
			// bottom.
			switch (alignment) {
				case StringAlignment.Near:
					return VerticalAlignment.Top;
				case StringAlignment.Center:
					return VerticalAlignment.Center;
				case StringAlignment.Far:
					return VerticalAlignment.Bottom;
				default:
					throw new ArgumentException();
			}
		}
		#endregion
		#region DashStyle
		public static DashStyle ToSiberix(this System.Drawing.Drawing2D.DashStyle style) {
			// Every named .NET dash style, including Custom, has a Siberix member of the same
			// name; unlisted values throw.
			switch (style) {
				case System.Drawing.Drawing2D.DashStyle.Solid:
					return DashStyle.Solid;
				case System.Drawing.Drawing2D.DashStyle.Dash:
					return DashStyle.Dash;
				case System.Drawing.Drawing2D.DashStyle.Dot:
					return DashStyle.Dot;
				case System.Drawing.Drawing2D.DashStyle.DashDot:
					return DashStyle.DashDot;
				case System.Drawing.Drawing2D.DashStyle.DashDotDot:
					return DashStyle.DashDotDot;
				case System.Drawing.Drawing2D.DashStyle.Custom:
					return DashStyle.Custom;
				default:
					throw new ArgumentException();
			}
		}
		[System.Diagnostics.DebuggerStepThrough]
		public static System.Drawing.Drawing2D.DashStyle ToNet(this DashStyle style) {
			switch (style) {
				case Siberix.Graphics.DashStyle.Solid:
					return System.Drawing.Drawing2D.DashStyle.Solid;
				case Siberix.Graphics.DashStyle.Dash:
					return System.Drawing.Drawing2D.DashStyle.Dash;
				case Siberix.Graphics.DashStyle.Dot:
					return System.Drawing.Drawing2D.DashStyle.Dot;
				case Siberix.Graphics.DashStyle.DashDot:
					return System.Drawing.Drawing2D.DashStyle.DashDot;
				case Siberix.Graphics.DashStyle.DashDotDot:
					return System.Drawing.Drawing2D.DashStyle.DashDotDot;
				case Siberix.Graphics.DashStyle.Custom:
					return System.Drawing.Drawing2D.DashStyle.Custom;
				default:
					throw new ArgumentException();
			}
		}
		#endregion
		#region LineJoin
		[System.Diagnostics.DebuggerStepThrough]
		public static LineJoin ToSiberix(this System.Drawing.Drawing2D.LineJoin objJoin) {
			switch (objJoin) {
				case System.Drawing.Drawing2D.LineJoin.Bevel:
					return LineJoin.Bevel;
				case System.Drawing.Drawing2D.LineJoin.Miter:
				// MiterClipped has no Siberix counterpart, so it becomes Miter; converting back
				// with ToNet then gives Miter, not MiterClipped.
				case System.Drawing.Drawing2D.LineJoin.MiterClipped:
					return LineJoin.Miter;
				case System.Drawing.Drawing2D.LineJoin.Round:
					return LineJoin.Round;
				default:
					throw new ArgumentException();
			}
		}
		[System.Diagnostics.DebuggerStepThrough]
		public static System.Drawing.Drawing2D.LineJoin ToNet(this LineJoin objJoin) {
			// Only Bevel, Miter and Round are handled; any other Siberix join throws
			// ArgumentException.
			switch (objJoin) {
				case LineJoin.Bevel:
					return System.Drawing.Drawing2D.LineJoin.Bevel;
				case LineJoin.Miter:
					return System.Drawing.Drawing2D.LineJoin.Miter;
				case LineJoin.Round:
					return System.Drawing.Drawing2D.LineJoin.Round;
				default:
					throw new ArgumentException();
			}
		}
		#endregion
	}
}
