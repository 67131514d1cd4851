using System.Drawing.Drawing2D;

namespace Splash
{
    public abstract partial class Lined
    {
        /// <summary>A copy of the outline of the shape</summary>
        public GraphicsPath CopyPath()
        {
            EnsurePath(false);
            return (GraphicsPath)m_Path.Clone();
        }
    }
}
