using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Splash
{
    public abstract partial class Shape
    {
        /// <summary>
        /// Lays out the text of a shape as fragments (each is drawn in one piece; Fragment.Bounds are in the text coordinates of
        /// the shape, see SetTextTransforms), and edits it at the caret.  Also draws the text, the selection and the caret
        /// </summary>
        public abstract class TextEngine
        {
            /// <summary>A rectangle large enough to lay out any text in, for measuring</summary>
            public static readonly RectangleF BIGRECTANGLE = new RectangleF(0, 0, 100000, 100000);
            /// <summary>True while the blinking caret is shown</summary>
            public static bool g_CaretAnimateState = true;
            /// <summary>True to skip the next blink, so that the caret stays visible just after it has moved</summary>
            public static bool g_CaretSkipAnimate;
            private static Timer g_CaretTimer;
            private const int CARETBLINKINTERVAL = 530;
            private const float CARETWIDTH = 0.4f;

            /// <summary>Text is measured in a font this many times the size used, as measurements are rounded to whole pixels</summary>
            private const float MEASURESCALE = 10;
            private static readonly Dictionary<string, Font> g_MeasureFonts = new Dictionary<string, Font>();

            public readonly Shape Parent;
            protected List<Fragment> m_Fragments = new List<Fragment>();

            protected TextEngine(Shape parent)
            {
                Parent = parent;
            }

            #region Fragments
            public virtual List<Fragment> Fragments => m_Fragments;

            public Fragment this[int index] => Fragments[index];

            public int Count => Fragments.Count;

            /// <summary>Lays out the text from the fragment given (the earlier fragments are unchanged)</summary>
            public abstract void FormatText(int fromFragmentIndex = 0);

            /// <summary>Discards the layout, so that the text is laid out again when next needed</summary>
            public virtual void ClearFormatInfo()
            { }

            /// <summary>Updates the text transforms of the shape (and the layout if the space for the text has changed)</summary>
            public virtual void CheckLayout()
            {
                Parent.SetTextTransforms();
            }

            /// <summary>The font in which the fragment is drawn (in data units); coordScale is that of the drawing, or -1 for measuring</summary>
            public virtual Font FragmentFont(Fragment fragment, float coordScale) => null;

            /// <summary>The X position of the character offset within the fragment, from its left</summary>
            public virtual float CharacterX(Fragment fragment, int characterOffset) => fragment.CharacterOffsetWithin(characterOffset, Parent);

            /// <summary>The number of characters in the fragment at which the caret can be (excluding any line break at its end)</summary>
            protected static int VisibleLength(Fragment fragment)
            {
                string text = fragment.Text ?? "";
                if (text.EndsWith("\r\n"))
                    return text.Length - 2;
                if (text.EndsWith("\r") || text.EndsWith("\n"))
                    return text.Length - 1;
                return text.Length;
            }
            #endregion

            #region Text
            /// <summary>All of the text (null if the shape has none)</summary>
            public virtual string GetText() => Parent.m_Label;

            public virtual void SetText(string text)
            {
                Parent.m_Label = text;
                ClearFormatInfo();
            }

            /// <summary>The text styles used (the shape's own, and any used by parts of the text)</summary>
            public virtual IEnumerable<TextStyleC> GetAllUsedTextStyles()
            {
                yield return Parent.TextStyle;
            }

            public virtual void Load(DataReader reader)
            { }

            public virtual void Save(DataWriter writer)
            { }

            /// <summary>Copies the text held by the other engine (the shape copies its own label and style)</summary>
            public virtual void CopyFrom(TextEngine other)
            {
                ClearFormatInfo();
            }
            #endregion

            #region Editing
            /// <summary>Types the text at the caret (replacing any selection)</summary>
            public virtual VerbResult TextType(string text) => VerbResult.Unexpected;

            /// <summary>Deletes the character after (forwards) or before the caret, or the selection</summary>
            public virtual VerbResult TextTypeDelete(bool forwards) => VerbResult.Unexpected;

            /// <summary>Moves the caret (or with moveSelection, the end of the selection) by the number of characters</summary>
            public virtual void CaretMove(int delta, bool moveSelection)
            { }

            /// <summary>Moves the caret up or down by lines; false if there is no line in that direction</summary>
            public virtual bool CaretMoveLine(int delta, bool moveSelection) => false;

            /// <summary>Moves the caret to the start (direction &lt; 0) or end of the line</summary>
            public virtual void CaretHomeEnd(int direction, bool moveSelection)
            { }

            /// <summary>
            /// The location at the offset within all of the text.  Where the offset falls at the join of two fragments it is
            /// placed in the earlier fragment if preferEarlier, otherwise in the later one
            /// </summary>
            public virtual TextLocation LocationFromTotal(int total, bool preferEarlier)
            {
                List<Fragment> list = Fragments;
                if (list.Count == 0)
                    return new TextLocation();
                total = Math.Max(0, total);
                for (int index = 0; index < list.Count; index++)
                {
                    Fragment fragment = list[index];
                    int end = fragment.StartOffset + VisibleLength(fragment);
                    if (total < fragment.StartOffset)
                    {
                        if (preferEarlier && index > 0)
                            return new TextLocation(list[index - 1], VisibleLength(list[index - 1]), Parent);
                        return new TextLocation(fragment, 0, Parent);
                    }
                    if (total <= end)
                    {
                        bool join = total == end && index < list.Count - 1 && list[index + 1].StartOffset == total;
                        if (join && !preferEarlier)
                            continue;
                        return new TextLocation(fragment, total - fragment.StartOffset, Parent);
                    }
                }
                Fragment last = list[list.Count - 1];
                return new TextLocation(last, VisibleLength(last), Parent);
            }

            /// <summary>The location nearest to the point (text coordinates)</summary>
            public virtual TextLocation LocationFromPoint(PointF point)
            {
                List<Fragment> list = Fragments;
                if (list.Count == 0)
                    return new TextLocation();
                // the row of fragments nearest vertically, then the fragment and character nearest horizontally
                float rowY = list.OrderBy(fragment => point.Y < fragment.Bounds.Top ? fragment.Bounds.Top - point.Y : point.Y > fragment.Bounds.Bottom ? point.Y - fragment.Bounds.Bottom : 0).First().Bounds.Y;
                Fragment best = null;
                int bestOffset = 0;
                float bestDistance = float.MaxValue;
                foreach (Fragment fragment in list.Where(fragment => Math.Abs(fragment.Bounds.Y - rowY) < 0.01f || fragment.Bounds.Top <= point.Y && fragment.Bounds.Bottom >= point.Y))
                    for (int offset = 0; offset <= VisibleLength(fragment); offset++)
                    {
                        float distance = Math.Abs(fragment.Bounds.X + CharacterX(fragment, offset) - point.X);
                        if (distance < bestDistance)
                        {
                            best = fragment;
                            bestOffset = offset;
                            bestDistance = distance;
                        }
                    }
                return best == null ? new TextLocation() : new TextLocation(best, bestOffset, Parent);
            }
            #endregion

            #region Drawing
            /// <summary>Draws the fragments (in text coordinates)</summary>
            public virtual void DrawText(Canvas gr, DrawResources resources)
            {
                if (resources.TextBrush == null)
                    return;
                foreach (Fragment fragment in Fragments)
                {
                    int length = VisibleLength(fragment);
                    if (length > 0)
                        gr.DrawString(fragment.Text.Substring(0, length), FragmentFont(fragment, resources.CoordScale), resources.TextBrush, fragment.Bounds.Location, GraphicsUtilities.StringFormatFindCharacter);
                }
            }

            /// <summary>Highlights the selected text (in text coordinates)</summary>
            public virtual void DrawTextSelection(Canvas gr, DrawResources resources)
            {
                if (!Parent.HasSelection)
                    return;
                int start = SelectionRange[0].CharacterTotal;
                int end = SelectionRange[1].CharacterTotal;
                using (Fill fill = gr.CreateFill(Color.LightBlue))
                    foreach (Fragment fragment in Fragments)
                    {
                        int from = Math.Max(start, fragment.StartOffset) - fragment.StartOffset;
                        int to = Math.Min(end, fragment.StartOffset + VisibleLength(fragment)) - fragment.StartOffset;
                        if (to <= from)
                            continue;
                        float left = fragment.Bounds.X + CharacterX(fragment, from);
                        float right = fragment.Bounds.X + CharacterX(fragment, to);
                        gr.Rectangle(new RectangleF(left, fragment.Bounds.Y, right - left, fragment.Bounds.Height), null, fill);
                    }
            }

            /// <summary>Draws the caret at the location (in text coordinates)</summary>
            public virtual void DrawCaret(Canvas gr, TextLocation location)
            {
                Fragment fragment = location.Fragment;
                float x = fragment.Bounds.X + CharacterX(fragment, location.CharacterOffset);
                gr.Rectangle(x - CARETWIDTH / 2, fragment.Bounds.Y, CARETWIDTH, fragment.CaretLineHeight, null, gr.BlackBrush);
            }

            /// <summary>Redraws the selected text</summary>
            public void InvalidateSelection()
            {
                Parent.Parent?.NotifyIndirectChange(Parent, ChangeAffects.RepaintNeeded);
            }

            /// <summary>Redraws the caret at the location</summary>
            public static void CaretInvalidate(TextLocation location)
            {
                if (!location.IsValid)
                    return;
                float height = Math.Max(location.LineHeight, 1);
                RectangleF area = new RectangleF(location.Location.X - height, location.Location.Y - height, height * 2, height * 3);
                location.Shape.Parent?.NotifyIndirectChange(location.Shape, ChangeAffects.RepaintNeeded, area);
            }

            /// <summary>Starts the caret blinking</summary>
            internal static void StartCaretTimer()
            {
                if (g_CaretTimer == null)
                {
                    g_CaretTimer = new Timer { Interval = CARETBLINKINTERVAL };
                    g_CaretTimer.Tick += CaretTimer_Tick;
                }
                g_CaretTimer.Enabled = true;
            }

            private static void CaretTimer_Tick(object sender, EventArgs e)
            {
                if (CaretShape == null)
                {
                    g_CaretTimer.Enabled = false;
                    g_CaretAnimateState = true;
                    return;
                }
                if (g_CaretSkipAnimate)
                {
                    g_CaretSkipAnimate = false;
                    return;
                }
                g_CaretAnimateState = !g_CaretAnimateState;
                CaretInvalidate(Caret);
            }
            #endregion

            #region Fonts and measuring
            /// <summary>The size of the em of the style in data units (the style gives points)</summary>
            public static float EmSize(TextStyleC style) => style.Size * 25.4f / 72;

            /// <summary>A font for the style, in data units multiplied by scale (the caller must dispose it)</summary>
            public static Font CreateFont(TextStyleC style, float scale = 1)
            {
                float size = Math.Max(EmSize(style) * scale, 0.01f);
                try
                {
                    return new Font(style.Face ?? TextStyleC.DEFAULTFACE, size, style.Style, GraphicsUnit.World);
                }
                catch (ArgumentException)
                {
                    return new Font(FontFamily.GenericSansSerif, size, style.Style, GraphicsUnit.World);
                }
            }

            internal static string FontKey(TextStyleC style) => style.Face + "|" + style.Size + "|" + (int)style.Style;

            private static Font MeasureFont(TextStyleC style)
            {
                string key = FontKey(style);
                if (!g_MeasureFonts.TryGetValue(key, out Font font))
                {
                    font = CreateFont(style, MEASURESCALE);
                    g_MeasureFonts.Add(key, font);
                }
                return font;
            }

            /// <summary>The width of the text in the style (data units)</summary>
            public static float MeasureWidth(string text, TextStyleC style)
            {
                if (string.IsNullOrEmpty(text))
                    return 0;
                return Canvas.MeasurementInstance.MeasureString(text, MeasureFont(style), 1000000, GraphicsUtilities.StringFormatFindCharacter).Width / MEASURESCALE;
            }

            /// <summary>The distance between lines of the style (data units)</summary>
            public static float LineHeight(TextStyleC style)
            {
                Font font = MeasureFont(style);
                return font.FontFamily.GetLineSpacing(font.Style) * EmSize(style) / font.FontFamily.GetEmHeight(font.Style);
            }

            /// <summary>The height above the baseline of the style (data units)</summary>
            public static float Ascent(TextStyleC style)
            {
                Font font = MeasureFont(style);
                return font.FontFamily.GetCellAscent(font.Style) * EmSize(style) / font.FontFamily.GetEmHeight(font.Style);
            }
            #endregion
        }

        /// <summary>
        /// The text engine of a label, or other plain text in one style: the text is the m_Label of the shape, wrapped to
        /// TextAllowedWidth and aligned within the text area of the shape.  Also gives the font (Font, after EnsureFont) to
        /// shapes which draw intrinsic text of their own
        /// </summary>
        public class SimpleTextEngine : TextEngine
        {
            protected Font m_Font;
            private string m_FontKey;
            /// <summary>The space for the text when it was last laid out</summary>
            private SizeF m_FormattedArea;
            private float m_FormattedWidth;

            /// <summary>The fragments are made when the text is first laid out</summary>
            public SimpleTextEngine(Shape parent) : base(parent)
            {
                m_Fragments = null;
            }

            #region Font
            /// <summary>The font of the text style, in data units; see EnsureFont</summary>
            public Font Font => m_Font;

            /// <summary>Creates the font if the style has changed (coordScale as for FragmentFont)</summary>
            public void EnsureFont(float coordScale = -1)
            {
                TextStyleC style = Parent.TextStyle;
                string key = FontKey(style);
                if (m_Font != null && key == m_FontKey)
                    return;
                m_Font?.Dispose();
                m_Font = CreateFont(style);
                m_FontKey = key;
            }

            internal virtual void DiscardFont()
            {
                m_Font?.Dispose();
                m_Font = null;
            }

            public override Font FragmentFont(Fragment fragment, float coordScale)
            {
                EnsureFont(coordScale);
                return m_Font;
            }

            public override float CharacterX(Fragment fragment, int characterOffset)
            {
                string text = fragment.Text ?? "";
                return MeasureWidth(text.Substring(0, Math.Max(0, Math.Min(characterOffset, text.Length))), StyleOf(fragment));
            }

            /// <summary>The style of the text in the fragment</summary>
            protected virtual TextStyleC StyleOf(Fragment fragment) => Parent.TextStyle;
            #endregion

            #region Layout
            public override List<Fragment> Fragments
            {
                get
                {
                    if (m_Fragments == null)
                        FormatText();
                    return m_Fragments;
                }
            }

            public override void ClearFormatInfo()
            {
                m_Fragments = null;
            }

            public override void CheckLayout()
            {
                base.CheckLayout();
                if (!m_FormattedArea.Equals(Parent.m_TextArea) || Parent.TextAllowedWidth != m_FormattedWidth)
                    ClearFormatInfo();
            }

            public override void FormatText(int fromFragmentIndex = 0)
            {
                int caret = Parent.HasCaret && Caret.IsValid ? Caret.CharacterTotal : -1;
                Parent.SetTextTransforms();
                TextStyleC style = Parent.TextStyle;
                string text = GetText() ?? "";
                float width = Parent.TextAllowedWidth;
                List<Fragment> list = new List<Fragment>();
                int start = 0;
                while (true)
                {
                    int breakAt = text.IndexOfAny(new[] { '\r', '\n' }, start);
                    string paragraph = breakAt < 0 ? text.Substring(start) : text.Substring(start, breakAt - start);
                    WrapParagraph(paragraph, start, width, style, list);
                    if (breakAt < 0)
                        break;
                    list[list.Count - 1].HardBreak = true;
                    start = breakAt + (text[breakAt] == '\r' && breakAt + 1 < text.Length && text[breakAt + 1] == '\n' ? 2 : 1);
                }
                float lineHeight = LineHeight(style);
                float[] widths = list.Select(fragment => MeasureWidth(fragment.Text.TrimEnd(' '), style)).ToArray();
                float areaWidth = width > 0 ? width : widths.Max();
                float y = 0;
                for (int index = 0; index < list.Count; index++)
                {
                    Fragment fragment = list[index];
                    fragment.Index = index;
                    fragment.Bounds = new RectangleF(AlignedX(style.Alignment, areaWidth, widths[index]), y, MeasureWidth(fragment.Text, style), lineHeight);
                    y += lineHeight;
                }
                m_Fragments = list;
                NoteFormattedArea(width);
                CheckTextVerticalPositions(false);
                Parent.DiscardBounds();
                if (caret >= 0)
                    Parent.SetCaretLocation(LocationFromTotal(caret, false), false);
            }

            /// <summary>Records the space for the text in which it has been laid out (see CheckLayout)</summary>
            protected void NoteFormattedArea(float width)
            {
                m_FormattedArea = Parent.m_TextArea;
                m_FormattedWidth = width;
            }

            /// <summary>Adds the fragments for one paragraph, broken into lines no wider than width (if it is positive)</summary>
            private static void WrapParagraph(string paragraph, int start, float width, TextStyleC style, List<Fragment> list)
            {
                int lineStart = 0;
                while (true)
                {
                    string rest = paragraph.Substring(lineStart);
                    if (width <= 0 || MeasureWidth(rest.TrimEnd(' '), style) <= width)
                    {
                        list.Add(new Fragment { Text = rest, StartOffset = start + lineStart });
                        return;
                    }
                    // the longest run of whole words which fits; else as many characters as fit (at least one)
                    int length = 0;
                    for (int index = 1; index <= rest.Length; index++)
                        if ((index == rest.Length || rest[index] == ' ') && rest[index - 1] != ' ')
                        {
                            if (MeasureWidth(rest.Substring(0, index), style) > width)
                                break;
                            length = index;
                        }
                    if (length > 0)
                        while (length < rest.Length && rest[length] == ' ')
                            length++;
                    else
                    {
                        length = 1;
                        while (length < rest.Length && MeasureWidth(rest.Substring(0, length + 1), style) <= width)
                            length++;
                    }
                    list.Add(new Fragment { Text = rest.Substring(0, length), StartOffset = start + lineStart });
                    lineStart += length;
                }
            }

            protected static float AlignedX(StringAlignment alignment, float areaWidth, float width)
            {
                switch (alignment)
                {
                    case StringAlignment.Center:
                        return (areaWidth - width) / 2;
                    case StringAlignment.Far:
                        return areaWidth - width;
                }
                return 0;
            }

            /// <summary>
            /// Places the lines vertically within the text area (following the vertical alignment of the style); for text along a
            /// line the text is below it (Near), centred on it or above it.  extraLineSpace is added between the lines
            /// </summary>
            protected virtual void CheckTextVerticalPositions(bool verticalAlignChanged, float extraLineSpace = 0)
            {
                List<Fragment> list = m_Fragments;
                if (list == null || list.Count == 0)
                    return;
                float top = list.Min(fragment => fragment.Bounds.Top);
                float height = list.Max(fragment => fragment.Bounds.Bottom) - top;
                float area = Parent.m_TextArea.Height;
                float offset = 0;
                switch (Parent.TextStyle.VerticalAlignment)
                {
                    case StringAlignment.Center:
                        offset = (area - height) / 2;
                        break;
                    case StringAlignment.Far:
                        offset = area - height;
                        break;
                }
                offset -= top;
                int line = 0;
                float previousY = float.NaN;
                foreach (Fragment fragment in list)
                {
                    if (!float.IsNaN(previousY) && fragment.Bounds.Y != previousY)
                        line++;
                    previousY = fragment.Bounds.Y;
                    fragment.Bounds.Y += offset + line * extraLineSpace;
                }
            }

            /// <summary>Sets the position of the fragment within the text (here, left aligned on its line); true if it started a new line</summary>
            internal virtual bool PlaceFragment(Fragment newFragment)
            {
                TextStyleC style = Parent.TextStyle;
                Fragment previous = newFragment.Index > 0 && newFragment.Index <= m_Fragments.Count ? m_Fragments[newFragment.Index - 1] : null;
                newFragment.Bounds.Size = new SizeF(MeasureWidth(newFragment.Text, style), LineHeight(style));
                if (previous == null)
                {
                    newFragment.Bounds.Location = PointF.Empty;
                    return true;
                }
                if (previous.HardBreak)
                {
                    newFragment.Bounds.Location = new PointF(0, previous.Bounds.Bottom);
                    return true;
                }
                newFragment.Bounds.Location = new PointF(previous.Bounds.Right, previous.Bounds.Y);
                return false;
            }
            #endregion

            #region Editing
            /// <summary>Inserts the text at the offset within all of the text</summary>
            protected virtual void InsertAt(int total, string text)
            {
                Parent.m_Label = (Parent.m_Label ?? "").Insert(total, text);
            }

            /// <summary>Removes the characters at the offset within all of the text</summary>
            protected virtual void RemoveRange(int start, int length)
            {
                Parent.m_Label = (Parent.m_Label ?? "").Remove(start, length);
            }

            public override VerbResult TextType(string text)
            {
                if (Parent.IsProtected(ProtectOptions.Text))
                    return VerbResult.Rejected;
                if (string.IsNullOrEmpty(text))
                    return VerbResult.Unchanged;
                RectangleF before = Parent.RefreshBounds();
                if (Parent.HasSelection)
                    DeleteSelection();
                int total = Math.Min(Math.Max(Caret.CharacterTotal, 0), (GetText() ?? "").Length);
                InsertAt(total, text);
                return Changed(total + text.Length, false, before);
            }

            public override VerbResult TextTypeDelete(bool forwards)
            {
                if (Parent.IsProtected(ProtectOptions.Text))
                    return VerbResult.Rejected;
                RectangleF before = Parent.RefreshBounds();
                if (Parent.HasSelection)
                {
                    int start = DeleteSelection();
                    return Changed(start, false, before);
                }
                string text = GetText() ?? "";
                int total = Math.Min(Math.Max(Caret.CharacterTotal, 0), text.Length);
                if (forwards)
                {
                    if (total >= text.Length)
                        return VerbResult.Unchanged;
                    RemoveRange(total, text[total] == '\r' && total + 1 < text.Length && text[total + 1] == '\n' ? 2 : 1);
                    return Changed(total, false, before);
                }
                if (total <= 0)
                    return VerbResult.Unchanged;
                int length = total >= 2 && text[total - 2] == '\r' && text[total - 1] == '\n' ? 2 : 1;
                RemoveRange(total - length, length);
                return Changed(total - length, true, before);
            }

            /// <summary>Removes the selected text; returns where it started</summary>
            private int DeleteSelection()
            {
                int start = SelectionRange[0].CharacterTotal;
                int end = SelectionRange[1].CharacterTotal;
                Parent.ClearSelection(true);
                if (end > start)
                    RemoveRange(start, end - start);
                return start;
            }

            /// <summary>After the text has changed: lays it out again, puts the caret at the offset and redraws</summary>
            private VerbResult Changed(int caretTotal, bool preferEarlier, RectangleF before)
            {
                ClearFormatInfo();
                FormatText();
                Parent.SetCaretLocation(LocationFromTotal(caretTotal, preferEarlier), true);
                Parent.DiscardBounds();
                Parent.Parent?.NotifyIndirectChange(Parent, ChangeAffects.RepaintNeeded | ChangeAffects.Bounds, RectangleF.Union(before, Parent.RefreshBounds()));
                return VerbResult.Continuing;
            }

            /// <summary>Moves the caret, or the end of the selection, to the location</summary>
            private void MoveTo(TextLocation location, bool moveSelection)
            {
                if (!location.IsValid)
                    return;
                if (!moveSelection)
                {
                    Parent.ClearSelection(true);
                    Parent.SetCaretLocation(location, true);
                }
                else if (location.Equals(Caret))
                    Parent.ClearSelection(true);
                else
                    Parent.SelectTextTo(location);
            }

            private TextLocation MovingLocation(bool moveSelection) => moveSelection && Parent.HasSelection ? SelectionLocation : Caret;

            public override void CaretMove(int delta, bool moveSelection)
            {
                TextLocation from = MovingLocation(moveSelection);
                int total = Math.Min(Math.Max(from.CharacterTotal + delta, 0), (GetText() ?? "").Length);
                MoveTo(LocationFromTotal(total, delta < 0), moveSelection);
            }

            public override bool CaretMoveLine(int delta, bool moveSelection)
            {
                TextLocation from = MovingLocation(moveSelection);
                if (!from.IsValid)
                    return false;
                float x = from.Fragment.Bounds.X + CharacterX(from.Fragment, from.CharacterOffset);
                float y = from.Fragment.Bounds.Y;
                // the nearest line of fragments above or below
                IEnumerable<Fragment> candidates = Fragments.Where(fragment => delta < 0 ? fragment.Bounds.Y < y - 0.01f : fragment.Bounds.Y > y + 0.01f);
                if (!candidates.Any())
                    return false;
                Fragment target = delta < 0 ? candidates.OrderByDescending(fragment => fragment.Bounds.Y).First() : candidates.OrderBy(fragment => fragment.Bounds.Y).First();
                MoveTo(LocationFromPoint(new PointF(x, target.Bounds.Y + target.Bounds.Height / 2)), moveSelection);
                return true;
            }

            public override void CaretHomeEnd(int direction, bool moveSelection)
            {
                TextLocation from = MovingLocation(moveSelection);
                if (!from.IsValid)
                    return;
                List<Fragment> row = Fragments.Where(fragment => Math.Abs(fragment.Bounds.Y - from.Fragment.Bounds.Y) < 0.01f).OrderBy(fragment => fragment.Bounds.X).ToList();
                if (!row.Contains(from.Fragment))
                    row = new List<Fragment> { from.Fragment };
                Fragment fragment2 = direction < 0 ? row.First() : row.Last();
                MoveTo(new TextLocation(fragment2, direction < 0 ? 0 : VisibleLength(fragment2), Parent), moveSelection);
            }
            #endregion

            public override void CopyFrom(TextEngine other)
            {
                base.CopyFrom(other);
                if (Parent.HasCaret)
                    FormatText();
            }
        }

        /// <summary>
        /// The text engine of shapes whose only text is drawn by the shape itself (such as the numbers of a scale); it gives the
        /// font and has no fragments
        /// </summary>
        public class IntrinsicTextEngine : SimpleTextEngine
        {
            public IntrinsicTextEngine(Shape parent) : base(parent)
            { }

            public override void FormatText(int fromFragmentIndex = 0)
            {
                m_Fragments = new List<Fragment>();
            }

            public override VerbResult TextType(string text) => VerbResult.Unexpected;

            public override VerbResult TextTypeDelete(bool forwards) => VerbResult.Unexpected;
        }
    }
}
