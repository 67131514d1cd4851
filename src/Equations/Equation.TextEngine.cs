using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Splash.Equations
{
	public partial class Equation
	{
		/// <summary>The caret or selection location which has the purpose given (null if none)</summary>
		private static TextLocation FindLocation(TextLocation.Purposes purpose)
		{
			switch (purpose)
			{
				case TextLocation.Purposes.Caret:
					return Caret;
				case TextLocation.Purposes.Selection:
					return SelectionLocation;
				case TextLocation.Purposes.SelectionRange0:
					return SelectionRange[0];
				case TextLocation.Purposes.SelectionRange1:
					return SelectionRange[1];
			}
			return default;
		}

		/// <summary>
		/// The text of an equation: the tree of fragments below the root.  The list of fragments is the tree in order (the root
		/// first), and is brought up to date whenever the tree is changed through this
		/// </summary>
		private class EquationTextEngine : TextEngine
		{
			private EquationFragment m_Root;

			public EquationTextEngine(Equation equation)
				: base(equation)
			{ }

			private Equation Equation => (Equation)Parent;

			public new IEnumerable<EquationFragment> Fragments => m_Fragments.Cast<EquationFragment>();

			public new EquationFragment this[int index] => (EquationFragment)m_Fragments[index];

			public bool HasContent => m_Root?.IsEmpty == false;

			#region Tree
			private void Reindex()
			{
				m_Fragments.Clear();
				if (m_Root != null)
					AddToList(m_Root);
			}

			private void AddToList(EquationFragment fragment)
			{
				fragment.Index = m_Fragments.Count;
				m_Fragments.Add(fragment);
				foreach (EquationFragment child in fragment.Children)
					if (child != null)
						AddToList(child);
			}

			/// <summary>Starts again with no text, at the origin</summary>
			public void Initialise(PointF origin)
			{
				ClearFragments();
				AddFragment(new LinearFragment(null, Equation));
				Equation.m_Origin = origin;
				FormatText();
			}

			/// <summary>Adds the fragment, which becomes the root if there is none (otherwise it is listed once it is linked into the tree)</summary>
			public void AddFragment(EquationFragment fragment)
			{
				if (m_Root == null)
					m_Root = fragment;
				Reindex();
			}

			public void AddTreeToList(EquationFragment fragment)
			{
				AddFragment(fragment);
			}

			public void ClearFragments()
			{
				m_Root = null;
				Reindex();
			}

			/// <summary>
			/// Removes the fragment and everything below it.  With relink, if it is still a child of its parent, its continuation takes
			/// its place there
			/// </summary>
			public void RemoveFragment(EquationFragment fragment, bool relink = true)
			{
				EquationFragment continuation = relink ? fragment.Children[0] : null;
				if (continuation != null)
					fragment.Children[0] = null;
				int index = fragment.Parent?.IndexOf(fragment) ?? -1;
				if (index >= 0)
					fragment.Parent.AttachFragment(continuation, index);
				else if (fragment == m_Root)
				{
					m_Root = continuation;
					if (continuation != null)
						continuation.Parent = null;
				}
				Reindex();
			}

			/// <summary>Puts the new fragment in the place of the old one</summary>
			public void ReplaceFragment(EquationFragment old, EquationFragment replacement)
			{
				EquationFragment parent = old.Parent;
				replacement.Parent = parent;
				if (parent == null)
					m_Root = replacement;
				else
					parent.Children[parent.IndexOf(old, true)] = replacement;
				Reindex();
			}
			#endregion

			public override void FormatText(int fromFragmentIndex = 0)
			{
				if (m_Root == null)
					return;
				m_Root.TextLevel = 0;
				m_Root.ResetTextLevels();
				m_Root.Measure(Canvas.MeasurementInstance);
				PointF origin = Equation.m_Origin;
				switch (Equation.TextStyle.VerticalAlignment)
				{
					case StringAlignment.Center:
						origin.Y -= m_Root.VerticalAlignmentReference().centreReference;
						break;
					case StringAlignment.Far:
						origin.Y -= m_Root.TotalBounds.Height;
						break;
				}
				m_Root.Position(origin);
				Reindex();
				Equation.DiscardBounds();
				Equation.FixCaretFragmentIndices();
			}

			public override VerbResult TextType(string text)
			{
				return Equation.EquationTextType2(text, GlyphTypes.Standard);
			}

			/// <summary>Shades the selected part of the row in which it lies</summary>
			public override void DrawTextSelection(Canvas gr, DrawResources resources)
			{
				var start = SelectionRange[0].Fragment as EquationFragment;
				var end = SelectionRange[1].Fragment as EquationFragment;
				using (Fill fill = gr.CreateFill(Color.LightBlue))
					for (EquationFragment fragment = start; fragment != null; fragment = fragment.Children[0])
					{
						int from = fragment == start ? SelectionRange[0].CharacterOffset : 0;
						int to = fragment == end ? SelectionRange[1].CharacterOffset : fragment.GetTrailingLocation().CharacterOffset;
						if (fragment is LinearFragment)
						{
							float left = fragment.CharacterOffsetWithin(from, Equation), right = fragment.CharacterOffsetWithin(to, Equation);
							gr.Rectangle(new RectangleF(fragment.Bounds.X + left, fragment.Bounds.Y, right - left, fragment.Bounds.Height), null, fill);
						}
						else if (to > from)
							Equation.DrawFragmentSelection(fragment, gr, true, false);
						if (fragment == end)
							break;
					}
			}

			#region Copying and data
			public void CopyFragmentsFrom(EquationTextEngine other)
			{
				other.Reindex();
				m_Root = UnlinkedFragment.Link(other.Fragments.Select(fragment => fragment.ShallowClone()).ToList(), Equation);
				Reindex();
				if (CaretShape == Equation)
				{
					// the caret was in fragments which have now gone
					Equation.ClearSelection();
					SetLocation(TextLocation.Purposes.Caret, m_Root.GetLastContinuationFragment().GetTrailingLocation());
					Equation.CaretRealculateCoordinates();
				}
			}

			public override void Save(DataWriter writer)
			{
				Reindex();
				writer.Write(m_Fragments.Count);
				foreach (EquationFragment fragment in Fragments)
				{
					writer.Write((int)fragment.FragmentType);
					writer.Write(fragment.Text);
					writer.Write(fragment.Children.Length);
					foreach (EquationFragment child in fragment.Children)
						writer.Write(child?.Index ?? -1);
					fragment.Save(writer);
				}
			}

			public override void Load(DataReader reader)
			{
				int count = reader.ReadInt32();
				var list = new List<UnlinkedFragment>();
				for (int index = 0; index < count; index++)
				{
					var fragment = EquationFragment.Create((EquationFragment.Types)reader.ReadInt32(), null, Equation, false);
					if (fragment == null)
						throw new InvalidDataException("Unknown equation fragment type");
					fragment.Text = reader.ReadString();
					int[] children = new int[reader.ReadInt32()];
					for (int child = 0; child < children.Length; child++)
						children[child] = reader.ReadInt32();
					fragment.Load(reader);
					list.Add(new UnlinkedFragment { TheFragment = fragment, ChildIndices = children });
				}
				m_Root = UnlinkedFragment.Link(list, Equation) ?? new LinearFragment(null, Equation);
				Reindex();
			}
			#endregion
		}
	}
}
