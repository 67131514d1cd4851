/*
 * Implements an interactive number line on which a value is moved in steps from a start point,
 * either up (direction +1) or down (direction -1). m_Stored is the start of the current jump,
 * m_Value is where it has reached, and m_Direction decides which way steps go and which colours
 * the markers and arrow use. Clicks, verbs, typed digits and Alt+arrow keys all update these three
 * fields and then scroll, recalculate bounds or speak the result. Drawing relies on PrepareDraw
 * creating the brushes first and ReleaseDraw disposing them afterwards. The nested style maps the
 * single fill colour parameter onto the positive or negative colour, depending on the line's
 * current direction.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Splash.Functions;

namespace Splash
{
    using KeyCode=Functions.Codes;

    public class NumberLine : NumberLineBase
    {
        /// <summary>
        /// Digits typed so far while entering a number. Further digits are refused once it reaches
        /// 100, so at most three digits are accepted. It is reset to 0 by any other change of
        /// value.
        /// </summary>
        private int m_TypedNumber;
        private const float DEFAULTLINEWIDTH = 1.1f;
        protected Fill m_brArrow;
        /// <summary>
        /// Created bound to this line, so the fill colour it reports follows the current direction.
        /// </summary>
        private NumberLineStyle Style;
        /// <summary>
        /// Bounds m_Value in ChangeValueTo, at -MAXIMUM..MAXIMUM, or 0..MAXIMUM when NoNegative is
        /// set.
        /// </summary>
        public const int MAXIMUM = 999;

        /// <summary>
        /// The current position. It is stored as a float but always assigned whole numbers.
        /// </summary>
        private float m_Value;
        private int m_Direction = 1;
        /// <summary>
        /// The start of the current jump. Markers, labels, the start image and spoken deltas are
        /// all measured from it.
        /// </summary>
        private int m_Stored;

        public bool ShowStart = true;

        public NumberLine()
        {
            Style = new NumberLineStyle(this);
            UsingNumbers = true;
        }

        public override Shape.Shapes ShapeCode => Shape.Shapes.NumberLine;

        public override Shape.LabelModes LabelMode => Shape.LabelModes.IntrinsicOnly;

        public override void SetStyleParameter(Parameters parameter, int newValue, Shape.StyleBase.Reason reason)
        {
            // Only a font size change needs the previous value, so that it can be restored if the
            // new font is too large.
            int oldValue = parameter == Parameters.FontSize ? StyleObjectForParameter(parameter,
                false).ParameterValue(parameter) : 0;
            base.SetStyleParameter(parameter, newValue, reason);
            if (parameter == Parameters.FontSize)
            {
                CustomText.EnsureFont(-1);
                // Measures a two-digit label in the new font to check that it still fits between
                // ticks.
                SizeF szed = Canvas.MeasurementInstance.MeasureString("99", CustomText.Font, 100000,
                    GraphicsUtilities.StringFormatTopCentre);
                // Reverts only when the font grew and "99" is wider than 95% of an interval, or
                // 190% when labels alternate. A shrinking font is always accepted.
                if (szed.Width > m_IntervalWidth * (LabelAlternate ? 1.9 : 0.95) && oldValue < newValue)
                {
                    // The parameter value is the size times 100, so dividing gives TextStyle.Size
                    // in points.
                    TextStyle.Size = oldValue / 100f;
                    base.SetStyleParameter(parameter, oldValue, reason);
                    CustomText.EnsureFont(-1);
                }
                else
                {
                    m_TextHeight = szed.Height;
                    // Clearing m_Bounds makes the bounds be recalculated with the new text height.
                    m_Bounds = RectangleF.Empty;
                }
            }
        }

        public override List<Shape.Prompt> GetPrompts()
        {
            List<Shape.Prompt> prompts = new List<Shape.Prompt>();
            prompts.Add(new Shape.Prompt(Shape.ShapeVerbs.Complete, "NumberLine_Finish", "NumberLine_Finish"));
            prompts.Add(new Shape.Prompt(Shape.ShapeVerbs.Cancel, "CancelAll", "CancelAll"));
            return prompts;
        }

        /// <summary>
        /// Removes the Power action and adds Typing, so digit keys reach CombinedKey.
        /// </summary>
        public override Shape.AllowedActions Allows => ((base.Allows & ~Shape.AllowedActions.Power) | Shape.AllowedActions.Typing);

        public override bool AllowVerbWhenComplete(KeyCode code)
        {
            return true;
        }

        public override Shape.GeneralFlags Flags => (base.Flags | Shape.GeneralFlags.Activity);

        public override bool SuitableForTypedAnswer => true;

        public override bool HitTestDetailed(PointF ptClick, float scale,
            bool treatAsFilled)
        {
            // Every click within the shape is treated as a hit, whether or not it falls on the
            // line itself.
            return true;
        }

        public override Shape.SnapModes SnapNext(Shape.SnapModes requested)
        {
            // Only snapping to other shapes is turned off; any other requested mode passes through
            // unchanged.
            if (requested != Shape.SnapModes.Shape)
            {
                return requested;
            }
            else
            {
                return Shape.SnapModes.Off;
            }
        }

        public override Shape.ProtectOptions Protect
        {
            get
            {
                return base.Protect;
            }
            set
            {
                base.Protect = value;
                // The DiSuperglue flag is stripped after every assignment, so it can never be set
                // on a number line. Load does the same.
                m_Protect = m_Protect & ~Shape.ProtectOptions.DiSuperglue;
            }
        }

        public override Shape.VerbResult Choose(ClickPosition position)
        {
            // Once both vertices are defined, a click moves the value one step instead of
            // continuing construction.
            if (m_DefinedVertices == 2)
            {
                if (position.Transaction != null)
                {
                    // Registers this shape with the transaction before its state changes.
                    position.Transaction.Edit(this);
                }
                float oldValue = m_Value;
                // Moves one IterateStep in the current direction. For example, a value of 4 with
                // step 3 and direction -1 becomes 1.
                ChangeValueTo((int)(m_Value + m_Direction * IterateStep));
                // Clamping can leave the value unchanged, e.g. stepping 5 up from 999 gives 1004,
                // which is clamped back to 999. In that case no sound is played.
                if (oldValue != m_Value)
                    PlayIterateSound();
                return Shape.VerbResult.Continuing;
            }
            else
                return base.Choose(position);
        }

        public override Shape.VerbResult Complete(ClickPosition position)
        {
            // On a finished line, Complete behaves as another step instead of ending the shape.
            if (m_DefinedVertices == 2)
                return Choose(position);
            else
                return base.Complete(position);
        }

        public override string DoubleClickText()
        {
            // Plain users get no double-click action. Other users get the properties command.
            return Globals.Root.User == Users.User ? null : Strings.Item("NumberLine_Properties");
        }

        public override void DoDoubleClick(EditableView view, ClickPosition.Sources source)
        {
            if (Globals.Root.User == Users.User)
                return;
            // Returns the line to its initial value and direction before the properties are shown.
            Reset();
            Parent.NotifyIndirectChange(this, ChangeAffects.RepaintNeeded);
            Globals.Root.DisplayShapeProperties(this, (success, tx) =>
                  {
                      if (success)
                          Status = Shape.StatusValues.Moved;
                      else Parent.NotifyIndirectChange(this, ChangeAffects.RepaintNeeded);
                  }, view);
        }

        private void ChangeValueTo(int value)
        {
            m_Value = value;
            // With scrolling off, the value is first kept within 0 and the highest whole number
            // visible at the right end.
            if (NoScrolling)
                m_Value = Math.Min(Math.Max(m_Value, 0f), HighestDisplayed());
            // The final clamp always applies. For example, with NoNegative set, -5 becomes 0, and
            // 1200 becomes 999 in any case.
            m_Value = Math.Min(Math.Max(m_Value, NoNegative ? 0 : -MAXIMUM), MAXIMUM);
            ScrollIntoView((int)m_Value);
            // A stepped value ends any typed number, so the next digit starts a new number.
            m_TypedNumber = 0;
            SpeakNumber();
        }

        protected override Shape.VerbResult Reset()
        {
            // InitialStep equal to int.MinValue means no initial value is set, and the line starts
            // at 0.
            m_Value = InitialStep > int.MinValue ? InitialStep : 0;
            m_Stored = (int)m_Value;
            m_Direction = StartDirection;
            // Scrolls back to the start before the initial value is brought into view.
            if (m_ScrollOffset != 0)
                ScrollToOffset(0);
            if (InitialStep > int.MinValue)
                ScrollIntoView(InitialStep);
            m_TypedNumber = 0;
            return Shape.VerbResult.Continuing;
        }

        public override Shape.VerbResult OtherVerb(ClickPosition position, KeyCode code)
        {
            if (position.Transaction != null)
                position.Transaction.Edit(this);
            switch (code)
            {
                case KeyCode.Increment:
                case KeyCode.Decrement:
                    int newDirection = code == KeyCode.Increment ? 1 : -1;
                    // Changing direction starts a new jump from wherever the value now is.
                    m_Direction = newDirection;
                    m_Stored = (int)m_Value;
                    // Both bounds and verb buttons can depend on the direction, so both are
                    // flagged.
                    Parent.NotifyIndirectChange(this, ChangeAffects.Bounds | ChangeAffects.UpdateVerbButtonApplicability);
                    return Shape.VerbResult.Continuing;
                case KeyCode.CountUpOne:
                case KeyCode.CountDownOne:
                    {
                        float oldValue = m_Value;
                        int change = code == KeyCode.CountUpOne ? 1 : -1;
                        // Counts one step regardless of m_Direction, then lets the direction
                        // follow the result.
                        ChangeValueTo((int)(m_Value + change * IterateStep));
                        // The direction is set to the side of the start the value ends on. For
                        // example, with start 5 and step 2, counting down from 5 to 3 sets
                        // direction -1. If the value lands back on the start, the direction is
                        // left as it was.
                        if (m_Value != m_Stored)
                            m_Direction = Math.Sign(m_Value - m_Stored);
                        if (oldValue != m_Value)
                            PlayIterateSound();
                        return Shape.VerbResult.Continuing;
                    }
            }
            return Shape.VerbResult.Rejected;
        }

        public override Shape.VerbResult ClickExisting(ClickPosition position)
        {
            if (position.Transaction != null)
                position.Transaction.Edit(this);
            Parent.NotifyIndirectChange(this, ChangeAffects.RepaintNeeded);
            // The click's X position is converted to the nearest whole value, which also becomes
            // the new start.
            m_Value = (int)Math.Round(ValueAt(position.Exact.X));
            m_Stored = (int)m_Value;
            // Bounds are recalculated because the start marker image can extend them.
            m_Bounds = CalculateBounds();
            SpeakNumber();
            m_TypedNumber = 0;
            return Shape.VerbResult.Continuing;
        }

        private void SpeakNumber()
        {
            if (Globals.Root.CurrentConfig.ReadBoolean(nameof(Config.Use_Speech), false))
            {
                float speakValue;
                // In delta mode, the distance from the start is spoken, scaled by
                // MultiplyDisplay100 / 100. For example, value 7, start 3 and scale 100 speaks
                // "4".
                if (SpeakDelta)
                    speakValue = Math.Abs(m_Value - m_Stored) * MultiplyDisplay100 / 100f;
                else
                    speakValue = ToPublic(m_Value);
                // A zero delta is not spoken at all.
                if (SpeakDelta && speakValue == 0)
                    return;
                Globals.Root.Speech.Speak(speakValue.ToString());
            }
        }

        public override Shape.VerbResult CombinedKey(Keys key, char ch, Page page, bool simulated, EditableView fromView)
        {
            switch (key)
            {
                // Alt+Left or Alt+Right moves the start and the value together by one, without
                // clamping.
                case Keys.Alt | Keys.Left:
                    Parent.NotifyIndirectChange(this, ChangeAffects.RepaintNeeded);
                    --m_Stored;
                    m_Value = m_Stored;
                    m_TypedNumber = 0;
                    return Shape.VerbResult.Continuing;
                case Keys.Alt | Keys.Right:
                    Parent.NotifyIndirectChange(this, ChangeAffects.RepaintNeeded);
                    ++m_Stored;
                    m_Value = m_Stored;
                    m_TypedNumber = 0;
                    return Shape.VerbResult.Continuing;
            }
            // Digit keys append to the typed number. For example, 1, 2, 3 gives 1, 12, 123, and a
            // fourth digit is ignored because 123 is at least 100.
            if ((int)key >= (int)Keys.D0 && (int)key <= (int)Keys.D9)
                if (m_TypedNumber >= 100)
                    return Shape.VerbResult.Unchanged;
                else
                {
                    // ch is assumed to be the digit character matching the key. Its offset from
                    // '0' is the digit value.
                    m_TypedNumber = m_TypedNumber * 10 + ch - '0';
                    TypedNumberChanged();
                    return Shape.VerbResult.Continuing;
                }
            // Space on a finished line makes the same step as a click, using a synthetic keyboard
            // click at the origin.
            if (key == Keys.Space && m_DefinedVertices >= 2)
                return Choose(new ClickPosition(PointF.Empty, page, fromView.Zoom, Shape.SnapModes.Off, Shape.SnapModes.Off,
                    fromView, ClickPosition.Sources.Keyboard));
            // Backspace first removes the last typed digit, e.g. 123 becomes 12.
            if (ch == '\b')
                if (m_TypedNumber > 0)
                {
                    m_TypedNumber /= 10;
                    TypedNumberChanged();
                    return Shape.VerbResult.Continuing;
                }
                else if (m_Direction < 0)
                {
                    // With no digits typed, Backspace moves the value one unit back toward the
                    // start, and never past it.
                    if (m_Value < m_Stored)
                        ++m_Value;
                    m_TypedNumber = 0;
                    return Shape.VerbResult.Continuing;
                }
                else
                {
                    if (m_Value > m_Stored)
                        --m_Value;
                    m_TypedNumber = 0;
                    return Shape.VerbResult.Continuing;
                }
            return base.CombinedKey(key, ch, page, simulated, fromView);
        }

        private void TypedNumberChanged()
        {
            // The typed number becomes both the value and the start, so no jump is shown.
            m_Value = m_TypedNumber;
            m_Stored = (int)m_Value;
            m_Bounds = CalculateBounds();
            ScrollIntoView((int)m_Value);
            SpeakNumber();
        }

        private void PlayIterateSound()
        {
            if (!Globals.Root.CurrentConfig.ReadBoolean(nameof(Config.NumberLine_Sound), false))
                return;
            // Any sound still playing is stopped, so quick repeated steps each restart the click
            // sound.
            Globals.Root.Sound.Stop();
            Globals.Root.Sound.Stream = Resources.AM.TYPEKEY;
            Globals.Root.Sound.Play();
        }

        protected override void PrepareDraw(Shape.DrawResources resources)
        {
            base.PrepareDraw(resources);
            // The main brush fills markers in the colour for the current direction. The custom
            // brush uses the existing colour.
            Color currentFill = m_Direction > 0 ? Style.PositiveColour : Style.NegativeColour;
            resources.MainBrush = resources.Graphics.CreateFill(Color.FromArgb(resources.FillAlpha, currentFill));
            resources.CustomBrush = resources.Graphics.CreateFill(Color.FromArgb(resources.FillAlpha, Style.ExistingColour));
            // The arrow gradient runs from faint to stronger toward the arrowhead: to the right in
            // green for a direction of 0 or more, or to the left in salmon for a negative
            // direction.
            if (m_Direction >= 0)
            {
                m_brArrow = resources.Graphics.CreateLinearGradientFill(Vertices[0], Vertices[1],
                    Color.FromArgb(10, Color.LightGreen), Color.FromArgb(100, Color.LightGreen));
            }
            else
            {
                m_brArrow = resources.Graphics.CreateLinearGradientFill(Vertices[0], Vertices[1],
                    Color.FromArgb(100, Color.Salmon), Color.FromArgb(10, Color.Salmon));
            }
        }

        protected override void ReleaseDraw()
        {
            base.ReleaseDraw();
            // The arrow brush lives only between PrepareDraw and ReleaseDraw, so InternalDraw
            // skips the arrow when it is null.
            m_brArrow?.Dispose();
            m_brArrow = null;
        }

        protected override void InternalDraw(Canvas gr, Shape.DrawResources resources)
        {
            base.InternalDraw(gr, resources);
            if (m_brArrow != null)
                DrawArrow(gr);
        }

        protected override void DrawMarker(Canvas gr, Shape.DrawResources resources, int tick)
        {
            float x = IntervalLocation(tick);
            // Builds a square half an interval wide, centred on the tick and sitting just above
            // the line.
            RectangleF rect = new RectangleF(x - m_IntervalWidth / 4, Vertices[0].Y - 2 - m_IntervalWidth / 2,
                m_IntervalWidth / 2, m_IntervalWidth / 2);
            // Only ticks a whole number of steps from the start are marked. For example, with
            // start 2 and step 3, ticks 5 and 8 qualify but 6 does not.
            if (tick % IterateStep == m_Stored % IterateStep)
            {
                // Going up, each qualifying tick after the start and up to the value gets an
                // ellipse in the main brush.
                if (m_Direction > 0 && tick > m_Stored)
                {
                    if (tick <= m_Stored)
                    {
                        gr.Ellipse(rect, null, resources.CustomBrush);
                    }
                    else if (tick <= m_Value)
                    {
                        gr.Ellipse(rect, null, resources.MainBrush);
                    }
                }
                else if (m_Direction < 0 && tick < m_Stored && tick <= m_Stored && tick >= m_Value)
                {
                    if (m_IntervalWidth > 2)
                        rect.Inflate(-1, -1);
                    gr.Rectangle(rect, null, resources.MainBrush);
                }
            }
            // The start image is drawn only on normal, fully opaque draws, and only once the text
            // height is known.
            if (ShowStart && tick == m_Stored && !resources.Highlight && resources.EdgeAlpha == 255 && m_TextHeight > 0)
            {
                gr.DrawImage("NumberLineStart", "", 64, StartMarkerBounds(m_Stored), null);
            }
        }

        /// <summary>
        /// The arrow outline in unit coordinates: X runs along the line and Y across the arrow's
        /// height. The head is at X 0.98.
        /// </summary>
        private static PointF[] g_aArrowPoints = {
            new PointF(0.02f, 0.3f),
            new PointF(0.8f, 0.3f),
            new PointF(0.8f, 0.1f),
            new PointF(0.98f, 0.5f),
            new PointF(0.8f, 0.9f),
            new PointF(0.8f, 0.7f),
            new PointF(0.02f, 0.7f)
        };

        private void DrawArrow(Canvas gr)
        {
            PointF[] Arrow = new PointF[g_aArrowPoints.Length];
            // The arrow spans the line's length and half the shape's height, measured up from the
            // bottom of the bounds.
            float dx = Vertices[1].X - Vertices[0].X, height = Bounds.Height / 2;
            float start = Vertices[0].X;
            // Mirroring dx and starting from the right vertex makes the arrow point left. For a
            // line from 100 to 300, the tip lands at 296 going up and at 104 going down.
            if (m_Direction < 0)
            {
                dx = -dx;
                start = Vertices[1].X;
            }
            for (int i = 0; i <= g_aArrowPoints.Length - 1; i++)
            {
                Arrow[i] = new PointF(g_aArrowPoints[i].X * dx + start, m_Bounds.Bottom - g_aArrowPoints[i].Y * height);
            }
            gr.Polygon(Arrow, null, m_brArrow);
        }

        protected override void DrawLabel(Canvas gr, Shape.DrawResources resources)
        {
            if (resources.TextBrush == null)
                return;
            // Labels are numbered relative to the start, and none are drawn without a text brush.
            DrawNumberLabels(gr, resources.TextBrush, m_Stored);
        }

        public override Shape.StyleBase StyleObjectForParameter(Parameters parameter, bool applyingDefault = false)
        {
            switch (parameter)
            {
                // Text alignment is not adjustable, so no style object is offered for it.
                case Parameters.TextAlignment:
                case Parameters.TextVerticalAlignment:
                    return null;
                case Parameters.TextColour:
                case Parameters.FontSize:
                case Parameters.FontStyle:
                case Parameters.FontFace:
                    // The text object is created before any font or text colour parameter is read
                    // or set through the base style.
                    CreateText();
                    return base.StyleObjectForParameter(parameter, applyingDefault);
                case Parameters.FillColour:
                    // Fill colour is handled by the number line style, which maps it onto the
                    // colour for the current direction.
                    return Style;
                default:
                    return base.StyleObjectForParameter(parameter, applyingDefault);
            }
        }

        public override bool DefaultStylesApplied()
        {
            LineStyle.Colour = Color.Black;
            LineStyle.Width = DEFAULTLINEWIDTH;
            LineStyle.Pattern = System.Drawing.Drawing2D.DashStyle.Solid;

            TextStyle.Colour = Color.Black;
            TextStyle.Size = 14;
            TextStyle.Style = FontStyle.Regular;

            // New lines take the defaults most recently set by a user through the style.
            Style.PositiveColour = NumberLineStyle.DefaultPositive;
            Style.NegativeColour = NumberLineStyle.DefaultNegative;

            base.DefaultStylesApplied();

            return true;
        }

        protected override RectangleF CalculateBounds()
        {
            // The bounds stack, from the top: the tick spikes above the line, the text below it,
            // then an arrow band equal to both. With interval 20 and text height 16, spike = 21,
            // text = 18 and arrow = 39, so the height is 78, starting 21 above the line.
            float spikeHeight = 2 + m_IntervalWidth * 0.90f + 1;
            float textHeight = m_TextHeight + 2;
            float arrowHeight = spikeHeight + textHeight;
            RectangleF rect = new RectangleF(Vertices[0].X - 1, Vertices[0].Y - spikeHeight,
                Vertices[1].X - Vertices[0].X + 2, spikeHeight + textHeight + arrowHeight);
            // A start of 0 does not extend the bounds, but any other start adds its marker image.
            if (m_Stored != 0)
                Geometry.Extend(ref rect, StartMarkerBounds(m_Stored));
            return rect;
        }

        public override RectangleF RefreshBounds(bool withShadow = false)
        {
            RectangleF rect = RefreshBoundsFromBounds(this, withShadow, -1);
            // Widens the refresh area by one interval each side so end labels and markers are
            // repainted. The start marker is always included.
            rect.Inflate(m_IntervalWidth, 0);
            Geometry.Extend(ref rect, StartMarkerBounds(m_Stored));
            return rect;
        }

        public override void ApplyTransformation(Transformation transformation)
        {
            base.ApplyTransformation(transformation);
            // After any transformation, vertex 0 is kept on the left, the line stays horizontal
            // and its width is at least MINIMUMWIDTH.
            if (Vertices[0].X > Vertices[1].X)
                Utilities.SwapList(Vertices, 0, 1);
            Vertices[1] = new PointF(Math.Max(Vertices[0].X + MINIMUMWIDTH, Vertices[1].X), Vertices[0].Y);
        }

        public override List<Shape.GrabSpot> GetGrabSpots(float scale)
        {
            List<Shape.GrabSpot> spots = new List<Shape.GrabSpot>();
            // The only grab spot is a radius handle at the right end, focused on the left end,
            // which resizes the line.
            Shape.GrabSpot spot = new Shape.GrabSpot(this, Shape.GrabTypes.Radius, Vertices[1], 1);
            spot.Focus = Vertices[0];
            spots.Add(spot);
            return spots;
        }

        protected internal override void DoGrabMove(Shape.GrabMovement move)
        {
            if (move.GrabType == Shape.GrabTypes.Radius)
            {
                // Resizing resets the value and direction, since the interval width is
                // recalculated from the new length.
                Reset();
                Vertices[1] = new PointF(Math.Max(Vertices[0].X + MINIMUMWIDTH, move.Current.Snapped.X), Vertices[0].Y);
                SetIntervalWidth();
            }
            else
                base.DoGrabMove(move);
        }

        public override bool ContainsSegment(Segment segment)
        {
            return false;
        }

        public override void CopyFrom(Datum other, CopyDepth depth, Mapping mapID)
        {
            base.CopyFrom(other, depth, mapID);
            NumberLine otherLine = (NumberLine)other;
            // Value, direction, start, scroll and typed digits are copied only at Minor depth or
            // deeper.
            if (depth >= CopyDepth.Minor)
            {
                NumbersCopyFromUndo(otherLine);
                ShowStart = otherLine.ShowStart;
                Style.CopyFrom(otherLine.Style);
                m_Value = otherLine.m_Value;
                m_Direction = otherLine.m_Direction;
                m_Stored = otherLine.m_Stored;
                m_ScrollOffset = otherLine.m_ScrollOffset;
                m_TypedNumber = otherLine.m_TypedNumber;
            }
        }

        public override void Load(DataReader reader)
        {
            base.Load(reader);
            (bool showStart, NumberLineStyle storedStyle) = NumbersLoad(reader);
            ShowStart = showStart;
            Style = storedStyle;
            // Files at version 129 or later hold the value, start, direction and scroll offset.
            // Older files start from the initial value instead. Typed digits are never stored.
            if (reader.Version >= 129)
            {
                m_Value = reader.ReadSingle();
                m_Stored = reader.ReadInt32();
                m_Direction = reader.ReadInt32();
                m_ScrollOffset = reader.ReadSingle();
                m_TypedNumber = 0;
            }
            else
            {
                Reset();
            }
            m_Protect = m_Protect & ~Shape.ProtectOptions.DiSuperglue;
        }

        public override void Save(DataWriter writer)
        {
            // Replaces a null label with an empty one before the base class writes it.
            if (m_Label == null)
                m_Label = "";
            base.Save(writer);
            NumbersSave(writer, ShowStart, Style);
            // The field order must match Load: value, start, direction, scroll offset.
            if (writer.Version >= 129)
            {
                writer.Write(m_Value);
                writer.Write(m_Stored);
                writer.Write(m_Direction);
                writer.Write(m_ScrollOffset);
            }
        }

        public override void NotifyEnvironmentChanged(Shape.EnvironmentChanges change)
        {
            base.NotifyEnvironmentChanged(change);
            // The interval width is recalculated from the new apparent width only while m_Numbers
            // holds int.MinValue.
            if ((change & Shape.EnvironmentChanges.ApparentWidth) > 0 && m_Numbers == int.MinValue)
            {
                SetIntervalWidth();
            }
        }

        private int HighestDisplayed()
        {
            // Gives the largest whole value visible at the right end, used as the upper clamp when
            // scrolling is off.
            return (int)Math.Floor(ValueAt(Vertices[1].X));
        }

        public override int Direction => m_Direction;

        internal class NumberLineStyle : Shape.StyleBase
        {
            /// <summary>
            /// These defaults are shared by all lines and overwritten when a user changes a fill
            /// colour.
            /// </summary>
            static internal Color DefaultPositive = Color.Lime;
            static internal Color DefaultNegative = Color.Red;
            public static NumberLineStyle Default = new NumberLineStyle(null);
            private readonly NumberLineBase m_Line;
            public Color PositiveColour = DefaultPositive;
            public Color ExistingColour = Color.Black;
            public Color NegativeColour = DefaultNegative;

            /// <summary>
            /// Fill colour is the only parameter this style exposes.
            /// </summary>
            private static readonly Parameters[] Applicable = { Parameters.FillColour };

            public NumberLineStyle(NumberLineBase line)
            {
                m_Line = line;
            }

            public override void CopyFrom(Shape.StyleBase other)
            {
                // Copying from a plain fill style sets only the positive colour. Any other source
                // is expected to be a NumberLineStyle.
                Shape.FillStyleC style = other as Shape.FillStyleC;
                if (style != null)
                {
                    PositiveColour = style.Colour;
                    return;
                }
                NumberLineStyle s = (NumberLineStyle)other;
                PositiveColour = s.PositiveColour;
                ExistingColour = s.ExistingColour;
                NegativeColour = s.NegativeColour;
            }

            public override int ParameterValue(Parameters parameter)
            {
                switch (parameter)
                {
                    case Parameters.FillColour:
                        // The single fill colour parameter reads the negative or positive colour,
                        // depending on the line's current direction.
                        if (m_Line.Direction < 0)
                            return NegativeColour.ToArgb();
                        else
                            return PositiveColour.ToArgb();
                    default:
                        return 0;
                }
            }

            public override void SetParameterValue(int value, Parameters parameter, Shape.StyleBase.Reason reason)
            {
                switch (parameter)
                {
                    case Parameters.FillColour:
                        if (m_Line.Direction < 0)
                        {
                            NegativeColour = Color.FromArgb(value);
                            // A user change also becomes the default for later lines. Other
                            // reasons change only this line.
                            if (reason == Shape.StyleBase.Reason.UserChanged)
                                DefaultNegative = NegativeColour;
                        }
                        else
                        {
                            PositiveColour = Color.FromArgb(value);
                            if (reason == Shape.StyleBase.Reason.UserChanged)
                                DefaultPositive = PositiveColour;
                        }
                        break;
                }
            }

            public static NumberLineStyle Read(DataReader reader, NumberLineBase line)
            {
                NumberLineStyle newStyle = new NumberLineStyle(line);
                newStyle.PositiveColour = reader.ReadColour();
                newStyle.ExistingColour = reader.ReadColour();
                newStyle.NegativeColour = reader.ReadColour();
                // A fourth colour slot is read and discarded, to match the Color.Empty written by
                // Write.
                reader.ReadColour();    // Dummy!
                return newStyle;
            }

            public void Write(DataWriter writer)
            {
                writer.Write(PositiveColour);
                writer.Write(ExistingColour);
                writer.Write(NegativeColour);
                writer.Write(Color.Empty);
            }

            public override Parameters[] ApplicableParameters()
            {
                return Applicable;
            }

            public override bool IdenticalTo(Shape.StyleBase other)
            {
                NumberLineStyle otherStyle = (NumberLineStyle)other;
                if (!PositiveColour.Equals(otherStyle.PositiveColour))
                    return false;
                if (!ExistingColour.Equals(otherStyle.ExistingColour))
                    return false;
                if (!NegativeColour.Equals(otherStyle.NegativeColour))
                    return false;
                return true;
            }
        }
    }
}
