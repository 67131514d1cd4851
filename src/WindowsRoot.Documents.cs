using System;
using System.IO;

namespace Splash
{
    public partial class WindowsRoot
    {
        /// <summary>Opens the document file, as another open document or in place of the current one (if the user agrees to discard it)</summary>
        /// <param name="rememberFile">True to add the file to the user's recent files, and show the page last seen</param>
        /// <param name="triggeredExternally">True if the request came from outside the main window, which is then brought to the front</param>
        /// <returns>False if the file was not opened</returns>
        public bool OpenFile(string file, bool rememberFile, bool triggeredExternally)
        {
            Document document;
            try
            {
                using (new Globals.Operation("Open " + file))
                    document = Document.FromFile(file);
            }
            catch (Exception ex) when (!IsDebug)
            {
                Log.WriteLine("Open failed: " + file + ": " + ex);
                PlatformUtilities.Message(Strings.Item(ex is FileTooNewException ? "Open_TooNew" : "Open_Failed", ex.Message));
                return false;
            }
            if (Document.IsWorksheetFile(file))
            {
                document.NoSaveOverOriginalFile = true;
                document.DerivedFromWorksheet = true;
            }
            if (rememberFile)
            {
                int page = Profile.CurrentUserProfile.LastRememberedPageForFile(file);
                if (page >= 0 && page < document.Count && document.PageAccessible(page))
                    document.CurrentPage = page;
            }
            if (CurrentConfig.ReadBoolean(Config.Multiple_Documents, false) && CurrentDocument != null && !CurrentDocument.IsEmpty)
                AddNewDocument(document);
            else
            {
                if (!m_Editor.CheckDiscardCurrent(false))
                    return false;
                CurrentDocument = document;
            }
            if (rememberFile)
                Profile.CurrentUserProfile.RememberFile(file, CurrentPageIndex);
            m_Editor.SetWindowTitle();
            if (triggeredExternally)
                m_Editor.Activate();
            return true;
        }

        /// <summary>Opens the file when asked by something other than the Open verb (another window, or another copy of the program)</summary>
        public void LoadDocumentTriggeredExternally(string file)
        {
            OpenFile(file, true, true);
        }

        /// <summary>Closes the current document (without asking about changes); the last open document is replaced by a blank one</summary>
        public void CloseCurrentDocument()
        {
            Document document = CurrentDocument;
            if (m_Documents.Count <= 1)
            {
                Document blank = new Document(false);
                blank.SetDefaultGridAndSnapFromActivity();
                CurrentDocument = blank;
                return;
            }
            int index = m_DocumentIndex;
            m_Documents.RemoveAt(index);
            CloseDocument(document);
            m_DocumentIndex = -1;
            SelectDocumentAtIndex(Math.Min(index, m_Documents.Count - 1));
        }

        /// <summary>The index of the open document; -1 if it is not open</summary>
        public int IndexOfDocument(Document document) => m_Documents.IndexOf(document);
    }
}
