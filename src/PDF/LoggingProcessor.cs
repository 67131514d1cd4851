/*
 * Adds debug logging and file dumps to the PDF graphics processor, then delegates every operation
 * to the base Processor. A nested processor takes its settings and a file-name prefix from the
 * processor that encloses it, and the prefix is built from the form name that the enclosing
 * processor is running. The constructor then switches off the settings that SetNoLogging covers,
 * so those dumps happen only if the flags are set again later. Indentation is kept on the Root
 * processor, so nested processors share one indent level.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Splash.PDF
{
    /// <summary>
    /// An object that can execute PDF graphics operations
    /// </summary>
    public abstract class LoggingProcessor : Processor
    {
        /// <summary>
        /// Indentation for log output. Only the Root instance's value is changed: q/Q change it by
        /// 4 and form operations change it by 2.
        /// </summary>
        internal int Indent;
        protected static int MaskIndex;
        /// <summary>
        /// Static, so page file numbering runs across every instance in the process rather than per
        /// document.
        /// </summary>
        protected static int PageIndex;

        internal const string ImageFolder = @"d:\temp\PDFImages";

        /// <summary>
        /// Create a processor, inheriting the logging settings of an enclosing processor if there is one.
        /// </summary>
        /// <param name="outputMatrix"></param>
        /// <param name="bbox"></param>
        /// <param name="outer"></param>
        protected LoggingProcessor(Matrix outputMatrix, RectangleF bbox, LoggingProcessor outer = null) : base(outputMatrix, bbox, outer)
        {

            if (outer != null) {
                // The prefix chains the form names of enclosing processors. For example, a root
                // with prefix "" running form "Fm1" gives a child the prefix "Fm1_". A null
                // m_CurrentFormName adds nothing, because interpolating null yields an empty
                // string.
                m_FormPrefix = $"{outer.m_FormPrefix}{outer.m_CurrentFormName}_".ReplaceCharacters(Path.GetInvalidFileNameChars(), '-');
                LogOperations = outer.LogOperations;
                SaveImages = outer.SaveImages;
                SaveRaw = outer.SaveRaw;
                LogForm = outer.LogForm;
                LogGState = outer.LogGState;
                LogRenderCoords = outer.LogRenderCoords;
                LogProcCoords = outer.LogProcCoords;
                LogManualRender = outer.LogManualRender;
            } else {
                m_FormPrefix = "";
                LogOperations = false;
                SaveImages = false;
                SaveRaw = false;
                LogForm = false;
                LogGState = false;
                LogRenderCoords = false;
                LogProcCoords = false;
                LogManualRender = false;
            }

            //This overrides everything above!!!
            SetNoLogging();
        }


        /// <summary>
        /// Indent the next lines output
        /// </summary>
        [Conditional("DEBUG")]
        protected void DoIndent()
        {
        }

        /// <summary>
        /// Calls to this method are left out of builds that do not define DEBUG.
        /// </summary>
        [Conditional("DEBUG")]
        public static void ClearLogFolder()
        {
        }

        /// <summary>
        /// Set logging state to off
        /// </summary>
        public void SetNoLogging()
        {
            // This chained assignment clears seven flags, all except LogProcCoords.
            LogManualRender =
            LogOperations =
            SaveImages =
            SaveRaw =
            LogForm =
            LogGState =
            LogRenderCoords = false;
        }

        /// <summary>
        /// Calls to this method, including evaluation of the output argument, are left out unless
        /// DEBUG is defined.
        /// </summary>
        [Conditional("DEBUG")]
        protected void LogLineIf(bool condition, string output)
        {
        }

        [Conditional("DEBUG")]
        protected void SaveImage(string file, Bitmap image, ImageFormat format)
        {
            file = Path.Combine(ImageFolder, file);
            // The first save of a given name wins, and later saves under the same name are
            // skipped.
            if (File.Exists(file))
                return;

            // Any exception from writing is caught and ignored, so a failed save never reaches the
            // rendering caller. A null image leaves a ".txt" note beside the intended path
            // instead.
            try {
                if (image != null)
                    image.Save(file, format);
                else
                    File.WriteAllText(file + ".txt", "Image is null");
            } catch (Exception) {
            }
        }



        /// <summary>
        /// To handle SaveRaw flag for Root elements
        /// </summary>
        /// <param name="PDF">The contents of the PDF page or form</param>
        protected internal override void InitialiseFromPDF(Graphics.IGraphicsStreamContainer PDF)
        {
            // Only the top-level processor dumps page content, as page0.txt, page1.txt and so on.
            // The index is read before it is incremented. Nested form processors dump their bytes
            // in DoFormOperation instead.
            if (Root == this)
                if (SaveRaw)
                    File.WriteAllBytes(Path.Combine(ImageFolder, "page" + PageIndex++ + ".txt"), PDF.GetByteContents());
            base.InitialiseFromPDF(PDF);
        }


        /// <summary>
        /// Output the matrices for this page
        /// </summary>
        public string MatrixInfo
        {
            // PreScale shows as NaN when there is no current graphics state.
            get { return string.Format("ROM={0}, GOM={1}, PreScale={2}", RenderOutputMatrix.ToStringUseful(), GraphicsOutputMatrix.ToStringUseful(), CurrentState?.PreScale ?? float.NaN);}
        }



        public override void ExecuteOperation(Graphics.GfxOperation op)
        {
            // The base class executes the operation first, so the state read below, such as the
            // current font, already reflects this operator.
            base.ExecuteOperation(op);

            if (LogGState && op.Operator.Code == Graphics.GfxOperator.Codes.gs_StateDictionary) {
                var state = op.GetNameParameter(0);
                // Resolves the gs operand by name in the ExtGState table of the current resources.
                var gState = Resources.LookUpResourceName(ResourceDictionary.LookupTypes.ExtGState, state).Actualise<Graphics.ExtGState>("ExtGState");
            }

            if (LogOperations) {
                switch (op.Operator.Code) {
                    case Graphics.GfxOperator.Codes.q_PushState:
                        (Root as LoggingProcessor).Indent += 4;
                        break;
                    case Graphics.GfxOperator.Codes.Q_PullState:
                        (Root as LoggingProcessor).Indent -= 4;
                        break;
                    case Graphics.GfxOperator.Codes.cm_AppendCTM:
                        break;
                    case Graphics.GfxOperator.Codes.Tj_ShowString: {
                            string byte_string = op.Parameters[0].ToString();
                            string unicode = CurrentState.TextFont.ToUnicode(byte_string);
                        }
                        break;
                    case Graphics.GfxOperator.Codes.TJ_ShowStringWithPositioning: {
                            string result = "";
                            PDFArray parameter = (PDFArray)op.Parameters[0].Actualise();
                            foreach (var element in parameter) {
                                if (element is PDFString) {
                                    // Each string element is mapped through the current font's
                                    // ToUnicode.
                                    result += CurrentState.TextFont.ToUnicode(((PDFString)element).Content);
                                } else {
                                    // A number element adds a tab only below -800. For example,
                                    // -1000 adds one, while -500 or any positive adjustment adds
                                    // nothing.
                                    if (element.ReadNumber() < -800)
                                        result += "\t";
                                }
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Split this method off so as to facilitate over-rides
        /// </summary>
        /// <param name="name"></param>
        protected override void DoObjectOperation(string name)
        {
            var resource = ResourceDictionary.LookupTypes.XObject.ToString();
            // The XObject table is looked up by the enum's name. The explicit casts throw if the
            // entry is not a dictionary or the named item is not an ObjectReference, and that
            // happens before the base operation runs.
            var table = (PDFDictionary)Resources.Contents[resource].Actualise();                
            var tableItem = (ObjectReference)table[name];

            base.DoObjectOperation(name);
        }



        /// <summary>
        /// Extend the Logging in Loading/Unloading forms
        /// </summary>
        /// <param name="form"></param>
        /// <param name="name"></param>
        internal override Processor DoFormOperation(Graphics.FormObject form, string name)
        {
            // The name stays set while the base runs. A LoggingProcessor constructed with this one
            // as outer builds its file prefix from it, and it is reset to "" afterwards.
            m_CurrentFormName = name;

            if (LogForm) { 
                ((LoggingProcessor)Root).Indent += 2;
            }

            if (SaveRaw) {
                // Invalid file-name characters become '-', so for example a form "Fm/1" under
                // prefix "" is written as "Fm-1.txt".
                File.WriteAllBytes(Path.Combine(ImageFolder, m_FormPrefix + name.ReplaceCharacters(Path.GetInvalidFileNameChars(), '-') + ".txt"), form.GetByteContents());
            }


            var result = base.DoFormOperation(form, name);

            // This undoes the +2 from before the base call, so the Root's indent is restored once
            // the form has finished.
            if (LogForm)
                ((LoggingProcessor)Root).Indent -= 2;

            m_CurrentFormName = "";
            return result;
        }

        /// <summary>
        /// Holds null until the first form operation, and "" between form operations.
        /// </summary>
        protected string m_CurrentFormName;

        protected override void DoImageOperation(ImageObject stream, string name, bool suppressErrors)
        {
            string format;
            ImageFormat iformat;

            base.DoImageOperation(stream, name, suppressErrors);

            if (!SaveImages)
                return;

            // Only the first Filter entry, after PromoteToArray, is compared. A missing Filter
            // gives null through the ?. chain and skips this branch. JPEG data is written
            // undecoded from FileData.
            if (stream["Filter"]?.PromoteToArray()?.Contents[0]?.ToString() == "DCTDecode") {
                File.WriteAllBytes(Path.Combine(ImageFolder, m_FormPrefix + name + "_raw.jpeg"), stream.FileData);
                return;
            }

            // Decoded bitmaps are looked up in the Root's cache, which is shared by nested
            // processors. PNG is chosen, except BMP for 8-bit indexed bitmaps.
            if (((LoggingProcessor)Root).ImageCache.ContainsKey(stream)) {
                format = ".png";
                iformat = ImageFormat.Png;
                var image = (Bitmap)((LoggingProcessor)Root).ImageCache[stream];
                if (image.PixelFormat == PixelFormat.Format8bppIndexed) {  // This is possibly a mask
                    format = ".bmp";
                    iformat = ImageFormat.Bmp;
                }
            }
        }

        /// <summary>
        /// Prefix for every dump file this processor writes. It is "" for a root processor.
        /// </summary>
        string m_FormPrefix;

        /// <summary>
        /// Log all operations
        /// </summary>
        protected internal bool LogOperations;
        /// <summary>
        /// Save all images to ImageFolder
        /// </summary>
        protected internal bool SaveImages;
        /// <summary>
        /// Save all form/page data as a file to ImageFolder
        /// </summary>
        protected internal bool SaveRaw;
        /// <summary>
        /// Log the loading and unloading of forms
        /// </summary>
        protected internal bool LogForm;
        /// <summary>
        /// Log ExtGState as a dictionary
        /// </summary>
        protected internal bool LogGState;
        /// <summary>
        /// Log the rendering coordinates
        /// </summary>
        protected internal bool LogRenderCoords;
        /// <summary>
        /// Log processing related coordinates
        /// </summary>
        protected internal bool LogProcCoords;

        /// <summary>
        /// Do Manual Render logging
        /// </summary>
        protected internal bool LogManualRender;

    }
}
