/*
 * Shows a modal dialog that lists, as radio buttons, the ways one configuration area can be shown,
 * and returns the user's choice. The constructor reads the area's current value from the edit
 * context and adds one button for each allowed state, checking the current one. Display runs the
 * dialog and reads the checked button's Tag back through Selected.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Splash.ConfigEdit
{
    /// <summary>
    /// Asks how an area of the user interface (such as a palette) is shown
    /// </summary>
    internal class frmShowStateForm : FormX
    {
        /// <summary>
        /// Holds the radio buttons; the TopDown flow stacks each added button below the last, so
        /// AddState sets no location.
        /// </summary>
        private readonly FlowLayoutPanel pnlStates = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, Location = new Point(12, 12), Size = new Size(276, 150) };

        private frmShowStateForm(string key, EditContext context)
        {
            Text = "[Config_ShowState]";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(300, 210);
            Button btnOK = new Button { Text = "[OK]", DialogResult = DialogResult.OK, Location = new Point(120, 172) };
            Button btnCancel = new Button { Text = "[Cancel]", DialogResult = DialogResult.Cancel, Location = new Point(210, 172) };
            Controls.AddRange(new Control[] { pnlStates, btnOK, btnCancel });
            AcceptButton = btnOK;
            CancelButton = btnCancel;

            // A key with no stored value counts as _NotDefined, so the default button starts
            // checked whenever that button is offered.
            Config.ShowStates current = context.HasValue(key) ? AppliedConfig.ParseShowValue(context.ReadString(key)) : Config.ShowStates._NotDefined;
            // At System level no _NotDefined button is added, so if the key has no value there, no
            // button starts checked and Selected can return null even after OK.
            if (context.Level != Config.Levels.System)
                AddState(Config.ShowStates._NotDefined, current);
            AddState(Config.ShowStates.Hide, current);
            AddState(Config.ShowStates.Show, current);
            AddState(Config.ShowStates.ShowOnScreen, current);
            // The callout and on-demand states are listed only when AppliedConfig reports that the
            // area supports them.
            if (AppliedConfig.AreaSupportsCallout(key))
                AddState(Config.ShowStates.ShowAsCallout, current);
            if (AppliedConfig.SupportsOnDemand(key))
                AddState(Config.ShowStates.ShowOnDemand, current);
            InitialiseX();
        }

        private void AddState(Config.ShowStates state, Config.ShowStates current)
        {
            // The _NotDefined entry uses the localised default label; every other state uses its
            // display name from AppliedConfig.
            string text = state == Config.ShowStates._NotDefined ? Strings.Item("Config_Default") : AppliedConfig.ShowValueName(state, true);
            // Tag carries the state back to Selected, and Checked marks the value that the
            // constructor read.
            pnlStates.Controls.Add(new RadioButton { Text = text, Tag = state, Checked = state == current, AutoSize = true });
        }

        private Config.ShowStates? Selected
        {
            get
            {
                // Returns the Tag of the first checked button, or null when none is checked.
                foreach (RadioButton rdo in pnlStates.Controls)
                    if (rdo.Checked)
                        return (Config.ShowStates)rdo.Tag;
                return null;
            }
        }

        /// <summary>The state chosen for the area (_NotDefined for the default); null if cancelled</summary>
        public static Config.ShowStates? Display(string key, EditContext context, Form owner)
        {
            using (frmShowStateForm frm = new frmShowStateForm(key, context))
            {
                // Any result other than OK, including closing the window, gives null; Selected is
                // read before the using block disposes the form.
                if (frm.ShowDialog(owner) != DialogResult.OK)
                    return null;
                return frm.Selected;
            }
        }
    }
}
