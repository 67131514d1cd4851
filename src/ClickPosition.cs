using System.Drawing;
using static Splash.Shape;

namespace Splash
{
    /// <summary>Describes an input (from mouse or keyboard) to the page and how it should be interpreted</summary>
    public class ClickPosition
    {
        // STRUCTURES, ENUMERATIONS & CLASSES

        public enum Sources
        {
            Mouse,
            Keyboard,
            VerbButton,
            Pad,
            Deferred,
            Irrelevant
        }

        public PointF Exact;
        public PointF Snapped;
        public SnapModes SnapMode;
        public SnapModes RequestedSnap;
        public Page Page;
        public float Zoom;
        public StaticView View;
        public Transaction Transaction;       // Null except when in Event.MouseUp and when a shape is started
        public Sources Source;
        public bool PossibleDoubleClick;      // states that this double-click is just notional
        public bool WasFocused = true;        // false if clicking on a form activates the page

        public ClickPosition(PointF pt, Page page, float zoom, SnapModes snapMode, SnapModes requestedSnap, StaticView view, Sources source)
        {
            Exact = pt;
            Snapped = pt;
            this.SnapMode = snapMode;
            this.Page = page;
            Zoom = zoom;
            View = view;
            RequestedSnap = requestedSnap;
            Source = source;
        }

        public float ScalarSnapStep(float indicativeAngle)
        {
            if (RequestedSnap != SnapModes.Grid)
                return 0;
            return Page.Paper.ScalarSnapStep(indicativeAngle, false);
        }

        /// <summary>If the click is snapped to the grid and the indicated point is the same as the point (which may duplicate a zero-length line)
        /// then the required point is taken to be one grid spacing away in X</summary>
        public PointF SnappedExcluding(PointF exclude)
        {
            if (SnapMode != SnapModes.Grid || !Geometry.ApproxEqual(exclude, Snapped))
                return Snapped;
            float size = Page.Paper.XInterval;
            return new PointF(Snapped.X + size, Snapped.Y);
        }

        public override string ToString()
        {
            return Exact.ToString() + " from " + Source.ToString();
        }

        public void DoSnapping(Shape currentShape)
        {
            Snapped = Exact;
            switch (SnapMode)
            {
                case SnapModes.Shape:
                    if (Page.HasActiveTarget)
                        if (Page.ActiveTarget.Priority > 0)
                            Snapped = Page.ActiveTarget.Position;
                    break;
                case SnapModes.Grid:
                    Snapped = Page.Paper.SnapPoint2(Snapped);
                    break;
                case SnapModes.Socket:
                    Snapped = Page.NearestSocket(Exact).Position;
                    if (Snapped.IsEmpty)
                        Snapped = Exact;
                    break;
                case SnapModes.Angle:
                    if (currentShape != null)
                        Snapped = currentShape.DoSnapAngle(Exact);
                    break;
                default:
                    break;
            }
        }
    }
}
