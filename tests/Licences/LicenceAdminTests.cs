/*
 * Drives the licence administration forms: the create-licence action, the licence list and the
 * form where a licence is typed. Each licence is produced by LicenceText, whose signature was not
 * made by any key, so no licence here can be valid. The class fixture runs a local licence server
 * and points SPLASH_TECHURL at it. Tests that change shared state on Globals.Root restore it in
 * finally blocks so that later tests in the App collection start as before.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Splash.Functions;
using Xunit;

namespace Splash.Tests
{
    [Collection("App")]
    public class LicenceAdminTests : IClassFixture<LicenceServerFixture>
    {
        /// <summary>
        /// Nothing is stored. Asking for the fixtures makes xUnit create them, starting the app and
        /// the server, before any test here runs.
        /// </summary>
        public LicenceAdminTests(AppFixture app, LicenceServerFixture server)
        {
        }

        /// <summary>The text of a licence for the name, whose signature no key made</summary>
        private static string LicenceText(string name, byte version = 3)
        {
            Licence licence = Licence.CreateNew(name, 'A');
            // Version is set after creation so a test can offer an older version, as the case with
            // version 2 does.
            licence.Data.Version = version;
            // The layout is "##name##data##signature##" with the data and signature in Base64.
            return "##" + name + "##" + Convert.ToBase64String(licence.Data.GetBytes()) + "##" + Convert.ToBase64String(new byte[40]) + "##";
        }

        [Fact]
        public void CreateLicenceReportsNoKeyFromServer()
        {
            string message = null;
            // The action runs as a teacher. The finally puts the user back so later tests see an
            // ordinary user.
            Globals.Root.User = Users.Teacher;
            try
            {
                // The create form is left to work on its own while it queries the server. The next
                // modal dialog, the message box, has its text kept and is then closed.
                ModalDialogs.Answer(() => Globals.PerformAction(Verb.Find(Codes.CreateLicence)), form =>
                {
                    if (form is frmCreateLicense)
                        return; // it asks the server for the keys which may be used
                    message = ModalDialogs.MessageText(form);
                    form.Close();
                });
            }
            finally
            {
                Globals.Root.User = Users.User;
            }
            // The server offers no private keys, so creation stops with this message.
            Assert.StartsWith("Cannot create licences, no private keys available", message);
        }

        [Fact]
        public void LicenceListSortsByColumn()
        {
            // Each row is licence text followed by '|'-separated fields ending in CRLF. Alpha
            // comes second, so the list starts out of name order.
            string list = LicenceText("Beta") + "|" + new DateTime(2020, 1, 1).ToFileTimeUtc() + "|b@school|en|admin\r\n"
                + LicenceText("Alpha") + "|" + new DateTime(2021, 1, 1).ToFileTimeUtc() + "|a@school|en|admin\r\n";
            using (frmListLicences form = new frmListLicences(list))
            {
                form.Show();
                ListView licences = ModalDialogs.Find<ListView>(form, "lstLicences");
                Assert.Equal(2, licences.Items.Count);
                // A first click on column 0 sorts ascending by name, and a second click on the
                // same column reverses it.
                form.lstLicences_ColumnClick(licences, new ColumnClickEventArgs(0));
                Assert.Equal(new[] { "Alpha", "Beta" }, licences.Items.Cast<ListViewItem>().Select(item => item.Text));
                form.lstLicences_ColumnClick(licences, new ColumnClickEventArgs(0));
                Assert.Equal(new[] { "Beta", "Alpha" }, licences.Items.Cast<ListViewItem>().Select(item => item.Text));
                // Sorting on column 3 puts the "a@school" contact first.
                form.lstLicences_ColumnClick(licences, new ColumnClickEventArgs(3));
                Assert.Equal("a@school", licences.Items[0].SubItems[3].Text);
                // no key checks the signatures, so neither licence is valid
                Assert.All(licences.Items.Cast<ListViewItem>(), item => Assert.NotEmpty(item.SubItems[8].Text));
            }
        }

        /// <summary>
        /// Each case gives the error the form should show: the server's refusal when DSA is
        /// unavailable, a missing key otherwise, and an old-version message for version 2.
        /// </summary>
        [Theory]
        [InlineData(true, 3, "Licence refused: this server accepts no licence")]
        [InlineData(false, 3, "License_Key_Not_Available")]
        [InlineData(true, 2, "Licence_OldVersion")]
        public void TypedLicenceIsRefused(bool dsaUnavailable, byte version, string expected)
        {
            var property = typeof(RootApplication).GetProperty(nameof(RootApplication.DSAUnavailable));
            property.SetValue(Globals.Root, dsaUnavailable);
            try
            {
                using (frmLicenseNeeded form = new frmLicenseNeeded())
                {
                    form.Show();
                    form.txtLicence.Text = LicenceText("Typed", version);
                    form.btnOK.PerformClick();
                    Assert.Contains(expected, form.lblError.Text);
                    // DialogResult stays None, so a refused licence leaves the form open.
                    Assert.Equal(DialogResult.None, form.DialogResult);
                }
            }
            finally
            {
                property.SetValue(Globals.Root, false);
            }
        }
    }
}
