using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Splash
{
    public partial class StartResourceFolder
    {
        /// <summary>
        /// Fills the folder with the resources of its age in the loaded packages which are shown in this folder, and the folders
        /// of those further down (items already here are kept where they still apply)
        /// </summary>
        public void Populate()
        {
            IEnumerable<WorksheetIndex> entries = (Globals.Root.CombinedResources?.Entries ?? new List<WorksheetIndex>()).Where(entry => IsForAge(entry.FromList.LicenceProduct));
            string prefix = ResourcePath.Length == 0 ? "" : ResourcePath + Path.DirectorySeparatorChar;
            List<StartItem> items = new List<StartItem>();
            foreach (string folder in entries.Where(entry => entry.Folder.StartsWith(prefix) && entry.Folder.Length > prefix.Length).Select(entry => entry.Folder.Substring(prefix.Length).Split(Path.DirectorySeparatorChar)[0]).Distinct())
                items.Add(Items.OfType<StartResourceFolder>().FirstOrDefault(item => item.ResourcePath == prefix + folder) ?? new StartResourceFolder(prefix + folder, this, Editable, Age));
            foreach (WorksheetIndex entry in entries.Where(entry => entry.Folder == ResourcePath))
                items.Add(Items.OfType<StartResource>().FirstOrDefault(item => item.Index == entry) ?? new StartResource(entry, this));
            Items = items;
        }

        /// <summary>True if resources of the package's product are shown for this folder's age (those not for one age are shown for all)</summary>
        private bool IsForAge(LicenceBlock.Products product)
        {
            return product == Age || LicenceBlock.AgeContains(product, Age) || product > LicenceBlock.Products.LastAge;
        }
    }
}
