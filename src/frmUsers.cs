using System.Drawing;

namespace Splash
{
    /// <summary>
    /// Chooses the user of the program; also provides the pictures of the users
    /// </summary>
    internal partial class frmUsers : FormX
    {
        /// <summary>The picture shown for a pupil whose profile has none, by the age of the profile</summary>
        public static Image GetDefaultUserImage(Profile.StandardProfile standard)
        {
            return GUIUtilities.VariableSizeImage("User_" + standard, "", 128);
        }

        public static Image GetDefaultTeacherImage(int size)
        {
            return GUIUtilities.VariableSizeImage("User_Teacher", "", size);
        }

        /// <summary>The picture of the teacher: the picture in the teacher's profile, else the default one</summary>
        public static Image GetCurrentTeacherImage(int size)
        {
            return Profile.TeacherProfile?.Picture?.GetNetImage() ?? GetDefaultTeacherImage(size);
        }
    }
}
