/*
 * Tests the start page, the dialog that saves into the start menu and the users dialog by showing
 * the real modal forms and filling them in through Answering. Afterwards the tests check the open
 * document, the current profile and the settings written out. CloseMainWindow runs the editor's
 * closing handler so that settings and profiles are saved. UserAtNextStart reads them back as a
 * new run would and then restores this run's state, which lets a test check what lasts to the next
 * start.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using Splash.Functions;
using Xunit;

namespace Splash.Tests
{
    [Collection("App")]
    public class StartPageTests
    {
        private readonly AppFixture m_Fixture;

        public StartPageTests(AppFixture fixture)
        {
            m_Fixture = fixture;
            // xUnit builds the class for each test, so every test begins as the ordinary user with
            // a new document.
            Globals.Root.User = Users.User;
            VerbTestSupport.NewDocument();
        }

        /// <summary>
        /// Runs show, which opens a modal form of the type given; answer then fills it through its controls.  The form is closed
        /// afterwards if answer left it open, and anything answer throws is thrown here
        /// </summary>
        internal static void Answering<TForm>(System.Action show, Action<TForm> answer) where TForm : Form
        {
            Exception failure = null;
            bool answered = false;
            // A Windows Forms timer ticks on the UI thread, so it keeps running while show blocks
            // inside the modal form's message loop; every 50 ms it looks for a visible form of the
            // type.
            using (Timer timer = new Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    TForm form = Application.OpenForms.OfType<TForm>().FirstOrDefault(f => f.Visible);
                    if (form == null)
                        return;
                    // The timer is stopped before answering, so answer runs only once.
                    timer.Stop();
                    answered = true;
                    try
                    {
                        answer(form);
                    }
                    catch (Exception ex)
                    {
                        // The exception is kept rather than thrown from the tick, and it is
                        // rethrown after show returns.
                        failure = ex;
                    }
                    // The form is closed here if answer left it open, so that the modal call
                    // returns.
                    if (!form.IsDisposed && form.Visible)
                        form.Close();
                };
                timer.Start();
                show();
            }
            if (failure != null)
                ExceptionDispatchInfo.Capture(failure).Throw();
            // If show returned without a visible form of the type ever appearing, the test fails.
            Assert.True(answered, typeof(TForm).Name + " was not shown");
        }

        /// <summary>
        /// The start items come from each list entry's Tag, in the order listed.
        /// </summary>
        private static StartItem[] Items(frmStart form) => form.lstItems.Items.Cast<ListViewItem>().Select(item => (StartItem)item.Tag).ToArray();

        /// <summary>Closes the main window as far as its closing event, which saves the settings (the window stays, for the other tests)</summary>
        private void CloseMainWindow()
        {
            // Documents are marked saved first, so the closing finds no unsaved document.
            m_Fixture.MarkDocumentsSaved();
            // OnFormClosing is protected, so it is invoked by reflection, with a user close that
            // is not cancelled.
            typeof(Form).GetMethod("OnFormClosing", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(m_Fixture.Editor, new object[] { new FormClosingEventArgs(CloseReason.UserClosing, false) });
        }

        /// <summary>
        /// Reads the system settings and the users from their files as the next start does, and returns the user chosen then
        /// and the names of the users in the order then listed; the settings and users of this run are put back afterwards
        /// </summary>
        private static Profile UserAtNextStart(out string[] users)
        {
            // The profiles, the teacher profile, the user index and the system settings are kept
            // so the finally block can put them back.
            List<Profile> profiles = Profile.Profiles.ToList();
            Profile teacher = Profile.TeacherProfile;
            int index = Profile.UserIndex;
            Config system = Config.SystemConfig;
            try
            {
                // The profile list is cleared and the system settings are reloaded from their file
                // before InitialiseUsers runs, so it chooses from what was saved.
                Profile.Profiles.Clear();
                Profile.UserIndex = 0;
                Config.SystemConfig = Globals.Root.LoadConfig("system.amvcfg", Config.Levels.System);
                Profile.InitialiseUsers();
                users = Profile.Profiles.Select(profile => profile.Name).ToArray();
                return Profile.CurrentUserProfile;
            }
            finally
            {
                Profile.Profiles.Clear();
                // The profiles are restored into the same list object, since Profile.Profiles is
                // cleared rather than replaced.
                Profile.Profiles.AddRange(profiles);
                Profile.TeacherProfile = teacher;
                Profile.UserIndex = index;
                Config.SystemConfig = system;
            }
        }

        [Fact]
        public void StartPageShowsTheActivitiesOfTheUsersAgeAndOpensAFile()
        {
            string file = Path.Combine(m_Fixture.Folder, "menu.splash");
            // The file is saved with a name, so that opening it can be checked through its Name.
            new Document(false) { Name = "In the menu" }.SaveFile(file);
            Profile profile = Profile.CurrentUserProfile;
            StartItem[] shown = null;
            Answering<frmStart>(() => VerbTestSupport.Perform(Codes.Start), form =>
            {
                shown = Items(form);
                // An item for the file is added to the page shown and opened as if it had been
                // chosen.
                StartUserFile item = new StartUserFile(file, form.Current, null);
                form.Current.Items.Add(item);
                form.OpenItem(item);
            });

            // The activities shown must be exactly the standard ones for the profile's basis, in
            // order, with a single resource folder for its age.
            Assert.Equal(StartRoot.GetStandardActivities(profile.BasisProfile), shown.OfType<StartActivity>().Select(activity => activity.ActivityID));
            Assert.Equal(Profile.AgeFromStandard(profile.BasisProfile), shown.OfType<StartResourceFolder>().Single().Age);
            Assert.Equal(file, Globals.Root.CurrentDocument.Filename);
            Assert.Equal("In the menu", Globals.Root.CurrentDocument.Name);
            // Opening the file puts it last among the recent files.
            Assert.Equal(file, profile.DisplayedRecentFiles.Last());
            // kept when the main window closes
            CloseMainWindow();
            // The profile file read from disk after closing must hold the same last recent file.
            Assert.Equal(file, Profile.FromProfileFile(profile.MainFilePath).DisplayedRecentFiles.Last());
        }

        [Fact]
        public void InfantStartPageOpensANewHundredSquare()
        {
            Profile infant = Profile.Profiles.First(profile => profile.BasisProfile == Profile.StandardProfile.Infant);
            int original = Profile.UserIndex;
            StartRoot start = infant.Start;
            // The infant profile becomes current, and both it and its start page are put back in
            // finally.
            Profile.SelectUser(Profile.Profiles.IndexOf(infant));
            infant.Start = null; // made from the standard one for the age, as for a new user
            try
            {
                Answering<frmStart>(() => VerbTestSupport.Perform(Codes.Start), form =>
                    form.OpenItem(Items(form).OfType<StartUserFile>().Single(item => item.Representation == StartItem.Representations.Button_New)));
                Document document = Globals.Root.CurrentDocument;
                // An empty Filename shows that the document was never saved; its first page must
                // hold number grids valued 1 to 100 in order.
                Assert.Equal("", document.Filename);
                Assert.Equal(Enumerable.Range(1, 100), document.Page(0).Shapes.OfType<NumberGrid>().Select(grid => grid.Value));
            }
            finally
            {
                infant.Start = start;
                Profile.SelectUser(original);
            }
        }

        [Fact]
        public void RecentFileReopensAtThePageLastSeen()
        {
            string file = Path.Combine(m_Fixture.Folder, "pages.splash"), other = Path.Combine(m_Fixture.Folder, "other.splash");
            Document document = new Document(false);
            // A second page lets the page index be checked.
            document.AddPage(new Page(), null);
            document.SaveFile(file);
            new Document(false).SaveFile(other);
            Assert.True(m_Fixture.Root.OpenFile(file, true, false));
            // The document moves to the second page, index 1, before another file is opened.
            VerbTestSupport.Perform(Codes.PageNext);
            Assert.True(m_Fixture.Root.OpenFile(other, true, false));
            Answering<frmStart>(() => VerbTestSupport.Perform(Codes.Start), form =>
            {
                form.lstRecent.SelectedItem = file;
                // OnDoubleClick is protected, so it is invoked by reflection on the selected entry
                // to open the file as a double click would.
                typeof(ListBox).GetMethod("OnDoubleClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(form.lstRecent, new object[] { EventArgs.Empty });
            });
            Assert.Equal(file, Globals.Root.CurrentDocument.Filename);
            // Reopened from the recent list, the document must show index 1 again.
            Assert.Equal(1, Globals.Root.CurrentPageIndex);
        }

        [Fact]
        public void CustomFolderIsMadeAndSaved()
        {
            Answering<frmStart>(() => VerbTestSupport.Perform(Codes.Start), form =>
            {
                form.txtFolder.Text = "Homework";
                form.btnNewFolder.PerformClick();
                // a folder holds no resources, so none can be added below the resources
                form.ShowPage(form.Current.Items.OfType<StartResourceFolder>().First());
                form.txtFolder.Text = "Not here";
                Assert.False(form.btnNewFolder.Enabled);
            });

            // Read back from the profile file, the folder must appear once, directly under the
            // root start page.
            Profile saved = Profile.FromProfileFile(Profile.CurrentUserProfile.MainFilePath);
            StartCustomFolder folder = saved.Start.Items.OfType<StartCustomFolder>().Single(item => item.Text == "Homework");
            Assert.Same(saved.Start, folder.Parent);
            Assert.NotNull(Profile.CurrentUserProfile.FindStartItemFromPath(Strings.Item("App") + Path.DirectorySeparatorChar + "Homework", true));
        }

        [Fact]
        public void DocumentIsSavedIntoTheMenuFolderChosen()
        {
            Profile.CurrentUserProfile.Start = null; // as before the start page is first shown
            // A square gives the document some content to save.
            VerbTestSupport.AddSquare(0, -20, 10);
            Answering<frmChooseMenuFolder>(() => VerbTestSupport.Perform(Codes.SaveIntoMenu), form =>
            {
                // With only a name given, the item must land on the root page, as the check below
                // requires.
                form.txtName.Text = "In the root";
                form.btnOK.PerformClick();
            });
            StartPage root = Profile.CurrentUserProfile.Start;
            Assert.Contains(root.Items, item => item.Text == "In the root");
            Answering<frmStart>(() => VerbTestSupport.Perform(Codes.Start), form =>
            {
                form.txtFolder.Text = "Sums";
                form.btnNewFolder.PerformClick();
            });
            Answering<frmChooseMenuFolder>(() => VerbTestSupport.Perform(Codes.SaveIntoMenu), form =>
            {
                // The tree's first node is the root, and Sums is found among its children.
                form.tvFolders.SelectedNode = form.tvFolders.Nodes[0].Nodes.Cast<TreeNode>().Single(node => node.Text == "Sums");
                form.txtName.Text = "Adding";
                form.btnOK.PerformClick();
            });
            StartItem[] shown = null;
            Answering<frmStart>(() => VerbTestSupport.Perform(Codes.Start), form =>
            {
                form.ShowPage(form.Current.Items.OfType<StartCustomFolder>().Single(item => item.Text == "Sums"));
                shown = Items(form);
            });
            // Only the document saved as Adding must be listed inside Sums, and its file must
            // exist on disk.
            Assert.Equal("Adding", shown.OfType<StartUserFile>().Single().Text);
            Assert.True(File.Exists(Globals.Root.CurrentDocument.Filename));
        }

        [Fact]
        public void StartMenuHoldingResourcesIsReadAtTheNextStart()
        {
            // A unique name keeps this package's folder apart from the folders of other tests.
            string name = "Menu" + Guid.NewGuid().ToString("N");
            WorksheetList list = PackageTests.ScanFolder(m_Fixture, PackageTests.MakeDocuments(m_Fixture), name);
            Globals.Root.InitialiseResourcePackages();
            // the pupil has their own copy of the first document
            Directory.CreateDirectory(Globals.Root.CurrentUserShadowWorksheetPath());
            // The copy is named by the first entry's ID, inside the user's shadow folder.
            new Document(false).SaveFile(Path.Combine(Globals.Root.CurrentUserShadowWorksheetPath(), list.Entries[0].ID + ".splash"));
            Answering<frmStart>(() => VerbTestSupport.Perform(Codes.Start), form =>
            {
                StartResourceFolder resources = form.Current.Items.OfType<StartResourceFolder>().First();
                form.ShowPage(resources);
                // The test browses into the package's folder and back, then adds a folder, so the
                // start menu has changed before the window closes.
                form.ShowPage(resources.Items.OfType<StartResourceFolder>().Single(folder => folder.ResourcePath == name));
                form.ShowPage(resources.Parent);
                form.txtFolder.Text = "Mine";
                form.btnNewFolder.PerformClick();
            });
            CloseMainWindow();

            Profile user = UserAtNextStart(out _);
            List<StartResource> read = new List<StartResource>();
            // Iterate walks every start item, and only resources whose index comes from this list
            // are kept.
            user.Start.Iterate(item => { if (item is StartResource resource && resource.Index?.FromList.ID == list.ID) read.Add(resource); });
            // Exactly two resources must be found, the first with its shadow copy and the second
            // without.
            Assert.Equal(new[] { true, false }, read.Select(resource => resource.HasShadow));
        }

        [Fact]
        public void PupilChosenIsTheUserAtTheNextStart()
        {
            // chosen is a user other than the current one: 1 when the current is 0, otherwise 0.
            int original = Profile.UserIndex, chosen = original == 0 ? 1 : 0;
            Answering<frmUsers>(() => frmUsers.Display(), form =>
            {
                form.lstUsers.Items[chosen].Selected = true;
                form.DialogResult = DialogResult.OK;
            });
            CloseMainWindow();

            // The next start must pick the chosen user, and the original user is selected again
            // afterwards.
            Assert.Equal(Profile.Profiles[chosen].Name, UserAtNextStart(out _).Name);
            Profile.SelectUser(original);
        }

        [Fact]
        public void UserNeverChosenIsTheSameAtTheNextStartInTheSameOrder()
        {
            int original = Profile.UserIndex;
            // User 0 with a blank current-user setting stands for the state before anyone was
            // chosen.
            Profile.UserIndex = 0;
            Config.SystemConfig.Write(Config.Current_User, ""); // as before any user was chosen
            CloseMainWindow();

            string[] users = Profile.Profiles.Select(profile => profile.Name).ToArray();
            // The next start must pick the same user and list the users in the same order.
            Assert.Equal(Profile.CurrentUserProfile.Name, UserAtNextStart(out string[] next).Name);
            Assert.Equal(users, next);
            Profile.SelectUser(original);
        }

        [Fact]
        public void SecondUserIsCreatedSelectedAndDeleted()
        {
            int users = Profile.Profiles.Count;
            Answering<frmUsers>(() => frmUsers.Display(), form =>
            {
                form.txtName.Text = "Sam";
                // Age choice 1 must give a Junior profile, as the assertion below requires.
                form.cmbAge.SelectedIndex = 1;
                form.btnAdd.PerformClick();
                form.DialogResult = DialogResult.OK;
            });
            // The new user is made current, with its settings as the user settings and its profile
            // file written.
            Profile sam = Profile.CurrentUserProfile;
            Assert.Equal("Sam", sam.Name);
            Assert.Equal(Profile.StandardProfile.Junior, sam.BasisProfile);
            Assert.Same(sam.Config, Config.UserUser);
            Assert.True(File.Exists(sam.MainFilePath));

            Answering<frmUsers>(() => frmUsers.Display(), form =>
            {
                // Sam's list entry is picked by its index in Profile.Profiles.
                form.lstUsers.Items[Profile.Profiles.IndexOf(sam)].Selected = true;
                form.btnDelete.PerformClick();
                form.DialogResult = DialogResult.OK;
            });
            // Deleting removes the profile and its file, and the current user moves to another
            // profile.
            Assert.Equal(users, Profile.Profiles.Count);
            Assert.Null(Profile.FindByName("Sam"));
            Assert.False(File.Exists(sam.MainFilePath));
            Assert.NotSame(sam, Profile.CurrentUserProfile);
        }

        [Fact]
        public void TeacherChosenAmongTheUsersIsAskedForThePassword()
        {
            // With a password on the document, any form other than the users dialog that appears
            // is cancelled, and the user must stay the ordinary user.
            Globals.Root.CurrentDocument.Password = Document.HashPassword("secret");
            ModalDialogs.Answer(() => frmUsers.Display(), form =>
            {
                if (form is frmUsers users)
                {
                    // The last entry is the one that TeacherModeSwitches shows switches to teacher
                    // mode.
                    users.lstUsers.Items[users.lstUsers.Items.Count - 1].Selected = true;
                    users.btnOK.PerformClick();
                }
                else
                    ((Button)form.CancelButton).PerformClick(); // the password is not given
            });
            Assert.Equal(Users.User, Globals.Root.User);
        }

        [Fact]
        public void TeacherModeSwitches()
        {
            Answering<frmUsers>(() => frmUsers.Display(), form =>
            {
                form.lstUsers.Items[form.lstUsers.Items.Count - 1].Selected = true;
                form.DialogResult = DialogResult.OK;
            });
            // Choosing the last entry switches to teacher mode, after which the verb to switch to
            // it no longer applies.
            Assert.Equal(Users.Teacher, Globals.Root.User);
            Assert.False(Verb.Find(Codes.UserTeacher).IsApplicable());

            // The user verb switches back, and afterwards it no longer applies either.
            VerbTestSupport.Perform(Codes.UserUser);
            Assert.Equal(Users.User, Globals.Root.User);
            Assert.False(Verb.Find(Codes.UserUser).IsApplicable());
        }
    }
}
