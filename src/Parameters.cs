namespace Splash
{
    /// <summary>
    /// The values which the user sets through the palettes (styles of shapes, the tool...), and the actions which the
    /// palettes carry out (the names with an underscore).  Values below 1000: see PalettePurpose.  Stored in settings,
    /// so values must not change
    /// </summary>
    public enum Parameters
    {
        None = 0,
        LineColour = 1,
        LineWidth = 2,
        LinePattern = 3,
        FillColour = 4,
        FillPattern = 5,
        TextColour = 6,
        FontSize = 7,
        FontStyle = 8,
        FontFace = 9,
        TextAlignment = 10,
        TextVerticalAlignment = 11,
        MarkerType = 12,
        MarkerSize = 13,
        /// <summary>The arrowhead parameters are 14 to 17</summary>
        ArrowheadEndType = 14,
        NumberLineIntervalColour = 20,
        NumberLineIntervalWidth = 21,
        NumberStart = 22,
        Tool = 50,
        ToolFolder = 51,
        Action_ShowGrid = 100,
        Action_Palette = 101,
        Action_Palette_Button = 102,
        Action_PaletteShape = 103,
        Action_Matrix = 104,
        Action_NumberGridAutoMove = 105,
        Action_Symbol = 106,
        Action_TimesItalic = 107,
        Action_Glyph = 108,
        /// <summary>The top line of a number grid cell; the toggles of the other lines follow clockwise</summary>
        Toggle_First = 200,
        Toggle_NumberGridLineRight = 201,
        Toggle_NumberGridLineBottom = 202,
        Toggle_NumberGridLineLeft = 203
    }
}
