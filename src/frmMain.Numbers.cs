/*
 * Gives the view's current number grid, and sets how grids move after typing, storing that choice
 * as a parameter and announcing it.
 */
namespace Splash
{
    public partial class frmMain
    {
        public NumberGrid CurrentNumberGrid()
        {
            return m_View.TypingShape(true) as NumberGrid;
        }

        public void ChangeNumberGridAutoMove(NumberGrid.AutoMoves move)
        {
            NumberGrid.AutoMove = move;
            Globals.SetParameterValue((int)move, Parameters.Action_NumberGridAutoMove);
            Globals.Notify(Globals.Notifications.VerbApplicabilityChanged);
        }
    }
}
