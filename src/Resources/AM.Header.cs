namespace Resources {
    using System.Globalization;
    using System.Resources;

    /// <summary>
    ///   The header part of the strongly-typed resource class: the resource manager and culture that every
    ///   getter uses, and the getters for the names that the code reads but the other parts lack.
    /// </summary>
    internal partial class AM {

        private static PlaceholderResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal AM() {
        }

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static PlaceholderResourceManager ResourceManager {
            get {
                if (resourceMan == null)
                    resourceMan = new PlaceholderResourceManager();
                return resourceMan;
            }
        }

        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        internal static CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static System.IO.UnmanagedMemoryStream TYPEKEY {
            get {
                return ResourceManager.GetStream("TYPEKEY", resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap Automatic_64 {
            get {
                object obj = ResourceManager.GetObject("Automatic_64", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap ConfigDocument_Both_64 {
            get {
                object obj = ResourceManager.GetObject("ConfigDocument_Both_64", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap ConfigDocument_User_64 {
            get {
                object obj = ResourceManager.GetObject("ConfigDocument_User_64", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap ConfigWheel {
            get {
                object obj = ResourceManager.GetObject("ConfigWheel", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap Config_System {
            get {
                object obj = ResourceManager.GetObject("Config_System", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap ExpanderClosed_24 {
            get {
                object obj = ResourceManager.GetObject("ExpanderClosed_24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap ExpanderOpen_24 {
            get {
                object obj = ResourceManager.GetObject("ExpanderOpen_24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap Next_32_64 {
            get {
                object obj = ResourceManager.GetObject("Next_32_64", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap Next_White_32_64 {
            get {
                object obj = ResourceManager.GetObject("Next_White_32_64", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap OrangeRightArrow {
            get {
                object obj = ResourceManager.GetObject("OrangeRightArrow", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap PDF_Preview {
            get {
                object obj = ResourceManager.GetObject("PDF_Preview", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap ProtectColour_16 {
            get {
                object obj = ResourceManager.GetObject("ProtectColour_16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap ProtectCreateWithin_16 {
            get {
                object obj = ResourceManager.GetObject("ProtectCreateWithin_16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap ProtectMove_16 {
            get {
                object obj = ResourceManager.GetObject("ProtectMove_16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap ProtectResize_16 {
            get {
                object obj = ResourceManager.GetObject("ProtectResize_16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap ProtectText_16 {
            get {
                object obj = ResourceManager.GetObject("ProtectText_16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap RedCross_32 {
            get {
                object obj = ResourceManager.GetObject("RedCross_32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap TOOLIMG_ANT {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_ANT", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap Verb_SaveAsWorksheet {
            get {
                object obj = ResourceManager.GetObject("Verb_SaveAsWorksheet", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap Verb_Undo {
            get {
                object obj = ResourceManager.GetObject("Verb_Undo", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap Warning {
            get {
                object obj = ResourceManager.GetObject("Warning", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap Wizard_Back_Start {
            get {
                object obj = ResourceManager.GetObject("Wizard_Back_Start", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap Wizard_Worksheet_Options {
            get {
                object obj = ResourceManager.GetObject("Wizard_Worksheet_Options", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap WorksheetA4_64 {
            get {
                object obj = ResourceManager.GetObject("WorksheetA4_64", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap WorksheetFullScreen_64 {
            get {
                object obj = ResourceManager.GetObject("WorksheetFullScreen_64", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap folder {
            get {
                object obj = ResourceManager.GetObject("folder", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap info_24 {
            get {
                object obj = ResourceManager.GetObject("info_24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap lock_24 {
            get {
                object obj = ResourceManager.GetObject("lock_24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap lock_32 {
            get {
                object obj = ResourceManager.GetObject("lock_32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap logo200 {
            get {
                object obj = ResourceManager.GetObject("logo200", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
