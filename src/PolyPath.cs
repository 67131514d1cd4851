using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Splash
{
    /// <summary>
    /// A filled shape whose outline is any path of straight lines and Bezier curves (rather than being defined by vertices)
    /// </summary>
    public partial class PolyPath : Filled
    {
        public override Shapes ShapeCode => Shapes.Path;

        protected override LineLogics LineLogic => LineLogics.Custom;

        public override AllowedActions Allows => base.Allows & ~AllowedActions.Tidy;

        public override LabelModes LabelMode => LabelModes.NotSupported;

        /// <summary>The path is the definition of this shape, so it is never recreated from the vertices</summary>
        protected override void CreatePath()
        {
            if (m_Path == null)
                m_Path = new GraphicsPath();
        }

        protected override RectangleF CalculateBounds()
        {
            CreatePath();
            return m_Path.PointCount == 0 ? RectangleF.Empty : m_Path.GetBounds();
        }

        public override void ApplyTransformation(Transformation transformation)
        {
            CreatePath();
            m_Path.Transform(transformation.GetMatrix());
            if (LineStyle != null)
                transformation.TransformScalar(ref LineStyle.Width);
            m_Bounds = RectangleF.Empty;
        }

        public override PointF Centre => Geometry.Centre(Bounds);

        public override List<GrabSpot> GetGrabSpots(float scale)
        {
            List<GrabSpot> list = new List<GrabSpot>();
            AddBoundingGrabSpots(list, scale, false);
            return list;
        }

        public override List<Target> GenerateTargets(UserSocket floating) => GeneratePathTargets(floating);

        public override void Load(DataReader reader)
        {
            base.Load(reader);
            List<PointF> points = reader.ReadListPoints();
            byte[] types = reader.ReadBytes(reader.ReadInt32());
            m_Path = points.Count == 0 ? new GraphicsPath() : new GraphicsPath(points.ToArray(), types);
            m_Bounds = RectangleF.Empty;
        }

        public override void Save(DataWriter writer)
        {
            base.Save(writer);
            CreatePath();
            writer.Write(m_Path.PointCount == 0 ? new PointF[0] : m_Path.PathPoints);
            byte[] types = m_Path.PointCount == 0 ? new byte[0] : m_Path.PathTypes;
            writer.Write(types.Length);
            writer.Write(types);
        }

        public override void CopyFrom(Datum other, CopyDepth depth, Mapping mapID)
        {
            base.CopyFrom(other, depth, mapID);
            PolyPath path = (PolyPath)other;
            m_Path = path.m_Path == null ? null : (GraphicsPath)path.m_Path.Clone();
        }
    }
}
