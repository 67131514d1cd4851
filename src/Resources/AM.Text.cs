namespace Resources {
    internal partial class AM {
        
        /// <summary>
        ///   Looks up a localized string similar to the text resource AGL.
        /// </summary>
        internal static string AGL {
            get {
                return ResourceManager.GetString("AGL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to the text resource CCITTBlack.
        /// </summary>
        internal static string CCITTBlack {
            get {
                return ResourceManager.GetString("CCITTBlack", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to the text resource CCITTWhite.
        /// </summary>
        internal static string CCITTWhite {
            get {
                return ResourceManager.GetString("CCITTWhite", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to the text resource CFFStandardStrings.
        /// </summary>
        internal static string CFFStandardStrings {
            get {
                return ResourceManager.GetString("CFFStandardStrings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to the text resource CharsetExpert.
        /// </summary>
        internal static string CharsetExpert {
            get {
                return ResourceManager.GetString("CharsetExpert", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to the text resource CharsetExpertSubset.
        /// </summary>
        internal static string CharsetExpertSubset {
            get {
                return ResourceManager.GetString("CharsetExpertSubset", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to the text resource CharsetISOAdobe.
        /// </summary>
        internal static string CharsetISOAdobe {
            get {
                return ResourceManager.GetString("CharsetISOAdobe", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to the text resource ExpertEncoding.
        /// </summary>
        internal static string ExpertEncoding {
            get {
                return ResourceManager.GetString("ExpertEncoding", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to the text resource MacExpertEncoding.
        /// </summary>
        internal static string MacExpertEncoding {
            get {
                return ResourceManager.GetString("MacExpertEncoding", resourceCulture);
            }
        }
    }
}
