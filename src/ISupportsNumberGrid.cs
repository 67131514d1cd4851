namespace Splash
{
    /// <summary>A shape which can take the place of a number grid cell: a number grid moving on finds it and continues in it</summary>
    public interface ISupportsNumberGrid
    {
        /// <summary>Whether the cell has any content (so it is not replaced as if empty)</summary>
        /// <param name="ignoreIntercellAndBorders">Just check for numeric, symbolic and crossed-out values</param>
        bool HasContent(bool ignoreIntercellAndBorders = false);
    }
}
