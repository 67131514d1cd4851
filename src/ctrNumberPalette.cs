/*
 * Shows one toggle-style button for each automatic-move choice of the number grid. Clicking a
 * button performs that choice's action and then re-reads NumberGrid.AutoMove, so the checked
 * button follows the grid's setting rather than the click.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Splash.Functions;

namespace Splash
{
    /// <summary>
    /// The palette of the number grid (PalettePurpose.Specials.Number): buttons choosing where the cell being typed in moves
    /// once it has a digit (NumberGrid.AutoMove)
    /// </summary>
    [ToolboxItem(false)]
    public class ctrNumberPalette : PalettePanel
    {
        private const int BUTTONSIZE = 36;
        private readonly ButtonPanel pnlAutoMove = new ButtonPanel { ButtonSize = BUTTONSIZE, Dock = DockStyle.Fill, Name = "pnlAutoMove" };

        public ctrNumberPalette()
        {
            Name = "ctrNumber";
            foreach (NumberGrid.AutoMoves move in new[] { NumberGrid.AutoMoves.Off, NumberGrid.AutoMoves.Left, NumberGrid.AutoMoves.Right })
            {
                NumberGridAutoMoveAction action = new NumberGridAutoMoveAction(move);
                // AutoCheck is off, so a click never toggles the box by itself and only
                // ReflectSelection sets Checked; the sample image is 8 pixels smaller than the
                // button.
                CheckBox button = new CheckBox { Appearance = Appearance.Button, AutoCheck = false, Image = action.CreateSampleImage(BUTTONSIZE - 8), Tag = action, Name = "chk" + move };
                button.OrangeWhenSelected();
                button.Click += (s, e) =>
                {
                    Globals.PerformAction(action, ClickPosition.Sources.VerbButton);
                    ReflectSelection();
                };
                pnlAutoMove.AddExisting(button);
            }
            Controls.Add(pnlAutoMove);
            // The palette is four buttons wide, and its height is whatever the panel needs to lay
            // out its three buttons at that width.
            Size = new Size(BUTTONSIZE * 4, pnlAutoMove.GetPreferredSize(new Size(BUTTONSIZE * 4, 0)).Height);
        }

        protected internal override void ReflectSelection()
        {
            // A button is checked exactly when its action's move equals the grid's current
            // AutoMove.
            foreach (CheckBox button in pnlAutoMove.Controls)
                button.Checked = ((NumberGridAutoMoveAction)button.Tag).Move == NumberGrid.AutoMove;
        }

        public override void SetToolTips(ToolTip tt)
        {
            foreach (CheckBox button in pnlAutoMove.Controls)
                tt.SetToolTip(button, ((NumberGridAutoMoveAction)button.Tag).DescriptionWithAccelerator());
        }
    }
}
