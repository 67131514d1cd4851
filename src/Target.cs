using System;
using System.Drawing;

namespace Splash
{
    /// <summary>
    /// A point on a shape to which the point being moved or created (described by a UserSocket) can snap
    /// </summary>
    public class Target
    {
        public enum Types
        {
            /// <summary>A vertex (or other specific point) of the shape</summary>
            Vertex,
            /// <summary>A point on a line of the shape</summary>
            Line,
            /// <summary>The centre of the shape</summary>
            Centre,
            /// <summary>An intersection between shapes</summary>
            Intersection
        }

        /// <summary>Which targets are preferred when several are close</summary>
        public enum Priorities
        {
            Low = 0,
            Standard = 1,
            Vertex = 2,
            High = 3
        }

        public readonly Shape Shape;
        public readonly PointF Position;
        public readonly Types Type;
        public readonly UserSocket Source;
        public readonly Priorities Priority;
        /// <summary>The direction of the line through the target (radians), for drawing it</summary>
        public readonly float Angle;
        /// <summary>Identifies the vertex/line etc. for the shape</summary>
        public int ShapeIndex;

        public Target(Shape shape, PointF position, Types type, UserSocket source, Priorities priority, float angle)
        {
            Shape = shape;
            Position = position;
            Type = type;
            Source = source;
            Priority = priority;
            Angle = angle;
        }

        /// <summary>The distance from the point which the user is moving to this target</summary>
        public float Distance => Source == null ? float.MaxValue : Geometry.DistanceBetween(Source.Centre, Position);

        public const float RADIUS = 3;

        /// <summary>The area to redraw when this target is shown, when drawn at the given scale</summary>
        public virtual RectangleF RefreshBounds(float scale)
        {
            float size = RADIUS * 2 / scale + GraphicsUtilities.HIGHLIGHTEXTRAWIDTH;
            return new RectangleF(Position.X - size, Position.Y - size, size * 2, size * 2);
        }
    }

    /// <summary>
    /// A point of a shape being moved or created which can snap to targets on other shapes
    /// </summary>
    public class UserSocket
    {
        [Flags]
        public enum OptionsEnum
        {
            None = 0,
            /// <summary>Snaps to the targets which shapes generate</summary>
            ShapeSnap = 0x1,
            /// <summary>A specific socket, rather than any point; then only targets whose Classification matches are used</summary>
            Explicit = 0x2,
            Male = 0x4,
            Female = 0x8
        }

        public PointF Centre;
        public OptionsEnum Options = OptionsEnum.ShapeSnap;
        /// <summary>For explicit sockets, the kind of socket; it only connects to targets of the same classification</summary>
        public string Classification = "";

        public static UserSocket CreateForPoint(PointF point)
        {
            return new UserSocket { Centre = point };
        }
    }
}
