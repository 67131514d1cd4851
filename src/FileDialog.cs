using System;
using System.IO;
using System.Windows.Forms;

namespace Splash
{
    /// <summary>
    /// Asks the user for a file to open or save.  The folder last used is remembered for each context (in the user's settings)
    /// </summary>
    public static class FileDialog
    {
        /// <summary>What the file is for: each has its own remembered folder</summary>
        public enum Context
        {
            Document,
            Image,
            BackgroundDocument,
            Export
        }

        private static string FolderKey(Context context) => "Last_Folder_" + context;

        private static string InitialFolder(Context context)
        {
            string folder = Config.UserUser?.ReadString(FolderKey(context));
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                folder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            return folder;
        }

        private static void RememberFolder(Context context, string file)
        {
            string folder = Path.GetDirectoryName(file);
            if (!string.IsNullOrEmpty(folder))
                Config.UserUser?.Write(FolderKey(context), folder);
        }

        /// <summary>The file chosen to open, or null if cancelled.  The filter may contain [Key] texts to translate</summary>
        public static string ShowOpen(Context context, string filter, string defaultName)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
                return Show(dialog, context, filter, defaultName);
        }

        /// <summary>The file chosen to save to, or null if cancelled</summary>
        public static string ShowSave(Context context, string filter, string defaultName)
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
                return Show(dialog, context, filter, defaultName);
        }

        private static string Show(System.Windows.Forms.FileDialog dialog, Context context, string filter, string defaultName)
        {
            filter = Strings.Translate(filter);
            if (!string.IsNullOrEmpty(filter) && filter.Contains("|"))
                dialog.Filter = filter;
            dialog.InitialDirectory = InitialFolder(context);
            dialog.FileName = defaultName ?? "";
            if (dialog.ShowDialog() != DialogResult.OK)
                return null;
            RememberFolder(context, dialog.FileName);
            return dialog.FileName;
        }
    }
}
