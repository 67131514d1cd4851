using System.Windows.Forms;

namespace Splash.Functions
{
    /// <summary>
    /// The verbs of the teacher's administration: licences (through the licence service) and packages of resources
    /// </summary>
    internal static class AdminVerbs
    {
        public static void RegisterVerbs()
        {
            Verb.Register(Codes.CreateLicence, (source, view, transaction) => frmCreateLicense.Display(), true, IsTeacher).MightOpenDialogValue = true;
            Verb.Register(Codes.ListLicences, (source, view, transaction) => ListLicences(), true, IsTeacher).MightOpenDialogValue = true;
            Verb.Register(Codes.CreatePackage, (source, view, transaction) =>
            {
                using (frmCreatePackage form = new frmCreatePackage())
                    form.ShowDialog();
            }, true, IsTeacher).MightOpenDialogValue = true;
            Verb.Register(Codes.ReviewResources, (source, view, transaction) => ReviewResources(), true, IsTeacher).MightOpenDialogValue = true;
        }

        private static bool IsTeacher(EditableView view) => Globals.Root.User == Users.Teacher;

        /// <summary>Lists the licences held by the licence service</summary>
        private static void ListLicences()
        {
            string list;
            using (var service = Server.LicenceService())
                list = service.GetAll();
            using (frmListLicences form = new frmListLicences(list))
                form.ShowDialog();
        }

        /// <summary>Reviews the documents in a folder chosen by the user (the review stays open beside the editor)</summary>
        private static void ReviewResources()
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog { ShowNewFolderButton = false })
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                    return;
                new frmReviewResources(dialog.SelectedPath).Show();
            }
        }
    }
}
