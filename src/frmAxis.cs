/*
 * Edits an Axis in a fixed dialog. FillUI copies the axis's values into the boxes, the closing
 * handler refuses OK until the entries parse, and WriteToData copies them back inside a
 * transaction. Numbers are read and written in the current culture, and a blank interval is stored
 * as NaN.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace Splash
{
    /// <summary>
    /// The properties of an axis: the values at its ends, the interval between the ticks (blank for automatic), how the numbers
    /// are written and how often, and whether zero is shown
    /// </summary>
    internal class frmAxis : FormX
    {
        private readonly Axis m_Axis;
        private readonly TextBox txtStart = new TextBox { Location = new Point(160, 12), Width = 100 };
        private readonly TextBox txtEnd = new TextBox { Location = new Point(160, 42), Width = 100 };
        private readonly TextBox txtInterval = new TextBox { Location = new Point(160, 72), Width = 100 };
        private readonly TextBox txtFormat = new TextBox { Location = new Point(160, 102), Width = 100 };
        private readonly NumericUpDown nudNumberInterval = new NumericUpDown { Minimum = 1, Maximum = 100, Location = new Point(160, 132), Width = 100 };
        private readonly CheckBox chkOmit = new CheckBox { Text = "[Axis_OmitNumbers]", AutoSize = true, Location = new Point(12, 162) };
        private readonly CheckBox chkHideZero = new CheckBox { Text = "[Axis_HideZero]", AutoSize = true, Location = new Point(12, 188) };
        private readonly Label lblError = new Label { AutoSize = true, ForeColor = Color.Red, Location = new Point(12, 214) };

        public frmAxis(Axis axis)
        {
            m_Axis = axis;
            Text = "[Axis_Properties]";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ClientSize = new Size(300, 276);
            Button btnOK = new Button { Text = "[OK]", DialogResult = DialogResult.OK, Location = new Point(120, 240) };
            Button btnCancel = new Button { Text = "[Cancel]", DialogResult = DialogResult.Cancel, Location = new Point(210, 240) };
            Controls.AddRange(new Control[] { new Label { Text = "[Axis_Start]", AutoSize = true, Location = new Point(12, 15) }, txtStart,
                new Label { Text = "[Axis_End]", AutoSize = true, Location = new Point(12, 45) }, txtEnd,
                new Label { Text = "[Axis_TickInterval]", AutoSize = true, Location = new Point(12, 75) }, txtInterval,
                new Label { Text = "[Axis_Format]", AutoSize = true, Location = new Point(12, 105) }, txtFormat,
                new Label { Text = "[Axis_NumberInterval]", AutoSize = true, Location = new Point(12, 135) }, nudNumberInterval,
                chkOmit, chkHideZero, lblError, btnOK, btnCancel });
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            // Hiding the numbers disables the format box. Setting chkOmit in FillUI fires this
            // handler too, so the box starts in the matching state.
            chkOmit.CheckedChanged += (s, e) => txtFormat.Enabled = !chkOmit.Checked;
            FormClosing += (s, e) =>
            {
                // OK is refused when start or end does not parse, when they are equal, or when a
                // non-blank interval does not parse or is not positive. For example, start 0, end
                // 10 and a blank interval pass, but an interval of -2 shows the error and keeps
                // the form open. Cancel closes without checks.
                if (DialogResult == DialogResult.OK && (!TryRead(txtStart, out float start) || !TryRead(txtEnd, out float end) || start == end
                    || txtInterval.Text.Trim() != "" && (!TryRead(txtInterval, out float interval) || interval <= 0)))
                {
                    lblError.Text = Strings.Item("Axis_Invalid");
                    e.Cancel = true;
                }
            };
        }

        private static bool TryRead(TextBox box, out float value)
        {
            // Uses the current culture, matching the ToString calls in FillUI, so a value shown
            // with a decimal comma reads back.
            return float.TryParse(box.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out value);
        }

        protected internal override void FillUI()
        {
            txtStart.Text = m_Axis.StartValue.ToString();
            txtEnd.Text = m_Axis.EndValue.ToString();
            txtInterval.Text = float.IsNaN(m_Axis.TickInterval) ? "" : m_Axis.TickInterval.ToString();
            chkOmit.Checked = !m_Axis.ShowLabels;
            txtFormat.Text = m_Axis.ShowLabels ? m_Axis.LabelFormat : "";
            // NumericUpDown throws on a Value outside its range, so the stored interval is
            // clamped: 0 becomes 1 and 250 becomes 100.
            nudNumberInterval.Value = Math.Max(1, Math.Min(100, m_Axis.NumberInterval));
            chkHideZero.Checked = m_Axis.HideZero;
        }

        public override void WriteToData(Transaction transaction)
        {
            // The axis is passed to the transaction before any of its fields is changed.
            transaction.Edit(m_Axis);
            // The closing check has already parsed these on OK, so the out parameters receive the
            // entered numbers.
            TryRead(txtStart, out m_Axis.StartValue);
            TryRead(txtEnd, out m_Axis.EndValue);
            // A blank interval fails to parse and is stored as NaN.
            m_Axis.TickInterval = TryRead(txtInterval, out float interval) ? interval : float.NaN;
            m_Axis.TickIntervalWasRejected = false;
            // With numbers omitted, the typed format is ignored and Axis.OMIT_FORMAT is stored
            // instead.
            m_Axis.LabelFormat = chkOmit.Checked ? Axis.OMIT_FORMAT : txtFormat.Text;
            m_Axis.NumberInterval = (int)nudNumberInterval.Value;
            m_Axis.HideZero = chkHideZero.Checked;
            m_Axis.EditorModified();
        }
    }
}
