using System;
using System.Collections.Generic;
using System.Drawing;
#if GTK
using Point = Xwt.Point;
using Size = Xwt.Size;
using Rectangle = Xwt.Rectangle;
using PointF = Xwt.Point;
using SizeF = Xwt.Size;
using RectangleF = Xwt.Rectangle;
#endif

namespace Splash
{
	public class Eraser : AbstractShape
	{
		public override Shape.Shapes ShapeCode
		{
			get	{ return Shape.Shapes.Eraser;	}
		}
		public override Shape.SnapModes SnapNext(Shape.SnapModes requested) { return Shape.SnapModes.Off; }

		public override Shape.AllowedActions Allows
		{
			get
			{
				if (!m_PixelMode)
					return Shape.AllowedActions.None;
				else
					return Shape.AllowedActions.MoveToPixels;
			}
		}

		public override Shape.GeneralFlags Flags
		{
			get
			{
				Shape.GeneralFlags ret = base.Flags | Shape.GeneralFlags.ChooseFallingEdge | Shape.GeneralFlags.NoSelectAfterCreate;
				if (m_PixelMode)
					ret |= Shape.GeneralFlags.StoreIfAbandoned;
				return ret;
			}
		}

		private static readonly Shape.LineStyleC PixelLineStyle = new Shape.LineStyleC();
		public override Shape.StyleBase StyleObjectForParameter(Parameters parameter, bool applyingDefault = false)
		{
			if (parameter == Parameters.LineWidth)
				return PixelLineStyle;
			else
				return base.StyleObjectForParameter(parameter, applyingDefault);
		}

		static bool m_PromptForPixels = false;
		public override List<Shape.Prompt> GetPrompts()
		{
			List<Shape.Prompt> prompts = new List<Shape.Prompt>();
			if (m_PromptForPixels)
			{
				prompts.Add(new Shape.Prompt(Shape.ShapeVerbs.Complete, "Eraser_Start_Pixels"));
				prompts.Add(new Shape.Prompt(Shape.ShapeVerbs.Info, "Prompts_Eraser_ChangeSize"));
			}
			else
				prompts.Add(new Shape.Prompt(Shape.ShapeVerbs.Complete, "Eraser_Start","Eraser_Start",""));
			return prompts;
		}
		public override bool Degenerate { get { return true;   } }
		Shape m_Current;
		bool m_PixelMode = false;
		Point m_PixelStart;
		public override Shape.VerbResult Start(ClickPosition position)
		{
			PixelLineStyle.Width = Globals.ParameterValue(Parameters.LineWidth);
			return Shape.VerbResult.Continuing;
		}
		const float EDGETHICKNESS = 0.15f;
		public override Shape.VerbResult Float(ClickPosition position)
		{
			m_PromptForPixels = position.Page.HasPixels;
			if (m_PixelMode)
			{
				ErasePixels(position);
				return Shape.VerbResult.Continuing;
			}
			Shape victim = position.Page.HitTest(position.Exact, position.View.Zoom, Page.HitTestMode.StartFront, false);
			if (victim != null && Globals.Root.Protect && (victim.Protect & Shape.ProtectOptions.Protect) == Shape.ProtectOptions.Protect)
				victim = null;
			if (m_Current == victim)
				return Shape.VerbResult.Unchanged;
			m_Current = victim;
			m_Bounds = RectangleF.Empty;
			position.Page.FadeShape = m_Current;
			return Shape.VerbResult.Continuing;
		}
		public override Shape.VerbResult Choose(ClickPosition position)
		{
			if (m_PixelMode)
			{
				if (!m_PixelStart.IsEmpty)
				{
					RectangleF rect = Geometry.RectangleFromPoint(m_PixelStart, PlatformUtilities.DragSize.Width+16);
					m_PixelStart = Point.Empty;
					if (rect.Contains(PlatformUtilities.ScreenMousePosition))
						return Shape.VerbResult.Continuing;
				}
				return Shape.VerbResult.Completed;
			}
			else
			{
				m_PixelStart = Point.Empty;
				Shape victim = position.Page.HitTest(position.Exact, position.View.Zoom, Page.HitTestMode.StartFront, false);
				if (victim != null)
				{
					if (!Globals.Root.Protect || (victim.Protect & Shape.ProtectOptions.Protect)==0)
					{
						Transaction t = new Transaction();
						position.Page.Delete(victim, t);
						Globals.Root.StoreNewTransaction(t, true);
						position.Page.FadeShape = null;
						return Shape.VerbResult.Substitute;
					}
				}
				if (position.Page.HasPixels)
				{
					if (position.Source == 0)
						m_PixelStart = PlatformUtilities.ScreenMousePosition;
					ErasePixels(position);
				}
				position.Page.FadeShape = null;
				return Shape.VerbResult.Continuing;
			}
		}

		public override Shape Spawn()
		{
			return null;
		}

		void ErasePixels(ClickPosition position)
		{
			position.Page.FadeShape = null;
			m_PixelMode = true;
			position.Page.StartPixelDrawing(position.Transaction);
			using (Graphics gr = Graphics.FromImage(position.Page.Pixels))
			{
				gr.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
				PointF pt = position.Page.PixelCoordinate(position.Exact);
				float pixelSize = EraseRadius;
				pixelSize *= 3.7795277f;
				gr.FillEllipse(Brushes.Transparent, Geometry.RectangleFromPoint(pt, pixelSize));
				Parent.NotifyIndirectChange(this, ChangeAffects.RepaintNeeded, Geometry.RectangleFromPoint(position.Exact, pixelSize));
				m_PixelCurrent = position.Exact;
			}
		}

		float EraseRadius
		{
			get
			{
				float ret = Globals.ParameterValue(Parameters.LineWidth) / 100f;
				ret = ret*2f + 0.4f;
				ret *= 1.7f;
				return ret;
			}
		}

		PointF m_PixelCurrent;
		public override Shape.VerbResult Cancel(ClickPosition position)
		{
			position.Page.FadeShape = null;
			if (m_PixelMode)
				Parent.NotifyIndirectChange(this, ChangeAffects.RepaintNeeded, position.Page.Bounds);
			return Shape.VerbResult.Destroyed;
		}
		public override Shape.VerbResult Complete(ClickPosition position)
		{
			position.Page.FadeShape = null;
			if (!m_PixelMode)
				return Shape.VerbResult.Destroyed;
			else
				return Shape.VerbResult.Completed;
		}
		public override Shape.VerbResult CompleteRetrospective()
		{
			if (!m_PixelMode)
				return Shape.VerbResult.Destroyed;
			else
				return Shape.VerbResult.Completed;
		}
		public override bool HitTestDetailed(PointF ptClick, float scale, bool treatAsFilled)
		{
			return false;
		}
		protected override void InternalDraw(Canvas gr, DrawResources resources)
		{
			if (m_PixelMode && resources.Buffer==InvalidationBuffer.Current && !m_PixelCurrent.IsEmpty)
			{
				float pixelSize = EraseRadius;
				using (Stroke pen = gr.CreateStroke(Color.Gray, EDGETHICKNESS))
					gr.Ellipse(Geometry.RectangleFromPoint(m_PixelCurrent, pixelSize), pen, null);
			}
		}
		protected override RectangleF CalculateBounds()
		{
			if (m_Current == null)
				return RectangleF.Empty;
			return m_Current.Bounds;
		}
		public override RectangleF RefreshBounds(bool withShadow = false)
		{
			if (m_PixelMode && !m_PixelCurrent.IsEmpty)
				return Geometry.RectangleFromPoint(m_PixelCurrent, EraseRadius + 0.3f);
			if (m_Current == null)
				return RectangleF.Empty;
			return m_Current.RefreshBounds(withShadow);
		}
		public override void Load(DataReader reader)
		{
			throw new InvalidOperationException("Erasers cannot be stored");
		}
		public override void Save(DataWriter writer)
		{
			throw new InvalidOperationException("Erasers cannot be stored");
		}
		public override void CopyFrom(Datum other, CopyDepth depth, Mapping mapID)
		{
			throw new InvalidOperationException("Erasers cannot be stored");
		}
	}
}
