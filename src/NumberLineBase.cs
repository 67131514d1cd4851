/*
 * Implements a horizontal number line shape whose two vertices share one Y, with ticks at a fixed
 * interval width and optional labels, highlights and per-tick markers. Creation runs through
 * Start, Float, Choose or Complete, and CompleteRetrospective, all of which keep the end vertex at
 * least MINIMUMWIDTH to the right of the start. Tick indices are internal values that ToPublic and
 * ToInternal map to displayed values through hundredth-scaled fields. Scrolling moves
 * m_ScrollOffset, which ValueAt and IntervalLocation both use, through a linear animation of
 * VariableValue. NumbersLoad and NumbersSave read and write the numeric settings in one fixed,
 * version-dependent order.
 */
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Drawing;
using System.Linq;
using static Splash.NumberLine;
using static Splash.Shape;

namespace Splash
{
    /// <summary>
    /// Subclasses must supply Reset and may override Direction, SetIntervalWidth and DrawMarker to
    /// add their own per-tick markers.
    /// </summary>
    public abstract class NumberLineBase : Lined, ILinearAnimated
    {
        /// <summary>
        /// int.MinValue means the count is automatic: SetIntervalWidth then takes the interval from
        /// the paper snap step, and ActualNumbers derives the count from the width.
        /// </summary>
        protected int m_Numbers = int.MinValue;

        public int StartDirection = 1;

        /// <summary>
        /// Displayed values are kept in hundredths: displayed = (tick * MultiplyDisplay100 +
        /// StartNumbersAt100) / 100, so Start -500 and Multiply 200 give tick 3 the label (600 -
        /// 500) / 100 = 1.
        /// </summary>
        public int StartNumbersAt100 = 0;

        public int MultiplyDisplay100 = 100;

        public int IterateStep = 1;
        public int InitialStep = int.MinValue;

        public bool LabelAlternate;

        public bool NoNegative;

        public bool NoScrolling;

        public bool Decimals;

        public bool SpeakDelta;

        public int[] ShowOnly = new int[] { };
        public int[] Highlight = new int[] { };

        /// <summary>
        /// A value of 1000 or more marks the text height as not yet measured, and Draw measures it
        /// on its next pass.
        /// </summary>
        protected float m_TextHeight = 1000F;
        protected float m_IntervalWidth = 10F;

        protected bool UsingNumbers;

        protected float m_ScrollOffset;
        /// <summary>
        /// Float and CompleteRetrospective reject any line narrower than this.
        /// </summary>
        protected const float MINIMUMWIDTH = 20F;
        protected const float TICKHEIGHT = 2F;
        private const float TICKWIDTH = 0.4F;

        protected abstract VerbResult Reset();
        protected Fill m_brHighlight;

        protected override int FixedVerticesLength()
        {
            return 2;
        }

        public override GeneralFlags Flags => GeneralFlags.AlwaysResetToolAfterCreation | GeneralFlags.NoColourOnTransformCopy | GeneralFlags.NoCutComplexMessage;

        /// <summary>
        /// Text defaults are set before base.Start runs; on success the end vertex is placed 40
        /// units to the right of the snapped start at the same Y.
        /// </summary>
        public override VerbResult Start(ClickPosition position)
        {
            this.TextStyle.SetDefaults();
            VerbResult vrf = base.Start(position);
            if (vrf == VerbResult.Continuing)
            {
                this.Vertices[0] = position.Snapped;
                this.Vertices[1] = new PointF(this.Vertices[0].X + 40F, this.Vertices[0].Y);  // Nice default width
                this.SetIntervalWidth();
            }

            return vrf;
        }

        // Abort the draw
        public override VerbResult Cancel(ClickPosition position)
        {
            // Before both vertices are defined there is nothing to keep, so the shape is
            // destroyed; otherwise the subclass Reset decides the result.
            if (this.m_DefinedVertices < 2)
            {
                return VerbResult.Destroyed;
            }

            return this.Reset();
        }

        public override VerbResult Choose(ClickPosition position)
        {
            if (this.m_DefinedVertices == 2)
            {
                throw new InvalidOperationException();
            }

            // Float both checks the minimum width and moves the end vertex, so a rejected click
            // leaves the vertex count unchanged.
            if (this.Float(position) == Shape.VerbResult.Rejected)
            {
                return VerbResult.Rejected;
            }

            this.m_DefinedVertices = 2;
            return VerbResult.Completed;
        }

        public override VerbResult Float(ClickPosition position)
        {
            // Only X is taken from the pointer, which keeps the line horizontal; a point left of
            // the start, or less than 20 units right of it, is rejected.
            if (position.Snapped.X - this.Vertices[0].X < MINIMUMWIDTH)
            {
                return VerbResult.Rejected;
            }

            this.Vertices[1] = new PointF(position.Snapped.X, this.Vertices[0].Y);
            // Clearing the bounds forces them to be recomputed for the new length.
            this.m_Bounds = RectangleF.Empty;
            return VerbResult.Continuing;
        }

        public override VerbResult Complete(ClickPosition position)  // After Choose()
        {
            if (this.m_DefinedVertices < 2)
            {
                return this.Choose(position);
            }

            return VerbResult.Completed;
        }

        /// <summary>
        /// Validates the existing vertices without moving them.
        /// </summary>
        public override VerbResult CompleteRetrospective()
        {
            if (this.Vertices[1].X - this.Vertices[0].X < MINIMUMWIDTH)
            {
                return VerbResult.Rejected;
            }

            this.m_DefinedVertices = 2;
            return VerbResult.Completed;
        }

        public int ActualNumbers
        {
            get
            {
                if (this.m_Numbers == int.MinValue)
                {
                    // The inverse of the fixed-count case in SetIntervalWidth, floored and at
                    // least 2: width 100 with interval 10 gives (100 - 5 + 0.05) / 10 = 9.505, so
                    // 9.
                    return (int)Math.Max((this.PhysicalWidth - this.m_IntervalWidth / 2F + 0.05F) / this.m_IntervalWidth, 2F);
                }

                return this.m_Numbers;
            }
        }

        public int Numbers
        {
            get
            {
                return this.m_Numbers;
            }

            set
            {

                this.m_Numbers = value;
                // Setting the count also recomputes the interval width, which resets the scroll
                // offset to zero.
                this.SetIntervalWidth();
            }
        }

        protected bool DisplayNumber(int displayed)
        {
            // A non-empty ShowOnly list overrides thinning entirely.
            if (ShowOnly.Length > 0)
            {
                return Array.IndexOf(ShowOnly, displayed) >= 0;
            }
            else if (m_IntervalWidth >= 8F)
            {
                return true;
            }
            else
            {
                // Labels are thinned when intervals are narrow. Width 5 gives Every 2; width 3
                // gives 3, raised to 5 so labels fall on multiples of five; width 6 gives 1, so
                // every label is shown.
                int Every = (int)(10F / m_IntervalWidth);
                if (Every == 3 || Every == 4)
                {
                    Every = 5;
                }

                // The test uses the internal tick index recovered from the displayed value, not
                // the displayed value itself.
                return (int)Math.Floor(this.ToInternal(displayed)) % Every == 0;
            }
        }

        protected bool HighlightNumber(int number)
        {
            return Array.IndexOf(Highlight, number) >= 0;
        }

        public virtual int Direction => 1;

        /// <summary>
        /// ToPublic and ToInternal are exact inverses under the hundredth-scaled start and
        /// multiplier.
        /// </summary>
        public float ToPublic(float internalValue)
        {
            return (internalValue * MultiplyDisplay100 + StartNumbersAt100) / 100F;
        }

        public float ToInternal(float displayedValue)
        {
            return (displayedValue * 100F - StartNumbersAt100) / MultiplyDisplay100;
        }


        internal static string NumberListToString(int[] list)
        {
            return string.Join(",", from n in list select n.ToString());
        }

        /// <summary>
        /// Blank items are skipped and the result is sorted, so "3,,1" gives [1, 3]; any unparsable
        /// item, or a null string, returns null rather than an empty array.
        /// </summary>
        internal static int[] StringToNumberList(string numbers)
        {
            try
            {
                string[] splat = numbers.Split(',');
                return (from text in splat where !string.IsNullOrEmpty(text) orderby int.Parse(text) select int.Parse(text)).ToArray();
            }
            catch (Exception)
            {
                return null;
            }
        }

        protected float PhysicalWidth => m_Vertices[1].X - m_Vertices[0].X;

        public int LastInterval => (int)Math.Floor(this.PhysicalWidth / m_IntervalWidth);

        /// <summary>
        /// Converts a canvas X to a fractional tick index, allowing for the scroll offset;
        /// IntervalLocation is its inverse.
        /// </summary>
        protected float ValueAt(float X)
        {
            X = X - m_Vertices[0].X + m_ScrollOffset;
            return X / m_IntervalWidth;
        }

        protected float IntervalLocation(float interval)
        {
            return interval * m_IntervalWidth + this.Vertices[0].X - m_ScrollOffset;
        }

        protected RectangleF StartMarkerBounds(int stored)
        {
            // The marker is a square no narrower than one interval, and tall enough for text,
            // centred on the tick with its top on the line.
            float side = Math.Max(m_IntervalWidth, m_TextHeight * 1.3F + 0.3F);
            return new RectangleF(this.IntervalLocation(stored) - side / 2F, this.Vertices[0].Y, side, side);
        }

        public override void EditorModified()  // override for ALL Modified() events
        {
            this.m_Bounds = RectangleF.Empty;
            // Reset runs after the bounds are cleared, so any bounds it works out reflect the
            // edit.
            Reset();
            this.Parent.NotifyIndirectChange(this, ChangeAffects.RepaintNeeded);
        }

        protected virtual void SetIntervalWidth()
        {
            if (!this.UsingNumbers)
            {
                // Without numbers no ticks are drawn, but ValueAt and IntervalLocation still
                // divide and multiply by this value.
                m_IntervalWidth = 1F; // anything finite
            }
            else if (m_Numbers == int.MinValue)
            {
                // Find a "sensible" interval
                m_IntervalWidth = 0F;
                if (this.FindPage() != null)
                {
                    m_IntervalWidth = FindPage().Paper.ScalarSnapStep(1.57079637F, false);
                }

                if (m_IntervalWidth == 0F)
                {
                    m_IntervalWidth = 10F; // Default
                }

                // Narrow snap steps are doubled until at least 3 units, so a step of 1 becomes 4.
                while (m_IntervalWidth < 3F)
                {
                    m_IntervalWidth *= 2F;
                }
            }
            else
            {
                // The extra half interval leaves room after the last tick: width 100 with 9
                // numbers gives 100 / 9.5 ≈ 10.53.
                m_IntervalWidth = this.PhysicalWidth / (0.5F + m_Numbers);
            }

            // Every interval change invalidates the old scroll position, because offsets are
            // measured in intervals.
            m_ScrollOffset = 0F; 
            this.m_Bounds = RectangleF.Empty;
        }

        protected float SnapXToTick(float X)
        {
            // Rounds to the nearest tick; if that tick lies past the end vertex, the previous tick
            // is used.
            float found = (float)Math.Round(this.ValueAt(X));
            float Loc = this.IntervalLocation(found);
            if (Loc > this.Vertices[1].X)
            {
                Loc -= m_IntervalWidth;
            }

            return Loc;
        }

        protected void ScrollIntoView(int index)
        {
            float loc = this.IntervalLocation(index);

            float NewOffset;
            int LessBefore = 1;
            float MarginWidth = m_IntervalWidth;
            // With fewer than 5 intervals visible, no margin is kept, so scrolling starts only
            // when the tick leaves the line.
            if (this.PhysicalWidth / m_IntervalWidth < 5F)
            {
                LessBefore = 1;
                MarginWidth = 0F;
            }

            // This index is the tick whose displayed value is zero (integer division); it needs no
            // margin.
            if (index == -this.StartNumbersAt100 / this.MultiplyDisplay100)
            {
                MarginWidth = 0f;
            }

            // With NoNegative set, scrolling never brings ticks left of index 0 into view.
            if (index - LessBefore < 0 && this.NoNegative)
            {
                LessBefore = 0;
            }

            if (loc < this.Vertices[0].X + MarginWidth)
            {
                // Left overflow puts the target tick one interval in from the start; right
                // overflow uses ActualNumbers to place it near the end.
                NewOffset = (index - LessBefore) * m_IntervalWidth;
            }
            else if (loc > this.Vertices[1].X - MarginWidth)
            {
                NewOffset = (index - ActualNumbers + LessBefore) * m_IntervalWidth;
            }
            else
            {
                return;
            }

            if (this.NoScrolling)
            {
                NewOffset = 0F;
            }

            this.ScrollToOffset(NewOffset);
        }

        protected void ScrollToOffset(float newOffset)
        {
            // Duration is ten per unit of distance, so moving the offset 25 units takes 250.
            int time = (int)(100F * Math.Abs(newOffset - m_ScrollOffset) / 10F);
            // A running scroll animation is retargeted rather than started again, so repeated
            // calls chain smoothly.
            if (AnimationController.HasAnimation(this))
            {
                ((AnimationLinear)AnimationController.Item(this)).ChangeMaximumValue((int)(newOffset * 100F), time);
            }
            else
            {
                AnimationLinear.CreateStart(this, (int)(newOffset * 100F), time, 0);
            }
        }

        // Animation
        public int VariableValue
        {
            // The animated value is the scroll offset in hundredths of a unit; each set triggers a
            // repaint.
            get
            {
                return (int)(m_ScrollOffset * 100F);
            }

            set
            {
                m_ScrollOffset = value / 100F;
                this.Parent.NotifyIndirectChange(this, ChangeAffects.RepaintNeeded);
            }
        }

        public override void Draw(Canvas gr, float scale, float coordScale, StaticView view, InvalidationBuffer buffer, int fillAlpha = 255, int edgeAlpha = 255)
        {
            if (!this.UsingNumbers)
            {
                base.Draw(gr, scale, coordScale, view, buffer, fillAlpha, edgeAlpha);
                return;
            }

            gr.StartGroup();

            this.CreateText();

            this.CustomText.EnsureFont(coordScale);

            // Measured once against the current font, plus one unit of padding.
            if (m_TextHeight >= 1000)
            {
                m_TextHeight = gr.MeasureString("9,9", this.CustomText.Font, 10000, GraphicsUtilities.StringFormatTopCentre).Height + 1F;
                this.m_Bounds = RectangleF.Empty; // any bounds worked out before the numbers were measured allowed for the unmeasured height
            }

            base.Draw(gr, scale, coordScale, view, buffer, fillAlpha, edgeAlpha);
            gr.EndGroup();
        }

        protected override void PrepareDraw(DrawResources resources)
        {
            base.PrepareDraw(resources);
            DefaultPrepareDrawForText(resources);

            if (UsingNumbers)
            {
                // The tick pen exists only when numbers are used, which is what lets InternalDraw
                // skip ticks otherwise.
                resources.CustomPen = resources.Graphics.CreateStroke(this.LineStyle.Colour, TICKWIDTH, resources.EdgeAlpha);
                if (Highlight.Length > 0)
                {
                    // The highlight fill is created only when something is highlighted;
                    // ReleaseDraw disposes it and clears the field.
                    m_brHighlight = resources.Graphics.CreateFill(Color.FromArgb(resources.FillAlpha, Color.Cyan));
                }
            }
        }

        protected override void ReleaseDraw()
        {
            base.ReleaseDraw();

            this.m_brHighlight?.Dispose();

            m_brHighlight = null;
        }

        protected override void InternalDraw(Canvas gr, DrawResources resources)
        {
            if (resources.MainPen != null)
            {
                gr.DrawLine(this.m_Vertices[0], this.m_Vertices[1], resources.MainPen);
            }

            if (resources.CustomPen != null)
            {
                this.DrawTicksAndMarks(gr, resources);
            }
        }

        protected void DrawNumberLabels(Canvas gr, Fill textBrush, int stored = int.MinValue)
        {
            // Only whole ticks between the two vertices, after scrolling, are labelled.
            int FirstVisible = (int)Math.Ceiling(ValueAt(this.m_Vertices[0].X));
            int LastVisible = (int)Math.Floor(ValueAt(this.m_Vertices[1].X));
            // Each label box is four intervals wide, centred on its tick, and moves one interval
            // per loop step.
            RectangleF rect = new RectangleF(this.IntervalLocation(FirstVisible) - m_IntervalWidth * 2F, this.m_Vertices[0].Y + 2F, m_IntervalWidth * 4F, m_TextHeight);

            for (int tick = FirstVisible; tick <= LastVisible; tick++)
            {
                float displayed = ToPublic(tick);
                string displayText = displayed.ToString();

                // The displayed value is truncated to an int for the ShowOnly and Highlight
                // lookups, so a fractional 2.5 matches 2.
                if (DisplayNumber((int)displayed) == true)
                {
                    // LabelAlternate labels only even internal ticks, unless a ShowOnly list is
                    // set.
                    if (this.LabelAlternate == false || (tick % 2 == 0) || (this.ShowOnly.Length > 0))
                    {
                        if (tick == stored)
                        {
                            RectangleF smallRect = this.StartMarkerBounds(stored);
                            // The stored tick's label sits in the marker square minus its top
                            // 24/128, widened slightly so longer text fits.
                            var small = smallRect.Height * 24F / 128F;
                            smallRect.Height -= small;
                            smallRect.Y += small;
                            smallRect.Inflate(2F, -0.1F);
                            gr.DrawString(displayText, CustomText.Font, textBrush, smallRect, GraphicsUtilities.StringFormatCentreCentre);
                        }
                        else
                        {
                            if (m_brHighlight != null && HighlightNumber((int)displayed))
                            {
                                // The highlight is a filled rectangle around the measured text,
                                // drawn before the text so the text stays on top.
                                RectangleF used = gr.MeasureTextExact(displayText, CustomText.Font, rect, GraphicsUtilities.StringFormatTopCentre, int.MaxValue, false);
                                used.Inflate(1f, 1f);
                                gr.Rectangle(used, null, m_brHighlight);
                            }

                            gr.DrawString(displayText, this.CustomText.Font, textBrush, rect, GraphicsUtilities.StringFormatTopCentre);
                        }
                    }
                }

                rect.X += m_IntervalWidth;
            }
        }

        protected void DrawTicksAndMarks(Canvas gr, DrawResources resources)
        {
            int FirstVisible = (int)Math.Ceiling(ValueAt(this.m_Vertices[0].X));
            int LastVisible = (int)Math.Floor(ValueAt(this.m_Vertices[1].X));
            for (int tick = FirstVisible; tick <= LastVisible; tick++)
            {
                float where = this.IntervalLocation(tick);
                // Each tick extends TICKHEIGHT above and below the line.
                gr.DrawLine(where, this.m_Vertices[0].Y + TICKHEIGHT, where, this.m_Vertices[0].Y - TICKHEIGHT, resources.CustomPen);

                // Additional marker info
                if (resources.MainBrush != null)
                {
                    // Markers are drawn only when a main brush exists.
                    this.DrawMarker(gr, resources, tick);
                }
            }
        }

        /// <summary>
        /// The base draws no marker; subclasses override this to decorate individual ticks.
        /// </summary>
        protected virtual void DrawMarker(Canvas gr, DrawResources resources, int tick)
        {
        }

        /// <summary>
        /// The text engine is created lazily, and only once, so CustomText can always cast it to
        /// SimpleTextEngine.
        /// </summary>
        public sealed override void CreateText()
        {
            if (this.Text == null)
            {
                this.Text = new SimpleTextEngine(this);
            }
        }

        protected SimpleTextEngine CustomText => (SimpleTextEngine)this.Text;







        internal (bool, NumberLineStyle) NumbersLoad(DataReader reader)
        {
            // The read order must match NumbersSave field for field.
            m_Numbers = reader.ReadInt32();
            this.StartNumbersAt100 = reader.ReadInt32();  // Obsolete, but keep for compatibility
            this.MultiplyDisplay100 = reader.ReadInt32();  // Obsolete,  but keep for compatibility
            if (reader.Version < 107)
            {
                // Files before version 107 stored whole numbers, so the values are scaled to
                // hundredths.
                this.StartNumbersAt100 = this.StartNumbersAt100 * 100;
                this.MultiplyDisplay100 = this.MultiplyDisplay100 * 100;
            }
            this.IterateStep = reader.ReadInt32();
            this.LabelAlternate = reader.ReadBoolean();
            this.NoNegative = reader.ReadBoolean();
            this.m_TextHeight = reader.ReadSingle();
            this.InitialStep = reader.ReadInt32();
            m_IntervalWidth = reader.ReadSingle();

            Highlight = reader.ReadListInteger().ToArray();
            ShowOnly = reader.ReadListInteger().ToArray();

            // ShowStart and Style are returned rather than stored, so the caller applies them.
            bool ShowStart = reader.ReadBoolean();
            NumberLineStyle Style = NumberLineStyle.Read(reader, this);

            if (reader.Version >= 68)
            {
                this.StartDirection = reader.ReadInt32();
            }

            if (reader.Version >= 69)
            {
                this.NoScrolling = reader.ReadBoolean();
            }

            if (reader.Version >= 85)
            {
                this.SpeakDelta = reader.ReadBoolean();
            }

            if (reader.Version >= 107)
            {
                this.Decimals = reader.ReadBoolean();
            }

            return (ShowStart, Style);
        }

        internal void NumbersSave(DataWriter writer, bool ShowStart = false, NumberLineStyle Style = null)
        {
            writer.Write(m_Numbers);
            // Before version 107, values are written as whole numbers by integer division, so 250
            // hundredths are written as 2.
            if (writer.Version < 107)
            {
                writer.Write(this.StartNumbersAt100 / 100);
                writer.Write(this.MultiplyDisplay100 / 100);
            }
            else
            {
                writer.Write(this.StartNumbersAt100);
                writer.Write(this.MultiplyDisplay100);
            }
            writer.Write(this.IterateStep);
            writer.Write(this.LabelAlternate);
            writer.Write(this.NoNegative);
            writer.Write(this.m_TextHeight);
            writer.Write(this.InitialStep);
            writer.Write(m_IntervalWidth);

            writer.Write(this.Highlight);
            writer.Write(this.ShowOnly);

            writer.Write(ShowStart);
            (Style ?? NumberLineStyle.Default).Write(writer);
            writer.Write(this.StartDirection);
            writer.Write(this.NoScrolling);
            writer.Write(this.SpeakDelta);

            if (writer.Version >= 107)
            {
                writer.Write(this.Decimals);
            }
        }

        public void NumbersCopyFromUndo(NumberLineBase other)
        {
            
            this.UsingNumbers = other.UsingNumbers;
            m_Numbers = other.m_Numbers;
            m_IntervalWidth = other.m_IntervalWidth;
            this.StartNumbersAt100 = other.StartNumbersAt100;
            this.MultiplyDisplay100 = other.MultiplyDisplay100;
            this.IterateStep = other.IterateStep;
            this.LabelAlternate = other.LabelAlternate;
            this.NoNegative = other.NoNegative;
            this.NoScrolling = other.NoScrolling;
            this.m_TextHeight = other.m_TextHeight;
            this.InitialStep = other.InitialStep;
            // The arrays are cloned so that the two shapes never share a list.
            this.ShowOnly = (int[])other.ShowOnly.Clone();
            this.Highlight = (int[])other.Highlight.Clone();
            StartDirection = other.StartDirection;
            SpeakDelta = other.SpeakDelta;
            this.Decimals = other.Decimals;
        }


    }
}
