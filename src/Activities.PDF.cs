using System.Linq;

namespace Splash
{
    public static partial class Activities
    {
        /// <summary>True while the current document holds PDF pages which have not yet been finalised</summary>
        public static bool IsPDFImport => Globals.Root?.CurrentDocument?.Pages.Any(page => (page as PageWithPDF)?.FromPDFPage != null) ?? false;
    }
}
