using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using Splash.Functions;

namespace Splash
{
    public abstract partial class Shape
    {
        #region Label and text
        /// <summary>The text of the label (or of the shape itself for text shapes using SimpleTextEngine); null if there is none</summary>
        protected string m_Label;

        private TextStyleC m_TextStyle;

        /// <summary>The style of the text of the shape (created with the default values when first needed)</summary>
        public TextStyleC TextStyle
        {
            get
            {
                if (m_TextStyle == null)
                    m_TextStyle = new TextStyleC();
                return m_TextStyle;
            }
            set { m_TextStyle = value; }
        }

        /// <summary>Lays out and edits the text of the shape; null until CreateText is called</summary>
        public TextEngine Text { get; protected set; }

        /// <summary>Transforms from the coordinates in which the text is laid out to the page, and back; see SetTextTransforms</summary>
        protected Matrix m_TextToPageTransform = new Matrix();
        protected Matrix m_PageToTextTransform = new Matrix();

        /// <summary>The area (text coordinates, from the origin) in which the text is laid out; the height is 0 for text along a line</summary>
        protected SizeF m_TextArea;

        /// <summary>The width within which the text is wrapped (0 or less: not wrapped)</summary>
        public virtual float TextAllowedWidth => m_TextArea.Width;

        /// <summary>The text of the shape (null if it has none)</summary>
        public virtual string LabelText
        {
            get { return Text != null ? Text.GetText() : m_Label; }
            set
            {
                CreateText();
                if (Text != null)
                    Text.SetText(value);
                else
                    m_Label = value;
                DiscardBounds();
            }
        }

        /// <summary>True if the shape has text (if requireContent, only if the text is not empty)</summary>
        public bool HasText(bool requireContent = false)
        {
            string text = LabelText;
            return requireContent ? !string.IsNullOrEmpty(text) : text != null;
        }

        /// <summary>True if the user can type an answer into this shape (in a worksheet with typed answers)</summary>
        public virtual bool SuitableForTypedAnswer => SupportsTextLabel;

        /// <summary>The colour of text when the style gives none: the text colour chosen in the palettes, else black</summary>
        public Color GetDefaultTextColour()
        {
            Color colour = ((TextStyleC)Globals.StyleParameterDefaultObject(Parameters.TextColour)).Colour;
            return colour.A == 0 ? Color.Black : colour;
        }

        /// <summary>Creates the text engine if there is none</summary>
        public virtual void CreateText()
        {
            if (Text == null)
                Text = new SimpleTextEngine(this);
        }

        /// <summary>True if the user can add a label to the shape</summary>
        public virtual bool SupportsTextLabel
        {
            get
            {
                if ((Allows & AllowedActions.LabelText) == 0)
                    return false;
                return LabelMode == LabelModes.Allowed || LabelMode == LabelModes.Always || LabelMode == LabelModes.IntrinsicTextPlusLabel;
            }
        }

        /// <summary>Adds a label (if there is none, in the given style or else that chosen in the palettes) and puts the caret in it; returns the shape with the caret</summary>
        public virtual Shape CreateLabel(TextStyleC currentTextStyle = null)
        {
            if (m_Label == null)
            {
                m_Label = "";
                TextStyle.CopyFrom(currentTextStyle ?? (TextStyleC)Globals.StyleParameterDefaultObject(Parameters.TextColour));
                if (LabelPosition == LabelPositions.Line)
                {
                    TextStyle.Alignment = StringAlignment.Center;
                    TextStyle.VerticalAlignment = StringAlignment.Far;
                }
            }
            CreateText();
            ClearTextCache();
            CaretGain();
            return this;
        }

        /// <summary>Discards the layout of the text (and if discardFont the font) so that it is recalculated when next needed</summary>
        public void ClearTextCache(bool discardFont = false)
        {
            Text?.ClearFormatInfo();
            if (discardFont)
                (Text as SimpleTextEngine)?.DiscardFont();
            DiscardBounds();
        }

        /// <summary>The area of the page covered by the text (if minimumSize, an empty text still has the size of the caret)</summary>
        public RectangleF CalculateTextBounds(bool minimumSize)
        {
            if (Text == null || LabelText == null && !minimumSize)
                return RectangleF.Empty;
            Text.CheckLayout();
            RectangleF bounds = Geometry.UnionRectangles(Text.Fragments.Select(fragment => fragment.Bounds));
            if (bounds.IsEmpty && !minimumSize)
                return RectangleF.Empty;
            if (minimumSize && bounds.Width < 1)
                bounds.Width = 1;
            return Geometry.TransformRectangle(m_TextToPageTransform, bounds);
        }

        /// <summary>True if the point (data coordinates) is on the text</summary>
        public bool TextHitTest(PointF click)
        {
            if (Text == null || LabelText == null)
                return false;
            Text.CheckLayout();
            PointF point = PageToText(click);
            return Text.Fragments.Any(fragment =>
            {
                RectangleF bounds = fragment.Bounds;
                bounds.Inflate(0.5f, 0);
                return bounds.Contains(point);
            });
        }
        #endregion

        #region Text transforms
        /// <summary>Sets m_TextToPageTransform, m_PageToTextTransform and m_TextArea; by default the text is laid out within the shape</summary>
        protected virtual void SetTextTransforms()
        {
            RectangleF area = MinimalBounds;
            SetTextTransforms(area.Location, 0, area.Size);
        }

        /// <summary>Sets the transforms for text whose origin is at the point, turned by the angle (degrees)</summary>
        protected void SetTextTransforms(PointF origin, float angle, SizeF area)
        {
            Matrix toPage = new Matrix();
            toPage.Translate(origin.X, origin.Y);
            toPage.Rotate(angle);
            Matrix toText = toPage.Clone();
            toText.Invert();
            m_TextToPageTransform = toPage;
            m_PageToTextTransform = toText;
            m_TextArea = area;
        }

        /// <summary>Recalculates the text transforms from the current state of the shape</summary>
        internal void EnsureTextTransforms()
        {
            SetTextTransforms();
        }

        public PointF TextToPage(PointF point)
        {
            PointF[] points = { point };
            m_TextToPageTransform.TransformPoints(points);
            return points[0];
        }

        public RectangleF TextToPage(RectangleF rectangle) => Geometry.TransformRectangle(m_TextToPageTransform, rectangle);

        public PointF PageToText(PointF point)
        {
            PointF[] points = { point };
            m_PageToTextTransform.TransformPoints(points);
            return points[0];
        }
        #endregion

        #region Caret and selection
        /// <summary>The position of the caret (within CaretShape)</summary>
        public static TextLocation Caret = NoLocation(TextLocation.Purposes.Caret);
        /// <summary>The end of the selection away from the caret (invalid if nothing is selected)</summary>
        public static TextLocation SelectionLocation = NoLocation(TextLocation.Purposes.Selection);
        /// <summary>The start and end of the selected text</summary>
        public static readonly TextLocation[] SelectionRange = { NoLocation(TextLocation.Purposes.SelectionRange0), NoLocation(TextLocation.Purposes.SelectionRange1) };

        /// <summary>An invalid location, for the purpose</summary>
        private static TextLocation NoLocation(TextLocation.Purposes purpose) => new TextLocation() { Purpose = purpose };

        public bool HasCaret => CaretShape == this;

        public bool HasSelection => HasCaret && SelectionLocation.IsValid && SelectionLocation.Shape == this;

        /// <summary>Puts the caret in this shape, at the end of the text</summary>
        public virtual void CaretGain()
        {
            if (CaretShape == this)
                return;
            CaretShape?.CaretLose(false);
            CreateText();
            if (LabelText == null)
                m_Label = "";
            CaretShape = this;
            ClearSelection();
            SetCaretLocation(Text.LocationFromTotal(LabelText.Length, false), true);
            TextEngine.StartCaretTimer();
            Parent?.NotifyIndirectChange(this, ChangeAffects.RepaintNeeded | ChangeAffects.GrabSpots | ChangeAffects.UpdatePrompts);
            Globals.Notify(Globals.Notifications.CaretShapeChanged);
        }

        /// <summary>Removes the caret from this shape (if it has it)</summary>
        public virtual void CaretLose(bool doGlobalNotify = true)
        {
            if (CaretShape != this)
                return;
            ClearSelection(true);
            TextEngine.CaretInvalidate(Caret);
            CaretShape = null;
            Caret = NoLocation(TextLocation.Purposes.Caret);
            Parent?.NotifyIndirectChange(this, ChangeAffects.RepaintNeeded | ChangeAffects.GrabSpots | ChangeAffects.UpdatePrompts);
            if (doGlobalNotify)
                Globals.Notify(Globals.Notifications.CaretShapeChanged);
        }

        /// <summary>Removes the caret from whichever shape has it, without telling the shape</summary>
        public static void CaretDestroy()
        {
            Shape shape = CaretShape;
            TextEngine.CaretInvalidate(Caret);
            CaretShape = null;
            Caret = NoLocation(TextLocation.Purposes.Caret);
            SelectionLocation = NoLocation(TextLocation.Purposes.Selection);
            SelectionRange[0] = NoLocation(TextLocation.Purposes.SelectionRange0);
            SelectionRange[1] = NoLocation(TextLocation.Purposes.SelectionRange1);
            shape?.Parent?.NotifyIndirectChange(shape, ChangeAffects.RepaintNeeded);
        }

        /// <summary>Moves the caret; if forceDisplay it is shown straight away (rather than when it next blinks)</summary>
        public void SetCaretLocation(TextLocation location, bool forceDisplay)
        {
            TextEngine.CaretInvalidate(Caret);
            location.Purpose = TextLocation.Purposes.Caret;
            Caret = location;
            if (forceDisplay)
            {
                TextEngine.g_CaretAnimateState = true;
                TextEngine.g_CaretSkipAnimate = true;
            }
            TextEngine.CaretInvalidate(Caret);
        }

        /// <summary>Recalculates where the caret is drawn, after the text has been laid out again</summary>
        public void CaretRealculateCoordinates(bool invalidate = true, bool forceDisplay = true)
        {
            if (invalidate)
                TextEngine.CaretInvalidate(Caret);
            Caret.CalculateCoordinates();
            if (forceDisplay)
                TextEngine.g_CaretAnimateState = true;
            if (invalidate)
                TextEngine.CaretInvalidate(Caret);
        }

        /// <summary>Selects the text from the caret to the location</summary>
        internal virtual void SelectTextTo(TextLocation location)
        {
            if (HasSelection)
                Text?.InvalidateSelection();
            SelectionLocation = location.SetPurpose(TextLocation.Purposes.Selection);
            SetSelectionRange();
            Text?.InvalidateSelection();
        }

        /// <summary>Sets SelectionRange from the caret and SelectionLocation, in order</summary>
        public void SetSelectionRange()
        {
            if (!SelectionLocation.IsValid)
                return;
            bool caretFirst = Caret.CharacterTotal <= SelectionLocation.CharacterTotal;
            SelectionRange[0] = (caretFirst ? Caret : SelectionLocation).SetPurpose(TextLocation.Purposes.SelectionRange0);
            SelectionRange[1] = (caretFirst ? SelectionLocation : Caret).SetPurpose(TextLocation.Purposes.SelectionRange1);
        }

        public void ClearSelection(bool invalidate = false)
        {
            if (invalidate && HasSelection)
                Text?.InvalidateSelection();
            SelectionLocation = NoLocation(TextLocation.Purposes.Selection);
            SelectionRange[0] = NoLocation(TextLocation.Purposes.SelectionRange0);
            SelectionRange[1] = NoLocation(TextLocation.Purposes.SelectionRange1);
        }
        #endregion

        #region Typing
        /// <summary>
        /// A key press while this shape is being edited (or is the typing shape).  The shape with the caret moves it with the
        /// arrows, Home and End (selecting with Shift), deletes with Delete and gives up the caret with Esc; unless its text is
        /// intrinsic it also types characters, Backspace and Enter (a new line)
        /// </summary>
        public virtual VerbResult CombinedKey(Keys key, char ch, Page page, bool simulated, EditableView fromView)
        {
            if (!HasCaret || Text == null)
                return VerbResult.Unexpected;
            bool shift = (key & Keys.Shift) != 0;
            switch (key & ~Keys.Shift)
            {
                case Keys.Left:
                    Text.CaretMove(-1, shift);
                    return VerbResult.Unchanged;
                case Keys.Right:
                    Text.CaretMove(1, shift);
                    return VerbResult.Unchanged;
                case Keys.Up:
                    Text.CaretMoveLine(-1, shift);
                    return VerbResult.Unchanged;
                case Keys.Down:
                    Text.CaretMoveLine(1, shift);
                    return VerbResult.Unchanged;
                case Keys.Home:
                    Text.CaretHomeEnd(-1, shift);
                    return VerbResult.Unchanged;
                case Keys.End:
                    Text.CaretHomeEnd(1, shift);
                    return VerbResult.Unchanged;
                case Keys.Delete:
                    return Text.TextTypeDelete(true);
                case Keys.Escape:
                    CaretLose();
                    return VerbResult.Unchanged;
            }
            if (LabelMode == LabelModes.IntrinsicOnly)
                return VerbResult.Unexpected;
            if (key == Keys.Back || ch == '\b')
                return Text.TextTypeDelete(false);
            if (key == Keys.Enter || ch == '\r' || ch == '\n')
                return Text.TextType("\r\n");
            if (ch >= ' ')
                return Text.TextType(ch.ToString());
            return VerbResult.Unexpected;
        }

        public virtual string DoubleClickText()
        {
            if (!SupportsTextLabel)
                return "";
            return m_Label == null ? Strings.Item("Add_Text", false) : Strings.Item("Edit_Text", false);
        }

        /// <summary>By default double-clicking adds a label (or edits the existing one)</summary>
        public virtual void DoDoubleClick(EditableView view, ClickPosition.Sources source)
        {
            if (IsProtected(ProtectOptions.Text))
                return;
            if (SupportsTextLabel)
            {
                // a label added here can be undone, as the typing in it is
                Transaction transaction = new Transaction();
                if (LabelText == null)
                    transaction.Edit(this);
                CreateLabel(null);
                if (!transaction.Empty)
                    Globals.Root.StoreNewTransaction(transaction);
            }
            else if (LabelMode == LabelModes.Always)
                CaretGain();
        }
        #endregion

        #region Styles and drawing
        /// <summary>The style object which holds the parameter for this shape (null if the shape has no such parameter); by default the text style if the shape has text</summary>
        public virtual StyleBase StyleObjectForParameter(Parameters parameter, bool applyingDefault = false)
        {
            switch (parameter)
            {
                case Parameters.TextColour:
                case Parameters.FontSize:
                case Parameters.FontStyle:
                case Parameters.FontFace:
                case Parameters.TextAlignment:
                case Parameters.TextVerticalAlignment:
                    if (LabelMode != LabelModes.NotSupported)
                        return TextStyle;
                    break;
            }
            return null;
        }

        /// <summary>Draws the label (or text) with its selection and the caret</summary>
        protected virtual void DrawLabel(Canvas gr, DrawResources resources)
        {
            if (Text == null || LabelText == null || resources.Highlight)
                return;
            if (resources.TextBrush == null)
                DefaultPrepareDrawForText(resources);
            Text.CheckLayout();
            // applied as a move and a turn (rather than MultiplyTransform, which loses the text within a clip under Mono)
            float[] elements = m_TextToPageTransform.Elements;
            gr.TranslateTransform(elements[4], elements[5]);
            gr.RotateTransform((float)(Math.Atan2(elements[1], elements[0]) * 180 / Math.PI));
            if (HasSelection)
                Text.DrawTextSelection(gr, resources);
            Text.DrawText(gr, resources);
            if (CaretShape == this && TextEngine.g_CaretAnimateState && resources.ViewIsFocal && Caret.IsValid)
                Text.DrawCaret(gr, Caret);
            gr.EndTransform();
            gr.EndTransform();
        }
        #endregion

        #region Data
        private void SaveText(DataWriter writer)
        {
            writer.WriteOptionalString(m_Label);
            writer.Write(m_TextStyle != null);
            m_TextStyle?.Write(writer);
            writer.Write(Text != null);
            Text?.Save(writer);
        }

        private void LoadText(DataReader reader)
        {
            m_Label = reader.ReadOptionalString();
            if (reader.ReadBoolean())
                m_TextStyle = TextStyleC.Read(reader);
            if (reader.ReadBoolean())
            {
                CreateText();
                Text.Load(reader);
            }
        }

        private void CopyTextFrom(Shape other)
        {
            m_Label = other.m_Label;
            m_TextStyle = other.m_TextStyle?.Clone();
            if (other.Text != null)
            {
                CreateText();
                Text?.CopyFrom(other.Text);
            }
        }
        #endregion
    }
}
