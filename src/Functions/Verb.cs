using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Splash.Functions
{
    /// <summary>
    /// An action which is a command (identified by its code), such as Save, Delete or Undo.  Each code is registered once
    /// (see CreateList); the verb objects are shared by the toolbar, menus and keys
    /// </summary>
    public abstract partial class Verb : Action
    {
        /// <summary>Set when the verb is registered</summary>
        public Codes Code { get; private set; }

        protected Verb()
            : base(Parameters.None)
        { }

        private static readonly Dictionary<Codes, Verb> g_List = new Dictionary<Codes, Verb>();

        /// <summary>Registers every verb of the program</summary>
        public static void CreateList()
        {
            g_List.Clear();
            Register(Codes.Undo, new Undo());
            Register(Codes.Redo, new Redo());
            Register(Codes.Delete, new Delete());
            Register(Codes.TogglePrompts, new TogglePrompts());
            Register(Codes.ConfigDocument, new ConfigDocument());
            Register(Codes.None, new NullVerb());
            DocumentVerbs.RegisterDocumentVerbs();
            ObjectEdits.RegisterVerbs();
            PageVerbs.RegisterVerbs();
            SelectionVerb.RegisterSelectionVerbs();
            PDFEditing.RegisterVerbs();
            ShapeVerb.RegisterVerbs();
            PointerVerb.RegisterVerbs();
            Register(Codes.ConfigUser, new ConfigUser());
            AdminVerbs.RegisterVerbs();
        }

        public static Verb Register(Codes code, Verb verb)
        {
            verb.Code = code;
            g_List[code] = verb;
            return verb;
        }

        /// <summary>Registers a verb given as a function</summary>
        /// <param name="abandonsCurrent">True if any shape being created is concluded before the verb</param>
        /// <param name="applicable">Whether the verb can be used (null if always)</param>
        /// <param name="applicableUpdatedBy">The notification after which applicability should be checked again</param>
        public static Verb Register(Codes code, Action<ClickPosition.Sources, EditableView, Transaction> trigger, bool abandonsCurrent, Func<EditableView, bool> applicable = null, Globals.Notifications applicableUpdatedBy = Globals.Notifications.Invalid)
        {
            return Register(code, new DelegateVerb(trigger, abandonsCurrent, applicable, applicableUpdatedBy));
        }

        /// <summary>The verb for the code; null if none is registered</summary>
        public static Verb Find(Codes code) => g_List.TryGetValue(code, out Verb verb) ? verb : null;

        public static IEnumerable<Verb> All => g_List.Values;

        public override string PersistValueText => ((int)Code).ToString();

        public override string DescriptionWithAccelerator(bool forSpeech = false)
        {
            string description = Strings.Item("Verb_" + Code);
            Keys key = Globals.Root.CurrentConfig?.GetFirstKeyForAction(this) ?? Keys.None;
            if (key != Keys.None && !forSpeech)
                description += " (" + PlatformUtilities.KeyDescription(key) + ")";
            return description;
        }

        public override (string, string) GetSampleImageResourceID() => ("Verb", "_" + Code);

        public sealed override bool IsApplicable() => IsApplicable2(Globals.WindowsRoot?.Editor?.MainView);

        /// <summary>Whether the verb can be used now, in the view</summary>
        public virtual bool IsApplicable2(EditableView pnlView) => true;

        /// <summary>True if any shape being created is concluded before the verb is triggered</summary>
        public virtual bool AbandonsCurrent => true;

        public virtual bool IncludeOnContextMenu => true;

        /// <summary>True if the view should be refreshed after the verb</summary>
        public virtual bool AutoRefreshAfterTrigger => false;

        /// <summary>True if the verb is carried out as an operation (logged, with errors reported)</summary>
        public virtual bool UseOperationLogic => false;

        /// <summary>Set on verbs registered as functions which may show a dialog</summary>
        public bool MightOpenDialogValue;

        public override bool MightOpenModalDialog => MightOpenDialogValue;

        /// <summary>True if none of the selected shapes is protected by the option (or protection is off)</summary>
        protected bool SelectionNotProtected(Shape.ProtectOptions option)
        {
            return !CurrentPage.SelectedShapes.Any(shape => shape.IsProtected(option));
        }

        /// <summary>A verb whose behaviour is given by functions</summary>
        private class DelegateVerb : Verb
        {
            private readonly Action<ClickPosition.Sources, EditableView, Transaction> m_Trigger;
            private readonly bool m_AbandonsCurrent;
            private readonly Func<EditableView, bool> m_Applicable;
            private readonly Globals.Notifications m_ApplicableUpdatedBy;

            public DelegateVerb(Action<ClickPosition.Sources, EditableView, Transaction> trigger, bool abandonsCurrent, Func<EditableView, bool> applicable, Globals.Notifications applicableUpdatedBy)
            {
                m_Trigger = trigger;
                m_AbandonsCurrent = abandonsCurrent;
                m_Applicable = applicable;
                m_ApplicableUpdatedBy = applicableUpdatedBy;
            }

            public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction) => m_Trigger(source, pnlView, transaction);

            public override bool IsApplicable2(EditableView pnlView) => m_Applicable?.Invoke(pnlView) ?? true;

            public override bool AbandonsCurrent => m_AbandonsCurrent;

            internal override Globals.Notifications ApplicableUpdatedBy => m_ApplicableUpdatedBy;
        }
    }
}
