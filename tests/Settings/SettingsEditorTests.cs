/*
 * Drives the settings editor through its own controls and checks that the choices made there reach
 * the running configuration, the saved user profile and the document. WithEditor starts a timer
 * and then performs the verb that opens the editor, and the timer's tick hands the visible form to
 * each test's delegate. Find, ChooseUnits and reflection calls then set controls as a user would.
 * User-level tests reread the profile file from disk to show that the values were written.
 * Document-level tests check Changed and the undo list. The broadest test puts the user settings
 * back in a finally block, because every test shares the one application fixture.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Splash.ConfigEdit;
using Splash.Functions;
using Xunit;

namespace Splash.Tests
{
    /// <summary>
    /// xUnit shares one AppFixture across the "App" collection and does not run these tests in
    /// parallel with each other, so each test sees the application state left by the one before.
    /// </summary>
    [Collection("App")]
    public class SettingsEditorTests
    {
        private readonly AppFixture m_Fixture;

        public SettingsEditorTests(AppFixture fixture)
        {
            m_Fixture = fixture;
        }

        /// <summary>Does the verb, driving the settings editor which it opens with the function given (which should close it)</summary>
        private static void WithEditor(Codes code, Action<frmEditConfig> drive)
        {
            // The delegate runs inside the timer's tick, so an exception there would not reach the
            // test directly; it is kept here and rethrown once the verb returns.
            Exception failure = null;
            bool opened = false;
            // A Windows Forms timer ticks only while a message loop runs on this thread, for
            // example while the editor is shown modally. If PerformAction returns first, the timer
            // is disposed without firing and the opened assertion fails.
            using (Timer timer = new Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    // Ticks that come before the editor is visible return without doing anything,
                    // so polling every 50 ms continues until the form appears.
                    frmEditConfig form = Application.OpenForms.OfType<frmEditConfig>().FirstOrDefault(f => f.Visible);
                    if (form == null)
                        return;
                    // The timer is stopped first so that a tick during the delegate's own work
                    // cannot drive the form a second time.
                    timer.Stop();
                    opened = true;
                    try
                    {
                        drive(form);
                    }
                    catch (Exception ex)
                    {
                        failure = ex;
                    }
                    // If the delegate left the form open, or threw, it is closed here so that
                    // PerformAction can return.
                    if (form.Visible)
                        form.Close();
                };
                timer.Start();
                Globals.Root.PerformAction(Verb.Find(code));
            }
            if (failure != null)
                throw new Exception("Driving the editor failed", failure);
            Assert.True(opened, "The settings editor was not opened");
        }

        /// <summary>
        /// The search is recursive. Single throws if there is no control with that name or more
        /// than one, and the cast throws if the control is of another type.
        /// </summary>
        private static T Find<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

        /// <summary>Clicks the control as the user does</summary>
        private static void Click(Control control) => typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });

        private static void ChooseUnits(frmEditConfig form, string units)
        {
            // The Display page is selected first so that its units combo is the one found. The
            // real ComboBox is the first child control of the ConfigCombo.
            form.Section = frmEditConfig.Sections.Display;
            ComboBox list = (ComboBox)Find<ConfigCombo>(form, "cmbUnits").Controls[0];
            // IndexOf returns -1 for text that is not in the list, which leaves nothing selected.
            list.SelectedIndex = list.Items.IndexOf(units);
        }

        [Fact]
        public void UserLevelDisplayAndToolbarSavedAndApplied()
        {
            WithEditor(Codes.ConfigUser, form =>
            {
                ChooseUnits(form, "cm");
                form.Section = frmEditConfig.Sections.Toolbar;
                TreeView existing = Find<TreeView>(form, "tvToolbarExisting");
                // Only toolbar items tagged with a Verb are compared, as integer codes and in
                // order, with the Tag values of the tree's nodes, so the page must list the
                // toolbar as it is now.
                Assert.Equal(m_Fixture.Editor.Toolbar.Items.Cast<ToolStripItem>().Where(item => item.Tag is Verb).Select(item => (int)((Verb)item.Tag).Code), existing.Nodes.Cast<TreeNode>().Select(node => (int)node.Tag));
                TreeView available = Find<TreeView>(form, "tvToolbarAvailable");
                // The available tree is keyed by the code's name, so PageNext is found as
                // "PageNext".
                available.SelectedNode = available.Nodes[Codes.PageNext.ToString()];
                Find<Button>(form, "btnToolbarAdd").PerformClick();
                Find<Button>(form, "btnOK").PerformClick();
            });
            Assert.Equal((int)Measures.Units.cm, Globals.Root.CurrentConfig.ReadInteger(Config.Units, -1));
            Assert.NotNull(m_Fixture.Editor.Toolbar.Items["tb" + Codes.PageNext]);
            // The profile is read back from its file rather than from memory, showing that OK
            // wrote the values to disk as well as applying them.
            Config saved = Profile.FromProfileFile(Profile.CurrentUserProfile.MainFilePath).Config;
            Assert.Equal((int)Measures.Units.cm, saved.ReadInteger(Config.Units, -1));
            Assert.True(saved.ReadBooleanEx(Config.ToolbarIncludeKey(Codes.PageNext)));
        }

        [Fact]
        public void CancelDiscardsChanges()
        {
            // -1 stands for "not set at user level", so the test also holds when the user had no
            // units stored.
            int before = Config.UserUser.ReadInteger(Config.Units, -1);
            WithEditor(Codes.ConfigUser, form =>
            {
                ChooseUnits(form, "inch");
                Find<Button>(form, "btnCancel").PerformClick();
            });
            Assert.Equal(before, Config.UserUser.ReadInteger(Config.Units, -1));
            Assert.NotEqual((int)Measures.Units.inch, Globals.Root.CurrentConfig.ReadInteger(Config.Units, -1));
        }

        [Fact]
        public void CancelledDocumentSettingsLeaveTheDocumentUnchanged()
        {
            // After Cancel the document must show no change and no undo transaction, so it has to
            // start from that state.
            m_Fixture.Reset();
            Document document = Globals.Root.CurrentDocument;
            WithEditor(Codes.ConfigDocument, form => Find<Button>(form, "btnCancel").PerformClick());
            Assert.False(document.Changed);
            Assert.Empty(document.UndoTransactions);
        }

        [Fact]
        public void DocumentSettingsAreAnUndoableChangeOfTheDocument()
        {
            Document document = Globals.Root.CurrentDocument;
            WithEditor(Codes.ConfigDocument, form =>
            {
                form.Section = frmEditConfig.Sections.Editing;
                // OnClick is protected, so it is invoked by reflection to toggle the three-state
                // check as a user click would.
                Click(Find<ThreeCheck>(form, "chkSelectorAfterCreate"));
                Find<Button>(form, "btnOK").PerformClick();
            });
            Assert.True(document.BothSettings.ReadBooleanEx(Config.SelectorAfterCreate));
            Assert.True(Globals.Root.CurrentConfig.ReadBoolean(Config.SelectorAfterCreate, false));
            Assert.True(document.Changed);
            // Undoing restores the earlier value, which shows that OK recorded the document's
            // settings as one undo transaction.
            Globals.Root.PerformAction(Verb.Find(Codes.Undo));
            Assert.False(Globals.Root.CurrentConfig.ReadBoolean(Config.SelectorAfterCreate, false));
        }

        [Fact]
        public void TogglePromptsSwitchesPrompts()
        {
            // The default of true is used when the key is unset. Toggling twice leaves the setting
            // as it was found.
            bool before = Globals.Root.CurrentConfig.ReadBoolean(Config.Show_Prompts, true);
            Globals.Root.PerformAction(Verb.Find(Codes.TogglePrompts));
            Assert.Equal(!before, Globals.Root.CurrentConfig.ReadBoolean(Config.Show_Prompts, true));
            Globals.Root.PerformAction(Verb.Find(Codes.TogglePrompts));
            Assert.Equal(before, Globals.Root.CurrentConfig.ReadBoolean(Config.Show_Prompts, true));
        }

        [Fact]
        public void EveryPageOpensAtEachLevel()
        {
            WithEditor(Codes.ConfigDocument, form =>
            {
                try
                {
                    foreach (Config.Levels level in new[] { Config.Levels.DocumentUser, Config.Levels.DocumentBoth, Config.Levels.User, Config.Levels.System })
                    {
                        // At each of the four levels every section is shown in turn, so any page
                        // that throws while loading at that level fails the test.
                        form.SetLevel(level, true);
                        foreach (frmEditConfig.Sections section in Enum.GetValues(typeof(frmEditConfig.Sections)))
                            form.Section = section;
                    }
                }
                finally
                {
                    // Advanced is static on the form type, so it is cleared even when a page
                    // throws, keeping whatever the level switching set from reaching later tests.
                    frmEditConfig.Advanced = false;
                }
                Find<Button>(form, "btnCancel").PerformClick();
            });
        }

        [Fact]
        public void AccessSavingSequenceAndShapePagesAreSavedAndApplied()
        {
            // These are the user-level keys the test changes; the finally block removes them
            // again.
            string[] keys = { Config.Access_Method, "Save_Discard", "Radius_Step" };
            try
            {
                WithEditor(Codes.ConfigUser, form =>
                {
                    form.Section = frmEditConfig.Sections.Access;
                    SelectionPanel methods = Find<SelectionPanel>(form, "pnlMethod");
                    ((System.Collections.Generic.List<Button>)typeof(SelectionPanel).GetField("m_Items", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(methods))[0].PerformClick();
                    form.Section = frmEditConfig.Sections.Save;
                    Find<CheckBox>(form, "chkSaveSimplified").Checked = true;
                    Find<ComboBox>(form, "cmbClosing").SelectedIndex = (int)Config.DiscardOptions.Discard;
                    form.Section = frmEditConfig.Sections.Shapes;
                    Find<NumericUpDown>(form, "nudRadiusStep").Value = 3;
                    form.Section = frmEditConfig.Sections.Sequence;
                    Find<CheckBox>(form, "chkEnable").Checked = true;
                    TileList unused = Find<TileList>(form, "lstUnused");
                    // A left mouse-down at (5, 5) picks the first tile in the unused list before
                    // the double-click handler runs.
                    typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(unused, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0) });
                    Control sequencePage = unused;
                    // GetMethod with no binding flags finds only public methods, so the loop
                    // climbs parent controls until it reaches the page that declares the handler.
                    while (sequencePage.GetType().GetMethod("lstUnused_MouseDoubleClick") == null)
                        sequencePage = sequencePage.Parent;
                    sequencePage.GetType().GetMethod("lstUnused_MouseDoubleClick").Invoke(sequencePage, new object[] { unused, null });
                    form.Section = frmEditConfig.Sections.Display; // the sequence is written when its page is left
                    Find<Button>(form, "btnOK").PerformClick();
                });
                // The first method button in the panel gives the pointer access method, as the
                // saved value checked below confirms.
                Assert.True(Globals.Root.CurrentConfig.Pointer_User);
                Assert.Equal(Config.DiscardOptions.Discard, Globals.Root.CurrentConfig.ReadEnum("Save_Discard", Config.DiscardOptions.Ask));
                Assert.Equal(3, Globals.Root.CurrentConfig.ReadSingle("Radius_Step", 1));
                Config saved = Profile.FromProfileFile(Profile.CurrentUserProfile.MainFilePath).Config;
                Assert.Equal((int)Config.AccessMethods.Pointer, saved.ReadInteger(Config.Access_Method, -1));
                Assert.Equal((int)Config.DiscardOptions.Discard, saved.ReadInteger("Save_Discard", -1));
                Assert.Equal(3, saved.ReadSingle("Radius_Step"));
                // One double-click moves one tile, so the saved sequence holds a single entry.
                Assert.Single(saved.ShapeSequence);
            }
            finally
            {
                // The keys are removed, the sequence is cleared, the cache is dropped and the file
                // is saved. Then the change is announced so that the running application rereads
                // the restored settings.
                foreach (string key in keys)
                    Config.UserUser.RemoveValue(key);
                Config.UserUser.ShapeSequence = null;
                Config.DecacheUserShim();
                Profile.SaveUserConfigs();
                Globals.Notify(Globals.Notifications.SettingsChanged);
            }
        }
    }
}
