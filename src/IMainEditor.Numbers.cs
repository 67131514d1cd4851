namespace Splash
{
    public partial interface IMainEditor
    {
        /// <summary>The number grid cell being typed in (null if none)</summary>
        NumberGrid CurrentNumberGrid();

        /// <summary>Sets the direction in which number grid cells move on after typing</summary>
        void ChangeNumberGridAutoMove(NumberGrid.AutoMoves move);
    }
}
