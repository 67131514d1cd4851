using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Splash.Equations
{
	/// <summary>The direction of a caret movement within an equation</summary>
	internal enum Direction
	{
		Left,
		Right,
		Up,
		Down
	}

	/// <summary>The font used for some text in an equation (the value also indexes the font metrics)</summary>
	internal enum GlyphTypes
	{
		Standard,
		SymbolFont,
		TimesItalic,
		Other
	}

	/// <summary>What a '#' code does (the names are those in the codes file)</summary>
	internal enum ActionTypes
	{
		NotImp,
		Verb,
		Symbol,
		Glyph,
		TimesItalic,
		Type,
		Matrix
	}

	public partial class Equation
	{
		/// <summary>One '#' code which the user can type, as listed in the codes file</summary>
		private class Code : IComparable<Code>
		{
			public string Hash;
			public string Description;
			public string ActionData;
			public ActionTypes ActionType;

			public int CompareTo(Code other)
			{
				return string.Compare(Hash, other.Hash, StringComparison.Ordinal);
			}
		}

		/// <summary>
		/// A copy of a fragment without its links to other fragments: the links are held as indices into the list of fragments,
		/// so that a whole tree can be copied or stored and linked up again afterwards
		/// </summary>
		private class UnlinkedFragment
		{
			public EquationFragment TheFragment;
			public int[] ChildIndices;

			/// <summary>Links the fragments listed (the first is the root) and returns the root</summary>
			public static EquationFragment Link(List<UnlinkedFragment> list, Equation equation)
			{
				foreach (UnlinkedFragment unlinked in list)
				{
					EquationFragment fragment = unlinked.TheFragment;
					fragment.Equation = equation;
					fragment.Children = new EquationFragment[unlinked.ChildIndices.Length];
					for (int index = 0; index < unlinked.ChildIndices.Length; index++)
					{
						if (unlinked.ChildIndices[index] < 0)
							continue;
						fragment.Children[index] = list[unlinked.ChildIndices[index]].TheFragment;
						fragment.Children[index].Parent = fragment;
					}
				}
				return list.Count == 0 ? null : list[0].TheFragment;
			}
		}

		/// <summary>
		/// One part of an equation.  The parts form a tree: Children[0] is always the continuation (the next part along the same row)
		/// and any other children are the rows within this part (e.g. the numerator and denominator of a fraction).  A LinearFragment
		/// holds text and the caret can be at any character of it; for any other part the caret is either before (0) or after (1) it
		/// </summary>
		private abstract class EquationFragment : Fragment
		{
			/// <summary>The values match the verb codes which create each type</summary>
			public enum Types
			{
				LinearText = 0,
				Root = 1300,
				Bracket = 1301,
				SquareBracket = 1302,
				CurlyBracket = 1303,
				ModulusBracket = 1304,
				Divide = 1310,
				Power = 1311,
				Subscript = 1312,
				Integral = 1315,
				Sum = 1316,
				Product = 1317,
				DoubleIntegral = 1318,
				TripleIntegral = 1319,
				Overline = 1320,
				Circumflex = 1321,
				VectorArrow = 1322,
				Tilde = 1323,
				Strikeout = 1324,
				Recurring = 1325,
				Matrix = 1330,
				DivideInline = 1331,
				Limit = 1332,
				ClosedLineIntegral = 1350,
				ClosedSurfaceIntegral = 1351,
				ClosedVolumeIntegral = 1352,
				ReactionRight = 1360,
				ReactionLeft = 1361,
				ReactionEquilibrium = 1362
			}

			public EquationFragment[] Children;
			public EquationFragment Parent;
			public Equation Equation;
			/// <summary>The area covered by this and all its children (including the continuation)</summary>
			public RectangleF TotalBounds;
			/// <summary>The position of Bounds within TotalBounds</summary>
			public PointF RelativePosition;
			/// <summary>0 for full size text; each level less is smaller by Equation.FONTRATIO</summary>
			public int TextLevel;

			protected EquationFragment(int childCount, EquationFragment parent, Equation equation, bool createChildren)
			{
				Children = new EquationFragment[childCount];
				Parent = parent;
				Equation = equation;
				Text = "";
				TextLevel = parent?.TextLevel ?? 0;
				if (createChildren)
					for (int index = 1; index < childCount; index++)
						if (ChildRequired(index))
							Children[index] = new LinearFragment(this, equation);
			}

			public static EquationFragment Create(Types type, EquationFragment parent, Equation equation, bool createChildren)
			{
				switch (type)
				{
					case Types.LinearText:
						return new LinearFragment(parent, equation);
					case Types.Root:
						return new RootFragment(parent, equation, createChildren);
					case Types.Bracket:
					case Types.SquareBracket:
					case Types.CurlyBracket:
					case Types.ModulusBracket:
						return new BracketFragment(type, parent, equation, createChildren);
					case Types.Divide:
					case Types.DivideInline:
						return new FractionFragment(type, parent, equation, createChildren);
					case Types.Power:
					case Types.Subscript:
						return new ScriptFragment(type, parent, equation, createChildren);
					case Types.Integral:
					case Types.Sum:
					case Types.Product:
					case Types.DoubleIntegral:
					case Types.TripleIntegral:
					case Types.ClosedLineIntegral:
					case Types.ClosedSurfaceIntegral:
					case Types.ClosedVolumeIntegral:
					case Types.ReactionRight:
					case Types.ReactionLeft:
					case Types.ReactionEquilibrium:
						return new OperatorFragment(type, parent, equation, createChildren);
					case Types.Overline:
					case Types.Circumflex:
					case Types.VectorArrow:
					case Types.Tilde:
					case Types.Strikeout:
					case Types.Recurring:
						return new OverlineFragment(type, parent, equation, createChildren);
					case Types.Matrix:
						return new MatrixFragment(parent, equation, createChildren, 2, 2);
					case Types.Limit:
						return new LimitFragment(parent, equation, createChildren);
				}
				return null;
			}

			public abstract Types FragmentType { get; }

			#region Tree
			public bool IsLinearFragment => this is LinearFragment;

			public bool IsEmpty => Text.Length == 0 && Children.All(child => child == null || child.IsEmpty);

			public bool IsEmptyOrWhitespace => Text.Trim().Length == 0 && Children.All(child => child == null || child.IsEmptyOrWhitespace);

			/// <summary>An equation begun from a number grid is kept when the caret leaves it only if it has some content</summary>
			public bool TreatAsNGComplete => !IsEmptyOrWhitespace;

			/// <param name="includeLinear">True to include the continuation</param>
			/// <param name="includeEmpty">True to include empty children</param>
			public bool HasChildren(bool includeLinear, bool includeEmpty)
			{
				for (int index = includeLinear ? 0 : 1; index < Children.Length; index++)
					if (Children[index] != null && (includeEmpty || !Children[index].IsEmpty))
						return true;
				return false;
			}

			/// <summary>Which child this is (0 being the continuation); -1 if it is not one of them</summary>
			public int IndexOf(EquationFragment child, bool check = false)
			{
				int index = Array.IndexOf(Children, child);
				if (index < 0 && check)
					PlatformUtilities.LogSubError("EquationFragment.IndexOf: not a child", false, false, false);
				return index;
			}

			/// <summary>True if the child continues the same row as this</summary>
			public bool TreatChildAsLinear(EquationFragment child)
			{
				return IndexOf(child) == 0;
			}

			/// <summary>True if this is reached from the other by following continuations only</summary>
			public bool IsContinuationDescendantOf(EquationFragment other)
			{
				EquationFragment test = this;
				while (test.Parent != null && test.Parent.Children[0] == test)
				{
					test = test.Parent;
					if (test == other)
						return true;
				}
				return false;
			}

			/// <summary>The last part of the row which starts with this</summary>
			public EquationFragment GetLastContinuationFragment()
			{
				EquationFragment test = this;
				while (test.Children[0] != null)
					test = test.Children[0];
				return test;
			}

			/// <summary>Makes the fragment the child at the index (replacing any there)</summary>
			public void AttachFragment(EquationFragment fragment, int index)
			{
				Children[index] = fragment;
				if (fragment != null)
					fragment.Parent = this;
			}

			/// <summary>
			/// Puts the fragment (and its continuation) into the part of this which holds its content when it is created around a
			/// selection; false if this has no such part
			/// </summary>
			public virtual bool AttachAsCreationContent(EquationFragment fragment)
			{
				int index = Enumerable.Range(1, Children.Length - 1).FirstOrDefault(ChildRequired);
				if (index < 1)
					return false;
				if (Children[index] != null)
					Children[index].Parent = null;
				AttachFragment(fragment, index);
				return true;
			}

			public virtual bool ChildRequired(int index)
			{
				return false;
			}

			/// <summary>The change of text level from this to the child</summary>
			protected virtual int ChildTextLevel(int index)
			{
				return index == 0 ? 0 : -1;
			}

			public void ResetTextLevels()
			{
				for (int index = 0; index < Children.Length; index++)
				{
					if (Children[index] == null)
						continue;
					Children[index].TextLevel = TextLevel + ChildTextLevel(index);
					Children[index].ResetTextLevels();
				}
			}
			#endregion

			#region Layout
			/// <summary>Sets the size of Bounds, and the positions of the children relative to it (Bounds being at 0,0)</summary>
			protected abstract SizeF MeasureSelf(Canvas gr);

			/// <summary>Sets the location of the TotalBounds of each child, relative to Bounds</summary>
			protected virtual void PlaceChildren()
			{
				PlaceSimpleContinuation();
			}

			/// <summary>Places the continuation (if any) at x, aligned with this</summary>
			protected void PlaceSimpleContinuation(float x = float.NaN)
			{
				EquationFragment continuation = Children[0];
				if (continuation == null)
					return;
				var mine = VerticalAlignmentReference();
				var theirs = continuation.VerticalAlignmentReference();
				continuation.TotalBounds.X = float.IsNaN(x) ? Bounds.Right : x;
				if (!float.IsNaN(mine.baselineReference) && !float.IsNaN(theirs.baselineReference))
					continuation.TotalBounds.Y = mine.baselineReference - theirs.baselineReference;
				else
					continuation.TotalBounds.Y = mine.centreReference - theirs.centreReference;
			}

			/// <summary>
			/// The vertical centre line and the baseline (NaN if there is none) of this, measured from the top of TotalBounds
			/// </summary>
			public virtual (float centreReference, float baselineReference) VerticalAlignmentReference()
			{
				return (Bounds.Height / 2 + RelativePosition.Y, float.NaN);
			}

			/// <summary>The alignment reference of the child, measured from the same origin as the reference of this</summary>
			protected (float centreReference, float baselineReference) ChildReference(int index)
			{
				var reference = Children[index].VerticalAlignmentReference();
				return (reference.centreReference + Children[index].TotalBounds.Y, reference.baselineReference + Children[index].TotalBounds.Y);
			}

			/// <summary>Measures this and everything below it, leaving Bounds and the children's TotalBounds relative to TotalBounds</summary>
			internal void Measure(Canvas gr)
			{
				foreach (EquationFragment child in Children)
					child?.Measure(gr);
				RelativePosition = PointF.Empty;
				Bounds = new RectangleF(PointF.Empty, MeasureSelf(gr));
				PlaceChildren();
				RectangleF total = Bounds;
				foreach (EquationFragment child in Children)
					if (child != null)
						total = RectangleF.Union(total, child.TotalBounds);
				Bounds.Offset(-total.X, -total.Y);
				foreach (EquationFragment child in Children)
					child?.TotalBounds.Offset(-total.X, -total.Y);
				RelativePosition = Bounds.Location;
				TotalBounds = new RectangleF(PointF.Empty, total.Size);
			}

			/// <summary>Moves this (measured) and everything below it so that TotalBounds is at the point</summary>
			internal void Position(PointF location)
			{
				TotalBounds.Location = location;
				Bounds.Location = new PointF(location.X + RelativePosition.X, location.Y + RelativePosition.Y);
				foreach (EquationFragment child in Children)
					child?.Position(new PointF(location.X + child.TotalBounds.X, location.Y + child.TotalBounds.Y));
			}

			/// <summary>The area of this and its children, excluding the continuation</summary>
			public RectangleF GetTotalBoundsWithoutContinuation()
			{
				RectangleF total = Bounds;
				for (int index = 1; index < Children.Length; index++)
					if (Children[index] != null)
						total = RectangleF.Union(total, Children[index].TotalBounds);
				return total;
			}

			/// <summary>The height of a line of text at this level</summary>
			public virtual float NaturalLineHeight()
			{
				return Canvas.MeasurementInstance.MeasureString("X", GetFragmentFont(-1), 100000, GraphicsUtilities.StringFormatFindCharacter).Height;
			}

			/// <summary>
			/// The font for the text of this.  The equation caches its fonts by level alone, and the canvas transform scales them, so
			/// the measuring size serves for drawing too, whatever the coordinate scale
			/// </summary>
			protected Font GetFragmentFont(float coordScale)
			{
				return Equation.GetFont2(TextLevel, UsesGlyphType);
			}

			internal virtual GlyphTypes UsesGlyphType => GlyphTypes.Standard;
			#endregion

			#region Caret
			public virtual bool AcceptCaretOnClick => true;

			public override float CharacterOffsetWithin(int characterOffset, Shape shape)
			{
				return characterOffset <= 0 ? 0 : Bounds.Width;
			}

			/// <summary>The caret position nearest to X (relative to Bounds), setting X to that position; -1 if there is none</summary>
			public virtual int CaretCharacterFromX(ref float X)
			{
				if (X < Bounds.Width / 2)
				{
					X = 0;
					return 0;
				}
				X = Bounds.Width;
				return 1;
			}

			public virtual TextLocation GetTrailingLocation()
			{
				return new TextLocation(this, 1, Equation);
			}

			/// <summary>The children into which the caret can move, in order (left to right, then top to bottom)</summary>
			protected virtual IEnumerable<int> ContentIndices()
			{
				return Enumerable.Range(1, Children.Length - 1).Where(index => Children[index] != null);
			}

			/// <summary>Moves the location into this from the side given by the direction of movement</summary>
			public virtual VerbResult NavigateIn(Direction direction, TextLocation location, bool wantTextStep = false)
			{
				var contents = ContentIndices().ToList();
				switch (direction)
				{
					case Direction.Right:
						if (contents.Count == 0 || !wantTextStep && !Children[contents[0]].IsEmpty)
							break;
						return Children[contents[0]].NavigateIn(direction, location, false);
					case Direction.Left:
						if (contents.Count == 0 || !wantTextStep)
						{
							Equation.SetLocationIndex(this, 1, location);
							return VerbResult.Unchanged;
						}
						return Children[contents.Last()].GetLastContinuationFragment().NavigateIn(direction, location, false);
					default:
						if (Children[0] != null && location.Location.X > GetTotalBoundsWithoutContinuation().Right)
							return Children[0].NavigateIn(direction, location, wantTextStep);
						int row = VerticalEntryIndex(direction, location.Location.X);
						if (row > 0)
							return Children[row].NavigateIn(direction, location, wantTextStep);
						Equation.SetLocationIndex(this, location.Location.X < Bounds.X + Bounds.Width / 2 ? 0 : 1, location);
						return VerbResult.Unchanged;
				}
				Equation.SetLocationIndex(this, 0, location);
				return VerbResult.Unchanged;
			}

			/// <summary>The child to enter when moving vertically into this; 0 to put the caret on this itself</summary>
			protected virtual int VerticalEntryIndex(Direction direction, float x)
			{
				return 0;
			}

			/// <summary>The child to move to when moving left or right out of the child given; 0 if there is none</summary>
			protected virtual int HorizontalNeighbour(int childIndex, Direction direction)
			{
				return 0;
			}

			/// <summary>The child to move to when moving vertically out of the child given; 0 if there is none</summary>
			protected virtual int VerticalNeighbour(int childIndex, Direction direction, float x)
			{
				return 0;
			}

			/// <summary>Moves the location within this, or out of it</summary>
			public virtual VerbResult Navigate(Direction direction, TextLocation location, bool wantTextStep = true)
			{
				var contents = ContentIndices().ToList();
				if (direction == Direction.Right && location.CharacterOffset == 0 && contents.Count > 0)
					return Children[contents[0]].NavigateIn(direction, location, false);
				if (direction == Direction.Left && location.CharacterOffset >= 1 && contents.Count > 0)
					return Children[contents.Last()].GetLastContinuationFragment().NavigateIn(direction, location, false);
				if (direction == Direction.Right && location.CharacterOffset == 0 || direction == Direction.Left && location.CharacterOffset >= 1)
				{
					Equation.SetLocationIndex(this, 1 - Math.Min(location.CharacterOffset, 1), location);
					return VerbResult.Unchanged;
				}
				if (direction == Direction.Right && Children[0] != null)
					return Children[0].NavigateIn(direction, location, wantTextStep);
				if (Parent != null)
					return Parent.NavigateOut(direction, this, location, wantTextStep);
				return DefaultNavigateOut(direction, -1, location, wantTextStep);
			}

			/// <summary>Called by a child when the location moves out of it</summary>
			public virtual VerbResult NavigateOut(Direction direction, EquationFragment child, TextLocation location, bool wantTextStep = false)
			{
				return DefaultNavigateOut(direction, IndexOf(child, true), location, wantTextStep);
			}

			protected VerbResult DefaultNavigateOut(Direction direction, int childIndex, TextLocation location, bool wantTextStep)
			{
				if (childIndex == 0)
				{
					// leaving the continuation: this is the previous part of the same row
					if (direction == Direction.Left)
						return NavigateIn(Direction.Left, location, wantTextStep);
					if (Parent != null)
						return Parent.NavigateOut(direction, this, location, wantTextStep);
					return DefaultNavigateOut(direction, -1, location, wantTextStep);
				}
				if (childIndex > 0)
				{
					if (direction == Direction.Left || direction == Direction.Right)
					{
						int next = HorizontalNeighbour(childIndex, direction);
						if (next > 0 && direction == Direction.Right)
							return Children[next].NavigateIn(direction, location, false);
						if (next > 0)
							return Children[next].GetLastContinuationFragment().NavigateIn(direction, location, false);
						Equation.SetLocationIndex(this, direction == Direction.Left ? 0 : 1, location);
						return VerbResult.Unchanged;
					}
					int neighbour = VerticalNeighbour(childIndex, direction, location.Location.X);
					if (neighbour > 0)
						return Children[neighbour].NavigateIn(direction, location, wantTextStep);
					if (Parent != null)
						return Parent.NavigateOut(direction, this, location, wantTextStep);
				}
				// the caret moving out of the top level row goes to the equation above or below
				if ((direction == Direction.Up || direction == Direction.Down) && location.Purpose == TextLocation.Purposes.Caret)
				{
					Equation other = Equation.FindPreviousEquation(direction == Direction.Up ? -1 : 1);
					if (other != null)
					{
						PointF caretPoint = location.Location;
						other.CaretGain();
						other.Root.NavigateIn(direction, new TextLocation(other.Root, 0, other) { Location = caretPoint, Purpose = TextLocation.Purposes.Caret });
						other.CaretRealculateCoordinates();
						g_NewSpawn = other;
						return VerbResult.Spawn;
					}
				}
				return VerbResult.Unexpected;
			}
			#endregion

			#region Editing
			/// <summary>Types the text at the caret, which is on this</summary>
			public virtual VerbResult InsertText2(string text, GlyphTypes glyphType)
			{
				if (Shape.Caret.CharacterOffset >= 1)
				{
					if (EnsureTypableContinuation(glyphType) == VerbResult.Unexpected)
						return VerbResult.Unexpected;
					Children[0].NavigateIn(Direction.Right, Shape.Caret, false);
					return Children[0].InsertText2(text, glyphType);
				}
				return TypeLeftOfMe2(text, glyphType);
			}

			/// <summary>Ensures that the continuation is text of the glyph type, adding an empty one if necessary</summary>
			protected VerbResult EnsureTypableContinuation(GlyphTypes glyphType)
			{
				if (Children[0] is LinearFragment linear && (linear.UsesGlyphType == glyphType || linear.Text.Length == 0))
					return VerbResult.Unchanged;
				var newFragment = new LinearFragment(this, Equation, glyphType);
				newFragment.AttachFragment(Children[0], 0);
				AttachFragment(newFragment, 0);
				return VerbResult.Continuing;
			}

			/// <summary>Types the text before this</summary>
			protected VerbResult TypeLeftOfMe2(string text, GlyphTypes glyphType)
			{
				if (Parent is LinearFragment previous && previous.Children[0] == this && (previous.UsesGlyphType == glyphType || previous.Text.Length == 0))
				{
					Equation.SetLocationIndex(previous, previous.Text.Length, Shape.Caret);
					return previous.InsertText2(text, glyphType);
				}
				var newFragment = new LinearFragment(Parent, Equation, glyphType);
				Equation.InsertFragment(newFragment, this);
				Equation.SetLocationIndex(newFragment, 0, Shape.Caret);
				return newFragment.InsertText2(text, glyphType);
			}

			/// <summary>
			/// Splits this at the location so that something can be inserted there.  With splitLeft the text before the location
			/// moves to a new part before this (so the location is at the start of this); otherwise the text after the location moves
			/// to a new part after this (so the location is at the end of this).  The other location is adjusted if it is within this
			/// </summary>
			public virtual void PrepareForInsertion(TextLocation location, TextLocation other = default, bool splitLeft = true)
			{
				if (splitLeft && location.CharacterOffset >= 1 && other.IsValid && Children[0] != null)
				{
					// the selection starts after this, so it starts at the continuation
					Equation.SetLocationIndex(Children[0], 0, location);
					Children[0].PrepareForInsertion(Equation.FindLocation(location.Purpose), other, true);
				}
				else if (!splitLeft && location.CharacterOffset == 0 && other.IsValid)
				{
					// the selection ends before this: put an empty part in front for it to end at
					var empty = new LinearFragment(Parent, Equation);
					Equation.InsertFragment(empty, this);
					Equation.SetLocationIndex(empty, 0, location);
				}
			}

			/// <summary>Creates a superscript (Up) or subscript (Down) at the location, moving the caret into it</summary>
			public virtual VerbResult CreateSuperSub(Direction direction, TextLocation location)
			{
				PrepareForInsertion(location);
				var script = new ScriptFragment(direction == Direction.Up ? Types.Power : Types.Subscript, null, Equation, true);
				if (Shape.Caret.CharacterOffset == 0)
					Equation.InsertFragment(script, this);
				else
				{
					script.AttachFragment(Children[0], 0);
					AttachFragment(script, 0);
				}
				Equation.Root.ResetTextLevels();
				return script.Children[ScriptFragment.SCRIPT].NavigateIn(Direction.Right, Shape.Caret) == VerbResult.Unexpected ? VerbResult.Unexpected : VerbResult.Continuing;
			}

			/// <summary>
			/// The child to keep in place of this if this is deleted from within the child given (0 to keep nothing but the continuation);
			/// -1 if this cannot be deleted, which is when any other child has content
			/// </summary>
			public virtual int IsDeleteableStructural(int fromIndex)
			{
				for (int index = 1; index < Children.Length; index++)
					if (index != fromIndex && Children[index] != null && !Children[index].IsEmpty)
						return -1;
				if (fromIndex >= 1 && fromIndex < Children.Length && Children[fromIndex] != null && !Children[fromIndex].IsEmpty)
					return fromIndex;
				return 0;
			}
			#endregion

			#region Copying and data
			public virtual UnlinkedFragment ShallowClone()
			{
				var copy = (EquationFragment)MemberwiseClone();
				copy.Parent = null;
				copy.Children = new EquationFragment[Children.Length];
				return new UnlinkedFragment { TheFragment = copy, ChildIndices = Children.Select(child => child?.Index ?? -1).ToArray() };
			}

			/// <summary>Writes anything particular to this type (the text, type and links are written by the text engine)</summary>
			public virtual void Save(DataWriter writer)
			{ }

			public virtual void Load(DataReader reader)
			{ }
			#endregion

			#region Drawing
			/// <summary>Draws any lines etc. of this (not the text, nor the children)</summary>
			public virtual void Draw(Canvas gr, DrawResources resources)
			{ }

			/// <summary>Draws the text of this (not of the children)</summary>
			public virtual void DrawText(Canvas gr, DrawResources resources)
			{ }

			protected virtual string DiagnosticText()
			{
				return FragmentType.ToString();
			}

			public override string ToString()
			{
				return Index + ": " + DiagnosticText() + " parent=" + (Parent?.Index.ToString() ?? "-") + " children=" + string.Join(",", Children.Select(child => child?.Index.ToString() ?? "-")) + " " + Bounds;
			}
			#endregion
		}

		/// <summary>A run of text in one font</summary>
		private class LinearFragment : EquationFragment
		{
			private GlyphTypes m_GlyphType;

			public LinearFragment(EquationFragment parent, Equation equation, GlyphTypes glyphType = GlyphTypes.Standard)
				: base(1, parent, equation, false)
			{
				m_GlyphType = glyphType;
			}

			public override Types FragmentType => Types.LinearText;

			internal override GlyphTypes UsesGlyphType => m_GlyphType;

			protected override string DiagnosticText()
			{
				return "\"" + Text + "\" " + m_GlyphType;
			}

			/// <summary>True if nothing at all is in the row which this begins, within another part (where a blank space is left, marked while editing)</summary>
			private bool IsEmptySlot => Text.Length == 0 && Children[0] == null && Parent != null && Parent.Children[0] != this;

			protected override SizeF MeasureSelf(Canvas gr)
			{
				float height = NaturalLineHeight();
				if (Text.Length == 0)
					return new SizeF(IsEmptySlot ? height / 2 : 0, height);
				return new SizeF(CharacterOffsetWithin(Text.Length, Equation), height);
			}

			public override (float centreReference, float baselineReference) VerticalAlignmentReference()
			{
				return (Bounds.Height / 2 + RelativePosition.Y, Bounds.Height * Equation.GetAscentFraction(m_GlyphType) + RelativePosition.Y);
			}

			public override float CharacterOffsetWithin(int characterOffset, Shape shape)
			{
				characterOffset = Math.Max(0, Math.Min(characterOffset, Text.Length));
				return Canvas.MeasurementInstance.MeasureTextExact(Text, GetFragmentFont(-1), TextEngine.BIGRECTANGLE, GraphicsUtilities.StringFormatFindCharacter, characterOffset).Right;
			}

			public override int CaretCharacterFromX(ref float X)
			{
				int best = 0;
				float bestX = 0;
				for (int offset = 0; offset <= Text.Length; offset++)
				{
					float x = CharacterOffsetWithin(offset, Equation);
					if (offset == 0 || Math.Abs(x - X) < Math.Abs(bestX - X))
					{
						best = offset;
						bestX = x;
					}
				}
				X = bestX;
				return best;
			}

			public override TextLocation GetTrailingLocation()
			{
				return new TextLocation(this, Text.Length, Equation);
			}

			public override VerbResult NavigateIn(Direction direction, TextLocation location, bool wantTextStep = false)
			{
				switch (direction)
				{
					case Direction.Right:
						if (wantTextStep && Text.Length == 0 && Children[0] != null)
							return Children[0].NavigateIn(direction, location, true);
						Equation.SetLocationIndex(this, wantTextStep ? Math.Min(1, Text.Length) : 0, location);
						break;
					case Direction.Left:
						Equation.SetLocationIndex(this, wantTextStep ? Math.Max(0, Text.Length - 1) : Text.Length, location);
						break;
					default:
						if (Children[0] != null && location.Location.X > Bounds.Right)
							return Children[0].NavigateIn(direction, location, wantTextStep);
						float x = location.Location.X - Bounds.X;
						Equation.SetLocationIndex(this, CaretCharacterFromX(ref x), location);
						break;
				}
				return VerbResult.Unchanged;
			}

			public override VerbResult Navigate(Direction direction, TextLocation location, bool wantTextStep = true)
			{
				if (direction == Direction.Right && location.CharacterOffset < Text.Length)
					Equation.SetLocationIndex(this, location.CharacterOffset + 1, location);
				else if (direction == Direction.Left && location.CharacterOffset > 0)
					Equation.SetLocationIndex(this, location.CharacterOffset - 1, location);
				else if (direction == Direction.Right && Children[0] != null)
					return Children[0].NavigateIn(direction, location, wantTextStep);
				else if (Parent != null)
					return Parent.NavigateOut(direction, this, location, wantTextStep);
				else
					return DefaultNavigateOut(direction, -1, location, wantTextStep);
				return VerbResult.Unchanged;
			}

			public override VerbResult InsertText2(string text, GlyphTypes glyphType)
			{
				if (Text.Length == 0)
					m_GlyphType = glyphType;
				else if (glyphType != m_GlyphType)
				{
					PrepareForInsertion(Shape.Caret);
					if (Shape.Caret.CharacterOffset == 0)
						return TypeLeftOfMe2(text, glyphType);
					return base.InsertText2(text, glyphType);
				}
				int offset = Math.Min(Shape.Caret.CharacterOffset, Text.Length);
				Text = Text.Insert(offset, text);
				Equation.SetLocationIndex(this, offset + text.Length, Shape.Caret);
				return VerbResult.Continuing;
			}

			public override void PrepareForInsertion(TextLocation location, TextLocation other = default, bool splitLeft = true)
			{
				int offset = location.CharacterOffset;
				if (splitLeft && (offset > 0 && offset < Text.Length || offset > 0 && offset == Text.Length && other.IsValid))
				{
					var before = new LinearFragment(Parent, Equation, m_GlyphType) { Text = Text.Substring(0, offset) };
					Equation.InsertFragment(before, this);
					Text = Text.Substring(offset);
					Equation.SetLocationIndex(this, 0, location);
					if (other.Fragment == this)
						Equation.SetLocationIndex(this, other.CharacterOffset - offset, other);
				}
				else if (!splitLeft && offset < Text.Length)
				{
					var after = new LinearFragment(this, Equation, m_GlyphType) { Text = Text.Substring(offset) };
					after.AttachFragment(Children[0], 0);
					AttachFragment(after, 0);
					Text = Text.Substring(0, offset);
				}
			}

			/// <summary>
			/// Joins the continuation onto this if it is also text in the same font (or either is empty); returns true if it did.
			/// With recurse the continuation after that is tried too
			/// </summary>
			public bool TryRejoinRight(bool recurse = false)
			{
				bool joined = false;
				while (Children[0] is LinearFragment next && (next.m_GlyphType == m_GlyphType || next.Text.Length == 0 || Text.Length == 0))
				{
					if (Text.Length == 0)
						m_GlyphType = next.m_GlyphType;
					FixLocationOnJoin(TextLocation.Purposes.Caret, next);
					FixLocationOnJoin(TextLocation.Purposes.Selection, next);
					Text += next.Text;
					AttachFragment(next.Children[0], 0);
					joined = true;
					if (!recurse)
						break;
				}
				return joined;
			}

			private void FixLocationOnJoin(TextLocation.Purposes purpose, LinearFragment next)
			{
				TextLocation location = Equation.FindLocation(purpose);
				if (location.IsValid && location.Fragment == next)
					Equation.SetLocationIndex(this, Text.Length + location.CharacterOffset, location);
			}

			public override int IsDeleteableStructural(int fromIndex)
			{
				return -1;
			}

			public override void Draw(Canvas gr, DrawResources resources)
			{
				if (!IsEmptySlot || resources.TextBrush == null || !Equation.HasCaret)
					return;
				using (Stroke stroke = gr.CreateStroke(Color.Gray, 0.2f))
				{
					stroke.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
					gr.Rectangle(Bounds, stroke, null);
				}
			}

			public override void DrawText(Canvas gr, DrawResources resources)
			{
				if (Text.Length > 0)
					gr.DrawString(Text, GetFragmentFont(resources.CoordScale), resources.TextBrush, Bounds.Location, GraphicsUtilities.StringFormatFindCharacter);
			}

			public override void Save(DataWriter writer)
			{
				writer.Write((int)m_GlyphType);
			}

			public override void Load(DataReader reader)
			{
				m_GlyphType = (GlyphTypes)reader.ReadInt32();
			}
		}
	}
}
