/*
 * Edits the settings of one ShapeStack. Its copy count uses int.MaxValue to mean no limit, shown
 * as the Unlimited box. FillUI copies the stack's values into the controls, clamped to their
 * ranges. WriteToData registers the stack with the transaction and writes the controls back.
 * Ticking Unlimited disables the count box.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Splash
{
    /// <summary>
    /// The properties of a stack of shapes: how many copies it holds (or no limit), how it is shown and how far apart the copies are drawn
    /// </summary>
    internal class frmShapeStack : FormX
    {
        private readonly ShapeStack m_Stack;
        private readonly CheckBox chkUnlimited = new CheckBox { Text = "[Stack_Unlimited]", AutoSize = true, Location = new Point(12, 12) };
        /// <summary>
        /// The count is limited to 1 to 1000 unless Unlimited is ticked.
        /// </summary>
        private readonly NumericUpDown nudOriginal = new NumericUpDown { Minimum = 1, Maximum = 1000, Location = new Point(160, 40), Width = 100 };
        private readonly CheckBox chkShowStack = new CheckBox { Text = "[Stack_Show]", AutoSize = true, Location = new Point(12, 70) };
        private readonly CheckBox chkUserBorder = new CheckBox { Text = "[Stack_UserBorder]", AutoSize = true, Location = new Point(12, 96) };
        private readonly NumericUpDown nudSpread = new NumericUpDown { Minimum = 0, Maximum = 100, Location = new Point(160, 124), Width = 100 };

        public frmShapeStack(ShapeStack stack)
        {
            m_Stack = stack;
            Text = "[Stack_Edit]";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ClientSize = new Size(300, 190);
            Button btnOK = new Button { Text = "[OK]", DialogResult = DialogResult.OK, Location = new Point(120, 156) };
            Button btnCancel = new Button { Text = "[Cancel]", DialogResult = DialogResult.Cancel, Location = new Point(210, 156) };
            Controls.AddRange(new Control[] { chkUnlimited, new Label { Text = "[Stack_Number]", AutoSize = true, Location = new Point(12, 43) }, nudOriginal,
                chkShowStack, chkUserBorder, new Label { Text = "[Stack_Spread]", AutoSize = true, Location = new Point(12, 127) }, nudSpread, btnOK, btnCancel });
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            // Because this is attached in the constructor, the Checked value set by FillUI also
            // enables or disables the count box.
            chkUnlimited.CheckedChanged += (s, e) => nudOriginal.Enabled = !chkUnlimited.Checked;
        }

        protected internal override void FillUI()
        {
            chkUnlimited.Checked = m_Stack.Original == int.MaxValue;
            // When unlimited, the count box shows 10 as the value offered if the user unticks
            // Unlimited; otherwise the count is clamped to the box's range, so for example 5000
            // shows as 1000.
            nudOriginal.Value = m_Stack.Original == int.MaxValue ? 10 : System.Math.Max(1, System.Math.Min(1000, m_Stack.Original));
            chkShowStack.Checked = m_Stack.ShowStack;
            chkUserBorder.Checked = m_Stack.UserBorder;
            // Spread is clamped to 0 to 100 because NumericUpDown refuses values outside its
            // range.
            nudSpread.Value = System.Math.Max(0, System.Math.Min(100, m_Stack.Spread));
        }

        public override void WriteToData(Transaction transaction)
        {
            // The stack is registered with the transaction before any of its properties change.
            transaction.Edit(m_Stack);
            // A ticked Unlimited writes int.MaxValue, the same value FillUI reads as unlimited.
            m_Stack.Original = chkUnlimited.Checked ? int.MaxValue : (int)nudOriginal.Value;
            m_Stack.ShowStack = chkShowStack.Checked;
            m_Stack.UserBorder = chkUserBorder.Checked;
            m_Stack.Spread = (int)nudSpread.Value;
        }
    }
}
