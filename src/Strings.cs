using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Splash
{
    /// <summary>
    /// The translatable texts of the user interface, looked up by key.  No table of texts is installed, so a key
    /// gives the key itself.  Texts may contain parameters %0, %1...  Within other text, [Key] marks a key to be
    /// replaced by its text.
    /// </summary>
    public static class Strings
    {
        /// <summary>Two letter code of the current language</summary>
        public static string Language2 { get; private set; } = "EN";

        /// <summary>Loads the table of texts from the folder; none is installed, so the table stays empty</summary>
        public static void Load(string folder)
        {
        }

        public static bool Exists(string key) => false;

        /// <summary>The text for the key (or the key itself if there is none)</summary>
        /// <param name="warnIfMissing">Whether a missing key is logged</param>
        public static string Item(string key, bool warnIfMissing = true)
        {
            return key ?? "";
        }

        /// <summary>The text for the key with %0, %1... replaced by the values given</summary>
        public static string Item(string key, params string[] values)
        {
            string text = Item(key);
            for (int i = 0; i < values.Length; i++)
                text = text.Replace("%" + i, values[i]);
            return text;
        }

        /// <summary>As Item, but never affected by any mode which displays keys instead of texts</summary>
        public static string ItemNoTranslateMode(string key) => Item(key);

        /// <summary>Replaces each [Key] in the text with the text for that key</summary>
        public static string Translate(string text)
        {
            if (string.IsNullOrEmpty(text) || text.IndexOf('[') < 0)
                return text;
            return Regex.Replace(text, @"\[([A-Za-z0-9_.\-]+)\]", match => Item(match.Groups[1].Value));
        }

        /// <summary>Translates the texts of the control, its children, and their tool tips</summary>
        public static void Translate(Control control, ToolTip toolTip = null)
        {
            control.Text = Translate(control.Text);
            if (toolTip != null)
            {
                string tip = toolTip.GetToolTip(control);
                if (!string.IsNullOrEmpty(tip))
                    toolTip.SetToolTip(control, Translate(tip));
            }
            if (control is LinkLabel link && link.Text.IndexOf('{') >= 0)
                AutoLink(link);
            foreach (Control child in control.Controls)
                Translate(child, toolTip);
        }

        /// <summary>
        /// Makes the part of the label's text within {braces} the link (the braces are removed); without braces the
        /// whole text is the link
        /// </summary>
        public static void AutoLink(LinkLabel link)
        {
            string text = link.Text;
            int start = text.IndexOf('{');
            int end = text.IndexOf('}', start + 1);
            link.Links.Clear();
            if (start < 0 || end < 0)
            {
                link.LinkArea = new LinkArea(0, text.Length);
                return;
            }
            link.Text = text.Remove(end, 1).Remove(start, 1);
            link.LinkArea = new LinkArea(start, end - start - 1);
        }
    }
}
