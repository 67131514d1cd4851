/*
 * Drives the resource review form over a folder from PackageTests.MakeDocuments. It covers the
 * listing and its views, the preview, applying a settings delta to every document, exporting text,
 * and saving on close. It then checks the age ranges read from folder names. Dialogs the form
 * opens are answered through ModalDialogs.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Splash.Tests
{
    [Collection("App")]
    public class ReviewResourcesTests
    {
        private readonly AppFixture m_App;

        public ReviewResourcesTests(AppFixture app)
        {
            m_App = app;
        }

        [Fact]
        public void ReviewListsPreviewsChangesAndExports()
        {
            string folder = PackageTests.MakeDocuments(m_App);
            string delta = Path.Combine(m_App.Folder, "change.delta");
            // A Config setting Show_Prompts to False, written with two strings before it and an
            // empty one after.
            using (DataWriter writer = new DataWriter(delta, FileMarkers.Delta))
            {
                Config change = new Config();
                change.Write("Show_Prompts", "False");
                writer.Write("X");
                writer.Write("");
                writer.Write(change);
                writer.Write("");
            }
            string text = Path.Combine(m_App.Folder, "text.txt");

            frmReviewResources form = new frmReviewResources(folder);
            form.Show();
            ListView list = ModalDialogs.Find<ListView>(form, "lstMain");
            // Sorted by name, not by the order in which the files were made.
            Assert.Equal(new[] { "One", "Three", "Two" }, list.Items.Cast<ListViewItem>().Select(item => item.Text));
            foreach (string view in new[] { "rdoPath", "rdoTools", "rdoScreen", "rdoProtection", "rdoContent", "rdoInfo" })
            {
                ModalDialogs.Find<RadioButton>(form, view).PerformClick();
                Assert.Equal(view == "rdoPath", list.Columns[1].Width > 0); // the location column
                Assert.Equal(view == "rdoContent", list.Columns[9].Width > 0); // the number of pages
            }

            list.Items[0].Selected = true;
            // Double-clicking the selected first item opens a preview, which must hold a drawn
            // picture.
            ModalDialogs.Answer(() => form.lstMain_DoubleClick(list, EventArgs.Empty), preview =>
            {
                Assert.NotNull(ModalDialogs.Find<PictureBox>(preview, "picPreview").Image);
                preview.Close();
            });

            // With this box checked, the delta reaches Two as well, though only One is selected,
            // as the check after closing shows.
            ModalDialogs.Find<CheckBox>(form, "chkConfigAll").Checked = true;
            ModalDialogs.Answer(() => ModalDialogs.Find<Button>(form, "btnApplyDelta").PerformClick(), dialog => ModalDialogs.ChooseFile(dialog, delta));
            // The file dialog is answered with the text path; each document's name must appear as
            // a line of the export.
            ModalDialogs.Answer(() => form.lnkExportText_LinkClicked(null, null), dialog => ModalDialogs.ChooseFile(dialog, text));
            Assert.Equal(3, File.ReadAllLines(text).Count(line => new[] { "One", "Two", "Three" }.Contains(line)));

            // Closing asks whether to keep the changes, and Yes writes them into the files.
            ModalDialogs.Answer(form.Close, question => ModalDialogs.Click(question, "Yes"));
            Assert.Equal("False", Document.FromFile(Path.Combine(folder, "Two.splat")).UserSettings.ReadString("Show_Prompts"));

            // the ages which a folder's name gives hold for the documents within it, not for those in the folders beside it
            string aged = Path.Combine(m_App.Folder, "Aged" + Guid.NewGuid().ToString("N"));
            foreach (string name in new[] { "Age 5-7/Young.splash", "Other/Unaged.splash", "Zed/Unaged.splash" })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(aged, name)));
                new Document(false).SaveFile(Path.Combine(aged, name));
            }
            form = new frmReviewResources(aged);
            form.Show();
            list = ModalDialogs.Find<ListView>(form, "lstMain");
            // Only Young, inside "Age 5-7", has a 5-7 cell; the documents in the sibling folders
            // have none.
            Assert.Equal(new[] { "Young" }, list.Items.Cast<ListViewItem>().Where(item => item.SubItems.Cast<ListViewItem.ListViewSubItem>().Any(sub => sub.Text == "5-7")).Select(item => item.Text));
            form.Close();
        }
    }
}
