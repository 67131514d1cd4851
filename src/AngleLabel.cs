/*
 * Marks an angle with the arc drawn by the base Arc and adds a whole-degree label outside it, or
 * draws a square corner instead of the arc when the sweep is within ANGLE_TOLERANCE of ninety
 * degrees. Ninety decides which branch drawing, path building and bounds take, and Label and
 * CalculateTextRect read it too. The label rectangle is cached in m_TextArea: every Float clears
 * it, and bounds calculation or drawing rebuilds it when it is empty. CreateText must run before
 * CustomText is used, and Start, InitialiseFreeStanding and CalculateTextRect all call it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Splash
{
	public class AngleLabel : Arc
	{
		/// <summary>
		/// Cached label rectangle in shape coordinates; empty means it must be recalculated.
		/// </summary>
		private System.Drawing.RectangleF m_TextArea;

		public override Shape.Shapes ShapeCode => Shape.Shapes.AngleLabel;

		public override Shape.AllowedActions Allows
		{
			get
			{
				// cannot allow negative, since ninety degree calculation would fail
				return base.Allows & ~(AllowedActions.Negative | AllowedActions.Flip |
				AllowedActions.Extend | AllowedActions.Translate);
			}
		}

		public override LabelModes LabelMode => LabelModes.IntrinsicOnly;

		public override Shape.SnapModes SnapNext(Shape.SnapModes requested)
		{
			// Ignores the requested mode and always snaps to shapes.
			return Shape.SnapModes.Shape;
		}

		public override Shape.GeneralFlags Flags
		{
			get
			{
				return base.Flags | GeneralFlags.NoEmptyLabelMessage | GeneralFlags.NoIntersections | GeneralFlags.NoAutoMoveGrabspot;
			}
		}

		protected override float ZeroDirectionTolerance => 8F;

		public override List<Prompt> GetPrompts()
		{
			List<Shape.Prompt> result = new List<Shape.Prompt>();
			// With one defined vertex the prompts offer only completion or cancelling everything;
			// after that they offer finishing, changing the radius and cancelling.
			if (m_DefinedVertices == 1)
			{
				result.Add(new Shape.Prompt(Shape.ShapeVerbs.Complete, "AngleLabel_Choose1", "AngleLabel_Choose1", ""));
				result.Add(new Shape.Prompt(ShapeVerbs.Cancel, "CancelAll", "CancelAll", ""));
			}
			else
			{
				result.Add(new Shape.Prompt(Shape.ShapeVerbs.Choose, "AngleLabel_Finish", "AngleLabel_Finish", ""));
				result.Add(new Shape.Prompt(Shape.ShapeVerbs.Increment | ShapeVerbs.Decrement, "Arc_IncDec", "Arc_IncDec", ""));
				result.Add(new Shape.Prompt(Shape.ShapeVerbs.Cancel, "Arc_Cancel1", "AngleLabel_Cancel", ""));
			}
			return result;
		}

		public override Shape.VerbResult Start(ClickPosition position)
		{
			CreateText();
			g_RadiusLocked = false;
			return base.Start(position);
		}


		public override Shape.VerbResult Choose(ClickPosition position)
		{
			var result = base.Choose(position);
			// Substitute or Spawn from the base become Completed, so choosing always finishes this
			// shape and never hands over to another.
			if (result == VerbResult.Substitute || result == VerbResult.Spawn)
				result = VerbResult.Completed;
			return result;
		}

		public override Shape.VerbResult Float(ClickPosition position)
		{
			// Any move may change the angle, so the cached label rectangle is cleared and rebuilt
			// later.
			m_TextArea = RectangleF.Empty;
			var vector = Geometry.VectorTo(Vertices[0], position.Snapped);
			if (vector.IsEmpty)
				return Shape.VerbResult.Rejected;
			if (m_DefinedVertices == 2)
			{
				float vectorAngle = Geometry.VectorAngle(vector);
				// When the pointer lies almost along the start direction, the unsnapped position
				// is used instead of the snapped one.
				if (Geometry.AbsoluteAngularDifference(vectorAngle, m_StartAngle) < Globals.ANGLE_TOLERANCE)
					position.Snapped = position.Exact;
			}

			return base.Float(position);
		}

		protected override void PrepareDraw(DrawResources resources)
		{
			DefaultPrepareDrawForText(resources);
			DefaultPrepareLineDraw(resources, LineStyle);
		}

		protected override void InternalDraw(Canvas gr, Shape.DrawResources resources)
		{
			if (!Ninety)
			{
				base.InternalDraw(gr, resources);
				// In exam mode the arc is still drawn but the size text is not.
				if (Globals.Root.CurrentConfig?.ReadBoolean("Exam_Mode", false) ?? false)
					return;
				// Text is skipped in the selection buffer and when no text brush was prepared.
				if (m_DefinedVertices >= 2 && resources.Buffer != InvalidationBuffer.Selection && resources.TextBrush != null)
				{
					CustomText.EnsureFont(resources.CoordScale);
					if (m_TextArea.IsEmpty)
						CalculateTextRect();
					gr.DrawString(Label, CustomText.Font, resources.TextBrush, m_TextArea, GraphicsUtilities.StringFormatCentreCentre);
				}
			}
			else
			{
				// The corner completes a parallelogram. For example, centre (0,0), Vertices[1]
				// (10,0) and Vertices[2] (0,10) give a corner at (10,10), and the two lines run
				// (10,0)→(10,10)→(0,10).
				PointF ninetyPoint = Vertices[2] + Geometry.VectorTo(Vertices[0], Vertices[1]);
				gr.DrawLine(Vertices[1], ninetyPoint, resources.MainPen);
				gr.DrawLine(ninetyPoint, Vertices[2], resources.MainPen);
			}
		}

		public bool Ninety
		{
			get
			{
				if (m_DefinedVertices < 2)
					return false;
				// With direction -1 the sweep runs from the end angle to the start angle, so the
				// arguments are swapped to measure the angle actually swept.
				if (m_Direction == -1)
				{
					return (Math.Abs(Geometry.AngleBetween(m_EndAngle, m_StartAngle, false) - (float)Globals.DEGREES_90) < Globals.ANGLE_TOLERANCE);
				}
				return (Math.Abs(Geometry.AngleBetween(m_StartAngle, m_EndAngle, false) - (float)Globals.DEGREES_90) < Globals.ANGLE_TOLERANCE);
			}
		}

		string Label
		{
			get
			{
				if (Ninety || m_DefinedVertices < 2)
					return "";
				float degrees = m_Direction == 1 ? Geometry.AngleBetween(m_StartAngle, m_EndAngle, false) : Geometry.AngleBetween(m_EndAngle, m_StartAngle, false);

				// The radians are converted to degrees and rounded by the "0" format, so 45.6
				// degrees shows as "46°".
				return Geometry.Degrees(degrees).ToString("0") + "°";
			}
		}

		void CalculateTextRect()
		{
			if (m_DefinedVertices < 2 || Ninety)
			{
				m_TextArea = RectangleF.Empty;
				return;
			}
			CreateText();
			CustomText.EnsureFont(-1);
			System.Drawing.SizeF stringRect = Canvas.MeasurementInstance.MeasureString(Label, CustomText.Font, 100000, GraphicsUtilities.StringFormatCentreCentre);
			float halfSize = (float)(Math.Sqrt(stringRect.Width * stringRect.Width + stringRect.Height * stringRect.Height) / 2.0); // distance between middle of text and middle of ellipse must at least span this distance to avoid touching ellipse
			System.Drawing.SizeF textVector = Geometry.VectorTo(Vertices[0], MidArcPoint());
			// The text centre is pushed past the arc midpoint by half the text diagonal plus one
			// unit. A 30×16 label has a diagonal of 34, giving halfSize 17, so with radius 50 the
			// centre sits 68 from Vertices[0].
			textVector = Geometry.ChangeLength(textVector, Geometry.Length(textVector) + halfSize + 1);
			System.Drawing.PointF textPoint = Vertices[0] + textVector;
			m_TextArea = new System.Drawing.RectangleF(textPoint.X - stringRect.Width / 2, textPoint.Y - stringRect.Height / 2, stringRect.Width, stringRect.Height);
		}

		protected override RectangleF CalculateBounds()
		{
			RectangleF bounds = base.CalculateBounds();
			if (Ninety)
			{
				PointF ninetyPoint = Vertices[2] + Geometry.VectorTo(Vertices[0], Vertices[1]);
				Geometry.Extend(ref bounds, ninetyPoint);
			}
			else if (m_DefinedVertices >= 2)
			{
				// This also refills the cached rectangle, so the bounds cover the label before it
				// is drawn.
				CalculateTextRect();
				Geometry.Extend(ref bounds, m_TextArea);
			}
			return bounds;
		}

		protected override void CreatePath()
		{
			if (!Ninety)
				base.CreatePath();
			else
			{
				// In the ninety case the path holds the two corner lines instead of the arc, so it
				// matches what InternalDraw paints.
				m_Path = new GraphicsPath();
				m_Path.StartFigure();
				if (m_DefinedVertices < 2)
					m_Path.AddLine(Vertices[0], Vertices[1]);
				else
				{
					PointF ninetyPoint = Vertices[2] + Geometry.VectorTo(Vertices[0], Vertices[1]);
					m_Path.AddLine(Vertices[1], ninetyPoint);
					m_Path.AddLine(ninetyPoint, Vertices[2]);
				}
			}
		}

		public override List<GrabSpot> GetGrabSpots(float scale)
		{
			EnsureBounds();
			List<Shape.GrabSpot> result = new List<Shape.GrabSpot>();
			// The only grab spot sits at the arc midpoint, changes the radius and is focused on
			// Centre.
			var radiusGrab = new Shape.GrabSpot(this, Shape.GrabTypes.Radius, MidArcPoint(), 0);
			radiusGrab.Focus = Centre;
			result.Add(radiusGrab);
			return result;
		}

		public override List<Socket> GetSockets()
		{
			return null;
		}

		public override void CreateText()
		{
			// The engine is created only once; later calls keep the existing one.
			if (Text == null)
				Text = new IntrinsicTextEngine(this);
		}

		/// <summary>
		/// This cast relies on Text having been set by CreateText.
		/// </summary>
		IntrinsicTextEngine CustomText => (Shape.IntrinsicTextEngine)Text;

		public override void InitialiseFreeStanding()
		{
			base.InitialiseFreeStanding();
			CreateText();
		}

	}
}
