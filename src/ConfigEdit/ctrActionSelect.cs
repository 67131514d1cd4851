using System.Drawing;
using System.Windows.Forms;

namespace Splash.ConfigEdit
{
    /// <summary>
    /// The images of actions, shared by the lists of actions in the settings editor
    /// </summary>
    internal static class ctrActionSelect
    {
        private const int IMAGESIZE = 24;

        /// <summary>The images, keyed by the names given by GetActionImageName (null until EnsureImageList)</summary>
        public static ImageList ActionImageList { get; private set; }

        public static void EnsureImageList()
        {
            if (ActionImageList == null)
                ActionImageList = new ImageList { ImageSize = new Size(IMAGESIZE, IMAGESIZE), ColorDepth = ColorDepth.Depth32Bit };
        }

        /// <summary>The key in ActionImageList of the image for the action, adding the image if needed; "" if the action has none</summary>
        public static string GetActionImageName(Functions.Action action, AppliedConfig config)
        {
            if (action == null)
                return "";
            EnsureImageList();
            string key = AppliedConfig.KeyValueFor(action);
            if (!ActionImageList.Images.ContainsKey(key))
            {
                Image image = action.CreateSampleImage(IMAGESIZE);
                if (image == null)
                    return "";
                ActionImageList.Images.Add(key, image);
            }
            return key;
        }
    }
}
