namespace Splash
{
    public partial interface IMainEditor
    {
        /// <summary>Shows the palette for the purpose (if the user may have it), and moves the focus to it</summary>
        void TriggerPalette(PalettePurpose purpose);

        /// <summary>Selects the tool with which the user creates shapes (or selects them)</summary>
        void ChangeTool(Shape.Shapes tool);

        /// <summary>Shows or hides the grid of the current page</summary>
        /// <param name="storeUndo">True to record the change so that it can be undone</param>
        void ChangeGridVisible(bool visible, bool storeUndo);

        /// <summary>Applies the value of the parameter to the selected shapes, and makes it the current value (for new shapes)</summary>
        void SetParameterValue(int value, Parameters parameter);
    }
}
