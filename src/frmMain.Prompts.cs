/*
 * Builds the prompt area below the page from the view's prompts, labelling each prompt with the
 * key that does its verb, and shows or hides the prompt and information areas as the settings say.
 * View_PromptsChanged rebuilds the labels only when the texts from PromptText differ from those
 * already shown, and PromptText gets the key through KeyForVerb.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Splash.Functions;

namespace Splash
{
    public partial class frmMain
    {
        private const int PROMPTIMAGESIZE = 24;

        /// <summary>Shows the view's prompts and status text</summary>
        private void View_PromptsChanged()
        {
            lblInfo.Text = m_View.StatusText;
            // The status text is set before this check, so it updates even when the prompts are
            // unchanged. Matching texts, compared in order, leave the existing labels in place.
            if (m_View.Prompts.Select(PromptText).SequenceEqual(pnlPrompts.Controls.Cast<Control>().Select(control => control.Text)))
                return;
            pnlPrompts.SuspendLayout();
            // A copy is enumerated because disposing a control removes it from the panel's
            // Controls while the loop walks them.
            foreach (Control control in pnlPrompts.Controls.Cast<Control>().ToList())
                control.Dispose();
            foreach (Shape.Prompt prompt in m_View.Prompts)
            {
                // An image held by the prompt wins; otherwise one is loaded by name at 24 pixels,
                // and no name gives no image.
                Image image = prompt.Image ?? (string.IsNullOrEmpty(prompt.ImageName) ? null : GUIUtilities.VariableSizeImage(prompt.ImageName, "", PROMPTIMAGESIZE));
                // With an image, the left padding of 28 pixels keeps the text clear of the image
                // at the left, and the minimum height of 24 keeps it unclipped.
                Label label = new Label
                {
                    AutoSize = true,
                    Text = PromptText(prompt),
                    Image = image,
                    ImageAlign = ContentAlignment.MiddleLeft,
                    TextAlign = ContentAlignment.MiddleRight,
                    Padding = new Padding(image == null ? 0 : PROMPTIMAGESIZE + 4, 2, 0, 2),
                    MinimumSize = new Size(0, image == null ? 0 : PROMPTIMAGESIZE)
                };
                pnlPrompts.Controls.Add(label);
            }
            pnlPrompts.ResumeLayout();
        }

        /// <summary>The text of the prompt, after the key which does its verb (if any)</summary>
        internal static string PromptText(Shape.Prompt prompt)
        {
            Codes code = Codes.None;
            // Only the first of Complete, Cancel, Increment and Decrement found, in that order,
            // picks the key, so a prompt with both Cancel and Increment shows Cancel's key.
            if ((prompt.Verbs & Shape.ShapeVerbs.Complete) != 0)
                code = Codes.Complete;
            else if ((prompt.Verbs & Shape.ShapeVerbs.Cancel) != 0)
                code = Codes.Cancel;
            else if ((prompt.Verbs & Shape.ShapeVerbs.Increment) != 0)
                code = Codes.Increment;
            else if ((prompt.Verbs & Shape.ShapeVerbs.Decrement) != 0)
                code = Codes.Decrement;
            // A prompt with none of these verbs, or whose verb has no key, gives just the prompt's
            // own text.
            Keys key = code == Codes.None ? Keys.None : KeyForVerb(code);
            if (key == Keys.None)
                return prompt.ToString();
            return PlatformUtilities.KeyDescription(key) + ": " + prompt;
        }

        /// <summary>Shows or hides the prompts and the information line as the settings say</summary>
        private void ShowPromptAreas()
        {
            AppliedConfig config = Globals.Root.CurrentConfig;
            bool prompts = config.ReadBoolean(Config.Show_Prompts, true);
            bool info = config.ShowAreaSimple(Config.Show_InfoMeasurement);
            pnlPrompts.Visible = prompts;
            lblInfo.Visible = info;
            // The surrounding area is hidden only when both the prompts and the information line
            // are hidden.
            InfoArea.Visible = prompts || info;
        }
    }
}
