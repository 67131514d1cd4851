using System;
using System.Drawing;

namespace Splash
{
    /// <summary>
    /// The names and icons of activities as the settings editor shows them
    /// </summary>
    public static partial class Activities
    {
        /// <summary>The name of the current activity</summary>
        /// <param name="noneIfEmpty">If true and there is no current activity, the text saying so is given (else "")</param>
        public static string GetActivityText(bool noneIfEmpty) => GetActivityText(CurrentActivityID, noneIfEmpty);

        /// <param name="noneIfEmpty">If true and the ID is empty, the text saying there is no activity is given (else "")</param>
        /// <param name="lowerCase">True for use within a sentence</param>
        public static string GetActivityText(Guid id, bool noneIfEmpty, bool lowerCase = false)
        {
            string text;
            if (id.Equals(Guid.Empty))
                text = noneIfEmpty ? Strings.Item("Activity_None") : "";
            else
                text = GetActivityText(id);
            return lowerCase ? text.ToLower() : text;
        }

        /// <summary>The icon of the activity in (about) the given size; null if there is no activity</summary>
        public static Image GetActivityIcon(int size, Guid id)
        {
            if (id.Equals(Guid.Empty))
                return null;
            return GUIUtilities.VariableSizeImage("Activity", "_" + id, size);
        }
    }
}
