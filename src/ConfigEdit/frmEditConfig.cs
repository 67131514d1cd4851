using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Splash.ConfigEdit
{
    /// <summary>
    /// The settings editor: a page for each section of the settings, showing and changing the settings of one level
    /// (document, activity, user, system...) at a time.  The changes are kept (and saved) on OK, and undone on Cancel
    /// </summary>
    internal class frmEditConfig : FormX
    {
        public enum Sections
        {
            Access,
            AccessPointer,
            AccessKeyboard,
            AccessVI,
            AccessEyegaze,
            Display,
            Editing,
            Shapes,
            Sequence,
            Toolbar,
            Save,
            Features
        }

        /// <summary>True if the advanced levels and settings are offered (kept while the program runs)</summary>
        internal static bool Advanced;

        internal readonly ToolTip ttMain = new ToolTip();
        /// <summary>True while the pages are being filled from the settings (so that their controls do not write them back)</summary>
        internal bool m_Filling;

        private readonly EditContext m_Context;
        /// <summary>Records every change, so that Cancel can undo them; kept as a change of the document if the document's settings changed</summary>
        private readonly Transaction m_Transaction = new Transaction { DocumentNotChanged = true };
        private readonly Dictionary<Sections, MainConfigPage> m_Pages = new Dictionary<Sections, MainConfigPage>();
        private MainConfigPage m_Current;

        private readonly ComboBox cmbLevel = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(120, 10), Size = new Size(360, 21), Name = "cmbLevel" };
        private readonly CheckBox chkAdvanced = new CheckBox { Text = "[Config_Advanced]", AutoSize = true, Location = new Point(500, 12), Name = "chkAdvanced" };
        private readonly ListBox lstSections = new ListBox { Dock = DockStyle.Left, Width = 170, IntegralHeight = false, FormattingEnabled = true, Name = "lstSections" };
        private readonly Panel pnlPages = new Panel { Dock = DockStyle.Fill, Name = "pnlPages" };
        private readonly Button btnOK = new Button { Text = "[OK]", Name = "btnOK", Size = new Size(90, 26) };

        private frmEditConfig(Config.Levels level, Document document, bool userOnly)
        {
            Text = "[Config_Title]";
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            MinimizeBox = false;
            ClientSize = new Size(760, 620);
            Button btnCancel = new Button { Text = "[Cancel]", DialogResult = DialogResult.Cancel, Name = "btnCancel", Size = new Size(90, 26) };
            Panel pnlTop = new Panel { Dock = DockStyle.Top, Height = 40 };
            pnlTop.Controls.AddRange(new Control[] { new Label { Text = "[Config_Level]", AutoSize = true, Location = new Point(12, 13) }, cmbLevel, chkAdvanced });
            FlowLayoutPanel pnlButtons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 38, Padding = new Padding(6) };
            pnlButtons.Controls.AddRange(new Control[] { btnCancel, btnOK });
            Controls.AddRange(new Control[] { pnlPages, lstSections, pnlButtons, pnlTop });
            AcceptButton = btnOK;
            CancelButton = btnCancel;

            m_Context = new EditContext(document, m_Transaction) { UserOnly = userOnly };
            AddPage(Sections.Access, new cfgAccessibility());
            AddPage(Sections.Display, new cfgDisplay());
            AddPage(Sections.Editing, new cfgEditing());
            AddPage(Sections.Shapes, new cfgShapeSettings());
            AddPage(Sections.Sequence, new cfgShapeSequence());
            AddPage(Sections.Toolbar, new cfgToolbar());
            AddPage(Sections.Save, new cfgSaving());
            InitialiseX();

            chkAdvanced.Checked = Advanced;
            SetContextLevel(level);
            FillLevels();
            cmbLevel.SelectedIndexChanged += cmbLevel_SelectedIndexChanged;
            chkAdvanced.CheckedChanged += chkAdvanced_CheckedChanged;
            lstSections.SelectedIndexChanged += (s, e) => DisplayPage(m_Pages[(Sections)lstSections.SelectedItem]);
            lstSections.Format += (s, e) => e.Value = Strings.Item("Config_Section_" + e.ListItem);
            btnOK.Click += btnOK_Click;
            lstSections.SelectedIndex = 0;
        }

        /// <summary>Shows the editor for the settings, starting at the level; true if the changes were kept (OK)</summary>
        /// <param name="userOnly">True if there is no document of the user's, only a default one (so its settings are not offered)</param>
        public static bool EditConfig(Config.Levels level, Document document, bool userOnly)
        {
            using (frmEditConfig frm = new frmEditConfig(level, document, userOnly))
                return frm.ShowDialog() == DialogResult.OK;
        }

        private void AddPage(Sections section, MainConfigPage page)
        {
            page.Context = m_Context;
            page.Form = this;
            page.Dock = DockStyle.Fill;
            page.Visible = false;
            pnlPages.Controls.Add(page);
            m_Pages.Add(section, page);
            lstSections.Items.Add(section);
        }

        #region Sections
        /// <summary>The section shown.  Setting a section which has no page in this program does nothing</summary>
        internal Sections Section
        {
            get { return m_Pages.First(pair => pair.Value == m_Current).Key; }
            set
            {
                if (m_Pages.ContainsKey(value))
                    lstSections.SelectedItem = value;
            }
        }

        private void DisplayPage(MainConfigPage page)
        {
            if (page == m_Current)
                return;
            if (m_Current != null)
            {
                m_Current.OnHide();
                m_Current.Visible = false;
            }
            m_Current = page;
            if (!page.HasBeenDisplayed)
            {
                page.HasBeenDisplayed = true;
                FillPage(page);
            }
            page.Visible = true;
            page.OnDisplay();
        }

        private void FillPage(MainConfigPage page)
        {
            m_Filling = true;
            try
            {
                page.OnLevelChanged();
            }
            finally
            {
                m_Filling = false;
            }
        }

        /// <summary>Fills the pages again from the settings after the level or user changes (those not yet shown are filled when shown)</summary>
        private void RefillPages()
        {
            foreach (MainConfigPage page in m_Pages.Values)
                if (page.HasBeenDisplayed)
                    FillPage(page);
            m_Current?.OnDisplay();
        }
        #endregion

        #region Levels
        /// <summary>Changes the level whose settings are shown</summary>
        /// <param name="showAdvanced">True to show the advanced levels if the level is one of them (rather than not offering it in the list)</param>
        internal void SetLevel(Config.Levels level, bool showAdvanced = false)
        {
            m_Current?.OnHide();
            if (showAdvanced && Config.LevelIsAdvanced(level) && !Advanced)
            {
                Advanced = true;
                m_Filling = true;
                chkAdvanced.Checked = true;
                m_Filling = false;
            }
            SetContextLevel(level);
            FillLevels();
            RefillPages();
        }

        /// <summary>Changes whose settings are shown: the user's or the teacher's</summary>
        internal void SetUserTeacher(Users user)
        {
            m_Current?.OnHide();
            m_Context.SetLevelAndUser(m_Context.Level, user);
            FillLevels();
            RefillPages();
        }

        private void SetContextLevel(Config.Levels level)
        {
            // as the ConfigDocument verb does for the document, makes sure the activity has the settings to be edited
            if (level == Config.Levels.ActivityBoth)
                Activities.Item(m_Context.ActivityID)?.GetCreateBothSettings(m_Transaction);
            m_Context.SetLevel(level);
        }

        /// <summary>The levels offered: the document's (if there is one), the activity's (if any), the user's and (if advanced) the system's</summary>
        private IEnumerable<Config.Levels> AvailableLevels()
        {
            if (m_Context.Document != null && !m_Context.UserOnly)
            {
                if (m_Context.User == Users.User)
                    yield return Config.Levels.DocumentUser;
                yield return Config.Levels.DocumentBoth;
            }
            if (!m_Context.ActivityID.Equals(Guid.Empty))
            {
                if (m_Context.User == Users.User)
                {
                    yield return Config.Levels.UsersActivity;
                    if (Advanced)
                        yield return Config.Levels.ActivityUserMode;
                }
                if (Advanced)
                    yield return Config.Levels.ActivityBoth;
            }
            yield return Config.Levels.User;
            if (Advanced)
                yield return Config.Levels.System;
        }

        private void FillLevels()
        {
            List<Config.Levels> levels = AvailableLevels().ToList();
            if (!levels.Contains(m_Context.Level))
                levels.Add(m_Context.Level);
            m_Filling = true;
            cmbLevel.Items.Clear();
            foreach (Config.Levels level in levels)
                cmbLevel.Items.Add(new LevelItem(level, m_Context.GetLevelText(level)));
            cmbLevel.SelectedIndex = levels.IndexOf(m_Context.Level);
            m_Filling = false;
        }

        private void cmbLevel_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_Filling)
                return;
            SetLevel(((LevelItem)cmbLevel.SelectedItem).Level);
        }

        private void chkAdvanced_CheckedChanged(object sender, EventArgs e)
        {
            if (m_Filling)
                return;
            Advanced = chkAdvanced.Checked;
            SetLevel(m_Context.Level);
        }

        /// <summary>A level as listed for the user to choose</summary>
        internal class LevelItem
        {
            public readonly Config.Levels Level;
            private readonly string m_Text;

            public LevelItem(Config.Levels level, string text)
            {
                Level = level;
                m_Text = text;
            }

            public override string ToString() => m_Text;
        }
        #endregion

        /// <summary>True while prompts (the tool tips) should not be shown, e.g. while a list is dropped down over them</summary>
        internal bool InhibitPrompts
        {
            get { return !ttMain.Active; }
            set { ttMain.Active = !value; }
        }

        #region OK and Cancel
        private void btnOK_Click(object sender, EventArgs e)
        {
            m_Current?.OnHide();
            foreach (MainConfigPage page in m_Pages.Values)
                if (page.HasBeenDisplayed && !page.CheckSaveSettings())
                    return;
            SaveChanges();
            DialogResult = DialogResult.OK;
        }

        /// <summary>Saves each changed config to its file (the document's are saved with the document) and applies them</summary>
        private void SaveChanges()
        {
            HashSet<Config> changed = new HashSet<Config>(m_Context.Changed);
            foreach (AppliedConfig applied in m_Context.GetAllAppliedConfigs())
                foreach (Config config in applied.Configs)
                    if (config.Changed)
                        changed.Add(config);
            bool users = false;
            foreach (Config config in changed)
            {
                if (config == Config.SystemConfig)
                    Globals.Root.SaveSystemConfig();
                else if (config == Config.UserUser || config == Config.UserTeacher || Config.UserUser.Specifics?.ContainsValue(config) == true)
                    users = true;
                else if (config.Document != null && Activities.All.Contains(config.Document))
                    SaveActivity(config.Document);
            }
            if (users)
                Profile.SaveUserConfigs();
            Config.DecacheUserShim();
            ButtonStyle.SetDefaultOnUserChange();
            if (!m_Transaction.DocumentNotChanged)
                Globals.Root.StoreNewTransaction(m_Transaction);
            else
                Globals.Notify(Globals.Notifications.SettingsChanged);
        }

        private static void SaveActivity(Document activity)
        {
            Config settings = activity.GetCreateUserSettings();
            settings.AutoCreated = false;
            settings.SaveTo(Path.Combine(Activities.ActivityConfigFolder, activity.ActivityID + Config.EXTENSION));
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            if (DialogResult != DialogResult.OK)
                m_Transaction.Cancel();
            base.OnFormClosed(e);
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                ttMain.Dispose();
            base.Dispose(disposing);
        }
    }
}
