/*
 * Implements a single number cell that snaps to the page's paper grid and draws what is typed into
 * it: digits, symbols, stacked crossed-out numbers, a carry, borders, and decimal or thousands
 * marks between cells. Keystrokes reach CombinedKey, which hands them to the Type methods; these
 * edit the Values stack, m_TextContent, m_CarryValue and the edge flags, and usually finish
 * through DoAutoMove or Navigate. Navigation works out a neighbouring cell rectangle with
 * NormalSizeOn, BoundsClickPosition or a container shape, then passes it to MoveTo, which returns
 * an existing grid, returns a new grid, or relocates this empty one. The chosen shape waits in
 * m_Spawned until it is taken through Spawn. Load, Save and CopyFrom handle the same fields in the
 * same order, and the static AutoMove setting and the font cache are shared by every grid.
 */
using RomanNumerals;
using Splash.Functions;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Splash
{
    /// <summary>
    /// Values is a stack of levels with index 0 as the newest. Crossing out with '/' pushes the
    /// typed number down and puts an UNKNOWN placeholder on top. Codes below MINVALUE mark
    /// placeholders and special glyphs, so HasValue is true only when a real non-negative number is
    /// on top.
    /// </summary>
    public class NumberGrid : BoundsDefines, ISupportsNumberGrid
    {
        /// <summary>
        /// Direction a grid moves in once a cell is filled. DoAutoMove logs and returns Unexpected
        /// for any value other than Off, Left or Right, which includes Undefined.
        /// </summary>
        public enum AutoMoves
        {
            Off,
            Right,
            Left,
            Undefined = -1
        }
        /// <summary>
        /// Static, so one setting applies to every grid at once. It picks the direction used by
        /// DoAutoMove and TypeDecimal, and decides whether GetPrompts offers the navigation prompt.
        /// </summary>
        public static AutoMoves AutoMove = AutoMoves.Off;

        /// <summary>
        /// The member order fixes both the index into m_Edge and the bit written by Save: Top is 1,
        /// Right 2, Bottom 4 and Left 8. For example, top plus bottom borders save as 5.
        /// </summary>
        public enum Edges
        {
            Top,
            Right,
            Bottom,
            Left
        }
        /// <summary>
        /// One flag per Edges member, indexed by the enum value; a set flag draws a black border
        /// line on that side.
        /// </summary>
        private bool[] m_Edge = new bool[4];

        /// <summary>
        /// Mark drawn straddling this cell's left edge, so it appears between this cell and the one
        /// to its left. From file version 106 its byte value is saved directly.
        /// </summary>
        private enum IntercellCharacters : byte
        {
            None,
            DecimalPoint,
            Separator
        }
        private IntercellCharacters m_Intercell;

        /// <summary>
        /// Null when the cell holds no numeric level. AddValue and DiscardValue grow and shrink the
        /// array, and the '/' handler refuses to grow it past MAXLEVELS.
        /// </summary>
        private int[] Values;
        /// <summary>
        /// Set by the space key for top values 0 to 99. A small '1' is drawn before the number, and
        /// the '/' handler folds it into the value, so 5 becomes 15 and 23 becomes 123.
        /// </summary>
        private bool m_OnePrefix;
        /// <summary>
        /// Shape picked by the last start, choose or navigation step; Spawn hands it over once and
        /// then clears it.
        /// </summary>
        private Shape m_Spawned;
        /// <summary>
        /// Text shown in place of the top level: a typed symbol, a lone '-' waiting for a digit, or
        /// the digits typed after an intercell mark. Keeping those digits as text preserves leading
        /// zeros that the parsed value loses.
        /// </summary>
        private string m_TextContent = "";
        /// <summary>
        /// While true, the next digit goes into the carry instead of the cell. ';' toggles it; Up,
        /// caret gain, a selection change, Delete and some backspaces clear it.
        /// </summary>
        private bool m_TypingCarry;
        /// <summary>
        /// A positive value stops growing once another digit could pass MAXVALUE, which limits it
        /// to three digits. MINVALUE is also the line below which an entry is read as a placeholder
        /// code rather than a number.
        /// </summary>
        const int MAXVALUE = 999;
        const int MINVALUE = -999;
        const int MAXLEVELS = 3;
        /// <summary>
        /// Fonts keyed by pixel height, shared by all grids through GetFont.
        /// </summary>
        private static Dictionary<float, Font> g_Fonts = new Dictionary<float, Font>();

        /// <summary>
        /// Placeholder codes stored in Values instead of a number. All of them lie below MINVALUE,
        /// so HasValue is false for them, and InternalDraw renders each one as its own glyph or as
        /// '?'.
        /// </summary>
        const int DECIMALPOINT = -10001;
        const int CURRENCY = -10002;
        const int SUBCURRENCY = -10003;
        const int UNKNOWN = -10000;
        /// <summary>
        /// Scale factors for stacked levels. The top level shrinks to CURRENT of the cell and the
        /// next level goes in the bottom-right SUBSEQUENT fraction. InternalDraw also uses both to
        /// shrink text by its length.
        /// </summary>
        private const float CURRENT = 0.7f;
        private const float SUBSEQUENT = 0.6f;
        private const int CARRYVERTICALFRACTION = 6;
        /// <summary>
        /// True for the crossed-out stack layout and false for the offset layout made by '['. It
        /// changes how levels are drawn and which keys are accepted.
        /// </summary>
        private bool m_Crossed = true;
        /// <summary>
        /// int.MinValue means there is no carry; HasCarry tests for exactly that value.
        /// </summary>
        private int m_CarryValue = int.MinValue;

        /// <summary>
        /// Gives each grid its own text style, which StyleObjectForParameter returns for the text
        /// colour parameter.
        /// </summary>
        public NumberGrid()
        {
            TextStyle = new TextStyleC();
        }

        public override Shapes ShapeCode { get { return Shapes.NumberGrid; } }

        public override AllowedActions Allows
        {
            get { return AllowedActions.TransformMove | AllowedActions.TransformScale | AllowedActions.Group | AllowedActions.Typing
                    | AllowedActions.Delete | AllowedActions.Copy; }
        }
        /// <summary>
        /// Verbs on a completed grid are allowed only when a real number is on top.
        /// </summary>
        public override bool AllowVerbWhenComplete(Functions.Codes code)
        {
            return HasValue;
        }

        public override LabelModes LabelMode { get { return LabelModes.NotSupported; } }

        public override GeneralFlags Flags
        {
            get
            {
                // StoreIfAbandoned is added only when HasContent reports something, so only a grid
                // with content carries that flag.
                GeneralFlags result = GeneralFlags.ContinuousRefreshDuringCreation | GeneralFlags.DisallowResetToolAfterCreation
                    | GeneralFlags.PromptExistingAsNew | GeneralFlags.ProtectBounds;
                if (HasContent())
                    result |= GeneralFlags.StoreIfAbandoned;
                return result;
            }
        }

        /// <summary>
        /// Whether a number has been typed (this also precludes it being symbolic, or 'one' prefix - so only the cross-out may matter)
        /// </summary>
        public bool HasValue { get { return Values != null && Values.Length > 0 && Values[0] >= 0; } }
        /// <summary>
        /// Any (non-blank) number, symbol, cross-out, or caret-pillar flourish
        /// </summary>
        /// <param name="ignoreIntercellAndBorders">Just check for numeric, symbolic and crossed-out values</param>
        /// <returns>Whether shape has (non-default?) content</returns>
        public bool HasContent(bool ignoreIntercellAndBorders = false)
        {
            // Borders and intercell marks count as content unless the caller asks to ignore them,
            // as TypeDecimal does before placing a leading mark.
            if (!ignoreIntercellAndBorders)
            {
                for (int i = 0; i <= 3; ++i)
                {
                    if (m_Edge[i])
                        return true;
                }
                if (m_Intercell != IntercellCharacters.None)
                    return true;
            }
            // Symbol text or a carry counts as content even when there is no numeric level.
            if (!string.IsNullOrEmpty(m_TextContent))
                return true;
            if (HasCarry)
                return true;
            if (Values == null || Values.Length <= 0)
                return false;
            // Any stacked levels count, even with '?' on top, but a single level counts only when
            // it is not the UNKNOWN placeholder, so a lone '?' cell is empty.
            if (Values.Length > 1)
                return true;
            if (Values[0] != UNKNOWN)
                return true;
            return false;
        }
        /// <summary>
        /// Any edge of the number grid in use?
        /// </summary>
        public bool HasEdge
        {
            get { return m_Edge[(int)Edges.Top] || m_Edge[(int)Edges.Right] || m_Edge[(int)Edges.Bottom] || m_Edge[(int)Edges.Left]; }
        }

        public override List<Prompt> GetPrompts()
        {
            List<Prompt> prompts = new List<Prompt>();
            // On narrow screens (approximate width under 1400) the typing prompt is dropped, and
            // the navigation prompt is shown only while the cell is empty.
            bool noFullPrompts = PlatformUtilities.ApproxScreenWidth < 1400;
            if (!HasValue && !m_TypingCarry && !noFullPrompts)
            {
                prompts.Add(new Prompt(ShapeVerbs.Type, "NumberGrid_Type", "NumberGrid_Type", ""));
            }
            if (AutoMove == AutoMoves.Off)
            {
                if (!HasContent() || !noFullPrompts)
                    prompts.Add(new Prompt(ShapeVerbs.Increment, "NumberGrid_Navigate", "NumberGrid_Navigate", ""));
            }
            // During carry typing only the finish-carry hint is offered. Otherwise the cross-out,
            // ten and prefix prompts appear once a number exists, and the underline prompt appears
            // before that.
            if (m_TypingCarry)
            {
                prompts.Add(new Prompt(ShapeVerbs.Info, "Prompts_NumberGrid_Carry_Finish", "Prompts_NumberGrid_Carry_Finish", ""));
            }
            else
            {
                if (HasValue)
                {
                    prompts.Add(new Prompt(ShapeVerbs.Decrement, "NumberGrid_Slash", "NumberGrid_Slash", ""));
                    prompts.Add(new Prompt(ShapeVerbs.Decrement, "NumberGrid_Ten", "NumberGrid_Ten", ""));
                    prompts.Add(new Prompt(ShapeVerbs.Decrement, "NumberGrid_Prefix", "NumberGrid_Prefix", ""));
                }
                else
                {
                    prompts.Add(new Prompt(ShapeVerbs.Increment, "NumberGrid_Underline", "NumberGrid_Underline", ""));
                }
                prompts.Add(new Prompt(ShapeVerbs.Info, "Prompts_NumberGrid_Carry", "Prompts_NumberGrid_Carry", ""));
            }
            return prompts;
        }
        /// <summary>
        /// Whether a particular edge is used
        /// </summary>
        /// <param name="edges">Edge of grid</param>
        /// <returns>True if present</returns>
        public bool Edge(Edges edges)
        {
            return m_Edge[(int)edges];
        }
        /// <summary>
        /// Show (or clear) an edge
        /// </summary>
        /// <param name="value">Whether to show, or clear,</param>
        /// <param name="edges">Edge to act on</param>
        public void SetEdge(bool value, Edges edges)
        {
            m_Edge[(int)edges] = value;
        }
        /// <summary>
        /// Is the number grid empty - for purposes of deletion
        /// </summary>
        public override bool Degenerate { get { return !HasContent(); } }

        public override StyleBase StyleObjectForParameter(Parameters parameter, bool applyingDefault = false)
        {
            if (parameter == Parameters.TextColour)
            {
                return TextStyle;
            }
            return null;
        }
        /// <summary>
        /// Which palettes does grid support
        /// </summary>
        /// <param name="onSelection">If true, restrict to those available when selection std</param>
        /// <returns>Iterable list of palettes</returns>
        public override PalettePurpose[] GetPalettesToExpand(bool onSelection)
        {
            // Only the number palette is expanded for this shape, whatever onSelection says.
            return new PalettePurpose[] { PalettePurpose.Specials.Number };
        }
        /// <summary>
        /// At the start of dragging, is it in an empty space where a number might be created, or on an existing number grid
        /// </summary>
        /// <param name="position">Current mouse position on page</param>
        /// <returns>Whether to continue dragging a number, or to edit a number already there</returns>
        public override VerbResult Start(ClickPosition position)
        {
            // the grid sizes are defined in 'Normalise' - dragging from a point in between our grid squares should hit-test nothing
            IEnumerable<Shape> hits = position.Page.HitTestAll(position.Exact, 1, Shapes.NumberGrid, false, false);
            // The snapped cell is stored before the hit result is checked, so the bounds are set
            // even when an existing grid takes over.
            m_Bounds = BoundsClickPosition(position.Exact, position.Page);
            // A grid found exactly under the pointer replaces this one: m_Spawned holds it for
            // Spawn, and Substitute tells the caller to switch to it.
            if (hits.Any())
            {
                m_Spawned = (NumberGrid)hits.First();
                return VerbResult.Substitute;
            }
            // otherwise continue dragging grid, Complete/Deselect will finish, or Float will Delete as dragging empty numbergrid
            return VerbResult.Continuing;
        }
        /// <summary>
        /// What to do as the user drags a new or existing NumberGrid around.
        /// </summary>
        /// <param name="position">Current mouse position on page</param>
        /// <returns></returns>
        public override VerbResult Float(ClickPosition position)
        {
            // The grid keeps its snapped cell while the pointer moves, so dragging changes
            // nothing.
            return VerbResult.Unchanged;
        }
        /// <summary>
        /// Verb Cancel from global, such as Delete key, or dragging off palette
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public override VerbResult Cancel(ClickPosition position)
        {
            return VerbResult.Destroyed; // global will remove us at 0,0
        }
        /// <summary>
        /// When to stop dragging
        /// </summary>
        /// <param name="position"></param>
        /// <returns>True to complete</returns>
        public override VerbResult Complete(ClickPosition position)
        {
            return VerbResult.Completed;
        }
        public override VerbResult CompleteRetrospective()
        {
            return VerbResult.Completed;
        }
        /// <summary>
        /// Choose verb when created new number from palette, just put it 'up' ... and typically it will have initially been selected
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public override VerbResult Choose(ClickPosition position)
        {
            // A verb button press is treated as the space key and toggles the one prefix. A click
            // inside the current cell keeps editing here. A click elsewhere moves to the snapped
            // cell there through MoveTo without moving the mouse.
            if (position.Source == ClickPosition.Sources.VerbButton)
                return CombinedKey(0, ' ', position.Page, false, (EditableView)position.View);
            else if (m_Bounds.Contains(position.Exact))
                return VerbResult.Continuing;
            else
            {
                VerbResult result;
                (result, m_Spawned) = MoveTo(BoundsClickPosition(position.Exact, position.Page), position.Page, false, this, false);
                return result;
            }
        }
        /// <summary>
        /// Handle Verbs '+' '-' (pen N/A)
        /// </summary>
        /// <param name="position"></param>
        /// <param name="code"></param>
        /// <returns></returns>
        public override VerbResult OtherVerb(ClickPosition position, Functions.Codes code)
        {
            if (code == Functions.Codes.Increment || code == Functions.Codes.Decrement)
            {
                int delta = (code == Functions.Codes.Increment) ? 1 : -1;
                // Only verb buttons change the value this way; keyboard or pen sources are
                // rejected.
                if (position.Source != ClickPosition.Sources.VerbButton)
                {
                    return VerbResult.Rejected;
                }
                if (!HasValue)
                {
                    return VerbResult.Unchanged;
                }
                int value = Values[0] + delta;
                // The new value must stay within 0 to 99, so 99 plus one or 0 minus one leaves the
                // cell as it is.
                if (value < 0 || value > 99)
                {
                    return VerbResult.Unchanged;
                }
                Values[0] = value;
                return VerbResult.Continuing;
            }
            return VerbResult.Rejected;
        }
        /// <summary>
        /// Handles all keypresses
        /// </summary>
        /// <param name="key">Winforms non-descriptive (moved from Keys enum in platform free wrap)</param>
        /// <param name="ch"></param>
        /// <param name="page"></param>
        /// <param name="simulated">True for simulated key presses (such as scanner input)</param>
        /// <returns></returns>
        public override VerbResult CombinedKey(Keys key, char ch, Page page, bool simulated, EditableView fromView)
        {
            // Key codes are tested first. Anything that returns nothing here, including Escape
            // with no value, drops through to the character switch below.
            switch (key)
            {
                case Keys.Escape:
                    if (HasValue)
                        return CompleteRetrospective();
                    break;
                case Keys.Left:
                    // Plain arrow keys pass cursorKey as true, so the mouse still moves onto a
                    // protected target even though MoveTo refuses to place a grid there.
                    return Navigate(new Size(-1, 0), page, true, simulated);
                case Keys.Right:
                    return Navigate(new Size(1, 0), page, true, simulated);
                case Keys.Up:
                    // When carry typing is active, Up only ends it and refreshes the prompts,
                    // without moving.
                    if (m_TypingCarry)
                    {
                        m_TypingCarry = false;
                        Parent.NotifyIndirectChange(this, ChangeAffects.UpdatePrompts);
                        return VerbResult.Continuing;
                    }
                    return Navigate(new Size(0, -1), page, true, simulated);
                case Keys.Down:
                    return Navigate(new Size(0, 1), page, true, simulated);
                // Shift with an arrow skips over filled cells to the next empty one through
                // NavigateToEmpty.
                case Keys.Shift | Keys.Left:
                    return NavigateToEmpty(new Size(-1, 0), page, simulated);
                case Keys.Tab:
                case Keys.Shift | Keys.Right:
                    // On a typed-answers page that has user text shapes, Tab and Shift+Right go to
                    // the base class handling instead of cell navigation.
                    if (page.TypedAnswers && (page.UserTextShapes.Count > 0)) // nor do we want the old school TAB typing functionality in this case
                        return base.CombinedKey(key, ch, page, simulated, fromView);
                    return NavigateToEmpty(new Size(1, 0), page, simulated);
                case Keys.Shift | Keys.Up:
                    return NavigateToEmpty(new Size(0, -1), page, simulated);
                case Keys.Shift | Keys.Down:
                    return NavigateToEmpty(new Size(0, 1), page, simulated);
                case Keys.Shift | Keys.Enter:
                    // Shift+Enter goes to the start of the next row through CarriageReturn.
                    return CarriageReturn(page, simulated);
                case Keys.Delete:
                    return TypeDelete();
            }
            if (ch >= '0' && ch <= '9')
                return TypeDigit(ch, page, simulated);
            switch (ch)
            {
                case (char)8: // backspace character (not key code - this will return KeyCode.None)
                    return TypeBackSpace();
                case ' ':
                    // special feature to allow 1-9
                    if (Values == null || Values.Length < 1 || m_TypingCarry)
                        return VerbResult.Unchanged;
                    // The prefix toggles only for top values 0 to 99; a '?' or a value of 100 or
                    // more is left alone and the result is still Continuing.
                    if (Values[0] < 100 && Values[0] >= 0)
                        m_OnePrefix = !m_OnePrefix;
                    break;
                case '$':
                case '£':
                case '€':
                    // All three currency characters store the same CURRENCY code, which is drawn
                    // with the localised currency string rather than the character typed.
                    return TypeSpecialValue(CURRENCY, page, simulated);
                case '%':
                case '+':
                case '-':
                case ':':
                case '·':
                case '*':
                case '÷':
                case '°':
                case '(':
                case ')':
                    return TypeSymbol(ch, page, simulated);
                case '=':
                    // Typing '=' on a cell already showing '=' replaces it with '+'.
                    if (m_TextContent == "=")
                    {
                        return TypeSymbol('+', page, simulated);
                    }
                    return TypeSymbol('=', page, simulated);
                case '.':
                case ',':
                    return TypeDecimal(ch, page, simulated);
                case '\\':
                    // '\\' cycles the horizontal borders: none, then bottom only, then bottom and
                    // top, then none again. A style notification follows, so the host can redraw
                    // the lines.
                    if (Edge(Edges.Bottom))
                    {
                        if (Edge(Edges.Top))
                        {
                            SetEdge(false, Edges.Top);
                            SetEdge(false, Edges.Bottom);
                        }
                        else
                            SetEdge(true, Edges.Top);
                    }
                    else
                        SetEdge(true, Edges.Bottom);
                    Parent.NotifyIndirectChange(this, ChangeAffects.StyleInformation);
                    return VerbResult.Continuing;
                case '|':
                    // '|' cycles the vertical borders the same way: none, left only, left and
                    // right, then none.
                    if (Edge(Edges.Left))
                    {
                        if (Edge(Edges.Right))
                        {
                            SetEdge(false, Edges.Left);
                            SetEdge(false, Edges.Right);
                        }
                        else
                            SetEdge(true, Edges.Right);
                    }
                    else
                        SetEdge(true, Edges.Left);
                    Parent.NotifyIndirectChange(this, ChangeAffects.StyleInformation);
                    return VerbResult.Continuing;
                case '/':
                case '¶':
                    // '/' and '¶' cross out the current number. They do nothing during carry
                    // typing.
                    if (m_TypingCarry)
                        return VerbResult.Unchanged;
                    // With an intercell mark and more than one typed character, the digits stay as
                    // text and crossing out is refused.
                    if (m_Intercell != IntercellCharacters.None && m_TextContent.Length > 1)
                        return VerbResult.Unchanged; // need the intercell functionality first
                    // With no level, or a special code such as CURRENCY on top, '/' types a
                    // division symbol taken from the first character of a localised string, while
                    // '¶' is ignored.
                    if (Values == null || Values.Length == 0 || (Values[0] < MINVALUE && Values[0] != UNKNOWN))
                    {
                        if (ch == '\u00b6')
                            return VerbResult.Unchanged; // this is a rouch way of excluding a keyboard mapping '/' -> '¶'
                        else
                            return TypeSymbol(Strings.Item("Division_Symbol")[0], page, simulated); // returns division symbol (for historical compatibility)
                    }
                    // A stack already holding MAXLEVELS levels cannot take another crossing.
                    if (Values.Length >= MAXLEVELS)
                        return VerbResult.Rejected;
                    // Levels in the uncrossed '[' layout cannot be crossed out.
                    if (Values.Length > 1)
                    {
                        if (!m_Crossed)
                            return VerbResult.Rejected;
                    }
                    // The prefix is folded into the stored value before it is pushed down. For
                    // example, 7 with the prefix becomes 17, and 45 with the prefix becomes 145.
                    if (m_OnePrefix)
                    {
                        if (Values[0] >= 10)
                            Values[0] += 100;
                        else
                            Values[0] += 10;
                        m_OnePrefix = false;
                    }
                    // A '?' on top cannot be crossed out, so an empty crossing level cannot be
                    // stacked again.
                    if (Values[0] < MINVALUE)
                        return VerbResult.Rejected;
                    m_Crossed = true;
                    // AddValue shifts the current number to index 1, and the new top becomes '?'
                    // awaiting the corrected number.
                    AddValue();
                    Values[0] = UNKNOWN;
                    break;
                case '[':
                    if (m_TypingCarry)
                        return VerbResult.Unchanged;
                    if (Values == null || Values.Length == 0)
                    {
                        return VerbResult.Rejected;
                    }
                    if (Values.Length > 1 && m_Crossed)
                        return VerbResult.Rejected;
                    // The top must hold a single digit 0 to 9; placeholders and larger numbers are
                    // refused.
                    if (Values[0] < 0 || Values[0] >= 10)
                        return VerbResult.Rejected;
                    if (Values.Length > 1)
                    {
                        if (Values[0] != UNKNOWN)
                            return VerbResult.Rejected;
                        DiscardValue();
                        m_Crossed = true;
                    }
                    else
                    {
                        // On a single level, a '?' level is pushed on top and the offset,
                        // uncrossed layout is chosen.
                        m_Crossed = false;
                        AddValue();
                        Values[0] = UNKNOWN;
                    }
                    break;
                case '#':
                    // '#' sets both top and bottom borders and then moves on, even when the cell
                    // is otherwise empty.
                    SetEdge(true, Edges.Top);
                    SetEdge(true, Edges.Bottom);
                    Parent.NotifyIndirectChange(this, ChangeAffects.StyleInformation);
                    return DoAutoMove(page, true, simulated);
                case ';':
                    // Carry typing cannot start while symbol text is shown, but it can always be
                    // switched off.
                    if (!string.IsNullOrEmpty(m_TextContent) && !m_TypingCarry)
                        return VerbResult.Unchanged; // this would hide the typed symbols really... ?

                    m_TypingCarry = !m_TypingCarry;
                    Parent.NotifyIndirectChange(this, ChangeAffects.UpdatePrompts);
                    // Starting carry typing moves the mouse to the cell's bottom edge, a tenth of
                    // the width beyond its right side. This is skipped for simulated keys or when
                    // the NumberGrid_MouseMove setting is off.
                    if (m_TypingCarry && Globals.Root.CurrentConfig.ReadBoolean("NumberGrid_MouseMove", true)
                        && !simulated)
                        Parent.NotifyIndirectChange(this, ChangeAffects.MoveMouse,
                            new RectangleF(Bounds.Right + (Bounds.Width * 0.1f), Bounds.Bottom, 0, 0));
                    return VerbResult.Continuing;
                case (char)0:
                    return VerbResult.Unexpected;
                default:
                    // Latin letters, '?' and the first character of the localised sub-unit string
                    // are stored as symbol text.
                    if ((ch >= 'a' && ch <= 'z') || ch >= 'A' && ch <= 'Z' || ch == '?')
                        return TypeSymbol(ch, page, simulated);
                    else if (ch == Strings.Item("Currency_SubUnit")[0])
                        return TypeSymbol(ch, page, simulated);
                    return VerbResult.Unexpected;
            }
            return VerbResult.Continuing;
        }
        /// <summary>
        /// User is typing numbers or backspacing (assuming not starting symbols)
        /// Type numbers into cells until full (and then move on), or full backspacing as well as symbols
        /// </summary>
        /// <param name="ch"></param>
        /// <param name="page"></param>
        /// <param name="simulated"></param>
        /// <returns></returns>
        private VerbResult TypeDigit(char ch, Page page, bool simulated)
        {
            // During carry typing each digit replaces the carry outright, so a typed carry holds
            // one digit.
            if (m_TypingCarry)
            {
                m_CarryValue = int.Parse(ch.ToString());
                return VerbResult.Continuing;
            }

            // EnsureValue turns a missing or placeholder level into 0, so the branches below
            // always see a number in Values[0].
            EnsureValue();

            // A lone '-' made by TypeSymbol turns the digit negative and completes at once without
            // an auto-move. For example, '-' then '4' stores -4.
            if (m_TextContent == "-")
            {
                Values[0] = -int.Parse(ch.ToString());
                m_TextContent = "";
                return VerbResult.Completed;
            }
            // After an intercell mark, digits build up as text of at most three characters, and
            // the value is parsed from that text. Typing '0' then '5' shows "05" with value 5.
            if (m_Intercell != IntercellCharacters.None && Values.Length == 1)
            {
                if (m_TextContent == null || m_TextContent.Length < MAXLEVELS)
                    m_TextContent += ch.ToString();
                Values[0] = int.Parse(m_TextContent);
                return DoAutoMove(page, false, simulated);
            }
            // Clearing the text means a digit typed over a symbol replaces the symbol.
            m_TextContent = "";
            int sign = Values[0] < 0 ? -1 : 1;

            // While the one prefix is set, further digits are ignored.
            if (m_OnePrefix != false)
                return VerbResult.Continuing;
            // Zero or a placeholder is replaced outright, so no leading zero is kept.
            if (Values[0] < MINVALUE || Values[0] == 0)
            {
                Values[0] = int.Parse(ch.ToString());
                return DoAutoMove(page, false, simulated);
            }
            else if (Values[0] >= 10 && (m_Crossed == false) && Values.Length > 1)
                return VerbResult.Unchanged;
            else if (Globals.Root.CurrentConfig.ReadBoolean("NumberGrid_Single", false))
                Values[0] = int.Parse(ch.ToString()) * sign;
            else if (Values[0] * 10 + 9 <= MAXVALUE)
                Values[0] = (Values[0] * 10) + (int.Parse(ch.ToString()) * sign);
            // The auto-move is attempted even when the digit was ignored.
            return DoAutoMove(page, false, simulated);
        }
        /// <summary>
        /// Delete has been pressed
        /// </summary>
        /// <returns></returns>
        private VerbResult TypeDelete()
        {
            // With nothing to remove, Delete reports no change.
            if (!HasContent() && m_Intercell == IntercellCharacters.None)
            {
                return VerbResult.Unchanged;
            }
            m_OnePrefix = false;
            // A carry is removed first, whenever carry typing is active or no number is present.
            if (HasCarry && (m_TypingCarry || !HasValue))
            {
                // just remove the carry
                m_CarryValue = int.MinValue;
                m_TypingCarry = false;
                return VerbResult.Continuing;
            }
            // With no levels, the first press clears any symbol text and the next one clears all
            // four borders and the intercell mark.
            if (Values == null || Values.Length == 0)
            {
                if (!string.IsNullOrEmpty(m_TextContent))
                {
                    m_TextContent = "";
                    return VerbResult.Continuing;
                }
                for (int index = 0; index <= MAXLEVELS; ++index)
                    m_Edge[index] = false;
                m_Intercell = IntercellCharacters.None;
                return VerbResult.Continuing;
            }
            if (Values.Length > 1)
            {
                // On a stack, the top level is popped. Any shown text is rewritten to the new
                // top's number, or cleared when that top is not a real number.
                DiscardValue();
                if (!string.IsNullOrEmpty(m_TextContent))
                    m_TextContent = HasValue ? Values[0].ToString() : "";
            }
            else
            {
                // A single level is cleared together with its intercell mark and text, while the
                // borders stay for a later press.
                m_Intercell = IntercellCharacters.None;
                Values = null;
                m_TextContent = "";
            }
            return VerbResult.Continuing;
        }
        /// <summary>
        /// Either remove decimals, or: remove one digit of crossed-out number, or just the level
        /// </summary>
        /// <returns></returns>
        private VerbResult TypeBackSpace()
        {
            // In carry typing, backspace drops the carry's last digit: 37 becomes 3, and 3 becomes
            // no carry.
            if (m_TypingCarry)
            {
                if (!HasCarry)
                {
                    m_TypingCarry = false; // shouldn't have gotten into typing apparatus!
                    return VerbResult.Continuing;
                }
                if (m_CarryValue >= 10)
                    m_CarryValue /= 10;
                else
                    m_CarryValue = int.MinValue;
                return VerbResult.Continuing;
            }
            // handle display not underlying value
            if (!string.IsNullOrEmpty(m_TextContent))
            {
                // Text after an intercell mark loses one character and the value is reparsed, so
                // "05" becomes "0" with value 0.
                if (m_Intercell != IntercellCharacters.None && Values != null && Values.Length == 1 && m_TextContent.Length > 1)
                {
                    m_TextContent = m_TextContent.Substring(0, m_TextContent.Length - 1);
                    Values[0] = Utilities.IntVal(m_TextContent);
                    if (string.IsNullOrEmpty(m_TextContent))
                        DiscardValue();
                    return VerbResult.Continuing;
                }
                // Other text on a single level removes that level as well.
                if (Values != null && Values.Length == 1)
                {
                    DiscardValue();
                }
                m_TextContent = "";
                return VerbResult.Continuing;
            }
            // With no levels, backspace clears the intercell mark first, then the borders, and
            // otherwise has nothing to remove.
            if (Values == null || Values.Length == 0)
            {
                if (m_Intercell != IntercellCharacters.None)
                {
                    m_Intercell = IntercellCharacters.None;
                }
                else if (HasEdge)
                {
                    m_Edge[0] = m_Edge[1] = m_Edge[2] = m_Edge[3] = false;
                    Parent?.NotifyIndirectChange(this, ChangeAffects.StyleInformation);
                }
                else
                    return VerbResult.Rejected;
                return VerbResult.Continuing;
            }
            // value handling
            if (m_OnePrefix != false)
            {
                // A set one prefix is removed before any digit.
                m_OnePrefix = false;
                return VerbResult.Continuing;
            }
            if (Values[0] >= MINVALUE)
            {
                // Integer division truncates toward zero, so 123 becomes 12 and -34 becomes -3.
                if (Values[0] >= 10 || Values[0] <= -10)
                    Values[0] = Values[0] / 10;
                else if (Values[0] < 0 && Values.Length == 1)
                {
                    Values = null;
                    m_TextContent = "-";
                }
                else
                {
                    // A single digit becomes '?'. If it was the only level the level goes
                    // entirely; on a stack the '?' stays on top of the crossed numbers.
                    Values[0] = UNKNOWN;
                    if (Values.Length == 1)
                        DiscardValue();
                }
            }
            else
                DiscardValue();
            return VerbResult.Continuing;
        }
        /// <summary>
        /// Decimal point or thousands comma. Modal cases? intercells, or existing numbergrid ?
        /// </summary>
        /// <param name="ch"></param>
        /// <param name="page"></param>
        /// <returns></returns>
        private VerbResult TypeDecimal(char ch, Page page, bool simulated)
        {
            if (m_TypingCarry)
                return VerbResult.Unchanged;
            // With the Decimal_Between setting off, the localised decimal character is typed as
            // ordinary symbol text.
            if (!Globals.Root.CurrentConfig.ReadBoolean("Decimal_Between", true))
                return TypeSymbol(Strings.Item("Local_Decimal")[0], page, simulated);

            // A character matching the first character of the localised decimal string gives a
            // decimal point; any other separator character gives a thousands separator.
            IntercellCharacters add = ch == Strings.Item("Local_Decimal")[0] ? IntercellCharacters.DecimalPoint : IntercellCharacters.Separator;
            // A second decimal point on a cell that already has one changes nothing.
            if (m_Intercell == IntercellCharacters.DecimalPoint && add == IntercellCharacters.DecimalPoint)
                return VerbResult.Continuing; // no change, rapid typing probably
            if (HasValue) // force a move to add the .
            {
                // After a number, the grid moves one cell in the auto-move direction. The mark
                // goes on whichever of the two grids is on the right, because a mark is drawn on
                // its grid's left edge.
                VerbResult result = Navigate(new Size(AutoMove != AutoMoves.Left ? 1 : -1, 0), page, false, simulated);
                if (m_Spawned is NumberGrid grid)
                {
                    if (AutoMove == AutoMoves.Left)
                        m_Intercell = add;
                    else
                        grid.m_Intercell = add;
                }
                else
                {
                    // If navigation produced no grid, for example an equation or a refused cell,
                    // the mark is dropped and the key is rejected.
                    PlatformUtilities.LogSubError("NumberGrid type decimal, navigating didn't spawn", false, false, false);
                    return VerbResult.Rejected;
                }
                return result;
            }
            else
            {
                if (AutoMove == AutoMoves.Left)
                {
                    // Moving left with no number here, a right-hand neighbour that holds a number
                    // takes the mark, which puts it between the two cells.
                    if ((FindExisting(AdjacentPosition(new Size(1, 0), page), page) is NumberGrid right) && right.HasValue)
                    {
                        right.m_Intercell = add;
                        right.Parent.NotifyIndirectChange(right, ChangeAffects.RepaintNeeded | ChangeAffects.Bounds);
                        return VerbResult.Continuing;
                    }
                    m_Intercell = add; // beware sending a subsequent cursor 'back into bits it doesn't understand'
                }
                else
                {
                    // Otherwise the mark is placed only on a cell with no number, symbol or
                    // crossing, so a value can follow it.
                    if (!HasContent(true))
                        m_Intercell = add; // start with a point or thousands separator
                                           // otherwise cancel the addition
                }
                return VerbResult.Continuing;
            }
        }
        /// <summary>
        /// The basic sums/measurements symbols such as divide, plus, times,...
        /// Essentially 'letters' plus the 'exotic' symbols by internally using a negative value and text content
        /// </summary>
        /// <param name="ch"></param>
        /// <param name="page"></param>
        /// <param name="simulatedKey"></param>
        /// <returns></returns>
        private VerbResult TypeSymbol(char ch, Page page, bool simulatedKey)
        {
            // A carry, being typed or already present, blocks symbols.
            if (m_TypingCarry)
                return VerbResult.Unchanged;
            if (HasCarry)
                return VerbResult.Unchanged;

            // A symbol replaces every level and clears the prefix and intercell mark, so only the
            // text remains.
            Values = null;
            m_TextContent = ch.ToString();
            m_OnePrefix = false;
            m_Intercell = IntercellCharacters.None;
            return DoAutoMove(page, false, simulatedKey);
        }
        /// <summary>
        /// Currency symbol, could also be used for 'omegas'
        /// </summary>
        /// <param name="value"></param>
        /// <param name="page"></param>
        /// <param name="simulatedKey"></param>
        /// <returns></returns>
        private VerbResult TypeSpecialValue(int value, Page page, bool simulatedKey)
        {
            if (m_TypingCarry)
                return VerbResult.Unchanged;
            if (HasCarry)
                return VerbResult.Unchanged;

            // Only a cell with neither a number nor text takes a currency code; otherwise the key
            // is absorbed.
            if (HasValue)
                return VerbResult.Continuing;
            if (!string.IsNullOrEmpty(m_TextContent))
                return VerbResult.Continuing;
            EnsureValue();
            // The Value setter stores the code as it is, with no range check.
            Value = value;
            m_OnePrefix = false;
            m_Intercell = IntercellCharacters.None;
            return DoAutoMove(page, false, simulatedKey);
        }
        /// <summary>
        /// Update the carry prompts
        /// </summary>
        public override void CaretGain()
        {
            base.CaretGain();
            // Gaining the caret or changing selection always leaves carry typing.
            m_TypingCarry = false;
        }
        /// <summary>
        /// Cancel/finish any navigation flourishes when becomes unselected
        /// </summary>
        /// <param name="selected"></param>
        public override void NotifySelectedChanged(bool selected)
        {
            base.NotifySelectedChanged(selected);
            m_TypingCarry = false; // I guess others might matter? But this is typing
        }
        /// <summary>
        /// "RETURN" let's go to next row, according to left/right 
        /// Find the start of the previous row
        /// </summary>
        /// <param name="page"></param>
        /// <param name="simulatedKey"></param>
        /// <returns></returns>
        private VerbResult CarriageReturn(Page page, bool simulatedKey)
        {
            // Walks left from this cell, one normal cell width at a time, past cells holding
            // content, then moves one row down from the leftmost of them. With width 10 and filled
            // cells at x 30, 40 and 50, starting at 50 the walk stops at the empty 20 and the
            // target is x 30 on the next row.
            SizeF gridSize = NormalSizeOn(page);
            RectangleF rect = m_Bounds;
            do
            {
                rect.X -= gridSize.Width;
                // The same page-area and protection tests as MoveTo stop the walk.
                if (rect.Right < 0.1f)
                    break; // likely or impossible?
                else if (rect.Top > -0.1f)
                    break;
                else if (rect.Left > page.Size.Width - 0.1f)
                    break;
                else if (rect.Bottom < -page.Size.Height + 0.1f)
                    break;
                else if (!(Globals.Root.User == Users.Teacher || !Globals.Root.CurrentPage.EffectiveRestrictCreation
                    || page.PointPermitted(new PointF(rect.X + (rect.Width / 2f), rect.Y + (rect.Height / 2f)), 1)))
                    break;
                ISupportsNumberGrid grid = FindExisting(rect, page);
                // Only a grid with content extends the run; an empty grid or a free cell ends it.
                if (grid != null && grid.HasContent())
                    continue;
                else
                    break;
            } while (true);
            // fallen thru, position in rct is unoccupied (or empty number)
            rect.X += gridSize.Width;
            // The step back to the last filled cell and then one normal cell height down gives the
            // next row's start.
            rect.Y += gridSize.Height; // bottom of the row
            VerbResult result;
            (result, m_Spawned) = MoveTo(rect, page, !simulatedKey, this);
            return result;
        }
        /// <summary>
        /// Not a shape per se, but the variable that indicates there's another shape to hold as input
        /// </summary>
        /// <returns></returns>
        public override Shape Spawn()
        {
            // The pending shape is returned only once; a second call gives null until another
            // navigation sets it.
            Shape result = m_Spawned;
            m_Spawned = null;
            return result;
        }
        /// <summary>
        /// Perform an auto-move if an essential condition is met, and the user setting demands it
        /// </summary>
        /// <param name="navigateIfEmpty">Move regardless</param>
        /// <param name="simulatedKey"></param>
        private VerbResult DoAutoMove(Page page, bool navigateIfEmpty = false, bool simulatedKey = false)
        {
            // An empty cell stays put unless the caller forces a move, as '#' does.
            if (!HasContent() && !navigateIfEmpty)
                return VerbResult.Continuing;
            switch (AutoMove)
            {
                case AutoMoves.Off:
                    // With auto-move off, a cell with content completes editing instead of moving.
                    if (HasContent())
                        return VerbResult.Completed;
                    else
                        return VerbResult.Continuing;
                case AutoMoves.Left:
                    // Auto-moves pass cursorKey as false, so the mouse is not moved onto a
                    // protected target.
                    return Navigate(new Size(-1, 0), page, false, simulatedKey);
                case AutoMoves.Right:
                    return Navigate(new Size(1, 0), page, false, simulatedKey);
                default:
                    PlatformUtilities.LogSubError($"Unexpected {nameof(NumberGrid)}.{nameof(AutoMove)}: {AutoMove}", false, false, false);
                    return VerbResult.Unexpected;
            }
        }
        /// <summary>
        /// A little clunky, more overlooked global verbs, that words goes on here
        /// </summary>
        /// <param name="view"></param>
        /// <param name="code"></param>
        public void GlobalVerb(EditableView view, Functions.Codes code, Transaction transaction)
        {
            Equations.Equation started;
            switch (code)
            {
                // Both codes first turn this grid into an equation. The plain code starts code
                // entry in it; the fraction code issues the equation's divide verb.
                case Functions.Codes.NGEquation:
                    if ((started = StartEquation(false, transaction)) != null)
                        started.StartCode(view);
                    break;
                case Functions.Codes.NGEquationFraction:
                    if ((started = StartEquation(true, transaction)) != null)
                        started.DoGlobalVerb(Functions.Codes.EquationDivide, transaction);
                    break;
            }
        }
        /// <summary>
        /// Convert this NumberGrid at a document location to an equation.
        /// </summary>
        /// <param name="transaction"></param>
        /// <returns>New equation</returns>
        private Splash.Equations.Equation StartEquation(bool fraction, Transaction transaction)
        {
            // Stacked or carried grids are not converted, and null tells GlobalVerb to do nothing.
            if (Values?.Length > 1 || HasCarry)
                return null;

            // TypeDelete is called once on this grid before the equation takes its place.
            TypeDelete(); // clears underline etc (we create a cross in equation)
            Parent.NotifyIndirectChange(null, ChangeAffects.SubstituteCurrent);
            Page page = Globals.Root.CurrentPage;
            // The equation is anchored at the middle of the grid's left side and centred
            // vertically on it.
            Splash.Equations.Equation equation = new Equations.Equation(Geometry.MiddleLeft(Bounds), true);
            transaction.Create(equation);
            equation.TextStyle.VerticalAlignment = StringAlignment.Center;
            equation.CaretGain();
            page.AddNew(equation, transaction);
            // Only the plain equation is made the sole selection.
            if (!fraction)
                page.SelectOnly(equation); // leave fraction selected
            return equation;
        }
        /// <summary>
        /// MAXAR caps the cell aspect ratio and stretches refresh bounds for carries; MINSIZE and
        /// MAXSIZE bound the cell sides in NormalSizeOn.
        /// </summary>
        private const float MAXAR = 1.5f;
        private const float MINSIZE = 5;
        private const float MAXSIZE = 24;

        /// <summary>
        /// Check if the size matches the prevailing paper size (to handle resize and aspect ratio
        /// </summary>
        /// <returns></returns>
        private bool IsNormalSize(Page page)
        {
            // A grid counts as normal size when both sides are within 0.05 of the paper's cell
            // size; scaled grids instead use container shapes while navigating.
            SizeF gridSize = NormalSizeOn(page);
            return Math.Abs(m_Bounds.Width - gridSize.Width) < 0.05f && (Math.Abs(m_Bounds.Height - gridSize.Height) < 0.05f);
        }
        /// <summary>
        /// Size of NumberGrid on a given Page
        /// </summary>
        /// <param name="page">Page to check for size and Paper type</param>
        /// <returns>Recommended size of NumberGrid</returns>
        private static SizeF NormalSizeOn(Page page)
        {
            SizeF size;
            Paper paper = page.Paper;
            switch (paper.PaperType)
            {
                case Paper.Papers.Ruled:
                    // Ruled paper gives a square cell of the line spacing.
                    size = new SizeF(paper.YInterval, paper.YInterval);
                    break;
                case Paper.Papers.Square:
                case Paper.Papers.Graph:
                    // Graph paper gives a cell of GraphMultiple intervals. If one side exceeds 1.5
                    // times the other, it is divided by the rounded ratio, at least 2: 30 by 10
                    // becomes 10 by 10, and 20 by 10 becomes 10 by 10.
                    size = new SizeF(paper.XInterval * paper.GraphMultiple,
                        paper.YInterval * paper.GraphMultiple);
                    if ((size.Width / size.Height) > MAXAR)
                    {
                        size.Width /= Math.Max(2, (int)Math.Round(size.Width / size.Height)); // may need sudokus on unusually well-graphed paper
                    }
                    else if (size.Height / size.Width > MAXAR)
                    {
                        size.Height /= Math.Max(2, (int)Math.Round(size.Height / size.Width));
                    }
                    break;
                default:
                    // Any other paper gives a 10 by 10 cell.
                    size = new SizeF(10, 10);
                    break;
            }
            // Both sides are halved together while either exceeds 24, then doubled while either is
            // below 5, keeping the aspect: 40 by 40 becomes 20 by 20, and 3 by 3 becomes 6 by 6.
            while (size.Width > MAXSIZE || size.Height > MAXSIZE)
            {
                size.Width /= 2;
                size.Height /= 2;
            }
            while (size.Width < MINSIZE || size.Height < MINSIZE)
            {
                size.Width *= 2;
                size.Height *= 2;
            }
            return size;
        }

        /// <summary>
        /// Gauge the rectangle the grid generated by a click having landed here would come to occupy
        /// </summary>
        /// <param name="click"></param>
        /// <param name="page"></param>
        /// <returns></returns>
        private static RectangleF BoundsClickPosition(PointF click, Page page)
        {
            // A suitable container shape under the click fixes the cell instead of the paper grid.
            Shape containerShape = FindPossibleContainerShape(click, page);
            if (containerShape != null)
            {
                RectangleF bounds = BoundsFromContainerShape(containerShape);
                // but look to see whether there's an existing NumberGrid centred on here
                Shape existing = page.HitTestAll(Geometry.Centre(bounds), 1, Shapes.NumberGrid, true, false).FirstOrDefault();
                // An existing grid centred in that container is reused so its exact bounds stay.
                return existing == null ? bounds : existing.Bounds;
            }

            SizeF gridSize = NormalSizeOn(page);
            PointF origin = page.Paper.Origin;
            // The click is snapped to the paper grid, measured from the paper origin with the Y
            // offset applied opposite to X. With a cell of 10, origin (2, 3) and a click at (27,
            // -14), rem is (25, -11) and snaps to (20, -20). The resulting cell is (22, -23) to
            // (32, -13), which contains the click.
            PointF rem = new PointF(click.X - origin.X, click.Y + origin.Y);
            rem = new PointF((float)Math.Floor(rem.X / gridSize.Width) * gridSize.Width,
                (float)Math.Floor(rem.Y / gridSize.Height) * gridSize.Height);
            rem = new PointF(rem.X + origin.X, rem.Y - origin.Y);
            return new RectangleF(rem, gridSize);
        }
        /// <summary>
        /// Find a shape ie. RectangleShape or existing NumberGrid, with the 'code' of a natural Number box container
        /// </summary>
        /// <param name="point"></param>
        /// <param name="page"></param>
        /// <returns></returns>
        static private Shape FindPossibleContainerShape(PointF point, Page page)
        {
            // Hits smaller than the cell, or than 7 if that is less, are skipped.
            float gridSize = Geometry.SmallestDimension(NormalSizeOn(page));
            float sensitivity = Math.Min(gridSize, 7);
            bool tolerateLarge = page.TypedAnswers || page.EffectiveRestrictCreation;
            foreach (Shape hit in page.HitTestAll(point, 1, Shapes.Any, true, true))
            {
                float hitSize = Geometry.SmallestDimension(hit.Bounds.Size);
                // Hits more than three cells across are skipped unless the page tolerates large
                // boxes or the hit is a rectangle, answer box or number grid. The first remaining
                // hit flagged EntryAreaMeaningful is returned.
                if (hitSize < sensitivity)
                    continue;
                else if (hitSize > gridSize * 3 && !tolerateLarge && !((hit is RectangleShape) || ShapeTypeIsNaturalAnswerBox(hit.ShapeCode)
                    || (hit.ShapeCode == Shapes.NumberGrid)))
                    continue;
                else if (hit.Flags.HasFlag(GeneralFlags.EntryAreaMeaningful))
                    return hit;
            }
            return null;
        }
        static private RectangleF BoundsFromContainerShape(Shape shape)
        {
            // The cell is a square whose side is the container's smaller dimension, centred in it.
            float sensitivity = Geometry.SmallestDimension(shape.Bounds.Size);
            RectangleF bounds = new RectangleF(Geometry.Centre(shape.Bounds).X - (sensitivity / 2), Geometry.Centre(shape.Bounds).Y - (sensitivity / 2),
                sensitivity, sensitivity);
            // A strip wider than two sides aligns the square to its left end; otherwise a column
            // taller than three sides aligns it to the top. For example, a 100 by 20 strip gives a
            // 20 by 20 square at its left end.
            if (shape.Bounds.Width > sensitivity * 2)
                bounds.X = shape.Bounds.X;
            else if (shape.Bounds.Height > sensitivity * 3)
                bounds.Y = shape.Bounds.Y;
            return bounds;
        }
        /// <summary>
        /// Squares, Thin Rectangles and table cells: these are 'answer boxes'
        /// </summary>
        /// <param name="shapeCode"></param>
        /// <returns></returns>
        private static bool ShapeTypeIsNaturalAnswerBox(Shapes shapeCode)
        {
            return shapeCode == Shapes.Square || shapeCode == Shapes.LandmarkSquare ||
                        shapeCode == Shapes.OrthogonalRectangle || shapeCode == Shapes.TableCell;
        }
        /// <summary>
        /// Find existing NumberGrid, but the given rect centred about the given rect ("a bit of a cheat-ish")
        /// </summary>
        internal static ISupportsNumberGrid FindExisting(RectangleF rct, Page page)
        {
            // Shrinking by 0.05 on each side keeps a neighbour that only shares an edge from
            // matching. The first hit that implements ISupportsNumberGrid is returned, and MoveTo
            // checks whether that hit is an equation.
            rct.Inflate(-(float)0.05, -(float)0.05);
            // hit testing inflates hits by a page-size-dependent delta, so use the sround the proposed location rather than a point, and switch off the extra fudge factor
            return page.HitTestAll(rct, 1, Shapes.Any, false).OfType<ISupportsNumberGrid>().FirstOrDefault();
        }
        /// <summary>
        /// Get the position of a cell adjacent on 'sz'
        /// </summary>
        /// <param name="sz"></param>
        /// <returns>Rectangle adjacent to us</returns>
        private RectangleF AdjacentPosition(Size sz, Page page)
        {
            // The step is this grid's own size, so a scaled grid steps by its scaled width and
            // height.
            RectangleF res = m_Bounds;
            res.X += m_Bounds.Width * sz.Width;
            res.Y += m_Bounds.Height * sz.Height;
            return res;
        }
        /// <summary>
        /// Exposed helper function to start a number at a point
        /// </summary>
        /// <param name="pt"></param>
        /// <param name="page"></param>
        /// <returns></returns>
        internal static (Shape.VerbResult result, Shape shape) TryStartNumberAt(PointF pt, Page page)
        {
            // Without a calling grid, an existing grid at the snapped cell is spawned as it is;
            // otherwise a new grid is made. The mouse may move there.
            return MoveTo(BoundsClickPosition(pt, page), page, true, null);
        }
        /// <summary>
        /// Determine whether the new location returns a NumberGrid that's suitable, already, or invalid, or
        /// an empty NumberGrid that doesn't matter (can just move us, discard it). The location must be on-page
        /// </summary>
        /// <param name="newRect">Would-be position</param>
        /// <param name="page">Current page</param>
        /// <param name="fromGrid">Explicit caller (for empty grid disposal) else null</param>
        /// <param name="moveMouse">Suggestion of whether to move the target cell - grabber set mouse position initially itself & scanners/keystrokes needn't</param>
        /// <param name="moveMouseIfProtected">Override no-movement of cursor rule when target location is protected</param>
        private static (Shape.VerbResult result, Shape spawn) MoveTo(RectangleF newRect, Page page, bool moveMouse,
            NumberGrid fromGrid, bool moveMouseIfProtected = false)
        {
            // The four tests refuse a rectangle that reaches less than 0.1 into the page area,
            // which spans X from 0 to the page width and Y from minus the page height to 0.
            if (newRect.Right < 0.1f)
                return (VerbResult.Unchanged, null);
            if (newRect.Top > -0.1f)
                return (VerbResult.Unchanged, null);
            if (newRect.Left > page.Size.Width - 0.1f)
                return (VerbResult.Unchanged, null);
            if (newRect.Bottom < -page.Size.Height + 0.1f)
                return (VerbResult.Unchanged, null);
            bool protectedLocation = false;
            // Outside teacher mode, a page that restricts creation refuses cells whose centre is
            // not a permitted point.
            if (Globals.Root.User != Users.Teacher && Globals.Root.CurrentPage.EffectiveRestrictCreation && !page.PointPermitted(Geometry.Centre(newRect), 1))
                protectedLocation = true;
            // The mouse moves to 60% across and 80% down the target. On a protected target this
            // happens only when moveMouseIfProtected allows it, before the target is refused.
            if (moveMouse && Globals.Root.CurrentConfig.ReadBoolean("NumberGrid_MouseMove", true) && (!protectedLocation || moveMouseIfProtected))
                page.NotifyIndirectChange(null, ChangeAffects.MoveMouse | ChangeAffects.ScrollIntoView,
                    new RectangleF(newRect.X + (newRect.Width * 0.6f), newRect.Top + (newRect.Height * 0.8f), 0, 0));
            if (protectedLocation)
                return (VerbResult.Rejected, null);
            ISupportsNumberGrid existing = FindExisting(newRect, page);
            if (existing != null)
            {
                Shape result = (Shape)existing;
                if (result is Equations.Equation equation)
                    equation.CaretGain();
                // An existing grid or equation is spawned while the caller keeps its content. If
                // the caller is empty, Substitute lets the existing one replace it.
                if (fromGrid?.HasContent() ?? true)
                    return (VerbResult.Spawn, result);
                return (VerbResult.Substitute, result);
            }
            else if (fromGrid?.HasContent() == false)
            {
                page.NotifyIndirectChange(fromGrid, ChangeAffects.RepaintNeeded);
                fromGrid.m_Bounds = newRect;
                return (VerbResult.Continuing, null);
            }
            // Otherwise a new grid is created in the cell and given the default styles.
            NumberGrid result2 = new NumberGrid();
            result2.m_Bounds = newRect;
            page.NotifyIndirectChange(result2, ChangeAffects.ApplyDefaultStyles);
            return (VerbResult.Spawn, result2);
        }
        /// <summary>
        /// The simple 'move mouse and spawn another' becomes a lot more, as it may need to scale, reposition
        /// and even restyle itself (whether to support tables, or handling aspect ratios of freescaled sheets
        /// and (real or simulated) <paramref name="direction"/> indicates direction
        /// </summary>
        private VerbResult Navigate(Size direction, Page page, bool cursorKey, bool simulatedKey)
        {
            // prospective position
            RectangleF newRect = AdjacentPosition(direction, page);
            // A scaled grid looks for an answer box container at the target and ignores it when it
            // is the same container this grid sits in.
            if (!IsNormalSize(page)) // uncommon if grid has been scaled, or handrect-canonical set created
            {
                Shape next = FindPossibleContainerShape(Geometry.Centre(newRect), page);
                if (next != null)
                {
                    Shape prev = FindPossibleContainerShape(Geometry.Centre(m_Bounds), page);
                    if (prev == next)
                        next = null; // could still be confusing Tab auto-add if there are more cells to add
                }
                else if (page.TypedAnswers) // look to scaled numbergrids to help with width-changing, and top-left return
                    next = FindAnswerBox(Geometry.Centre(m_Bounds), direction, page);

                if (next != null)
                    newRect = BoundsFromContainerShape(next);
            }
            (VerbResult result, Shape spawned) = MoveTo(newRect, page, !simulatedKey, this, cursorKey);
            m_Spawned = spawned;
            // Entering an equation while moving right puts its caret at the start.
            if ((m_Spawned is Equations.Equation equation) && (direction.Width > 0))
                equation.GoHome();
            return result;
        }
        /// <summary>
        /// The box whose center is closest to the required direction - <paramref name="source"/> - may not have
        /// kept it's center with a scaling operation!
        /// </summary>
        static private Shape FindAnswerBox(PointF source, Size direction, Page page)
        {
            Shape result = null;
            float distance = float.MaxValue;
            foreach (Shape shape in page)
            {
                // Protected create-within shapes and any shape containing the source point are
                // skipped.
                if (shape.Protect.HasFlag(ProtectOptions.CreateWithin)) continue; // the protected original for a scaled valid grid will seem to match the above
                if (shape.Bounds.Contains(source)) continue; // excluding ourselves in the above, I've decided that overlap of indirectly proposed bounds isn't "closest to" but closer to the "actual"
                PointF centre = Geometry.Centre(shape.Bounds);
                float delta_x = centre.X - source.X, delta_y = centre.Y - source.Y;
                float currently = 0f;
                // Shapes behind the direction of travel are skipped. Moving right, a shape scores
                // its X distance plus three times its Y offset, and it must lie within a cone
                // where the Y offset is at most three times the X distance. A box at (+10, +2)
                // scores 16 and beats one at (+20, 0) scoring 20.
                switch (Math.Sign(direction.Width))
                {
                    case -1: if (delta_x > 0) continue; currently -= delta_x; break;
                    case 0: if (Math.Abs(delta_x) > Math.Abs(delta_y * 3)) continue; currently += Math.Abs(delta_x * 3); break;
                    case 1: if (delta_x < 0) continue; currently += delta_x; break;
                }
                switch (Math.Sign(direction.Height))
                {
                    case -1: if (delta_y > 0) continue; currently -= delta_y; break;
                    case 0: if (Math.Abs(delta_y) > Math.Abs(delta_x * 3)) continue; currently += Math.Abs(delta_y * 3); break;
                    case 1: if (delta_y < 0) continue; currently += delta_y; break;
                }
                // The lowest score wins; null means nothing lies in that direction.
                if (currently < distance)
                {
                    distance = currently;
                    result = shape;
                }
            }
            return result;
        }
        private VerbResult NavigateToEmpty(Size sz, Page page, bool simulatedKey)
        {
            // Steps by whole normal cells, unlike Navigate, until leaving the page, hitting a
            // protected cell, finding a free cell, or finding an empty grid.
            SizeF gridSize = NormalSizeOn(page);
            RectangleF rect = m_Bounds;
            do
            {
                rect.X += gridSize.Width * sz.Width;
                rect.Y += gridSize.Height * sz.Height;
                if (rect.Right < 0.1f)
                    return VerbResult.Unchanged;
                else if (rect.Top > -0.1f)
                    return VerbResult.Unchanged;
                else if (rect.Left > page.Size.Width - 0.1f)
                    return VerbResult.Unchanged;
                else if (rect.Bottom < -page.Size.Height + 0.1f)
                    return VerbResult.Unchanged;
                // next clause compresses two concerns about restricted content
                else if (!(Globals.Root.User == Users.Teacher || !Globals.Root.CurrentPage.EffectiveRestrictCreation
                    || page.PointPermitted(new PointF(rect.X + (rect.Width / 2f), rect.Y + (rect.Height / 2f)), 1)))
                    return VerbResult.Unchanged;
                ISupportsNumberGrid grid = FindExisting(rect, page);
                if (grid == null)
                    break;
                // An existing empty grid is reused and spawned. A grid with content keeps the walk
                // going.
                if (!grid.HasContent())
                {
                    m_Spawned = (Shape)grid;
                    if (!simulatedKey)
                        Parent.NotifyIndirectChange(this, ChangeAffects.MoveMouse,
                            new RectangleF(rect.X + (rect.Width * SUBSEQUENT), rect.Top + (rect.Height * 0.8f), 0, 0));
                    return VerbResult.Spawn;
                }
            } while (true);
            // The mouse targets the free cell at 60% across and 80% down unless the key was
            // simulated.
            if (!simulatedKey)
                Parent.NotifyIndirectChange(this, ChangeAffects.MoveMouse,
                    new RectangleF(rect.X + (rect.Width * SUBSEQUENT), rect.Top + (rect.Height * 0.8f), 0, 0));
            // An empty grid relocates itself to the free cell instead of spawning a new one.
            if (!HasContent())
            {
                Parent.NotifyIndirectChange(this, ChangeAffects.RepaintNeeded);
                m_Bounds = rect;
                return VerbResult.Continuing;
            }
            m_Spawned = new NumberGrid() { m_Bounds = rect };
            Parent.NotifyIndirectChange(m_Spawned, ChangeAffects.ApplyDefaultStyles);
            return VerbResult.Spawn;
        }
        /// <summary>
        /// Ensure that the Values array exists with one element, and is non-negative
        /// </summary>
        private void EnsureValue()
        {
            // Leaves at least one level and replaces a placeholder code on top with 0.
            if (Values == null || Values.Length == 0)
                AddValue();
            if (Values[0] < MINVALUE) // case MINVALUE may have been handled in TypeDigit()
                Values[0] = 0;
        }
        /// <summary>
        /// Add a value entry
        /// </summary>
        private void AddValue()
        {
            // Creating the first level updates the prompts, since HasValue can now change.
            if (Values == null)
            {
                Values = new int[1];
                Parent?.NotifyIndirectChange(this, ChangeAffects.UpdatePrompts);
            }
            else
            {
                // Older levels shift up one index and the new top is -1 until the caller sets it:
                // [7] becomes [-1, 7].
                Array.Resize(ref Values, Values.Length + 1);
                for (int index = Values.Length - 1; index >= 1; --index)
                    Values[index] = Values[index - 1];
                Values[0] = -1;
            }
        }
        private void DiscardValue()
        {
            // Removing the only level sets Values to null and refreshes the prompts.
            if (Values == null || Values.Length <= 1)
            {
                Values = null;
                Parent.NotifyIndirectChange(this, ChangeAffects.UpdatePrompts);
                return;
            }
            // Levels shift down over index 0, so [?, 12, 5] becomes [12, 5].
            for (int index = 1; index <= Values.Length - 1; ++index)
                Values[index - 1] = Values[index];
            Array.Resize(ref Values, Values.Length - 2 + 1);
        }
        public int Value
        {
            get
            {
                // Placeholders and negative numbers read as 0.
                if (Values != null && Values.Length != 0)
                    return Values[0] < 0 ? 0 : Values[0];
                return 0;
            }

            // The setter writes index 0 as given, creating a one-level array when there is none.
            set
            {
                if (Values == null)
                    Values = new int[1];
                Values[0] = value;
            }
        }

        private bool HasCarry { get => m_CarryValue > int.MinValue; }

        private bool DrawIsTypingShape;
        public override void Draw(Canvas gr, float scale, float coordScale, StaticView view, InvalidationBuffer buffer, int fillAlpha = 255, int edgeAlpha = 255)
        {
            // Records whether this grid is the view's typing shape for PrepareDraw, which cannot
            // see the view.
            DrawIsTypingShape = view?.TypingShape(true) == this;
            base.Draw(gr, scale, coordScale, view, buffer, fillAlpha, edgeAlpha);
        }
        protected override void PrepareDraw(Shape.DrawResources resources)
        {
            base.PrepareDraw(resources);
            // In the focal view, outside the base buffer, the typing cell gets a translucent
            // yellow fill and, while being created, a highlight outline.
            if (resources.ViewIsFocal && DrawIsTypingShape && resources.Buffer != InvalidationBuffer.Base)
            {
                resources.CustomBrush = resources.Graphics.CreateFill(Color.FromArgb(0x50, Color.Yellow));
                if (this.Status == StatusValues.Creating)
                    resources.MainPen = resources.Graphics.CreateStroke(Shape.CurrentHighlightColour, .2f + resources.HIGHLIGHTEXTRAWIDTH);
            }

            if (resources.EdgeAlpha > 0)
            {
                Color col = this.TextStyle.Colour;
                // A fully transparent style colour falls back to the default text colour.
                if (col.A == 0)
                    col = this.GetDefaultTextColour();
                resources.TextBrush = resources.Graphics.CreateFill(col);
            }
            // The red crossing pen exists only when levels are stacked, with its alpha taken from
            // the edge alpha.
            if (resources.EdgeAlpha > 0 && Values != null && Values.Length > 1)
                resources.CustomPen = resources.Graphics.CreateStroke(Color.FromArgb(resources.EdgeAlpha, 0xff, 0x00, 0x00),
                    0.2f);
            // A 0.4 wide black pen is made only when at least one border is set.
            if (m_Edge[0] || m_Edge[1] || m_Edge[2] || m_Edge[3])
                resources.TextBoundsPen = resources.Graphics.CreateStroke(Color.FromArgb(resources.EdgeAlpha, Color.Black),
                    0.4f);
        }
        protected override void PrepareHighlight(Shape.DrawResources resources)
        {
            base.PrepareHighlight(resources);
            resources.MainPen = resources.Graphics.CreateStroke(Shape.CurrentHighlightColour,
                 .2f + resources.HIGHLIGHTEXTRAWIDTH);
        }
        protected override void InternalDraw(Canvas gr, Shape.DrawResources resources)
        {
            if (resources.CustomBrush != null || resources.MainPen != null)
            {
                RectangleF rect = m_Bounds;
                // While typing a carry, the highlight covers only the carry strip, which starts a
                // sixth of the height above the bottom and is half the height tall, so it reaches
                // below the cell.
                if (m_TypingCarry)
                {
                    // providing such a small number of pixel rows to draw inside that occasional antialiasing artifacts are plausible !
                    rect = new RectangleF(rect.X, rect.Bottom - (rect.Height / 6f), rect.Width, rect.Height / 2f);
                }
                gr.Rectangle(rect, resources.MainPen, resources.CustomBrush);
            }
            if (resources.TextBoundsPen != null)
            {
                if (Edge(Edges.Bottom))
                    gr.DrawLine(m_Bounds.Left, m_Bounds.Bottom, m_Bounds.Right, m_Bounds.Bottom, resources.TextBoundsPen);
                if (Edge(Edges.Top))
                    gr.DrawLine(m_Bounds.Left, m_Bounds.Top, m_Bounds.Right, m_Bounds.Top, resources.TextBoundsPen);
                if (Edge(Edges.Left))
                    gr.DrawLine(m_Bounds.Left, m_Bounds.Bottom, m_Bounds.Left, m_Bounds.Top, resources.TextBoundsPen);
                if (Edge(Edges.Right))
                    gr.DrawLine(m_Bounds.Right, m_Bounds.Bottom, m_Bounds.Right, m_Bounds.Top, resources.TextBoundsPen);
            }
            if ((Values != null && Values.Length != 0) || !string.IsNullOrEmpty(m_TextContent) || HasCarry || m_TypingCarry)
            {
                int level = 0;
                RectangleF textBounds = m_Bounds;
                Font font;
                // The carry digit, or '?' while it is being typed, is drawn in blue at half the
                // cell height, right-aligned in that strip.
                if (HasCarry || m_TypingCarry)
                {
                    if (resources.TextBrush != null)
                    {
                        font = GetFont(textBounds.Height / 2);
                        RectangleF carryBounds = new RectangleF(textBounds.Left, textBounds.Bottom - (textBounds.Height / 6f),
                            textBounds.Width, textBounds.Height / 2f);
                        string txt = HasCarry ? m_CarryValue.ToString() : "?";
                        gr.DrawString(txt, font, gr.BlueBrush, carryBounds, GraphicsUtilities.StringFormatCentreRight);
                    }
                }
                do
                {
                    RectangleF rectText = textBounds, rectNext = textBounds;
                    // Every level except the last is shrunk, and the next level's area is derived
                    // from it.
                    if (Values != null && level < Values.Length - 1)
                    {
                        // Crossed layout: this level takes the top-left 70%, and the next level
                        // takes the bottom-right 60%. On a 10 unit cell, that is 7 by 7 at the
                        // corner and 6 by 6 offset by 4.
                        if (m_Crossed)
                        {
                            rectText.Width *= CURRENT;
                            rectText.Height *= CURRENT;
                            rectNext.X += rectNext.Width * (1 - SUBSEQUENT);
                            rectNext.Width *= SUBSEQUENT;
                            rectNext.Y += rectNext.Height * (1 - SUBSEQUENT);
                            rectNext.Height *= SUBSEQUENT;
                        }
                        else if (level == 0)
                        {
                            // Uncrossed layout: the top level takes 80%, and the level below is
                            // the same size, offset 35% right and 20% down.
                            rectText.Width *= 0.8f;
                            rectText.Height *= 0.8f; // shrinking lines rather shrinking text ABD? Dunno
                            rectNext.X += rectNext.Width * 0.35f;
                            rectNext.Width = rectText.Width;
                            rectNext.Y += rectNext.Height * 0.2f;
                            rectNext.Height = rectText.Height;
                        }
                    }

                    if (resources.TextBrush != null)
                    {
                        string txt = "";
                        float size = rectText.Height;
                        // Text replaces the last level, or stands alone when there are no levels.
                        if (!string.IsNullOrEmpty(m_TextContent) && (Values == null || level == Values.Length - 1))
                            txt = m_TextContent;
                        else if (Values != null)
                        {
                            if (Values[level] == UNKNOWN)
                                txt = "?";
                            else if (Values[level] == DECIMALPOINT)
                            {
                                // The decimal point is drawn at double size and raised by a
                                // quarter height.
                                txt = Strings.Item("Local_Decimal");
                                size *= 2;
                                rectText.Y -= rectText.Height / 4;
                            }
                            else if (Values[level] == CURRENCY)
                                txt = Strings.Item("Local_Currency");
                            else if (Values[level] == SUBCURRENCY)
                                txt = Strings.Item("Currency_SubUnit");
                            else if (Values[level] >= MINVALUE)
                                txt = Values[level].ToString();
                            else
                                txt = "?";
                        }
                        // Text starts at 60% of the area height when longer than one character,
                        // otherwise 70%.
                        size *= txt.Length > 1 ? SUBSEQUENT : CURRENT; // becasue WS draws text in a low corner
                        // Numbers shrink further by their corner characters, counting the prefix.
                        // For a height of 10, "123" gives 6 times 0.7, which is 4.2, and four
                        // characters give 3.36.
                        if (Values != null && Values.Length > level && Values[level] >= MINVALUE) // shrink longer numbers
                        {
                            int cornerChars = txt.Length + (m_OnePrefix ? 1 : 0);
                            if (cornerChars >= 3)
                                size *= CURRENT;
                            if (cornerChars >= 4)
                                size *= 0.8f;
                        }
                        font = GetFont(size);
                        if (m_OnePrefix && level == 0)
                        {
                            // The number sits three quarters of the way across the spare width and
                            // is centred vertically. The small '1' at 75% size is right-aligned in
                            // the space to its left.
                            RectangleF bounds = gr.MeasureTextExact(txt, font, TextEngine.BIGRECTANGLE,
                                GraphicsUtilities.StringFormatMeasureLine, int.MaxValue, true); // not enough left-ish 'extra bounds'
                            PointF drawAt = new PointF(rectText.Left + ((rectText.Width - bounds.Width) * 3f / 4f) - bounds.Left,
                                rectText.Top + ((rectText.Height - bounds.Height) / 2f));
                            gr.DrawString(txt, font, resources.TextBrush, drawAt);
                            // 'add' a 'one' for 11-19, but aligned to the central digit
                            font = GetFont(font.Size * 0.75f);
                            RectangleF rectOne = new RectangleF(rectText.Left, drawAt.Y, drawAt.X + bounds.Left - rectText.Left,
                                bounds.Height);
                            gr.DrawString("1", font, gr.BlackBrush, rectOne, GraphicsUtilities.StringFormatTopRight);
                        }
                        else if (!m_Crossed && Values != null && Values.Length > 1 && txt.Length > 1)
                        {
                            // A multi-character level in the uncrossed layout is left-aligned so
                            // the offset level beside it stays clear.
                            gr.DrawString(txt, font, resources.TextBrush,
                                rectText, GraphicsUtilities.StringFormatCentreLeft);
                        }
                        else
                            gr.DrawString(txt, font, resources.TextBrush, rectText, GraphicsUtilities.StringFormatCentreCentre);
                    }

                    // Each level after the first gets a diagonal stroke from bottom-left to
                    // top-right when crossed.
                    if (level > 0 && resources.CustomPen != null && m_Crossed)
                        gr.DrawLine(rectText.X, rectText.Bottom, rectText.Right, rectText.Y, resources.CustomPen);
                    textBounds = rectNext;
                    ++level;
                } while (Values != null && level <= Values.Length - 1);
            }
            if (m_Intercell != IntercellCharacters.None)
            {
                Font font = GetFont(m_Bounds.Height * 0.8f);
                string txt = m_Intercell == IntercellCharacters.DecimalPoint ? Strings.Item("Local_Decimal") : Strings.Item("Local_ThousandsSeparator");
                // The mark is drawn at 80% of the cell height, top-centred in a box two cells wide
                // centred on the left edge.
                gr.DrawString(txt, font, gr.BlackBrush, new Rectangle((int)(m_Bounds.Left - m_Bounds.Width), (int)m_Bounds.Top,
                    (int)(m_Bounds.Width * 2), (int)m_Bounds.Height), GraphicsUtilities.StringFormatTopCentre);
            }
        }
        /// <summary>
        /// Size maps to number of pixels height
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        private static Font GetFont(float size)
        {
            // Sizes are matched as exact floats, and each new size adds a pixel-unit sans-serif
            // font to the shared cache.
            if (g_Fonts.ContainsKey(size))
                return g_Fonts[size];
            Font font = new Font(FontFamily.GenericSansSerif, size, FontStyle.Regular, GraphicsUnit.Pixel);
            g_Fonts.Add(size, font);
            return font;
        }

        public override RectangleF RefreshBounds(bool withShadow = false)
        {
            RectangleF bounds = base.RefreshBounds(withShadow);
            // An intercell mark extends the refresh area one unit left to cover the mark's
            // overhang.
            if (m_Intercell != IntercellCharacters.None)
            {
                bounds.X -= 1;
                bounds.Width += 1;
            }
            if (m_TypingCarry || HasCarry)
                bounds.Height *= MAXAR; // better too much than not enough
            return bounds;
        }
        public override void CheckIntersectionsWithBezier(Shape shape, int shapeIndex, PointF[] Q)
        {
        }
        public override List<GrabSpot> GetGrabSpots(float scale)
        {
            // Returning null gives the grid no grab spots.
            return null;
        }
        public override void Load(DataReader reader)
        {
            base.Load(reader);
            // An empty saved list becomes null, matching Save's writing of null as an empty array.
            Values = reader.ReadListInteger().ToArray();
            if (Values.Length == 0)
                Values = null;
            m_OnePrefix = reader.ReadBoolean();
            // From version 106 the intercell kind is a byte; older files hold a bool that maps to
            // a decimal point.
            if (reader.Version >= 106)
                m_Intercell = (IntercellCharacters)reader.ReadByte();
            else
                m_Intercell = reader.ReadBoolean() ? IntercellCharacters.DecimalPoint : IntercellCharacters.None;
            int edge = reader.ReadInt32();
            // Bit i of the mask sets edge i, for example 5 sets Top and Bottom.
            for (int index = 0; index <= 3; ++index)
                m_Edge[index] = (1 << index & edge) > 0;
            TextStyle = TextStyleC.Read(reader);
            m_TextContent = reader.ReadString();
            // Files before version 68 used other placeholder codes on the top level; they are
            // mapped to the current constants.
            if (reader.Version < 68 && Values != null && Values.Length != 0)
            {
                switch (Values[0])
                {
                    case -9:
                        Values[0] = DECIMALPOINT;
                        break;
                    case -10:
                        Values[0] = CURRENCY;
                        break;
                    case -12:
                        Values[0] = SUBCURRENCY;
                        break;
                    case -1:
                        Values[0] = UNKNOWN;
                        break;
                }
            }
            // The crossed flag is read from version 68 and the carry from version 101; older files
            // keep the field defaults.
            if (reader.Version >= 68)
                m_Crossed = reader.ReadBoolean();
            if (reader.Version >= 101)
                m_CarryValue = reader.ReadInt32();
        }
        public override void Save(DataWriter writer)
        {
            base.Save(writer);
            // Fields are written in the same order Load reads them, under the same version checks.
            writer.Write(Values ?? new int[0]);
            writer.Write(m_OnePrefix);
            if (writer.Version >= 106)
                writer.WriteByte((byte)m_Intercell);
            else
                writer.Write(m_Intercell != IntercellCharacters.None);
            int num = 0;
            for (int index = 0; index <= 3; ++index)
            {
                if (m_Edge[index])
                    num += 1 << index;
            }
            writer.Write(num);
            TextStyle.Write(writer);
            writer.Write(m_TextContent);
            if (writer.Version >= 68)
                writer.Write(m_Crossed);
            if (writer.Version >= 101)
                writer.Write(m_CarryValue);
        }
        public override void CopyFrom(Datum other, Datum.CopyDepth depth, Mapping mapID)
        {
            base.CopyFrom(other, depth, mapID);
            NumberGrid other2 = (NumberGrid)other;
            // The levels are copied only for a full copy, as a cloned array; the other fields are
            // copied at every depth.
            if (depth >= Datum.CopyDepth.Full)
            {
                if (other2.Values == null)
                    Values = null;
                else
                    Values = (int[])other2.Values.Clone();
            }
            m_OnePrefix = other2.m_OnePrefix;
            // The edge array is cloned so the two grids do not share border flags.
            m_Edge = (bool[])other2.m_Edge.Clone();
            m_Intercell = other2.m_Intercell;
            m_TextContent = other2.m_TextContent;
            m_Crossed = other2.m_Crossed;
            m_CarryValue = other2.m_CarryValue;
        }
    }
}
