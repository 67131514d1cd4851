using System.Drawing.Drawing2D;

namespace Splash
{
    /// <summary>
    /// A path shape made from a path drawn by a PDF (it is stored as a plain path shape)
    /// </summary>
    public class GenericPath : PolyPath
    {
        public GenericPath()
        { }

        public GenericPath(GraphicsPath path)
            : base(path)
        { }

        /// <summary>True if the two paths have the same points (within Geometry.NEGLIGIBLE) and the same point types</summary>
        public bool PathsEqual(GenericPath other)
        {
            CreatePath();
            other.CreatePath();
            if (m_Path.PointCount != other.m_Path.PointCount)
                return false;
            if (m_Path.PointCount == 0)
                return true;
            var points = m_Path.PathPoints;
            var otherPoints = other.m_Path.PathPoints;
            var types = m_Path.PathTypes;
            var otherTypes = other.m_Path.PathTypes;
            for (int index = 0; index < points.Length; index++)
            {
                if (types[index] != otherTypes[index] || !Geometry.ApproxEqual(points[index], otherPoints[index]))
                    return false;
            }
            return true;
        }
    }
}
