namespace Resources {
    internal partial class AM {
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap ShapeSnap_128 {
            get {
                object obj = ResourceManager.GetObject("ShapeSnap_128", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap ShapeSnap_16 {
            get {
                object obj = ResourceManager.GetObject("ShapeSnap_16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap ShapeSnap_48 {
            get {
                object obj = ResourceManager.GetObject("ShapeSnap_48", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap ShapeSnap_64 {
            get {
                object obj = ResourceManager.GetObject("ShapeSnap_64", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap ShowArea_Callout {
            get {
                object obj = ResourceManager.GetObject("ShowArea_Callout", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap ShowArea_OnDemand {
            get {
                object obj = ResourceManager.GetObject("ShowArea_OnDemand", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap ShowArea_Palette {
            get {
                object obj = ResourceManager.GetObject("ShowArea_Palette", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap ShowGrid {
            get {
                object obj = ResourceManager.GetObject("ShowGrid", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap ShowGrid_48 {
            get {
                object obj = ResourceManager.GetObject("ShowGrid_48", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap ShowGrid_64 {
            get {
                object obj = ResourceManager.GetObject("ShowGrid_64", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap SizeGrip_24 {
            get {
                object obj = ResourceManager.GetObject("SizeGrip_24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap smile_48 {
            get {
                object obj = ResourceManager.GetObject("smile_48", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap SocketAutoVector_20 {
            get {
                object obj = ResourceManager.GetObject("SocketAutoVector_20", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap SocketFixedVector_20 {
            get {
                object obj = ResourceManager.GetObject("SocketFixedVector_20", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.IO.UnmanagedMemoryStream.
        /// </summary>
        internal static System.IO.UnmanagedMemoryStream SoundClick {
            get {
                return ResourceManager.GetStream("SoundClick", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ISO-8859-1
        ///US-ASCII
        ///formal/ISO8879/1986/Added_Latin_2.ent
        ///formal/ISO8879/1986/Added_Latin_1.ent
        ///formal/ISO8879/1986/Added_Latin_4.ent
        ///formal/ISO8879/1986/Added_Latin_5.ent
        ///formal/ISO8879/1986/Added_Math_Symbols.ent
        ///formal/ISO8879/1986/Added_Latin_3.ent
        ///formal/ISO8879/1986/Monographic_Symbols.ent
        ///formal/ISO8879/1986/Diacritical_Marks.ent
        ///formal/ISO8879/1986/General_Technical.ent
        ///formal/ISO8879/1986/Numbers_and_Signs.ent
        ///formal/ISO8879/1986/Publishing.ent
        ///formal/ISO8879/1986/Greek_Symbols.ent
        ///formal/ISO8879/1986/Alternative_Greek_Symbols.ent
        ///formal/ISO8879/1986/Added_Math_Symbols_-_Delimiters.ent
        ///formal/ISO8879/1986/Added_Math_Symbols_-_Arrow_Relations.ent
        ///formal/ISO8879/1986/Added_Math_Symbols_-_Relations.ent
        ///formal/ISO8879/1986/Added_Math_Symbols_-_Binary_Operators.ent
        ///formal/ISO8879/1986/Added_Math_Symbols_-_Ord_i [rest of string was truncated]&quot;;.
        /// </summary>
        internal static string StandardEncodings {
            get {
                return ResourceManager.GetString("StandardEncodings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap Start_Create_Custom {
            get {
                object obj = ResourceManager.GetObject("Start_Create_Custom", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap Start_Create_FromFile {
            get {
                object obj = ResourceManager.GetObject("Start_Create_FromFile", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap Start_Create_Standard {
            get {
                object obj = ResourceManager.GetObject("Start_Create_Standard", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap Start_MoveDown {
            get {
                object obj = ResourceManager.GetObject("Start_MoveDown", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap Start_MoveUp {
            get {
                object obj = ResourceManager.GetObject("Start_MoveUp", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap Start_Undelete {
            get {
                object obj = ResourceManager.GetObject("Start_Undelete", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TabBackwards {
            get {
                object obj = ResourceManager.GetObject("TabBackwards", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TabForwards {
            get {
                object obj = ResourceManager.GetObject("TabForwards", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap Tabs_Close {
            get {
                object obj = ResourceManager.GetObject("Tabs_Close", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap Tabs_CloseHover {
            get {
                object obj = ResourceManager.GetObject("Tabs_CloseHover", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TallyDiagonal_64 {
            get {
                object obj = ResourceManager.GetObject("TallyDiagonal_64", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TallyVertical_64 {
            get {
                object obj = ResourceManager.GetObject("TallyVertical_64", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TextBackwards {
            get {
                object obj = ResourceManager.GetObject("TextBackwards", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TextBottom {
            get {
                object obj = ResourceManager.GetObject("TextBottom", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TextBottom_128 {
            get {
                object obj = ResourceManager.GetObject("TextBottom_128", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TextCentre {
            get {
                object obj = ResourceManager.GetObject("TextCentre", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TextCentre_128 {
            get {
                object obj = ResourceManager.GetObject("TextCentre_128", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TextForwards {
            get {
                object obj = ResourceManager.GetObject("TextForwards", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TextLeft {
            get {
                object obj = ResourceManager.GetObject("TextLeft", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TextLeft_128 {
            get {
                object obj = ResourceManager.GetObject("TextLeft_128", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TextMiddle {
            get {
                object obj = ResourceManager.GetObject("TextMiddle", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TextMiddle_128 {
            get {
                object obj = ResourceManager.GetObject("TextMiddle_128", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TextRight {
            get {
                object obj = ResourceManager.GetObject("TextRight", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TextRight_128 {
            get {
                object obj = ResourceManager.GetObject("TextRight_128", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TextStyle {
            get {
                object obj = ResourceManager.GetObject("TextStyle", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TextStyle_96 {
            get {
                object obj = ResourceManager.GetObject("TextStyle_96", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TextTop {
            get {
                object obj = ResourceManager.GetObject("TextTop", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TextTop_128 {
            get {
                object obj = ResourceManager.GetObject("TextTop_128", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_ACRYLIC {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_ACRYLIC", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_ANGLELABEL {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_ANGLELABEL", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_ARC {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_ARC", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_ARROW {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_ARROW", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_AXIS {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_AXIS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_BUTTON {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_BUTTON", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_CHALK {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_CHALK", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_CIRCLE {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_CIRCLE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_CLOCK {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_CLOCK", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_CLOSEDCURVE {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_CLOSEDCURVE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_CONNECTOR {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_CONNECTOR", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_CONTAINER {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_CONTAINER", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_CRAYON {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_CRAYON", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_CURLYBRACKET {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_CURLYBRACKET", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_CURVE {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_CURVE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_ELLIPSE {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_ELLIPSE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_EQUATION {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_EQUATION", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_EQUILATERAL {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_EQUILATERAL", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_ERASER {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_ERASER", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_FLOATINGLABEL {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_FLOATINGLABEL", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_FLOW {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_FLOW", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_FREETEXT {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_FREETEXT", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_GENERICPATH {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_GENERICPATH", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_GRAPHTEXT {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_GRAPHTEXT", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_HUNDREDGRID {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_HUNDREDGRID", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_INFINITELINE {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_INFINITELINE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_IRREGULARPOLYGON {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_IRREGULARPOLYGON", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_ISOSCELES {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_ISOSCELES", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_JIGSAWSELECTOR {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_JIGSAWSELECTOR", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_LABEL {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_LABEL", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_LINE {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_LINE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_MARKER {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_MARKER", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_NUMBERARCLINE {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_NUMBERARCLINE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_NUMBERBLOCK {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_NUMBERBLOCK", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_NUMBERGRID {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_NUMBERGRID", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_NUMBERLINE {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_NUMBERLINE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_ORTHOGONAL {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_ORTHOGONAL", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_ORTHOGONALRECTANGLE {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_ORTHOGONALRECTANGLE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_PARALLELOGRAM {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_PARALLELOGRAM", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_PENCIL {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_PENCIL", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_PIE {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_PIE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_POLYGON {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_POLYGON", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_POLYLINE {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_POLYLINE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_PROTRACTOR {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_PROTRACTOR", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_RECTANGLE {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_RECTANGLE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_RHOMBUS {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_RHOMBUS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_RULER {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_RULER", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_SAWITEM {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_SAWITEM", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_SCISSORS {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_SCISSORS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_SELECTIONBOX {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_SELECTIONBOX", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_SELECTOR {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_SELECTOR", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_SEMICIRCLE {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_SEMICIRCLE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_SPLATTERSHAPEONLY {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_SPLATTERSHAPEONLY", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_SQUARE {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_SQUARE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_STAMP {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_STAMP", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_TALLY2 {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_TALLY2", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_TEXTLINE {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_TEXTLINE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_TRANSFORMCOPY {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_TRANSFORMCOPY", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_TRANSFORMCOPYVH {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_TRANSFORMCOPYVH", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_TRANSFORMMIRROR {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_TRANSFORMMIRROR", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_TRANSFORMMIRRORCOPY {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_TRANSFORMMIRRORCOPY", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_TRANSFORMMOVE {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_TRANSFORMMOVE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_TRANSFORMMOVEVH {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_TRANSFORMMOVEVH", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_TRANSFORMROTATE {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_TRANSFORMROTATE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_TRANSFORMROTATECOPY {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_TRANSFORMROTATECOPY", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_TRANSFORMSCALE {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_TRANSFORMSCALE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_TRANSFORMSCALECOPY {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_TRANSFORMSCALECOPY", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_TRIANGLE {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_TRIANGLE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_128_USERSOCKET {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_128_USERSOCKET", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_16_ACRYLIC {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_16_ACRYLIC", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_16_ANGLELABEL {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_16_ANGLELABEL", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_16_ANT {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_16_ANT", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_16_ARC {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_16_ARC", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_16_ARROW {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_16_ARROW", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_16_AXIS {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_16_AXIS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_16_BUTTON {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_16_BUTTON", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_16_CHALK {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_16_CHALK", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_16_CIRCLE {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_16_CIRCLE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_16_CLOCK {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_16_CLOCK", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_16_CLOSEDCURVE {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_16_CLOSEDCURVE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_16_CONNECTOR {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_16_CONNECTOR", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_16_CONTAINER {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_16_CONTAINER", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_16_CRAYON {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_16_CRAYON", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_16_CURLYBRACKET {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_16_CURLYBRACKET", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_16_CURVE {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_16_CURVE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_16_ELLIPSE {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_16_ELLIPSE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_16_EQUATION {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_16_EQUATION", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_16_EQUILATERAL {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_16_EQUILATERAL", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
