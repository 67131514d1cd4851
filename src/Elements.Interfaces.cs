using System;
using System.Windows.Forms;

namespace Splash
{
    /// <summary>
    /// A control of a form which FormX manages (see RegisterElement): it reports changes made by the user
    /// </summary>
    public interface IElement
    {
        /// <summary>Raised when the user changes the value shown (not when the program does)</summary>
        event EventHandler UserChanged;

        bool Enabled { get; set; }

        bool Visible { get; set; }
    }

    public interface ILinkLabel
    {
        event LinkLabelLinkClickedEventHandler LinkClicked;
    }

    /// <summary>
    /// An object which is saved as a settings file (a Config, or a user Profile)
    /// </summary>
    public interface IConfigFile
    {
    }

    /// <summary>The users of the program: the pupil (User) and the teacher</summary>
    public enum Users
    {
        Undefined = -1,
        User = 0,
        Teacher = 1,
        /// <summary>The same as User: a pupil</summary>
        Student = User,
        /// <summary>The same as User: a pupil, who might be put off by changes they did not expect</summary>
        Nervous = User
    }
}
