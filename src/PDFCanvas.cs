using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Siberix.Graphics;
using Siberix.Report;
using Font = System.Drawing.Font;
using Matrix = System.Drawing.Drawing2D.Matrix;
using Color = System.Drawing.Color;
using Image = System.Drawing.Image;
using Pen = Siberix.Graphics.Pen;
using DashStyle = System.Drawing.Drawing2D.DashStyle;
using LineJoin = System.Drawing.Drawing2D.LineJoin;
using LineCap = System.Drawing.Drawing2D.LineCap;
using Siberix.Graphics.Fonts;

namespace Splash {
	/// <summary>
	/// A canvas for creating objects which can then be printed to PDF format.
	/// </summary>
	public class PDFCanvas : Canvas {

		#region Constructors
		/// <summary>
		/// Constructor sets up the object to write as PDF.
		/// </summary>
		/// <param name="obj">Siberix canvas object upon which to draw.</param>
		/// <param name="report">Object describing the Document properties.</param>
		public PDFCanvas(ICanvas obj, Siberix.Report.Report report) {
			m_Canvas = obj;
		}

		static PDFCanvas() {
			White = new PDFBrush(Siberix.Graphics.Brushes.White);
			Black = new PDFBrush(Siberix.Graphics.Brushes.Black);
			Blue = new PDFBrush(Siberix.Graphics.Brushes.Blue);
			FontFiles = new Dictionary<int, string>();
			ScanFonts();
		}
		#endregion

		#region Fields
		/// <summary>
		/// Siberix canvas instance for doing the drawing.
		/// </summary>
		private readonly ICanvas m_Canvas;
		/// <summary>
		/// Pen width used when drawing hatching patterns.
		/// </summary>
		private const float HatchScale = 2;
		#endregion

		#region IGraphics
		#region Object creation
		private class PDFStroke : Stroke {
			/// <summary>
			/// Actual Siberix pen used by this stroke.
			/// </summary>
			public Pen Pen;

			/// <summary>
			/// Constructor mirrors .NET pen constructor.
			/// </summary>
			/// <param name="col">Pen colour.</param>
			/// <param name="width">Pen thickness.</param>
			public PDFStroke(Color col, float width = 1) {
				Pen = new Pen(col, width, Siberix.Graphics.DashStyle.Solid, Siberix.Graphics.LineCap.Butt, Siberix.Graphics.LineJoin.Miter, 10);
			}

			/// <summary>
			/// Gets the Colour of the pen.
			/// </summary>
			public override Color Color {
				get { return Pen.Color.ToNet(); }
			}

			/// <summary>
			/// Gets the Width of the pen.
			/// </summary>
			public override float Width {
				get { return Pen.Width; }
			}

			/// <summary>
			/// Gets or sets the dash style in memory form of the pen.
			/// </summary>
			public override float[] DashPattern {
				get { return Pen.Pattern; }
				set { Pen = new Pen(Pen.Color, Pen.Width, Pen.Style, value, Pen.Cap, Pen.Join, Pen.MiterLimit); }
			}

			/// <summary>
			/// Gets or sets the dash style of the pen.
			/// </summary>
			public override DashStyle DashStyle {
				get { return Pen.Style.ToNet(); }
				set { Pen = new Pen(Pen.Color, Pen.Width, value.ToSiberix(), Pen.Pattern, Pen.Cap, Pen.Join, Pen.MiterLimit); }
			}

			/// <summary>
			/// Gets or sets the end cap on the debut of a line.
			/// </summary>
			public override LineCap EndCap {
				get { return Pen.Cap; }
				set { Pen = new Pen(Pen.Color, Pen.Width, Pen.Style, Pen.Pattern, value, Pen.Join, Pen.MiterLimit); }
			}

			/// <summary>
			/// Gets or sets the corner style for lines of the pen.
			/// </summary>
			public override LineJoin LineJoin {
				get { return Pen.Join.ToNet(); }
				set { Pen = new Pen(Pen.Color, Pen.Width, Pen.Style, Pen.Pattern, Pen.Cap, value.ToSiberix(), Pen.MiterLimit); }
			}

			/// <summary>
			/// Gets or sets how long a join spike can become.
			/// </summary>
			public override float MiterLimit {
				get { return Pen.MiterLimit; }
				set { Pen = new Pen(Pen.Color, Pen.Width, Pen.Style, Pen.Pattern, Pen.Cap, Pen.Join, value); }
			}
		}

		private class PDFBrush : Fill {
			/// <summary>
			/// Actual Siberix brush for this fill.
			/// </summary>
			public Siberix.Graphics.Brush Brush;

			/// <summary>
			/// Constructor mirrors .NET brush constructor.
			/// </summary>
			/// <param name="brush">The brush embedded in the object.</param>
			public PDFBrush(Siberix.Graphics.Brush brush) {
				Brush = brush;
			}

			/// <summary>
			/// Gets whether or not the brush is transparent.
			/// </summary>
			public override bool IsTransparent {
				get { return (Brush as SolidColorBrush)?.Color.A < 255; }
			}
		}

		/// <summary>
		/// Construct a new object representing how to draw
		/// lines, curves and outlines of shapes.
		/// </summary>
		/// <param name="col">Colour of the line.</param>
		/// <param name="width">Thickness of the line.</param>
		/// <returns>The new Stroke object.</returns>
		public override Stroke CreateStroke(Color col, float width = 1) {
			return new PDFStroke(col, width);
		}

		/// <summary>
		/// Construct a new object representing the fills
		/// on interiors of shapes and text characters.
		/// </summary>
		/// <param name="colour">Colour of the fill.</param>
		/// <returns>The new Fill object.</returns>
		public override Fill CreateFill(Color colour) {
			return new PDFBrush(new SolidColorBrush(colour));
		}


		/// <summary>
		/// Construct a Linear Gradient fill.
		/// </summary>
		/// <param name="A">Starting point of gradient.</param>
		/// <param name="B">Ending point of gradient.</param>
		/// <param name="colA">Colour at start of gradient.</param>
		/// <param name="colB">Colour at end of gradient.</param>
		/// <returns>The new Fill object.</returns>
		public override Fill CreateLinearGradientFill(PointF A, PointF B, Color colA, Color colB) {
			return new PDFBrush(new Siberix.Graphics.LinearGradientBrush(
				colA.ToSiberix(),
				colB.ToSiberix(),
				Geometry.DotNetAngle(Geometry.VectorAngle(Geometry.VectorTo(A, B)))));
		}

		/// <summary>
		/// Construct a Texture fill (image showing through on the fill).
		/// </summary>
		/// <param name="image">Image to use for the texture.</param>
		/// <param name="scale">Amount to scale texture in X and Y axes.</param>
		/// <returns>The new Fill object.</returns>
		public override Fill CreateTextureBrush(SharedImage image, float scale) {
			Siberix.Graphics.Image texture;
			// Use lightweight if possible (avoid loading image)
			if (image.IsLightweight) {
				texture = PrepareImage(null, image.ResourceName1, image.ResourceName2, 64, RectangleF.Empty, null);
			} else {
				// This is how we always ask for a memory image
				texture = PrepareImage(image.MemoryImage, null, null, 0, RectangleF.Empty, null);
			}
			var brush = new Siberix.Graphics.TextureBrush(texture, 0, scale);
			return new PDFBrush(brush);
		}

		/// <summary>
		/// Construct a Hatched fill (pattern which comprises
		/// two colours, usually saturate versus desaturated).
		/// </summary>
		/// <param name="foreground">The darker colour of the hatching.</param>
		/// <param name="background">The lighter colour of the hatching.</param>
		/// <param name="pattern">A predefined categorisation of shapes.</param>
		/// <returns>The new Fill object.</returns>
		public override Fill CreateHatchBrush(Color foreground, Color background, Shape.FillStyleC.Patterns pattern) {
			var bitmap = CreateHatchingBitmap(foreground, background, pattern);
			var stream = new MemoryStream();
			bitmap.Save(stream, ImageFormat.Png);
			bitmap.Dispose();
			var img = new Siberix.Graphics.Image(stream);
			return new PDFBrush(new Siberix.Graphics.TextureBrush(img, 0, 0.13804348f));
		}

		private static Bitmap CreateHatchingBitmap(Color foreground, Color background, Shape.FillStyleC.Patterns pattern) {
			// We can't draw hatching in PDF, so turn it
			// into a background image to use as texture
			int size = 64;
			var bitmap = new Bitmap(size, size, PixelFormat.Format32bppArgb);
			using (var g = Graphics.FromImage(bitmap))
			using (var p = new System.Drawing.Pen(foreground, HatchScale)) {
				g.SmoothingMode = SmoothingMode.AntiAlias;
				g.Clear(background);
				for (int offset = -size; offset <= 2 * size; offset += size / 4) {
					switch (pattern) {
						case Shape.FillStyleC.Patterns.Empty:
							break;
						case Shape.FillStyleC.Patterns.BackwardDiagonal:
							g.DrawLine(p, offset, 0, offset - size, size);
							break;
						case Shape.FillStyleC.Patterns.Cross:
							g.DrawLine(p, 0, offset, size, offset);
							g.DrawLine(p, offset, 0, offset, size);
							break;
						case Shape.FillStyleC.Patterns.DiagonalCross:
							g.DrawLine(p, offset, 0, offset + size, size);
							g.DrawLine(p, offset, 0, offset - size, size);
							break;
						case Shape.FillStyleC.Patterns.ForwardDiagonal:
							g.DrawLine(p, offset, 0, offset + size, size);
							break;
						case Shape.FillStyleC.Patterns.Horizontal:
							g.DrawLine(p, 0, offset, size, offset);
							break;
						case Shape.FillStyleC.Patterns.Vertical:
							g.DrawLine(p, offset, 0, offset, size);
							break;
						default:
							throw new ArgumentException();
					}
				}
			}
			return bitmap;
		}

		/// <summary>
		/// Construct a Radial Gradient fill.
		/// </summary>
		/// <param name="centre">Centre point (inner) of gradient.</param>
		/// <param name="radius">Outer radius of gradient.</param>
		/// <param name="centreColour">Colour of gradient on centre point.</param>
		/// <param name="edgeColour">Colour of gradient on outer edge.</param>
		/// <param name="bounds">Bounds of gradient.</param>
		/// <returns>The new Fill object.</returns>
		/// <remarks>
		/// The bounds are used to configure the position of the
		/// bounds within the gradient (by default the assumption
		/// is that the bounds are centre of the gradient).
		/// </remarks>
		public override Fill CreateRadialGradientBrush(
			PointF centre, float radius, Color centreColour, Color edgeColour, RectangleF bounds) {
			var pt = new PointF(
				(centre.X - bounds.X) / bounds.Width,
				(centre.Y - bounds.Y) / bounds.Height);
			var brush = new RadialGradientBrush(
				centreColour.ToSiberix(),
				edgeColour.ToSiberix(),
				0, new Siberix.Graphics.Point(.5f, .5f), new Siberix.Graphics.Point(1, 1), pt.ToSiberix());
			return new PDFBrush(brush);
		}
		#endregion

		#region Brush properties
		/// <summary>
		/// Fill used for typical page background.
		/// </summary>
		public override Fill WhiteBrush { get { return White; } }
		/// <summary>
		/// Fill used for typical boundaries around shapes.
		/// </summary>
		public override Fill BlackBrush { get { return Black; } }
		/// <summary>
		/// Fill used for typical Selection indicator.
		/// </summary>
		public override Fill BlueBrush { get { return Blue; } }
		#endregion

		#region Canvas properties
		/// <summary>
		/// Gets the number of pixels per logical inch along the screen width.
		/// </summary>
		public override float DpiX { get { return 96; } }
		/// <summary>
		/// Gets the number of pixels per logical inch along the screen height.
		/// </summary>
		public override float DpiY { get { return 96; } }
		/// <summary>
		/// Gets or sets the unit used for page coordinates.
		/// </summary>
		/// <remarks>
		/// Setting a page unit other than Pixel is an error.
		/// </remarks>
		public override GraphicsUnit PageUnit {
			get { return base.PageUnit; }
			set {
				if (value != GraphicsUnit.Pixel) {
					throw new ArgumentException();
				}
				base.PageUnit = value;
			}
		}
		#endregion

		#region Transformations
		/// <summary>
		/// Performs a translation transform.
		/// </summary>
		/// <param name="X">Plot to this X coordinate value.</param>
		/// <param name="Y">Plot to this Y coordinate value.</param>
		/// <param name="order">Whether to Prepend (default) or Append the transform to the object.</param>
		public override void TranslateTransform(float X, float Y, MatrixOrder order = MatrixOrder.Prepend) {
			if (order != MatrixOrder.Prepend) {
				throw new ArgumentException("order");
			}
			m_Canvas.SaveState();
			m_Canvas.Translate(X, Y);
		}
		/// <summary>
		/// Performs a rotation transform.
		/// </summary>
		/// <param name="degrees">Angle in degrees to rotate about the origin.</param>
		/// <param name="order">Whether to Prepend (default) or Append the transform to the object.</param>
		public override void RotateTransform(float degrees, MatrixOrder order = MatrixOrder.Prepend) {
			if (order != MatrixOrder.Prepend) {
				throw new ArgumentException("order");
			}
			m_Canvas.SaveState();
			m_Canvas.Rotate(0, 0, degrees);
		}
		/// <summary>
		/// Performs a scale transform.
		/// </summary>
		/// <param name="x">Scale in X axis.</param>
		/// <param name="y">Scale in Y axis.</param>
		/// <param name="order">Whether to Prepend (default) or Append the transform to the object.</param>
		public override void ScaleTransform(float x, float y, MatrixOrder order = MatrixOrder.Prepend) {
			if (order != MatrixOrder.Prepend) {
				throw new ArgumentException("order");
			}
			m_Canvas.SaveState();
			m_Canvas.Scale(x, y);
		}
		/// <summary>
		/// Performs an arbitrary transform using a caller-created matrix.
		/// </summary>
		/// <param name="matrix">Arbitrary transformation to apply.</param>
		/// <param name="order">Whether to Prepend (default) or Append the transform to the object.</param>
		public override void MultiplyTransform(Matrix matrix, MatrixOrder order = MatrixOrder.Prepend) {
			if (order != MatrixOrder.Prepend) {
				throw new ArgumentException("order");
			}
			m_Canvas.SaveState();
			m_Canvas.Transform(new Siberix.Graphics.Matrix(matrix));
		}
		/// <summary>
		/// Reverts the previous transform, or if no transform pending, restores the default transform.
		/// </summary>
		public override void EndTransform() {
			m_Canvas.RestoreState();
		}
		#endregion

		#region Clipping / masking
		/// <summary>
		/// Gets the bound rectangle of the canvas's current clipping region.
		/// </summary>
		public override RectangleF ClipBounds {
			// Clip bounds are not tracked for PDF, so return a large area:
			get { return new RectangleF(0, -10000, 10000, 20000); }
		}
		/// <summary>
		/// Add a new clipping rectangle (overwrite).
		/// </summary>
		/// <param name="rect">Area for the mask.</param>
		public override void IntersectClip(RectangleF rect) {
			m_Canvas.SaveClip(rect.X, rect.Y, rect.Width, rect.Height);
		}
		/// <summary>
		/// Add a new clipping path (overwrite).
		/// </summary>
		/// <param name="path">Path for the mask.</param>
		public override void IntersectClip(GraphicsPath path) {
			Globals.NonFatalOperationalError("[PDF_Cannot_Path_Clip]", false);
			IntersectClip(path.GetBounds());
		}
		/// <summary>
		/// Revert the most-recent clipping mask.
		/// </summary>
		public override void RestoreClip() {
			m_Canvas.RestoreClip();
		}
		#endregion

		#region Text
		/// <summary>
		/// Writes text to the canvas.
		/// </summary>
		/// <param name="text">The text to render.</param>
		/// <param name="font">The font to use.</param>
		/// <param name="fill">The fill to use.</param>
		/// <param name="start">Upper left point of the bounds to contain the text.</param>
		/// <param name="format">Format options, or null to use defaults.</param>
		/// <remarks>
		/// Fonts which are not available to the PDF
		/// canvas are output as a path instead.
		/// </remarks>
		public override void DrawString(string text, Font font, Fill fill, PointF start, StringFormat format = null) {
			m_Canvas.Font = GetFont(font);
			if (m_Canvas.Font != null) {
				SetBrush(fill);
				m_Canvas.DrawString(start, text);
			} else {
				// Create a path for the text and use that instead:
				using (var pth = new GraphicsPath()) {
					pth.AddString(text, font.FontFamily, (int) font.Style, font.Size, start, format);
					Path(pth, null, fill);
				}
			}
		}
		/// <summary>
		/// Writes text to the canvas.
		/// </summary>
		/// <param name="text">The text to render.</param>
		/// <param name="font">The font to use.</param>
		/// <param name="fill">The fill to use.</param>
		/// <param name="layoutRect">Area to contain the text.</param>
		/// <param name="format">Format options (required).</param>
		/// <remarks>
		/// Fonts which are not available to the PDF
		/// canvas are output as a path instead.
		/// </remarks>
		public override void DrawString(string text, Font font, Fill fill, RectangleF layoutRect, StringFormat format) {
			m_Canvas.Font = GetFont(font);
			if (m_Canvas.Font != null) {
				SetBrush(fill);
				m_Canvas.DrawString(layoutRect, text, format.Alignment.ToSiberixHorizontal(), format.LineAlignment.ToSiberixVertical());
			} else {
				// Create a path for the text and use that instead:
				using (var pth = new GraphicsPath()) {
					pth.AddString(text, font.FontFamily, (int) font.Style, font.Size, layoutRect, format);
					Path(pth, null, fill);
				}
			}
		}
		/// <summary>
		/// Gets the minimum required amount of space to render the text.
		/// </summary>
		/// <param name="text">Text content under treatment.</param>
		/// <param name="font">The font to use.</param>
		/// <param name="width">The maximum wrap width for the line - default is no wrap.</param>
		/// <param name="format">Formatting requirements.</param>
		/// <returns></returns>
		public override SizeF MeasureString(string text, Font font, float width = 100000, StringFormat format = null) {
			m_Canvas.Font = GetFont(font);
			if (m_Canvas.Font != null) {
				// For fonts available to PDF, let Siberix measure:
				return m_Canvas.MeasureText(text, width-2);
			} else {
				// For other fonts (which are not supported)
				// we must measure the string as a path:
				using (var pth = new GraphicsPath()) {
					pth.AddString(text, font.FontFamily, (int) font.Style, font.Size, new RectangleF(0, 0, width, 10000), format);
					var size = pth.GetBounds();
					return size.Size;
				}
			}
		}
		/// <summary>
		/// Not supported for PDF.
		/// </summary>
		/// <param name="text">Not supported.</param>
		/// <param name="font">Not supported.</param>
		/// <param name="width">Not supported.</param>
		/// <param name="format">Not supported.</param>
		/// <param name="charsFitted">Not supported.</param>
		/// <param name="lines">Not supported.</param>
		/// <returns>Not supported.</returns>
		public override SizeF MeasureString(string text, Font font, float width, StringFormat format, out int charsFitted, out int lines) {
			throw new InvalidOperationException();
		}
		/// <summary>
		/// Gets the rectangle required to render the text (minimised).
		/// </summary>
		/// <param name="text">Text content under treatment.</param>
		/// <param name="font">The font to use.</param>
		/// <param name="bounds">Overall size of region to contain the text.</param>
		/// <param name="format">Formatting requirements.</param>
		/// <param name="includeCharacters">Include the maximum number of characters that will fit (affects returned text). </param>
		/// <param name="ignoreRenderHintDiff">Ignore self-consistency of render hints (for any measure-by-producing-path cases).</param>
		/// <returns></returns>
		public override RectangleF MeasureTextExact(string text, Font font, RectangleF bounds, StringFormat format, int includeCharacters = int.MaxValue, bool ignoreRenderHintDiff = false) {
			// For PDF, we return the measured size at the location of the bounds:
			m_Canvas.Font = GetFont(font);
			if (m_Canvas.Font == null) {
				throw new Exception("PDF cannot MeasureTextExact on missing font");
			}
			var sz = m_Canvas.MeasureText(text, bounds.Width - 2);
			return new RectangleF(bounds.Location, sz);
		}
		#endregion
		#endregion

		#region Private
		#region Fonts
		/// <summary>
		/// Collection of fonts that we created.
		/// </summary>
		private Dictionary<int, Siberix.Graphics.Font> CreatedFonts = new Dictionary<int, Siberix.Graphics.Font>();
		/// <summary>
		/// List of system font files, keyed by family and style.
		/// </summary>
		private static readonly Dictionary<int, string> FontFiles;

		/// <summary>
		/// Generate a fingerprint for a font.
		/// </summary>
		/// <param name="family">Family name of the font.</param>
		/// <param name="style">Style (italic, Bold) of the font.</param>
		/// <returns>Integer identifying this font by family and style.</returns>
		/// <remarks>
		/// The size is not considered.
		/// </remarks>
		private static int FontKey(string family, FontStyle style) {
			return family.GetHashCode() ^ style.GetHashCode();
		}

		/// <summary>
		/// Load the location of PDF-supported fonts into memory.
		/// </summary>
		/// <remarks>
		/// We need to get a list of all the fonts we can send to PDF, so we
		/// use the registry to find the fonts.
		/// </remarks>
		private static void ScanFonts() {
			// This registry key lists the locations of all system fonts
			try {
				using (var rk = Microsoft.Win32.Registry.LocalMachine
					.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Fonts", false)) {
					foreach (var name in rk.GetValueNames()) {
						// Only use these fonts:  TrueType, when they are valid in the registry
						// OpenType fonts also have TrueType entries, so ignore the OpenType entries
						if (string.IsNullOrEmpty(name) || name.Contains(@"(OpenType)") || !name.Contains(@"(TrueType)")) {
							continue;
						}
						// We want, Family, Style stored in a particular way
						var family = name.Replace(@" (TrueType)", "");
						var style = FontStyle.Regular;
						foreach (var possible in new[] { FontStyle.Italic, FontStyle.Bold }) {
							if (family.Contains(@" " + possible)) {
								style = style | possible;
								family = family.Replace(@" " + possible, "");
							}
						}
						// The value gives the location of the font, we need the font
						var file = (string) rk.GetValue(name);
						var key = FontKey(family, style);
						if (!FontFiles.ContainsKey(key)) {
							FontFiles.Add(key, file);
						}
					}
				}
			} catch (Exception ex) {
				PlatformUtilities.LogSubError(@"Failed to scan fonts in registry for PDF: " + ex, false);
			}
		}

		/// <summary>
		/// Gets (and caches) the PDF font matching a .NET font.
		/// </summary>
		/// <param name="netFont">Native font description.</param>
		/// <returns>Font description which can be used in the Canvas to render text, or null if not available.</returns>
		private Siberix.Graphics.Font GetFont(Font netFont) {
			// Pick the cache key
			var key1 = FontKey(netFont.FontFamily.Name, netFont.Style);
			var key = key1 ^ netFont.Size.GetHashCode();
			// Check it against what we already have
			if (CreatedFonts.ContainsKey(key)) {
				return CreatedFonts[key];
			}
			// Otherwise, we have to create a new font
			try {
				var regularKey = FontKey(netFont.FontFamily.Name, FontStyle.Regular);
				// If the font is in the system, but in different style, try to use the regular
				if (!FontFiles.ContainsKey(key1) && (netFont.Style != FontStyle.Regular && FontFiles.ContainsKey(regularKey))) {
					key1 = regularKey;
				}
				if (FontFiles.ContainsKey(key1)) {
					var fontFile = FontFiles[key1];
					if (!fontFile.Contains(System.IO.Path.DirectorySeparatorChar)) {
						fontFile = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), fontFile);
					}
					CreatedFonts.Add(key, new Siberix.Graphics.Font(fontFile, netFont.Size));
				} else {
					// Font not available to PDF
					return null;
				}
			} catch (Exception ex) {
				PlatformUtilities.LogSubError(@"Failed to create PDF font for: " + netFont + "; " + ex, false);
				// We do not test for substitute, we simply use Arial.
				CreatedFonts.Add(key, new Arial(netFont.Size));
			}
			return CreatedFonts[key];
		}
		#endregion
		#region Fills
		/// <summary>
		/// Fill used for typical page background.
		/// </summary>
		private static readonly PDFBrush White;
		/// <summary>
		/// Fill used for typical boundaries around shapes.
		/// </summary>
		private static readonly PDFBrush Black;
		/// <summary>
		/// Fill used for typical Selection indicator.
		/// </summary>
		private static readonly PDFBrush Blue;
		/// <summary>
		/// Prepare a brush for use.
		/// </summary>
		/// <param name="fill">Fill under consideration.</param>
		private void SetBrush(Fill fill) {
			if (fill == null) {
				return;
			}
			m_Canvas.Brush = ((PDFBrush) fill).Brush;
		}
		#endregion
		#region Basic shape
		/// <summary>
		/// Draw an elliptical arc.
		/// </summary>
		/// <param name="bounds">The boundary of the ellipse.</param>
		/// <param name="startAngle">At what angle of the ellipse to start the arc.</param>
		/// <param name="sweepAngle">Extent of the arc, after start (can be negative).</param>
		/// <param name="stroke">How to draw the outside of the shape.</param>
		public override void DrawArc(RectangleF bounds, float startAngle, float sweepAngle, Stroke stroke = null) {
			if (stroke == null) {
				return;
			}
			m_Canvas.Pen = ((PDFStroke) stroke).Pen;
			var angleTo = startAngle + sweepAngle;
			m_Canvas.DrawArc(bounds.X, bounds.Y, bounds.Width, bounds.Height, startAngle, angleTo, PaintMode.Stroke);
		}
		/// <summary>
		/// Draw a Bezier cubic curve.
		/// </summary>
		/// <param name="pt0">Starting point of line.</param>
		/// <param name="pt1">Initial dragged point (not joined to line).</param>
		/// <param name="pt2">Second same.</param>
		/// <param name="pt3">Ending point of line.</param>
		/// <param name="stroke">How to draw the curve.</param>
		public override void DrawBezier(PointF pt0, PointF pt1, PointF pt2, PointF pt3, Stroke stroke) {
			m_Canvas.Pen = ((PDFStroke) stroke).Pen;
			m_Canvas.DrawBezier(new[] { pt0, pt1, pt2, pt3 });
		}
		/// <summary>
		/// Draw a line.
		/// </summary>
		/// <param name="X1">X coordinate of starting point.</param>
		/// <param name="Y1">Y coordinate of starting point.</param>
		/// <param name="X2">X coordinate of end point.</param>
		/// <param name="Y2">Y coordinate of end point.</param>
		/// <param name="stroke">How to draw the whole line.</param>
		public override void DrawLine(float X1, float Y1, float X2, float Y2, Stroke stroke) {
			m_Canvas.Pen = ((PDFStroke) stroke).Pen;
			m_Canvas.DrawLine(X1, Y1, X2, Y2);
		}
		/// <summary>
		/// Draw a line.
		/// </summary>
		/// <param name="ptA">Starting point of line.</param>
		/// <param name="ptB">End point of line.</param>
		/// <param name="stroke">How to draw the whole line.</param>
		public override void DrawLine(PointF ptA, PointF ptB, Stroke stroke) {
			m_Canvas.Pen = ((PDFStroke) stroke).Pen;
			m_Canvas.DrawLine(ptA, ptB);
		}
		/// <summary>
		/// Draw polylines through defined points.
		/// </summary>
		/// <param name="points">Points to use as vertices of lines.</param>
		/// <param name="stroke">How to draw the lines.</param>
		public override void DrawLines(PointF[] points, Stroke stroke) {
			m_Canvas.Pen = ((PDFStroke) stroke).Pen;
			m_Canvas.DrawLines(new PointCollection(points));
		}
		/// <summary>
		/// Draw an ellipse within the prescribed bounds.
		/// </summary>
		/// <param name="rct">Bounding rectangle of the ellipse.</param>
		/// <param name="stroke">How to draw the outside of the shape (default none).</param>
		/// <param name="fill">How to fill the inside of the shape (default none).</param>
		public override void Ellipse(RectangleF rct, Stroke stroke = null, Fill fill = null) {
			if (stroke != null) {
				m_Canvas.Pen = ((PDFStroke) stroke).Pen;
			}
			if (fill != null) {
				SetBrush(fill);
			}
			m_Canvas.DrawEllipse(rct, stroke == null ? PaintMode.Fill : (fill == null ? PaintMode.Stroke : PaintMode.Both));
		}
		/// <summary>
		/// Make a pie chart segment.
		/// </summary>
		/// <param name="bounds">Size of the pie.</param>
		/// <param name="startAngle">Lower extent of the segment.</param>
		/// <param name="sweepAngle">Upper extent of the segment.</param>
		/// <param name="fill">The fill to use (default none).</param>
		public override void FillPie(RectangleF bounds, float startAngle, float sweepAngle, Fill fill = null) {
			SetBrush(fill);
			m_Canvas.DrawPie(bounds.X, bounds.Y, bounds.Width, bounds.Height, startAngle, startAngle + sweepAngle, PaintMode.Fill);
		}
		/// <summary>
		/// Draw a path (arbitrary shape).
		/// </summary>
		/// <param name="path">Set of object linked together to describe a shape.</param>
		/// <param name="stroke">Outline stroking (default none).</param>
		/// <param name="fill">Fill pattern (default none).</param>
		public override void Path(System.Drawing.Drawing2D.GraphicsPath path, Stroke stroke = null, Fill fill = null) {
			if (stroke != null) {
				m_Canvas.Pen = ((PDFStroke) stroke).Pen;
			}
			if (fill != null) {
				SetBrush(fill);
			}

			m_Canvas.StartShape(stroke == null ? PaintMode.Fill : (fill == null ? PaintMode.Stroke : PaintMode.Both));
			foreach (var element in PathElement.WithinPath(path, false, false)) {
				if (element.IsStart) {
					m_Canvas.MoveTo(element.Points[0]);
				}
				if (element.IsLine) {
					m_Canvas.LineTo(element.Points[1]);
				} else if (element.IsBezier) {
					m_Canvas.CurveTo(element.Points[1], element.Points[2], element.Points[3]);
				}
			}
			m_Canvas.EndShape();
		}
		/// <summary>
		/// Draw a polygon (straight-line shape).
		/// </summary>
		/// <param name="points">Set of points to construct a closed shape (vertices).</param>
		/// <param name="stroke">Outline stroking (default none).</param>
		/// <param name="fill">Fill pattern (default none).</param>
		public override void Polygon(PointF[] points, Stroke stroke, Fill fill) {
			if (stroke != null) {
				m_Canvas.Pen = ((PDFStroke) stroke).Pen;
			}
			if (fill != null) {
				SetBrush(fill);
			}
			m_Canvas.DrawPolygon(new PointCollection(points), stroke == null ? PaintMode.Fill : (fill == null ? PaintMode.Stroke : PaintMode.Both));
		}
		/// <summary>
		/// Draw a rectangle.
		/// </summary>
		/// <param name="rct">Bounding rectangle.</param>
		/// <param name="stroke">Outline stroking (default none).</param>
		/// <param name="fill">Fill pattern (default none).</param>
		public override void Rectangle(RectangleF rct, Stroke stroke = null, Fill fill = null) {
			if (stroke != null) {
				m_Canvas.Pen = ((PDFStroke) stroke).Pen;
			}
			if (fill != null) {
				SetBrush(fill);
			}
			m_Canvas.DrawRectangle(rct, stroke == null ? PaintMode.Fill : (fill == null ? PaintMode.Stroke : PaintMode.Both));
		}
		#endregion
		#region Images
		/// <summary>
		/// Prepare an Siberix image object that is fit for purpose.
		/// </summary>
		/// <param name="image">Content if wanting to use MemoryImage.</param>
		/// <param name="resource">Resource 1st variant, if wanting lightweight image.</param>
		/// <param name="resource2">Resource 2nd variant, if wanting lightweight image.</param>
		/// <param name="preferredSize">Size of image required.</param>
		/// <param name="source">Section of the image to draw, or empty for all.</param>
		/// <param name="attributes">Attributes (recolouring) to apply to image, or null for normal.</param>
		/// <returns>Requested image (representation for Siberix object and API).</returns>
		/// <remarks>
		/// If no attributes are supplied and the whole of a memory image
		/// is wanted, the PDF object simply places the image content in
		/// the PDF file without needing to decode it.
		/// </remarks>
		private Siberix.Graphics.Image PrepareImage(MemoryImage image, string resource, string resource2, int preferredSize, RectangleF source, ImageAttributes attributes) {
			Image netImage;
			if (image != null) {
				// Caller supplies MemoryImage
				netImage = image.GetNetImage(false);
			} else {
				// Use the filename for image content
				netImage = GUIUtilities.VariableSizeImage(resource, resource2, preferredSize);
			}
			if (source.IsEmpty) {
				source = netImage.Bounds();
			}

			// Cropping, recolouring or resource images need a new stream
			if (!source.Equals(netImage.Bounds().ToRectangleF()) || (attributes != null && attributes != GUIUtilities.DrawImageNormal) || image == null) {
				// Use a stream-based instantiation to crop or recolour the image
				return CreateImageViaStream(netImage, source, attributes);
			}
			// The stream that comes out of the image is perfectly good for this
			return new Siberix.Graphics.Image(image.GetStreamForNetImage());
		}
		/// <summary>
		/// Create a PDF Image object after manipulating GDI+ image object.
		/// </summary>
		/// <param name="image">.NET image.</param>
		/// <param name="source">Cropping rectangle.</param>
		/// <param name="attributes">Attributes (recolouring) to apply to image, or null for normal.</param>
		/// <returns>New PDF image.</returns>
		/// <remarks>
		/// If no attributes are supplied, recolouring is disabled.
		/// </remarks>
		private Siberix.Graphics.Image CreateImageViaStream(Image image, RectangleF source, ImageAttributes attributes) {
			// Crop and recolour the .NET image first
			var rctSource = source.Normalise();
			var cropped = new Bitmap((int)rctSource.Width, (int)rctSource.Height, PixelFormat.Format32bppArgb);
			using (var g = System.Drawing.Graphics.FromImage(cropped)) {
				g.Clear(Color.Transparent);
				g.DrawImage(image, new Rectangle(0, 0, cropped.Width, cropped.Height), source, attributes);
			}
			// Build a PDF image from what's left
			var save = new MemoryStream();
			cropped.Save(save, ImageFormat.Png);
			cropped.Dispose();
			return new Siberix.Graphics.Image(save);
		}

		/// <summary>
		/// Draws an image into the drawing surface.
		/// </summary>
		/// <param name="image">Picture content.</param>
		/// <param name="destination">Rectangle into which to draw.</param>
		/// <param name="attributes">Attributes (palette) to apply to the image (e.g. for Hovering out-of-date content) (default none).</param>
		public override void DrawImage(MemoryImage image, RectangleF destination, ImageAttributes attributes = null) {
			var source = image.GetNetImage(false).Bounds();
			var img = PrepareImage(image, null, null, 0, source, attributes);
			m_Canvas.DrawImage(img, destination.X, destination.Y, destination.Width, destination.Height);
		}
		/// <summary>
		/// Draws an image into the drawing surface.
		/// </summary>
		/// <param name="resourceName">Picture content, using first variant.</param>
		/// <param name="resourceName2">Picture content, using second variant.</param>
		/// <param name="preferredSize">Picture width required.</param>
		/// <param name="destination">Rectangle into which to draw.</param>
		/// <param name="attributes">Attributes (palette) to apply to the image (e.g. for Hovering out-of-date content) (default none).</param>
		public override void DrawImage(string resourceName, string resourceName2, int preferredSize, RectangleF destination, ImageAttributes attributes = null) {
			var img = PrepareImage(null, resourceName, resourceName2, preferredSize, RectangleF.Empty, attributes);
			m_Canvas.DrawImage(img, destination.X, destination.Y, destination.Width, destination.Height);
		}
		/// <summary>
		/// Draws an image into the drawing surface.
		/// </summary>
		/// <param name="image">Picture content.</param>
		/// <param name="destination">Rectangle into which to draw.</param>
		/// <param name="rctSource">Rectangle from the image file to draw, in source pixels.</param>
		/// <param name="attributes">Attributes (palette) to apply to the image (e.g. for Hovering out-of-date content) (default none).</param>
		public override void DrawImage(MemoryImage image, RectangleF destination, RectangleF rctSource, ImageAttributes attributes = null) {
			var img = PrepareImage(image, null, null, 0, rctSource, attributes);
			m_Canvas.DrawImage(img, destination.X, destination.Y, destination.Width, destination.Height);
		}
		/// <summary>
		/// Draws an image into the drawing surface.
		/// </summary>
		/// <param name="resourceName">Picture content, using first variant.</param>
		/// <param name="resourceName2">Picture content, using second variant.</param>
		/// <param name="preferredSize">Picture width required.</param>
		/// <param name="destination">Rectangle into which to draw.</param>
		/// <param name="source">Rectangle from the image file to draw, in source pixels .</param>
		/// <param name="attributes">Attributes (palette) to apply to the image (e.g. for Hovering out-of-date content) (default none).</param>
		public override void DrawImage(string resourceName, string resourceName2, int preferredSize, RectangleF destination, RectangleF source, ImageAttributes attributes = null) {
			var img = PrepareImage(null, resourceName, resourceName2, preferredSize, source, attributes);
			m_Canvas.DrawImage(img, destination.X, destination.Y, destination.Width, destination.Height);
		}
		/// <summary>
		/// Draw an image placed with arbitrary rotation.
		/// </summary>
		/// <param name="image">Content of the picture.</param>
		/// <param name="destinationPoints">Rotated corners of the picture.</param>
		/// <param name="source">Part of the picture to show.</param>
		/// <param name="attributes">Image rendering options (e.g. recolouring).</param>
		/// <remarks>
		/// &lt;para&gt;First point in DestinationPoints must be the upper-left corner.&lt;/para&gt;
		/// &lt;para&gt;Second must be the upper-right corner.&lt;/para&gt;
		/// &lt;para&gt;Third must be the lower-left corner.&lt;/para&gt;
		/// </remarks>
		public override void DrawImage(MemoryImage image, PointF[] destinationPoints, RectangleF source, ImageAttributes attributes = null) {
			var img = PrepareImage(image, null, null, 0, source, attributes);
			var o = destinationPoints[0];
			var u = Geometry.VectorTo(o, destinationPoints[1]);
			var v = Geometry.VectorTo(o, destinationPoints[2]);
			var rotation = Geometry.Degrees(Geometry.VectorAngle(v) + (float) Math.PI);
			var flip = 1;
			if (Geometry.TurnDirection(u, v) < 0) {
				// Need one axis flipped, so turn into direct isometry
				flip = -1;
			}
			m_Canvas.SaveState();
			m_Canvas.Rotate(o.X, o.Y, rotation);
			m_Canvas.Scale(flip, 1);
			m_Canvas.DrawImage(img, o.X * flip, o.Y, Geometry.Length(u), Geometry.Length(v));
			m_Canvas.RestoreState();
		}
		#endregion
		#endregion
	}
}
