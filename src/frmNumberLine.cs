/*
 * A dialog that edits the settings of a number line or number arc line. FillUI copies the line's
 * values into the controls, showing hundredths as decimals and int.MinValue as a blank box.
 * WriteToData passes the line to the transaction, writes the controls back, converting the other
 * way, and then calls EditorModified. Closing with OK is cancelled, with a message, while Valid
 * rejects the text boxes. The use-numbers box appears only for the arc line and the show-start box
 * only for the number line.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Splash
{
    /// <summary>
    /// The settings of a number line or number arc line: the first number and the value of each interval, how many intervals
    /// (blank to fit the length), the step counted at a time and the starting point (blank for the first number), the numbers
    /// shown only or highlighted (lists separated by commas) and the options for labels, counting and speech
    /// </summary>
    internal class frmNumberLine : FormX
    {
        /// <summary>
        /// The line being edited; it is not changed until WriteToData.
        /// </summary>
        private readonly NumberLineBase m_Line;
        private readonly CheckBox chkUseNumbers = new CheckBox { Name = "chkUseNumbers", Text = "[NumberLine_UseNumbers]", AutoSize = true, Location = new Point(12, 12) };
        /// <summary>
        /// Both number boxes are limited to NumberLine.MAXIMUM, and the interval's minimum of 0.01
        /// means it is never zero or negative.
        /// </summary>
        private readonly NumericUpDown nudStart = new NumericUpDown { Name = "nudStart", Minimum = -NumberLine.MAXIMUM, Maximum = NumberLine.MAXIMUM, Location = new Point(200, 40), Width = 100 };
        private readonly NumericUpDown nudInterval = new NumericUpDown { Name = "nudInterval", Minimum = 0.01M, Maximum = NumberLine.MAXIMUM, Location = new Point(200, 70), Width = 100 };
        /// <summary>
        /// Blank means no count; otherwise a whole number from 2 to NumberLine.MAXIMUM is accepted.
        /// </summary>
        private readonly TextBox txtNumbers = new TextBox { Name = "txtNumbers", Location = new Point(200, 100), Width = 100 };
        private readonly NumericUpDown nudStep = new NumericUpDown { Name = "nudStep", Minimum = 1, Maximum = 100, Location = new Point(200, 130), Width = 100 };
        /// <summary>
        /// Blank means none; otherwise a whole number within plus or minus NumberLine.MAXIMUM.
        /// </summary>
        private readonly TextBox txtInitial = new TextBox { Name = "txtInitial", Location = new Point(200, 160), Width = 100 };
        /// <summary>
        /// Both lists are parsed by StringToNumberList, and a null result fails validation.
        /// </summary>
        private readonly TextBox txtShowOnly = new TextBox { Name = "txtShowOnly", Location = new Point(200, 190), Width = 180 };
        private readonly TextBox txtHighlight = new TextBox { Name = "txtHighlight", Location = new Point(200, 220), Width = 180 };
        private readonly CheckBox chkDecimals = new CheckBox { Name = "chkDecimals", Text = "[NumberLine_Decimals]", AutoSize = true, Location = new Point(12, 250) };
        private readonly CheckBox chkLabelAlternate = new CheckBox { Name = "chkLabelAlternate", Text = "[NumberLine_LabelAlternate]", AutoSize = true, Location = new Point(12, 276) };
        private readonly CheckBox chkNoNegative = new CheckBox { Name = "chkNoNegative", Text = "[NumberLine_NoNegative]", AutoSize = true, Location = new Point(12, 302) };
        private readonly CheckBox chkNoScrolling = new CheckBox { Name = "chkNoScrolling", Text = "[NumberLine_NoScrolling]", AutoSize = true, Location = new Point(12, 328) };
        private readonly CheckBox chkBackwards = new CheckBox { Name = "chkBackwards", Text = "[NumberLine_Backwards]", AutoSize = true, Location = new Point(12, 354) };
        private readonly CheckBox chkSpeakDelta = new CheckBox { Name = "chkSpeakDelta", Text = "[NumberLine_SpeakDelta]", AutoSize = true, Location = new Point(12, 380) };
        private readonly CheckBox chkShowStart = new CheckBox { Name = "chkShowStart", Text = "[NumberLine_ShowStart]", AutoSize = true, Location = new Point(12, 406) };
        /// <summary>
        /// Filled only when OK is refused.
        /// </summary>
        private readonly Label lblError = new Label { Name = "lblError", AutoSize = true, ForeColor = Color.Red, Location = new Point(12, 432) };

        public frmNumberLine(NumberLineBase line)
        {
            m_Line = line;
            Text = "[NumberLine_Title]";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ClientSize = new Size(400, 494);
            // Each button's DialogResult closes the form with that result, and FormClosing checks
            // it.
            Button btnOK = new Button { Text = "[OK]", DialogResult = DialogResult.OK, Location = new Point(220, 458) };
            Button btnCancel = new Button { Text = "[Cancel]", DialogResult = DialogResult.Cancel, Location = new Point(310, 458) };
            Controls.AddRange(new Control[] { chkUseNumbers,
                new Label { Text = "[NumberLine_Start]", AutoSize = true, Location = new Point(12, 43) }, nudStart,
                new Label { Text = "[NumberLine_Interval]", AutoSize = true, Location = new Point(12, 73) }, nudInterval,
                new Label { Text = "[NumberLine_Numbers]", AutoSize = true, Location = new Point(12, 103) }, txtNumbers,
                new Label { Text = "[NumberLine_Step]", AutoSize = true, Location = new Point(12, 133) }, nudStep,
                new Label { Text = "[NumberLine_Initial]", AutoSize = true, Location = new Point(12, 163) }, txtInitial,
                new Label { Text = "[NumberLine_ShowOnly]", AutoSize = true, Location = new Point(12, 193) }, txtShowOnly,
                new Label { Text = "[NumberLine_Highlight]", AutoSize = true, Location = new Point(12, 223) }, txtHighlight,
                chkDecimals, chkLabelAlternate, chkNoNegative, chkNoScrolling, chkBackwards, chkSpeakDelta, chkShowStart, lblError, btnOK, btnCancel });
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            // only the number arc line can be without numbers; only the number line marks where counting starts
            chkUseNumbers.Visible = line is NumberArcLine;
            chkShowStart.Visible = line is NumberLine;
            chkUseNumbers.CheckedChanged += (s, e) => EnableNumbers();
            // Turning decimals on gives both number boxes two decimal places; turning it off gives
            // none.
            chkDecimals.CheckedChanged += (s, e) => nudStart.DecimalPlaces = nudInterval.DecimalPlaces = chkDecimals.Checked ? 2 : 0;
            FormClosing += (s, e) =>
            {
                // Only OK is validated; Cancel closes whatever the boxes hold.
                if (DialogResult == DialogResult.OK && !Valid())
                {
                    lblError.Text = Strings.Item("NumberLine_Invalid");
                    e.Cancel = true;
                }
            };
        }

        private void EnableNumbers()
        {
            // This also covers labels and the error label. For an arc line without numbers, only
            // the use-numbers box, the direction box and the buttons stay enabled. While the box
            // is hidden everything stays enabled.
            foreach (Control control in Controls)
                if (control != chkUseNumbers && control != chkBackwards && !(control is Button))
                    control.Enabled = chkUseNumbers.Checked || !chkUseNumbers.Visible;
        }

        /// <summary>Reads a whole number from the box: blank gives int.MinValue (meaning none); false if not a number</summary>
        private static bool TryReadOptional(TextBox box, out int value)
        {
            // A blank box stops at the first test and keeps int.MinValue. Text that does not parse
            // makes int.TryParse set 0 and return false. So "" gives true and int.MinValue, " 7 "
            // gives true and 7, and "x" gives false and 0.
            value = int.MinValue;
            return box.Text.Trim() == "" || int.TryParse(box.Text.Trim(), out value);
        }

        private bool Valid()
        {
            // && binds before ||: text that is not a number fails, and so does a given count
            // outside 2 to NumberLine.MAXIMUM, such as "1".
            if (!TryReadOptional(txtNumbers, out int numbers) || numbers != int.MinValue && (numbers < 2 || numbers > NumberLine.MAXIMUM))
                return false;
            if (!TryReadOptional(txtInitial, out int initial) || initial != int.MinValue && Math.Abs(initial) > NumberLine.MAXIMUM)
                return false;
            return NumberLineBase.StringToNumberList(txtShowOnly.Text) != null && NumberLineBase.StringToNumberList(txtHighlight.Text) != null;
        }

        protected internal override void FillUI()
        {
            // A number line, having no such option, shows the box checked, which keeps every
            // control enabled.
            chkUseNumbers.Checked = (m_Line as NumberArcLine)?.UseNumbers ?? true;
            // Checked when the line says so or either hundredths value is not whole; 250
            // hundredths is a whole 2.5? No: 250 % 100 = 50, so it is checked. This runs before
            // the values are set, so its CheckedChanged sets the decimal places first.
            chkDecimals.Checked = m_Line.Decimals || m_Line.StartNumbersAt100 % 100 != 0 || m_Line.MultiplyDisplay100 % 100 != 0;
            // Clamped because assigning a Value outside Minimum to Maximum throws; 250 hundredths
            // gives 2.5.
            nudStart.Value = Math.Max(nudStart.Minimum, Math.Min(nudStart.Maximum, m_Line.StartNumbersAt100 / 100M));
            nudInterval.Value = Math.Max(nudInterval.Minimum, Math.Min(nudInterval.Maximum, m_Line.MultiplyDisplay100 / 100M));
            // int.MinValue is shown as a blank box.
            txtNumbers.Text = m_Line.Numbers == int.MinValue ? "" : m_Line.Numbers.ToString();
            nudStep.Value = Math.Max(nudStep.Minimum, Math.Min(nudStep.Maximum, m_Line.IterateStep));
            txtInitial.Text = m_Line.InitialStep == int.MinValue ? "" : m_Line.InitialStep.ToString();
            txtShowOnly.Text = NumberLineBase.NumberListToString(m_Line.ShowOnly);
            txtHighlight.Text = NumberLineBase.NumberListToString(m_Line.Highlight);
            chkLabelAlternate.Checked = m_Line.LabelAlternate;
            chkNoNegative.Checked = m_Line.NoNegative;
            chkNoScrolling.Checked = m_Line.NoScrolling;
            chkBackwards.Checked = m_Line.StartDirection < 0;
            chkSpeakDelta.Checked = m_Line.SpeakDelta;
            chkShowStart.Checked = (m_Line as NumberLine)?.ShowStart ?? false;
            // Called directly because CheckedChanged fires only when the check state actually
            // changes.
            EnableNumbers();
        }

        public override void WriteToData(Transaction transaction)
        {
            // The line is passed to the transaction before any of its fields change.
            transaction.Edit(m_Line);
            m_Line.Decimals = chkDecimals.Checked;
            // Decimals become hundredths, rounded: 2.5 becomes 250.
            m_Line.StartNumbersAt100 = (int)Math.Round(nudStart.Value * 100);
            m_Line.MultiplyDisplay100 = (int)Math.Round(nudInterval.Value * 100);
            m_Line.IterateStep = (int)nudStep.Value;
            // A blank box writes int.MinValue.
            TryReadOptional(txtInitial, out m_Line.InitialStep);
            m_Line.ShowOnly = NumberLineBase.StringToNumberList(txtShowOnly.Text);
            m_Line.Highlight = NumberLineBase.StringToNumberList(txtHighlight.Text);
            m_Line.LabelAlternate = chkLabelAlternate.Checked;
            m_Line.NoNegative = chkNoNegative.Checked;
            m_Line.NoScrolling = chkNoScrolling.Checked;
            // Backwards is stored as -1 and forwards as 1; FillUI treats any negative value as
            // backwards.
            m_Line.StartDirection = chkBackwards.Checked ? -1 : 1;
            m_Line.SpeakDelta = chkSpeakDelta.Checked;
            if (m_Line is NumberLine numberLine)
                numberLine.ShowStart = chkShowStart.Checked;
            if (m_Line is NumberArcLine arcLine)
                arcLine.UseNumbers = chkUseNumbers.Checked;
            TryReadOptional(txtNumbers, out int numbers);
            m_Line.Numbers = numbers;
            // Called once, after every field has been written.
            m_Line.EditorModified();
        }
    }
}
