namespace Splash.PDF
{
    using System;
    using System.Linq;

    internal class RichTextEngineWithPDF : RichTextEngine
    {
        private bool m_NextNewLine;
        public RichTextEngineWithPDF(Shape s) : base(s) { }

        public Shape.VerbResult AddPDFText(string text, Shape.TextStyleC styleToUse = null)
        {
            try
            {
                text = text.Replace("\r\n", "\r");

                //extract the slabs from the character range affected
                var fragmentIndex = m_Fragments.Count - 1;
                var fragment = Rich(fragmentIndex);
                //Check whether at start of text that the style can be applied to existing fragment, because it is empty
                if (fragmentIndex == 0 && string.IsNullOrEmpty(fragment.Text))
                {
                    Parent.TextStyle = styleToUse;//Should be OK for other Shapes with null
                    fragment.AssignStyleObject(styleToUse);
                }

                if (!object.Equals(styleToUse, fragment.Style) || m_NextNewLine)
                {
                    //Style doesn't match, so format the new style into a new fragment
                    fragment = new RichFragment(styleToUse) { Line = fragment.Line, Index = fragment.Index + 1 };
                    m_Fragments.Add(fragment);
                    fragmentIndex++;

                    if (m_NextNewLine)
                        fragment.Line++;
                    m_NextNewLine = false;
                }

                fragment.Text += text;
            }
            catch (IndexOutOfRangeException)
            {
                PlatformUtilities.LogSubError("IndexOutOfRangeException in TextType.  HasSelection=" + Parent.HasSelection + ", Caret.CharacterTotal=" + Shape.Caret.CharacterTotal + ", label length=" + Parent.LabelText.Length, false);
                CaretHomeEnd(1, false);
                return Shape.VerbResult.Rejected;
            }

            return Shape.VerbResult.Continuing;
        }

        public void StartNewLine()
        {
            m_NextNewLine = true;
            var fragment = Rich(m_Fragments.Count() - 1);
            fragment.Text += "\r\n";
        }

        public void EndPDFText()
        {
            var l = (TextLine)Parent;
            l.SetTextWidth(100000);

            FormatText();
            //get the width of the bounds
            var width = Geometry.UnionRectangles(m_Fragments.Select(f => f.Bounds)).Width;
            //set the width of the text to fit the measured text
            l.SetTextWidth(width + 6);

            //measure the height again, to get the hight of the first line fragments
            var ascent = GetLineFragments(0).Select(f => f.Ascent).Max();
            //Offset the text to adjust for the font ascent, because it is an insertion point, not the page position
            var extra = new TransformMove(0, -ascent);
            l.ApplyTransformation(extra);

            Parent.DiscardBounds();
        }
    }
}
