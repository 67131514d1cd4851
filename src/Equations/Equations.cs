/*
 * Implements an equation shape whose content is a tree of EquationFragment objects held in an
 * EquationTextEngine and edited through the shared caret. Start either hands a click to an
 * equation already under the pointer or initialises a new one at the snapped point, and the
 * equation then takes the caret. Keys arrive at CombinedKey, which routes them to navigation,
 * deletion, plain typing or structural verbs. DoGlobalVerb and DoAction build powers, subscripts,
 * brackets and matrices and insert them at the caret. After each structural change the text is
 * formatted again and the caret coordinates recalculated. Static fields hold what every equation
 * shares: the spawn handed back by Spawn and the state of '#' code entry.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System.ServiceModel;
using System.ComponentModel;
using Splash.Functions;
using Splash.Equations;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
namespace Splash.Equations
{
    /// <summary>
    /// An Equation.
    /// </summary>
    public partial class Equation : Shape, ISupportsNumberGrid
    {
        /// <summary>
        /// Builds a preview bitmap of a matrix layout: the bracket picture is loaded at the
        /// requested size, and a grid of black dots with one dot per cell is drawn over its central
        /// half.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal static Bitmap GetMatrixSampleImage(MatrixAction action, int size)
        {
            // Only '[' and '{' choose a named picture; '(' and any other character leave the
            // suffix empty, which loads the picture whose name has no bracket type.
            string bType = "";
            switch (action.Bracket)
            {
                case '[':
                    bType = "Square";
                    break;
                case '{':
                    bType = "Curly";
                    break;
            }
            var bitmap = (Bitmap)GUIUtilities.VariableSizeImage("Verb", "_EquationMatrix" + bType + "Bracket", size);
            // The dots are drawn on a fresh 32-bit ARGB bitmap of the same size, with the loaded
            // picture copied in first, so the loaded bitmap itself is never drawn on.
            var result = new Bitmap(bitmap.Width, bitmap.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            // The loaded picture may not match the requested size, so its actual width drives
            // every later calculation.
            size = bitmap.Width;
			using (var g = Graphics.FromImage(result)) {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                // The grid fills half the width, split by the larger of rows and columns. For
                // example, width 32 with 2 rows and 3 columns gives cellSize 16 / 3 ≈ 5.33, so
                // each dot is about 4 pixels across.
                var cellSize = size / 2f;
                cellSize /= Math.Max(action.Rows, action.Columns);
                g.DrawImageUnscaled(bitmap, Point.Empty);
                // The grid starts a quarter of the way in, and each dot is inset by an eighth of a
                // cell. With a cell of 5.33 the first dot is at X ≈ 8.67 and is 4 wide.
                var r = new RectangleF(size / 4f + cellSize / 8f, 0f, cellSize * 3 / 4f, cellSize * 3 / 4f);
                // When there are fewer columns than rows, the block is shifted right by half a
                // cell per missing column, so it stays centred in the square area.
                if (action.Columns < action.Rows) r.X += (action.Rows - action.Columns) * cellSize / 2f;
                for (var c = 0; c <= action.Columns - 1; c++) {
                    // Y is reset at the start of every column. When columns outnumber rows, Y is
                    // shifted down by half a cell per missing row; for 2×3 that adds about 2.67.
                    r.Y = size / 4f + cellSize / 8f;
                    if (action.Columns > action.Rows) r.Y += (action.Columns - action.Rows) * cellSize / 2f;
                    for (var ro = 0; ro <= action.Rows - 1; ro++) {
                        g.FillEllipse(Brushes.Black, r);
                        r.Y += cellSize;
                    }
                    r.X += cellSize;
                }
            }
            return result;
        }
        #region Initialisation and basics
        /// <summary>
        /// New equations start with the label "x". CombinedKey only replaces a null label with an
        /// empty string before typing.
        /// </summary>
        public Equation()
        {
            m_Label = "x";
        }
        /// <summary>
        /// The point the equation was initialised at. RequestDeleteEmpty reuses it to reset the
        /// text in place.
        /// </summary>
        private PointF m_Origin;
        /// <summary>
        /// Set for equations created from the number grid. It changes how Choose, OnConclude and
        /// CaretLose behave.
        /// </summary>
        private bool m_FromNumbers;
        /// <summary>
        /// Shared by all equations: the equation that Spawn returns. Start sets it when a click
        /// lands on an existing equation, a new or duplicated line sets it, and Initialise clears
        /// it.
        /// </summary>
        private static Shape g_NewSpawn;
        private const float LINEWIDTH = 0.4f;
        private const float FONTRATIO = 1.3f; //ratio between 'real' font and 'size'
        private readonly Dictionary<int, Font> m_Fonts = new Dictionary<int, Font>(); //keyed off emSize
        /// <summary>
        /// Length of the per-level metric arrays below, so there is one slot for each font level
        /// from 0 to 3.
        /// </summary>
        private const int MAXFONTLEVEL = 4;
        private int[] m_Ascent = new int[MAXFONTLEVEL];
        private int[] m_Descent = new int[MAXFONTLEVEL];
        private int[] m_LineSpacing = new int[MAXFONTLEVEL];
        private static FontFamily m_Glyph;
        private static IntPtr m_ptrGlyphData;
        private const int USEEMSIZE = 2048;
        /// <summary>
        /// The static g_ fields below describe '#' code entry, which is shared because only one
        /// equation holds the caret. g_CodeTyped being non-null is the test CaretGain and CaretLose
        /// use to end code entry.
        /// </summary>
        private static Dictionary<string, Code> m_colCodes;
        private static string g_CodeTyped;
        private static List<Equation.Code> g_DisplayedCodes;
        private static RectangleF g_HashBoxBounds;
        /// <summary>
        /// On-page rectangle of the code list. Start and ClickExisting test clicks against it, and
        /// g_SizeCode.Height is the height of one row.
        /// </summary>
        private static RectangleF g_CodesBoxBounds;
        private static SizeF g_SizeCode;
        private static int g_NumberCodesVisible;
        private const int MAXCODESVISIBLE = 10;
        private static SizeF g_SizeDescription;
        private static PointF g_HashLocation;
        private const float CODECOLUMNSPACE = 1.0f;
        private static int g_CodeFirstVisible;
        private static int g_CodeSelected;
        private static bool g_CodeAbove;
        private const int MAXHASHBOXFONT = 22;
        #endregion

        /// <summary>
        /// Creates an equation at the location and records whether it came from the number grid.
        /// The flag is set after Initialise, so Initialise does not reset it.
        /// </summary>
        public Equation(PointF location, bool fromNumbers) : this()
        {
            Initialise(location);
            m_FromNumbers = fromNumbers;
        }
        #region Shape overriden methods
        public override Shapes ShapeCode => Shapes.Equation;
        /// <summary>
        /// Only grid snapping passes through; every other requested mode is turned off.
        /// </summary>
        public override SnapModes SnapNext(SnapModes requested) { return (requested == SnapModes.Grid) ? requested : SnapModes.Off; }
        public override LabelModes LabelMode => Shape.LabelModes.Always;

        /// <summary>
        /// Colour, movement and label-text actions are removed from whatever the base shape allows.
        /// </summary>
        public override AllowedActions Allows => base.Allows & ~(AllowedActions.HasColour | AllowedActions.Movement | AllowedActions.LabelText);
        public override Shape.LabelPositions LabelPosition => Shape.LabelPositions.TextShape;
        /// <summary>
        /// An equation is degenerate when its root fragment is empty and still a plain linear
        /// fragment, meaning nothing has been typed or built.
        /// </summary>
        public override bool Degenerate => Root.IsEmpty && Root.IsLinearFragment;
        /// <summary>
        /// StoreIfAbandoned is added only when a root exists and is not empty. If Root is null, the
        /// comparison with false fails and the flag is left out.
        /// </summary>
        public override Shape.GeneralFlags Flags => base.Flags | GeneralFlags.NoEmptyLabelMessage | GeneralFlags.PromptExistingAsNew | GeneralFlags.IgnoreDegenerateWhenCreating | (Root?.IsEmpty == false ? GeneralFlags.StoreIfAbandoned : 0);
        /// <summary>
        /// Writes every fragment between separator lines, then the caret and, when there is a
        /// selection, its location and both ends of the range.
        /// </summary>
        public override void Diagnostic(StringBuilder output)
        {
            output.AppendLine("------");
            foreach (EquationFragment f in CustomText.Fragments) output.AppendLine(f.ToString());
            output.AppendLine("------");
            if (HasCaret) output.AppendLine("Caret = " + Caret.ToString());
            if (HasSelection)
            {
                output.AppendLine("SelectionLocation = " + SelectionLocation.ToString());
                output.AppendLine("SelectionRange(0) = " + SelectionRange[0].ToString());
                output.AppendLine("SelectionRange(1) = " + SelectionRange[1].ToString());
            }
        }

        /// <summary>
        /// Vertical alignment is ignored entirely, because it returns before the base class sees
        /// it. A font size change first drops the cached drawing and leaves code entry, then lets
        /// the base class store the value.
        /// </summary>
        public override void SetStyleParameter(Parameters parameter, int newValue, StyleBase.Reason reason)
        {
            switch (parameter)
            {
                case Parameters.TextVerticalAlignment:
                    return;
                case Parameters.FontSize:
                    ReleaseDraw();
                    if (InCode) LoseCode();
                    break;
            }
            base.SetStyleParameter(parameter, newValue, reason);
            // Fragment sizes depend on the font, so after a size change the text is measured
            // again, and the caret is repositioned if this equation holds it.
            if (parameter == Parameters.FontSize && CustomText != null)
            {
                CustomText.FormatText(); // measured again in the fonts of the new size
                if (CaretShape == this)
                    CaretRealculateCoordinates();
            }
        }
        /// <summary>
        /// Vertical alignment has no style object for equations, which matches SetStyleParameter
        /// ignoring it.
        /// </summary>
        public override StyleBase StyleObjectForParameter(Parameters parameter, bool applyingDefault = false)
        {
            switch (parameter)
            {
                case Parameters.TextVerticalAlignment:
                    return null;
            }
            return base.StyleObjectForParameter(parameter, applyingDefault);
        }
        public override PalettePurpose[] GetPalettesToExpand(bool onSelection) { return new PalettePurpose[] { (PalettePurpose)"Equation.Standard" }; }
        #endregion
        #region Private/internal
        #region Initialisation and verb handlers
        /// <summary>
        /// Hit-tests the page for an equation under the click first. A hit gets the caret and the
        /// click, becomes the spawn, and Substitute is returned in place of creating a new shape.
        /// </summary>
        public override VerbResult Start(ClickPosition position)
        {
            var eqn = (Equation)position.Page.HitTestAll(position.Exact, position.Zoom, Shapes.Equation, false, false).FirstOrDefault();
            if (eqn != null)
            {
                eqn.CaretGain();
                eqn.ClickExisting(position);
                g_NewSpawn = eqn;
                return VerbResult.Substitute;
            }
            // eqn is still null here. A click inside the code list, which can lie outside any
            // equation's bounds, goes to the equation holding the caret, if that is an Equation.
            if (g_CodesBoxBounds.Contains(position.Exact)) eqn = CaretShape as Equation;
            if (eqn != null)
            {
                eqn.CaretGain();
                eqn.ClickExisting(position);
                g_NewSpawn = eqn;
                return VerbResult.Substitute;
            }
            // Nothing was hit, so this shape becomes a new equation at the snapped point and takes
            // the caret.
            Initialise(position.Snapped);
            CaretGain();
            return VerbResult.Completed;
        }
        /// <summary>
        /// Sets up an empty equation at origin. The style is reset to defaults with near horizontal
        /// and vertical alignment, a new text engine is created and initialised there, and any
        /// pending spawn is cleared.
        /// </summary>
        private void Initialise(PointF origin)
        {
            m_Origin = origin;
            TextStyle.SetDefaults();
            TextStyle.Alignment = StringAlignment.Near;
            TextStyle.VerticalAlignment = StringAlignment.Near;
            Text = new EquationTextEngine(this);
            CustomText.Initialise(origin);
            g_NewSpawn = null;
        }
        public override VerbResult Cancel(ClickPosition position) { return CompleteRetrospective(); }
        /// <summary>
        /// For a number-grid equation, a click outside its bounds while the equation tool is still
        /// selected runs the global Complete and then Choose verbs and reports Unchanged. Otherwise
        /// the click goes to the base class's ClickExisting, not to the override in this class.
        /// </summary>
        public override VerbResult Choose(ClickPosition position)
        {
            if (m_FromNumbers && !Bounds.Contains(position.Exact) && Globals.ParameterValue(Parameters.Tool) == (int)Shapes.Equation)
            {
                Globals.Root.PerformAction(Verb.Find(Codes.Complete), ClickPosition.Sources.Irrelevant);
                Globals.Root.PerformAction(Verb.Find(Codes.Choose), ClickPosition.Sources.Irrelevant);
                return VerbResult.Unchanged;
            }
            return base.ClickExisting(position);
        }
        public override VerbResult Complete(ClickPosition position) { return CompleteRetrospective(); }
        /// <summary>
        /// An empty root is reported as Destroyed without releasing the caret. Otherwise the caret
        /// is released and the equation is complete.
        /// </summary>
        public override VerbResult CompleteRetrospective()
        {
            if (Root.IsEmpty) return VerbResult.Destroyed;
            CaretLose();
            return VerbResult.Completed;
        }
        public override VerbResult Float(ClickPosition position) { return VerbResult.Unchanged; }
        /// <summary>
        /// Keys are ignored without the caret, and all keys go to the code list while a code is
        /// being typed. Navigation, Delete, Home, End, Escape and Enter are matched on key codes
        /// first, with Shift turning the arrows into selection moves. Only after that is the
        /// character examined.
        /// </summary>
        public override VerbResult CombinedKey(Keys key, char ch, Page page, bool simulated, EditableView fromView)
        {
            if (!HasCaret) return VerbResult.Unexpected;
            if (InCode) return CodeKey(key, ch, fromView);
            switch (key)
            {
                case Keys.Escape:
                    CaretLose();
                    return VerbResult.Continuing;
                case Keys.Delete:
                    EquationTextDelete(1, false);
                    return VerbResult.Continuing;
                case Keys.Left:
                    return CaretNavigate(Direction.Left);
                case Keys.Right:
                    return CaretNavigate(Direction.Right);
                case Keys.Up:
                    return CaretNavigate(Direction.Up);
                case Keys.Down:
                    return CaretNavigate(Direction.Down);
                case Keys.Left | Keys.Shift:
                    SelectionNavigate(Direction.Left);
                    return VerbResult.Continuing;
                case Keys.Right | Keys.Shift:
                    SelectionNavigate(Direction.Right);
                    return VerbResult.Continuing;
                case Keys.Up | Keys.Shift:
                    SelectionNavigate(Direction.Up);
                    return VerbResult.Continuing;
                case Keys.Down | Keys.Shift:
                    SelectionNavigate(Direction.Down);
                    return VerbResult.Continuing;
                case Keys.Home:
                    return GoHome();
                case Keys.End:
                    return GoEnd();
                case Keys.Enter:
                    // Enter runs the global new-line verb, which reaches DoGlobalVerb with a
                    // transaction. Unchanged is returned here because that verb does the work.
                    Globals.Root.PerformAction(Verb.Find(Splash.Functions.Codes.EquationNewLine), ClickPosition.Sources.Irrelevant);
                    return VerbResult.Unchanged;
            }
            // Keys with no character, such as a lone modifier, and equations without text go no
            // further.
            if (ch == 0 || !HasText())
            {
                return VerbResult.Unexpected;
            }
            if (m_Label == null) m_Label = "";
            switch (ch)
            {
                case '(':
                    // Opening brackets build a bracket fragment through DoGlobalVerb. The null
                    // transaction is never used by the default branch those codes reach.
                    return DoGlobalVerb(Codes.EquationBracket, null);
                case '[':
                    return DoGlobalVerb(Codes.EquationSquareBracket, null);
                case '{':
                    return DoGlobalVerb(Codes.EquationCurlyBracket, null);
                case ')':
                case ']':
                case '}':
                    return TypeClosingBracket();
                // Backspace deletes one step backwards (-1), while the Delete key deletes forwards
                // (1). '\r' is refused because Enter is already handled as a key.
                case '\b':
                    return EquationTextDelete(-1, false);
                case '\r':
                    return VerbResult.Unexpected;
                // '#' starts typing a named code, and later keys go to CodeKey until the code is
                // inserted or lost.
                case '#':
                    return StartCode(fromView);
                default:
                    return EquationTextType2(ch.ToString(), GlyphTypes.Standard);
            }
        }
        #endregion
        #region Events

        public override void DoDoubleClick(EditableView view, ClickPosition.Sources source)
        {
            // While editing, double-clicks are swallowed so the base handling does not run.
            if (HasCaret) return;
            base.DoDoubleClick(view, source);
        }

        public override void OnConclude(Transaction transaction)
        {
            // Equations from the number grid do not take the caret back when a transaction
            // concludes.
            if (!m_FromNumbers) CaretGain();
        }

        /// <summary>
        /// Returns the recorded spawn or, if there is none, the shape owning the text the caret is
        /// in.
        /// </summary>
        public override Shape Spawn() { return g_NewSpawn ?? Shape.Caret.Text.Parent; }
        #endregion
        #endregion
        #region Click handling
        public override VerbResult ClickExisting(ClickPosition position)
        {
            if (InCode && g_CodesBoxBounds.Contains(position.Exact))
            {
                // Maps the click's Y to a list row. For example, top 100, row height 12, first
                // visible row 3 and click Y 130 give 30 / 12 = 2.5 + 3 = 5.5, truncated to row 5.
                // A row is used only if it is below first visible + number visible.
                int n = (int)((position.Exact.Y - g_CodesBoxBounds.Top) / g_SizeCode.Height + g_CodeFirstVisible);
                if (n < g_CodeFirstVisible + g_NumberCodesVisible)
                {
                    g_CodeSelected = n;
                    InsertCode();
                    return VerbResult.Continuing;
                }
            }
            if (CaretShape == this)
            {
                // the caret goes to the nearest place in the smallest part clicked on (Start gives this the caret before passing on the click)
                PointF point = PageToText(position.Exact);
                EquationFragment clicked = CustomText.Fragments.Where(fragment => fragment.AcceptCaretOnClick && fragment.Bounds.Contains(point)).OrderBy(fragment => fragment.Bounds.Width * fragment.Bounds.Height).FirstOrDefault();
                // x becomes relative to the chosen fragment, and CaretCharacterFromX receives it
                // by reference. If no fragment was hit, the index stays -1 and the caret is not
                // moved.
                float x = point.X - (clicked?.Bounds.X ?? 0);
                int index = clicked?.CaretCharacterFromX(ref x) ?? -1;
                if (index >= 0)
                {
                    ClearSelection();
                    SetCaret(clicked, index, true);
                }
            }
            return base.ClickExisting(position);
        }
        #endregion

        #region Support for ISupportsNumberGrid interface
        /// <summary>
        /// The root is the engine's first fragment, and it is null when the equation has no text
        /// engine yet.
        /// </summary>
        private EquationFragment Root => CustomText?[0];

        #endregion
        #region New transactional lines stuff
        
        /// <summary>
        /// Global verbs act only when the caret is in an equation. The shape is registered for
        /// editing in the transaction before DoGlobalVerb changes it.
        /// </summary>
        public static void GlobalVerb(Codes code, Transaction transaction)
        {
            if (CaretShape?.ShapeCode != Shape.Shapes.Equation) return;
            transaction.Edit(CaretShape);
            ((Equation)CaretShape).DoGlobalVerb(code, transaction);
        }

        /// <summary>
        /// The symbol, glyph and TimesItalic actions leave code entry and type the action's text in
        /// the matching glyph type. The matrix action inserts a rows×columns matrix. Any other
        /// Change falls past the switch and throws ArgumentException.
        /// </summary>
        public VerbResult DoAction(Functions.Action action)
        {
            try
            {
                switch (action.Change)
                {
                    case Parameters.Action_Symbol:
                        LoseCode();
                        return EquationTextType2(((EquationTypingAction)action).Text, GlyphTypes.SymbolFont);
                    case Parameters.Action_Glyph:
                        LoseCode();
                        return EquationTextType2(((EquationTypingAction)action).Text, GlyphTypes.Other);
                    case Parameters.Action_TimesItalic:
                        LoseCode();
                        return EquationTextType2(((EquationTypingAction)action).Text, GlyphTypes.TimesItalic);
                    case Parameters.Action_Matrix:
                        // The selection collapses to its end, so the matrix is inserted at a
                        // single caret position.
                        CollapseSelectionToEnd();
                        var ma = (MatrixAction)action;
                        EquationFragment bracket;
                        switch (ma.Bracket)
                        {
                            case '(':
                                bracket = EquationFragment.Create(EquationFragment.Types.Bracket, (EquationFragment)Caret.Fragment, this, false);
                                break;
                            case '[':
                                bracket = EquationFragment.Create(EquationFragment.Types.SquareBracket, (EquationFragment)Caret.Fragment, this, false);
                                break;
                            case '{':
                                bracket = EquationFragment.Create(EquationFragment.Types.CurlyBracket, (EquationFragment)Caret.Fragment, this, false);
                                break;
                            default:
                                // With no recognised bracket, the caret fragment itself is used as
                                // the matrix's parent, and no bracket is created.
                                bracket = (EquationFragment)Caret.Fragment;
                                break;
                        }
                        var bracketFlags = (BracketFragment.FlagsEnum)ma.BracketFlags;
                        // Flags are applied only when a bracket fragment was created; the same
                        // flags also control left alignment of the cells.
                        if (bracket is BracketFragment b) b.Flags = bracketFlags;
                        var matrix = new MatrixFragment(bracket, this, true, ma.Rows, ma.Columns);
                        if (bracketFlags.HasFlag(BracketFragment.FlagsEnum.MatrixLeftAlign))
                        {
                            matrix.ContentAlignment = StringAlignment.Near;
                        }
                        
                        // A new bracket holds the matrix as its child 1, and the matrix is
                        // registered with the engine because it is not inserted itself. Without a
                        // bracket, the matrix is inserted at the caret directly.
                        if (bracket != Shape.Caret.Fragment)
                        {
                            ((BracketFragment)bracket).Children[1] = matrix;
                            CustomText.AddFragment(matrix);
                            InsertFragmentAtCaret(bracket);
                        }
                        else
                        {
                            InsertFragmentAtCaret(matrix);
                        }
                        CustomText.FormatText();
                        CaretRealculateCoordinates();
                        return VerbResult.Continuing;
                }
            }
            finally
            {
            }
            throw new ArgumentException();
        }
        public VerbResult DoGlobalVerb(Codes code, Transaction transaction)
        {
            // Returns Unchanged when no fragment holds the caret. oldFragment records where the
            // caret started, and the square case uses it after the caret moves.
            if (Caret.Fragment == null) return VerbResult.Unchanged;
            bool result;
            var oldFragment = (EquationFragment)Caret.Fragment;
            LoseCode();
            switch (code)
            {
                case Codes.EquationPower: //Power is super (+), Subscript is inferior ()
                    CollapseSelectionToEnd();
                    // Power and subscript succeed unless creating the script returns Unexpected.
                    result = CaretEquationFragment.CreateSuperSub(Direction.Up, Caret) != VerbResult.Unexpected;
                    break;
                case Codes.EquationSubscript:
                    CollapseSelectionToEnd();
                    result = CaretEquationFragment.CreateSuperSub(Direction.Down, Caret) != VerbResult.Unexpected;
                    break;
                // Square succeeds only if the superscript is created with Continuing and "2" is
                // then typed into it. The caret then moves one step right only when the starting
                // fragment had a first child, had no parent, or was its parent's first child.
                case Codes.EquationSquare:
                    CollapseSelectionToEnd();
                    result = CaretEquationFragment.CreateSuperSub(Direction.Up, Caret) == VerbResult.Continuing;
                    if (result) result = CaretEquationFragment.InsertText2("2", GlyphTypes.Standard) != VerbResult.Unexpected;
                    if (result && (oldFragment.Children[0] != null || oldFragment.Parent == null || oldFragment.Parent.IndexOf(oldFragment, true) == 0)) CaretNavigate(Direction.Right);
                    break;
                case Codes.EquationLog:
                    CollapseSelectionToEnd();
                    // Log types "log" and then opens a subscript for the base. It fails if the
                    // text is not accepted with Continuing.
                    result = CaretEquationFragment.InsertText2("log", GlyphTypes.Standard) == VerbResult.Continuing;
                    if (result) result = CaretEquationFragment.CreateSuperSub(Direction.Down, Caret) != VerbResult.Unexpected;
                    break;
                case Codes.AddColumn:
                case Codes.RemoveColumn:
                case Codes.AddRow:
                case Codes.RemoveRow:
                    EquationFragment candidate;
                    // Climbs from the caret fragment until it reaches a fragment whose parent is a
                    // matrix, which is the matrix cell holding the caret. The row or column change
                    // is handed to that matrix; with no matrix above the caret, nothing changes.
                    for (candidate = (EquationFragment)Caret.Fragment; candidate != null && !(candidate.Parent is MatrixFragment); candidate = candidate.Parent) { }
                    if (candidate?.Parent is MatrixFragment m)
                    {
                        return m.DoRowColumnVerb(code, candidate, this);
                    }
                    return VerbResult.Unchanged;
                // Creates a new equation below this one, registered in the transaction, so
                // transaction must not be null here. The gap is 1.1 times the height, rounded up
                // to the paper's snap step. For example, height 20 gives 22, and a step of 5 gives
                // ceil(4.4) = 5 steps, so 25. With a step of 0 the gap stays 22.
                case Codes.EquationNewLine:
                case Codes.EquationDuplicateLine:
                    var newEquation = new Equation();
                    transaction.Create(newEquation);
                    var page = FindPage();
                    var paper = page.Paper;
                    var increment = paper.ScalarSnapStep(0, true);
                    var y = Bounds.Height * 1.1f;
                    if (increment > 0)
                    {
                        int steps = (int)Math.Ceiling(y / increment);
                        y = steps * increment;
                    }
                    newEquation.Initialise(new PointF(Bounds.Left, Bounds.Top + y));
                    newEquation.TextStyle.CopyFrom(TextStyle);
                    newEquation.ReleaseDraw();
                    // The style is copied before formatting. Only the duplicate verb copies the
                    // fragments; a new line starts empty.
                    if (code == Codes.EquationDuplicateLine) newEquation.CustomText.CopyFragmentsFrom(CustomText);
                    newEquation.Text.FormatText();
                    newEquation.CaretGain();
                    page.AddNew(newEquation, transaction);
                    page.SelectOnly(newEquation);
                    // The new equation is selected, holds the caret and is recorded as the spawn,
                    // so Spawn returns it.
                    g_NewSpawn = newEquation;
                    return Shape.VerbResult.Spawn;
                case Codes.EquationFunctionIntervals:
                    // Function intervals are a 2-row, 1-column matrix in a curly bracket with
                    // left-aligned cells, built through the matrix action.
                    result = DoAction(new MatrixAction(2, 1, '{', (int)(BracketFragment.FlagsEnum.FunctionIntervalHack | BracketFragment.FlagsEnum.MatrixLeftAlign))) == VerbResult.Continuing;
                    break;
                default:
                    // Any other code is taken as a fragment type. With a selection, the selection
                    // is wrapped in the new fragment; otherwise the fragment is created at the
                    // caret, and a null result is Unexpected.
                    if (HasSelection)
                    {
                        if (!CreateFragmentAroundSelection((EquationFragment.Types)code)) return VerbResult.Unchanged;
                        return Shape.VerbResult.Continuing;
                    }
                    EquationFragment newFragment = EquationFragment.Create((EquationFragment.Types)code, (EquationFragment)Caret.Fragment, this, true);
                    if (newFragment == null) return VerbResult.Unexpected;
                    InsertFragmentAtCaret(newFragment);
                    result = true;
                    break;
            }
            // Only the cases that set result reach here. On success the text is formatted, the
            // caret repositioned and the parent told the diagnostic output changed.
            if (result)
            {
                Text.FormatText();
                CaretRealculateCoordinates();
                Parent?.NotifyIndirectChange(this, ChangeAffects.Diagnostic);
                return Shape.VerbResult.Continuing;
            }
            return Shape.VerbResult.Unchanged;
        }

        /// <summary>
        /// Registers the new fragment with the engine and puts it where the caret is, then moves
        /// the caret into it.
        /// </summary>
        private void InsertFragmentAtCaret(EquationFragment newFragment)
        {
            CustomText.AddFragment(newFragment);
            if (CaretEquationFragment.IsEmpty && CaretEquationFragment.IsLinearFragment)
            {
                //The caret fragment is empty, so simply replace it with us.
                CustomText.ReplaceFragment(CaretEquationFragment, newFragment);
                newFragment.NavigateIn(Direction.Right, Caret);
                return;
            }
            // At offset 0 the caret fragment becomes child 0 of the new fragment, and the new
            // fragment takes its place in the tree. Otherwise the new fragment takes over child 0
            // of the caret fragment, which holds any following text, and is attached there itself.
            CaretEquationFragment.PrepareForInsertion(Caret);
            if (Caret.CharacterOffset == 0)
            {
                //We are inserting at the beginning of CaretEquationFragment.
                InsertFragment(newFragment, CaretEquationFragment);
            }
            else
            {
                //We are inserting after element 0 of CaretEquationFragment, before
                //any following text ( which is on another element of CaretEquationFragment ).
                newFragment.AttachFragment(CaretEquationFragment.Children[0], 0);
                CaretEquationFragment.AttachFragment(newFragment, 0);
            }
            newFragment.NavigateIn(Direction.Right, Caret);
        }
        /// <summary>
        /// Wraps the selection in a new fragment of the given type. Both ends are prepared for
        /// insertion, and the first child of the end fragment is detached for the time being. The
        /// new fragment replaces the start fragment in the tree, and the selection is attached as
        /// its content. The detached child is then reattached either under the end fragment or
        /// under the new fragment. The shown path always returns true.
        /// </summary>
        private bool CreateFragmentAroundSelection(EquationFragment.Types type)
        {
            SelectionFragment(0).PrepareForInsertion(Shape.SelectionRange[0], Shape.SelectionRange[1], true);
            SelectionFragment(1).PrepareForInsertion(Shape.SelectionRange[1], Shape.SelectionRange[0], false);
            // Setting the parent's slot to null detaches the child, so the later attach calls
            // place it exactly once.
            var emptyFragment = SelectionFragment(1).Children[0];
            if (emptyFragment != null) emptyFragment.Parent.Children[0] = null;
            // Create the new fragment and add it into the tree.
            var newFragment = EquationFragment.Create(type, SelectionFragment(0).Parent, this, true);
            CustomText.AddFragment(newFragment);
            InsertFragment(newFragment, SelectionFragment(0));
            // Add the last empty fragment in, if it isn't there already.
            if (emptyFragment != null && !Text.Fragments.Contains(emptyFragment)) CustomText.AddTreeToList(emptyFragment);
            //// Add the selection to the new fragment.
            if (!newFragment.AttachAsCreationContent(SelectionFragment(0)))
            {
                newFragment.AttachFragment(SelectionFragment(0), 0);
                if (emptyFragment != null)
                    SelectionFragment(1).AttachFragment(emptyFragment, 0);
                else
                    SelectionFragment(1).Children[0] = null;
            }
            else
            {
                if (emptyFragment != null) newFragment.AttachFragment(emptyFragment, 0);
                else if (newFragment is OverlineFragment)
                {
                    var lf = new LinearFragment(newFragment, this, GlyphTypes.Standard);
                    CustomText.AddFragment(lf);
                    newFragment.Children[0] = lf;
                }
                else
                    newFragment.Children[0] = null;
            }
            // Levels are recomputed from a root at level 0, because the wrapped content may now
            // sit at a different depth.
            Root.TextLevel = 0;
            Root.ResetTextLevels();
            Text.FormatText();
            ReattachCaretAfter(newFragment);
            return true;
        }

        /// <summary>
        /// Insert a new fragment into the equation tree. <paramref name="replacing"/> MUST have a parent.
        /// </summary>
        private void InsertFragment(EquationFragment newFragment, EquationFragment replacing)
        {
            // The replaced fragment becomes child 0 of the new one, and the new one takes its slot
            // in the parent. If the replaced fragment had no parent, it was the root, so the
            // engine's list is rebuilt from the new tree.
            var parent = replacing.Parent;
            newFragment.Parent = parent;
            newFragment.AttachFragment(replacing, 0);
            if (parent == null)
            {
                CustomText.ClearFragments();
                CustomText.AddTreeToList(newFragment);
            }
            else
            {
                parent.Children[parent.IndexOf(replacing, true)] = newFragment;
            }
        }
        #endregion
        #region General editing support

        /// <summary>
        /// Requests to delete an empty fragment. This will cause the fragment
        /// to cease to exist. The parent of the fragment (be it a <see cref="StructureFragment"/>,
        /// or a <see cref="LinearFragment"/>) determines the action to be taken. If the
        /// fragment has no parent (i.e. it is the top level structure & has no siblings)
        /// then it will be cleared and the text will remain the same size.
        /// If it is in a <see cref="StructureFragment"/> & has siblings then it
        /// will be removed from the parent. Further siblings will be shifted down to
        /// fill the empty space in the <see cref="StructureFragment.Children"/> array.
        /// </summary>
        private VerbResult RequestDeleteEmpty(EquationFragment fragment, int direction)
        {
            // Index 0 is the root. An empty root of a degenerate equation sends the caret to the
            // previous equation and reports this one Destroyed. Otherwise a structured root is
            // reset to fresh text at the original origin with the caret at its start, and a plain
            // linear root is left as it is.
            if (fragment.Index == 0)
            {
                ClearSelection();
                if (Degenerate)
                {
                    var target = FindPreviousEquation(direction);
                    if (target != null)
                    {
                        target.CaretGain();
                        return VerbResult.Destroyed;
                    }
                }
                if (Root.FragmentType != EquationFragment.Types.LinearText)
                {
                    CustomText.Initialise(m_Origin);
                    SetLocationIndex(CustomText[0], 0, Caret);
                }
                return VerbResult.Continuing;
            }
            var parent = fragment.Parent;
            var index = parent.IndexOf(fragment, true);
            // A child the parent can do without is removed, and the caret enters the parent from
            // the left. Removing a first linear child goes on with the deletion in the same
            // direction.
            if (!parent.ChildRequired(index))
            {
                CustomText.RemoveFragment(fragment);
                parent.NavigateIn(Direction.Left, Shape.Caret);
                if (index == 0 && fragment is LinearFragment) return EquationTextDelete(direction, false);
                CustomText.FormatText();
                CaretRealculateCoordinates();
                return VerbResult.Continuing;
            }
            // A required child in a parent that is itself empty passes the deletion up to the
            // parent. Otherwise a deletable structural part, if there is one, is deleted by its
            // content index.
            if (parent.IsEmpty) return RequestDeleteEmpty(parent, direction);
            int contentIndex = parent.IsDeleteableStructural(index);
            if (contentIndex >= 0)
            {
                DoTextDeleteStructural(parent, contentIndex);
                return VerbResult.Continuing;
            }
            return VerbResult.Unchanged;
        }
        #endregion
        #region Custom text-related, general editing support

        /// <summary>
        /// Called only in DEBUG builds because of the Conditional attribute. It logs any child that
        /// is linked from a fragment but has no parent set.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        private void CheckFragments()
        {
            foreach (EquationFragment f in CustomText.Fragments)
            {
                foreach (EquationFragment s in f.Children)
                {
                    if (s != null)
                        if (s.Parent == null) PlatformUtilities.LogSubError("Linked child hasn't got a parent or something", true, true, false);
                }
            }
        }
        #endregion
        #region Funky magic properties and create code
        public override void CreateText()
        {
            if (Text == null) Text = new EquationTextEngine(this);
        }
        private EquationTextEngine CustomText => (EquationTextEngine)Text;
        /// <summary>
        /// A fixed width of 10000 is allowed for the equation text.
        /// </summary>
        public override float TextAllowedWidth => 10000;
        #endregion
        #region Funky magic properties and setting code
        /// <summary>
        /// Both transforms are identity matrices, so text and page coordinates are the same, and
        /// PageToText in ClickExisting returns the point unchanged.
        /// </summary>
        protected override void SetTextTransforms()
        {
            m_TextToPageTransform = new Matrix();
            m_PageToTextTransform = new Matrix();
        }
        private static EquationFragment CaretEquationFragment => (EquationFragment)Caret.Fragment;
        #endregion
        #region Focus

        /// <summary>
        /// Takes the caret from the current holder, which loses it without a global notification
        /// because one is sent below. Code entry is ended, and the caret is put at the end of the
        /// first fragment's text and then at the end through GoEnd.
        /// </summary>
        public override void CaretGain()
        {
            if (CaretShape == this) return;
            CaretShape?.CaretLose(false);
            if (g_CodeTyped != null) LoseCode();
            CaretShape = this;
            SetLocationIndex(Text[0], Text[0].Text.Length, Caret);
            GoEnd();
            CaretRealculateCoordinates();
            Parent?.NotifyIndirectChange(this, ChangeAffects.GrabSpots);
            Globals.Notify(Globals.Notifications.CaretShapeChanged);
        }
        /// <summary>
        /// Code entry is ended first. A number-grid equation that is not complete when it loses the
        /// caret is deleted from its page and replaces the current shape. It returns early because
        /// base.CaretLose has already run.
        /// </summary>
        public override void CaretLose(bool doGlobalNotify = true)
        {
            if (g_CodeTyped != null) LoseCode();
            if (CaretShape == this && Text.Fragments.Contains(Caret.Fragment))
            {
                if (m_FromNumbers && !((EquationFragment)Text.Fragments.First()).TreatAsNGComplete)
                {
                    base.CaretLose(doGlobalNotify);
                    LoseCode();
                    Parent.NotifyIndirectChange(this, ChangeAffects.RepaintNeeded);
                    Parent.NotifyIndirectChange(null, ChangeAffects.SubstituteCurrent);
                    FindPage()?.Delete(this, null);
                    return;
                }
                else
                {
                    // Otherwise the fragment being left is tidied, which can remove it or rejoin
                    // linear text, and the text is formatted only if that changed anything.
                    VerbResult pendingChange = VerbResult.Unchanged;
                    CaretLeftFragment((EquationFragment)Caret.Fragment, ref pendingChange);
                    if (pendingChange != VerbResult.Unchanged) CustomText.FormatText();
                }
            }
            base.CaretLose(doGlobalNotify);
        }
        #endregion
        #region Single-parented-text-per-shape caret-based editing

        /// <summary>
        /// A null caret fragment only logs an error. In code entry, Up and Down move through the
        /// code list and Left and Right do nothing.
        /// </summary>
        private VerbResult CaretNavigate(Direction direction)
        {
            if (Caret.Fragment == null)
            {
                PlatformUtilities.LogSubError("CaretNavigateFragment: Caret fragment is null", false, false, false);
            }
            else
            {
                if (InCode)
                {
                    if (direction == Direction.Up) CodeListMove(-1);
                    else if (direction == Direction.Down) CodeListMove(1);
                    return VerbResult.Continuing;
                }
                // Navigating clears the selection. If the caret left its fragment, that fragment
                // is tidied, and the text is formatted when the result is Continuing. The stored
                // location index and coordinates are then synced to the caret's new place.
                ClearSelection(true);
                var oldFragment = (EquationFragment)Caret.Fragment;
                var result = CaretEquationFragment.Navigate(direction, Caret);
                if (result != VerbResult.Unexpected)
                {
                    if (oldFragment != CaretEquationFragment) CaretLeftFragment(oldFragment, ref result);
                }
                if (result == VerbResult.Continuing) Text.FormatText();
                if (result != VerbResult.Unexpected && HasCaret)
                {
                    SetLocationIndex(Caret.Fragment, Caret.CharacterOffset, Caret);
                    CaretRealculateCoordinates();
                }
                // Spawn is passed up, so navigation that hands over to another shape returns here
                // without notifying this parent.
                if (result == VerbResult.Spawn) return result;
            }
            Parent.NotifyIndirectChange(this, ChangeAffects.Diagnostic);
            return VerbResult.Continuing;
        }

        /// <summary>
        /// Removes the fragment just left if it is empty and its parent does not require it. It
        /// then tries to rejoin linear text at the new caret fragment or its linear parent, and
        /// sets result to Continuing when anything changed.
        /// </summary>
        private void CaretLeftFragment(EquationFragment old, ref VerbResult result)
        {
            if (old.IsEmpty && old.Parent != null && !old.Parent.ChildRequired(old.Parent.IndexOf(old, true)))
            {
                CustomText.RemoveFragment(old);
                result = VerbResult.Continuing;
            }
            if (Caret.Fragment is LinearFragment lf)
            {
                //Either the old fragment or the new one may require a rejoin to be prompted.
                if (lf.TryRejoinRight()) result = VerbResult.Continuing;
                else if (CaretEquationFragment.Parent is LinearFragment parent && Caret.CharacterOffset == 0)
                {
                    //See if we can rejoin if the caret is now at the start of
                    //the text of a LinearFragment where the previously focused fragment has become a child.  
                    if (parent.TryRejoinRight()) result = VerbResult.Continuing;
                }
            }
        }
        #endregion

        /// <summary>
        /// Refreshes the stored fragment indices of the caret and the selection location from their
        /// fragments' current Index. This is done only for ends that are in this equation's text.
        /// </summary>
        private void FixCaretFragmentIndices()
        {
            if (Caret.Text == Text && Caret.Fragment != null) Caret.FragmentIndex = Caret.Fragment.Index;
            if (SelectionLocation.Text == Text && SelectionLocation.Fragment != null) SelectionLocation.FragmentIndex = SelectionLocation.Fragment.Index;
        }
    }
}
