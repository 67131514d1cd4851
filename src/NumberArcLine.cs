/*
 * Draws a horizontal number line on which the user adds curved hops, and lets the user label each
 * hop's start, top and finish. The outer line owns its arcs in an insertion-ordered list. It
 * starts creating an arc on a double click, a key or a verb, and returns that arc from Spawn. The
 * arc then runs Start, Float and Complete, and its OnConclude adds it to the line's list. The
 * arc's text engine places three fragments around each arc and moves the caret between fragments
 * and across neighbouring arcs sorted by X. After an arc's end moves, the line recalculates which
 * arcs are nested inside others so those arcs are drawn higher.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Forms;

namespace Splash
{
	public class NumberArcLine : NumberLineBase, IShapeContainer, IEnumerable<Shape>, IShapeParent
	{
		/// <summary>
		/// One hop between two points on the parent line, drawn as a Bezier curve whose control
		/// points rise ARCHEIGHT (or twice that when Higher) above the line. Its Parent is always
		/// the NumberArcLine that owns it.
		/// </summary>
		private class NumberArc : Shape
		{
			/// <summary>
			/// Smallest allowed horizontal distance between an arc's start and finish. Start,
			/// Float, Increment/Decrement and grab moves all keep the finish at least this far from
			/// the start.
			/// </summary>
			public const float MINIMUMARC = 10;
			private const float ARCHEIGHT = 10;
			/// <summary>
			/// True once Float lands the finish exactly on the requested X, or after Load,
			/// increment, decrement or copy. Complete and CompleteRetrospective reject the arc
			/// while this is false.
			/// </summary>
			private bool m_Valid;

			#region Overrides

			public override void Diagnostic(StringBuilder output)
			{
				output.Append("From: ");
				output.Append(" - ");
				output.AppendLine();
			}

			/// <summary>
			/// Prompts fall into three states: the arc still being created, a complete arc without
			/// the caret, and a complete arc being typed in. In the last state, the choice between
			/// the "enter" and "stop typing" prompts depends on whether the caret is in the finish
			/// fragment of the last arc in insertion order.
			/// </summary>
			public override List<Prompt> GetPrompts()
			{
				List<Prompt> retVal = new List<Prompt>();

				if (IsProtected(ProtectOptions.Protect))
				{
					retVal.Add(new Prompt(ShapeVerbs.Choose, "ShapeProtected"));
				}

				if (Status != StatusValues.Complete)
				{
					retVal.Add(new Prompt(ShapeVerbs.Choose, "NumberArcLine_EndArc", "NumberArcLine_EndArc"));

					if (!Globals.Root.CurrentConfig.Pointer_User)
					{
						retVal.Add(new Prompt(ShapeVerbs.Choose, "NumberArcLine_IncDec", "NumberArcLine_IncDec"));
					}

					retVal.Add(new Prompt(ShapeVerbs.Choose, "NumberArcLine_CancelArc", "NumberArcLine_CancelArc"));
				}
				else if (!HasCaret)
				{
					if (Globals.Root.CurrentConfig.Pointer_User)
					{
						if (!IsProtected(ProtectOptions.Text))
						{
							retVal.Add(new Prompt(ShapeVerbs.Info, "Prompts_NumberArcLine_StartTyping_Pointer", "Return"));
						}

						if (!IsProtected(ProtectOptions.Protect))
						{
							retVal.Add(new Prompt(ShapeVerbs.Info, "Prompts_NumberArcLine_DeleteArc_Pointer", "Verb_64_Delete"));
						}

						retVal.Add(new Prompt(ShapeVerbs.Info, "Prompts_NumberArcLine_Tab_Pointer", "Prompts_Tab_Keys"));
					}
					else
					{
						if (!IsProtected(ProtectOptions.Text))
						{
							retVal.Add(new Prompt(ShapeVerbs.Choose, "NumberArcLine_StartTyping", "NumberArcLine_StartTyping"));
						}

						if (!IsProtected(ProtectOptions.Protect))
						{
							retVal.Add(new Prompt(ShapeVerbs.Choose, "NumberArcLine_DeleteArc", "NumberArcLine_DeleteArc"));
						}

						retVal.Add(new Prompt(ShapeVerbs.Choose, "NumberArcLine_Tab", "NumberArcLine_Tab"));
					}

					if (Globals.Root.CurrentConfig.Keyboard_User)
					{
						retVal.Add(new Prompt(ShapeVerbs.Choose, "NumberArcLine_NewArc_Keyboard", "NumberArcLine_NewArc"));
					}
					else
					{
						retVal.Add(new Prompt(ShapeVerbs.Choose, "NumberArcLine_NewArc_Mouse", "NumberArcLine_NewArc"));
					}
				}
				else
				{
					retVal.Add(new Prompt(ShapeVerbs.Choose, "NumberArcLine_TypeMove", "NumberArcLine_TypeMove"));

					// Fragment 2 is the finish label. Anywhere else, or on an arc that is not the
					// last one added, Return still has another fragment to move to.
					if (Shape.Caret.FragmentIndex < 2 ||
						Line.m_Arcs.IndexOf(this) < Line.m_Arcs.Count - 1)
					{
						if (Globals.Root.CurrentConfig.Pointer_User)
						{
							retVal.Add(new Prompt(ShapeVerbs.Choose, "NumberArcLine_TypeEnter", "back"));
						}
						else
						{
							retVal.Add(new Prompt(ShapeVerbs.Choose, "NumberArcLine_TypeEnter_Pointer", "NumberArcLine_TypeMove"));
						}
					}
					else
					{
						if (Globals.Root.CurrentConfig.Pointer_User)
						{
							retVal.Add(new Prompt(ShapeVerbs.Choose, "NumberArcLine_StopTyping", "back"));
						}
						else
						{
							retVal.Add(new Prompt(ShapeVerbs.Choose, "NumberArcLine_StopTyping_Pointer", "NumberArcLine_StopTyping"));
						}
					}
				}

				return retVal;
			}


			#region Drawing

			private LineStyleC LineStyle
			{
				get
				{
					return ((NumberArcLine)Parent).LineStyle;
				}
			}

			protected override void PrepareDraw(DrawResources resources)
			{
				base.PrepareDraw(resources);
				DefaultPrepareDrawForText(resources);

				float thickness = LineStyle.Width;

				// In wireframe mode the stroke is one device pixel wide: 25.4 divided by the DPI
				// gives millimetres per pixel, which is then divided by the view scale.
				if (Lined.WireFrame) thickness = 25.4f / resources.Graphics.DpiX / resources.Scale;

				resources.MainPen = resources.Graphics.CreateStroke(LineStyle.Colour, thickness, resources.EdgeAlpha);
				resources.MainPen.MiterLimit = 2;
			}

			protected override void PrepareHighlight(DrawResources resources)
			{
				base.PrepareHighlight(resources);

				float thickness = LineStyle.Width;

				resources.MainPen = resources.Graphics.CreateStroke(CurrentHighlightColour,
					thickness + resources.HIGHLIGHTEXTRAWIDTH);
				resources.MainPen.LineJoin = System.Drawing.Drawing2D.LineJoin.Round;
				resources.MainPen.MiterLimit = 2;

				if (HasCaret)
				{
					resources.TextBoundsPen = resources.Graphics.CreateStroke(CurrentHighlightColour, 1.2f);
				}
			}

			/// <summary>
			/// When the arc is not valid, the curve's second control point is the arc's centre and
			/// its end point is lifted by the offset, so the curve does not come back down to the
			/// line. A valid arc uses both raised vertices as control points and ends on the finish
			/// vertex.
			/// </summary>
			protected override void InternalDraw(Canvas gr, DrawResources resources)
			{
				if (resources.MainPen != null)
				{
					// Negative Y is upwards. For example, a Higher arc gets an offset of (0, -20),
					// a normal one (0, -10).
					SizeF offset = new SizeF(0, -ARCHEIGHT * (Higher ? 2 : 1));

					if (!m_Valid)
					{
						gr.DrawBezier(Vertices[0], Vertices[0] + offset, Centre + offset, Vertices[1]+ offset, resources.MainPen);
					}
					else
					{
						gr.DrawBezier(Vertices[0], Vertices[0] + offset, Vertices[1] + offset, Vertices[1], resources.MainPen);
					}
				}

				if (resources.TextBoundsPen != null)
				{
					// Outlines the fragment holding the caret. TextBoundsPen is created only while
					// this arc has the caret.
					gr.Rectangle(Shape.Caret.Fragment.Bounds, resources.TextBoundsPen, null);
				}
			}

			/// <summary>
			/// Only the allowed fragments are drawn, so in numbers mode only the middle label
			/// shows. The caret is a thin rectangle drawn while the blink state is on and this view
			/// has focus.
			/// </summary>
			protected override void DrawLabel(Canvas gr, DrawResources resources)
			{
				CustomText.EnsureFont(resources.CoordScale);

				if (HasSelection)
				{
					if (resources.Buffer == InvalidationBuffer.Base || resources.Buffer == InvalidationBuffer.Current)
					{
						Text?.DrawTextSelection(gr, resources);
					}
				}

				if (resources.TextBrush != null)
				{
					foreach (var fragment in CustomText.AllowedFragments())
					{
						gr.DrawString(fragment.Text, Text.FragmentFont(fragment, resources.CoordScale), resources.TextBrush,
							fragment.Bounds, GraphicsUtilities.StringFormatFindCharacter);
					}

					if (this == CaretShape && TextEngine.g_CaretAnimateState && resources.ViewIsFocal)
					{
						gr.Rectangle(new RectangleF(Shape.Caret.Location.X - 0.25f, Shape.Caret.Location.Y, .7f,
							Shape.Caret.LineHeight), null, gr.BlackBrush);											// Draw the carret
					}
				}
			}

			#endregion

			/// <summary>
			/// Space is claimed as an editing key so that it reaches CombinedKey below, which uses
			/// it to start a new arc or to move to the next label.
			/// </summary>
			public override bool CombinedKeyCouldEdit(Keys key, char ch)
			{
				if ((key & Keys.KeyCode) == Keys.Space)
				{
					return true;
				}
				else
				{
					return base.CombinedKeyCouldEdit(key, ch);
				}
			}

			public override VerbResult CombinedKey(Keys key, char ch, Page page, bool simulated, EditableView fromView)
			{
				// Escape on a selected arc that is not being typed in selects the whole line
				// instead.
				if (key == Keys.Escape)
				{
					if (CaretShape == null && page.IsShapeSelected(this))
					{
						page.SelectOnly((Shape)Line);
						return VerbResult.Continuing;
					}
				}
				else if (key == Keys.Tab ||
						 key == (Keys.Tab | Keys.Shift))
				{
					if (page.IsShapeSelected(this) && !page.MovingSelection)
					{
						// Move between arcs
						if (HasCaret)
						{
							Text.CaretMoveLine(key == (Keys.Tab | Keys.Shift) ? -1 : 1, false);
							return VerbResult.Continuing;
						}
						else
						{
							// Without a caret, Tab walks the arcs in left-to-right order. Stepping
							// past either end selects the line itself.
							int delta = (key == Keys.Tab) ? 1 : -1;
							var list = Line.ArcsInSequence;
							int index = list.IndexOf(this) + delta;
							if (index >= 0 && index < list.Count)
							{
								page.SelectOnly(list[index]);
							}
							else
							{
								page.SelectOnly((Shape)Line);
							}

							return VerbResult.Continuing;
						}
					}
				}
				else if (key == Keys.Return)
				{
					// Return works only on a finished, valid arc. With the caret, it moves to the
					// next fragment, and it drops the caret when no fragment or arc follows.
					if (m_Valid &&
						Status == StatusValues.Complete)
					{
						if (HasCaret)
						{
							if (Text.CaretMoveLine(1, false))
							{
								return VerbResult.Continuing;
							}
							else
							{
								// Finish off
								CaretLose();
							}
						}
						else
						{
							// Looks for an arc whose finish X matches this arc's start X within
							// 0.05. If that arc's finish label is still empty, typing starts there
							// first, because that label is also the shared start value of this
							// arc.
							var previous = Line.m_Arcs.Cast<NumberArc>().Select(other => new { Other = other, A = other }).
								Select(a => a.A).
								FirstOrDefault(A => Math.Abs(A.Vertices[1].X - Vertices[0].X) < 0.05f);

							if (previous != null && LastTextAllowedIndex == 2 && string.IsNullOrEmpty(previous.Text[2].Text))
							{
								previous.CaretGain(LastTextAllowedIndex, true);
							}
							else
							{
								CaretGain();
							}
						}

						Parent.NotifyIndirectChange(this, ChangeAffects.UpdatePrompts);
						return Shape.VerbResult.Continuing;
					}
				}
				else if (key == Keys.Space)
				{
					// Space on a complete arc without a caret, or with the caret on the finish
					// label, acts like a double click on the line. Otherwise it advances the caret
					// one fragment.
					if (Status == StatusValues.Unused)
					{
						return VerbResult.Unexpected;
					}
					else if (!HasCaret || Shape.Caret.FragmentIndex == 2)
					{
						if (Status == StatusValues.Complete)
						{
							Line.DoDoubleClick(fromView, simulated ? ClickPosition.Sources.Keyboard : ClickPosition.Sources.VerbButton);
							fromView.ActionUsingKeyboard = !simulated;
							return VerbResult.Continuing;
						}
					}
					
					if (HasCaret)
					{
						Text.CaretMoveLine(1, false);
					}
					return VerbResult.Continuing;
				}
				else if (key == (Keys.Space | Keys.Control))
				{
					return Line.CombinedKey(key, ch, page, simulated, fromView);
				}
				else if (key == (Keys.Back | Keys.Control))
				{
					// After this action the key still falls through to the caret check below.
					Globals.Root.PerformAction(Functions.Verb.Find(Status == StatusValues.Complete ? Functions.Codes.FindPrevious : Functions.Codes.NewScene), ClickPosition.Sources.Irrelevant);
				}

				// Otherwise do text editing if the caret is present
				if (!HasCaret)
				{
					return VerbResult.Unexpected;
				}

				// The base handler runs first; its result is returned only when the character is
				// neither a backspace nor printable.
				VerbResult retVal = base.CombinedKey(key, ch, page, simulated, fromView);

				// Character 8 is backspace and deletes the character before the caret. Other
				// printable characters except carriage return are inserted at the caret.
				if (ch == (char)8)
				{
					return Text.TextTypeDelete(false);
				}
				else if (ch != '\r' && ch >= ' ')
				{
					return Text.TextType(ch.ToString());
				}

				return retVal;
			}

			internal Fragment GetFragment(int intIndex)
			{
				return Text[intIndex];
			}

			/// <summary>
			/// Does nothing if this arc already has the caret. The caret goes to the end of the
			/// last allowed fragment that has text. When every fragment is empty, it goes to the
			/// first allowed fragment. The GrabSpots notification matters because arcs and the line
			/// hide their grab handles while any arc of the line has the caret.
			/// </summary>
			public override void CaretGain()
			{
				if (CaretShape == this)
				{
					return;
				}

				CaretDestroy();
				TextEngine.g_CaretAnimateState = true;
				Shape.Caret.LineHeight = 0;

				// Caret goes after highest text always
				Fragment fragment = CustomText.AllowedFragments().LastOrDefault(x => !string.IsNullOrEmpty(x.Text)) ?? Text[FirstTextAllowedIndex];

				CaretShape = this;
				SetCaretLocation(new TextLocation(fragment, fragment.Text.Length, this), true);
				Parent?.NotifyIndirectChange(this, ChangeAffects.GrabSpots);
				Globals.Notify(Globals.Notifications.KeyApplicableChanged);
			}

			/// <summary>
			/// Puts the caret at the end of the given fragment. With caretCanBeAtStart, fragment 0
			/// gets offset 0 instead. It also makes this arc the only selection.
			/// </summary>
			public void CaretGain(int index, bool caretCanBeAtStart = false)
			{
				if (CaretShape != this)
				{
					CaretDestroy();
				}

				Fragment fragment = GetFragment(index);
				CaretShape = this;

				int newIndex = fragment.Text.Length;
				if (index == 0 & caretCanBeAtStart)
				{
					newIndex = 0;
				}

				SetCaretLocation(new TextLocation(fragment, newIndex, this), true);
				FindPage()?.SelectOnly(this);
				Globals.Notify(Globals.Notifications.KeyApplicableChanged);
			}

			/// <summary>
			/// Ignored unless this arc holds the caret. The line is told to refresh its grab spots,
			/// which were hidden while typing.
			/// </summary>
			public override void CaretLose(bool doGlobalNotify = true)
			{
				if (CaretShape != this)
				{
					return;
				}

				base.CaretLose(doGlobalNotify);

				Parent.NotifyIndirectChange(Line, ChangeAffects.GrabSpots);
				Globals.Notify(Globals.Notifications.KeyApplicableChanged);
			}

			/// <summary>
			/// Lowest editable fragment. In numbers mode only the middle label (1) can be edited.
			/// Otherwise fragment 0 is skipped when some arc already finishes at this arc's start,
			/// within 0.05, since that arc's finish label covers the same point.
			/// </summary>
			private int FirstTextAllowedIndex
			{
				get
				{
					if (Line.UsingNumbers)
					{
						return 1;
					}

					var adjoins = Line.m_Arcs.Cast<NumberArcLine.NumberArc>().Select(other => new { Other = other, A = other }).
						Select(a => a.A).
						Any(A => Math.Abs(A.Vertices[1].X - Vertices[0].X) < 0.05f);
					if (adjoins)
					{
						return 1;
					}
					return 0;
				}
			}

			/// <summary>
			/// Highest editable fragment: 1 in numbers mode, otherwise the finish label 2.
			/// </summary>
			private int LastTextAllowedIndex
			{
				get
				{
					if (Line.UsingNumbers)
					{
						return 1;
					}
					return 2;
				}
			}

			/// <summary>
			/// Fragment bounds are kept directly in page coordinates, so both text transforms are
			/// identities.
			/// </summary>
			protected override void SetTextTransforms()
			{
				m_TextToPageTransform = new System.Drawing.Drawing2D.Matrix();
				m_PageToTextTransform = new System.Drawing.Drawing2D.Matrix();
			}

			/// <summary>
			/// Text selection across fragments is not supported on arcs; calling this throws.
			/// </summary>
			internal override void SelectTextTo(TextLocation location)
			{
				throw new InvalidOperationException();
			}

			public override bool IsKeyApplicable(Keys key)
			{
				if (key == Keys.Left || key == Keys.Right)
				{
					return HasCaret;
				}

				return base.IsKeyApplicable(key);
			}

			public override Shape.SnapModes SnapNext(SnapModes requested)
			{
				return SnapModes.Shape;
			}

			#endregion

			/// <summary>
			/// Writes the base data, the vertices, then for each of the three fragments its text
			/// and bounds. Load reads them back in the same order.
			/// </summary>
			public override void Save(DataWriter writer)
			{
				base.Save(writer);

				writer.Write(Vertices);
				foreach (var fragment in Text.Fragments)
				{
					writer.WriteBufferedString(fragment.Text);
					writer.Write(fragment.Bounds);
				}
			}

			public override void Load(DataReader reader)
			{
				base.Load(reader);

				// Arcs are loaded as valid, so Complete and the increment verbs accept them
				// without a new Float.
				Vertices = reader.ReadListPoints().ToArray();

				CreateText();
				for (int i = 0; i <= 2; ++i)
				{
					Text[i].Text = reader.ReadBufferedString();
					Text[i].Bounds = reader.ReadRectangleF();
				}

				m_Valid = true;
			}

			public override void CopyFrom(Datum other, CopyDepth depth, Mapping mapID)
			{
				base.CopyFrom(other, depth, mapID);

				// Casts with as, so other must be a NumberArc. Text is created here only when the
				// source has text and this arc does not yet.
				var that = other as NumberArc;
				Vertices[0] = that.Vertices[0];
				Vertices[1] = that.Vertices[1];
				m_Valid = that.m_Valid;
				Higher = that.Higher;

				if (CustomText == null &&
					that.CustomText != null)
				{
					CreateText();
				}

				CustomText?.CopyFrom(that.CustomText);
			}
			
			#region Easier floating API

			public override Shapes ShapeCode
			{
				get
				{
					return Shapes.NumberArc;
				}
			}

			public override GeneralFlags Flags
			{
				get
				{
					return GeneralFlags.DisallowResetToolAfterCreation | GeneralFlags.PromptExistingAsNew | GeneralFlags.NoEmptyLabelMessage | GeneralFlags.NotWithinContainer;
				}
			}

			public override AllowedActions Allows
			{
				get
				{
					return AllowedActions.Typing | AllowedActions.Delete;
				}
			}

			/// <summary>
			/// Midpoint of the two vertices. The invalid-arc curve uses it as a control point, so
			/// it sits on the line rather than at the arc's peak.
			/// </summary>
			public override PointF Centre
			{
				get
				{
					return Geometry.MidPoint(Vertices[0], Vertices[1]);
				}
			}

			public override LabelModes LabelMode
			{
				get
				{
					return LabelModes.IntrinsicOnly;
				}
			}

			public override LabelPositions LabelPosition
			{
				get
				{
					return LabelPositions.TextShape;
				}
			}

			public override bool AllowVerbWhenComplete(Functions.Codes code)
			{
				if (code == Functions.Codes.Increment ||
					code == Functions.Codes.Decrement)
				{
					return true;
				}
				return base.AllowVerbWhenComplete(code);
			}

			private NumberArcLine Line
			{
				get
				{
					return (NumberArcLine)Parent;
				}
			}

			/// <summary>
			/// Holds the two vertices of the curve
			/// </summary>
			internal PointF[] Vertices = new PointF[(int)Ends.Cardinality];

			/// <summary>
			/// -1 when the arc runs right to left, otherwise 1. Caret movement and
			/// increment/decrement multiply by it so that they follow the arc's direction on
			/// screen.
			/// </summary>
			private int Sign
			{
				get
				{
					return Vertices[1].X < Vertices[0].X ? -1 : 1;
				}
			}

			#region Text

			public override void CreateText()
			{
				if (Text == null)
				{
					Text = new NumberArcTextEngine(this);
				}
			}

			/// <summary>
			/// Text is always created as a NumberArcTextEngine by CreateText, so this cast holds
			/// once text exists.
			/// </summary>
			private NumberArcTextEngine CustomText
			{
				get
				{
					return (NumberArcTextEngine)Text;
				}
			}

			/// <summary>
			/// Text engine with exactly three single-line fragments, indexed 0 to 2: the start
			/// label under the first vertex, the label above the middle, and the finish label under
			/// the second vertex. It does no line wrapping; FormatText measures each fragment and
			/// PlaceFragment positions it.
			/// </summary>
			private class NumberArcTextEngine : SimpleTextEngine
			{
				private NumberArc Arc
				{
					get
					{
						return (NumberArc)Parent;
					}
				}

				public NumberArcTextEngine(Shape s) : base(s)
				{
					// Every method of this engine indexes fragments 0 to 2 directly, so this list
					// must always hold exactly three entries.
					m_Fragments = new List<Fragment>();
					for (int i = 0; i <= 2; ++i)
					{
						m_Fragments.Add(new Fragment { Index = i, HardBreak = true, Text = "" });
					}
				}

				protected override void CheckTextVerticalPositions(bool verticalAlignChanged, float extraLineSpace = 0)
				{
					throw new InvalidOperationException();
				}

				public override void ClearFormatInfo()
				{
				}

				/// <summary>
				/// Moves the caret by delta fragments within the allowed range. Moving forward
				/// lands at the start of the new fragment; moving back lands at its end. Outside
				/// the range, the caret jumps to the neighbouring arc in left-to-right order, with
				/// the direction multiplied by this arc's Sign. It returns false only when there is
				/// no such arc, or when moving the selection.
				/// </summary>
				public override bool CaretMoveLine(int delta, bool moveSelection)
				{
					if (moveSelection)
					{
						return false;
					}

					int index = Shape.Caret.FragmentIndex + delta;
					if (index >= Arc.FirstTextAllowedIndex && 
						index <= Arc.LastTextAllowedIndex)
					{
						Fragment f = m_Fragments[index];
						Parent.SetCaretLocation(new TextLocation(f, delta < 0 ? f.Text.Length : 0, Parent), true);
						Parent.Parent.NotifyIndirectChange(Parent, ChangeAffects.UpdatePrompts);
					}
					else
					{
						var list = Arc.Line.ArcsInSequence;
						// For a right-to-left arc, fragment 2 is on the left, so moving forward
						// past it goes to the arc on the left. Example: delta 1 and Sign -1 give
						// sequence step -1.
						delta *= Arc.Sign;

						index = list.IndexOf(Arc) + delta;
						if (index < 0 || index >= list.Count)
						{
							return false;
						}
						
						var other = list[index];
						// The target arc is entered at its last fragment when moving against its
						// own direction, and at its first when moving with it. Example: delta -1
						// into a forward arc gives -1, so the caret lands on its last allowed
						// fragment.
						other.CaretGain(delta * other.Sign < 0 ? other.LastTextAllowedIndex : other.FirstTextAllowedIndex,
							true);
					}

					return true;
				}

				/// <summary>
				/// Positions a fragment from its measured size. Fragments 0 and 2 are centred under
				/// their vertices, 2 units below the line. Fragment 1 is centred over the midpoint,
				/// with its bottom edge 2 units below the curve's control height (10 or 20 above
				/// the line). It always returns false.
				/// </summary>
				internal override bool PlaceFragment(Fragment newFragment)
				{
					PointF[] verts = Arc.Vertices;

					switch (newFragment.Index)
					{
						case 0:
							newFragment.Bounds.X = verts[0].X - newFragment.Bounds.Width / 2;
							newFragment.Bounds.Y = verts[0].Y + 2;
							break;
						case 1:
							newFragment.Bounds.X = (verts[0].X + verts[1].X) / 2 - newFragment.Bounds.Width / 2;
							newFragment.Bounds.Y = verts[0].Y - ARCHEIGHT * (Arc.Higher ? 2 : 1) + 2 - newFragment.Bounds.Height;
							break;
						case 2:
							newFragment.Bounds.X = verts[1].X - newFragment.Bounds.Width / 2;
							newFragment.Bounds.Y = verts[1].Y + 2;
							break;
					}

					return false;
				}

				/// <summary>
				/// Re-measures fragments from fromFragmentIndex through 2 and keeps StartOffset
				/// cumulative. For example, texts "3", "" and "12" get offsets 0, 1 and 1. Sizes
				/// are at least 5 by 5, so empty fragments can still be clicked and outlined.
				/// </summary>
				public override void FormatText(int fromFragmentIndex = 0)
				{
					EnsureFont();

					int start = m_Fragments[fromFragmentIndex].StartOffset;

					for (int i = fromFragmentIndex; i <= 2; ++i)
					{
						Fragment f = m_Fragments[i];

						SizeF size = Canvas.MeasurementInstance.MeasureString(f.Text, m_Font, 1000,  null);
						f.Bounds.Width = System.Math.Max(size.Width, 5);
						f.Bounds.Height = System.Math.Max(size.Height, 5);
						f.StartOffset = start;
						start += f.Text.Length;

						PlaceFragment(m_Fragments[i]);
					}

					// Clears the arc's cached bounds so they are recalculated with the new
					// fragment sizes.
					Arc.m_Bounds = RectangleF.Empty;
				}

				public IEnumerable<Fragment> AllowedFragments()
				{
					for (int i = Arc.FirstTextAllowedIndex; i <= Arc.LastTextAllowedIndex; ++i)
					{
						yield return m_Fragments[i];
					}
				}

				public void CopyFrom(NumberArcTextEngine other)
				{
					if (other == null) return;

					for (int i = 0; i <= 2; ++i)
					{
						m_Fragments[i].Text = other.m_Fragments[i].Text;
						m_Fragments[i].Bounds = other.m_Fragments[i].Bounds;
					}
				}

				/// <summary>
				/// Backwards deletion removes the character before the caret, forwards the one
				/// after it. When the caret sits at the edge of the fragment, nothing changes and
				/// Unchanged is returned; deletion never joins fragments.
				/// </summary>
				public override VerbResult TextTypeDelete(bool forwards)
				{
					int index = Shape.Caret.CharacterOffset + (forwards ? 0 : -1);
					if (index < 0 || index >= Shape.Caret.Fragment.Text.Length)
					{
						return VerbResult.Unchanged;
					}
					else
					{
						Shape.Caret.Fragment.Text = Shape.Caret.Fragment.Text.Remove(index, 1);

						FormatText(Shape.Caret.Fragment.Index);
						Parent.SetCaretLocation(new TextLocation(Shape.Caret.Fragment, index, Parent), true);
						return VerbResult.Continuing;
					}
				}

				public override VerbResult TextType(string text)
				{
					// Labels are single-line, so line breaks are stripped. Input that was only
					// line breaks returns Unchanged.
					text = text.Replace("\r", "").Replace("\n", "");
					if (string.IsNullOrEmpty(text))
					{
						return VerbResult.Unchanged;
					}

					int index = Shape.Caret.CharacterOffset;
					Shape.Caret.Fragment.Text = Shape.Caret.Fragment.Text.Insert(index, text);

					FormatText(Shape.Caret.FragmentIndex);
					Parent.SetCaretLocation(new TextLocation(Shape.Caret.Fragment, index + text.Length, Parent), true);
					Arc.DiscardBounds();

					return VerbResult.Continuing;
				}

				/// <summary>
				/// Moving past either end of the current fragment moves to the adjacent fragment
				/// instead. The Sign factor makes Left and Right follow screen direction on
				/// right-to-left arcs.
				/// </summary>
				public override void CaretMove(int delta, bool moveSelection)
				{
					if (moveSelection)
					{
						return;
					}

					int current = Shape.Caret.CharacterOffset;
					int target = current + delta;

					if (target < 0 || target > Shape.Caret.Fragment.Text.Length)
					{
						CaretMoveLine(delta * ((NumberArcLine.NumberArc)Parent).Sign, false);
					}
					else
					{
						Parent.SetCaretLocation(new TextLocation(Shape.Caret.Fragment, target, Parent), true);
					}
				}

				public override void CaretHomeEnd(int direction, bool moveSelection)
				{
					if (moveSelection)
					{
						return;
					}

					Parent.SetCaretLocation(new TextLocation(Shape.Caret.Fragment,
						direction < 0 ? 0 : Shape.Caret.Fragment.Text.Length, Parent), true);
				}
			}
			#endregion
			
			/// <summary>
			/// The finish starts MINIMUMARC from the start, to the left when the line is set
			/// backwards. Float then moves it to follow the pointer.
			/// </summary>
			public override VerbResult Start(ClickPosition position)
			{
				Vertices[(int)Ends.Start] = position.Snapped;
				Vertices[(int)Ends.Finish] = new PointF(Vertices[(int)Ends.Start].X + MINIMUMARC * (Line.Backwards ? -1 : 1), Vertices[(int)Ends.Start].Y);
				TextStyle = new TextStyleC();
				TextStyle.SetDefaults();
				TextStyle.Alignment = StringAlignment.Center;
				CreateText();
				Globals.Notify(Globals.Notifications.KeyApplicableChanged);
				return VerbResult.Continuing;
			}

			public override VerbResult Cancel(ClickPosition position)
			{
				Globals.Notify(Globals.Notifications.KeyApplicableChanged);
				return VerbResult.Destroyed;
			}

			/// <summary>
			/// Moves the finish toward the pointer X. The finish stays at least MINIMUMARC from the
			/// start and within the line's ends. For the first arc, the direction comes from the
			/// line's Backwards setting; for later arcs it comes from which side of the start the
			/// pointer is on.
			/// </summary>
			public override VerbResult Float(ClickPosition position)
			{
				bool backwards;

				if (!Line.m_Arcs.OfType<NumberArc>().Any())
				{
					backwards = Line.Backwards;
				}
				else
				{
					backwards = position.Exact.X < Vertices[(int)Ends.Start].X;
				}
				float x;
				if (Line.UsingNumbers)
				{
					x = Line.SnapXToTick(position.Exact.X);
				}
				else
				{
					x = position.Snapped.X;
				}
				if (backwards)
				{
					Vertices[(int)Ends.Finish].X = Math.Max(Math.Min(Vertices[(int)Ends.Start].X - MINIMUMARC, x), Line.Vertices[(int)Ends.Start].X);
				}
				else
				{
					Vertices[(int)Ends.Finish].X = Math.Min(Math.Max(Vertices[(int)Ends.Start].X + MINIMUMARC, x), Line.Vertices[(int)Ends.Finish].X);
				}

				// Valid only when clamping left X unchanged. Example: start 100, pointer at 105
				// gives a finish of 110 and an invalid arc; pointer at 130 gives 130 and a valid
				// arc.
				m_Valid = Vertices[(int)Ends.Finish].X == x;
				m_Bounds = RectangleF.Empty;

				return VerbResult.Continuing;
			}

			public override VerbResult Choose(ClickPosition position)
			{
				return Complete(position);
			}

			/// <summary>
			/// An arc whose finish was clamped is rejected rather than completed. Otherwise all
			/// three fragments are laid out and the arc becomes the selection.
			/// </summary>
			public override VerbResult Complete(ClickPosition position)
			{
				TextStyle.Alignment = StringAlignment.Center; // Reset the text style to something more reasonable!

				if (!m_Valid)
				{
					return VerbResult.Rejected;
				}
				Text.FormatText(0);
				FindPage()?.SelectOnly(this);
				Globals.Notify(Globals.Notifications.KeyApplicableChanged);
				return VerbResult.Completed;
			}

			public override VerbResult CompleteRetrospective()
			{
				if (!m_Valid)
				{
					return VerbResult.Rejected;
				}

				Text.FormatText(0);
				return VerbResult.Completed;
			}

			/// <summary>
			/// Arcs join the line's list only here, which is why ContentAdd on the line throws.
			/// Nesting heights are then recalculated because the new arc may cover or sit inside
			/// others.
			/// </summary>
			public override void OnConclude(Transaction transaction)
			{
				NumberArcLine p = (NumberArcLine)Parent;
				transaction.Edit(p);
				p.m_Arcs.Add(this);
				Line.RecalculateHigher();
			}

			/// <summary>
			/// A click on an allowed label puts the caret in that label. Clicks on disallowed
			/// labels or on the curve itself do nothing.
			/// </summary>
			public override VerbResult ClickExisting(ClickPosition position)
			{
				Sections section = HitTestSections(position.Exact);
				int index = section - Sections.Text0;
				if (section >= Sections.Text0)
				{
					if (index < FirstTextAllowedIndex || index > LastTextAllowedIndex)
					{
						return VerbResult.Unchanged;
					}

					CaretGain(index, false);
					return VerbResult.Continuing;
				}

				return VerbResult.Unchanged;
			}

			public override VerbResult OtherVerb(ClickPosition position, Functions.Codes code)
			{
				// The pad moves the finish 3 units per step; every other source moves it 1.
				int delta = position.Source == ClickPosition.Sources.Pad ? 3 : 1;

				switch (code)
				{
					case Functions.Codes.Increment:
						// When the step would break the minimum length or leave the line, or the
						// arc is not yet valid, the finish is reset to MINIMUMARC from the start
						// instead. Example: start 100, finish 200 and line end 200: incrementing
						// gives 201, which fails, so the finish becomes 110.
						if (EndValid(Vertices[(int)Ends.Finish].X + delta * Sign) && m_Valid)
						{
							Vertices[(int)Ends.Finish] += new SizeF(delta * Sign, 0);
							Text.FormatText(1);
						}
						else
						{
							Vertices[(int)Ends.Finish].X = Vertices[(int)Ends.Start].X + MINIMUMARC * Sign;
							m_Valid = true;
						}
						Line.RecalculateHigher();
						return VerbResult.Continuing;
					case Functions.Codes.Decrement:
						if (EndValid(Vertices[(int)Ends.Finish].X - delta * Sign) && m_Valid)
						{
							Vertices[(int)Ends.Finish] -= new SizeF(delta * Sign, 0);
							Text.FormatText(1);
						}
						else
						{
							Vertices[(int)Ends.Finish].X = Vertices[(int)Ends.Start].X + MINIMUMARC * Sign;
							m_Valid = true;
						}
						Line.RecalculateHigher();
						return VerbResult.Continuing;
					default:
						return base.OtherVerb(position, code);
				}
			}

			/// <summary>
			/// Checks a proposed finish X against the arc's current direction. It must be at least
			/// MINIMUMARC past the start and not beyond the line's end in that direction.
			/// </summary>
			private bool EndValid(float X)
			{
				if (Vertices[(int)Ends.Finish].X < Vertices[(int)Ends.Start].X)
				{
					return (X <= Vertices[(int)Ends.Start].X - MINIMUMARC &&
							X >= Line.Vertices[(int)Ends.Start].X);
				}
				else
				{
					return (X >= Vertices[(int)Ends.Start].X + MINIMUMARC &&
							X <= Line.Vertices[(int)Ends.Finish].X);
				}
			}

			public override void DoDoubleClick(EditableView view, ClickPosition.Sources source)
			{
				Line.DoDoubleClick(view, source);
			}

			public override string DoubleClickText()
			{
				return Line.DoubleClickText();
			}

			private bool m_Higher = false;
			/// <summary>
			/// Changing the height clears cached bounds, because LineBounds and the middle label
			/// depend on it.
			/// </summary>
			public bool Higher
			{
				get
				{
					return m_Higher;
				}
				set
				{
					if (m_Higher != value)
					{
						m_Bounds = RectangleF.Empty;
					}
					m_Higher = value;
				}
			}

			protected override RectangleF CalculateBounds()
			{
				return Geometry.UnionRectangles(new[] { CalculateTextBounds(false) }, LineBounds());
			}

			/// <summary>
			/// Rectangle spanning the two vertices horizontally and rising 10 or 20 units above the
			/// line. It serves both for bounds and for hit testing the curve.
			/// </summary>
			private RectangleF LineBounds()
			{
				float height = ARCHEIGHT * (m_Higher ? 2 : 1);
				if (Vertices[(int)Ends.Finish].X < Vertices[(int)Ends.Start].X)
				{
					return new RectangleF(Vertices[(int)Ends.Finish].X, Vertices[(int)Ends.Finish].Y - height,
						Vertices[(int)Ends.Start].X - Vertices[(int)Ends.Finish].X, height);
				}
				else
				{
					return new RectangleF(Vertices[(int)Ends.Start].X, Vertices[(int)Ends.Start].Y - height,
						Vertices[(int)Ends.Finish].X - Vertices[(int)Ends.Start].X, height);
				}
			}

			/// <summary>
			/// Adds half the line thickness and any shadow allowance to the base bounds, then
			/// extends them to cover every fragment that has text.
			/// </summary>
			public override RectangleF RefreshBounds(bool withShadow = false)
			{
				RectangleF retVal = base.RefreshBounds(withShadow);
				float thickness = LineStyle.Width;

				if (withShadow) thickness += GraphicsUtilities.SHADOWEXTRAWIDTH;

				if (thickness > 1)
				{
					retVal.Inflate(thickness / 2, thickness / 2);
				}

				if (withShadow)
				{
					retVal.Width += GraphicsUtilities.SHADOWXOFFSET + 1;
					retVal.Height += GraphicsUtilities.SHADOWXOFFSET + 1;
				}

				if (Text != null)
				{
					RectangleF textBounds = Geometry.UnionRectangles(
						from f in Text.Fragments
						where !string.IsNullOrEmpty(f.Text)
						select f.Bounds);

					Geometry.Extend(ref retVal, textBounds);
				}

				return retVal;
			}

			public override bool HitTestDetailed(PointF click, float scale, bool treatAsFilled)
			{
				return HitTestSections(click) != Sections.None;
			}

			/// <summary>
			/// Only the vertices are transformed. Fragments keep their measured sizes and are
			/// re-placed around the new vertices.
			/// </summary>
			public override void ApplyTransformation(Transformation transformation)
			{
				base.ApplyTransformation(transformation);
				transformation.TransformPoints(Vertices);

				foreach (var fragment in Text.Fragments)
				{
					CustomText.PlaceFragment(fragment);
				}

				m_Bounds = RectangleF.Empty;
			}

			/// <summary>
			/// Labels are tested before the curve, so a label overlapping the arc wins. All three
			/// fragments are tested; ClickExisting then filters out disallowed ones.
			/// </summary>
			public Sections HitTestSections(PointF click)
			{
				for (int i = 0; i < 3; ++i)
				{
					if (Text[i].Bounds.Contains(click))
					{
						return Sections.Text0 + i;
					}
				}

				if (LineBounds().Contains(click))
				{
					return Sections.Arc;
				}

				return Sections.None;
			}

			/// <summary>
			/// The moved vertex takes the start vertex's Y, so the arc stays horizontal.
			/// </summary>
			public void MoveVertex(int index, float X)
			{
				Vertices[index] = new PointF(X, Vertices[(int)Ends.Start].Y);
				m_Bounds = RectangleF.Empty;

				foreach (var fragment in Text.Fragments)
				{
					CustomText.PlaceFragment(fragment);
				}
			}

			public override List<Target> GenerateTargets(UserSocket floating)
			{
				return new List<Target>
				{
					new Target(this, Vertices[(int) Ends.Start], Target.Types.Vertex, floating,
						Target.Priorities.Vertex, (float) Math.PI / 2),
					new Target(this, Vertices[(int) Ends.Finish], Target.Types.Vertex, floating,
						Target.Priorities.Vertex, (float) Math.PI / 2)
				};
			}

			public float Left
			{
				get
				{
					return Math.Min(Vertices[(int)Ends.Start].X, Vertices[(int)Ends.Finish].X);
				}
			}

			public float Right
			{
				get
				{
					return Math.Max(Vertices[(int)Ends.Start].X, Vertices[(int)Ends.Finish].X);
				}
			}

			/// <summary>
			/// No grab handles while any arc of this line has the caret, so dragging does not
			/// interfere with typing.
			/// </summary>
			public override List<GrabSpot> GetGrabSpots(float scale)
			{
				if (Line.Arcs.Contains(CaretShape))
				{
					return null;
				}

				return new List<GrabSpot>
				{
					new GrabSpot(this, GrabTypes.SingleVertex, Vertices[(int) Ends.Start], 0),
					new GrabSpot(this, GrabTypes.SingleVertex, Vertices[(int) Ends.Finish], 1)
				};
			}

			/// <summary>
			/// Handle indices are reduced modulo 2 to a vertex index. A move that would break the
			/// minimum length, or push either vertex off the line, is ignored silently instead of
			/// clamped.
			/// </summary>
			protected internal override void DoGrabMove(GrabMovement move)
			{
				if (move.GrabType == GrabTypes.SingleVertex)
				{
					float newX = move.Current.Snapped.X;

					int index = move.ShapeIndex % 2;

					if (index == (int)Ends.Start)
					{
						if (Vertices[(int)Ends.Finish].X < Vertices[(int)Ends.Start].X)
						{
							if (newX < Vertices[(int)Ends.Finish].X + MINIMUMARC)
							{
								return;
							}
							if (newX > Line.Vertices[(int)Ends.Finish].X)
							{
								return;
							}
						}
						else
						{
							if (newX > Vertices[(int)Ends.Finish].X - MINIMUMARC)
							{
								return;
							}
							if (newX < Line.Vertices[(int)Ends.Start].X)
							{
								return;
							}
						}
					}
					else
					{
						if (!EndValid(newX))
						{
							return;
						}
					}

					MoveVertex(index, newX);

					m_Bounds = RectangleF.Empty;
					Line.RecalculateHigher();
				}
				else
				{
					base.DoGrabMove(move);
				}
			}

			public override bool StartGrabMove(GrabMovement grab)
			{
				grab.SnapMode = SnapModes.Shape;
				return base.StartGrabMove(grab);
			}
			#endregion
		}

		/// <summary>
		/// Hit-test results. Text0 to Text2 are consecutive, so a fragment index is its section
		/// minus Text0.
		/// </summary>
		internal enum Sections
		{
			None = 0,
			MainLine = 1,
			Arc = 2,
			Text0 = 3,
			Text1 = 4,
			Text2 = 5,
		}

		/// <summary>
		/// Arc currently being created. StartArc sets it and Spawn returns it.
		/// </summary>
		private NumberArc m_NewArc;

		/// <summary>
		/// Arcs in the order they were added. Code that needs left-to-right order uses
		/// ArcsInSequence instead.
		/// </summary>
		private List<Shape> m_Arcs = new List<Shape>();

		/// <summary>
		/// Side length of the backwards-direction arrow icon.
		/// </summary>
		private const float BACKWARDSSIZE = 8 * 1.5f;

		public NumberArcLine()
		{
			NoScrolling = true;
		}

		#region Easier floating API

		public override Shapes ShapeCode
		{
			get
			{
				return Shapes.NumberArcLine;
			}
		}

		public override AllowedActions Allows
		{
			get
			{
				return AllowedActions.TransformMove | AllowedActions.Typing | AllowedActions.Tidy | AllowedActions.Delete | AllowedActions.Copy;
			}
		}

		public override LabelModes LabelMode
		{
			get
			{
				return LabelModes.IntrinsicOnly;
			}
		}

		/// <summary>
		/// While the line itself is unfinished, only finish and cancel are offered. Afterwards, the
		/// Tab prompt needs existing arcs; before any arc exists, the prompt explains how to
		/// reverse the direction instead.
		/// </summary>
		public override List<Prompt> GetPrompts()
		{
			List<Prompt> retVal = new List<Prompt>();

			if (Status != StatusValues.Complete)
			{
				retVal.Add(new Prompt(ShapeVerbs.Complete, ShapeCode + "_Finish", ShapeCode + "_Finish"));
				retVal.Add(new Prompt(ShapeVerbs.Cancel, "CancelAll", "CancelAll"));
			}
			else
			{
				if (IsProtected(ProtectOptions.Protect))
				{
					retVal.Add(new Prompt(ShapeVerbs.Choose, "ShapeProtected"));
				}

				if (Globals.Root.CurrentConfig.Keyboard_User)
				{
					retVal.Add(new Prompt(ShapeVerbs.Choose, "NumberArcLine_NewArc_Keyboard", "NumberArcLine_NewArc"));
				}
				else
				{
					retVal.Add(new Prompt(ShapeVerbs.Choose, "NumberArcLine_NewArc_Mouse", "NumberArcLine_NewArc"));
				}

				if (m_Arcs.Count > 0)
				{
					if (Globals.Root.CurrentConfig.Pointer_User)
					{
						retVal.Add(new Prompt(ShapeVerbs.Info, "Prompts_NumberArcLine_Tab_Pointer", "Prompts_Tab_Keys"));
					}
					else
					{
						retVal.Add(new Prompt(ShapeVerbs.Choose, "NumberArcLine_Tab", "NumberArcLine_Tab"));
					}
				}
				else
				{
					if (Globals.Root.CurrentConfig.Pointer_User)
					{
						retVal.Add(new Prompt(ShapeVerbs.Info, "Prompts_NumberArcLine_Backwards_Palette", "NumberArcLineBackwards"));
					}
					else
					{
						retVal.Add(new Prompt(ShapeVerbs.Info, "Prompts_NumberArcLine_Backwards_Key")); 
					}
				}
			}

			return retVal;
		}

		public override GeneralFlags Flags
		{
			get
			{
				return base.Flags | GeneralFlags.PromptExistingAsNew;
			}
		}

		/// <summary>
		/// Once both line vertices are placed, further clicks are treated as clicks on the existing
		/// shape.
		/// </summary>
		public override VerbResult Choose(ClickPosition position)
		{
			if (m_DefinedVertices == (int)Ends.Cardinality)
			{
				return ClickExisting(position);
			}
			return base.Choose(position);
		}

		/// <summary>
		/// The verb button opens the line's properties; every other source starts a new arc.
		/// </summary>
		public override void DoDoubleClick(EditableView view, ClickPosition.Sources source)
		{
			if (source == ClickPosition.Sources.VerbButton)
			{
				OpenSettings(view);
			}
			else
			{
				StartArc(view, source);
			}
		}

		private void OpenSettings(EditableView view)
		{
			Parent.NotifyIndirectChange(this, ChangeAffects.RepaintNeeded);

			Globals.Root.DisplayShapeProperties(this, (bool success, Transaction tx) =>
			{
				if (success)
				{
					Status = StatusValues.Moved;
				}
				else
				{
					Parent.NotifyIndirectChange(this, ChangeAffects.RepaintNeeded);
				}
			}, view);
		}

		/// <summary>
		/// Stored as the sign of StartDirection: a negative value means arcs run right to left.
		/// </summary>
		private bool Backwards
		{
			get
			{
				return StartDirection < 0;
			}
			set
			{
				StartDirection = value ? -1 : 1;
			}
		}

		/// <summary>
		/// Builds a new arc at the cursor position, placed on the line's Y. It does nothing if the
		/// chosen X falls outside the line. The new arc's protection is the bitwise AND of the
		/// line's protection and its own.
		/// </summary>
		private void StartArc(EditableView view, ClickPosition.Sources source)
		{
			view.ActionUsingKeyboard = source != ClickPosition.Sources.VerbButton;
			PointF pos = view.ClientToData(view.CursorPositionLocalAction);

			pos.X = DecideArcStartX(pos.X, source);
			pos.Y = Vertices[(int)Ends.Start].Y;

			CaretDestroy();

			if (pos.X < Vertices[(int) Ends.Start].X ||
				pos.X > Vertices[(int) Ends.Finish].X)
			{
				return;
			}

			m_NewArc = new NumberArc {Parent = this, Status = StatusValues.Creating};
			ClickPosition p = new ClickPosition(pos, view.CurrentPage, view.Zoom, SnapModes.Off, SnapModes.Off, view, source)
			{
				Exact = pos,
				Snapped = new PointF(pos.X, Vertices[(int) Ends.Start].Y)
			};
			view.StartNewShape(m_NewArc, p);

			m_NewArc.Protect = Protect & m_NewArc.Protect;

			// Keyboard users cannot drag, so the arc is floated 10 units at once and the mouse
			// cursor is moved to its finish.
			if (Globals.Root.CurrentConfig.AccessMethod == Config.AccessMethods.Keyboard)
			{
				float next = pos.X + 10 * (Backwards ? -1 : 1);
				if (next >= Vertices[(int)Ends.Start].X && next < Vertices[(int)Ends.Finish].X)
				{
					pos.X = next;
					p.Exact = pos;
					p.Snapped = pos;
					m_NewArc.Float(p);
					((EditableView)p.View).MoveCursor(p.View.PointToScreen(Geometry.ToPoint(p.View.DataToClient(pos))));
				}
			}
		}

		/// <summary>
		/// Picks the X where a new arc starts. The first arc starts at InitialStep's interval, at a
		/// line end, or at the tick nearest the finish for backwards lines. For later arcs, the pad
		/// chains from the last added arc's finish; otherwise the click snaps to the nearest arc
		/// end within 4 units, or to a tick in numbers mode.
		/// </summary>
		private float DecideArcStartX(float X, ClickPosition.Sources source)
		{
			if (m_Arcs.Count == 0 && InitialStep != Int32.MaxValue)
			{
				if (UsingNumbers)
				{
					if (InitialStep != Int32.MinValue)
					{
						return IntervalLocation(InitialStep);
					}
					else
					{
						if (Backwards)
						{
							return SnapXToTick(Vertices[(int) Ends.Finish].X);
						}
						else
						{
							return IntervalLocation(0);
						}
					}
				}
				else
				{
					return Vertices[Backwards ? (int) Ends.Finish : (int) Ends.Start].X;
				}
			}
			else
			{
				if (source == ClickPosition.Sources.Pad && m_Arcs.Count > 0)
				{
					return m_Arcs.OfType<NumberArc>().Last().Vertices[(int)Ends.Finish].X;
				}
				else
				{
					// Orders arcs by the distance from X to their nearer endpoint. Example: ends
					// at 50 and 80 with X at 78 pick 80; since the gap is 2, which is under 4, the
					// arc starts at 80.
					var inOrder = from a in m_Arcs.Cast<NumberArc>() orderby Math.Min(Math.Abs(a.Vertices[(int) Ends.Start].X - X), Math.Abs(a.Vertices[(int) Ends.Finish].X - X)) select a;
					var arc = inOrder.FirstOrDefault();
					if (arc != null)
					{
						var match =
							Math.Abs(arc.Vertices[(int) Ends.Start].X - X) < Math.Abs(arc.Vertices[(int) Ends.Finish].X - X)
								? arc.Vertices[(int) Ends.Start]
								: arc.Vertices[(int) Ends.Finish];
						if (Math.Abs(match.X - X) < 4)
						{
							return match.X;
						}
					}
					
					if (UsingNumbers)
					{
						return SnapXToTick(X);
					}

					return X;
				}
			}
		}

		/// <summary>
		/// Only teachers see the double-click title; other users get an empty string.
		/// </summary>
		public override string DoubleClickText()
		{
			if (Globals.Root.User != Users.Teacher)
			{
				return "";
			}
			return Strings.Item("NumberLine_Title");
		}

		public override Shape Spawn()
		{
			return m_NewArc;
		}

		protected override VerbResult Reset()
		{
			return VerbResult.Unchanged;
		}

		private IEnumerable<NumberArc> Arcs
		{
			get
			{
				return m_Arcs.Cast<NumberArc>();
			}
		}

		/// <summary>
		/// Arcs sorted by the X of their middle. Tab, caret movement across arcs and undo copying
		/// all use this order.
		/// </summary>
		private List<NumberArc> ArcsInSequence
		{
			get
			{
				return (from A in m_Arcs orderby A.Middle.X ascending select (NumberArc)A).ToList();
			}
		}

		public override bool CombinedKeyCouldEdit(Keys key, char ch)
		{
			Keys shortenedKey = key & Keys.KeyCode;

			if (shortenedKey == Keys.Space ||
				shortenedKey == Keys.OemMinus)
			{
				return true;
			}
			else
			{
				return base.CombinedKeyCouldEdit(key, ch);
			}
		}

		/// <summary>
		/// On a finished line, Space and Return start a new arc and Ctrl+Space starts one chained
		/// from the last arc. Minus flips direction only while no arcs exist, and '=' or '+' start
		/// an arc from the keyboard.
		/// </summary>
		public override VerbResult CombinedKey(Keys key, char ch, Page page, bool simulated, EditableView fromView)
		{
			switch (key)
			{
				case Keys.Space:
				case Keys.Return:
				{
					if (Status != StatusValues.Complete)
					{
						return base.CombinedKey(key, ch, page, simulated, fromView);
					}
					else
					{
						StartArc(fromView, simulated ? ClickPosition.Sources.Keyboard : ClickPosition.Sources.VerbButton);
						fromView.ActionUsingKeyboard = true;
						return VerbResult.Continuing;
					}
				}
				case Keys.Control | Keys.Space:
				{
					if (Status == StatusValues.Complete)
					{
						StartArc(fromView, ClickPosition.Sources.Pad);
						return VerbResult.Continuing;
					}
					return VerbResult.Unexpected;
				}
				case Keys.Tab:
				case Keys.Shift | Keys.Back | Keys.Tab:
				{
					// Jump to the first or last num line or snap point
					if (!page.IsShapeSelected(this))
					{
						return VerbResult.Unexpected;
					}

					if (m_Arcs.Count == 0)
					{
						return VerbResult.Unexpected;
					}

					page.SelectOnly(ArcsInSequence[key == Keys.Tab ? 0 : m_Arcs.Count - 1]);
					return VerbResult.Continuing;
				}
				case Keys.Control | Keys.Back:
				{
					// No next task.
					return VerbResult.Continuing;
				}
				case Keys.OemMinus:
				case Keys.OemMinus | Keys.Shift | Keys.Control:
				{
					if (m_Arcs.Count == 0)
					{
						Backwards = !Backwards;
					}
					return VerbResult.Continuing;
				}
				default:
				{
					if (ch == '=' || ch == '+')
					{
						StartArc(fromView, ClickPosition.Sources.Keyboard);
						fromView.ActionUsingKeyboard = true;
						return VerbResult.Continuing;
					}
					return base.CombinedKey(key, ch, page, simulated, fromView);
				}
			}
		}

		/// <summary>
		/// The line width is the medium standard width divided by 100.
		/// </summary>
		public override bool DefaultStylesApplied()
		{
			base.DefaultStylesApplied();
			LineStyle.Width = ParameterSupport.StandardLineWidths[(int)BorderWidths.Medium] / 100f;
			return true;
		}

		/// <summary>
		/// In numbers mode the bounds grow downward to hold the number labels. They are then padded
		/// by 1 horizontally and 20 vertically and joined with every arc's bounds.
		/// </summary>
		protected override RectangleF CalculateBounds()
		{
			RectangleF retVal = BoundsOfVertices();
			if (UsingNumbers)
			{
				retVal.Height += m_TextHeight + 1 + 2;
			}
			retVal.Inflate(1, 20);
			return Geometry.UnionRectangles(from a in Arcs select a.Bounds, retVal);
		}

		public override RectangleF RefreshBounds(bool withShadow = false)
		{
			RectangleF retVal =
				Geometry.UnionRectangles(
					from a in Arcs select a.RefreshBounds(withShadow), Lined.RefreshBoundsFromBounds(this, withShadow, -1));

			// The arrow showing a backwards direction is drawn only while the line has no arcs, so
			// only then is it part of the bounds.
			if (Backwards && !Arcs.Any())
			{
				retVal = RectangleF.Union(retVal, BackwardsRectangle());
			}
			return retVal;
		}

		/// <summary>
		/// Tests only the vertical distance from the line, within 2 units.
		/// </summary>
		public override bool HitTestDetailed(PointF click, float scale, bool treatAsFilled)
		{
			return Math.Abs(click.Y - Vertices[(int)Ends.Start].Y) < 2;
		}

		public override void ApplyTransformation(Transformation transformation)
		{
			base.ApplyTransformation(transformation);

			foreach (var arc in Arcs)
			{
				arc.ApplyTransformation(transformation);
			}
		}

		/// <summary>
		/// A target on the line itself is offered only when something is selected and that
		/// selection contains neither this line nor any arc. In every case both line ends are
		/// offered as vertex targets.
		/// </summary>
		public override List<Target> GenerateTargets(UserSocket floating)
		{
			List<Target> retVal = new List<Target>();

			// Add line target so that objects can snap to the actual line
			IEnumerable<Shape> selection = FindPage()?.SelectedShapes;
			if (selection?.Contains(this) == false &&
                !selection.OfType<NumberArc>().Any())
			{
				var target = Lined.GenerateTargetOnOneLine(this, floating, Vertices[0], Vertices[1], retVal, 0);
				if (target != null)
				{
					retVal.Add(target);
				}
			}

			retVal.Add(new Target(this, Vertices[(int)Ends.Start], Target.Types.Vertex, floating,
				Target.Priorities.Vertex, (float) Math.PI/2));
			retVal.Add(new Target(this, Vertices[(int)Ends.Finish], Target.Types.Vertex, floating,
				Target.Priorities.Vertex, (float) Math.PI/2));

			return retVal;
		}

		/// <summary>
		/// Sits 6 units right of the finish vertex and 6 units above the line.
		/// </summary>
		private RectangleF BackwardsRectangle()
		{
			return new RectangleF(Vertices[(int)Ends.Finish].X + 6, Vertices[(int)Ends.Finish].Y - 6, BACKWARDSSIZE, BACKWARDSSIZE);
		}

		/// <summary>
		/// For undo with the same number of arcs, arcs are paired by left-to-right order and
		/// updated in place. In every other case the arc list is rebuilt from clones parented to
		/// this line.
		/// </summary>
		public override void CopyFrom(Datum other, CopyDepth depth, Mapping mapID)
		{
			base.CopyFrom(other, depth, mapID);
			var that = other as NumberArcLine;

			Backwards = that.Backwards;
			if (depth >= CopyDepth.Text)
			{
				NumbersCopyFromUndo(that);
			}

			if (depth == CopyDepth.Undo && Arcs.Count() == that.Arcs.Count())
			{
				var thatOrdered = that.ArcsInSequence;
				var thisOrdered = ArcsInSequence;
				for (int i = 0; i <= Arcs.Count() - 1; i++)
				{
					thisOrdered[i].CopyFrom(thatOrdered[i], depth, mapID);
				}
			}
			else
			{
				m_Arcs.Clear();
				foreach (var thatArc in that.m_Arcs)
				{
					var arc = (Shape)thatArc.Clone(mapID);
					arc.Parent = this;
					m_Arcs.Add(arc);
				}
			}

			m_Bounds = RectangleF.Empty;
		}

		#region Load/save

		/// <summary>
		/// The direction flag exists from format version 102, and numbers mode from 146. Heights
		/// are recalculated after loading because they are not saved.
		/// </summary>
		public override void Load(DataReader reader)
		{
			base.Load(reader);

			m_Arcs = reader.ReadShapeList();
			foreach (var arc in Arcs)
			{
				arc.Parent = this;
			}

			if (reader.Version >= 102)
			{
				Backwards = reader.ReadBoolean();
			}

			if (reader.Version >= 146)
			{
				UsingNumbers = reader.ReadBoolean();
				if (UsingNumbers)
				{
					NumbersLoad(reader);
				}
			}

			RecalculateHigher();
		}

		public override void Save(DataWriter writer)
		{
			base.Save(writer);

			writer.WriteDatumList(Arcs.Cast<Shape>().ToList());

			if (writer.Version >= 102)
			{
				writer.Write(Backwards);
			}

			if (writer.Version >= 146)
			{
				writer.Write(UsingNumbers);
				if (UsingNumbers)
				{
					NumbersSave(writer);
				}
			}
		}

		public static Shape CreateArcObject()
		{
			return new NumberArc();
		}

		/// <summary>
		/// Any use of numbers, or an InitialStep other than Int32.MinValue, needs format version
		/// 146 to be stored.
		/// </summary>
		public override int GetMinVersionToWrite()
		{
			if (UsingNumbers || InitialStep != Int32.MinValue)
			{
				return 146;
			}
			return base.GetMinVersionToWrite();
		}
		#endregion

		/// <summary>
		/// Turning numbers on or off also recomputes the interval width used for ticks.
		/// </summary>
		public bool UseNumbers
		{
			get
			{
				return UsingNumbers;
			}
			set
			{
				UsingNumbers = value;
				SetIntervalWidth();
			}
		}

		#region IShapeParent

		/// <summary>
		/// An arc is raised when another arc lies entirely within its span. When two arcs share the
		/// same span within 0.05, the one added earlier is raised. Example: X added before Y over
		/// the same range makes X Higher and leaves Y low.
		/// </summary>
		private void RecalculateHigher()
		{
			bool redrawNeeded = false;
			foreach (NumberArc a in m_Arcs)
			{
				var thisArc = a;
				bool old = a.Higher;
				a.Higher = false;
				foreach (var b in Arcs.Where(x => x.Left >= thisArc.Left && x.Right <= thisArc.Right))
				{
					if (!ReferenceEquals(b, thisArc))
					{
						if (Math.Abs(b.Left - thisArc.Left) < 0.05f && Math.Abs(b.Right - thisArc.Right) < 0.05f && m_Arcs.IndexOf(thisArc) > m_Arcs.IndexOf(b))
						{
							// Special case for the same - arcs further left are on lower layer (might not be left-to-right)
						}
						else
						{

							a.Higher = true;
							break;
						}
					}
				}

				if (old != a.Higher)
				{
					redrawNeeded = true;
				}
			}

			// Repaint is requested both before and after clearing the cached bounds, so the area
			// is redrawn for both the old and the new arc heights.
			if (redrawNeeded && Parent != null)
			{
				Parent.NotifyIndirectChange(this, ChangeAffects.RepaintNeeded);
				m_Bounds = RectangleF.Empty;
				Parent.NotifyIndirectChange(this, ChangeAffects.RepaintNeeded);
			}
		}

		public void NotifyIndirectChange(Shape shape, ChangeAffects affected)
		{
			Parent.NotifyIndirectChange(shape, affected);
		}

		public void NotifyIndirectChange(Shape shape, ChangeAffects affected, RectangleF area)
		{
			Parent.NotifyIndirectChange(shape, affected, area);
		}

		public bool AllowClick(PointF target, Shape hit)
		{
			return true;
		}

		public IEnumerable<Shape> DirectContents
		{
			get
			{
				return m_Arcs;
			}
		}

		public bool HasContents
		{
			get
			{
				return m_Arcs.Count > 0;
			}
		}

		/// <summary>
		/// Only arcs can be removed. Arcs join the list solely through NumberArc.OnConclude, so
		/// adding or substituting content throws.
		/// </summary>
		public void ContentRemove(Shape shape)
		{
			if (!(shape is NumberArc))
			{
				throw new InvalidOperationException();
			}

			m_Arcs.Remove(shape);
		}

		public void ContentAdd(Shape shape)
		{
			throw new InvalidOperationException();
		}

		public void ContentSubstitute(Shape remove, IEnumerable<Shape> add)
		{
			throw new InvalidOperationException();
		}

		public void FinishedModifyingContents(Transaction transaction, GrabMovement move = null)
		{
			RecalculateHigher();
		}

		public bool MoveWithin(System.Collections.Generic.List<Shape> shapes, PointF target, GrabMovement move,
			Transaction transaction)
		{
			return false;
		}

		public IEnumerable<Shape> Reverse
		{
			get
			{
				return m_Arcs.Cast<NumberArc>().Reverse();
			}
		}

		IEnumerator<Shape> IEnumerable<Shape>.GetEnumerator()
		{
			return Arcs.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return Arcs.GetEnumerator();
		}

		public IShapeContainer AsParentContainer
		{
			get
			{
				return this;
			}
		}
		#endregion

		/// <summary>
		/// Hands the caret to the first arc in insertion order; it does nothing when there are no
		/// arcs.
		/// </summary>
		public override void CaretGain()
		{
			if (Arcs.Any())
			{
				Arcs.First().CaretGain();
			}
		}

		public override bool IsKeyApplicable(Keys key)
		{
			if (key == (Keys.Control | Keys.Back))
			{
				return false; // no applicable task
			}
			else if (key == Keys.Left || key == Keys.Right)
			{
				return false;
			}
			else if (key == Keys.Tab || key == (Keys.Shift | Keys.Back | Keys.Tab))
			{
				return m_Arcs.Count > 0;
			}

			return base.IsKeyApplicable(key);
		}

		/// <summary>
		/// Text-related parameters need the text object to exist before the base class returns its
		/// style.
		/// </summary>
		public override StyleBase StyleObjectForParameter(Parameters parameter, bool applyingDefault = false)
		{
			switch (parameter)
			{
				case Parameters.TextColour:
				case Parameters.FontSize:
				case Parameters.NumberLineIntervalColour:
				case Parameters.NumberLineIntervalWidth:
					CreateText();
					break;
			}
			return base.StyleObjectForParameter(parameter, applyingDefault);
		}


		/// <summary>
		/// Handles are hidden while one of this line's arcs has the caret, matching the arcs' own
		/// grab spots.
		/// </summary>
		public override List<GrabSpot> GetGrabSpots(float scale)
		{
			if (Shape.CaretShape != null && Shape.CaretShape is NumberArc && Arcs.Contains(Shape.CaretShape))
			{
				return null;
			}

			return new List<GrabSpot>
			{
				new GrabSpot(this, GrabTypes.SingleVertex, Vertices[(int) Ends.Start], (int) Ends.Start),
				new GrabSpot(this, GrabTypes.SingleVertex, Vertices[(int) Ends.Finish], (int) Ends.Finish)
			};
		}

		/// <summary>
		/// An end of the line can move only while the line stays at least MINIMUMWIDTH long and
		/// still covers every arc. The start is checked against the leftmost arc start and the
		/// finish against the rightmost arc finish. A rejected move returns without changes.
		/// </summary>
		protected internal override void DoGrabMove(GrabMovement move)
		{
			switch (move.GrabType)
			{
				case GrabTypes.SingleVertex:
					float x = move.Current.Snapped.X;
					switch (move.ShapeIndex)
					{
						case (int) Ends.Start:
							if (x >= Vertices[(int) Ends.Finish].X - MINIMUMWIDTH)
							{
								return;
							}
							if (Arcs.Any())
							{
								if (x > Arcs.Min(a => a.Vertices[(int) Ends.Start].X))
								{
									return;
								}
							}
							Vertices[(int)Ends.Start] = new PointF(x, Vertices[(int)Ends.Start].Y);
							break;
						case (int) Ends.Finish:
							if (x <= Vertices[(int) Ends.Start].X + MINIMUMWIDTH)
							{
								return;
							}
							if (Arcs.Any())
							{
								if (x < Arcs.Max(a => a.Vertices[(int) Ends.Finish].X))
								{
									return;
								}
							}
							Vertices[(int) Ends.Finish] = new PointF(x, Vertices[(int) Ends.Finish].Y);
							break;
					}
					m_Bounds = RectangleF.Empty;
					// Changing the line length changes the tick spacing, so the interval width is
					// recomputed.
					SetIntervalWidth();
					break;
				default:
					base.DoGrabMove(move);
					break;
			}
			DiscardPath();
		}
		#endregion

		#region Drawing

		/// <summary>
		/// Arcs are drawn after the line so they appear on top of it.
		/// </summary>
		public override void Draw(Canvas gr, float scale, float coordScale, StaticView view, InvalidationBuffer buffer, int fillAlpha = 255, int edgeAlpha = 255)
		{
			base.Draw(gr, scale, coordScale, view, buffer, fillAlpha, edgeAlpha);

			foreach (var a in Arcs)
			{
				a.Draw(gr, scale, coordScale, view, buffer, fillAlpha, edgeAlpha);
			}
		}

		protected override void InternalDraw(Canvas gr, DrawResources resources)
		{
			base.InternalDraw(gr, resources);

			// The direction arrow is drawn only into the base buffer and only before the first arc
			// is added.
			if (Backwards && resources.Buffer == InvalidationBuffer.Base && !Arcs.Any())
			{
				gr.DrawImage("LeftRedArrrow", "", 32, BackwardsRectangle());
			}
		}

		/// <summary>
		/// The line has no free label; in numbers mode it draws the tick numbers instead.
		/// </summary>
		protected override void DrawLabel(Canvas gr, DrawResources resources)
		{
			if (resources.TextBrush == null)
			{
				return;
			}

			if (UsingNumbers)
			{
				DrawNumberLabels(gr, resources.TextBrush);
			}
		}
		#endregion
	}
}
