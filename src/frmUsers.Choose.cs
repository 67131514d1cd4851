/*
 * Shows every pupil profile and the teacher as icons in a dialog, where the user picks one, adds a
 * pupil from a standard age profile or deletes a pupil. The constructor builds the layout, fills
 * the list through FillUsers and selects the current user. Adding or deleting a pupil rebuilds the
 * list and its image list together, so item positions keep matching Profile.Profiles. OK or
 * activating an item closes the dialog, and only then does Display call Apply, which switches the
 * current user or, for the teacher item, runs the teacher action.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Splash
{
    internal partial class frmUsers
    {
        private const int PICTURESIZE = 64;

        /// <summary>The pupils, in the order of Profile.Profiles, then the teacher (whose item has no Tag)</summary>
        internal readonly ListView lstUsers = new ListView { Name = "lstUsers", Width = 420, Height = 220, MultiSelect = false, HideSelection = false };
        internal readonly TextBox txtName = new TextBox { Name = "txtName", Width = 200 };
        internal readonly ComboBox cmbAge = new ComboBox { Name = "cmbAge", DropDownStyle = ComboBoxStyle.DropDownList, Width = 200 };
        internal readonly Button btnAdd = new Button { Name = "btnAdd", Text = "[Users_Add]", AutoSize = true };
        internal readonly Button btnDelete = new Button { Name = "btnDelete", Text = "[Users_Delete]", AutoSize = true };
        internal readonly Button btnOK = new Button { Name = "btnOK", Text = "[OK]", DialogResult = DialogResult.OK };

        public frmUsers()
        {
            Text = Strings.Item("Users_Choose");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            // Every picture added in FillUsers is drawn at PICTURESIZE square with alpha, as the
            // ImageList scales images to its ImageSize.
            lstUsers.LargeImageList = new ImageList { ImageSize = new Size(PICTURESIZE, PICTURESIZE), ColorDepth = ColorDepth.Depth32Bit };
            foreach (Profile.StandardProfile standard in Profile.StandardProfiles)
                cmbAge.Items.Add(Profile.StandardName(standard));
            cmbAge.SelectedIndex = 0;
            TableLayoutPanel table = DialogLayout.Create(this, btnOK);
            DialogLayout.AddRow(table, "[Users_Users]", lstUsers);
            DialogLayout.AddRow(table, "", btnDelete);
            DialogLayout.AddRow(table, "[Users_Name]", txtName);
            DialogLayout.AddRow(table, "[Users_Age]", cmbAge);
            DialogLayout.AddRow(table, "", btnAdd);
            btnDelete.Anchor = btnAdd.Anchor = AnchorStyles.Left;
            // Runs after all rows are added, so the bracketed texts of every control are
            // translated too.
            Strings.Translate(this);

            FillUsers();
            // The teacher is always the last item, so a teacher user selects Count - 1; otherwise
            // Profile.UserIndex is used directly as the item index, which works because FillUsers
            // adds pupils in the order of Profile.Profiles.
            lstUsers.Items[Globals.Root.User == Users.Teacher ? lstUsers.Items.Count - 1 : Profile.UserIndex].Selected = true;
            // Handlers are attached after the initial selection, and UpdateButtons is called once
            // at the end to set the buttons for it.
            lstUsers.SelectedIndexChanged += (s, e) => UpdateButtons();
            // Activating an item (for example by double-clicking) closes the dialog as OK does, so
            // Display goes on to Apply.
            lstUsers.ItemActivate += (s, e) => DialogResult = DialogResult.OK;
            txtName.TextChanged += (s, e) => UpdateButtons();
            btnAdd.Click += (s, e) => AddUser();
            btnDelete.Click += (s, e) => DeleteUser();
            UpdateButtons();
        }

        private void FillUsers()
        {
            // Items and images are cleared and re-added in step, so each item's image index is the
            // image count just after its picture is added; with two pupils they get 0 and 1 and
            // the teacher gets 2.
            lstUsers.Items.Clear();
            lstUsers.LargeImageList.Images.Clear();
            foreach (Profile profile in Profile.Profiles)
            {
                lstUsers.LargeImageList.Images.Add(profile.GetPicture(true));
                lstUsers.Items.Add(new ListViewItem(profile.Name, lstUsers.LargeImageList.Images.Count - 1) { Tag = profile });
            }
            // The teacher item is added last and without a Tag, which is how SelectedProfile
            // returns null for it.
            lstUsers.LargeImageList.Images.Add(GetCurrentTeacherImage(PICTURESIZE));
            lstUsers.Items.Add(new ListViewItem(Strings.Item("User_Teacher"), lstUsers.LargeImageList.Images.Count - 1));
        }

        /// <summary>The pupil chosen; null if the teacher is chosen (or nothing)</summary>
        private Profile SelectedProfile => lstUsers.SelectedItems.Count == 0 ? null : lstUsers.SelectedItems[0].Tag as Profile;

        private void UpdateButtons()
        {
            btnOK.Enabled = lstUsers.SelectedItems.Count > 0;
            // Delete needs a selected pupil and at least two pupils, so the last remaining pupil
            // cannot be deleted.
            btnDelete.Enabled = SelectedProfile != null && Profile.Profiles.Count > 1;
            btnAdd.Enabled = txtName.Text.Trim().Length > 0;
        }

        /// <summary>Creates a pupil from the standard profile of the age chosen, with the name typed</summary>
        private void AddUser()
        {
            string name = txtName.Text.Trim();
            // A name already in use is refused with a message, and the typed text is left for the
            // user to change.
            if (Profile.FindByName(name) != null)
            {
                PlatformUtilities.Message(Strings.Item("Users_Exists", name));
                return;
            }
            // The combo items were added in the order of StandardProfiles, so the selected index
            // maps back to its standard profile by position.
            Profile profile = Profile.CreateDefaultUser(Profile.StandardProfiles.ElementAt(cmbAge.SelectedIndex), name);
            FillUsers();
            lstUsers.Items[Profile.Profiles.IndexOf(profile)].Selected = true;
            // Clearing the name fires TextChanged, which disables Add again.
            txtName.Text = "";
        }

        /// <summary>Deletes the chosen pupil (who is selected as the user first, as Profile deletes the current user)</summary>
        private void DeleteUser()
        {
            Profile profile = SelectedProfile;
            // Delete is only enabled while a pupil is selected, so profile is not null here.
            Profile.SelectUser(Profile.Profiles.IndexOf(profile));
            Profile.DeleteCurrentUser();
            Globals.Notify(Globals.Notifications.SettingsChanged);
            FillUsers();
            // After deletion the current user is selected again, located by its index in the
            // rebuilt list.
            lstUsers.Items[Profile.UserIndex].Selected = true;
        }

        /// <summary>Makes the user chosen the current user (a pupil, or the teacher)</summary>
        private void Apply()
        {
            Profile profile = SelectedProfile;
            if (profile == null)
            {
                Globals.PerformAction(Functions.Verb.Find(Functions.Codes.UserTeacher)); // which asks for the teacher's password
                return;
            }
            // Runs before SelectUser changes the current user.
            Profile.SaveUserConfigs();
            Profile.SelectUser(Profile.Profiles.IndexOf(profile));
            Globals.Root.User = Users.User;
            Globals.Notify(Globals.Notifications.SettingsChanged);
        }

        /// <summary>Lets the user choose who is using the program (and add or delete pupils); false if cancelled</summary>
        public static bool Display()
        {
            using (frmUsers form = new frmUsers())
            {
                // Cancelling skips Apply, but any pupils already added or deleted in the dialog
                // stay added or deleted.
                if (!form.ShowModalX())
                    return false;
                form.Apply();
                return true;
            }
        }
    }
}
