/*
 * Represents one on-canvas keyboard jump destination: a point with its distance from the mouse and
 * a small coloured label showing the key that jumps to it. The point can be a grab spot, socket,
 * target, shape middle or arbitrary point. Callers build targets with the constructors or
 * CreateForSelectIterate. They then call Initialise with the target's rank and a Graphics, which
 * fixes the key text and measures the label, before calling RefreshBounds or Draw; both rely on
 * that measured size and the shared font. Lists sort by distance with CompareTo, which keeps
 * select-iterate shape targets last, or by destination kind first with CompareToWithPriority.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Splash
{
    public class JumpTarget : IComparable<JumpTarget>
    {
        public const int MAXIMUMNUMBER = 8;
        public const float REGENERATEDISTANCETHRESHOLD = 8;
        public const float MINIMUMDISTANCE = 4;
        public const float MINIMUMSEPARATION = 8;

        public PointF Position;

        /// <summary>
        /// Declaration order matters: CompareToWithPriority ranks by it, so GrabSpot comes before
        /// Socket, Target, Shape and ArbitraryPoint.
        /// </summary>
        public enum Destinations { GrabSpot, Socket, Target, Shape, ArbitraryPoint, _MaxNormal = Shape, _LastPriority = Socket }

        private float m_Scale;

        public Destinations Destination;
        public object TargetObject;

        public float Distance;

        /// <summary>
        /// Rank of the target. Targets from the public constructors start at 0 and are numbered by
        /// Initialise; CreateForSelectIterate sets -1, which marks a shape target whose key is
        /// fixed, drawn orange and sorted after all others.
        /// </summary>
        private int Index;

        private SizeF m_Text = SizeF.Empty;
        private string m_Key = "?";

        /// <summary>
        /// One font shared by every target, sized for g_FontScale; it is rebuilt whenever a target
        /// with a different view scale needs it.
        /// </summary>
        private static Font g_Font = null;
        private static float g_FontScale = -1;
        private const float FONTSIZE = 3.5f;

        public JumpTarget(PointF position, float viewScale, Destinations destination, object target, PointF mouse) { Position = position; m_Scale = viewScale; Destination = destination; TargetObject = target; Distance = Geometry.DistanceBetween(mouse, position); }
        public JumpTarget(Shape.GrabSpot grabspot, float viewScale, PointF mouse) { Position = grabspot.Position; m_Scale = viewScale; Destination = Destinations.GrabSpot; TargetObject = grabspot; Distance = Geometry.DistanceBetween(mouse, Position); }
        public JumpTarget(Shape.Socket socket, float viewScale, PointF mouse) { Position = socket.Position; m_Scale = viewScale; Destination = Destinations.Socket; TargetObject = socket; Distance = Geometry.DistanceBetween(mouse, Position); }
        public JumpTarget(Target target, float viewScale, PointF mouse) { Position = target.Position; m_Scale = viewScale; Destination = Destinations.Target; TargetObject = target; Distance = Geometry.DistanceBetween(mouse, Position); }
        private JumpTarget() { }

        public static JumpTarget CreateForSelectIterate(Shape shape, PointF mouse, float scale, Keys key)
        {
            JumpTarget jt = new JumpTarget();
            jt.Index = -1;
            jt.TargetObject = shape;
            jt.Position = shape.Middle;
            jt.m_Scale = scale;
            jt.Destination = Destinations.Shape;
            jt.m_Key = PlatformUtilities.KeyShortDescription(key);
            jt.Distance = Geometry.DistanceBetween(mouse, jt.Position);
            return jt; 
        }
        /// <summary>
        /// Font height is divided by the view scale so labels keep the same on-screen size at any
        /// zoom; at scale 2 the font is 1.75 units. The old font is disposed because only one is
        /// kept.
        /// </summary>
        private void EnsureFont()
        {
            if (g_Font == null || g_FontScale != m_Scale) 
            {
                g_Font?.Dispose();
                g_Font = new Font(FontFamily.GenericSansSerif, FONTSIZE / m_Scale, FontStyle.Regular);

                g_FontScale = m_Scale;
            }
        }

        /// <summary>
        /// Must run before RefreshBounds or Draw, since it creates the shared font and sets m_Text,
        /// which is empty until then. For ranked targets the key is the first key configured for
        /// the Jump0 verb offset by index, so index 2 shows the key of the third such
        /// verb.
        /// </summary>
        public void Initialise(int index, Graphics gr)
        {
            if (Index >= 0)        // shape select iterate targets have fixed text
            {
                Index = index;
                Keys keyfortarget = Globals.Root.CurrentConfig.GetFirstKeyForAction(Functions.Verb.Find(Functions.Codes.Jump0 + Index));
                m_Key = PlatformUtilities.KeyShortDescription(keyfortarget);
            }
            EnsureFont();
            var fmt = new StringFormat()
            {
                FormatFlags = StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap,
                LineAlignment = StringAlignment.Near,
                Alignment = StringAlignment.Center
            };
            // Measuring a character range gives the bounds of the key text itself; the 1000 by
            // 1000 layout box only gives a short key room on one line.
            fmt.SetMeasurableCharacterRanges(new CharacterRange[]
            {
                new CharacterRange(0,m_Key.Length)
            });
            Region[] regions = gr.MeasureCharacterRanges(m_Key, g_Font, new RectangleF(0, 0, 1000, 1000), fmt);
            m_Text = regions[0].GetBounds(gr).Size;
            foreach (Region region in regions)
                region.Dispose();
            fmt.Dispose();
            // Adds a margin that stays the same on screen at any zoom, 2 units wide at scale 1.
            m_Text.Width += 2 / m_Scale;
        }
        public RectangleF RefreshBounds()
        {
            // Covers the marker around Position plus the label above it, whose top-right corner is
            // the label width to the right and two label heights above Position, each with 1 extra
            // unit.
            RectangleF b = Geometry.RectangleFromPoint(Position, 3 / m_Scale);
            Geometry.Extend(ref b, new PointF(Position.X + m_Text.Width + 1, Position.Y - m_Text.Height * 2 - 1));
            return b;
        }
        public void Draw(Graphics gr)
        {
            Color targetcolour = Color.Purple;
            // Fixed-key shape targets are drawn orange so they differ from the numbered ones.
            if (Index < 0)
                targetcolour = Color.DarkOrange;

            using (Pen penAdd = new Pen(targetcolour, 0.4f / m_Scale))
            {
                using (var b = new SolidBrush(targetcolour))
                {
                    PointF p = new PointF(Position.X, Position.Y);
                    // A stem one label height tall rises from the point, and the filled key box
                    // sits on it, spanning from two heights above Position to one.
                    gr.DrawLine(penAdd, Position.X, Position.Y, Position.X, Position.Y - m_Text.Height);
                    RectangleF rectKey = new RectangleF(Position.X, Position.Y - m_Text.Height * 2, m_Text.Width, m_Text.Height);
                    gr.DrawRectangle(penAdd, rectKey.X, rectKey.Y, rectKey.Width, rectKey.Height);
                    gr.FillRectangle(b, rectKey);
                    gr.DrawString(m_Key, g_Font, Brushes.White, rectKey, GraphicsUtilities.StringFormatTopCentre);
                    switch (Destination)
                    {
                        case JumpTarget.Destinations.GrabSpot:
                            break;
                        case JumpTarget.Destinations.Socket:
                            break;
                        case JumpTarget.Destinations.Target:
                        case JumpTarget.Destinations.ArbitraryPoint:
                            // Arrowhead with its tip on the point and its base 2.5 scaled units
                            // above and 3 units wide.
                            gr.FillPolygon(b, new PointF[] { p, new PointF(p.X - 1.5f / m_Scale, p.Y - 2.5f / m_Scale), new PointF(p.X + 1.5f / m_Scale, p.Y - 2.5f / m_Scale) });
                            break;
                        case JumpTarget.Destinations.Shape:
                            gr.DrawEllipse(penAdd, Geometry.RectangleFromPoint(p, 2 / m_Scale));
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Reduces a vector to a unit step along its dominant axis, with ties going horizontal: (3,
        /// -5) gives (0, -1), (4, 4) gives (1, 0) and an empty vector gives Size.Empty.
        /// </summary>
        public static Size Direction(SizeF vector)
        {
            if (vector.IsEmpty) return Size.Empty;
            if (Math.Abs(vector.Width) >= Math.Abs(vector.Height)) return new Size(Math.Sign(vector.Width), 0);
            return new Size(0, Math.Sign(vector.Height));
        }
        public static bool DirectionValid(SizeF vector, Size directionWanted)
        {
            if (directionWanted.IsEmpty) return true;           // was looking for nearest
            if (vector.IsEmpty) return false;                   // we received an empty vector, but we wanted a specific direction
            return Direction(vector).Equals(directionWanted);   // direction is between -1 and +1, as created above.  Same scale as the direction we want
        }

        /// <summary>
        /// A target with Index below zero sorts after every ranked target whatever its distance;
        /// otherwise, including when both are shape targets, the nearer one comes first.
        /// </summary>
        public int CompareTo(JumpTarget other)
        {
            if ((Index < 0) ^ (other.Index < 0))
            {
                if (Index < 0) return 1; else return -1;    // shape targets always below other sorting
            }
            else
                return Distance.CompareTo(other.Distance);
        }
        /// <summary>
        /// Orders by destination kind, then two grab spots by GrabType, otherwise by distance. When
        /// Destination is GrabSpot, both TargetObjects must be Shape.GrabSpot for the casts to
        /// succeed.
        /// </summary>
        public int CompareToWithPriority(JumpTarget other)
        {
            if (other.Destination != Destination)
                return Destination.CompareTo(other.Destination);
            else
                if (Destination == Destinations.GrabSpot)
            {
                Shape.GrabSpot gsThis = (Shape.GrabSpot)TargetObject;
                Shape.GrabSpot gsOther = (Shape.GrabSpot)other.TargetObject;
                return gsThis.GrabType.CompareTo(gsOther.GrabType);
            }
            else
                return Distance.CompareTo(other.Distance);
        }
        public static implicit operator PointF(JumpTarget target) { return target.Position; }
    }
}
