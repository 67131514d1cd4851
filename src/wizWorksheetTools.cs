/*
 * Offers one check box per user shape on a wizard page, each tagged with its shape. Display builds
 * the boxes only the first time, so returning with Back keeps the user's ticks. Commit writes
 * every box to the document's user settings under the shape's key and returns a
 * wizWorksheetOptions page, reusing the one from last time when there is one.
 */
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Splash
{
    /// <summary>
    /// Wizard page choosing the tools (shapes) which the pupil may use in the worksheet; the choice is written into the
    /// worksheet's user settings.  Each tool starts as the settings currently allow it
    /// </summary>
    [ToolboxItem(false)]
    public class wizWorksheetTools : UserControl, IWizardPage
    {
        internal readonly FlowLayoutPanel pnlTools = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true, Name = "pnlTools" };
        private WizardWorksheet m_State;

        public wizWorksheetTools()
        {
            Font = new Font("Microsoft Sans Serif", 10F, FontStyle.Regular, GraphicsUnit.Point, 0);
            Controls.Add(pnlTools);
            Controls.Add(new Label { Text = Strings.Item("Worksheet_Tools"), Dock = DockStyle.Top, AutoSize = true });
        }

        public void Display(WizardState state)
        {
            m_State = (WizardWorksheet)state;
            state.Image = Resources.AM.Start_Create_Standard;
            // The boxes already exist when the page is shown again after Back, so they are kept as
            // the user left them.
            if (pnlTools.Controls.Count > 0)
                return;
            // A shape's box starts ticked from the worksheet's own setting when it has one, else
            // from the current config.
            foreach (Shape.Shapes shape in Shape.UserShapes)
                pnlTools.Controls.Add(new CheckBox
                {
                    Text = Strings.Item("Shape_" + shape),
                    Image = GUIUtilities.ShapeImage(shape, 24),
                    ImageAlign = ContentAlignment.MiddleLeft,
                    TextImageRelation = TextImageRelation.ImageBeforeText,
                    Tag = shape,
                    Checked = m_State.Document.UserSettings.ReadBoolean(Config.ShapeEnableKey(shape)) ?? Globals.Root.CurrentConfig.ShapeEnabled(shape),
                    Width = 200,
                    Height = 32
                });
        }

        public IWizardPage Commit(IWizardPage existingNext)
        {
            // Every box is written, ticked or not, so an explicit false is stored for each tool
            // the user clears.
            foreach (CheckBox tool in pnlTools.Controls.OfType<CheckBox>())
                m_State.Document.UserSettings.Write(Config.ShapeEnableKey((Shape.Shapes)tool.Tag), tool.Checked);
            // Any earlier next page that is not a wizWorksheetOptions is replaced; the wizard
            // disposes the replaced page.
            if (!(existingNext is wizWorksheetOptions))
                existingNext = new wizWorksheetOptions();
            return existingNext;
        }

        /// <summary>
        /// Has nothing to stop when hidden.
        /// </summary>
        public void Hiding()
        {
        }

        public bool IsLast => false;
    }
}
