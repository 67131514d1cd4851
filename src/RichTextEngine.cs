using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Splash
{
    /// <summary>
    /// A run of text in one style within a RichTextEngine.  A run is on one line; a run whose text ends with a line break
    /// ends its line (Line is the number of the line, counted from 0)
    /// </summary>
    public class RichFragment : Fragment
    {
        private Shape.TextStyleC m_Style;
        public int Line;
        /// <summary>The height above the baseline of the text of this run (data units; set when laid out)</summary>
        public float Ascent;

        /// <param name="style">The style of the run; null to use the style of the shape</param>
        public RichFragment(Shape.TextStyleC style)
        {
            m_Style = style;
            Text = "";
        }

        /// <summary>The style of the run (null if it uses the style of the shape)</summary>
        public Shape.TextStyleC Style => m_Style;

        public void AssignStyleObject(Shape.TextStyleC style)
        {
            m_Style = style;
        }

        public override float CharacterOffsetWithin(int characterOffset, Shape shape)
        {
            characterOffset = Math.Max(0, Math.Min(characterOffset, Text.Length));
            return Shape.TextEngine.MeasureWidth(Text.Substring(0, characterOffset), m_Style ?? shape.TextStyle);
        }
    }

    /// <summary>
    /// Text made of runs, each with its own style (the runs are the fragments, and hold the text).  The lines are not wrapped;
    /// they are aligned within TextAllowedWidth (or the widest line)
    /// </summary>
    public class RichTextEngine : Shape.SimpleTextEngine
    {
        private bool m_Formatted;
        private readonly Dictionary<string, Font> m_Fonts = new Dictionary<string, Font>();

        public RichTextEngine(Shape parent) : base(parent)
        {
            m_Fragments = new List<Fragment> { new RichFragment(null) };
        }

        public RichFragment Rich(int index) => (RichFragment)m_Fragments[index];

        private IEnumerable<RichFragment> Runs => m_Fragments.Cast<RichFragment>();

        private Shape.TextStyleC StyleOf(RichFragment run) => run.Style ?? Parent.TextStyle;

        protected override Shape.TextStyleC StyleOf(Fragment fragment) => StyleOf((RichFragment)fragment);

        #region Text
        public override string GetText() => string.Concat(Runs.Select(run => run.Text));

        /// <summary>Replaces the text with plain text (in the style of the shape)</summary>
        public override void SetText(string text)
        {
            m_Fragments = new List<Fragment>();
            AddRuns(text ?? "", null, 0);
            EndWithLine();
            m_Formatted = false;
        }

        /// <summary>Adds runs for the text (one for each line) at the index</summary>
        private void AddRuns(string text, Shape.TextStyleC style, int index)
        {
            int start = 0;
            do
            {
                int breakAt = text.IndexOfAny(new[] { '\r', '\n' }, start);
                int end = breakAt < 0 ? text.Length : breakAt + (text[breakAt] == '\r' && breakAt + 1 < text.Length && text[breakAt + 1] == '\n' ? 2 : 1);
                m_Fragments.Insert(index++, new RichFragment(style) { Text = text.Substring(start, end - start) });
                start = end;
            } while (start < text.Length);
        }

        public override IEnumerable<Shape.TextStyleC> GetAllUsedTextStyles()
        {
            return new[] { Parent.TextStyle }.Concat(Runs.Where(run => run.Style != null).Select(run => run.Style)).Distinct();
        }

        /// <summary>The runs on the line</summary>
        public IEnumerable<RichFragment> GetLineFragments(int line) => Runs.Where(run => run.Line == line);

        public override void Save(DataWriter writer)
        {
            writer.Write(m_Fragments.Count);
            foreach (RichFragment run in Runs)
            {
                writer.Write(run.Text);
                writer.Write(run.Style != null);
                run.Style?.Write(writer);
            }
        }

        public override void Load(DataReader reader)
        {
            int count = reader.ReadInt32();
            m_Fragments = new List<Fragment>();
            for (int index = 0; index < count; index++)
            {
                string text = reader.ReadString();
                m_Fragments.Add(new RichFragment(reader.ReadBoolean() ? Shape.TextStyleC.Read(reader) : null) { Text = text });
            }
            if (m_Fragments.Count == 0)
                m_Fragments.Add(new RichFragment(null));
            m_Formatted = false;
        }

        public override void CopyFrom(Shape.TextEngine other)
        {
            if (other is RichTextEngine rich)
                m_Fragments = rich.Runs.Select(run => (Fragment)new RichFragment(run.Style?.Clone()) { Text = run.Text, Line = run.Line }).ToList();
            base.CopyFrom(other);
        }
        #endregion

        #region Layout
        public override List<Fragment> Fragments
        {
            get
            {
                if (!m_Formatted)
                    FormatText();
                return m_Fragments;
            }
        }

        public override void ClearFormatInfo()
        {
            m_Formatted = false;
        }

        public override void FormatText(int fromFragmentIndex = 0)
        {
            int caret = Parent.HasCaret && Shape.Caret.IsValid ? Shape.Caret.CharacterTotal : -1;
            Parent.EnsureTextTransforms();
            // number the lines and offsets
            int line = 0, offset = 0, index = 0;
            foreach (RichFragment run in Runs)
            {
                run.Index = index++;
                run.Line = line;
                run.StartOffset = offset;
                offset += run.Text.Length;
                run.HardBreak = VisibleLength(run) < run.Text.Length;
                if (run.HardBreak)
                    line++;
            }
            // measure the runs, and place them on their lines (on a common baseline)
            float width = Parent.TextAllowedWidth;
            var lines = Runs.GroupBy(run => run.Line).ToList();
            float areaWidth = width;
            foreach (RichFragment run in Runs)
            {
                Shape.TextStyleC style = StyleOf(run);
                run.Bounds.Size = new SizeF(MeasureWidth(run.Text.Substring(0, VisibleLength(run)), style), LineHeight(style));
                run.Ascent = Ascent(style);
            }
            if (areaWidth <= 0)
                areaWidth = lines.Max(group => group.Sum(run => run.Bounds.Width));
            float y = 0;
            foreach (var group in lines)
            {
                float ascent = group.Max(run => run.Ascent);
                float descent = group.Max(run => run.Bounds.Height - run.Ascent);
                float x = AlignedX(Parent.TextStyle.Alignment, areaWidth, group.Sum(run => run.Bounds.Width));
                foreach (RichFragment run in group)
                {
                    run.Bounds.Location = new PointF(x, y + ascent - run.Ascent);
                    x += run.Bounds.Width;
                }
                y += ascent + descent;
            }
            m_Formatted = true;
            NoteFormattedArea(width);
            CheckTextVerticalPositions(false);
            Parent.DiscardBounds();
            if (caret >= 0)
                Parent.SetCaretLocation(LocationFromTotal(caret, false), false);
        }

        /// <summary>
        /// Where the next line would start (data coordinates), if it were in the given style.  Used while the text is being
        /// built (before it is laid out), when the origin of the shape is the baseline of the first line
        /// </summary>
        public PointF GetNextLineStart(Shape.TextStyleC style)
        {
            Parent.EnsureTextTransforms();
            float y = Runs.Where(run => run.Line > 0).GroupBy(run => run.Line).Sum(group => group.Max(run => LineHeight(StyleOf(run))));
            y += LineHeight(style ?? Parent.TextStyle);
            return Parent.TextToPage(new PointF(0, y));
        }

        /// <summary>
        /// Joins the text of the other engine onto the end of this, if it continues this text: on the same line just to the
        /// right, or as the next line.  Returns true if it was joined (the other shape is then redundant)
        /// </summary>
        public bool TryMerge(RichTextEngine other)
        {
            if (other == null || other == this || string.IsNullOrEmpty(other.GetText()))
                return false;
            List<Fragment> ours = Fragments;
            List<Fragment> theirs = other.Fragments;
            RectangleF ourLast = Parent.TextToPage(ours[ours.Count - 1].Bounds);
            RectangleF ourAll = Parent.CalculateTextBounds(false);
            RectangleF theirFirst = other.Parent.TextToPage(theirs[0].Bounds);
            RectangleF theirAll = other.Parent.CalculateTextBounds(false);
            bool lastEndsLine = ((RichFragment)ours[ours.Count - 1]).HardBreak;
            bool sameLine = !lastEndsLine && Math.Abs(theirFirst.Bottom - ourLast.Bottom) < 0.5f && theirFirst.Left >= ourLast.Right - 0.5f && theirFirst.Left - ourLast.Right < ourLast.Height;
            bool nextLine = !sameLine && Math.Abs(theirFirst.Top - ourAll.Bottom) < 1 && Math.Abs(theirAll.Left - ourAll.Left) < 1;
            if (!sameLine && !nextLine)
                return false;
            if (nextLine && !lastEndsLine)
                ours[ours.Count - 1].Text += "\r\n";
            foreach (RichFragment run in other.Runs)
                m_Fragments.Add(new RichFragment(run.Style?.Clone() ?? other.Parent.TextStyle.Clone()) { Text = run.Text });
            if (Parent is TextLine line && line.TextWidth > 0)
                line.SetTextWidth(Math.Max(ourAll.Right, theirAll.Right) - ourAll.Left + 1);
            m_Formatted = false;
            FormatText();
            Parent.DiscardBounds();
            return true;
        }
        #endregion

        #region Editing
        protected override void InsertAt(int total, string text)
        {
            TextLocation location = LocationFromTotal(total, true);
            RichFragment run = (RichFragment)location.Fragment;
            int index = m_Fragments.IndexOf(run);
            string after = run.Text.Substring(location.CharacterOffset);
            run.Text = run.Text.Substring(0, location.CharacterOffset);
            m_Fragments.RemoveAt(index);
            AddRuns(run.Text + text + after, run.Style, index);
            EndWithLine();
            m_Formatted = false;
        }

        /// <summary>Adds an empty run after a line break at the very end, so that the caret can be on the new line</summary>
        private void EndWithLine()
        {
            RichFragment last = Rich(m_Fragments.Count - 1);
            if (VisibleLength(last) < last.Text.Length)
                m_Fragments.Add(new RichFragment(last.Style));
        }

        protected override void RemoveRange(int start, int length)
        {
            int offset = 0;
            foreach (RichFragment run in Runs.ToList())
            {
                int from = Math.Max(start, offset) - offset;
                int to = Math.Min(start + length, offset + run.Text.Length) - offset;
                offset += run.Text.Length;
                if (to > from)
                    run.Text = run.Text.Remove(from, to - from);
            }
            // runs left empty are removed, unless the text is empty; runs are joined where a line break has been removed
            Shape.TextStyleC first = Rich(0).Style;
            m_Fragments.RemoveAll(run => run.Text == "");
            if (m_Fragments.Count == 0)
                m_Fragments.Add(new RichFragment(first));
            EndWithLine();
            m_Formatted = false;
        }
        #endregion

        #region Drawing
        public override Font FragmentFont(Fragment fragment, float coordScale)
        {
            Shape.TextStyleC style = StyleOf((RichFragment)fragment);
            string key = FontKey(style);
            if (!m_Fonts.TryGetValue(key, out Font font))
            {
                font = CreateFont(style);
                m_Fonts.Add(key, font);
            }
            return font;
        }

        internal override void DiscardFont()
        {
            base.DiscardFont();
            foreach (Font font in m_Fonts.Values)
                font.Dispose();
            m_Fonts.Clear();
        }

        public override void DrawText(Canvas gr, Shape.DrawResources resources)
        {
            if (resources.TextBrush == null)
                return;
            foreach (RichFragment run in Fragments)
            {
                int length = VisibleLength(run);
                if (length == 0)
                    continue;
                string text = run.Text.Substring(0, length);
                if (run.Style == null)
                    gr.DrawString(text, FragmentFont(run, resources.CoordScale), resources.TextBrush, run.Bounds.Location, GraphicsUtilities.StringFormatFindCharacter);
                else
                    using (Fill fill = gr.CreateFill(Color.FromArgb(resources.EdgeAlpha * run.Style.Colour.A / 255, run.Style.Colour)))
                        gr.DrawString(text, FragmentFont(run, resources.CoordScale), fill, run.Bounds.Location, GraphicsUtilities.StringFormatFindCharacter);
            }
        }
        #endregion
    }
}
