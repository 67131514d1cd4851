/*
 * Lists the shape codes offered as user tools and works out which of them this program can
 * actually build. Transformation codes pass straight through, and every other code passes only if
 * building an instance of it succeeds. The filtered result is cached in a static field on the
 * first read of AvailableTools, so the trial constructions happen only then.
 */
using System.IO;
using System.Linq;

namespace Splash
{
    public abstract partial class Shape
    {
        /// <summary>The shapes which the user can choose as tools (before the settings enable or disable them)</summary>
        public static readonly Shapes[] UserShapes =
        {
            Shapes.Line, Shapes.PolyLine, Shapes.IrregularPolygon, Shapes.Triangle, Shapes.Square, Shapes.Rectangle, Shapes.Circle,
            Shapes.Ellipse, Shapes.Arc, Shapes.Semicircle, Shapes.Pie, Shapes.TextLine, Shapes.Marker, Shapes.Equation,
            Shapes.NumberLine, Shapes.NumberArcLine, Shapes.NumberGrid, Shapes.HundredGrid, Shapes.Protractor, Shapes.AngleLabel,
            Shapes.Axis, Shapes.CurlyBracket, Shapes.InfiniteLine, Shapes.Eraser, Shapes.Table, Shapes.Stack, Shapes.Ant,
            Shapes.OrthogonalRectangle, Shapes.Parallelogram, Shapes.Rhombus, Shapes.Isosceles, Shapes.Equilateral, Shapes.Polygon,
            Shapes.Curve, Shapes.ClosedCurve, Shapes.Arrow, Shapes.Connector, Shapes.FreeText, Shapes.GraphText, Shapes.Flow,
            Shapes.Container, Shapes.Ruler, Shapes.Scissors, Shapes.Pencil, Shapes.Orthogonal, Shapes.Clock, Shapes.NumberBlock,
            Shapes.Tally, Shapes.Stamp, Shapes.Geodreieck,
            Shapes.TransformMove, Shapes.TransformMoveVH, Shapes.TransformRotate, Shapes.TransformScale, Shapes.TransformMirror
        };

        /// <summary>
        /// Null until AvailableTools is first read; after that, the filtered array is kept and the
        /// same instance is returned to every caller.
        /// </summary>
        private static Shapes[] g_AvailableTools;

        /// <summary>The user shapes which this program can create (the transformations are tools without a shape class of their own)</summary>
        public static Shapes[] AvailableTools
        {
            get
            {
                if (g_AvailableTools == null)
                    g_AvailableTools = UserShapes.Where(shape => GetClass(shape) == Classes.Transformation || CanCreate(shape)).ToArray();
                return g_AvailableTools;
            }
        }

        private static bool CanCreate(Shapes code)
        {
            try
            {
                // A throwaway instance is built and disposed only to test the code. An
                // InvalidDataException counts as not creatable, while any other exception reaches
                // the caller.
                CreateShape(code).Dispose();
                return true;
            }
            catch (InvalidDataException)
            {
                return false;
            }
        }
    }
}
