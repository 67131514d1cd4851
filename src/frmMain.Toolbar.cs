/*
 * Keeps the main window's toolbar of verb buttons, a right-click menu of editing verbs, the
 * mapping from keys to verbs and a menu for starting activities. FillToolbar rebuilds the buttons
 * from the settings and clears the cached key map, which DoKeyAction builds again on its next
 * call. UpdateToolbarApplicability runs after the notifications in ApplicabilityNotifications: it
 * enables buttons, sets checked states and refreshes the prompt areas. A key resolves from the
 * settings first and then from DEFAULTKEYS, but a default key is used only for a verb to which the
 * settings assign no key.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Splash.Functions;

namespace Splash
{
    public partial class frmMain
    {
        #region Toolbar
        /// <summary>The verbs on the toolbar when no setting says whether they are shown</summary>
        internal static readonly Codes[] DEFAULTTOOLBAR = { Codes.Open, Codes.Save, Codes.NewDocument, Codes.Start, Codes.Undo, Codes.Redo, Codes.ConfigUser };

        /// <summary>The notifications after which the verbs' applicability is checked again</summary>
        private static readonly Globals.Notifications[] ApplicabilityNotifications = { Globals.Notifications.VerbApplicabilityChanged, Globals.Notifications.SelectionChanged, Globals.Notifications.CaretShapeChanged, Globals.Notifications.KeyApplicableChanged, Globals.Notifications.ProtectionEdited };

        /// <summary>Puts on the toolbar a button for each verb which the settings (TBShow_[Code]) include</summary>
        private void FillToolbar()
        {
            // The settings may have changed key assignments, so the map is dropped and DoKeyAction
            // rebuilds it when next needed.
            m_KeyVerbs = null;
            // A copy is enumerated so that disposing items does not disturb the collection being
            // walked; Clear then empties it.
            foreach (ToolStripItem item in Toolbar.Items.Cast<ToolStripItem>().ToList())
                item.Dispose();
            Toolbar.Items.Clear();
            AppliedConfig config = Globals.Root.CurrentConfig;
            Toolbar.Visible = config.ShowAreaSimple(Config.Show_Toolbar);
            // With verbs turned off the toolbar may still be visible but stays empty, without even
            // the grid button.
            if (!config.ReadBoolean(Config.Show_ToolbarVerbs, true))
                return;
            // Images are 8 pixels smaller than the button size; a button size of 32 gives 24 by 24
            // images.
            int size = config.ReadInteger(Config.Toolbar_ButtonSize, Config.Toolbar_ButtonSize_Default) - 8;
            Toolbar.ImageScalingSize = new Size(size, size);
            Config documentSettings = Globals.Root.CurrentDocument?.UserSettings;
            // False when there is no document. When the document's own settings ask for it, only
            // verbs those settings explicitly include appear, and the applied settings and
            // DEFAULTTOOLBAR are ignored.
            bool onlyExplicit = documentSettings?.ReadBoolean(Config.Toolbar_OnlyExplicit) == true;
            // Distinct matters because Enum.GetValues returns one entry per name, so two names
            // with the same value would otherwise give two buttons.
            foreach (Codes code in Enum.GetValues(typeof(Codes)).Cast<Codes>().Distinct())
            {
                Verb verb = Verb.Find(code);
                if (verb == null)
                    continue;
                string key = Config.ToolbarIncludeKey(code);
                // In explicit mode an unset key counts as excluded; otherwise an unset key falls
                // back to membership of DEFAULTTOOLBAR.
                if (onlyExplicit ? documentSettings.ReadBoolean(key) != true : !config.ReadBoolean(key, DEFAULTTOOLBAR.Contains(code)))
                    continue;
                Image image = verb.CreateSampleImage(size);
                ToolStripButton button = new ToolStripButton
                {
                    Name = "tb" + code,
                    Tag = verb,
                    Image = image,
                    Text = Strings.Item("Verb_" + code).Replace("&", ""),
                    DisplayStyle = image == null ? ToolStripItemDisplayStyle.Text : ToolStripItemDisplayStyle.Image,
                    ToolTipText = verb.DescriptionWithAccelerator()
                };
                button.Click += ToolbarButton_Click;
                Toolbar.Items.Add(button);
            }
            // Shows or hides the grid of the page (checked while it is shown)
            ShowGridAction showGrid = new ShowGridAction(1);
            // This button has no Tag, so UpdateToolbarApplicability finds it by its name,
            // "tbShowGrid".
            ToolStripButton grid = new ToolStripButton { Name = "tbShowGrid", Image = showGrid.CreateSampleImage(size), DisplayStyle = ToolStripItemDisplayStyle.Image, ToolTipText = showGrid.DescriptionWithAccelerator() };
            // A checked button performs the action with 0 and an unchecked one with 1. The checked
            // state is set only by UpdateToolbarApplicability, not by the click.
            grid.Click += (s, e) => Globals.PerformAction(new ShowGridAction(grid.Checked ? 0 : 1));
            Toolbar.Items.Add(grid);
            // Sets the enabled and checked states of the new buttons at once instead of waiting
            // for the next notification.
            UpdateToolbarApplicability();
        }

        private void ToolbarButton_Click(object sender, EventArgs e)
        {
            // Tag holds the button's Verb. Focus goes back to the view so the next keys typed
            // reach it.
            Globals.PerformAction((Verb)((ToolStripItem)sender).Tag, ClickPosition.Sources.VerbButton);
            m_View.Focus();
        }

        /// <summary>Enables the toolbar buttons whose verbs can be used now</summary>
        private void UpdateToolbarApplicability()
        {
            // Notifications can arrive while there is no root or no document; the buttons are then
            // left as they are.
            if (Globals.Root?.CurrentDocument == null)
                return;
            foreach (ToolStripItem item in Toolbar.Items)
                if (item.Tag is Verb verb)
                {
                    item.Enabled = verb.IsApplicable();
                    // The copy/move toggle is shown checked while copy mode is on, and
                    // SetCopyMoveMode calls this method to refresh it.
                    if (item is ToolStripButton button && verb.Code == Codes.ToggleTransformCopyMove)
                        button.Checked = Transformation.CopyMode;
                }
                else if (item is ToolStripButton grid && grid.Name == "tbShowGrid")
                    grid.Checked = Globals.Root.CurrentPage?.Paper.GridVisible == true;
            ShowPromptAreas();
        }
        #endregion

        #region Context menu
        /// <summary>Offers the verbs which apply to the selection, when the settings turn context menus on</summary>
        private void View_MouseUp(object sender, MouseEventArgs e)
        {
            // Only the right button, only when no shape is being drawn and only when the setting,
            // off by default, turns context menus on.
            if (e.Button != MouseButtons.Right || m_View.OngoingShape != null || !Globals.Root.CurrentConfig.ReadBoolean(Config.Context_Menus, false))
                return;
            ContextMenuStrip menu = CreateContextMenu();
            if (menu.Items.Count == 0)
            {
                menu.Dispose();
                return;
            }
            // Disposal is queued with BeginInvoke to run after the Closed event has returned
            // instead of during it.
            menu.Closed += (s, args) => BeginInvoke(new System.Action(menu.Dispose));
            menu.Show(m_View, e.Location);
        }

        /// <summary>The menu of the editing verbs which can be used now</summary>
        internal ContextMenuStrip CreateContextMenu()
        {
            ContextMenuStrip menu = new ContextMenuStrip();
            foreach (Verb verb in Verb.All.OrderBy(verb => verb.Code))
            {
                // && binds before ||: editing verbs have codes from Undo up to, but not including,
                // ZoomIn, or from AddVertex through RemoveMask. This depends on the order of
                // Codes.
                bool editing = verb.Code >= Codes.Undo && verb.Code < Codes.ZoomIn || verb.Code >= Codes.AddVertex && verb.Code <= Codes.RemoveMask;
                if (!editing || !verb.IncludeOnContextMenu)
                    continue;
                bool applicable = verb.IsApplicable();
                // An unusable verb is kept, disabled, only when it is never hidden; otherwise it
                // is left out of the menu.
                if (!applicable && verb.HideFromMenuIfUnavailable != Functions.Action.HideMenuTypes.NeverHidden)
                    continue;
                // Each iteration of foreach has its own verb variable, so each item performs its
                // own verb.
                ToolStripItem item = menu.Items.Add(verb.DescriptionWithAccelerator(), null, (s, e) => Globals.PerformAction(verb, ClickPosition.Sources.VerbButton));
                item.Enabled = applicable;
            }
            return menu;
        }
        #endregion

        #region Keys
        /// <summary>The keys assigned by the settings to verbs (null until needed)</summary>
        private Dictionary<Keys, Verb> m_KeyVerbs;

        /// <summary>The keys for verbs to which the settings assign no key</summary>
        private static readonly Dictionary<Keys, Codes> DEFAULTKEYS = new Dictionary<Keys, Codes>
        {
            { Keys.Enter, Codes.Complete },
            { Keys.Escape, Codes.Cancel },
            { Keys.Delete, Codes.Delete },
            { Keys.Control | Keys.Z, Codes.Undo },
            { Keys.Control | Keys.Y, Codes.Redo },
            { Keys.Left, Codes.NudgeLeft },
            { Keys.Right, Codes.NudgeRight },
            { Keys.Up, Codes.NudgeUp },
            { Keys.Down, Codes.NudgeDown }
        };

        /// <summary>The key for the verb: from the settings, else the default (Keys.None if neither)</summary>
        internal static Keys KeyForVerb(Codes code)
        {
            Verb verb = Verb.Find(code);
            // Settings come first; a default applies only when they give no key and the verb
            // exists.
            Keys key = Globals.Root.CurrentConfig.GetFirstKeyForAction(verb);
            if (key == Keys.None && verb != null)
                key = DEFAULTKEYS.FirstOrDefault(pair => pair.Value == code).Key;
            return key;
        }

        /// <summary>Does the verb assigned to the key; true if there was one which could be used</summary>
        internal bool DoKeyAction(Keys key)
        {
            // Built lazily from the first key of each verb. When two verbs share a key, the one
            // met first in Verb.All keeps it.
            if (m_KeyVerbs == null)
            {
                m_KeyVerbs = new Dictionary<Keys, Verb>();
                foreach (Verb candidate in Verb.All)
                {
                    Keys assigned = Globals.Root.CurrentConfig.GetFirstKeyForAction(candidate);
                    if (assigned != Keys.None && !m_KeyVerbs.ContainsKey(assigned))
                        m_KeyVerbs.Add(assigned, candidate);
                }
            }
            // A default key is tried only when the settings map lacks the key, and it is dropped
            // if the settings give its verb another key. So if Undo is reassigned, Ctrl+Z no
            // longer undoes.
            if (!m_KeyVerbs.TryGetValue(key, out Verb verb) && DEFAULTKEYS.TryGetValue(key, out Codes code))
            {
                verb = Verb.Find(code);
                if (verb != null && Globals.Root.CurrentConfig.GetFirstKeyForAction(verb) != Keys.None)
                    verb = null;
            }
            // False for a missing or unusable verb, so the caller leaves the key unhandled.
            if (verb == null || !verb.IsApplicable())
                return false;
            Globals.PerformAction(verb, ClickPosition.Sources.Keyboard);
            return true;
        }

        /// <summary>Keys pressed while the focus is outside the view (e.g. on the toolbar) still do their verbs</summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // Skipped when the view has focus, since the view passes unhandled keys through
            // UnhandledKey, and while a text box is active so typing there is not taken.
            if (e.Handled || m_View.ContainsFocus || ActiveControl is TextBoxBase)
                return;
            // KeyData includes the modifiers, matching entries such as Keys.Control | Keys.Z.
            if (DoKeyAction(e.KeyData))
                e.Handled = true;
        }
        #endregion

        #region Activities
        /// <summary>Offers the activities; choosing one starts a new document for it</summary>
        public void ShowActivitySelector()
        {
            Activities.EnsureAllActivitiesLoaded();
            ContextMenuStrip menu = new ContextMenuStrip();
            foreach (Document activity in Activities.All.ToList())
            {
                // Copied to a local so each menu item's lambda starts its own activity; the
                // palette activity is not offered.
                Guid id = activity.ActivityID;
                if (!id.Equals(Activities.PaletteID))
                    menu.Items.Add(Activities.GetActivityText(id), null, (s, e) => StartActivity(id));
            }
            if (menu.Items.Count == 0)
            {
                menu.Dispose();
                return;
            }
            menu.Closed += (s, args) => BeginInvoke(new System.Action(menu.Dispose));
            // The menu opens at the mouse position.
            menu.Show(this, PointToClient(Cursor.Position));
        }

        internal void StartActivity(Guid id)
        {
            // A jigsaw is created through Jigsaw.StartCreate, which hands the finished document to
            // the callback. Any other activity gets a new document with its activity ID and grid
            // and snap defaults.
            if (id.Equals(Activities.JigsawID))
            {
                Jigsaw.StartCreate(jigsaw => Globals.Root.AddNewDocument(jigsaw));
                return;
            }
            Document document = new Document(false) { ActivityID = id };
            document.SetDefaultGridAndSnapFromActivity();
            Globals.Root.AddNewDocument(document);
        }
        #endregion
    }
}
