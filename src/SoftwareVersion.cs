using System;
using System.Globalization;

namespace Splash
{
    /// <summary>
    /// The version of this software.  Version numbers are hundredths of the displayed version: 312 is shown as "3.12"
    /// </summary>
    public static class SoftwareVersion
    {
        public const float Version = 312;

        public static int MajorVersion => (int)(Version / 100);

        public static string VersionString => VersionStringFromNumber(Version);

        public static string VersionStringFromNumber(float version)
        {
            return (version / 100).ToString("0.00##", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Accepts either the displayed form ("3.12") or the number itself ("312")
        /// </summary>
        public static float VersionNumberFromString(string text)
        {
            float value = float.Parse(text.Trim(), CultureInfo.InvariantCulture);
            if (value < 100)
                value = (float)Math.Round(value * 100, 3);
            return value;
        }
    }
}
