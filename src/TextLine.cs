using System.Collections.Generic;
using System.Drawing;

namespace Splash
{
    /// <summary>
    /// Text typed on the page: one or more lines starting at an origin (the top left of the text).  The text is rich (see
    /// RichTextEngine): text imported from PDF keeps the style of each run
    /// </summary>
    public class TextLine : Shape
    {
        protected PointF m_Origin;
        /// <summary>The width within which the lines are aligned; 0 if the text is as wide as its longest line</summary>
        protected float m_Width;

        public TextLine()
        { }

        /// <param name="fromPDF">True if the text is built from PDF text (see SplashificationTextProcessor)</param>
        public TextLine(PointF origin, bool fromPDF)
        {
            m_Origin = origin;
            if (fromPDF)
                Text = new PDF.RichTextEngineWithPDF(this);
            else
                CreateText();
        }

        public override Shapes ShapeCode => Shapes.TextLine;

        public override LabelModes LabelMode => LabelModes.Always;

        public override AllowedActions Allows => (base.Allows & ~(AllowedActions.TransformRotate | AllowedActions.TransformScale | AllowedActions.TransformLinearStretch | AllowedActions.Flip | AllowedActions.Merge | AllowedActions.LabelText)) | AllowedActions.Typing;

        public override GeneralFlags Flags => GeneralFlags.IgnoreDegenerateWhenCreating | GeneralFlags.NoIntersections | GeneralFlags.DisallowResetToolAfterCreation;

        public override bool Degenerate => string.IsNullOrEmpty(LabelText);

        public override void CreateText()
        {
            if (Text == null)
                Text = new RichTextEngine(this);
        }

        public float TextWidth => m_Width;

        /// <summary>Sets the width within which the lines are aligned (0 for the width of the text)</summary>
        public void SetTextWidth(float width)
        {
            m_Width = width;
            ClearTextCache();
        }

        /// <summary>Widens the text if needed so that it reaches the point</summary>
        public void IncludePoint(PointF point)
        {
            if (point.X - m_Origin.X > m_Width)
                SetTextWidth(point.X - m_Origin.X);
        }

        public override float TextAllowedWidth => m_Width;

        protected override void SetTextTransforms()
        {
            SetTextTransforms(m_Origin, 0, new SizeF(m_Width, 0));
        }

        #region Verbs
        public override VerbResult Start(ClickPosition position)
        {
            m_Origin = position.Snapped;
            CreateText();
            CaretGain();
            return VerbResult.Completed;
        }

        public override VerbResult CompleteRetrospective() => Degenerate ? VerbResult.Destroyed : VerbResult.Completed;

        /// <summary>Clicking on the text with the text tool puts the caret where it was clicked</summary>
        public override VerbResult ClickExisting(ClickPosition position)
        {
            if (IsProtected(ProtectOptions.Text))
                return VerbResult.Unexpected;
            CaretGain();
            Text.CheckLayout();
            TextLocation location = Text.LocationFromPoint(PageToText(position.Exact));
            if (location.IsValid)
                SetCaretLocation(location, true);
            return VerbResult.Unchanged;
        }

        /// <summary>Text left empty when the caret leaves it is deleted</summary>
        public override void CaretLose(bool doGlobalNotify = true)
        {
            if (CaretShape != this)
                return;
            base.CaretLose(doGlobalNotify);
            Page page = Parent as Page;
            if (Degenerate && page != null && Status == StatusValues.Complete)
            {
                Transaction transaction = new Transaction();
                page.Delete(this, transaction);
                Globals.Root.StoreNewTransaction(transaction);
            }
        }

        public override List<Prompt> GetPrompts()
        {
            List<Prompt> prompts = new List<Prompt>();
            if (HasCaret)
                prompts.Add(new Prompt(ShapeVerbs.Type, "TextLine_Type"));
            else
                prompts.Add(new Prompt(ShapeVerbs.Choose, "TextLine_Start"));
            return prompts;
        }
        #endregion

        #region Geometry and drawing
        protected override RectangleF CalculateBounds() => CalculateTextBounds(true);

        public override bool HitTestDetailed(PointF click, float scale, bool treatAsFilled)
        {
            RectangleF bounds = Bounds;
            bounds.Inflate(1 / scale, 1 / scale);
            return bounds.Contains(click);
        }

        public override void ApplyTransformation(Transformation transformation)
        {
            base.ApplyTransformation(transformation);
            transformation.TransformPoint(ref m_Origin);
            ClearTextCache();
        }

        public override void EditorModified()
        {
            base.EditorModified();
            ClearTextCache();
        }

        protected override void PrepareDraw(DrawResources resources)
        {
            DefaultPrepareDrawForText(resources);
        }

        protected override void InternalDraw(Canvas gr, DrawResources resources)
        {
            if (resources.MainPen != null)
                gr.Rectangle(Bounds, resources.MainPen);
        }

        /// <summary>The style is also set in any runs of the text which have their own style</summary>
        public override void SetStyleParameter(Parameters parameter, int newValue, StyleBase.Reason reason)
        {
            base.SetStyleParameter(parameter, newValue, reason);
            if (StyleObjectForParameter(parameter) == TextStyle)
                foreach (TextStyleC style in Text?.GetAllUsedTextStyles() ?? new TextStyleC[0])
                    if (style != TextStyle)
                        style.SetParameterValue(newValue, parameter, reason);
            ClearTextCache();
        }
        #endregion

        #region Data
        public override void Load(DataReader reader)
        {
            base.Load(reader);
            m_Origin = reader.ReadPointF();
            m_Width = reader.ReadSingle();
            ClearTextCache();
        }

        public override void Save(DataWriter writer)
        {
            base.Save(writer);
            writer.Write(m_Origin);
            writer.Write(m_Width);
        }

        public override void CopyFrom(Datum other, CopyDepth depth, Mapping mapID)
        {
            base.CopyFrom(other, depth, mapID);
            TextLine line = (TextLine)other;
            m_Origin = line.m_Origin;
            m_Width = line.m_Width;
            ClearTextCache();
        }
        #endregion
    }
}
