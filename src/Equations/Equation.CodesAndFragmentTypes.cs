/*
 * Handles saving and loading an equation and its typed '#' code lookup, and also defines the limit
 * and bracket fragments. EnsureCodesLoaded fills the static code table once from a CSV file;
 * StartCode opens a lookup at the caret, CodeKey handles each key, and UpdateCodes filters the
 * table and sizes and places the list, which DrawCodes then paints. The g_ fields are static, so
 * every equation shares one lookup at a time, and LoseCode clears them and tells the parent to
 * repaint and drop the palette exclusion. InsertCode ends the lookup first and then carries out
 * the chosen code's action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Text;
using System.Windows.Forms;
using System.IO;

namespace Splash.Equations
{
	public partial class Equation : Shape, ISupportsNumberGrid
	{
		public override void Save(DataWriter writer)
		{
			// Before format version 128 the custom text is written inline; from 133 the
			// from-numbers flag follows.
			base.Save(writer);
			writer.Write(m_Origin);
			if (writer.Version < 128)
				CustomText.Save(writer);

			if (writer.Version >= 133) 
                writer.Write(m_FromNumbers);
        }

        /// <summary>
        /// Load has to read the same fields in the same version order as Save, or later fields
        /// would come from the wrong bytes.
        /// </summary>
        public override void Load(DataReader reader)
        {
            base.Load(reader);
            m_Origin = reader.ReadPointF();
            if (reader.Version < 128)
            {
                CreateText();
                CustomText.Load(reader);
            }
            if (reader.Version >= 133) 
                m_FromNumbers = reader.ReadBoolean();
			// Files of version 141 or earlier have their vertical alignment reset to Near before
			// the text is formatted.
			if (reader.Version <= 141)
				TextStyle.VerticalAlignment = StringAlignment.Near;
            Text.FormatText(0);
        }

        #region hash code lookup

		/// <summary>
		/// Runs once: the static table is non-null after the first call, even if loading failed
		/// part-way, so later calls do not retry.
		/// </summary>
		public static void EnsureCodesLoaded()
		{
			if (m_colCodes != null)
				return;
			m_colCodes = new Dictionary<string, Code>();
			int lineNumber = 0;
			try
			{
				// The first line is skipped as a header; lineNumber counts data lines for the
				// error message.
				var bytes = Licence.Encryption.GetEncryptedFile("EquationCodes.csv");
				using (MemoryStream ms = new MemoryStream(bytes))
				{
					using (StreamReader sr = new StreamReader(ms))
					{
						sr.ReadLine();
						string line = sr.ReadLine();
						while (line != null)
						{
							lineNumber++;
							var fields = SplitCSVLine(line);
							string hash = fields[0];
							// Codes are stored lower-case, so "Ab" and "ab" collide and the load
							// stops with an error at that line.
							if (m_colCodes.ContainsKey(hash.ToLower()))
								throw new Exception("Codes file already contains code '" + hash + "'.  (Codes are not case sensitive to the so the same code cannot be used both in upper and lower case)");
							ActionTypes type = (ActionTypes)Enum.Parse(typeof(ActionTypes), fields[1]);

							// Rows of type NotImp are parsed but left out of the table.
							if (type != ActionTypes.NotImp)
							{
								string action = fields[2];
								// For glyph, symbol and italic rows, an action such as "x41" is
								// read as hexadecimal and becomes the single character with code
								// 0x41.
								if ((type == ActionTypes.Glyph || type == ActionTypes.Symbol || type == ActionTypes.TimesItalic) && action.StartsWith("x") && action.Length > 1)
								{
									char ch = (char)Int32.Parse(action.ToLower().Substring(1), global::System.Globalization.NumberStyles.HexNumber);
									action = ch.ToString();
								}
								m_colCodes.Add(hash.ToLower(), new Code() { Hash = hash.ToLower(), Description = fields[3], ActionData = action, ActionType = type });
							}
							line = sr.ReadLine();
						}
					}
				}
			}
			catch (Exception ex) when (ex is IOException || ex is KeyNotFoundException)
			{ } // the codes file is absent
			catch (Exception ex)
			{
				PlatformUtilities.LogSubError(ex, false, false, false, false);
				PlatformUtilities.Message("Error loading equation codes file at line " + lineNumber + ": " + ex.Message);
			}
		}

		/// <summary>
		/// Fields end at a comma, or at a closing quote when they start with one; a doubled quote
		/// inside a quoted field adds one quote. For example a,"b""c",d gives a, b"c and d; a
		/// trailing comma adds no empty last field.
		/// </summary>
		internal static string[] SplitCSVLine(string line)
		{
			List<string> response = new List<string>();
			int i = 0;
			StringBuilder sb = new StringBuilder();
			while (i < line.Length)
			{
				char terminator = ',';
				if (line[i] == '"')
				{
					i++;
					terminator = '"';
				}
				while (i < line.Length && line[i] != terminator)
				{
					sb.Append(line[i]);
					i++;
				}
				i++;
				// The first of the paired quotes has been passed; the loop goes on and, with the
				// next quote opening a new quoted run, carries on the same field because sb was
				// not cleared.
				if (terminator == '"' && i < line.Length && line[i] == '"') // internal quotes
				{
					sb.Append('"');
				}
				else
				{
					if (terminator == '"')
						i++;
					response.Add(sb.ToString());
					sb.Length = 0;
				}
			}
			return response.ToArray();
		}

		/// <summary>
		/// A lookup is open only while this equation has the caret and g_CodeTyped is non-null; an
		/// empty string still counts as open.
		/// </summary>
		private bool InCode
		{
			get { return this.HasCaret && g_CodeTyped != null; }
		}

		private void LoseCode()
		{
			if (InCode)
				Parent?.NotifyIndirectChange(this, ChangeAffects.UpdatePrompts);
			// The old list and hash boxes are repainted together so neither leaves a mark behind.
			if (!g_CodesBoxBounds.IsEmpty && Parent != null)
			{
				RectangleF toUpdate = g_CodesBoxBounds;
				Geometry.Extend(ref toUpdate, g_HashBoxBounds);
				Parent?.NotifyIndirectChange(this, ChangeAffects.RepaintNeeded, toUpdate);
			}
			g_CodeTyped = null;
			g_DisplayedCodes = null;
			// m_Bounds is cleared so the bounds are worked out again without the code boxes.
			m_Bounds = RectangleF.Empty;
			g_CodesBoxBounds = RectangleF.Empty;
			g_HashBoxBounds = RectangleF.Empty;
			Parent?.NotifyIndirectChange(this, ChangeAffects.SetPaletteExclusion, RectangleF.Empty);

		}

		/// <summary>
		/// Sets an empty typed code at the caret and always starts below the hash; UpdateCodes may
		/// then move the list above.
		/// </summary>
		internal VerbResult StartCode(EditableView fromView)
		{
			EnsureCodesLoaded();
			g_CodeTyped = "";
			g_DisplayedCodes = null;
			g_HashLocation = Caret.Location; 
			g_CodeAbove = false;
			UpdateCodes(fromView);
			TextEngine.CaretInvalidate(Caret);
			return VerbResult.Continuing;
		}

		/// <summary>
		/// The first and last visible rows are replaced by scroll arrows when there is more to see,
		/// so the selection is kept off those rows. For example, with 20 codes, 8 rows and the top
		/// at 0, moving to 7 makes the last usable row 6, so the top becomes 0 and then 1, showing
		/// codes 2 to 7 between the arrows with 7 in the sixth row.
		/// </summary>
		private void CodeListMove(int delta)
		{
			if (g_DisplayedCodes == null)
				return;
			int newSelection = g_CodeSelected + delta;
			// Moves past either end of the list are ignored, with no wrap-around.
			if (newSelection < 0 || newSelection >= g_DisplayedCodes.Count)
				return;
			g_CodeSelected = newSelection;

			if (newSelection < g_CodeFirstVisible + 1) //account for the potential scroll bar and stop above that.
				g_CodeFirstVisible = newSelection > 0 ? newSelection - 1 : newSelection;
			int lastVisible = g_CodeFirstVisible + g_NumberCodesVisible - 1;
			if (g_CodeFirstVisible < g_DisplayedCodes.Count - g_NumberCodesVisible)
				lastVisible--; //account for other scroll bar.
			if (newSelection > lastVisible)
			{
				g_CodeFirstVisible = newSelection - g_NumberCodesVisible + 1;
				if (g_CodeFirstVisible < g_DisplayedCodes.Count - g_NumberCodesVisible + 1)
					g_CodeFirstVisible++;
			}
			Parent.NotifyIndirectChange(this, ChangeAffects.RepaintNeeded, g_CodesBoxBounds);
		}

		private VerbResult CodeKey(Keys key, char ch, EditableView fromView)
		{
			switch (key)
			{
				case Keys.Back:
					// Backspace with nothing typed closes the lookup; otherwise it removes one
					// character and filters again.
					if (String.IsNullOrEmpty(g_CodeTyped))
						LoseCode();
					else
					{
						g_CodeTyped = g_CodeTyped.Substring(0, g_CodeTyped.Length - 1);
						UpdateCodes(fromView);
					}
					return VerbResult.Continuing;
				case Keys.Up:
					CodeListMove(-1);
					return VerbResult.Continuing;
				case Keys.Down:
					CodeListMove(1);
					return VerbResult.Continuing;
				case Keys.Escape:
					LoseCode();
					return VerbResult.Continuing;
				case Keys.Tab:
				case Keys.Return:
					// A choice is made when a row is selected or only one code matches; otherwise
					// the key goes on to the character checks and, unless it types one, returns
					// Unchanged.
					if (g_DisplayedCodes != null && (g_CodeSelected >= 0 || g_DisplayedCodes.Count == 1))
					{
						InsertCode();
						return VerbResult.Continuing;
					}
					break;
			}
			if (ch == '#')
			{
				// A second '#' with nothing typed closes the lookup and types a literal '#'; after
				// text it picks the code just like Return.
				if (String.IsNullOrEmpty(g_CodeTyped))
				{
					LoseCode();
					return Text.TextType("#");
				}
				else if (g_DisplayedCodes != null && (g_CodeSelected >= 0 || g_DisplayedCodes.Count == 1))
				{
					InsertCode();
					return VerbResult.Continuing;
				}
			}
			else if ((ch >= 'a' && ch <= 'z' || ch >= '0' && ch <= '9' || ch == '*' || ch == ' '))
			{
				g_CodeTyped += ch;
				UpdateCodes(fromView);
				return VerbResult.Continuing;
			}
			return VerbResult.Unchanged;
		}

		private void UpdateCodes(EditableView fromView)
		{
			Canvas canv = Canvas.MeasurementInstance;
			var fnt1 = GetFont2(CaretEquationFragment.TextLevel, GlyphTypes.Standard, -1);
			// The hash box is sized to "#" plus the typed text and moved up for centre or far
			// alignment, so it covers the text at the caret.
			SizeF sz = Canvas.MeasurementInstance.MeasureString("#" + g_CodeTyped, fnt1, 100000, null);
			g_HashBoxBounds = new RectangleF(g_HashLocation, sz);
			switch (TextStyle.VerticalAlignment)
			{
				case StringAlignment.Center:
					g_HashBoxBounds.Y -= g_HashBoxBounds.Height / 2;
					break;
				case StringAlignment.Far:
					g_HashBoxBounds.Y -= g_HashBoxBounds.Height;
					break;
			}
			string code = g_CodeTyped.ToLower();
			if (!String.IsNullOrEmpty(code))
			{
				using (Font font = GetHashBoxFont())
				{
					// Matching falls back in steps: codes starting with the text, then "*" for
					// every code, then codes containing the text, then, from three characters,
					// descriptions containing it. For example, "al" with no prefix match lists
					// codes containing "al" but never searches descriptions.
					g_DisplayedCodes = m_colCodes.Values.Where(x => x.Hash.StartsWith(code)).ToList();
					if (code == "*")
						g_DisplayedCodes = m_colCodes.Values.ToList();
					else if (g_DisplayedCodes.Count == 0)
					{
						g_DisplayedCodes = m_colCodes.Values.Where(x => x.Hash.Contains(code)).ToList();
						if (g_DisplayedCodes.Count == 0 && code.Length >= 3)
							g_DisplayedCodes = m_colCodes.Values.Where(x => x.Description.ToLower().Contains(code)).ToList();
					}
					g_DisplayedCodes.Sort();
					g_SizeCode = SizeF.Empty;
					g_SizeDescription = SizeF.Empty;
					// At most MAXCODESVISIBLE rows show at once; CodeListMove scrolls through any
					// more.
					g_NumberCodesVisible = Math.Min(g_DisplayedCodes.Count, MAXCODESVISIBLE);
					if (g_DisplayedCodes.Count > 0)
					{
						foreach (var code2 in g_DisplayedCodes)
						{
							g_SizeCode = Geometry.Max(g_SizeCode, canv.MeasureString(code2.Hash, font, 100000, null));
							g_SizeDescription = Geometry.Max(g_SizeDescription, canv.MeasureString(code2.Description, font, 100000, null));
						}
						// The code and description columns share one row height, the taller of the
						// two, so the rows line up.
						g_SizeCode.Height = Math.Max(g_SizeCode.Height, g_SizeDescription.Height);
						g_SizeDescription.Height = g_SizeCode.Height;
						g_CodesBoxBounds = new RectangleF(g_HashLocation.X, g_HashBoxBounds.Bottom, g_SizeCode.Width + g_SizeDescription.Width + 1, g_SizeCode.Height * g_NumberCodesVisible);

					}
					else
					{
						// With no match the box holds a message, wrapped to a width of four times
						// the text size capped at 22, and never narrower than 60.
						g_CodesBoxBounds.Location = Geometry.BottomLeft(g_HashBoxBounds);
						string unk = Strings.Item("HashCode_Unknown");
						if (code.Length < 3)
							unk += " " + Strings.Item("HashCode_Unknown_Search");
						float wid = Math.Max(60, Math.Min(TextStyle.Size, 22) * 4);
						g_CodesBoxBounds.Size = canv.MeasureString(unk, font, wid);
					}
				}
				var dipViewable = fromView.ViewableArea(true);
				// The box is shifted left to stay within the view; once it overflows the bottom it
				// goes above the hash and stays there until StartCode resets g_CodeAbove.
				if (g_CodesBoxBounds.Right > dipViewable.Right)
					g_CodesBoxBounds.X -= (g_CodesBoxBounds.Right - dipViewable.Right);
				if (g_CodesBoxBounds.Bottom > dipViewable.Bottom)
					g_CodeAbove = true;
				if (g_CodeAbove)
					g_CodesBoxBounds.Y = g_HashBoxBounds.Top - g_CodesBoxBounds.Height;
			}
			else
			{
				g_CodesBoxBounds = RectangleF.Empty;
				g_DisplayedCodes = null;
			}
			g_CodeFirstVisible = 0;
			// Each new filter scrolls back to the top and selects the first match, or -1 when
			// there is none.
			g_CodeSelected = g_DisplayedCodes == null || g_DisplayedCodes.Count == 0 ? -1 : 0;
			m_Bounds = RectangleF.Empty;
			// The parent is given the box area so the palette can keep clear of it.
			Parent?.NotifyIndirectChange(this, ChangeAffects.SetPaletteExclusion, g_CodesBoxBounds);
			Parent?.NotifyIndirectChange(this, ChangeAffects.UpdatePrompts);
		}

		private void DrawCodes(Canvas gr, DrawResources resources)
		{
			var fnt1 = GetFont2(CaretEquationFragment.TextLevel, GlyphTypes.Standard, -1);
			using (Fill textBrush = gr.CreateFill(Color.Blue))
			{
				gr.Rectangle(g_HashBoxBounds, null, gr.WhiteBrush);
				gr.DrawString("#" + g_CodeTyped, fnt1, textBrush, g_HashBoxBounds, GraphicsUtilities.StringFormatCentreLeftNoWrap);
			}
			using (Font font = GetHashBoxFont())
			{
				if (g_DisplayedCodes != null && g_DisplayedCodes.Count > 0)
				{
					using (Stroke border = gr.CreateStroke(Color.Blue, .2F))
					using (Fill fill = gr.CreateFill(Color.AliceBlue))
					{
						RectangleF rect1 = new RectangleF(g_CodesBoxBounds.Location, g_SizeCode);
						RectangleF rect2 = new RectangleF(g_CodesBoxBounds.X + g_SizeCode.Width + 1, g_CodesBoxBounds.Y, g_SizeDescription.Width, g_SizeDescription.Height);
						gr.Rectangle(g_CodesBoxBounds, border, fill);
						float x2 = g_CodesBoxBounds.X + g_SizeCode.Width + .5F;
						gr.DrawLine(x2, g_CodesBoxBounds.Y, x2, g_CodesBoxBounds.Bottom, border);
						// Row i shows code i + g_CodeFirstVisible, except that the first and last
						// rows draw a scroll arrow when codes are hidden above or below, as
						// CodeListMove expects.
						for (int i = 0; i <= g_NumberCodesVisible - 1; i++)
						{
							// The selected row is highlighted in both columns before its text is
							// drawn, so the text sits on the highlight.
							if (i == g_CodeSelected - g_CodeFirstVisible)
							{
								using (Fill brush = gr.CreateFill(Color.FromArgb(172, 202, 255)))
								{
									gr.Rectangle(rect1, null, brush);
									gr.Rectangle(rect2, null, brush);
								}
							}
							if (i == 0 && g_CodeFirstVisible > 0 || i == g_NumberCodesVisible - 1 && g_CodeFirstVisible < g_DisplayedCodes.Count - g_NumberCodesVisible)
							{
								string what = i == 0 ? "ListScrollUp" : "ListScrollDown";
								var rect3 = RectangleF.Union(rect1, rect2);
								rect3.X = Geometry.Centre(rect3).X - rect3.Height / 2;
								rect3.Width = rect3.Height;
								gr.DrawImage(what, "", 24, rect3);
							}
							else
							{
								Code txt = g_DisplayedCodes[i + g_CodeFirstVisible];
								gr.DrawString(txt.Hash, font, gr.BlackBrush, rect1, GraphicsUtilities.StringFormatCentreLeftNoWrap);
								gr.DrawString(txt.Description, font, gr.BlackBrush, rect2, GraphicsUtilities.StringFormatCentreLeftNoWrap);
							}
							rect1.Y += rect1.Height;
							rect2.Y += rect2.Height;
						}
					}
				}
				else if (g_CodeTyped.Length > 0)
					//positioning done earlier.
					using (Stroke border = gr.CreateStroke(Color.Red, .2F))
					using (Fill fill = gr.CreateFill(Color.Bisque))
					{
						gr.Rectangle(g_CodesBoxBounds, border, fill);
						string unk = Strings.Item("HashCode_Unknown");
						if (g_CodeTyped.Length < 3)
							unk += " " + Strings.Item("HashCode_Unknown_Search");
						gr.DrawString(unk, font, gr.BlackBrush, g_CodesBoxBounds, GraphicsUtilities.StringFormatCentreLeft);

					}
			}
		}


		/// <summary>
		/// The font shrinks by FONTRATIO for each text level and is capped at MAXHASHBOXFONT before
		/// conversion using the system DPI, so the list does not grow past that size at high zoom.
		/// </summary>
		private Font GetHashBoxFont()
		{
			float size = TextStyle.Size;
			size *= (float)Math.Pow(FONTRATIO, CaretEquationFragment.TextLevel);
			size = Math.Min(size, MAXHASHBOXFONT); // This is now measured in pixels, in order to stop it getting too big when the zoom is large.
			float resolutionFactor = 1 * GraphicsUtilities.SystemDPI / 25.4F;
			size /= resolutionFactor;
			return new Font(FontFamily.GenericSansSerif, size / FONTRATIO);
		}

		private void InsertCode()
		{
			// With a single match it is used even if nothing is selected, which is the case Return
			// and '#' accept.
			Code code = g_DisplayedCodes.Count == 1 ? g_DisplayedCodes[0] : g_DisplayedCodes[g_CodeSelected];
			// The lookup is closed before the action runs, so typing or verbs go to the equation
			// and not to the code box.
			LoseCode();
			Functions.Action action;

			switch(code.ActionType)
			{
				case ActionTypes.Verb:
					// For verb rows the action data holds the numeric value of the verb code.
					Globals.Root.PerformAction(Functions.Verb.Find((Functions.Codes)int.Parse(code.ActionData)), ClickPosition.Sources.Irrelevant);
					break;
				case ActionTypes.Symbol:
					Globals.Root.PerformAction(new Functions.EquationTypingAction(Parameters.Action_Symbol, code.ActionData), ClickPosition.Sources.Irrelevant);
					break;
				case ActionTypes.Glyph:
					Globals.Root.PerformAction(new Functions.EquationTypingAction(Parameters.Action_Glyph, code.ActionData), ClickPosition.Sources.Irrelevant);
					break;
				case ActionTypes.TimesItalic:
					Globals.Root.PerformAction(new Functions.EquationTypingAction(Parameters.Action_TimesItalic, code.ActionData), ClickPosition.Sources.Irrelevant);
					break;
				case ActionTypes.Type:
					string s = code.ActionData;
					// Type rows send their text one character at a time, as if each had been
					// typed.
					foreach (char ch in s)
						Text.TextType(ch.ToString());
					break;
				case ActionTypes.Matrix:
					action = Functions.Action.Create(Parameters.Action_Matrix, code.ActionData);
					Globals.Root.PerformAction(action, ClickPosition.Sources.Irrelevant);
					break;
				default:
					PlatformUtilities.LogSubError("Unexpected code type: " + code.ActionType.ToString(), false, false, false);
					break;
			}
		}
		#endregion

		public override List<Prompt> GetPrompts()
		{
			// Pointer access gets no prompts from an equation, and null is returned rather than an
			// empty list.
			if (Globals.Root.CurrentConfig.AccessMethod == Config.AccessMethods.Pointer)
				return null;
			List<Prompt> prompts = new List<Prompt>();
			if (InCode)
			{
				if (g_DisplayedCodes != null && g_DisplayedCodes.Count > 1)
					prompts.Add(new Prompt(ShapeVerbs.Info, "Prompts_EquationCode_Scroll", "Prompts_Vertical_Scroll", ""));
				if (g_CodeSelected >= 0)
					prompts.Add(new Prompt(ShapeVerbs.Info, "Prompts_EquationCode_Select", "TabForwards", ""));
				if (g_CodeTyped.Length == 0)
					prompts.Add(new Prompt(ShapeVerbs.Info, "Prompts_EquationCode_Hash", "Prompts_Hash", ""));
				prompts.Add(new Prompt(ShapeVerbs.Cancel, "EquationCode_Cancel", "Cancel_All", ""));
			}
			else if (HasCaret)
				prompts.Add(new Prompt(ShapeVerbs.Choose, "EquationCode_Start", "Hash", ""));

			return prompts;
		}

		public static bool CodeBoxHit(PointF exact)
		{
			// Static like the other code fields, so it tests the one lookup box shared by all
			// equations.
			return g_CodesBoxBounds.Contains(exact);
		}

		#region fragment types

		public bool HasContent(bool ignoreIntercellAndBorders = false)
		{
			return CustomText.HasContent;
		}

		private static bool g_bolShowSelectionMarker = false;
		private static FontFamily SymbolFamily = new FontFamily("Symbol");
		private static FontFamily TimesFamily = new FontFamily("Times New Roman");

		/// <summary>
		/// A "lim" label with a subscript below it; child 0 is the continuation after the fragment
		/// and child 1 (SUBSCRIPT) the subscript. The caret has two positions, offset 0 before the
		/// label and 1 after it.
		/// </summary>
		private class LimitFragment : EquationFragment
		{
			private const int SUBSCRIPT = 1;
			private const float MINIMUMWIDTH = 5;
			private const string LIMITTEXT = "lim";
			private const GlyphTypes GLYPHTYPE = GlyphTypes.Standard;


			//Layout variables
			float m_LimWidth;
			float m_LeftOffset;

			public override bool ChildRequired(int index)
			{
				return index == SUBSCRIPT;
			}

			public LimitFragment(EquationFragment parent, Equation equation, bool createChildren)
				: base(2, parent, equation, createChildren)
			{

			}
			public override Types FragmentType
			{
				get { return Types.Limit; }
			}

			public override UnlinkedFragment ShallowClone()
			{
				var reply = base.ShallowClone();
				var lim = reply.TheFragment as LimitFragment;
				lim.m_LeftOffset = m_LeftOffset;
				lim.m_LimWidth = m_LimWidth;

				return reply;
			}

			/// <summary>
			/// The width is the widest of the label, the subscript and MINIMUMWIDTH, and the label
			/// is drawn centred in it; three quarters of the measured left offset is subtracted
			/// when placing the label.
			/// </summary>
			protected override SizeF MeasureSelf(Canvas gr)
			{
				RectangleF sz = gr.MeasureTextExact(LIMITTEXT, GetFragmentFont(-1), TextEngine.BIGRECTANGLE, GraphicsUtilities.StringFormatMeasureBetter, Int32.MaxValue, false);
				m_LeftOffset = sz.Left * .75F;
				m_LimWidth = sz.Width;
				if (Children[SUBSCRIPT] != null)
					sz.Width = Math.Max(sz.Width, Children[SUBSCRIPT].TotalBounds.Width);
				sz.Width = Math.Max(sz.Width, MINIMUMWIDTH);
				return sz.Size;
			}

			protected override void PlaceChildren()
			{
				if (Children[SUBSCRIPT] != null)
				{
					EquationFragment subScript = Children[SUBSCRIPT];
					subScript.TotalBounds.X = Bounds.X;
					subScript.TotalBounds.Y = Bounds.Bottom;
				}
				PlaceSimpleContinuation();
			}

			public override float CharacterOffsetWithin(int characterOffset, Shape shape)
			{
				// For example, width 20 and label width 12 give a surplus of 4, so offset 0 is at
				// 4 and offset 1 at 16, each less m_LeftOffset.
				float surplus = (Bounds.Width - m_LimWidth) / 2;
				if (characterOffset <= 0)
					return surplus - m_LeftOffset;
				return (Bounds.Width - surplus) - m_LeftOffset;
			}
			protected override int ChildTextLevel(int index)
			{
				if (index == SUBSCRIPT)
					return -1;
				return 0;
			}
			public override (float centreReference, float baselineReference) VerticalAlignmentReference()
			{
				float baseline = Bounds.Height * Equation.GetAscentFraction(GlyphTypes.Standard) + RelativePosition.Y;
				return (Bounds.Height / 2F + RelativePosition.Y, baseline);
			}

			public override VerbResult NavigateOut(Direction direction, EquationFragment child, TextLocation location, bool wantTextStep = false)
			{
				int childIndex = IndexOf(child, /*check*/true);

				// Moving up out of the subscript puts the caret before or after the label,
				// whichever side of the centre it was on.
				if (childIndex == SUBSCRIPT && direction == Direction.Up) //We only occur below, we come up vertically.
				{
					int cval = location.Location.X < Geometry.Centre(Bounds).X ? 0 : 1;
					Equation.SetLocationIndex(this, cval, location);
					return VerbResult.Unchanged;
				}
				return DefaultNavigateOut(direction, Array.IndexOf(Children, child), location, false);
			}

			public override VerbResult NavigateIn(Direction direction, TextLocation location, bool wantTextStep = false)
			{
				// An empty subscript takes the caret first, so entering the fragment lands where
				// it needs filling.
				if (Children[SUBSCRIPT].IsEmptyOrWhitespace)
					return Children[SUBSCRIPT].NavigateIn(direction, location, false);
				else if (direction == Direction.Left)
					Equation.SetLocationIndex(this, wantTextStep ? 0 : 1, location);
				else if (direction == Direction.Right)
					Equation.SetLocationIndex(this, wantTextStep ? 1 : 0, location);
				else
				{
					int cval = location.Location.X < Bounds.X + Bounds.Width / 2 ? 0 : 1;
					Equation.SetLocationIndex(this, cval, location);
				}
				return VerbResult.Unchanged;
			}

			public override VerbResult Navigate(Direction direction, TextLocation location, bool wantTextStep)
			{
				if (direction == Direction.Down)
					return Children[SUBSCRIPT].NavigateIn(Direction.Down, location, wantTextStep);
				// Left and right move between the two sides of the label; going right from offset
				// 1 enters the continuation, and any other move leaves through the parent.
				if (direction == Direction.Right && location.CharacterOffset == 0 || direction == Direction.Left && location.CharacterOffset == 1)
				{
					Equation.SetLocationIndex(this, 1 - location.CharacterOffset, location);
					return VerbResult.Unchanged;
				}
				if (direction == Direction.Right && location.CharacterOffset == 1 && Children[0] != null)
					return Children[0].NavigateIn(Direction.Right, location, wantTextStep);
				if (Parent != null)
					return Parent.NavigateOut(direction, this, location, wantTextStep);
				return VerbResult.Unexpected;
			}

			public override VerbResult InsertText2(string text, GlyphTypes glyphType)
			{
				// Text typed after the label goes into the continuation, which is created if it
				// doesn't exist; text before it is typed to the left of the fragment.
				if (Shape.Caret.CharacterOffset >= 1)
				{
					if (EnsureTypableContinuation(glyphType) == VerbResult.Unexpected)
						return VerbResult.Unexpected;
					Children[0].NavigateIn(Direction.Right, Shape.Caret, false);
					return Children[0].InsertText2(text, glyphType);
				}
				return TypeLeftOfMe2(text, glyphType);
			}

			public override int IsDeleteableStructural(int fromIndex)
			{
				return 0;
			}

			public override int CaretCharacterFromX(ref float X)
			{
				if (X < Bounds.Width / 2)
				{
					X = 0;
					return 0;
				}
				X = Bounds.Width;
				return 1;
			}

			public override void DrawText(Canvas gr, DrawResources resources)
			{
				base.DrawText(gr, resources);
				float surplus = (Bounds.Width - m_LimWidth) / 2;
				PointF loc = new PointF(Bounds.X + surplus - m_LeftOffset, Bounds.Y);
				gr.DrawString(LIMITTEXT, GetFragmentFont(resources.CoordScale), resources.TextBrush, loc, null);
			}

			internal override GlyphTypes UsesGlyphType
			{
				get
				{
					return GlyphTypes.Standard;
				}
			}
		}

		private partial class BracketFragment : EquationFragment
		{
			private readonly Types m_Type;
			private const int CONTENTS = 1;
			private const int SUPERSCRIPT = 2;

			public FlagsEnum Flags;

			#region paths
			private const int BRACKETWIDTH = 1;

			public BracketFragment(Types type, EquationFragment parent, Equation equation, bool createChildren)
				: base(3, parent, equation, createChildren)
			{
				m_Type = type;

				// The path for each bracket type is held in a static table indexed by the type's
				// place after Types.Bracket, and is built the first time a bracket of that type is
				// created.
				if (g_Paths[m_Type - Types.Bracket].Points == null)
					g_Paths[m_Type - Types.Bracket].PreparePath(LeftBracket, false);
			}

			private string LeftBracket
			{
				get
				{
					switch (m_Type)
					{
						case Types.Bracket:
							return "(";
						case Types.CurlyBracket:
							return "{";
						case Types.SquareBracket:
							return "[";
						case Types.ModulusBracket:
							return "|";
					}
					PlatformUtilities.LogSubError("Invalid bracket type: " + m_Type.ToString(), false, false, false);
					return "?";
				}
			}

			public override bool ChildRequired(int index)
			{
				return index == CONTENTS;
			}
			public override Types FragmentType
			{
				get { return m_Type; }
			}
			protected override string DiagnosticText()
			{
				return LeftBracket;
			}

			public override bool AcceptCaretOnClick
			{
				get
				{
					return false; //If you click on, could be the superscript or the contents and hard to know which.
				}
			}
			#endregion

			/// <summary>
			/// Each drawn side adds one unit to the contents width; for example, contents 10 wide
			/// with both sides give 11 with one omitted and 12 with both drawn.
			/// </summary>
			protected override SizeF MeasureSelf(Canvas gr)
			{
				if (Children[CONTENTS] == null)
					return new SizeF(1, 1);
				float resFloat = Children[CONTENTS].TotalBounds.Width;
				if (!Flags.HasFlag(FlagsEnum.OmitLeft))
					resFloat++;
				if (!Flags.HasFlag(FlagsEnum.OmitRight))
					resFloat++;
				return new SizeF(resFloat, Children[CONTENTS].TotalBounds.Height);
			}

			protected override void PlaceChildren()
			{
				if (Children[CONTENTS] != null)
				{
					EquationFragment child = Children[CONTENTS];
					// The contents sit one unit in when the left bracket is drawn, matching the
					// width added in MeasureSelf.
					child.TotalBounds.X = Bounds.X + (Flags.HasFlag(FlagsEnum.OmitLeft) ? 0 : 1);
					child.TotalBounds.Y = Bounds.Y;
				}
				float sux = Bounds.Right;
				if (Children[SUPERSCRIPT] != null)
				{
					EquationFragment script = Children[SUPERSCRIPT];
					script.TotalBounds.X = Bounds.Right;
					// The superscript starts at the right edge, centred on the top of the
					// brackets, and the continuation follows the superscript instead of the
					// bracket.
					script.TotalBounds.Y = Bounds.Top - script.TotalBounds.Height / 2;
					sux = script.TotalBounds.Right;
				}
				PlaceSimpleContinuation(sux);
			}


			public override float NaturalLineHeight()
			{
				return Children[CONTENTS].NaturalLineHeight();
			}
			public override float CharacterOffsetWithin(int characterOffset, Shape shape)
			{
				if (characterOffset <= 0)
					return 0;
				return Bounds.Width;
			}
			protected override int ChildTextLevel(int index)
			{
				if (index == CONTENTS)
					return 0;
				return base.ChildTextLevel(index);

			}
			public override (float centreReference, float baselineReference) VerticalAlignmentReference()
			{
				// The contents' references are shifted by this fragment's offset; a NaN baseline
				// stays NaN.
				var reverseAdjust = Children[CONTENTS].VerticalAlignmentReference();
				var reply = reverseAdjust.centreReference;
				float baseline = reverseAdjust.baselineReference;
				if (!float.IsNaN(baseline))
					baseline += RelativePosition.Y;
				return (reply + RelativePosition.Y, baseline);
			}
		}

		#endregion
	}
}
