/*
 * Defines editor actions that each hold one value, give it back as text for saving, and on Trigger
 * pass it to the editor, the focused colour panel or the equation at the caret. Most also build a
 * localized description, and supply a sample image either drawn at a requested size or named by a
 * resource ID, and sometimes a prompt. Actions that point at folders or palette shapes keep a Guid
 * and look the object up again on every call, so a target that no longer exists is found only when
 * the action is used. Actions whose applicability depends on editor state name the notification
 * that can change it through ApplicableUpdatedBy.
 */
#nullable disable
using Splash.Functions;
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Splash.Functions
{
    /// <summary>
    /// Special value for the GetPromptAction that says this (which sits on the Current Tool Folder position) is actually the button to change the folder.
    /// </summary>
    internal class ToolFolderAction : Action
    {
        /// <summary>
        /// The folder is kept as its Guid, and Trigger turns it back into the folder's current
        /// index through ShapeFolderIndex every time it runs.
        /// </summary>
        public readonly Guid ID;

        public ToolFolderAction(Config.ShapeFolder folder)
            : base(Parameters.ToolFolder)
        {
            ID = folder.ID;
        }

        /// <summary>
        /// A string shorter than four characters is read as a folder index: "2" takes
        /// ShapeFolders[2].ID, and "-1" or an index past the end gives Guid.Empty. A short string
        /// that is not a number makes int.Parse throw. A string of four or more characters is read
        /// as the folder's Guid text, and gives Guid.Empty if it is not a valid Guid.
        /// </summary>
        public ToolFolderAction(string id)
            : base(Parameters.ToolFolder)
        {
            if (id.Length < 4)
            {
                var value = int.Parse(id);
                if (value >= 0 && value < Globals.Root.ShapeFolders.Count)
                {
                    ID = Globals.Root.ShapeFolders[value].ID;
                }
                else
                {
                    ID = Guid.Empty;
                }
            }
            else
            {
                ID = Guid.TryParse(id, out var guid) ? guid : Guid.Empty;
            }
        }

        public override string PersistValueText
        {
            get { return ID.ToString(); }
        }

        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            // A negative index means the Guid matches no folder. That case is only logged, and the
            // current folder stays as it is.
            var index = Globals.Root.ShapeFolderIndex(ID);
            if (index >= 0)
            {
                // SetParameterValue takes the new value first and the parameter second; here the
                // value is the folder's index.
                Editor.SetParameterValue(index, Parameters.ToolFolder);
            }
            else
            {
                PlatformUtilities.LogSubError("PerformAction(ToolFolder) - folder not found: " + ID.ToString());
            }
        }

        protected internal override Bitmap CreateSampleImage2(int size)
        {
            var folder = Globals.Root.GetShapeFolder(ID);
            return folder.CreateImage(size);
        }

        public override string DescriptionWithAccelerator(bool forSpeech = false)
        {
            // The "%0" placeholder in the resource text is replaced by the translated name of the
            // folder.
            return Strings.Item("Config_Keys_Select_Folder").Replace("%0", Strings.Translate(Globals.Root.GetShapeFolder(ID).Name));
        }

        /// <summary>
        /// Folder actions are not displayed on the palette. There is no point.
        /// </summary>
        public override bool IsApplicable()
        {
            // This always returns false, whatever the folder or the editor state.
            return false;
        }
    }

    /// <summary>
    /// Shows 0 or 1 - same as the existing "Grid" parameter, but since that doesn't connect back to the verb on the Fixed page.
    /// </summary>
    internal class ShowGridAction : ValueSelectableAction
    {
        /// <summary>
        /// Only 1 shows the grid; Trigger hides it for 0 or any other value, because it tests Value
        /// == 1.
        /// </summary>
        public readonly int Value;

        public ShowGridAction(int value)
            :base(Parameters.Action_ShowGrid)
        {
            Value = value;
        }

        public override string PersistValueText
        {
            get { return Value.ToString(); }
        }

        public override int ValueAsInteger
        {
            get { return Value; }
        }

        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            Editor.ChangeGridVisible(Value == 1, true);
        }

        public override (string, string) GetSampleImageResourceID()
        {
            // Both values use the same "ShowGrid" resource, so the icon does not show whether the
            // action turns the grid on or off.
            return ("ShowGrid", "");
        }

        protected internal override Bitmap CreateSampleImage2(int size)
        {
            // No generated image is offered; the resource ID above is the only image source.
            return null;
        }

        public override string DescriptionWithAccelerator(bool forSpeech = false)
        {
            return Strings.Item("Action_ShowGrid");
        }
    }

    public class PaletteAction : Action
    {
        /// <summary>
        /// Which palette we switch to when this is triggered. Better to store this than just an index into the Config Palette Shapes collection.
        /// </summary>
        public readonly PalettePurpose Purpose;

        public PaletteAction(PalettePurpose purpose)
            : base(Parameters.Action_Palette)
        {
            Purpose = purpose;
        }

        /// <summary>
        /// The string constructor reads this text back with new PalettePurpose(persist), so saving
        /// and loading only match if PalettePurpose's ToString and its string constructor agree.
        /// </summary>
        public override string PersistValueText
        {
            get { return Purpose.ToString(); }
        }

        public PaletteAction(string persist)
            : base(Parameters.Action_Palette)
        {
            Purpose = new PalettePurpose(persist);
        }

        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            Editor.TriggerPalette(Purpose);
        }

        public override string DescriptionWithAccelerator(bool forSpeech = false)
        {
            return Strings.Item("Config_SwitchToPalette") + " (" + Purpose.Name + ")";
        }

        public override (string, string) GetSampleImageResourceID()
        {
            // The first palette in Palette.List whose purpose equals this one is used; if no
            // palette has it, no icon is offered.
            var palette = Palette.List.Values.FirstOrDefault(P => P.PalettePurpose.Equals(Purpose));
            if (palette == null) return (null, null);

            // The 32-pixel icon name is requested. A palette without one gives (null, null), just
            // as a missing palette does.
            var resourceName = palette.GetIconResourceName(32);
            if (resourceName != null)
            {
                return (resourceName, "");
            }

            return (null, null);
        }
    }

    /// <summary>
    /// Action for (non-pure) colour palette buttons.
    /// </summary>
    internal class PaletteButtonAction : Action
    {
        /// <summary>
        /// Index selects the button: 1 is refine, 2 is transparent and 3 is rainbow. Any other
        /// number is passed to the panel all the same, and is described by the number itself.
        /// </summary>
        public readonly int Index;

        public PaletteButtonAction(int index)
            : base(Parameters.Action_Palette_Button)
        {
            Index = index;
        }

        public override string PersistValueText
        {
            get { return Index.ToString(); }
        }

        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            // Only the control that has focus is checked. If it is not a ColourPanel, the action
            // does nothing, and the panel decides what the Index means.
            var ctrl = GUIUtilities.GetFocusControl();
            if (ctrl is ColourPanel) (ctrl as ColourPanel).TriggerAction(this);
        }

        public override bool MightOpenModalDialog
        {
            get
            {
                // Refine (1) and transparent (2) report that they may open a modal dialog; rainbow
                // (3) and all other indexes report that they do not.
                switch (Index)
                {
                    case 1: return true; // refine
                    case 2: return true; // transparent
                    default: return false;
                };
            }
        }

        public override string DescriptionWithAccelerator(bool forSpeech = false)
        {
            switch (Index)
            {
                case 1: return Strings.Item("Config_Keys_Palette_Refine");
                case 2: return Strings.Item("Config_Keys_Palette_Transparent");
                case 3: return Strings.Item("Config_Keys_Palette_Rainbow");
                default: return Index.ToString();
            }
        }
    }

    /// <summary>
    /// Advanced version of the PaletteAction that we use for PaletteShapes in the actions library so that they
    /// can have pre-generated images and display nicer descriptions.
    /// </summary>
    internal class PaletteShapeAction : Action
    {
        /// <summary>
        /// Our palette shape.
        /// </summary>
        public Guid ID;

        public PaletteShapeAction(Config.PaletteShape shape)
            : base(Parameters.Action_PaletteShape)
        {
            ID = shape.ID;
        }

        public override string PersistValueText
        {
            get { return ID.ToString(); }
        }

        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            // The shape is looked up by Guid each time. A shape removed from the current config is
            // logged and the action stops there.
            var shape = Globals.Root.CurrentConfig.FindPaletteShape(ID);
            if (shape == null)
            {
                PlatformUtilities.LogSubError("Cannot execute action: PaletteShape missing");
                return;
            }
            // The tool number is the shape's position in PaletteShapes plus 1024: the third shape
            // (index 2) becomes tool 1026. The tool chosen therefore depends on the list order
            // when the action is triggered.
            var index = Globals.Root.CurrentConfig.PaletteShapes().IndexOf(shape);
            if (index >= 0)
            {
                Editor.ChangeTool((Shape.Shapes)(index + 1024));
            }
        }

        protected internal override Bitmap CreateSampleImage2(int size)
        {
            var shape = Globals.Root.CurrentConfig.FindPaletteShape(ID);
            if (shape == null) return null;
            // Only 48 and 64 have their own thumbnails. Any other size, such as 40 or 128, returns
            // the 32-pixel thumbnail at its own size.
            switch(size)
            {
                case 48: return (Bitmap)shape.Thumbnail48.GetNetImage();
                case 64: return (Bitmap)shape.Thumbnail64.GetNetImage();
                default: return (Bitmap)shape.Thumbnail32.GetNetImage();
            }
        }

        public override string DescriptionWithAccelerator(bool forSpeech = false)
        {
            var shape = Globals.Root.CurrentConfig.FindPaletteShape(ID);
            // If the shape is missing, a fixed fallback string is shown instead of a name.
            if (shape == null) return Strings.Item("Shape_Missing_Custom");
            return Strings.Translate(shape.Name);
        }

        public override Shape.Prompt GetPrompt()
        {
            var shape = Globals.Root.CurrentConfig.FindPaletteShape(ID);
            if (shape == null) return base.GetPrompt();
            return new Shape.Prompt(Shape.ShapeVerbs.Info, Strings.Translate(shape.Name), shape.Thumbnail64.GetNetImage(), "");
        }
    }

    /// <summary>
    /// Another action. This is slightly unique. It taken parameters Rows/Columns/Bracket Type and uses it
    /// to invoke a particular topical Equation Verb.
    /// </summary>
    internal class MatrixAction : Action
    {
        public readonly int Rows;
        public readonly int Columns;
        public readonly char Bracket;
        public readonly int BracketFlags;

        /// <summary>
        /// Constructor is specific in that the verb is re-specified every time.
        /// </summary>
        public MatrixAction(int rows, int columns, char bracket, int bracketFlags = 0)
            : base(Parameters.Action_Matrix)
        {
            Rows = rows;
            Columns = columns;
            Bracket = bracket;
            BracketFlags = bracketFlags;
        }

        public override string PersistValueText
        {
            // The four values are joined with slashes: 2 rows, 3 columns, square brackets and no
            // flags give "2/3/[/0".
            get { return string.Format("{0}/{1}/{2}/{3}", Rows, Columns, Bracket, BracketFlags); }
        }

        /// <summary>
        /// The trigger action only works on Equations, and only if the document notifies when things change, so that we can update applicable status and thumbnail.
        /// </summary>
        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            // The caret must be in an Equation; in any other case the action returns without
            // changing anything.
            if (Shape.CaretShape == null) return;
            if (!(Shape.CaretShape is Splash.Equations.Equation)) return;

            // This operation must be undoable.
            var trans = new Transaction();
            // The caret shape is recorded before DoAction changes it, so the transaction holds its
            // earlier state for undo.
            trans.Edit(Shape.CaretShape);

            var result = (Shape.CaretShape as Splash.Equations.Equation).DoAction(this);
            // The transaction is stored only when DoAction returns Continuing; with any other
            // result it is dropped and no undo step is added.
            if (result == Shape.VerbResult.Continuing) Globals.Root.StoreNewTransaction(trans);
        }

        public override bool IsApplicable()
        {
            return Shape.CaretShape is Splash.Equations.Equation;
        }

        /// <summary>
        /// Because applicability depends only on the caret's shape, it is checked again when the
        /// caret moves to a different shape.
        /// </summary>
        internal override Globals.Notifications ApplicableUpdatedBy
        {
            get { return Globals.Notifications.CaretShapeChanged; }
        }

        public override string DescriptionWithAccelerator(bool forSpeech = false)
        {
            var bracketName = "?";
            // Only '(', '[' and '{' have names; any other bracket character is described as "?".
            switch (Bracket)
            {
                case '(': bracketName = Strings.Item("Action_Matrix_Brackets"); break;
                case '[': bracketName = Strings.Item("Action_Matrix_SquareBrackets"); break;
                case '{': bracketName = Strings.Item("Action_Matrix_CurlyBrackets"); break;
            }
            // Placeholders are filled in order: 2 rows, 3 columns and '[' put "2", "3" and the
            // square-bracket name into %0, %1 and %2.
            return Strings.Item("Action_Matrix").Replace("%0", Rows.ToString()).Replace("%1", Columns.ToString()).Replace("%2", bracketName);
        }

        protected internal override Bitmap CreateSampleImage2(int size)
        {
            return Splash.Equations.Equation.GetMatrixSampleImage(this, size);
        }
    }

    internal class NumberGridAutoMoveAction : ValueSelectableAction
    {
        public NumberGrid.AutoMoves Move;

        public NumberGridAutoMoveAction(NumberGrid.AutoMoves move)
            : base(Parameters.Action_NumberGridAutoMove)
        {
            Move = move;
        }

        public override string PersistValueText
        {
            // The move is saved as the integer of its enum value, which is also the number that
            // ValueAsInteger reports.
            get { return ((int)Move).ToString(); }
        }

        public override int ValueAsInteger
        {
            get { return (int)Move; }
        }

        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            Editor.ChangeNumberGridAutoMove(Move);
        }

        public override bool IsApplicable()
        {
            // The action applies either when the number grid tool is active or when there is a
            // current number grid, so it can be used while drawing a new grid and while editing
            // one.
            return Globals.Root.Editor.MainView.EffectiveTool == Shape.Shapes.NumberGrid || Globals.Root.Editor.CurrentNumberGrid() != null;
        }

        internal override Globals.Notifications ApplicableUpdatedBy
        {
            get { return Globals.Notifications.VerbApplicabilityChanged; }
        }

        public override string DescriptionWithAccelerator(bool forSpeech = false)
        {
            // The resource key is built from the enum name: Left gives
            // "Action_NumberGridAutoMove_Left".
            return Strings.Item("Action_NumberGridAutoMove_" + Move.ToString());
        }

        public override (string, string) GetSampleImageResourceID()
        {
            // Only Off, Left and Right have icons; any other value gives (null, null), and
            // CreateSampleImage2 draws nothing either.
            switch (Move)
            {
                case NumberGrid.AutoMoves.Off: return ("NumberGridAutoMoveOff", "");
                case NumberGrid.AutoMoves.Left: return ("NumberGridAutoMoveLeft", "");
                case NumberGrid.AutoMoves.Right: return ("NumberGridAutoMoveRight", "");
            }
            return (null, null);
        }

        protected internal override Bitmap CreateSampleImage2(int size)
        {
            return null;
        }

        public override Shape.Prompt GetPrompt()
        {
            // Both keys use the enum name: Right gives the prompt text key
            // "Prompts_NumberGridAutoMoveRight" and the image "NumberGridAutoMoveRight_64".
            var suffix = Move.ToString();
            return new Shape.Prompt(Shape.ShapeVerbs.Info, "Prompts_NumberGridAutoMove" + suffix,
                                                           "NumberGridAutoMove" + suffix + "_64", "");
        }
    }

    /// <summary>
    /// Number Grid Toggle Actions.
    /// </summary>
    internal class NumberGridLineAction : Action
    {
        /// <summary>
        /// Constructor just takes in which line it toggles.
        /// </summary>
        public NumberGridLineAction(Parameters parameter)
            : base(parameter)
        {
        }

        public override string PersistValueText
        {
            get { return ""; } // none because the combination covers it all
        }

        /// <summary>
        /// Switches value to 1 - X.
        /// </summary>
        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            // The current value of the parameter is read first. 0 becomes 1, and any other value
            // becomes 0, so 2 also becomes 0 rather than -1.
            Editor.SetParameterValue(Globals.ParameterValue(Change)==0?1:0, Change);
        }

        public override (string, string) GetSampleImageResourceID()
        {
            // Toggle_First stands for the top line. Any parameter other than these four throws
            // InvalidOperationException here and in GetPrompt, so the action should only be built
            // with these four.
            switch (Change)
            {
                case Parameters.Toggle_NumberGridLineBottom: return ("NumberGridBottom", "");
                case Parameters.Toggle_NumberGridLineLeft: return ("NumberGridLeft", "");
                case Parameters.Toggle_NumberGridLineRight: return ("NumberGridRight", "");
                case Parameters.Toggle_First: return ("NumberGridTop", "");
                default: throw new InvalidOperationException();
            }
        }

        public override Shape.Prompt GetPrompt()
        {
            switch (Change)
            {
                case Parameters.Toggle_NumberGridLineBottom: return new Shape.Prompt(Shape.ShapeVerbs.Info, "Prompts_NumberGridLineBottom", "NumberGridBottom_64", "");
                case Parameters.Toggle_NumberGridLineLeft: return new Shape.Prompt(Shape.ShapeVerbs.Info, "Prompts_NumberGridLineLeft", "NumberGridLeft_64", "");
                case Parameters.Toggle_NumberGridLineRight: return new Shape.Prompt(Shape.ShapeVerbs.Info, "Prompts_NumberGridLineRight", "NumberGridRight_64", "");
                case Parameters.Toggle_First: return new Shape.Prompt(Shape.ShapeVerbs.Info, "Prompts_NumberGridLineTop", "NumberGridTop_64", "");
                default: throw new InvalidOperationException();
            }
        }

        public override string DescriptionWithAccelerator(bool forSpeech = false)
        {
            // The top line is a special case because its parameter name does not match its
            // resource key; the other lines use "Action_" plus the enum name, such as
            // "Action_Toggle_NumberGridLineLeft".
            if (Change == Parameters.Toggle_First) return Strings.Item("Action_Toggle_NumberGridLineTop");
            return Strings.Item("Action_" + Change.ToString());
        }
    }

    internal abstract class TypingActionBase : Action
    {
        /// <summary>
        /// The text is saved exactly as given, with no escaping, as the persisted value.
        /// </summary>
        public readonly string Text;

        protected TypingActionBase(Parameters param, string text)
            :base(param)
        {
            Text = text;
        }

        public override string PersistValueText
        {
            get { return Text; }
        }

        internal override Globals.Notifications ApplicableUpdatedBy
        {
            // Subclasses have their applicability checked again when the KeyApplicableChanged
            // notification is raised.
            get { return Globals.Notifications.KeyApplicableChanged; }
        }
    }
}
