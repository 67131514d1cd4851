/*
 * Shows a modal dialog with four colour pickers for the text, background, selected and border
 * colours of one button style in a Config. The constructor fills the pickers from the style it is
 * given. Display first calls EnsureUserResources on the config and then runs the dialog. On OK it
 * builds a fresh ButtonStyle from the pickers, puts it at the same index and marks the config
 * changed.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Splash.ConfigEdit
{
    /// <summary>
    /// Edits the colours of one of the user's button styles (0: action buttons; 1: buttons which show a selection)
    /// </summary>
    internal class frmUserButtonStyle : FormX
    {
        /// <summary>
        /// The pickers are fields so that Display can read their colours after the dialog closes
        /// and before the form is disposed.
        /// </summary>
        private readonly ColourPicker colText = new ColourPicker { Location = new Point(180, 12), Size = new Size(60, 23) };
        private readonly ColourPicker colBackground = new ColourPicker { Location = new Point(180, 42), Size = new Size(60, 23) };
        private readonly ColourPicker colSelected = new ColourPicker { Location = new Point(180, 72), Size = new Size(60, 23) };
        private readonly ColourPicker colBorder = new ColourPicker { Location = new Point(180, 102), Size = new Size(60, 23) };

        private frmUserButtonStyle(ButtonStyle style)
        {
            Text = "[Config_ButtonStyle]";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(300, 176);
            Button btnOK = new Button { Text = "[OK]", DialogResult = DialogResult.OK, Location = new Point(120, 140) };
            Button btnCancel = new Button { Text = "[Cancel]", DialogResult = DialogResult.Cancel, Location = new Point(210, 140) };
            // Each label sits 4 pixels below the top of its picker, and the four rows are 30
            // pixels apart (12, 42, 72, 102).
            Controls.AddRange(new Control[] {
                new Label { Text = "[Config_ButtonStyle_Text]", AutoSize = true, Location = new Point(12, 16) }, colText,
                new Label { Text = "[Config_ButtonStyle_Background]", AutoSize = true, Location = new Point(12, 46) }, colBackground,
                new Label { Text = "[Config_ButtonStyle_Selected]", AutoSize = true, Location = new Point(12, 76) }, colSelected,
                new Label { Text = "[Config_ButtonStyle_Border]", AutoSize = true, Location = new Point(12, 106) }, colBorder,
                btnOK, btnCancel });
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            // The pickers start from the style's current colours, so OK with no edits writes the
            // same colours back as a new object.
            colText.CurrentColour = style.TextColour;
            colBackground.CurrentColour = style.BackgroundColour;
            colSelected.CurrentColour = style.SelectedColour;
            colBorder.CurrentColour = style.BorderColour;
            InitialiseX();
        }

        /// <summary>Edits the style (by index) of the config, replacing it with the user's own if OK</summary>
        public static DialogResult Display(Config config, int index)
        {
            // Runs before ButtonStyle is indexed, so the style that is read and then replaced
            // comes from the list as it stands after this call.
            config.EnsureUserResources();
            using (frmUserButtonStyle frm = new frmUserButtonStyle(config.ButtonStyle[index]))
            {
                // ShowDialog is called with no owner window here.
                DialogResult result = frm.ShowDialog();
                if (result == DialogResult.OK)
                {
                    // a new object, as the one replaced may be shared with the state kept for undo
                    config.ButtonStyle[index] = new ButtonStyle { TextColour = frm.colText.CurrentColour, BackgroundColour = frm.colBackground.CurrentColour,
                        SelectedColour = frm.colSelected.CurrentColour, BorderColour = frm.colBorder.CurrentColour };
                    // Changed is set only on OK; cancelling leaves both the style list and the
                    // flag untouched.
                    config.Changed = true;
                }
                // The caller gets the dialog result unchanged, which lets it tell OK from cancel.
                return result;
            }
        }
    }
}
