/*
 * Tests resource packages built from a fresh folder of saved documents, both through the
 * create-package dialog and directly through WorksheetList.ScanFolder. ScanFolder writes into the
 * fixture's packages folder, which InitialiseResourcePackages then loads. The tests check entry
 * names and folders, age ranges taken from folder names, ID clashes between packages and a licence
 * requirement. MakeDocuments and ScanFolder are internal so that other test classes reuse them.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Splash.Functions;
using Xunit;

namespace Splash.Tests
{
    /// <summary>
    /// Shares the AppFixture with the App collection and doesn't run in parallel with its other
    /// tests.
    /// </summary>
    [Collection("App")]
    public class PackageTests
    {
        private readonly AppFixture m_App;

        public PackageTests(AppFixture app)
        {
            m_App = app;
        }

        /// <summary>A new folder holding three documents, the third within a folder giving its age range</summary>
        internal static string MakeDocuments(AppFixture app)
        {
            // A new Guid in the name keeps each call's folder apart from earlier ones under the
            // same fixture folder.
            string folder = Path.Combine(app.Folder, "Sources" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "Age 7-11"));
            foreach (string name in new[] { "One.splash", "Two.splat", "Age 7-11/Three.splash" })
            {
                Document document = new Document(false);
                // The topic is the name without folder or extension, for example "Three" for "Age
                // 7-11/Three.splash".
                document.Info.Topic = Path.GetFileNameWithoutExtension(name);
                document.SaveFile(Path.Combine(folder, name));
            }
            return folder;
        }

        internal static WorksheetList ScanFolder(AppFixture app, string folder, string name, LicenceBlock.FeatureFlags flags = 0, bool changeIDs = false)
        {
            WorksheetList list = new WorksheetList { Name = name, Language = Strings.Language2, ResourceType = WorksheetList.ResourceTypes.Worksheet, LicenceFlags = flags };
            // The last argument is the age range for documents outside an age folder, as the "4-7"
            // check in PackageLoadsAtStartAndWorksheetOpens shows.
            list.ScanFolder(folder, Path.Combine(app.Folder, "packages", name + ".splix"), changeIDs, true, "4-7");
            return list;
        }

        [Fact]
        public void CreatePackageFromFolder()
        {
            string folder = MakeDocuments(m_App);
            string index = Path.Combine(m_App.Folder, "Created.splix");
            string message = null;
            // Put back in finally, so a failing dialog still leaves later tests working as User.
            Globals.Root.User = Users.Teacher;
            try
            {
                // Every modal form reaches the callback: the create dialog is filled in and
                // submitted, and any other form is read as the result message and closed.
                ModalDialogs.Answer(() => Globals.PerformAction(Verb.Find(Codes.CreatePackage)), form =>
                {
                    if (form is frmCreatePackage create)
                    {
                        ModalDialogs.Find<TextBox>(create, "txtSource").Text = folder;
                        ModalDialogs.Find<TextBox>(create, "txtOutput").Text = index;
                        ModalDialogs.Find<TextBox>(create, "txtName").Text = "Created";
                        ModalDialogs.Find<CheckBox>(create, "chkIncludeName").Checked = true;
                        ModalDialogs.Click(create, "Create package");
                    }
                    else
                    {
                        message = ModalDialogs.MessageText(form);
                        form.Close();
                    }
                });
            }
            finally
            {
                Globals.Root.User = Users.User;
            }
            Assert.Equal("Resources package and index files created", message);
            WorksheetList list = WorksheetList.FromIndexFile(index);
            Assert.Equal("Created", list.Name);
            Assert.True(File.Exists(list.PackageFile));
            Assert.Equal(new[] { "One", "Two", "Three" }, list.Entries.Select(entry => entry.Name));
            // The third entry's folder is the package name joined with its age subfolder.
            Assert.Equal(Path.Combine("Created", "Age 7-11"), list.Entries[2].Folder);
        }

        [Fact]
        public void PackageLoadsAtStartAndWorksheetOpens()
        {
            string folder = MakeDocuments(m_App);
            WorksheetList created = ScanFolder(m_App, folder, "Loaded");
            Globals.Root.InitialiseResourcePackages();

            // Earlier tests may have loaded packages with the same document names, so the match
            // also needs this list's ID.
            WorksheetIndex entry = Globals.Root.CombinedResources.Entries.Single(candidate => candidate.FromList.ID == created.ID && candidate.Name == "Three");
            using (PackageStream stream = new PackageStream(entry))
                Assert.Equal(entry.Length, stream.Length);
            Document document = entry.OpenDocument();
            Globals.Root.AddNewDocument(document);
            Assert.Same(document, Globals.Root.CurrentDocument);
            Assert.Equal("Three", document.Info.Topic);
            Assert.Equal("7-11", document.Info.AgeRange);
            // One lies outside the age folder, so it gets the default range given to ScanFolder.
            Assert.Equal("4-7", created.Entries[0].OpenDocument().Info.AgeRange);
            Assert.Same(entry, document.OriginalWorksheetIndex);

            // the same documents again in another package clash with the loaded one, unless given new IDs
            ScanFolder(m_App, folder, "Copy");
            // The flag reflects the latest scan: the plain copy clashes, and the copy made with
            // changeIDs doesn't.
            Assert.True(WorksheetList.ExternalIDClash);
            WorksheetList renamed = ScanFolder(m_App, folder, "Renamed", changeIDs: true);
            Assert.False(WorksheetList.ExternalIDClash);
            Assert.DoesNotContain(renamed.Entries, copied => created.Entries.Any(original => original.ID == copied.ID));
        }

        [Fact]
        public void PackageNeedsItsLicence()
        {
            WorksheetList list = ScanFolder(m_App, MakeDocuments(m_App), "Inclusive", LicenceBlock.FeatureFlags.Inclusive);
            // The package asks for the Inclusive feature, and opening its document throws
            // UserException.
            Assert.Throws<UserException>(() => list.Entries[0].OpenDocument());
        }
    }
}
