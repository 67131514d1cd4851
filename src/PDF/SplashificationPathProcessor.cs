/*
 * Turns a PDF path's construction and painting operators into Splash shapes appended to the
 * inherited ResultingShapes list. Lines and rectangles are emitted as their operators run.
 * m_FirstShapeInCurrentPath marks where the current path's shapes begin, and m_PathRequired
 * records that those simple shapes can't describe the path. At painting time, the pending shapes
 * are replaced by one merged PolyLine, IrregularPolygon, circle, ellipse or GenericPath where
 * possible. A path painted again with the same geometry is folded into the previous one before
 * fill, stroke and dash styles are applied. Clipping and dash patterns that can't be matched
 * exactly lower the conversion quality.
 */
using Splash.PDF.Graphics;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

namespace Splash.PDF
{
    class SplashificationPathProcessor : SplashificationProcessor
    {
        public SplashificationPathProcessor(PageWithPDF splashPage)
            : base(splashPage) {}

        /// <summary>
        /// Set by any operator that separate straight lines and rectangles can't represent; cleared
        /// by n and after each paint.
        /// </summary>
        bool m_PathRequired;
        /// <summary>
        /// Index in ResultingShapes of the first shape of the path being built; earlier shapes
        /// belong to paths already painted.
        /// </summary>
        int m_FirstShapeInCurrentPath;
        public override void StartExecuteFragment(PDFFragment fragment)
        {
            m_PathRequired = false;
            m_FirstShapeInCurrentPath = 0;
            base.StartExecuteFragment(fragment);
        }

        IEnumerable<Shape> ShapesInCurrentPath => ResultingShapes.Skip(m_FirstShapeInCurrentPath);

        protected override void ExecutePathOperation(GfxOperation op)
        {
            switch (op.Operator.Code)
            {
                case GfxOperator.Codes.l_Line:
                    {
                        // m_CurrentPosition is read before the base call below, so it still holds
                        // the point this segment starts from; both ends go through the CTM into
                        // output coordinates.
                        var p = new[] { m_CurrentPosition, new PointF(op.GetFloatParameter(0), op.GetFloatParameter(1)) };
                        CurrentState.CTM.TransformPoints(p);
                        ResultingShapes.Add(new Line(p[0], p[1]));
                        break;
                    }
                case GfxOperator.Codes.re_Rectangle:
                    {
                        var x = op.GetFloatParameter(0);
                        var y = op.GetFloatParameter(1);
                        var width = op.GetFloatParameter(2);
                        var height = op.GetFloatParameter(3);
                        var p = new[]
                        {
                            new PointF(x, y),
                            new PointF(x + width, y),
                            new PointF(x + width, y + height),
                            new PointF(x, y + height) };
                        CurrentState.CTM.TransformPoints(p);
                        var r = new RectangleShape(p);

                        // Rectangles may be used for clipping, for example when drawing a decorative box with rounded corners.
                        // A filling and a clipping rectangle will be drawn in exactly the same position.
                        // We must add a new path in this case so that we extra the clipping path
                        // separately from the path for the filling rectangle.
                        if (ShapesInCurrentPath.Any(s => s is RectangleShape && s.Bounds.IntersectsWith(r.Bounds)))
                            m_PathRequired = true;
                        else
                            ResultingShapes.Add(r);
                        break;
                    }
                // The path ends unpainted, as after a clip, so its shapes are dropped; the start
                // index stays, so the next path begins at the same place.
                case GfxOperator.Codes.n_AbandonPath:
                    RemoveShapesForCurrentPath();
                    m_PathRequired = false;
                    break;

                // Curves, and at the default any operator not listed, force a GenericPath; m and h
                // add no shape here.
                case GfxOperator.Codes.c_CubicBezier:
                case GfxOperator.Codes.v_BezierUseStartAsControl:
                case GfxOperator.Codes.y_BezierUseEndAsControl:
                    m_PathRequired = true;
                    break;

                case GfxOperator.Codes.m_StartFigure:
                case GfxOperator.Codes.h_CloseFigure:
                    break;
                default:
                    m_PathRequired = true;
                    break;
            }

            base.ExecutePathOperation(op);
        }

        protected override void Endfigure(bool close)
        {
            if (close)
                DoClose();

            base.Endfigure(close);
        }

        /// <summary>
        /// Nothing is added when the figure has no points or already ends, within ApproxEqual,
        /// where it began, so a closed figure gets no zero-length edge.
        /// </summary>
        private void DoClose()
        {
            // If a path is open then it is completed when filling, but not when stroking.
            // Splash has no concept of open path: each Shape is a separate thing
            if (m_Path.Any() && !m_CurrentPosition.ApproxEqual(m_Path[0]))
            {
                var p = new[] { m_CurrentPosition, m_Path[0] };
                CurrentState.CTM.TransformPoints(p);
                ResultingShapes.Add(new Line(p[0], p[1]));
            }
        }

        void RemoveShapesForCurrentPath()
        {
            if (ResultingShapes.Count > m_FirstShapeInCurrentPath)
                ResultingShapes.RemoveRange(m_FirstShapeInCurrentPath, ResultingShapes.Count - m_FirstShapeInCurrentPath);
        }

        int NumberShapesInCurrentPath => ResultingShapes.Count - m_FirstShapeInCurrentPath;

        protected override void ExecutePathPaintOperation(GfxOperation op)
        {
            // Convert open filled path to closed path so the correct set of edges is drawn.
            switch (op.Operator.Code)
            {
                // Stroke-only operators aren't listed, so an open path that is only stroked keeps
                // its gap.
                case GfxOperator.Codes.f_Fill:
                case GfxOperator.Codes.B_FillStroke:
                case GfxOperator.Codes.b_CloseFillStroke:
                    DoClose();
                    break;
            }

            base.ExecutePathPaintOperation(op);
        }

        protected override void PaintPath(GraphicsPath path, bool fill, bool stroke)
        {
            // Clipping never changes the shapes produced; it only lowers quality. Every point
            // outside the clip, within 0.2 tolerance, gives Null, and some outside gives
            // Imperfect. A complex clip is judged by its bounding box, so any overlap with that
            // box counts as Imperfect.
            if (CurrentState.ClippingPath != null)
            {
                // If all of the drawing is outside the clip area then draw nothing.
                var points = path.PathPoints;
                
                // Audit clipping usage
                if (CurrentState.ClipSimpleRectangle.IsEmpty)
                {
                    // Complex clipping path - we can guess if the path is inside the bounding rectangle.
                    var clipBounds = CurrentState.ClippingPath.GetBounds(NetCanvas.DummyGraphics);
                    var drawingIsOutOfClip = points.All(p => !clipBounds.ContainsApprox(p, 0.2f));
                    if (drawingIsOutOfClip)
                    {
                        // Conversion is broken because we assume that all shapes draw part of the page, and so do not colour
                        // transparent pages. We could colour transparent pages and keep quality high.
                        LimitQuality(PDFFragment.ConversionQualities.Null);
                    }
                    else
                    {
                        // Clipping might not be respected exactly.
                        // We could limit quality only if we detect some drawing outside the clip area.
                        LimitQuality(PDFFragment.ConversionQualities.Imperfect);
                    }
                }
                else
                {
                    var clip = CurrentState.ClipSimpleRectangle;
                    if (points.Any(p => !clip.ContainsApprox(p, 0.2f)))
                    {
                        var drawingIsOutOfClip = points.All(p => !clip.ContainsApprox(p, 0.2f));
                        if (drawingIsOutOfClip)
                            LimitQuality(PDFFragment.ConversionQualities.Null);
                        else if (points.Any(p => !clip.ContainsApprox(p, 0.2f)))
                            LimitQuality(PDFFragment.ConversionQualities.Imperfect);
                    }
                }
            }

            // Candidates in order of preference, each null when it doesn't apply; if all three are
            // null, the lines and rectangles already emitted stay as the painted result.
            var result = MergeSimpleLinesToPolyLine() ??
                         TryConvertToEllipse(path) ??
                         CreateSplashPath(path);
            if (result != null)
            {
                RemoveShapesForCurrentPath();
                ResultingShapes.Add(result);
            }

            // Runs after the replacement so it compares final shapes; it may move
            // m_FirstShapeInCurrentPath back, which changes which shapes get styled below.
            var isRepeated = DetectRepeatedPath();
            ApplyStyleWhenDrawing(fill, stroke, isRepeated);

            m_PathRequired = false;
            // Moving the start past everything emitted keeps painted shapes out of the next path's
            // merging, removal and styling.
            m_FirstShapeInCurrentPath = ResultingShapes.Count;
        }

        /// <summary>
        /// Example: lines A→B, B→C, C→A are chained and end at their start, giving IrregularPolygon
        /// [A, B, C]; lines A→B, B→C give PolyLine [A, B, C], with the last end point added.
        /// </summary>
        Shape MergeSimpleLinesToPolyLine()
        {
            if (NumberShapesInCurrentPath >= 2 && !m_PathRequired)
            {
                // Attempt to merge the resulting sequence of Lines into a single PolyLine
                // Detect if the Shapes are joined Lines
                var currentSet = ResultingShapes.Skip(m_FirstShapeInCurrentPath).ToList();
                if (DetectIfShapesAreConsecutiveLines(currentSet))
                {
                    var closed = ((Line)currentSet[currentSet.Count-1]).EndPoint.ApproxEqual( ((Line)currentSet[0]).StartPoint);
                    var points = currentSet.Cast<Line>().Select(L=>L.StartPoint).ToList();
                    if (!closed)
                    {
                        points.Add(((Line)currentSet[currentSet.Count - 1]).EndPoint);
                        return new PolyLine(points);
                    }
                    return new IrregularPolygon(points);
                }
            }
            return null;
        }
        Shape CreateSplashPath(GraphicsPath path)
        {
            // The GraphicsPath is in user space, so its points are put through the CTM, and each
            // keeps its point type.
            if (!m_PathRequired) return null;
            // Use GenericPath
            var p = path.PathPoints;
            var t = path.PathTypes;
            CurrentState.CTM.TransformPoints(p);
            return new GenericPath(new GraphicsPath(p, t));
        }
        /// <summary>
        /// Applies only when no shape was emitted for the path, such as m followed by curves.
        /// Against the untransformed bounds, every point after the first must be a Bezier point.
        /// Every point must lie on an edge of the bounds, comparing magnitudes within 0.005. Each
        /// on-curve point, at indices 0, 3, 6 and so on, must line up with the centre in X or Y, as
        /// the four curves of a circle do.
        /// </summary>
        Shape TryConvertToEllipse(GraphicsPath path)
        {
            if (!m_PathRequired ||
                NumberShapesInCurrentPath > 0)
                return null;
            // Use PointF coords (not transformed coords)
            var p = path.PathPoints;
            var t = path.PathTypes;
            var b = path.GetBounds();
            for (var i = 0; i < p.Length; i++)
            {
                if (i > 0 && (t[i] & 0x07) != (byte)PathPointType.Bezier)
                    return null;
                if (Math.Abs(Math.Abs(p[i].X) - Math.Abs(b.Left)) > 0.005f &&
                    Math.Abs(Math.Abs(p[i].X) - Math.Abs(b.Right)) > 0.005f &&
                    Math.Abs(Math.Abs(p[i].Y) - Math.Abs(b.Top)) > 0.005f &&
                    Math.Abs(Math.Abs(p[i].Y) - Math.Abs(b.Bottom)) > 0.005f)
                    return null;
            }
            // Check that Beziers are actually a circle.
            var c = b.Centre();
            for (var i = 0; i < p.Length; i++)
            {
                if (i % 3 == 0 && Math.Abs(p[i].X - c.X) > 0.05f && Math.Abs(p[i].Y - c.Y) > 0.05f)
                    return null;
            }
            // Adjust and return as a Circle.
            b = CurrentState.CTM.TransformRectangle(b);
            if (Math.Abs(b.Width - b.Height) < 0.005f)
            {
                if (b.Width < 3)
                    return new Marker(b.Centre(), b.Width / 2, Marker.MarkerStyleC.Types.SolidCircle);
                return new Circle(b.Centre(), b.Width / 2);
            }
            return new Ellipse(b);
        }
        
        /// <summary>
        /// Each shape must be a Line starting, within ApproxEqual, where the previous one ended; an
        /// empty list passes.
        /// </summary>
        bool DetectIfShapesAreConsecutiveLines(List<Shape> currentSet)
        {
            var next = PointF.Empty;
            for (var i = 0; i < currentSet.Count; i++)
            {
                if (!(currentSet[i] is Line line))
                    return false;
                if (i > 0 && !line.StartPoint.ApproxEqual(next))
                    return false;
                next = line.EndPoint;
            }
            return true;
        }

        /// <summary>
        /// Example: a rectangle is filled, then painted again to stroke it. After the first paint
        /// it sits at index 5 and the start is 6. The second paint adds an equal rectangle at 6,
        /// which matches index 5, so index 6 is removed and the start moves back to 5. With no
        /// shapes in the current path, this returns true and removes nothing.
        /// </summary>
        bool DetectRepeatedPath()
        {
            var shapeCount = ResultingShapes.Count - m_FirstShapeInCurrentPath;
            // As many shapes must precede the current path as it holds, so the index of the
            // previous shape never drops below zero.
            if (ResultingShapes.Count < shapeCount * 2)
                return false;
            // Are the last n Shapes the same as the previous n Shapes? 
            for (var i = 0; i < shapeCount; i++)
            {
                var previous = ResultingShapes[m_FirstShapeInCurrentPath - shapeCount + i];
                var current = ResultingShapes[m_FirstShapeInCurrentPath + i];
                if (previous.ShapeCode != current.ShapeCode)
                    return false;
                if (previous is GenericPath gprev)
                {
                    if (!gprev.PathsEqual((GenericPath) current))
                        return false;
                }
                else
                {
                    if (previous.ShapeCode == Shape.Shapes.IrregularPolygon)
                        return false; // Not supported.
                    if (previous.ShapeCode == Shape.Shapes.PolyLine)
                        return false; // Not supported.
                    if (!previous.Bounds.Equals(current.Bounds))
                        return false;
                }
            }
            ResultingShapes.RemoveRange(m_FirstShapeInCurrentPath, shapeCount);
            m_FirstShapeInCurrentPath -= shapeCount;
            return true;
        }

        /// <summary>
        /// Requires every shape of the current path to be Lined. On a repeated path the outline or
        /// fill set by the earlier paint is kept rather than cleared, so fill-then-stroke ends as
        /// one shape with both.
        /// </summary>
        void ApplyStyleWhenDrawing(bool fill, bool stroke, bool isRepeated)
        {
            for (var i = m_FirstShapeInCurrentPath; i < ResultingShapes.Count; i++)
            {
                var shape = (Lined)ResultingShapes[i];
                if (stroke)
                {
                    shape.LineStyle.Width = CurrentState.LineWidth * GetScaleFactor();
                    shape.LineStyle.Colour = CurrentState.StrokeColour.OutputColour;
                    if (CurrentState.DashPattern != null)
                    {
                        var pattern = CurrentState.DashPattern;
                        switch (pattern.Length)
                        {
                            // Example: with line width 1, pattern [3] gives Dash and [1.5] gives
                            // Dot.
                            case 1:
                                // This pattern represents a stroke and a gap of equal length, repeating.
                                shape.LineStyle.Pattern = pattern[0] > CurrentState.LineWidth*2
                                    ? DashStyle.Dash
                                    : DashStyle.Dot;
                                break;
                            // An uneven on/off pair can only be shown as equal dashes or dots.
                            case 2:
                                // The pattern consists of 2 elements.
                                if (pattern[0].PositiveRatio(pattern[1]) > 2)
                                    LimitQuality(PDFFragment.ConversionQualities.Imperfect);
                                shape.LineStyle.Pattern = pattern[0] > CurrentState.LineWidth*2
                                    ? DashStyle.Dash
                                    : DashStyle.Dot;
                                break;

                            // A first dash much longer than the second reads as dash-dot;
                            // otherwise it is treated like one repeating dash.
                            case 4:
                                if (pattern[0].PositiveRatio(pattern[2]) > 2)
                                    shape.LineStyle.Pattern = DashStyle.DashDot;
                                else
                                    shape.LineStyle.Pattern = pattern[0] > CurrentState.LineWidth*2
                                        ? DashStyle.Dash
                                        : DashStyle.Dot;

                                // Check that odd numbers match.
                                if (pattern[0].PositiveRatio(pattern[1]) > 2)
                                    LimitQuality(PDFFragment.ConversionQualities.Imperfect);
                                // There is possible further error if pattern[1] and pattern[3] were very different.
                                break;
                            // Reached by empty arrays and by lengths 3 and 5 or more.
                            default:
                                LimitQuality(PDFFragment.ConversionQualities.Imperfect);
                                shape.LineStyle.Pattern = DashStyle.Dash; // Wrong, but close enough unless line is thick.
                                break;
                        }
                    }
                }
                else
                {
                    // Repeated filled shapes must still draw the outline.
                    if (!isRepeated)
                        shape.LineStyle.Colour = Color.Transparent;
                }
                if (shape is Filled filled)
                {
                    if (fill)
                    {
                        filled.FillStyle.Colour = CurrentState.FillColour.OutputColour;
                        filled.FillStyle.Pattern = Shape.FillStyleC.Patterns.Solid;
                    }
                    else
                    {
                        // Repeated filled shapes must still draw the outline.
                        if (!isRepeated)
                        {
                            filled.FillStyle.Colour = Color.Transparent;
                            filled.FillStyle.Pattern = Shape.FillStyleC.Patterns.Empty;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing and doesn't call the base implementation.
        /// </summary>
        protected override void EndExecuteFragment()
        {}
    }
}
