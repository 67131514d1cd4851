using System;

namespace Splash
{
    /// <summary>
    /// An error whose message is meant for the user (and is translated when shown), rather than a fault in the software
    /// </summary>
    public class UserException : Exception
    {
        /// <summary>True if the message should be shown to the user; false if it is only meaningful in the log</summary>
        public readonly bool Display;

        public UserException(string message, bool display = true)
            : base(message)
        {
            Display = display;
        }
    }

    /// <summary>
    /// Raised when reading data written by a newer version of the software which this version cannot read
    /// </summary>
    public class FileTooNewException : Exception
    {
        public FileTooNewException(string message)
            : base(message)
        { }
    }
}
