using System;
using System.IO;

namespace Splash
{
    public partial class Document
    {
        /// <summary>True if the file from which this was opened must not be overwritten by a plain Save (a worksheet)</summary>
        public bool NoSaveOverOriginalFile;
        /// <summary>True if this was created from a worksheet (which the user fills in)</summary>
        public bool DerivedFromWorksheet;
        /// <summary>The worksheet from which this was created, if it came from the resources</summary>
        public WorksheetIndex OriginalWorksheetIndex;

        /// <summary>True if the file is a worksheet (.splat)</summary>
        public static bool IsWorksheetFile(string file) => string.Compare(Path.GetExtension(file), ".splat", StringComparison.OrdinalIgnoreCase) == 0;

        #region Pages
        /// <summary>Adds a new page after the given one (copying its size)</summary>
        /// <returns>The new page</returns>
        public Page AddPage(Page previous, Transaction transaction) => AddPage(previous, transaction, true, IndexOf(previous) + 1, false);

        /// <summary>Adds a new page at the index, of the same size as the previous page; or a copy of the previous page if duplicate</summary>
        /// <param name="askBackground">True to offer the paper and background of the previous page (when it has any) for the new one</param>
        /// <returns>The new page</returns>
        public Page AddPage(Page previous, Transaction transaction, bool askBackground, int index, bool duplicate)
        {
            Page page;
            if (duplicate)
            {
                Mapping mapID = new Mapping();
                page = (Page)previous.Clone(mapID);
                page.UpdateReferencesIDsChanged(mapID, this);
            }
            else
            {
                page = new Page();
                page.SetSize(previous.PhysicalSize, previous.Margin);
                page.Paper = Splash.Paper.CreateNew(Splash.Paper.Papers.Plain, previous.Paper);
            }
            transaction?.Create(page);
            AddPage(page, transaction, index);
            if (!duplicate && askBackground && (previous.Paper.PaperType != Splash.Paper.Papers.Plain || previous.BackgroundImage != null || previous.BackgroundColour.ToArgb() != page.BackgroundColour.ToArgb()))
                Globals.Root.AskNewPageBackground(previous, page, transaction);
            return page;
        }
        #endregion

        /// <summary>A new document holding a copy of the page, with the activity, settings and images of this one</summary>
        public Document CreatePageDocument(Page page)
        {
            Document document = new Document(true) { ActivityID = ActivityID, ApproxUnitScale = ApproxUnitScale, SnapMode = SnapMode };
            document.UserSettings = CopySettings(UserSettings, CopyDepth.Duplicate, new Mapping());
            document.BothSettings = CopySettings(BothSettings, CopyDepth.Duplicate, new Mapping());
            if (document.UserSettings != null)
                document.UserSettings.Document = document;
            if (document.BothSettings != null)
                document.BothSettings.Document = document;
            document.m_SharedResources.Add(m_SharedResources.Values);
            Mapping mapID = new Mapping();
            Page copy = (Page)page.Clone(mapID);
            copy.UpdateReferencesIDsChanged(mapID, document);
            document.m_Pages.Add(copy);
            return document;
        }

        /// <summary>The images which the shapes of the document share</summary>
        public System.Collections.Generic.IEnumerable<SharedImage> SharedImages => System.Linq.Enumerable.OfType<SharedImage>(m_SharedResources.Values);

        #region Saving
        /// <summary>Saves to Filename</summary>
        /// <param name="asV2">True to write the data version read by the previous version of the software (Splash 2)</param>
        public void Save(bool asV2)
        {
            if (!asV2)
            {
                SaveFile(Filename);
                return;
            }
            if (GetMinVersionToWrite() > DataUtilities.LASTVERSION2)
                throw new UserException(Strings.Item("Save_V2_NotPossible"));
            using (DataWriter writer = DataWriter.ForVersion(new FileStream(Filename, FileMode.Create, FileAccess.Write), FileMarkers.Document, DataUtilities.LASTVERSION2))
                writer.Write(this);
            Changed = false;
        }

        /// <summary>A name for a file saved automatically for the current user, which the function says is not already taken</summary>
        public string GetUserAutoFilename(Func<string, bool> exists)
        {
            string name = Extensions.ReplaceCharacters(Profile.CurrentUserDisplayname + " " + DateTime.Now.ToString("yyyy-MM-dd"), Path.GetInvalidFileNameChars(), '-');
            string filename = name;
            for (int index = 2; exists(filename); index++)
                filename = name + " (" + index + ")";
            return filename;
        }
        #endregion
    }
}
