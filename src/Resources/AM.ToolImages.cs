namespace Resources {
    internal partial class AM {

        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_16_ERASER {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_16_ERASER", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_16_FLOW {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_16_FLOW", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_16_FREETEXT {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_16_FREETEXT", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_16_GEODREIECK {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_16_GEODREIECK", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_16_GRAPHTEXT {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_16_GRAPHTEXT", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_16_HUNDREDGRID {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_16_HUNDREDGRID", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_16_INFINITELINE {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_16_INFINITELINE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_16_IRREGULARPOLYGON {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_16_IRREGULARPOLYGON", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_16_ISOSCELES {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_16_ISOSCELES", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_16_JIGSAWSELECTOR {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_16_JIGSAWSELECTOR", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_16_LABEL {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_16_LABEL", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_16_LINE {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_16_LINE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_16_MARKER {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_16_MARKER", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_16_NUMBERARCLINE {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_16_NUMBERARCLINE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_16_NUMBERBLOCK {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_16_NUMBERBLOCK", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_16_NUMBERGRID {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_16_NUMBERGRID", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_16_NUMBERLINE {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_16_NUMBERLINE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_16_ORTHOGONAL {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_16_ORTHOGONAL", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_16_ORTHOGONALRECTANGLE {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_16_ORTHOGONALRECTANGLE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_16_PARALLELOGRAM {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_16_PARALLELOGRAM", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_16_PENCIL {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_16_PENCIL", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_16_PIE {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_16_PIE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_16_POLYGON {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_16_POLYGON", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_16_POLYLINE {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_16_POLYLINE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_16_PROTRACTOR {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_16_PROTRACTOR", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_16_RECTANGLE {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_16_RECTANGLE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_16_RULER {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_16_RULER", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_16_SCISSORS {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_16_SCISSORS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_16_SELECTIONBOX {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_16_SELECTIONBOX", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_16_SELECTOR {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_16_SELECTOR", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_16_SEMICIRCLE {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_16_SEMICIRCLE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_16_SPLATTERSHAPEONLY {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_16_SPLATTERSHAPEONLY", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_16_SQUARE {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_16_SQUARE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_16_STAMP {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_16_STAMP", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_16_TALLY2 {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_16_TALLY2", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_16_TEXTLINE {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_16_TEXTLINE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_16_TRANSFORMCOPY {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_16_TRANSFORMCOPY", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_16_TRANSFORMCOPYVH {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_16_TRANSFORMCOPYVH", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_16_TRANSFORMMIRROR {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_16_TRANSFORMMIRROR", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_16_TRANSFORMMIRRORCOPY {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_16_TRANSFORMMIRRORCOPY", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_16_TRANSFORMMOVE {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_16_TRANSFORMMOVE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_16_TRANSFORMMOVEVH {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_16_TRANSFORMMOVEVH", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_16_TRANSFORMROTATE {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_16_TRANSFORMROTATE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_16_TRANSFORMROTATECOPY {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_16_TRANSFORMROTATECOPY", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_16_TRANSFORMSCALE {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_16_TRANSFORMSCALE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_16_TRIANGLE {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_16_TRIANGLE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_16_USERSOCKET {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_16_USERSOCKET", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_48_ACRYLIC {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_48_ACRYLIC", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_48_ANGLELABEL {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_48_ANGLELABEL", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_48_ANT {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_48_ANT", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_48_ARC {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_48_ARC", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_48_ARROW {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_48_ARROW", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_48_AXIS {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_48_AXIS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_48_BUTTON {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_48_BUTTON", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_48_CHALK {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_48_CHALK", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_48_CIRCLE {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_48_CIRCLE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_48_CLOCK {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_48_CLOCK", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_48_CLOSEDCURVE {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_48_CLOSEDCURVE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_48_CONNECTOR {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_48_CONNECTOR", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_48_CONTAINER {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_48_CONTAINER", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_48_CRAYON {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_48_CRAYON", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_48_CURVE {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_48_CURVE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_48_ELLIPSE {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_48_ELLIPSE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_48_EQUATION {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_48_EQUATION", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_48_EQUILATERAL {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_48_EQUILATERAL", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_48_ERASER {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_48_ERASER", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_48_FLOW {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_48_FLOW", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_48_FREETEXT {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_48_FREETEXT", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_48_GEODREIECK {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_48_GEODREIECK", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_48_GRAPHTEXT {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_48_GRAPHTEXT", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_48_HUNDREDGRID {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_48_HUNDREDGRID", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_48_INFINITELINE {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_48_INFINITELINE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_48_IRREGULARPOLYGON {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_48_IRREGULARPOLYGON", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_48_ISOSCELES {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_48_ISOSCELES", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_48_JIGSAWSELECTOR {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_48_JIGSAWSELECTOR", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_48_LABEL {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_48_LABEL", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_48_LINE {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_48_LINE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_48_MARKER {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_48_MARKER", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_48_NUMBERARCLINE {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_48_NUMBERARCLINE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_48_NUMBERBLOCK {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_48_NUMBERBLOCK", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_48_NUMBERGRID {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_48_NUMBERGRID", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_48_NUMBERLINE {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_48_NUMBERLINE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_48_ORTHOGONAL {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_48_ORTHOGONAL", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_48_ORTHOGONALRECTANGLE {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_48_ORTHOGONALRECTANGLE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_48_PARALLELOGRAM {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_48_PARALLELOGRAM", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_48_PENCIL {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_48_PENCIL", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_48_PIE {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_48_PIE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_48_POLYGON {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_48_POLYGON", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_48_POLYLINE {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_48_POLYLINE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_48_PROTRACTOR {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_48_PROTRACTOR", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_48_RECTANGLE {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_48_RECTANGLE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_48_RULER {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_48_RULER", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_48_SCISSORS {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_48_SCISSORS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_48_SELECTIONBOX {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_48_SELECTIONBOX", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_48_SELECTOR {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_48_SELECTOR", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_48_SEMICIRCLE {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_48_SEMICIRCLE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_48_SPLATTER {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_48_SPLATTER", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_48_SPLATTERSHAPEONLY {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_48_SPLATTERSHAPEONLY", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_48_SQUARE {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_48_SQUARE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_48_STAMP {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_48_STAMP", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_48_TALLY2 {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_48_TALLY2", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_48_TEXTLINE {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_48_TEXTLINE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_48_TRANSFORMCOPY {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_48_TRANSFORMCOPY", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_48_TRANSFORMCOPYVH {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_48_TRANSFORMCOPYVH", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_48_TRANSFORMMIRROR {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_48_TRANSFORMMIRROR", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_48_TRANSFORMMIRRORCOPY {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_48_TRANSFORMMIRRORCOPY", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_48_TRANSFORMMOVE {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_48_TRANSFORMMOVE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_48_TRANSFORMMOVEVH {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_48_TRANSFORMMOVEVH", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_48_TRANSFORMROTATE {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_48_TRANSFORMROTATE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_48_TRANSFORMROTATECOPY {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_48_TRANSFORMROTATECOPY", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_48_TRANSFORMSCALE {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_48_TRANSFORMSCALE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_48_TRIANGLE {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_48_TRIANGLE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_48_USERSOCKET {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_48_USERSOCKET", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_64_ACRYLIC {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_64_ACRYLIC", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_64_ANGLELABEL {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_64_ANGLELABEL", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_64_ANT {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_64_ANT", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_64_ARC {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_64_ARC", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_64_ARROW {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_64_ARROW", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_64_AXIS {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_64_AXIS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_64_BUTTON {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_64_BUTTON", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_64_CHALK {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_64_CHALK", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查找类似 System.Drawing.Bitmap 的 System.Drawing.Bitmap 类型的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap TOOLIMG_64_CIRCLE {
            get {
                object obj = ResourceManager.GetObject("TOOLIMG_64_CIRCLE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
