using System;
using System.Globalization;

namespace Splash
{
    /// <summary>
    /// The version of this software.  Version numbers are major * 100 + minor + revision / 10, displayed as major.minor.revision:
    /// 303.1 is "3.03.1"
    /// </summary>
    public static class SoftwareVersion
    {
        public const float Version = 312;

        public static int MajorVersion => (int)(Version / 100);

        public static string VersionString => VersionStringFromNumber(Version);

        public static string VersionStringFromNumber(float version)
        {
            int major = (int)(version / 100);
            int minor = (int)(version - major * 100);
            int revision = (int)Math.Round((version - major * 100 - minor) * 10);
            return major + "." + minor.ToString("00") + "." + revision;
        }

        /// <summary>The number from its displayed form ("3.03.1"), or from the number itself ("303.1")</summary>
        public static float VersionNumberFromString(string text)
        {
            string[] parts = text.Trim().Split('.');
            if (parts.Length == 3)
                return int.Parse(parts[0], CultureInfo.InvariantCulture) * 100 + int.Parse(parts[1], CultureInfo.InvariantCulture) + int.Parse(parts[2], CultureInfo.InvariantCulture) / 10f;
            return float.Parse(text.Trim(), CultureInfo.InvariantCulture);
        }
    }
}
