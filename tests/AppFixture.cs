using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Xunit;

// The tests share one application (and process-wide settings such as the licence server address), so they run one at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Splash.Tests
{
    /// <summary>
    /// Starts the application as the program does, in a temporary folder, behind the licence gate: the licence is handed in
    /// to the start (made here, as the program never does)
    /// </summary>
    public sealed class AppFixture : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "SplashTests_" + Guid.NewGuid().ToString("N"));
        internal readonly WindowsRoot Root = new WindowsRoot();

        public AppFixture()
        {
            Licence licence = Licence.CreateNew("Test school", 'A');
            Root.Start(Folder, new Dictionary<LicenceBlock.Products, Licence> { { licence.Data.Product, licence } });
            Editor.Show();
            Application.DoEvents();
        }

        /// <summary>Starts a test from a blank document, with the pupil as the user and nothing being edited</summary>
        internal void Reset()
        {
            View.ConcludeOngoing(false);
            Shape.CaretShape?.CaretLose();
            Root.User = Users.User;
            Root.AddNewDocument(new Document(false));
            View.EffectiveTool = Shape.Shapes.Selector;
        }

        internal frmMain Editor => Root.WindowsEditor;
        internal EditableView View => Root.WindowsEditor.MainView;

        /// <summary>Marks every open document unchanged, so that closing the main window asks nothing</summary>
        internal void MarkDocumentsSaved()
        {
            for (int index = 0; index < Root.DocumentsCount; index++)
                Root.Documents(index).Changed = false;
        }

        public void Dispose()
        {
            MarkDocumentsSaved();
            Editor.Close();
            try
            {
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            { }
        }
    }

    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }
}
