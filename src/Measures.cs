namespace Splash
{
    /// <summary>
    /// Formats lengths (in the units chosen in the settings, scaled by the measuring scale of the settings) and angles for display
    /// </summary>
    public static class Measures
    {
        /// <summary>The units of lengths; stored in the settings (Config.Units), so values must not change</summary>
        public enum Units
        {
            mm,
            cm,
            inch,
            /// <summary>Squares of the grid of the current page (mm if it has no grid)</summary>
            GridSquare
        }

        /// <summary>The format of a whole number of degrees</summary>
        public const string DegreesString = "0°";

        public static Units CurrentUnits => (Units)(Globals.Root?.CurrentConfig?.ReadInteger(Config.Units, (int)Units.mm) ?? (int)Units.mm);

        /// <summary>The length, with the name of its units</summary>
        public static string FormatLength(float length)
        {
            Units units = CurrentUnits;
            if (units == Units.GridSquare && GridSize() <= 0)
                units = Units.mm;
            return FormatLengthWithoutUnits(length) + " " + Strings.Item(units == Units.GridSquare ? "GridSquare_Name" : units.ToString());
        }

        /// <summary>The length (data units, mm) as a number in the current units</summary>
        public static string FormatLengthWithoutUnits(float length)
        {
            float scaled = length * (Globals.Root?.CurrentConfig?.ReadSingle(Config.Measure_Scale, 1) ?? 1);
            switch (CurrentUnits)
            {
                case Units.cm:
                    return (scaled / 10).ToString("0.##");
                case Units.inch:
                    return (scaled / 25.4f).ToString("0.##");
                case Units.GridSquare:
                    float grid = GridSize();
                    if (grid > 0)
                        return (length / grid).ToString("0.##");
                    break;
            }
            return scaled.ToString("0.#");
        }

        /// <summary>The angle (radians) in degrees</summary>
        public static string FormatAngle(float angle)
        {
            return Geometry.Degrees(angle).ToString("0.#") + "°";
        }

        /// <summary>The spacing of the grid of the current page; 0 if it has none</summary>
        private static float GridSize()
        {
            Paper paper = Globals.Root?.CurrentPage?.Paper;
            return paper != null && paper.HasGrid ? paper.XInterval : 0;
        }
    }
}
