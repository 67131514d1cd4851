namespace Splash
{
    /// <summary>The standard line widths, as indices into ParameterSupport.StandardLineWidths</summary>
    public enum BorderWidths
    {
        Thin,
        Medium,
        Standard,
        Thick,
        VeryThick
    }

    /// <summary>Information about the parameters (see Parameters) shared by the palettes and the shapes</summary>
    public static class ParameterSupport
    {
        /// <summary>The line widths offered to the user, in hundredths of the data unit (as Parameters.LineWidth)</summary>
        public static readonly int[] StandardLineWidths = { 25, 50, 100, 200, 300 };

        /// <summary>The name of a palette for the parameter, as shown to the user</summary>
        public static string GetParameterTypeName(Parameters parameter)
        {
            return Strings.Item("Palette_" + parameter);
        }
    }
}
