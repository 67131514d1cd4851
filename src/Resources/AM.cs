/*
 * Exposes a set of named bitmap images as static read-only properties. Each getter passes a string
 * key, identical to its property's name, to ResourceManager.GetObject together with the shared
 * resourceCulture value, then casts the result to System.Drawing.Bitmap. No property keeps state
 * of its own, and none calls another, so they can be read in any order. Every read performs a
 * fresh lookup, so the value of resourceCulture at the moment of the read decides which localized
 * resource set answers. When resourceCulture is null, GetObject uses the current thread's UI
 * culture instead.
 */
namespace Resources {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    internal partial class AM {
        
        /// <summary>
        /// Reads the image stored under the key "Verb_128_ToggleTransformCopyMove". The getter is
        /// the whole member and has no backing field, so nothing is held between reads and every
        /// access goes back to ResourceManager.
        /// </summary>
        internal static global::System.Drawing.Bitmap Verb_128_ToggleTransformCopyMove {
            // The property has only a getter, so callers cannot replace the image through it. The
            // only way to change what it returns is to change the resource entry behind the key.
            get {
                // GetObject looks first in the resource set for the requested culture, then in
                // that culture's parents, and finally in the neutral resources. A culture that has
                // no copy of its own of this image therefore still receives the neutral one.
                // GetObject returns null only when no set in that chain holds the key.
                object obj = ResourceManager.GetObject("Verb_128_ToggleTransformCopyMove", resourceCulture);
                // The result is cast as a separate step, so a null from the lookup comes through
                // as a null Bitmap and callers must allow for it. An entry that exists but holds
                // an object of another type throws InvalidCastException here, on the property
                // read, rather than later where the image is used.
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        /// Uses the same getter shape as the property above. The key is a string literal and is not
        /// derived from the property name, so renaming this property still looks up
        /// "Verb_128_Undo", and editing only the literal makes the getter look up a different key.
        /// </summary>
        internal static global::System.Drawing.Bitmap Verb_128_Undo {
            get {
                // The key has to match the stored resource name exactly, and the match is
                // case-sensitive unless IgnoreCase has been set on the ResourceManager. With a
                // case-sensitive match, "verb_128_undo" would not find this entry, and the read
                // would yield null.
                object obj = ResourceManager.GetObject("Verb_128_Undo", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        /// Verb_128_Ungroup and Verb_16_Ungroup further down use separate keys. Each image is
        /// therefore stored and replaced on its own, and changing one entry has no effect on the
        /// other.
        /// </summary>
        internal static global::System.Drawing.Bitmap Verb_128_Ungroup {
            get {
                object obj = ResourceManager.GetObject("Verb_128_Ungroup", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_128_Up {
            get {
                // The culture is passed on every call. If resourceCulture holds a different value
                // between two reads of this property, the second read can draw from a different
                // localized set than the first.
                object obj = ResourceManager.GetObject("Verb_128_Up", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        /// The Verb_128_ zoom entries run Zoom100, ZoomIn, ZoomOut, ZoomPage and ZoomWidth. The
        /// Verb_16_ zoom entries near the end of the Verb_16_ run have the same five suffixes, but
        /// each name is still its own key with its own lookup.
        /// </summary>
        internal static global::System.Drawing.Bitmap Verb_128_Zoom100 {
            get {
                // A missing key comes back as null, which is different from a missing resource
                // set. If no set can be found even for the neutral culture, GetObject throws
                // MissingManifestResourceException instead of returning null, and that exception
                // surfaces from this getter.
                object obj = ResourceManager.GetObject("Verb_128_Zoom100", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_128_ZoomIn {
            get {
                object obj = ResourceManager.GetObject("Verb_128_ZoomIn", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_128_ZoomOut {
            get {
                object obj = ResourceManager.GetObject("Verb_128_ZoomOut", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        /// Verb_128_ZoomPage and Verb_128_ZoomWidth differ only in their key strings. Swapping the
        /// two literals would swap the images the properties return without any compile-time error,
        /// because both values are typed as Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap Verb_128_ZoomPage {
            get {
                object obj = ResourceManager.GetObject("Verb_128_ZoomPage", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        /// Last of the Verb_128_ properties. The Verb_128_ run comes before the Verb_16_ run
        /// because the names are ordered as strings, and "128" sorts before "16" since the
        /// character 2 comes before 6.
        /// </summary>
        internal static global::System.Drawing.Bitmap Verb_128_ZoomWidth {
            get {
                object obj = ResourceManager.GetObject("Verb_128_ZoomWidth", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        /// Start of the Verb_16_ properties, which keep the same lookup-and-cast shape. Within this
        /// run the names are in alphabetical order without regard to case. For example,
        /// ExportPageAsDocument comes before ExportPNG because "pa" sorts before "pn". The order
        /// has no effect at run time.
        /// </summary>
        internal static global::System.Drawing.Bitmap Verb_16_AlignBottom {
            get {
                object obj = ResourceManager.GetObject("Verb_16_AlignBottom", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_AlignCentre {
            get {
                object obj = ResourceManager.GetObject("Verb_16_AlignCentre", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        /// Like every property here, this getter does no work before or after the lookup: there is
        /// no argument to check and no fallback image. Whatever GetObject produces, including null,
        /// is exactly what the caller receives once the cast succeeds.
        /// </summary>
        internal static global::System.Drawing.Bitmap Verb_16_AlignLeft {
            get {
                object obj = ResourceManager.GetObject("Verb_16_AlignLeft", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_AlignMiddle {
            get {
                object obj = ResourceManager.GetObject("Verb_16_AlignMiddle", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_AlignRight {
            get {
                object obj = ResourceManager.GetObject("Verb_16_AlignRight", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_AlignTop {
            get {
                object obj = ResourceManager.GetObject("Verb_16_AlignTop", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        /// Verb_16_BringFront and Verb_16_SendBack, further down, are independent lookups. Nothing
        /// here ties the two together or requires one to be read before the other.
        /// </summary>
        internal static global::System.Drawing.Bitmap Verb_16_BringFront {
            get {
                object obj = ResourceManager.GetObject("Verb_16_BringFront", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_Cancel {
            get {
                object obj = ResourceManager.GetObject("Verb_16_Cancel", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_Choose {
            get {
                object obj = ResourceManager.GetObject("Verb_16_Choose", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_Complete {
            get {
                object obj = ResourceManager.GetObject("Verb_16_Complete", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        /// Verb_16_ConfigDocument and Verb_16_ConfigUser sit side by side only because of the
        /// alphabetical order, and they share no code beyond the common getter pattern.
        /// </summary>
        internal static global::System.Drawing.Bitmap Verb_16_ConfigDocument {
            get {
                object obj = ResourceManager.GetObject("Verb_16_ConfigDocument", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_ConfigUser {
            get {
                object obj = ResourceManager.GetObject("Verb_16_ConfigUser", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        /// The Copy, Cut and Paste images each perform their own lookup, so reading all three makes
        /// three separate GetObject calls.
        /// </summary>
        internal static global::System.Drawing.Bitmap Verb_16_Copy {
            get {
                object obj = ResourceManager.GetObject("Verb_16_Copy", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_Cut {
            get {
                object obj = ResourceManager.GetObject("Verb_16_Cut", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_Decrement {
            get {
                object obj = ResourceManager.GetObject("Verb_16_Decrement", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_Delete {
            get {
                object obj = ResourceManager.GetObject("Verb_16_Delete", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_Down {
            get {
                object obj = ResourceManager.GetObject("Verb_16_Down", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_EditPaper {
            get {
                object obj = ResourceManager.GetObject("Verb_16_EditPaper", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_EqualiseHeight {
            get {
                object obj = ResourceManager.GetObject("Verb_16_EqualiseHeight", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_EqualiseWidth {
            get {
                object obj = ResourceManager.GetObject("Verb_16_EqualiseWidth", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        /// The Export entries in this run are ExportEMF, ExportJPEG, ExportPageAsDocument and
        /// ExportPNG. The property type says nothing about what the stored image depicts; each
        /// returns whatever Bitmap sits under its key.
        /// </summary>
        internal static global::System.Drawing.Bitmap Verb_16_ExportEMF {
            get {
                object obj = ResourceManager.GetObject("Verb_16_ExportEMF", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_ExportJPEG {
            get {
                object obj = ResourceManager.GetObject("Verb_16_ExportJPEG", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_ExportPageAsDocument {
            get {
                object obj = ResourceManager.GetObject("Verb_16_ExportPageAsDocument", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_ExportPNG {
            get {
                object obj = ResourceManager.GetObject("Verb_16_ExportPNG", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        /// Verb_16_FlipHorizontal and Verb_16_FlipVertical are separate entries. Neither is built
        /// by transforming the other, so both images must exist in the resources for both
        /// properties to return non-null.
        /// </summary>
        internal static global::System.Drawing.Bitmap Verb_16_FlipHorizontal {
            get {
                object obj = ResourceManager.GetObject("Verb_16_FlipHorizontal", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_FlipVertical {
            get {
                object obj = ResourceManager.GetObject("Verb_16_FlipVertical", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_FullScreen {
            get {
                object obj = ResourceManager.GetObject("Verb_16_FullScreen", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_Group {
            get {
                object obj = ResourceManager.GetObject("Verb_16_Group", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_ImportImage {
            get {
                object obj = ResourceManager.GetObject("Verb_16_ImportImage", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_ImportImageLibrary {
            get {
                object obj = ResourceManager.GetObject("Verb_16_ImportImageLibrary", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_Increment {
            get {
                object obj = ResourceManager.GetObject("Verb_16_Increment", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        /// Verb_16_Jump0 through Verb_16_Jump7 are eight separate properties with eight separate
        /// keys. The digit is part of each literal, so reading Verb_16_Jump3, for example, looks up
        /// exactly "Verb_16_Jump3". Nothing here selects among these properties by a number.
        /// </summary>
        internal static global::System.Drawing.Bitmap Verb_16_Jump0 {
            get {
                object obj = ResourceManager.GetObject("Verb_16_Jump0", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_Jump1 {
            get {
                object obj = ResourceManager.GetObject("Verb_16_Jump1", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_Jump2 {
            get {
                object obj = ResourceManager.GetObject("Verb_16_Jump2", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_Jump3 {
            get {
                object obj = ResourceManager.GetObject("Verb_16_Jump3", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_Jump4 {
            get {
                object obj = ResourceManager.GetObject("Verb_16_Jump4", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_Jump5 {
            get {
                object obj = ResourceManager.GetObject("Verb_16_Jump5", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_Jump6 {
            get {
                object obj = ResourceManager.GetObject("Verb_16_Jump6", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_Jump7 {
            get {
                object obj = ResourceManager.GetObject("Verb_16_Jump7", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        /// Verb_16_Left, and Verb_16_Right and Verb_16_Up further down, follow the same pattern as
        /// Verb_16_Down above. Each direction is its own key rather than one image turned at run
        /// time.
        /// </summary>
        internal static global::System.Drawing.Bitmap Verb_16_Left {
            get {
                object obj = ResourceManager.GetObject("Verb_16_Left", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_Merge {
            get {
                object obj = ResourceManager.GetObject("Verb_16_Merge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        /// The three Mouse…Step entries, Large, Medium and Small, appear in that order only because
        /// of alphabetical sorting, not because of their meaning.
        /// </summary>
        internal static global::System.Drawing.Bitmap Verb_16_MouseLargeStep {
            get {
                object obj = ResourceManager.GetObject("Verb_16_MouseLargeStep", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_MouseMediumStep {
            get {
                object obj = ResourceManager.GetObject("Verb_16_MouseMediumStep", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_MouseSmallStep {
            get {
                object obj = ResourceManager.GetObject("Verb_16_MouseSmallStep", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_NewDocument {
            get {
                object obj = ResourceManager.GetObject("Verb_16_NewDocument", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_Open {
            get {
                object obj = ResourceManager.GetObject("Verb_16_Open", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        /// The Page… entries are also sorted as strings: PageClear, PageDelete and PageDuplicate
        /// come first, and then the grid and move entries follow.
        /// </summary>
        internal static global::System.Drawing.Bitmap Verb_16_PageClear {
            get {
                object obj = ResourceManager.GetObject("Verb_16_PageClear", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_PageDelete {
            get {
                object obj = ResourceManager.GetObject("Verb_16_PageDelete", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_PageDuplicate {
            get {
                object obj = ResourceManager.GetObject("Verb_16_PageDuplicate", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        /// PageGrid10 is listed before PageGrid5 because the names are compared character by
        /// character, and '1' sorts before '5'. The numbers in these names are not compared as
        /// numbers anywhere in this class.
        /// </summary>
        internal static global::System.Drawing.Bitmap Verb_16_PageGrid10 {
            get {
                object obj = ResourceManager.GetObject("Verb_16_PageGrid10", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_PageGrid5 {
            get {
                object obj = ResourceManager.GetObject("Verb_16_PageGrid5", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_PageInsertAfter {
            get {
                object obj = ResourceManager.GetObject("Verb_16_PageInsertAfter", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_PageInsertBefore {
            get {
                object obj = ResourceManager.GetObject("Verb_16_PageInsertBefore", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_PageMoveDown {
            get {
                object obj = ResourceManager.GetObject("Verb_16_PageMoveDown", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_PageMoveUp {
            get {
                object obj = ResourceManager.GetObject("Verb_16_PageMoveUp", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        /// Verb_16_PageNext and Verb_16_PagePrevious look up separate keys, so the two images are
        /// independent; a missing entry for one gives null only for that property.
        /// </summary>
        internal static global::System.Drawing.Bitmap Verb_16_PageNext {
            get {
                object obj = ResourceManager.GetObject("Verb_16_PageNext", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_PagePrevious {
            get {
                object obj = ResourceManager.GetObject("Verb_16_PagePrevious", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_PageSize {
            get {
                object obj = ResourceManager.GetObject("Verb_16_PageSize", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_Paste {
            get {
                object obj = ResourceManager.GetObject("Verb_16_Paste", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        /// The three Print entries, Print, PrintDirectly and PrintPreview, are each fetched on
        /// their own. A missing PrintPreview entry gives null for that property only and does not
        /// affect the other two.
        /// </summary>
        internal static global::System.Drawing.Bitmap Verb_16_Print {
            get {
                object obj = ResourceManager.GetObject("Verb_16_Print", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_PrintDirectly {
            get {
                object obj = ResourceManager.GetObject("Verb_16_PrintDirectly", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_PrintPreview {
            get {
                object obj = ResourceManager.GetObject("Verb_16_PrintPreview", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_Right {
            get {
                object obj = ResourceManager.GetObject("Verb_16_Right", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_RotateLeft {
            get {
                object obj = ResourceManager.GetObject("Verb_16_RotateLeft", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_RotateRight {
            get {
                object obj = ResourceManager.GetObject("Verb_16_RotateRight", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        /// The RotateView… entries, Left, Reset and Right, are distinct from RotateLeft and
        /// RotateRight just above. They use different keys, so replacing one group's images leaves
        /// the other group unchanged.
        /// </summary>
        internal static global::System.Drawing.Bitmap Verb_16_RotateViewLeft {
            get {
                object obj = ResourceManager.GetObject("Verb_16_RotateViewLeft", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_RotateViewReset {
            get {
                object obj = ResourceManager.GetObject("Verb_16_RotateViewReset", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_RotateViewRight {
            get {
                object obj = ResourceManager.GetObject("Verb_16_RotateViewRight", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        /// Save, SaveAs and SaveAsWorksheet are ordered by prefix, so the shorter name always sorts
        /// before the longer one that extends it.
        /// </summary>
        internal static global::System.Drawing.Bitmap Verb_16_Save {
            get {
                object obj = ResourceManager.GetObject("Verb_16_Save", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_SaveAs {
            get {
                object obj = ResourceManager.GetObject("Verb_16_SaveAs", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_SaveAsWorksheet {
            get {
                object obj = ResourceManager.GetObject("Verb_16_SaveAsWorksheet", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        /// The Select… entries run All, Next, None, Previous and Table. Each is a stand-alone
        /// getter with no shared cache between them.
        /// </summary>
        internal static global::System.Drawing.Bitmap Verb_16_SelectAll {
            get {
                object obj = ResourceManager.GetObject("Verb_16_SelectAll", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_SelectNext {
            get {
                object obj = ResourceManager.GetObject("Verb_16_SelectNext", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_SelectNone {
            get {
                object obj = ResourceManager.GetObject("Verb_16_SelectNone", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_SelectPrevious {
            get {
                object obj = ResourceManager.GetObject("Verb_16_SelectPrevious", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_SelectTable {
            get {
                object obj = ResourceManager.GetObject("Verb_16_SelectTable", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_SendBack {
            get {
                object obj = ResourceManager.GetObject("Verb_16_SendBack", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_SpreadHorizontal {
            get {
                object obj = ResourceManager.GetObject("Verb_16_SpreadHorizontal", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_SpreadVertical {
            get {
                object obj = ResourceManager.GetObject("Verb_16_SpreadVertical", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_Stack {
            get {
                object obj = ResourceManager.GetObject("Verb_16_Stack", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_Start {
            get {
                object obj = ResourceManager.GetObject("Verb_16_Start", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_SyncCursor {
            get {
                object obj = ResourceManager.GetObject("Verb_16_SyncCursor", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_TextLarger {
            get {
                object obj = ResourceManager.GetObject("Verb_16_TextLarger", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_TextSmaller {
            get {
                object obj = ResourceManager.GetObject("Verb_16_TextSmaller", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        /// The Tidy… entries, Angle, Grid and Shape, like all the properties here, return null
        /// rather than throwing when their key is missing from every culture's resources.
        /// </summary>
        internal static global::System.Drawing.Bitmap Verb_16_TidyAngle {
            get {
                object obj = ResourceManager.GetObject("Verb_16_TidyAngle", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_TidyGrid {
            get {
                object obj = ResourceManager.GetObject("Verb_16_TidyGrid", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_TidyShape {
            get {
                object obj = ResourceManager.GetObject("Verb_16_TidyShape", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_Ungroup {
            get {
                object obj = ResourceManager.GetObject("Verb_16_Ungroup", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_Up {
            get {
                object obj = ResourceManager.GetObject("Verb_16_Up", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        /// Verb_16_UserTeacher and Verb_16_UserUser are each looked up by their full literal name,
        /// with no shared prefix handling, so each needs its own resource entry.
        /// </summary>
        internal static global::System.Drawing.Bitmap Verb_16_UserTeacher {
            get {
                object obj = ResourceManager.GetObject("Verb_16_UserTeacher", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_UserUser {
            get {
                object obj = ResourceManager.GetObject("Verb_16_UserUser", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_Zoom100 {
            get {
                object obj = ResourceManager.GetObject("Verb_16_Zoom100", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_ZoomIn {
            get {
                object obj = ResourceManager.GetObject("Verb_16_ZoomIn", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_ZoomOut {
            get {
                object obj = ResourceManager.GetObject("Verb_16_ZoomOut", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_16_ZoomPage {
            get {
                object obj = ResourceManager.GetObject("Verb_16_ZoomPage", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        /// Last of the Verb_16_ properties. The Verb_24_ run follows because "24" sorts after "16".
        /// </summary>
        internal static global::System.Drawing.Bitmap Verb_16_ZoomWidth {
            get {
                object obj = ResourceManager.GetObject("Verb_16_ZoomWidth", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        /// Start of the Verb_24_ properties, with the same getter shape. Many of their suffixes,
        /// such as AlignBottom here, also appear in the Verb_16_ run, but each name is a separate
        /// key, so the two images can differ freely.
        /// </summary>
        internal static global::System.Drawing.Bitmap Verb_24_AlignBottom {
            get {
                object obj = ResourceManager.GetObject("Verb_24_AlignBottom", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_24_AlignCentre {
            get {
                object obj = ResourceManager.GetObject("Verb_24_AlignCentre", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_24_AlignLeft {
            get {
                object obj = ResourceManager.GetObject("Verb_24_AlignLeft", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_24_AlignMiddle {
            get {
                object obj = ResourceManager.GetObject("Verb_24_AlignMiddle", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_24_AlignRight {
            get {
                object obj = ResourceManager.GetObject("Verb_24_AlignRight", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_24_AlignTop {
            get {
                object obj = ResourceManager.GetObject("Verb_24_AlignTop", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_24_BringFront {
            get {
                object obj = ResourceManager.GetObject("Verb_24_BringFront", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_24_Cancel {
            get {
                object obj = ResourceManager.GetObject("Verb_24_Cancel", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_24_Choose {
            get {
                object obj = ResourceManager.GetObject("Verb_24_Choose", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_24_Complete {
            get {
                object obj = ResourceManager.GetObject("Verb_24_Complete", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_24_ConfigDocument {
            get {
                object obj = ResourceManager.GetObject("Verb_24_ConfigDocument", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_24_Copy {
            get {
                object obj = ResourceManager.GetObject("Verb_24_Copy", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_24_Cut {
            get {
                object obj = ResourceManager.GetObject("Verb_24_Cut", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        /// Verb_24_DecomposePDFObject has no property with the same suffix among the Verb_16_ or
        /// Verb_128_ properties listed above. Reading it makes a lookup under this key alone.
        /// </summary>
        internal static global::System.Drawing.Bitmap Verb_24_DecomposePDFObject {
            get {
                object obj = ResourceManager.GetObject("Verb_24_DecomposePDFObject", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_24_Decrement {
            get {
                object obj = ResourceManager.GetObject("Verb_24_Decrement", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_24_Delete {
            get {
                object obj = ResourceManager.GetObject("Verb_24_Delete", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_24_Down {
            get {
                object obj = ResourceManager.GetObject("Verb_24_Down", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_24_EditPaper {
            get {
                object obj = ResourceManager.GetObject("Verb_24_EditPaper", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_24_EqualiseHeight {
            get {
                object obj = ResourceManager.GetObject("Verb_24_EqualiseHeight", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_24_EqualiseWidth {
            get {
                object obj = ResourceManager.GetObject("Verb_24_EqualiseWidth", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        /// From here the Verb_24_ run continues with Equation… entries, none of which has a
        /// counterpart among the Verb_16_ or Verb_128_ properties listed above. They are still
        /// sorted alphabetically; for example, EquationBracket comes before EquationCircumflex.
        /// </summary>
        internal static global::System.Drawing.Bitmap Verb_24_EquationBracket {
            get {
                object obj = ResourceManager.GetObject("Verb_24_EquationBracket", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_24_EquationCircumflex {
            get {
                object obj = ResourceManager.GetObject("Verb_24_EquationCircumflex", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        /// The three EquationClosed… entries, Line, Surface and Volume, are ordered by the word
        /// that follows "Closed". Each is its own resource lookup.
        /// </summary>
        internal static global::System.Drawing.Bitmap Verb_24_EquationClosedLineIntegral {
            get {
                object obj = ResourceManager.GetObject("Verb_24_EquationClosedLineIntegral", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_24_EquationClosedSurfaceIntegral {
            get {
                object obj = ResourceManager.GetObject("Verb_24_EquationClosedSurfaceIntegral", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_24_EquationClosedVolumeIntegral {
            get {
                object obj = ResourceManager.GetObject("Verb_24_EquationClosedVolumeIntegral", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_24_EquationCurlyBracket {
            get {
                object obj = ResourceManager.GetObject("Verb_24_EquationCurlyBracket", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        /// EquationDivide is listed before EquationDivideInline because a name that is a prefix of
        /// another sorts first.
        /// </summary>
        internal static global::System.Drawing.Bitmap Verb_24_EquationDivide {
            get {
                object obj = ResourceManager.GetObject("Verb_24_EquationDivide", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_24_EquationDivideInline {
            get {
                object obj = ResourceManager.GetObject("Verb_24_EquationDivideInline", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_24_EquationDoubleIntegral {
            get {
                object obj = ResourceManager.GetObject("Verb_24_EquationDoubleIntegral", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_24_EquationFunctionIntervals {
            get {
                object obj = ResourceManager.GetObject("Verb_24_EquationFunctionIntervals", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_24_EquationIntegral {
            get {
                object obj = ResourceManager.GetObject("Verb_24_EquationIntegral", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Verb_24_EquationLimit {
            get {
                object obj = ResourceManager.GetObject("Verb_24_EquationLimit", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        /// Verb_24_EquationLog is the last property in this class body. Like every getter before
        /// it, it returns null when the key is absent, throws InvalidCastException if the stored
        /// object is not a Bitmap, and throws MissingManifestResourceException if no resource set
        /// can be found.
        /// </summary>
        internal static global::System.Drawing.Bitmap Verb_24_EquationLog {
            get {
                object obj = ResourceManager.GetObject("Verb_24_EquationLog", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
    }
}
