/*
 * Turns a picture chosen by the user into a jigsaw puzzle document whose pieces can be dragged,
 * snapped together and moved as joined groups. StartCreate loads the image and asks for options,
 * then calls Create. Create lays out randomised horizontal and vertical CutLines, each split into
 * one Edge per piece side, and traces every piece's outline from those shared Edges. Each
 * ConstructionPiece then crops its own picture and records one socket per side. Piece later uses
 * those sockets to offer snap targets, to detect neighbours that have been joined and to expand a
 * selection to the whole connected group.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
namespace Splash {
	public class Jigsaw {
		/// <summary>
		/// Control only continues through the options callback; cancelling the file dialog or the
		/// options disposes nothing further and never calls onSuccess.
		/// </summary>
		public static void StartCreate(Action<Document> onSuccess) {
			string imagePath = FileDialog.ShowOpen(FileDialog.Context.Image, "[Filter_Image1]", "");
			if (string.IsNullOrEmpty(imagePath)) {
				return;
			}
			Image original = Image.FromFile(imagePath);
			Globals.Root.DisplayJigsawOptions(original, options =>
			{
				if (!options.Success) {
					original.Dispose();
					return;
				}
				Jigsaw jig = new Jigsaw();
				// Pieces are built in the image's own pixel coordinates here and only scaled onto
				// the page afterwards.
				List<ConstructionPiece> pieces = jig.Create(options.Columns, options.Lines, (Bitmap)original);
				Size sizeMargins = new Size(44, 37); SizeF sizeHiRes;
				// Both orientations of A4, minus the fixed margins, are offered to CalcDestSize;
				// the page takes whichever orientation gives the wider result.
				Size sizeA4 = Page.A4.ToSize(); sizeA4 -= sizeMargins;
				Size sizeA4H = Geometry.Flip(Page.A4).ToSize(); sizeA4H -= sizeMargins;
				sizeA4 = GraphicsUtilities.CalcDestSize(original.Size, sizeA4);
				sizeA4H = GraphicsUtilities.CalcDestSize(original.Size, sizeA4H);
				Document doc = new Document(false) { ActivityID = Activities.JigsawID };
				Page page = doc.Page(0);
				page.Paper = Paper.CreateNew(Paper.Papers.Plain, page.Paper);
				doc.SnapMode = Shape.SnapModes.Shape;
				if (sizeA4.Width > sizeA4H.Width) {
					sizeHiRes = sizeA4;
					page.SetSize(Page.A4, 7f);
				} else {
					sizeHiRes = sizeA4H;
					page.SetSize(Geometry.Flip(Page.A4), 7f);
				}
				Matrix resize = new Matrix();
				// Maps pixel coordinates onto sizeHiRes, so the whole picture spans the chosen
				// size; the Y shift by the page height is appended so it happens after scaling.
				resize.Scale(sizeHiRes.Width / original.Width, sizeHiRes.Height / original.Height);
				// Only the width and height were still needed, and each piece already holds its
				// own cropped picture from Finish.
				original.Dispose();
				resize.Translate(0f, -page.Size.Height, MatrixOrder.Append);

				Transaction trans = new Transaction();
				foreach (ConstructionPiece piece in pieces) {
					piece.ApplyTransformation(resize);
					trans.Create(piece);
					page.AddNew(piece, trans);
				}

				if (options.Shuffle) {
					// Shuffling swaps positions rather than scattering: each piece records its
					// place, then the list is reordered by a random key and the piece at index i
					// moves to the place recorded for index i. E.g. with places a, b, c for A, B,
					// C and sorted order C, A, B, C goes to a, A to b and B to c.
					PointF[] initial = new PointF[pieces.Count];
					for (int i = 0; i < pieces.Count; i++) {
						initial[i] = pieces[i].Bounds.Location;
						pieces[i].Random = g_Random.Next();
					}
					pieces.Sort();
					for (int i = 0; i < pieces.Count; i++) {
						// The matrix is reused, so it is reset before each translation.
						resize.Reset();
						resize.Translate(initial[i].X - pieces[i].Bounds.Location.X, initial[i].Y - pieces[i].Bounds.Location.Y);
						pieces[i].ApplyTransformation(resize);
						// After the move, adjacent pieces no longer meet at their sockets, so any
						// intersections recorded for this piece are dropped.
						pieces[i].DeleteIntersections();
					}
				}

				resize.Dispose();
				Globals.Root.StoreNewTransaction(trans, false);

				onSuccess(doc);
			});
		}
		private Jigsaw() {}
		/// <summary>
		/// Limits the depth of a nobble to a fifth of the edge length or piece size, both here and
		/// in Edge.Complete.
		/// </summary>
		private const float ZRATIO = 5;
		/// <summary>
		/// One randomised cut between two junctions, stored as 16 points that
		/// GraphicsPath.AddBeziers reads as five cubic Bezier segments: 0-3 lead in, 3-6 neck out,
		/// 6-9 the head, 9-12 neck back and 12-15 lead out.
		/// </summary>
		private class Edge {
			public const int LAST = 15;
			/// <summary>
			/// Segment end points of the Bezier chain; the points between them are control points.
			/// </summary>
			private const int STARTNOBBLE = 3, ENDNOBBLE = 12, FIRSTNOBBLE = 6, SECONDNOBBLE = 9;
			public readonly PointF[] Points = new PointF[LAST + 1];
			public readonly int NobbleDirection;
			public readonly bool Vertical;
			public PointF Socket;
			public Edge(bool isVertical, PointF start, PointF end) {
				// Next(10) >= 5 is true for 5 to 9, so the nobble faces either side with equal
				// chance.
				NobbleDirection = g_Random.Next(10) >= 5 ? 1 : -1;
				Vertical = isVertical;
				Points[0] = start;
				Points[LAST] = end;
			}
			// Z is the "in and out" dimension of a cut
			public void Complete(float Z) {
				SizeF span = Geometry.VectorTo(Points[0], Points[LAST]);
				// Z is capped at a fifth of this edge's length, so short edges, such as those
				// shortened by junction jitter, get smaller nobbles.
				Z = Math.Min(Z, Geometry.Length(span) / ZRATIO);
				float direction = Variation(0.2f);
				// A stronger tilt shrinks the nobble: with direction 0 the factor is 0.75 to 1.05,
				// and with direction ±0.2 it is 0.67 to 0.85.
				Z *= Variation(0.75f - Math.Abs(direction) * 0.4f, 1.05f - Math.Abs(direction));
				// sizeUp points across the edge, towards the side chosen by NobbleDirection, with
				// length Z; every point of the nobble is built from it and from span.
				SizeF sizeUp = Geometry.ChangeLength(Geometry.Perpendicular(span, NobbleDirection), Z);
				SizeF sizeTiltedUp = Geometry.ChangeLength(span, Variation(Z / 2)) + Geometry.MultiplyBy(sizeUp, direction);
				SizeF sizeUpMostly = sizeUp;
				// Keeps only one axis component of sizeUp for the small nudges of control points 1
				// and 14 near the ends.
				if (Vertical) {
					sizeUpMostly.Width = 0;
				} else {
					sizeUpMostly.Height = 0;
				}
				SizeF sizeExtendHalf = Geometry.ChangeLength(span, Z / 2);
				// The neck's base points lie either side of the edge midpoint, Z/2 along the edge,
				// shifted by a random tilt.
				Points[STARTNOBBLE] = Geometry.MidPoint(Points[0], Points[LAST]) - sizeExtendHalf + sizeTiltedUp;
				Points[1] = Points[0] + Geometry.MultiplyBy(sizeUpMostly, 0.1f);
				Points[ENDNOBBLE] = Geometry.MidPoint(Points[0], Points[LAST]) + sizeExtendHalf + sizeTiltedUp;
				Points[LAST - 1] = Points[LAST] - Geometry.MultiplyBy(sizeUpMostly, 0.1f);

				// "ears" of the nobbles
				float variation = Variation(0.75f, 1.75f);
				SizeF offset = Geometry.MultiplyBy(sizeExtendHalf, 0.25f * variation) + Geometry.MultiplyBy(sizeUp, 0.1f * variation);
				Points[2] = Points[STARTNOBBLE] - Geometry.MultiplyBy(offset, 1f);
				Points[4] = Points[STARTNOBBLE] + Geometry.MultiplyBy(offset, 2.5f);
				offset = Geometry.MultiplyBy(sizeUp, 0.1f * variation) - Geometry.MultiplyBy(sizeExtendHalf, 0.25f * variation);
				Points[LAST - 2] = Points[ENDNOBBLE] - Geometry.MultiplyBy(offset, 1f);
				Points[LAST - 4] = Points[ENDNOBBLE] + Geometry.MultiplyBy(offset, 2.5f);

				// nobble itself
				SizeF sizeSpan = Geometry.MultiplyBy(span, Variation(0.03f, 0.07f)); // outward angling of nobble content
				SizeF sizeTilt = Chance(0.5f) ? Geometry.MultiplyBy(span, Variation(0.025f)) : SizeF.Empty; // different nobbles can tilt in either direction
				// Points 6 and 9 form the base of the head; sizeSpan pushes them outward so the
				// head is wider than the neck.
				Points[FIRSTNOBBLE] = Points[STARTNOBBLE] + sizeUp - sizeSpan + sizeTilt;
				Points[5] = Points[FIRSTNOBBLE] - Geometry.MultiplyBy(sizeUp, 0.5f);
				Points[SECONDNOBBLE] = Points[ENDNOBBLE] + sizeUp + sizeSpan + sizeTilt;
				Points[LAST - 5] = Points[SECONDNOBBLE] - Geometry.MultiplyBy(sizeUp, 0.5f);

				// culmination of nobble (line at end beyond circles)
				float parity = Variation(0.5f, 1f);
				Points[7] = Points[FIRSTNOBBLE] + Geometry.MultiplyBy(sizeUp, parity);
				if (Chance(0.5f)) {
					parity = Variation(0.5f, 1f); // allow nobble asymmetrical parity
				}
				Points[LAST - 7] = Points[SECONDNOBBLE] + Geometry.MultiplyBy(sizeUp, parity);

				// Both pieces that share this Edge take this same point as their socket, so their
				// sockets coincide whenever the pieces are placed together.
				Socket = Geometry.MidPoint(Points[FIRSTNOBBLE], Points[SECONDNOBBLE]);
			}
		}
		/// <summary>
		/// One full-length cut across the picture at Coordinate, y for horizontal cuts and x for
		/// vertical cuts, split into one Edge per piece along it.
		/// </summary>
		private class CutLine {
			public readonly float Coordinate;
			private Edge[] m_Edges;
			public CutLine(float transverseCoordinate) {
				Coordinate = transverseCoordinate;
			}
			/// <summary>
			/// Requires the vertical cuts to exist already, with at least pieces - 1 entries,
			/// because interior junctions are taken from their coordinates.
			/// </summary>
			public void CreateHorizontalCuts(int pieces, List<CutLine> verticals, float totalLength) {
				m_Edges = new Edge[pieces];
				float pieceLength = totalLength / pieces;
				PointF start = PointF.Empty;
				for (int i = 0; i < pieces; i++) {
					if (i == 0) {
						start = new PointF(0, Coordinate);
					} else {
						// Each edge starts exactly where the previous one ended, so the cut is
						// continuous.
						start = m_Edges[i - 1].Points[m_Edges[i - 1].Points.Length - 1];
					}
					PointF end;
					if (i < pieces - 1) {
						end = new PointF(verticals[i].Coordinate, Coordinate);
						// Junctions are jittered independently in x and y, each with a 40% chance
						// by up to 5% of a piece length; the two ends of the cut stay fixed on the
						// borders.
						if (Chance(0.4f)) {
							end.X += Variation(pieceLength * 0.05f);
						}
						if (Chance(0.4f)) {
							end.Y += Variation(pieceLength * 0.05f);
						}
					} else {
						end = new PointF(totalLength, Coordinate);
					}
					m_Edges[i] = new Edge(false, start, end);
				}
			}
			/// <summary>
			/// Must run after every horizontal cut exists: edge i of vertical cut myIndex runs
			/// between the jittered junctions where horizontal cuts i - 1 and i cross it, so both
			/// cuts meet at the same points.
			/// </summary>
			public void CopyCoordinatesFromTransverse(int pieces, List<CutLine> horizontal, int myIndex, float totalLength) {
				m_Edges = new Edge[pieces];
				for (int i = 0; i < pieces; i++) {
					PointF start = i > 0 ? horizontal[i - 1][myIndex].Points[Edge.LAST] : new PointF(Coordinate, 0);
					PointF end = i < pieces - 1 ? horizontal[i][myIndex].Points[Edge.LAST] : new PointF(Coordinate, totalLength);
					m_Edges[i] = new Edge(true, start, end);
				}
			}
			public void Complete(List<CutLine> cuts, float Z) {
				// Checks that there is one crossing cut between each pair of neighbouring edges,
				// i.e. edges = crossing cuts + 1.
				if (cuts.Count != m_Edges.Length - 1) {
					throw new ArgumentException();
				}
				foreach (Edge edge in m_Edges) {
					edge.Complete(Z);
				}
			}
			public Edge this[int index] {
				get {
					return m_Edges[index];
				}
			}
		}
		/// <summary>
		/// The saved, drawable piece: an outline path plus its cropped picture, grid position and
		/// up to four sockets, ordered top, right, bottom, left, with PointF.Empty for a border
		/// side.
		/// </summary>
		public class Piece : PolyPath {
			public override Shape.Shapes ShapeCode {
				get {
					return Shape.Shapes.JigsawPiece;
				}
			}
			public override AllowedActions Allows {
				get {
					return AllowedActions.TransformMove;
				}
			}
			public override LabelModes LabelMode {
				get {
					return LabelModes.NotSupported;
				}
			}
			public override string DoubleClickText() {
				return Strings.Item("Jigsaw_Cheat");
			}
			public override void DoDoubleClick(EditableView view, ClickPosition.Sources source) {
				PlatformUtilities.Message(Strings.Item("Jigsaw_Answer").Replace("%0", (XIndex + 1).ToString()).Replace("%1", (YIndex + 1).ToString()));
			}
			public override PalettePurpose[] GetPalettesToExpand(bool onSelection) {
				return null;
			}
			/// <summary>
			/// Reads fields in exactly the order Save writes them; the two must be changed
			/// together.
			/// </summary>
			public override void Load(DataReader reader) {
				base.Load(reader);
				m_Image = new MemoryImage(reader);
				for (int i = 0; i <= 3; i++) {
					m_Sockets[i] = reader.ReadPointF();
				}
				XIndex = reader.ReadByte();
				YIndex = reader.ReadByte();
				m_Original = reader.ReadPointF();
			}
			public override void Save(DataWriter writer) {
				base.Save(writer);
				m_Image.Save(writer);
				for (int i = 0; i <= 3; i++) {
					writer.Write(m_Sockets[i]);
				}
				writer.WriteByte(XIndex);
				writer.WriteByte(YIndex);
				writer.Write(m_Original);
			}
			/// <summary>
			/// m_Original is copied only for a Complete copy.
			/// </summary>
			public override void CopyFrom(Datum other, CopyDepth depth, Mapping mapID) {
				base.CopyFrom(other, depth, mapID);
				Piece source = (Piece)other;
				m_Image = source.m_Image;
				for (int i = 0; i <= 3; i++) {
					m_Sockets[i] = source.m_Sockets[i];
				}
				XIndex = source.XIndex;
				YIndex = source.YIndex;
				if (depth >= CopyDepth.Complete) {
					m_Original = source.m_Original;
				}
			}
			protected override void PrepareDraw(DrawResources resources) {
				DefaultPrepareDrawForText(resources);
				DefaultPrepareLineDraw(resources, LineStyle);
			}
			protected override bool PrepareShadow(DrawResources resources) {
				return false;
			}
			/// <summary>
			/// The picture is painted unless wireframe mode is on with an invalidation buffer in
			/// use; the outline is drawn only when a buffer applies.
			/// </summary>
			protected override void InternalDraw(Canvas gr, DrawResources resources) {
				if (resources.FillAlpha > 0) {
					if (!Lined.WireFrame || resources.Buffer == InvalidationBuffer.NotApplicable) {
						if (resources.FillAlpha == 255) {
							gr.DrawImage(m_Image, this.Bounds, null);
						} else {
							gr.DrawImage(m_Image, this.Bounds, GraphicsUtilities.GetImageAttrForAlpha(resources.FillAlpha));
						}
					}
				}
				if (resources.Buffer != InvalidationBuffer.NotApplicable) {
					base.InternalDraw(gr, resources);
				}
			}
			/// <summary>
			/// Always hit-tests as filled, so a click anywhere on the picture selects the piece,
			/// not just its outline.
			/// </summary>
			public override bool HitTestDetailed(PointF clickPoint, float scale, bool treatAsFilled) {
				return base.HitTestDetailed(clickPoint, scale, true);
			}

			protected MemoryImage m_Image;
			/// <summary>
			/// Sockets 0 and 1 (top, right) snap as male, 2 and 3 (bottom, left) as female.
			/// </summary>
			protected PointF[] m_Sockets = new PointF[4];
			protected byte XIndex, YIndex;
			protected PointF m_Original;
			public override void ApplyTransformation(Transformation transformation) {
				base.ApplyTransformation(transformation);
				for (int i = 0; i <= 3; i++) {
					if (!(m_Sockets[i].IsEmpty)) {
						transformation.TransformPoint(ref m_Sockets[i]);
					}
				}
			}
			/// <summary>
			/// Only real sockets are offered, and each carries its SocketClass so it can only match
			/// its partner on the neighbouring piece.
			/// </summary>
			public override List<UserSocket> GetPointsWhichSnapWhenMoving() {
				List<UserSocket> result = new List<UserSocket>();
				for (int i = 0; i <= 3; i++) {
					if (!(m_Sockets[i].IsEmpty)) {
						UserSocket socket = UserSocket.CreateForPoint(m_Sockets[i]);
						socket.Options = UserSocket.OptionsEnum.ShapeSnap | UserSocket.OptionsEnum.Explicit; // SocketClass won't work if it isn't explicit
						if (i <= 1) { 
							socket.Options |= UserSocket.OptionsEnum.Male;
						} else {
							socket.Options |= UserSocket.OptionsEnum.Female;
						}
						socket.Classification = SocketClass(i);
						result.Add(socket);
					}
				}
				return result;
			}
			/// <summary>
			/// Explicit shape-snap sockets from another piece only target sockets of this piece
			/// with the same class; any other floating socket uses the default targets.
			/// </summary>
			public override List<Target> GenerateTargets(UserSocket floating) {
				if ((floating.Options & UserSocket.OptionsEnum.Explicit) == UserSocket.OptionsEnum.Explicit && 
					(floating.Options & UserSocket.OptionsEnum.ShapeSnap) == UserSocket.OptionsEnum.ShapeSnap) {
					List<Target> result = new List<Target>();
					for (int i = 0; i <= 3; i++) {
						if (!(m_Sockets[i].IsEmpty)) {
							string socketClass = SocketClass(i);
							if (floating.Classification == socketClass) {
								result.Add(new Target(this, m_Sockets[i], Target.Types.Vertex, floating, Target.Priorities.Standard, (float)Math.PI / 2));
							}
						}
					}
					return result;
				} else {
					return base.GenerateTargets(floating);
				}
			}
			/// <summary>
			/// Gives mating sides the same name: the bottom of piece (2,3) is "H_2_4", as is the
			/// top of piece (2,4); the right of (2,3) is "V_3_3", as is the left of (3,3).
			/// </summary>
			private string SocketClass(int index) {
				switch (index) {
					case 0:
						return "H_" + XIndex + "_" + YIndex;
					case 1:
						return "V_" + (XIndex + 1) + "_" + YIndex;
					case 2:
						return "H_" + XIndex + "_" + (YIndex + 1);
					case 3:
						return "V_" + XIndex + "_" + YIndex;
					default:
						throw new ArgumentException();
				}
			}
			/// <summary>
			/// Only grid neighbours, where exactly one index differs by one, are considered, and
			/// they count as joined only when their facing sockets coincide; the intersection is
			/// recorded on both pieces.
			/// </summary>
			public override void CheckIntersectionsWith(Shape shape) {
				if (shape.ShapeCode == Shapes.JigsawPiece) {
					Piece other = (Piece)shape;
					int dx = other.XIndex - XIndex;
					int dy = other.YIndex - YIndex;
					if (Math.Abs(dx) + Math.Abs(dy) == 1) {
						// E.g. this piece (2,3) and other (2,4): dy = 1 gives a = 2 (bottom) and b
						// = 0 (the other's top).
						int a = SocketIndexFromOffset(dx, dy);
						int b = SocketIndexFromOffset(-dx, -dy);
						if (Geometry.ApproxEqual(m_Sockets[a], other.m_Sockets[b])) {
							Intersection intersection = new Intersection(m_Sockets[a], this, a, 0, shape, b, 0, 1);
							m_Intersections.Add(intersection);
							shape.AddIntersection(intersection);
						}
					}
				}
				base.CheckIntersectionsWith(shape);
			}
			/// <summary>
			/// Maps a neighbour offset to the side facing it: +x right (1), -x left (3), -y top
			/// (0), otherwise bottom (2).
			/// </summary>
			private static int SocketIndexFromOffset(int X, int Y) {
				if (X == 1) {
					return 1;
				} else if (X == -1) {
					return 3;
				} else if (Y == -1) {
					return 0;
				} else {
					return 2;
				}
			}
			/// <summary>
			/// With the jigsaw selector, selecting one piece selects every piece joined to it
			/// directly or through others; other tools get null.
			/// </summary>
			public override List<Shape> ExpandSelectionWhenSingleSelected(Page page, Shape.Shapes selectorToolInUse) {
				if (selectorToolInUse != Shape.Shapes.JigsawSelector) {
					return null;
				} else {
					HashSet<Shape> searched = new HashSet<Shape>();
					AddConnectedPieces(searched);
					List<Shape> result = new List<Shape>();
					result.AddRange(searched);
					return result;
				}
			}
			/// <summary>
			/// Depth-first walk over recorded intersections; the set stops a piece being visited
			/// twice, so loops of joined pieces end.
			/// </summary>
			private void AddConnectedPieces(HashSet<Shape> selected) {
				selected.Add(this);
				foreach (Intersection intersection in m_Intersections) {
					Shape shape = intersection.OtherShape(this);
					if (shape.ShapeCode == Shapes.JigsawPiece && !selected.Contains(shape)) {
						((Piece)shape).AddConnectedPieces(selected);
					}
				}
			}
			#region not using intersections
			public override void CheckIntersectionsWithBezier(Shape shape, int shapeIndex, PointF[] q) {}
			public override void CheckIntersectionsWithLine(Shape shape, int shapeIndex, float shapeParameter, PointF ptA, PointF ptB, bool ignoreEnd) {}
			public override void CheckIntersectionsWithSelf() {}
			#endregion
		}
		/// <summary>
		/// Piece used only while building: sides are added in the order top, right, bottom, left,
		/// four calls in all, because each call fills the next of the four sockets.
		/// </summary>
		private class ConstructionPiece : Piece, IComparable<ConstructionPiece> {
			private int m_Index;
			public int Random;
			public ConstructionPiece() {
				m_Path = new GraphicsPath();
			}
			/// <summary>
			/// Straight border side, which has no socket.
			/// </summary>
			public void AddLine(PointF A, PointF B) {
				m_Path.AddLine(A, B);
				m_Sockets[m_Index] = PointF.Empty;
				m_Index++;
			}
			/// <summary>
			/// Shared edges are traced forward by one neighbour and reversed by the other.
			/// </summary>
			public void AddEdge(Edge edge, bool reverse = false) {
				PointF[] Points = edge.Points;
				if (reverse) {
					// Reverses a copy so the shared Edge, still needed by the neighbouring piece,
					// keeps its order.
					Points = (PointF[])Points.Clone();
					Array.Reverse(Points);
				}
				m_Path.AddBeziers(Points);
				m_Sockets[m_Index] = edge.Socket;
				m_Index++;
			}
			/// <summary>
			/// Grid indices are stored as bytes, hence the 255 limit.
			/// </summary>
			public void Finish(Image original, int column, int line) {
				if (column > 255 || line > 255) {
					throw new InvalidOperationException("Jigsaws cannot be more than 255 pieces wide or high");
				}
				m_Path.CloseAllFigures();

				Rectangle bounds = Geometry.ToRectangle(m_Path.GetBounds());
				// The bitmap covers only the outline's bounds; the path is shifted to its origin
				// and used as a clip, so pixels outside the piece stay transparent.
				Bitmap picture = new Bitmap(bounds.Width, bounds.Height);
				using (Graphics gr = Graphics.FromImage(picture)) {
					gr.Clear(Color.Transparent);
					using (GraphicsPath offset = (GraphicsPath)m_Path.Clone())
					using (Matrix shift = new Matrix(1, 0, 0, 1, -bounds.X, -bounds.Y)) {
						offset.Transform(shift);
						gr.SetClip(offset);
						gr.DrawImage(original, new RectangleF(0, 0, picture.Width, picture.Height), bounds, GraphicsUnit.Pixel);
					}
				}

				m_Image = new MemoryImage(picture);
				picture.Dispose();
				m_Bounds = this.CalculateBounds();

				this.LineStyle = new Shape.LineStyleC();
				LineStyle.Width = 0.2f;
				LineStyle.Colour = Color.Gray;

				XIndex = (byte)column;
				YIndex = (byte)line;
			}
			/// <summary>
			/// Used on the pixel-coordinate pieces during creation, to scale them onto the page and
			/// to shuffle them.
			/// </summary>
			public void ApplyTransformation(System.Drawing.Drawing2D.Matrix transformation) {
				m_Path.Transform(transformation);
				m_Bounds = Geometry.TransformRectangle(transformation, m_Bounds);
				bool[] emptySockets = new bool[4]; // transformation should not create sockets at the empty size
				// A transformed PointF.Empty would become an ordinary point and look like a real
				// socket, so empty sides are remembered and restored after the transform.
				for (int i = 0; i <= 3; i++) {
					emptySockets[i] = m_Sockets[i].IsEmpty;
				}
				transformation.TransformPoints(m_Sockets);
				for (int i = 0; i <= 3; i++) {
					if (emptySockets[i]) {
						m_Sockets[i] = PointF.Empty;
					}
				}
			}
			/// <summary>
			/// Orders by the random key set in StartCreate, which is how pieces.Sort shuffles.
			/// </summary>
			public int CompareTo(ConstructionPiece other) {
				return Random.CompareTo(other.Random);
			}
		}
		private int Width, Height;
		private readonly List<CutLine> Lines = new List<CutLine>(), Columns = new List<CutLine>();
		/// <summary>
		/// Order matters: vertical cut positions first, then horizontal cuts, which need them, then
		/// vertical edges, which need the horizontal junctions, and only then are nobbles completed
		/// and pieces traced.
		/// </summary>
		private List<ConstructionPiece> Create(int columns, int lines, Bitmap image) {
			Width = image.Width;
			Height = image.Height;
			float pieceWidth = (float)Width / (float)columns;
			float pieceHeight = (float)Height / (float)lines;
			// E.g. an 800 x 600 image in 4 columns and 3 lines gives 200 x 200 pieces and a nobble
			// depth of at most 40.
			float ZCoords = Math.Min(pieceWidth, pieceHeight) / ZRATIO;
			// Interior cut positions are jittered by up to a tenth of a piece, e.g. 200 ± 20 for
			// the first cut in that example.
			for (int i = 1; i < columns; i++) {
				Columns.Add(new CutLine(pieceWidth * i + Variation(pieceWidth / 10)));
			}
			for (int i = 1; i < lines; i++) {
				CutLine Cut = new CutLine(pieceHeight * i + Variation(pieceHeight / 10));
				Cut.CreateHorizontalCuts(columns, Columns, Width);
				Lines.Add(Cut);
			}
			for (int i = 1; i < columns; i++) {
				Columns[i - 1].CopyCoordinatesFromTransverse(lines, Lines, i - 1, Height);
			}
			foreach (CutLine line in Lines) {
				line.Complete(Columns, ZCoords);
			}
			foreach (CutLine line in Columns) {
				line.Complete(Lines, ZCoords);
			}
			List<ConstructionPiece> pieces = new List<ConstructionPiece>();
			// Pieces are produced row by row, so a piece's position in the list is lineIndex *
			// columns + columnIndex.
			for (int lineIndex = 0; lineIndex <= lines - 1; lineIndex++) {
				for (int columnIndex = 0; columnIndex <= columns - 1; columnIndex++) {
					ConstructionPiece piece = new ConstructionPiece();
					if (lineIndex == 0) {
						piece.AddLine(new PointF(VerticalAt(columnIndex), 0), new PointF(VerticalAt(columnIndex + 1), 0));
					} else {
						piece.AddEdge(Lines[lineIndex - 1][columnIndex]);
					}
					if (columnIndex == columns - 1) {
						piece.AddLine(new PointF(VerticalAt(columnIndex + 1), HorizontalAt(lineIndex)),
							new PointF(VerticalAt(columnIndex + 1), HorizontalAt(lineIndex + 1)));
					} else {
						piece.AddEdge(Columns[columnIndex][lineIndex]);
					}
					if (lineIndex == lines - 1) {
						piece.AddLine(new PointF(VerticalAt(columnIndex + 1), HorizontalAt(lineIndex + 1)), 
							new PointF(VerticalAt(columnIndex), HorizontalAt(lineIndex + 1)));
					} else {
						piece.AddEdge(Lines[lineIndex][columnIndex], true);
					}
					if (columnIndex == 0) {
						piece.AddLine(new PointF(0, HorizontalAt(lineIndex + 1)), 
							new PointF(0, HorizontalAt(lineIndex)));
					} else {
						piece.AddEdge(Columns[columnIndex - 1][lineIndex], true);
					}
					piece.Finish(image, columnIndex, lineIndex);
					pieces.Add(piece);
				}
			}
			return pieces;
		}
		/// <summary>
		/// Maps a column boundary to x: 0 is the left border, Columns.Count + 1 (the number of
		/// columns) the right border, and others the unjittered cut coordinate, which matches where
		/// each vertical cut meets the borders.
		/// </summary>
		private float VerticalAt(int index) {
			if (index == 0) {
				return 0;
			} else if (index == Columns.Count + 1) {
				return Width;
			} else {
				return Columns[index - 1].Coordinate;
			}
		}
		private float HorizontalAt(int index) {
			if (index == 0) {
				return 0;
			} else if (index == Lines.Count + 1) {
				return Height;
			} else {
				return Lines[index - 1].Coordinate;
			}
		}
		private static readonly Random g_Random = new Random();
		/// <summary>
		/// Uniform value from -maximum up to, but not including, maximum.
		/// </summary>
		private static float Variation(float maximum) {
			return (float)g_Random.NextDouble() * maximum * 2 - maximum;
		}
		/// <summary>
		/// Uniform value from minimum up to, but not including, maximum.
		/// </summary>
		private static float Variation(float minimum, float maximum) {
			return (float)(g_Random.NextDouble() * (maximum - minimum)) + minimum;
		}
		/// <summary>
		/// True with probability chance.
		/// </summary>
		private static bool Chance(float chance) {
			return (float)g_Random.NextDouble() < chance;
		}
		public const int MAXIMUMPIECES = 200;
		/// <summary>
		/// Options returned by the options dialog; Success false means the user cancelled.
		/// </summary>
		public struct CreateOptions {
			public bool Success;
			public int Lines;
			public int Columns;
			public bool Shuffle;
		}
	}
}
