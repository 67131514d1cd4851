using System;
using System.Drawing;
using System.Windows.Forms;

namespace Splash.Functions
{
    /// <summary>
    /// Something the user can do: a verb (identified by a code, see Verb) or a value chosen from a palette, such as a tool
    /// or a colour (identified by the parameter it changes).  Actions can be assigned to keys and toolbar buttons
    /// </summary>
    public abstract partial class Action
    {
        /// <summary>Whether a menu item for the action is hidden when the action is not applicable</summary>
        public enum HideMenuTypes
        {
            /// <summary>Shown but disabled</summary>
            NeverHidden,
            HiddenWhenUnavailable,
            AlwaysHidden
        }

        /// <summary>The parameter which this action changes (or Parameters.Action_... for actions which are not values)</summary>
        public readonly Parameters Change;

        protected Action(Parameters change)
        {
            Change = change;
        }

        #region Context
        public static IMainEditor Editor => Globals.Root.Editor;
        public static Document CurrentDocument => Globals.Root.CurrentDocument;
        public static Page CurrentPage => Globals.Root.CurrentPage;
        public static int CurrentPageIndex => Globals.Root.CurrentPageIndex;
        #endregion

        /// <summary>Carries out the action (see Globals.PerformAction, which calls this)</summary>
        public abstract void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction);

        public virtual bool IsApplicable() => true;

        /// <summary>The notification after which IsApplicable should be checked again</summary>
        internal virtual Globals.Notifications ApplicableUpdatedBy => Globals.Notifications.Invalid;

        /// <summary>True if Trigger might show a modal dialog (so the action is not done while the mouse is dragging etc.)</summary>
        public virtual bool MightOpenModalDialog => false;

        public virtual HideMenuTypes HideFromMenuIfUnavailable => HideMenuTypes.NeverHidden;

        /// <summary>The text identifying the value of this action in settings (e.g. for keys)</summary>
        public virtual string PersistValueText => ((int)Change).ToString();

        /// <summary>The description shown to the user, including any key which triggers the action</summary>
        public virtual string DescriptionWithAccelerator(bool forSpeech = false)
        {
            string description = Strings.Item("Action_" + Change);
            Keys key = Globals.Root.CurrentConfig?.GetFirstKeyForAction(this) ?? Keys.None;
            if (key != Keys.None && !forSpeech)
                description += " (" + PlatformUtilities.KeyDescription(key) + ")";
            return description;
        }

        /// <summary>The names of the resource images for buttons for this action (the second may be empty)</summary>
        public virtual (string, string) GetSampleImageResourceID() => ("", "");

        /// <summary>The image for a button for this action; null if there is none</summary>
        public Bitmap CreateSampleImage(int size)
        {
            (string first, string second) = GetSampleImageResourceID();
            if (!string.IsNullOrEmpty(first))
                return (Bitmap)GUIUtilities.VariableSizeImage(first, second, size);
            return CreateSampleImage2(size);
        }

        /// <summary>Draws the image for a button when there is no resource image</summary>
        protected internal virtual Bitmap CreateSampleImage2(int size) => null;

        /// <summary>The prompt describing this action (e.g. shown when hovering over its button)</summary>
        public virtual Shape.Prompt GetPrompt() => new Shape.Prompt(Shape.ShapeVerbs.Info, DescriptionWithAccelerator());

        public override bool Equals(object obj) => obj is Action other && other.GetType() == GetType() && other.Change == Change && other.PersistValueText == PersistValueText;

        public override int GetHashCode() => Change.GetHashCode() ^ PersistValueText.GetHashCode();
    }

    /// <summary>
    /// An action which selects one of a range of values for its parameter
    /// </summary>
    public abstract class ValueSelectableAction : Action
    {
        protected ValueSelectableAction(Parameters change)
            : base(change)
        { }

        /// <summary>The value which this action selects</summary>
        public abstract int ValueAsInteger { get; }

        public override string PersistValueText => ValueAsInteger.ToString();
    }
}
