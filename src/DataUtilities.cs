/*
 * Maps a file's data version number to the software version that wrote it. Older formats are
 * grouped by threshold ranges and recent ones by an exact table, and an exception type is defined
 * for bad data.
 */
using System;
using System.IO;
using Microsoft.VisualBasic.Logging;
using System.Windows.Forms;
namespace Splash
{
    public static class DataUtilities
    {
        public const int DEFAULTWRITEVERSION = 143;
        public const int LATESTFILEVERSION = 149;
        public const int MINIMUMSUPPORTEDVERSION = 67;

        public const float MINIMUMPACKAGEVERSION = 200;


        public const int FIRSTVERSION2 = 72;
        public const int PACKAGEFILEVERSION = 104;
        public const int LASTVERSION2 = 108;


        public const int MINIMUMPROFILEVERSION = 134;
        public const int MINIMUMWRITEVERSION = 104;

        /// <summary>
        /// Gets the software version that was used to create a file with the given data version.
        /// </summary>
        public static float GetSoftwareVersionFromDataVersion(int dataVersion)
        {
            // Every data version up to 104 maps to 200, including versions below
            // MINIMUMSUPPORTEDVERSION.
            if (dataVersion <= MINIMUMWRITEVERSION)
            {
                return MINIMUMPACKAGEVERSION;
            }
            else if (dataVersion <= LASTVERSION2)
            {
                // Versions 105 through 108 all map to 212.
                return 212;
            }
            else
            {
                // For example, 147 yields 310.3, and 148 and 149 both yield 312. Versions 109 to
                // 142 and anything above 149 fall to the running software's version.
                switch (dataVersion)
                {
                    case 143: return 303.1f;
                    case 144: return 309;
                    case 145: return 309.2f;
                    case 146: return 310;
                    case 147: return 310.3f;
                    case 148: return 312;
                    case 149: return 312;
                    default: return SoftwareVersion.Version;
                }
            }
        }
    }

    public class InvalidDataException : Exception
    {
        public InvalidDataException(string message)
            : base(message)
        { }
    }
}
