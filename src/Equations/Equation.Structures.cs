/*
 * Measures, positions, draws and navigates the structural parts of an equation: brackets,
 * fractions, square roots, scripts, large operators and reaction arrows, marks over contents, and
 * matrices. Each fragment sizes itself in MeasureSelf from its children's already measured
 * TotalBounds. PlaceChildren then positions those children relative to Bounds and places any
 * continuation after them, and Draw or DrawText paints the result. Children sit at fixed indices,
 * and the neighbour and entry methods choose which child the caret moves to, returning 0 when
 * there is no such child. Brackets and matrices persist their settings through Save and Load,
 * which must read the same values in the same order they were written.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using Splash.Functions;

namespace Splash.Equations
{
	public partial class Equation
	{
		private partial class BracketFragment
		{
			/// <summary>
			/// FunctionIntervalHack includes OmitRight, so its value is 0xA and HasFlag(OmitRight)
			/// is true for it; only the left brace is drawn.
			/// </summary>
			[Flags]
			public enum FlagsEnum
			{
				None = 0,
				OmitLeft = 0x1,
				OmitRight = 0x2,
				MatrixLeftAlign = 0x4,
				/// <summary>A brace on the left only, around the cases of a function defined over intervals</summary>
				FunctionIntervalHack = 0x8 | OmitRight
			}

			/// <summary>The outline of each type of left bracket, scaled to fit a unit square</summary>
			private static readonly BracketPath[] g_Paths = new BracketPath[4];

			/// <summary>
			/// Holds a glyph outline as parallel arrays of points in a unit square and GraphicsPath
			/// point types, so the path can be rebuilt at any size.
			/// </summary>
			private struct BracketPath
			{
				public PointF[] Points;
				public byte[] Types;

				public void PreparePath(string text, bool mirror)
				{
					using (var path = new GraphicsPath())
					{
						// The glyph is traced at a size of 100 only for precision; the points are
						// normalised to the unit square on the next lines, so the size does not
						// reach the drawing.
						path.AddString(text, FontFamily.GenericSansSerif, 0, 100, PointF.Empty, StringFormat.GenericTypographic);
						RectangleF bounds = path.GetBounds();
						// a glyph much narrower than the brackets (the modulus bar) keeps its own width, centred, rather than being stretched to the width of a bracket
						float width = Math.Max(bounds.Width, bounds.Height / 5);
						// Example: bounds 10 wide and 100 high give width max(10, 20) = 20 and a
						// shift of (20 - 10) / 2 = 5, so x runs from 0.25 to 0.75 instead of 0 to
						// 1.
						Points = path.PathPoints.Select(pt => new PointF((pt.X - bounds.X + (width - bounds.Width) / 2) / width, (pt.Y - bounds.Y) / bounds.Height)).ToArray();
						// The mirror here is fixed into the stored points; Draw can mirror them
						// again for the right-hand bracket.
						if (mirror)
							Points = Points.Select(pt => new PointF(1 - pt.X, pt.Y)).ToArray();
						// Select keeps the order and count of the points, so Types still matches
						// Points one for one.
						Types = path.PathTypes;
					}
				}

				public void Draw(Canvas gr, RectangleF rect, bool mirror, Stroke stroke, Fill fill)
				{
					// Maps each unit-square point into rect; mirror flips x so one left-hand
					// outline also serves as the right bracket.
					PointF[] points = Points.Select(pt => new PointF(rect.X + (mirror ? 1 - pt.X : pt.X) * rect.Width, rect.Y + pt.Y * rect.Height)).ToArray();
					using (var path = new GraphicsPath(points, Types))
						gr.Path(path, stroke, fill);
				}
			}

			public override void Draw(Canvas gr, DrawResources resources)
			{
				// With a text brush the glyph is filled with no outline; without one it is stroked
				// with the main pen.
				Stroke stroke = resources.TextBrush == null ? resources.MainPen : null;
				// g_Paths is indexed by the offset of m_Type from Types.Bracket, so the bracket
				// types must follow Bracket in the enum within its four entries.
				if (!Flags.HasFlag(FlagsEnum.OmitLeft))
					g_Paths[m_Type - Types.Bracket].Draw(gr, new RectangleF(Bounds.X, Bounds.Y, BRACKETWIDTH, Bounds.Height), false, stroke, resources.TextBrush);
				if (!Flags.HasFlag(FlagsEnum.OmitRight))
					g_Paths[m_Type - Types.Bracket].Draw(gr, new RectangleF(Bounds.Right - BRACKETWIDTH, Bounds.Y, BRACKETWIDTH, Bounds.Height), true, stroke, resources.TextBrush);
			}

			/// <summary>
			/// Moving right from the contents reaches the superscript only if it exists; otherwise
			/// 0 is returned.
			/// </summary>
			protected override int HorizontalNeighbour(int childIndex, Direction direction)
			{
				if (childIndex == CONTENTS && direction == Direction.Right && Children[SUPERSCRIPT] != null)
					return SUPERSCRIPT;
				if (childIndex == SUPERSCRIPT && direction == Direction.Left)
					return CONTENTS;
				return 0;
			}

			/// <summary>
			/// A power typed after at least one character of the bracket becomes the bracket's own
			/// superscript child, created on first use, and the caret is moved into its last
			/// continuation. Every other case goes to the base class.
			/// </summary>
			public override VerbResult CreateSuperSub(Direction direction, TextLocation location)
			{
				if (direction != Direction.Up || location.CharacterOffset < 1)
					return base.CreateSuperSub(direction, location);
				if (Children[SUPERSCRIPT] == null)
					AttachFragment(new LinearFragment(this, Equation), SUPERSCRIPT);
				Children[SUPERSCRIPT].GetLastContinuationFragment().NavigateIn(Direction.Left, location);
				return VerbResult.Continuing;
			}

			/// <summary>
			/// Only the flags are stored, as an int, and Load reads them back the same way.
			/// </summary>
			public override void Save(DataWriter writer)
			{
				writer.Write((int)Flags);
			}

			public override void Load(DataReader reader)
			{
				Flags = (FlagsEnum)reader.ReadInt32();
			}
		}

		/// <summary>A fraction: numerator over denominator, or inline with a slash between them</summary>
		private class FractionFragment : EquationFragment
		{
			private const int NUMERATOR = 1;
			private const int DENOMINATOR = 2;
			/// <summary>
			/// GAP is the vertical space between numerator and denominator where the bar is drawn;
			/// PAD is split across the two sides.
			/// </summary>
			private const float GAP = 1;
			private const float PAD = 0.5f;
			private readonly Types m_Type;
			/// <summary>For the inline type, the width of the slash and the baseline of the two parts (relative to Bounds)</summary>
			private float m_SlashWidth;
			private float m_Baseline;

			public FractionFragment(Types type, EquationFragment parent, Equation equation, bool createChildren)
				: base(3, parent, equation, createChildren)
			{
				m_Type = type;
			}

			public override Types FragmentType => m_Type;

			public override bool ChildRequired(int index)
			{
				return index == NUMERATOR || index == DENOMINATOR;
			}

			protected override int ChildTextLevel(int index)
			{
				return 0;
			}

			/// <summary>
			/// A missing child counts as an empty rectangle, so it adds nothing to width or height.
			/// </summary>
			private RectangleF Part(int index) => Children[index]?.TotalBounds ?? RectangleF.Empty;

			/// <summary>
			/// Uses the child's baseline, or its centre when the baseline is NaN (as a stacked
			/// fraction returns); a missing child gives 0.
			/// </summary>
			private float PartBaseline(int index)
			{
				if (Children[index] == null)
					return 0;
				var reference = Children[index].VerticalAlignmentReference();
				return float.IsNaN(reference.baselineReference) ? reference.centreReference : reference.baselineReference;
			}

			protected override SizeF MeasureSelf(Canvas gr)
			{
				if (m_Type == Types.DivideInline)
				{
					m_SlashWidth = NaturalLineHeight() * 0.4f;
					// Both parts are hung from the deeper baseline. Example: numerator baseline 3
					// and height 5, denominator baseline 5 and height 6 give m_Baseline 5 and
					// height max(5 - 3 + 5, 5 - 5 + 6) = 7.
					m_Baseline = Math.Max(PartBaseline(NUMERATOR), PartBaseline(DENOMINATOR));
					float height = Math.Max(m_Baseline - PartBaseline(NUMERATOR) + Part(NUMERATOR).Height, m_Baseline - PartBaseline(DENOMINATOR) + Part(DENOMINATOR).Height);
					return new SizeF(Part(NUMERATOR).Width + m_SlashWidth + Part(DENOMINATOR).Width, height);
				}
				// The stacked form is as wide as the wider part plus PAD on each side, and as tall
				// as both parts plus GAP.
				return new SizeF(Math.Max(Part(NUMERATOR).Width, Part(DENOMINATOR).Width) + PAD * 2, Part(NUMERATOR).Height + GAP + Part(DENOMINATOR).Height);
			}

			protected override void PlaceChildren()
			{
				EquationFragment numerator = Children[NUMERATOR], denominator = Children[DENOMINATOR];
				if (m_Type == Types.DivideInline)
				{
					// Each part's top is m_Baseline less its own baseline, so the baselines of
					// both parts line up.
					if (numerator != null)
						numerator.TotalBounds.Location = new PointF(Bounds.X, Bounds.Y + m_Baseline - PartBaseline(NUMERATOR));
					if (denominator != null)
						denominator.TotalBounds.Location = new PointF(Bounds.X + Part(NUMERATOR).Width + m_SlashWidth, Bounds.Y + m_Baseline - PartBaseline(DENOMINATOR));
				}
				else
				{
					// Both parts are centred across the width; the denominator is aligned to the
					// bottom, which leaves exactly GAP below the numerator.
					if (numerator != null)
						numerator.TotalBounds.Location = new PointF(Bounds.X + (Bounds.Width - numerator.TotalBounds.Width) / 2, Bounds.Y);
					if (denominator != null)
						denominator.TotalBounds.Location = new PointF(Bounds.X + (Bounds.Width - denominator.TotalBounds.Width) / 2, Bounds.Bottom - denominator.TotalBounds.Height);
				}
				PlaceSimpleContinuation();
			}

			public override (float centreReference, float baselineReference) VerticalAlignmentReference()
			{
				if (m_Type == Types.DivideInline)
					return (Bounds.Height / 2 + RelativePosition.Y, m_Baseline + RelativePosition.Y);
				// A stacked fraction aligns on the middle of the gap, where the bar is, and
				// reports no baseline (NaN).
				return (Part(NUMERATOR).Height + GAP / 2 + RelativePosition.Y, float.NaN);
			}

			protected override int VerticalNeighbour(int childIndex, Direction direction, float x)
			{
				if (m_Type == Types.DivideInline)
					return 0;
				if (childIndex == NUMERATOR && direction == Direction.Down)
					return DENOMINATOR;
				if (childIndex == DENOMINATOR && direction == Direction.Up)
					return NUMERATOR;
				return 0;
			}

			/// <summary>
			/// Entering from above or below: the inline form picks the part under x, split at the
			/// slash, and the stacked form enters the numerator when moving down and the
			/// denominator when moving up.
			/// </summary>
			protected override int VerticalEntryIndex(Direction direction, float x)
			{
				if (m_Type == Types.DivideInline)
					return x < Bounds.X + Part(NUMERATOR).Width ? NUMERATOR : DENOMINATOR;
				return direction == Direction.Down ? NUMERATOR : DENOMINATOR;
			}

			protected override int HorizontalNeighbour(int childIndex, Direction direction)
			{
				if (m_Type != Types.DivideInline)
					return 0;
				if (childIndex == NUMERATOR && direction == Direction.Right)
					return DENOMINATOR;
				if (childIndex == DENOMINATOR && direction == Direction.Left)
					return NUMERATOR;
				return 0;
			}

			public override void Draw(Canvas gr, DrawResources resources)
			{
				if (m_Type == Types.DivideInline)
				{
					float x = Bounds.X + Part(NUMERATOR).Width;
					// The slash rises from the bottom left to the top right across the gap between
					// the two parts.
					gr.DrawLine(x, Bounds.Bottom, x + m_SlashWidth, Bounds.Top, resources.MainPen);
				}
				else
				{
					float y = Bounds.Y + Part(NUMERATOR).Height + GAP / 2;
					// The bar sits in the middle of GAP and is inset by PAD / 2 at each end.
					gr.DrawLine(Bounds.X + PAD / 2, y, Bounds.Right - PAD / 2, y, resources.MainPen);
				}
			}
		}

		/// <summary>A square root sign over its contents</summary>
		private class RootFragment : EquationFragment
		{
			private const int CONTENTS = 1;
			private const float GAP = 0.8f;

			public RootFragment(EquationFragment parent, Equation equation, bool createChildren)
				: base(2, parent, equation, createChildren)
			{ }

			public override Types FragmentType => Types.Root;

			public override bool ChildRequired(int index)
			{
				return index == CONTENTS;
			}

			protected override int ChildTextLevel(int index)
			{
				return 0;
			}

			/// <summary>
			/// At least 1.5 and otherwise 30% of the contents' height, so contents 10 high give 3.
			/// Measure, placement and drawing all recompute it, so they stay in step.
			/// </summary>
			private float SignWidth => Math.Max(1.5f, (Children[CONTENTS]?.TotalBounds.Height ?? 0) * 0.3f);

			protected override SizeF MeasureSelf(Canvas gr)
			{
				RectangleF contents = Children[CONTENTS]?.TotalBounds ?? RectangleF.Empty;
				// The contents start GAP / 2 right of the sign, which leaves GAP / 2 spare on the
				// right, and GAP below the top, where the overbar runs at GAP / 2.
				return new SizeF(SignWidth + contents.Width + GAP, contents.Height + GAP);
			}

			protected override void PlaceChildren()
			{
				if (Children[CONTENTS] != null)
					Children[CONTENTS].TotalBounds.Location = new PointF(Bounds.X + SignWidth + GAP / 2, Bounds.Y + GAP);
				PlaceSimpleContinuation();
			}

			public override (float centreReference, float baselineReference) VerticalAlignmentReference()
			{
				return Children[CONTENTS] == null ? base.VerticalAlignmentReference() : ChildReference(CONTENTS);
			}

			public override void Draw(Canvas gr, DrawResources resources)
			{
				float sign = SignWidth;
				float top = Bounds.Y + GAP / 2;
				// The tick starts at 60% of the height, rises to 50% at 0.3 of the sign width,
				// falls to the bottom at 0.6, climbs to the top at the full sign width, then runs
				// to the right edge as the bar.
				gr.DrawLines(new[]
				{
					new PointF(Bounds.X, Bounds.Y + Bounds.Height * 0.6f),
					new PointF(Bounds.X + sign * 0.3f, Bounds.Y + Bounds.Height * 0.5f),
					new PointF(Bounds.X + sign * 0.6f, Bounds.Bottom),
					new PointF(Bounds.X + sign, top),
					new PointF(Bounds.Right, top)
				}, resources.MainPen);
			}
		}

		/// <summary>A superscript (power) or subscript, following whatever is before it in the row</summary>
		private class ScriptFragment : EquationFragment
		{
			public const int SCRIPT = 1;
			private readonly Types m_Type;

			public ScriptFragment(Types type, EquationFragment parent, Equation equation, bool createChildren)
				: base(2, parent, equation, createChildren)
			{
				m_Type = type;
			}

			public override Types FragmentType => m_Type;

			public override bool ChildRequired(int index)
			{
				return index == SCRIPT;
			}

			protected override SizeF MeasureSelf(Canvas gr)
			{
				// The fragment itself has no width and is one line high; the script is placed
				// beyond its right edge.
				return new SizeF(0, NaturalLineHeight());
			}

			protected override void PlaceChildren()
			{
				EquationFragment script = Children[SCRIPT];
				float right = Bounds.Right;
				if (script != null)
				{
					float height = script.TotalBounds.Height;
					// A power's top is raised 45% of its height above the line; a subscript's top
					// is 55% of its height above the bottom. Example: a script 6 high is raised by
					// 2.7 or starts 3.3 above the bottom.
					script.TotalBounds.Location = new PointF(Bounds.Right, m_Type == Types.Power ? Bounds.Top - height * 0.45f : Bounds.Bottom - height * 0.55f);
					right = script.TotalBounds.Right;
				}
				// The continuation follows the script's right edge, not the zero-width Bounds.
				PlaceSimpleContinuation(right);
			}

			public override (float centreReference, float baselineReference) VerticalAlignmentReference()
			{
				// The baseline is the line height scaled by the ascent fraction of standard
				// glyphs.
				return (Bounds.Height / 2 + RelativePosition.Y, Bounds.Height * Equation.GetAscentFraction(GlyphTypes.Standard) + RelativePosition.Y);
			}

			public override float CharacterOffsetWithin(int characterOffset, Shape shape)
			{
				// Offset 0 is before the script; any later offset is after it, measured from
				// Bounds.X to the right of the fragment without its continuation.
				return characterOffset <= 0 ? 0 : GetTotalBoundsWithoutContinuation().Right - Bounds.X;
			}
		}

		/// <summary>A large operator (sum, integral...) or a reaction arrow, with limits or conditions above and below</summary>
		private class OperatorFragment : EquationFragment
		{
			private const int LOWER = 1;
			private const int UPPER = 2;
			private const float ARROWLENGTH = 6;
			private readonly Types m_Type;

			public OperatorFragment(Types type, EquationFragment parent, Equation equation, bool createChildren)
				: base(3, parent, equation, createChildren)
			{
				m_Type = type;
			}

			public override Types FragmentType => m_Type;

			public override bool ChildRequired(int index)
			{
				return index == LOWER || index == UPPER;
			}

			internal override GlyphTypes UsesGlyphType => GlyphTypes.Other;

			/// <summary>
			/// Relies on the reaction types lying in one unbroken range of the enum, from
			/// ReactionRight to ReactionEquilibrium.
			/// </summary>
			private bool IsReaction => m_Type >= Types.ReactionRight && m_Type <= Types.ReactionEquilibrium;

			/// <summary>True if the limits are written after the symbol, rather than above and below it</summary>
			private bool LimitsAfter => !IsReaction && m_Type != Types.Sum && m_Type != Types.Product;

			private string Symbol
			{
				get
				{
					switch (m_Type)
					{
						case Types.Integral: return "\u222B";
						case Types.DoubleIntegral: return "\u222C";
						case Types.TripleIntegral: return "\u222D";
						case Types.ClosedLineIntegral: return "\u222E";
						case Types.ClosedSurfaceIntegral: return "\u222F";
						case Types.ClosedVolumeIntegral: return "\u2230";
						case Types.Sum: return "\u2211";
						case Types.Product: return "\u220F";
					}
					// Reactions, and any type not listed, have no symbol; they are drawn as arrows
					// instead.
					return "";
				}
			}

			private Font SymbolFont => Equation.GetFont2(TextLevel + 1, GlyphTypes.Other);

			private RectangleF Part(int index) => Children[index]?.TotalBounds ?? RectangleF.Empty;

			protected override SizeF MeasureSelf(Canvas gr)
			{
				if (IsReaction)
					return new SizeF(Math.Max(ARROWLENGTH, Math.Max(Part(LOWER).Width, Part(UPPER).Width) + 1), NaturalLineHeight());
				return gr.MeasureString(Symbol, SymbolFont, 100000, GraphicsUtilities.StringFormatFindCharacter);
			}

			protected override void PlaceChildren()
			{
				float right = Bounds.Right;
				for (int index = LOWER; index <= UPPER; index++)
				{
					EquationFragment part = Children[index];
					if (part == null)
						continue;
					float height = part.TotalBounds.Height;
					if (LimitsAfter)
						part.TotalBounds.Location = index == UPPER ? new PointF(Bounds.Right, Bounds.Top - height * 0.3f) : new PointF(Bounds.Right - Bounds.Width * 0.3f, Bounds.Bottom - height * 0.7f);
					else
						part.TotalBounds.Location = new PointF(Bounds.X + (Bounds.Width - part.TotalBounds.Width) / 2, index == UPPER ? Bounds.Top - height : Bounds.Bottom);
					// Tracks the furthest right edge, so the continuation follows the limits when
					// they stick out.
					right = Math.Max(right, part.TotalBounds.Right);
				}
				PlaceSimpleContinuation(right);
			}

			public override bool AttachAsCreationContent(EquationFragment fragment)
			{
				return false;
			}

			protected override int HorizontalNeighbour(int childIndex, Direction direction)
			{
				if (childIndex == LOWER && direction == Direction.Right)
					return UPPER;
				if (childIndex == UPPER && direction == Direction.Left)
					return LOWER;
				return 0;
			}

			protected override int VerticalNeighbour(int childIndex, Direction direction, float x)
			{
				// Up is treated as Right and Down as Left, so Up moves from lower to upper and
				// Down from upper to lower.
				return HorizontalNeighbour(childIndex, direction == Direction.Up ? Direction.Right : Direction.Left);
			}

			protected override int VerticalEntryIndex(Direction direction, float x)
			{
				return direction == Direction.Down ? UPPER : LOWER;
			}

			public override float CharacterOffsetWithin(int characterOffset, Shape shape)
			{
				return characterOffset <= 0 ? 0 : GetTotalBoundsWithoutContinuation().Right - Bounds.X;
			}

			public override void Draw(Canvas gr, DrawResources resources)
			{
				if (!IsReaction)
					return;
				// The head of each arrow is 15% of the height, and the arrows are inset 0.3 at
				// each end.
				float middle = Bounds.Y + Bounds.Height / 2, head = Bounds.Height * 0.15f;
				float left = Bounds.X + 0.3f, right = Bounds.Right - 0.3f;
				if (m_Type == Types.ReactionEquilibrium)
				{
					// The equilibrium sign is two half-arrows: the upper points right with its
					// barb above, and the lower points left with its barb below.
					gr.DrawLines(new[] { new PointF(left, middle - head / 2), new PointF(right, middle - head / 2), new PointF(right - head, middle - head * 1.5f) }, resources.MainPen);
					gr.DrawLines(new[] { new PointF(right, middle + head / 2), new PointF(left, middle + head / 2), new PointF(left + head, middle + head * 1.5f) }, resources.MainPen);
					return;
				}
				float tip = m_Type == Types.ReactionRight ? right : left, tail = m_Type == Types.ReactionRight ? left : right;
				// back puts the barbs behind the tip whichever way the arrow points.
				float back = m_Type == Types.ReactionRight ? -head : head;
				gr.DrawLine(tail, middle, tip, middle, resources.MainPen);
				gr.DrawLines(new[] { new PointF(tip + back, middle - head), new PointF(tip, middle), new PointF(tip + back, middle + head) }, resources.MainPen);
			}

			public override void DrawText(Canvas gr, DrawResources resources)
			{
				// Reactions have no text; their arrows are drawn by Draw.
				if (!IsReaction)
					gr.DrawString(Symbol, SymbolFont, resources.TextBrush, Bounds.Location, GraphicsUtilities.StringFormatFindCharacter);
			}
		}

		/// <summary>A line or other mark above (or through) the contents</summary>
		private class OverlineFragment : EquationFragment
		{
			private const int CONTENTS = 1;
			private const float MARKHEIGHT = 1;
			private const float DOTRADIUS = 0.3f;
			private readonly Types m_Type;

			public OverlineFragment(Types type, EquationFragment parent, Equation equation, bool createChildren)
				: base(2, parent, equation, createChildren)
			{
				m_Type = type;
			}

			public override Types FragmentType => m_Type;

			public override bool ChildRequired(int index)
			{
				return index == CONTENTS;
			}

			protected override int ChildTextLevel(int index)
			{
				return 0;
			}

			/// <summary>
			/// A strikeout is drawn through the contents, so it takes no extra space above them.
			/// </summary>
			private float MarkSpace => m_Type == Types.Strikeout ? 0 : MARKHEIGHT;

			protected override SizeF MeasureSelf(Canvas gr)
			{
				RectangleF contents = Children[CONTENTS]?.TotalBounds ?? RectangleF.Empty;
				return new SizeF(contents.Width, contents.Height + MarkSpace);
			}

			protected override void PlaceChildren()
			{
				if (Children[CONTENTS] != null)
					Children[CONTENTS].TotalBounds.Location = new PointF(Bounds.X, Bounds.Y + MarkSpace);
				PlaceSimpleContinuation();
			}

			public override (float centreReference, float baselineReference) VerticalAlignmentReference()
			{
				return Children[CONTENTS] == null ? base.VerticalAlignmentReference() : ChildReference(CONTENTS);
			}

			public override void Draw(Canvas gr, DrawResources resources)
			{
				float middle = Bounds.Y + MARKHEIGHT / 2, centreX = Bounds.X + Bounds.Width / 2;
				switch (m_Type)
				{
					case Types.Overline:
						gr.DrawLine(Bounds.X, middle, Bounds.Right, middle, resources.MainPen);
						break;
					case Types.Circumflex:
						gr.DrawLines(new[] { new PointF(Bounds.X, Bounds.Y + MARKHEIGHT * 0.9f), new PointF(centreX, Bounds.Y + 0.1f), new PointF(Bounds.Right, Bounds.Y + MARKHEIGHT * 0.9f) }, resources.MainPen);
						break;
					case Types.VectorArrow:
						gr.DrawLine(Bounds.X, middle, Bounds.Right, middle, resources.MainPen);
						gr.DrawLines(new[] { new PointF(Bounds.Right - MARKHEIGHT / 2, Bounds.Y), new PointF(Bounds.Right, middle), new PointF(Bounds.Right - MARKHEIGHT / 2, Bounds.Y + MARKHEIGHT) }, resources.MainPen);
						break;
					case Types.Tilde:
						gr.DrawBezier(new PointF(Bounds.X, middle + 0.2f), new PointF(Bounds.X + Bounds.Width / 3, middle - 0.8f), new PointF(Bounds.Right - Bounds.Width / 3, middle + 0.8f), new PointF(Bounds.Right, middle - 0.2f), resources.MainPen);
						break;
					case Types.Strikeout:
						float y = Bounds.Y + Bounds.Height / 2;
						gr.DrawLine(Bounds.X, y, Bounds.Right, y, resources.MainPen);
						break;
					case Types.Recurring:
						// The dots are inset by 30% of the contents' height, but never past the
						// centre. Example: width 10 and height 5 give min(5, 1.2) = 1.2.
						float inset = Math.Min(Bounds.Width / 2, (Bounds.Height - MARKHEIGHT) * 0.3f);
						// The dots are filled in the main pen's colour, or black when there is no
						// pen.
						using (Fill fill = gr.CreateFill(resources.MainPen?.Color ?? Color.Black))
							foreach (float x in new[] { Bounds.X + inset, Bounds.Right - inset })
								gr.Ellipse(new RectangleF(x - DOTRADIUS, middle - DOTRADIUS, DOTRADIUS * 2, DOTRADIUS * 2), null, fill);
						break;
				}
			}
		}

		/// <summary>A table of rows and columns; each cell (children from 1, row by row) is a row of the equation</summary>
		private class MatrixFragment : EquationFragment
		{
			private const float COLUMNSPACE = 2;
			private const float ROWSPACE = 0.6f;
			private int m_Rows;
			private int m_Columns;
			public StringAlignment ContentAlignment = StringAlignment.Center;
			private float[] m_ColumnWidths;
			private float[] m_RowHeights;

			public MatrixFragment(EquationFragment parent, Equation equation, bool createChildren, int rows, int columns)
				: base(1 + rows * columns, parent, equation, createChildren)
			{
				m_Rows = rows;
				m_Columns = columns;
			}

			public override Types FragmentType => Types.Matrix;

			public override bool ChildRequired(int index)
			{
				return index >= 1;
			}

			protected override int ChildTextLevel(int index)
			{
				return 0;
			}

			/// <summary>
			/// Cells are stored row by row after index 0. Example: with 3 columns, row 1 and column
			/// 2 is 1 + 3 + 2 = 6.
			/// </summary>
			private int CellIndex(int row, int column) => 1 + row * m_Columns + column;

			protected override SizeF MeasureSelf(Canvas gr)
			{
				m_ColumnWidths = new float[m_Columns];
				m_RowHeights = new float[m_Rows];
				for (int row = 0; row < m_Rows; row++)
					for (int column = 0; column < m_Columns; column++)
					{
						RectangleF cell = Children[CellIndex(row, column)]?.TotalBounds ?? RectangleF.Empty;
						m_ColumnWidths[column] = Math.Max(m_ColumnWidths[column], cell.Width);
						m_RowHeights[row] = Math.Max(m_RowHeights[row], cell.Height);
					}
				// Each column is as wide as its widest cell and each row as tall as its tallest.
				// The space comes before, between and after them. Example: 2 columns of widths 3
				// and 5 give 8 + 2 × 3 = 14.
				return new SizeF(m_ColumnWidths.Sum() + COLUMNSPACE * (m_Columns + 1), m_RowHeights.Sum() + ROWSPACE * (m_Rows + 1));
			}

			protected override void PlaceChildren()
			{
				float y = Bounds.Y + ROWSPACE;
				for (int row = 0; row < m_Rows; row++)
				{
					float x = Bounds.X + COLUMNSPACE;
					for (int column = 0; column < m_Columns; column++)
					{
						EquationFragment cell = Children[CellIndex(row, column)];
						if (cell != null)
						{
							float spare = m_ColumnWidths[column] - cell.TotalBounds.Width;
							// Within its column a cell is aligned by ContentAlignment; within its
							// row it is always centred vertically.
							float offset = ContentAlignment == StringAlignment.Near ? 0 : ContentAlignment == StringAlignment.Far ? spare : spare / 2;
							cell.TotalBounds.Location = new PointF(x + offset, y + (m_RowHeights[row] - cell.TotalBounds.Height) / 2);
						}
						x += m_ColumnWidths[column] + COLUMNSPACE;
					}
					y += m_RowHeights[row] + ROWSPACE;
				}
				PlaceSimpleContinuation();
			}

			protected override int HorizontalNeighbour(int childIndex, Direction direction)
			{
				// Movement stays within the row. Example: with 3 columns, cell 5 is row 1 and
				// column 1, and Right gives column 2, so the result is cell 6; beyond the edge 0
				// is returned.
				int column = (childIndex - 1) % m_Columns + (direction == Direction.Right ? 1 : -1);
				if (column < 0 || column >= m_Columns)
					return 0;
				return CellIndex((childIndex - 1) / m_Columns, column);
			}

			protected override int VerticalNeighbour(int childIndex, Direction direction, float x)
			{
				int row = (childIndex - 1) / m_Columns + (direction == Direction.Down ? 1 : -1);
				if (row < 0 || row >= m_Rows)
					return 0;
				return CellIndex(row, (childIndex - 1) % m_Columns);
			}

			protected override int VerticalEntryIndex(Direction direction, float x)
			{
				int column = 0;
				// The first boundary is halfway through the gap after the first column, so x
				// chooses the column whose cell or nearer half gap it falls in.
				float right = Bounds.X + COLUMNSPACE * 1.5f;
				while (column < m_Columns - 1 && x > right + m_ColumnWidths[column])
				{
					right += m_ColumnWidths[column] + COLUMNSPACE;
					column++;
				}
				// Entering while moving down reaches the top row; moving up reaches the bottom
				// row.
				return CellIndex(direction == Direction.Down ? 0 : m_Rows - 1, column);
			}

			/// <summary>The matrix is deleted only when every cell is empty</summary>
			public override int IsDeleteableStructural(int fromIndex)
			{
				// Returns 0 when every cell is empty and -1 otherwise.
				return IsEmpty ? 0 : -1;
			}

			/// <summary>Adds or removes a row or column beside, or at, the cell holding the caret</summary>
			public VerbResult DoRowColumnVerb(Codes code, EquationFragment cell, Equation equation)
			{
				int index = IndexOf(cell);
				if (index < 1)
					return VerbResult.Unchanged;
				int row = (index - 1) / m_Columns, column = (index - 1) % m_Columns;
				int rows = m_Rows, columns = m_Columns;
				// A row or column is added after the caret's one, or removed at it, and the last
				// remaining row or column cannot be removed. With any other code the cells are
				// copied unchanged.
				int addedRow = -1, addedColumn = -1, removedRow = -1, removedColumn = -1;
				switch (code)
				{
					case Codes.AddColumn:
						columns++;
						addedColumn = column + 1;
						break;
					case Codes.AddRow:
						rows++;
						addedRow = row + 1;
						break;
					case Codes.RemoveColumn:
						if (m_Columns == 1)
							return VerbResult.Unchanged;
						columns--;
						removedColumn = column;
						break;
					case Codes.RemoveRow:
						if (m_Rows == 1)
							return VerbResult.Unchanged;
						rows--;
						removedRow = row;
						break;
				}
				equation.ClearSelection();
				EquationFragment[] old = Children;
				// Index 0 is kept and every cell is copied into the new row-by-row layout before
				// m_Rows and m_Columns change, because the old index still uses the old column
				// count.
				Children = new EquationFragment[1 + rows * columns];
				Children[0] = old[0];
				for (int newRow = 0; newRow < rows; newRow++)
					for (int newColumn = 0; newColumn < columns; newColumn++)
					{
						int oldRow = OldPosition(newRow, addedRow, removedRow), oldColumn = OldPosition(newColumn, addedColumn, removedColumn);
						Children[1 + newRow * columns + newColumn] = oldRow < 0 || oldColumn < 0 ? new LinearFragment(this, equation) : old[1 + oldRow * m_Columns + oldColumn];
					}
				m_Rows = rows;
				m_Columns = columns;
				// The text is formatted again so the new layout is measured before the caret is
				// placed.
				equation.CustomText.FormatText();
				// The caret goes into the added row or column, or stays at its row and column
				// clamped to the new size. Example: removing column 2 of 3 leaves 2 columns, so it
				// moves to column min(2, 1) = 1.
				EquationFragment target = Children[CellIndex(Math.Min(addedRow >= 0 ? addedRow : row, rows - 1), Math.Min(addedColumn >= 0 ? addedColumn : column, columns - 1))];
				// The caret enters the target cell's last continuation, and its coordinates are
				// worked out again.
				target.GetLastContinuationFragment().NavigateIn(Direction.Left, Shape.Caret);
				equation.CaretRealculateCoordinates();
				return VerbResult.Continuing;
			}

			/// <summary>The old row or column which is now at the position given; -1 for one added</summary>
			private static int OldPosition(int position, int added, int removed)
			{
				// Example: with column 1 added, new positions 0, 1 and 2 map to old 0, -1 and 1;
				// with column 1 removed, new 0 and 1 map to old 0 and 2.
				if (position == added)
					return -1;
				if (added >= 0 && position > added)
					return position - 1;
				if (removed >= 0 && position >= removed)
					return position + 1;
				return position;
			}

			public override void Save(DataWriter writer)
			{
				// Rows, columns and alignment are written as ints in this order, and Load reads
				// them back in the same order.
				writer.Write(m_Rows);
				writer.Write(m_Columns);
				writer.Write((int)ContentAlignment);
			}

			public override void Load(DataReader reader)
			{
				m_Rows = reader.ReadInt32();
				m_Columns = reader.ReadInt32();
				ContentAlignment = (StringAlignment)reader.ReadInt32();
			}
		}
	}
}
