using System.Drawing;
using System.Windows.Forms;

namespace Splash
{
    /// <summary>
    /// Asks how a jigsaw should be made from the image: the number of columns and lines of pieces, and whether to shuffle them
    /// </summary>
    internal class frmJigsawOptions : FormX
    {
        private readonly NumericUpDown nudColumns = new NumericUpDown { Minimum = 1, Maximum = 20, Value = 4, Location = new Point(160, 12) };
        private readonly NumericUpDown nudLines = new NumericUpDown { Minimum = 1, Maximum = 20, Value = 3, Location = new Point(160, 42) };
        private readonly CheckBox chkShuffle = new CheckBox { Text = "[Jigsaw_Shuffle]", Checked = true, AutoSize = true, Location = new Point(12, 74) };
        private readonly Label lblError = new Label { AutoSize = true, ForeColor = Color.Red, Location = new Point(12, 104) };

        public frmJigsawOptions(Image image)
        {
            Text = "[Jigsaw_Options]";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ClientSize = new Size(300, 170);
            Button btnOK = new Button { Text = "[OK]", DialogResult = DialogResult.OK, Location = new Point(120, 132) };
            Button btnCancel = new Button { Text = "[Cancel]", DialogResult = DialogResult.Cancel, Location = new Point(210, 132) };
            Controls.AddRange(new Control[] { new Label { Text = "[Jigsaw_Columns]", AutoSize = true, Location = new Point(12, 14) }, nudColumns,
                new Label { Text = "[Jigsaw_Lines]", AutoSize = true, Location = new Point(12, 44) }, nudLines, chkShuffle, lblError, btnOK, btnCancel });
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            // Suggest pieces of roughly square shape, for the proportions of the image
            if (image != null && image.Height > 0)
                nudColumns.Value = System.Math.Max(1, System.Math.Min(20, (int)System.Math.Round(nudLines.Value * image.Width / (decimal)image.Height)));
            FormClosing += (s, e) =>
            {
                // Mono does not always take a number typed into a box into its Value (only the arrows), so the typed text is taken first
                foreach (NumericUpDown box in new[] { nudColumns, nudLines })
                    if (decimal.TryParse(box.Text, out decimal typed))
                        box.Value = System.Math.Max(box.Minimum, System.Math.Min(box.Maximum, typed));
                if (DialogResult == DialogResult.OK && nudColumns.Value * nudLines.Value > Jigsaw.MAXIMUMPIECES)
                {
                    lblError.Text = Strings.Item("Jigsaw_TooManyPieces", Jigsaw.MAXIMUMPIECES.ToString());
                    e.Cancel = true;
                }
            };
            InitialiseX();
        }

        public Jigsaw.CreateOptions Options => new Jigsaw.CreateOptions { Success = true, Columns = (int)nudColumns.Value, Lines = (int)nudLines.Value, Shuffle = chkShuffle.Checked };
    }
}
