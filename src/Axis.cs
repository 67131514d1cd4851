using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Linq;
using System.Windows.Forms;
using Splash.Functions;
using static Splash.Shape;

namespace Splash
{
	public class Axis : Orthogonal
	{
		// Our main definition points:

		public float StartValue;
		private const int DEFAULTENDVALUE = 10;
		public float EndValue;
		public float TickInterval;
		public string LabelFormat;
		internal const string OMIT_FORMAT = "Omit";
		public int NumberInterval;
		public bool HideZero;

		// Our cached data:
		public bool TickIntervalWasRejected;
		private bool m_Vertical;
		private SizeF m_TextSize;
		private const float TICKSIZE = 2f;
		private const float TICKSIZESHORT = 1.5f;
		private const float TICKSIZELONG = 2.5f;
		private const float TICKWIDTH = 0.4f;
		protected static StringFormat g_NumberFormat;

		public Axis()
		{
			this.EndValue = DEFAULTENDVALUE;
			this.TickInterval = float.NaN;
			this.LabelFormat = "";
			this.NumberInterval = 1;
		}

		public override Shape.Shapes ShapeCode
		{
			get { return Shapes.Axis; }
		}

		public override LabelModes LabelMode
		{
			get { return this.ShowLabels ? LabelModes.IntrinsicTextPlusLabel : LabelModes.Allowed; }
		}

		public override LabelPositions LabelPosition
		{
			get { return LabelPositions.Line; }
		}

		public override void SetStyleParameter(Parameters parameter, int newValue, StyleBase.Reason reason)
		{
			base.SetStyleParameter(parameter, newValue, reason);

			if (parameter == Parameters.FontSize)
			{
				if (this.UsesText)
				{
					this.MeasureText();
				}
				else
				{
					this.m_TextSize = SizeF.Empty;
				}
			}
		}

		public override StyleBase StyleObjectForParameter(Parameters parameter, bool applyingDefault = false)
		{
			this.CreateText(); //no need to wait till measure, for dialog because styles collections are fixed in size;
			
			if (parameter == Parameters.TextAlignment || parameter == Parameters.TextVerticalAlignment)
			{
				return null;
			}
			return base.StyleObjectForParameter(parameter, applyingDefault);
		}

		public override string StatusInformation(bool ongoing)
		{
			return "";
		}

		public override Shape CreateLabel(TextStyleC currentTextStyle = null)
		{
			base.CreateLabel(currentTextStyle);
			TextStyle.Alignment = StringAlignment.Center;
			TextStyle.VerticalAlignment = StringAlignment.Center;
			return this;
		}

		public override List<Shape.Prompt> GetPrompts()
		{
			List<Prompt> result = new List<Prompt>();
			if (this.LineStyle.Colour.A == 0)
			{
				result.Add(new Prompt(ShapeVerbs.Warning, "Axis_Transparent"));
			}
			else
			{
				result.Add(new Prompt(ShapeVerbs.Complete, "Axis_Finish", "Axis_Finish", ""));
				result.Add(new Prompt(ShapeVerbs.Cancel, "CancelAll", "CancelAll", ""));
				result.Add(new Prompt(ShapeVerbs.Info, "Prompts_Axis_Text_Adjust"));
			}
			return result;
		}

		public override AllowedActions Allows
		{
			get { return base.Allows & ~(AllowedActions.Fill | AllowedActions.FillCombo); }
		}

		public override GeneralFlags Flags
		{
			get { return base.Flags | GeneralFlags.NoCutComplexMessage | GeneralFlags.NoIntersections; }
		}

		public override void CreateText()
		{
			if (this.Text == null)
			{
				this.Text = new SimpleTextEngine(this);
			}
		}

		private SimpleTextEngine CustomText
		{
			get { return (SimpleTextEngine)this.Text; }
		}

		private bool UsesText
		{
			get { return this.ShowLabels || !string.IsNullOrEmpty(this.m_Label); }
		}

		public override VerbResult Start(ClickPosition position)
		{
			this.m_TextSize = new SizeF(0, 0);
			return base.Start(position);
		}

		public override VerbResult Complete(ClickPosition position)
		{
			VerbResult result = base.Complete(position);
			if (this.Length < 15)
			{
				result = VerbResult.Destroyed;
			}
			return result;
		}

		public override VerbResult CompleteRetrospective()
		{
			if (this.Length < 15)
			{
				return VerbResult.Destroyed;
			}
			return VerbResult.Completed;
		}

		// On graph or square paper, set the end value to the whole number of divisions
		// covered if there are 4 - 40 of them, otherwise back to the default
		public override VerbResult Float(ClickPosition position)
		{
			VerbResult result = base.Float(position);

			this.UpdateCache();

			Paper paper = position?.Page?.Paper;

			if (paper == null)
			{
				return result;
			}

			if (paper.PaperType == Paper.Papers.Graph || paper.PaperType == Paper.Papers.Square)
			{
				float xInterval = this.m_Vertical ? paper.YInterval : paper.XInterval;
				if (paper.PaperType == Paper.Papers.Graph)
				{
					// Use units per major square with graph paper
					xInterval *= paper.GraphMultiple;
				}

				if (xInterval > 0f)
				{
					int wholeNumberOfDivisions = (int)(this.Length / xInterval);
					// Though we like to stick to a nice round number for the label, what
					// we really need is a nice round number of tick marks -- but I don't
					// want to show an enormous right tail if, say, the tick interval is
					// 0.1 and the value is 10.01 (1001 ticks!). So I've set this to use
					// whole numbers of tick marks if there are 4-40 of them, and
					// otherwise I'm back to about 10 -- note that we still rely on a nice
					// rounding factor later 
					if (wholeNumberOfDivisions >= 4 && wholeNumberOfDivisions <= 40)
					{
						this.EndValue = wholeNumberOfDivisions;
					}
					else
					{
						this.EndValue = DEFAULTENDVALUE;
					}
				}
			}

			this.UpdateCache();
			return result;
		}

		public override void ApplyTransformation(Transformation transformation)
		{
			base.ApplyTransformation(transformation);
			this.UpdateCache();
		}

		protected internal override void DoGrabMove(GrabMovement move)
		{
			base.DoGrabMove(move);
			this.UpdateCache();
		}

		public override bool Tidy(SnapModes mode, Page page)
		{
			bool changed = base.Tidy(mode, page);
			this.UpdateCache();
			return changed;
		}

		public override void DoGrabAngleSnap(GrabMovement move)
		{
		}

		public override string DoubleClickText()
		{
			return Strings.Item("Axis_Properties");
		}

		public override void DoDoubleClick(EditableView view, ClickPosition.Sources source)
		{
			Globals.Root.DisplayShapeProperties(this, (success, tx) =>
			{
				if (success) Status = StatusValues.Moved;
				else
				{
					Parent.NotifyIndirectChange(this, ChangeAffects.RepaintNeeded);
					Parent.NotifyIndirectChange(this, ChangeAffects.RepaintNeeded);
				}
			}, view);
		}

		public override VerbResult OtherVerb(ClickPosition position, Functions.Codes code)
		{
			if (code == Functions.Codes.Increment || code == Functions.Codes.Decrement)
			{
				int direction = code == Functions.Codes.Increment ? 1 : -1;
				if (direction < 0 && this.EndValue - StartValue < ActualTickInterval + 0.05f) return VerbResult.Rejected;
				this.EndValue += ActualTickInterval * direction;
				this.UpdateCache();
				return VerbResult.Continuing;
			}
			return VerbResult.Rejected;
		}

		public override bool AllowVerbWhenComplete(Functions.Codes code)
		{
			if (code == Functions.Codes.Increment || code == Functions.Codes.Decrement)
			{
				return true;
			}

			return base.AllowVerbWhenComplete(code);
		}

		public override void Save(DataWriter writer)
		{
			base.Save(writer);
			writer.Write(StartValue);
			writer.Write(EndValue);
			writer.Write(TickInterval);
			writer.Write(LabelFormat);
			writer.Write(m_TextSize);
			if (writer.Version == 71 || writer.Version >= 80)
			{
				writer.Write(NumberInterval);
			}
			if (writer.Version >= 103)
			{
				writer.Write(HideZero);
			}
		}

		public override void Load(DataReader reader)
		{
			base.Load(reader);
			if (m_Label == null) TextStyle.SetDefaults();
			StartValue = reader.ReadSingle();
			EndValue = reader.ReadSingle();
			TickInterval = reader.ReadSingle();
			LabelFormat = reader.ReadString();
			m_TextSize = reader.ReadSizeF();
			if (reader.Version == 71 || reader.Version >= 80)
			{
				NumberInterval = reader.ReadInt32();
			}
			if (reader.Version >= 103)
			{
				HideZero = reader.ReadBoolean();
			}
			UpdateCache();
		}

		public override void CopyFrom(Datum other, CopyDepth depth, Mapping mapID)
		{
			base.CopyFrom(other, depth, mapID);
			var o = (Axis)other;
			this.m_Vertical = o.m_Vertical;
			if (depth >= CopyDepth.Cache)
			{
				this.m_TextSize = o.m_TextSize;
				this.StartValue = o.StartValue;
				this.EndValue = o.EndValue;
				this.TickInterval = o.TickInterval;
				this.LabelFormat = o.LabelFormat;
				this.NumberInterval = o.NumberInterval;
				this.HideZero = o.HideZero;
			}
			this.UpdateCache();
		}

		public override void CopyAllStylesFrom(Shape other)
		{
			base.CopyAllStylesFrom(other);
			Axis a = other as Axis;
			if (a != null)
			{
				this.LabelFormat = a.LabelFormat;
				this.HideZero = a.HideZero;
			}
		}

		public float TickSpacing { get; private set; }
		internal int NumberTicks { get; private set; }

		public float ActualTickInterval
		{
			get
			{
				// Let's just completely ignore 0 tick factors, as if they were not set:
				if (this.TickInterval == 0f) this.TickInterval = float.NaN;
				if (!float.IsNaN(this.TickInterval))
				{
					// And of course negative tick factors are ridiculous, too:
					if (Math.Abs(this.EndValue - this.StartValue) / this.TickInterval > 200f ||
						Math.Abs(this.EndValue - this.StartValue) / this.TickInterval < 1f)
					{
						this.TickInterval = float.NaN;
						this.NumberInterval = 1;
						this.TickIntervalWasRejected = true;
					}
				}
				if (float.IsNaN(this.TickInterval))
				{
					return ChooseAutoTick(EndValue - StartValue);
				}
				return this.TickInterval;
			}
		}

		public static float ChooseAutoTick(float range)
		{
			if (range < 0) return -ChooseAutoTick(-range);
			if (range == 0) return 1f;

			if (range <= 0.03) return ChooseAutoTick(range * 100f) / 100f;
			if (range >= 0.03 && range <= 0.1) return 0.01f;
			if (range >= 0.1 && range <= 0.3) return 0.05f;
			if (range >= 0.3 && range <= 1f) return 0.1f;
			if (range >= 1f && range <= 3f) return 0.25f;
			if (range >= 3f && range <= 12f) return 1f;
			if (range >= 12f && range <= 24f) return 2f;
			if (range >= 24f && range <= 55f) return 5f;
			if (range >= 55f && range <= 110f) return 10f;
			if (range >= 110f && range <= 220f) return 20f;
			if (range >= 220f && range <= 600f) return 50f;
			if (range >= 600f && range <= 1000f) return 100f;
			if (range >= 1000f && range <= 10000f) return ChooseAutoTick(range / 10f) * 10f;

			return ChooseAutoTick(range / 100f) * 100f;
		}

		public override void EditorModified()
		{
			Parent.NotifyIndirectChange(this, ChangeAffects.RepaintNeeded);
			this.m_TextSize = SizeF.Empty;
			this.ClearTextCache(true);
			if (this.UsesText)
			{
				this.MeasureText();
			}
			this.m_Bounds = Rectangle.Empty;
			Parent.NotifyIndirectChange(this, ChangeAffects.RepaintNeeded | ChangeAffects.Bounds);
			UpdateCache();
			foreach (GraphText label in GetLabels())
			{
				label.EditorModified();
			}
		}

		private void UpdateCache()
		{
			this.m_Vertical = (Math.Abs(this.Vertices[0].X - this.Vertices[1].X) < 0.05f);

			float actualTickInterval = ActualTickInterval;
			if (Math.Sign(actualTickInterval) != Math.Sign(this.EndValue - this.StartValue))
			{
				actualTickInterval = -actualTickInterval;
			}
			this.TickSpacing = this.Length / ((this.EndValue - this.StartValue) / actualTickInterval);

			// The below algorithm is a bit of a fudge but seems to do the job: I tried to
			// investigate a .Ceiling version, but it gave odd rounding errors as it
			// always included an extra tick!
			this.NumberTicks =
				(int)(((this.EndValue - this.StartValue) / actualTickInterval));
		}

		protected override float GetAngularStep(Page page)
		{
			return (float)(Math.PI / 2);
		}

		protected override RectangleF CalculateBounds()
		{
			RectangleF result = base.CalculateBounds();

			if (!this.UsesText)
			{
				this.m_TextSize = SizeF.Empty;
			}

			if (this.m_Vertical)
			{
				result.X -= (TICKSIZE + this.m_TextSize.Width);
				result.Width += (TICKSIZE + this.m_TextSize.Width);
				result.Inflate(0f, this.m_TextSize.Height / 2f + 0.1f);
			}
			else
			{
				result.Height += TICKSIZE + this.m_TextSize.Height;
				result.Inflate(this.m_TextSize.Width / 2f + 0.1f, 0f);
			}

			return result;
		}

		public override RectangleF RefreshBounds(bool withShadow = false)
		{
			RectangleF result = base.RefreshBounds(withShadow);
			if (HasText())
			{
				Geometry.Extend(ref result, CalculateTextBounds(false));
			}
			return result;
		}

		public override RectangleF MinimalBounds => BoundsOfVertices();

		// The tick intervals must be calculated
		// before this is called.
		private void MeasureText()
		{
			SizeF maxSize = new SizeF(0, 0);
			CreateText();
			// Need to ensure font is not null!
			CustomText.EnsureFont(-1);

			if (this.ShowLabels)
			{
				try
				{
					this.EnsureNumberFormat();
					float actualTickInterval = ActualTickInterval;
					if (Math.Sign(actualTickInterval) != Math.Sign(this.EndValue - this.StartValue))
					{
						actualTickInterval = -actualTickInterval;
					}
					int numberTicks = (int) (Math.Floor(((this.EndValue - this.StartValue) / actualTickInterval) + Math.Abs(actualTickInterval * 0.1f)));
					for (int index = 0; index <= numberTicks; index++)
					{
						float value = this.StartValue + (index * actualTickInterval);
						string text = value.ToString(this.LabelFormat);
						SizeF thisSize = Canvas.MeasurementInstance.MeasureString(text, CustomText.Font, 100000, g_NumberFormat);
						maxSize.Width = Math.Max(maxSize.Width, thisSize.Width);
						maxSize.Height = Math.Max(maxSize.Height, thisSize.Height);
					}
					maxSize.Width += 1f;
				}
				catch (Exception X)
				{
					PlatformUtilities.LogSubError(X);
				}
			}
			else
			{
				// Some measurement for when we are not going to be showing any numbers. It
				// might make sense to use 1 em, but looks a bit bold. 1 ex is too small, by
				// about 0.25 pt -- perhaps because it lacks the Line gaps. So use cap
				// height (shorthand: "Ag")
				maxSize = Canvas.MeasurementInstance.MeasureString("Ag", CustomText.Font, 100000, GraphicsUtilities.StringFormatMeasureLine);
			}

			this.m_TextSize = maxSize;
			this.m_Bounds = Rectangle.Empty;
			Parent.NotifyIndirectChange(this, ChangeAffects.Bounds);
		}

		/// <summary>
		/// Returns the endpoints in the order [min, max]
		/// </summary>
		private PointF[] GetOrderedPoints()
		{
			// so: in the true positive or negative direction, or 0 (e.g., x increasing or, for vertical lines, y increasing)
			if ((this.m_Vertical && this.Vertices[0].Y > this.Vertices[1].Y) ||
				(!this.m_Vertical && this.Vertices[0].X < this.Vertices[1].X))
			{
				// the order is the same
				return new[] { this.Vertices[0], this.Vertices[1] };
			}
			// order is reversed
			return new[] { this.Vertices[1], this.Vertices[0] };
		}

		private float Length
		{
			get
			{
				if (!this.m_Vertical)
				{
					return Math.Abs(this.Vertices[0].X - this.Vertices[1].X);
				}
				return Math.Abs(this.Vertices[0].Y - this.Vertices[1].Y);
			}
		}

		public override bool HitTestDetailed(PointF ptClick, float scale, bool treatAsFilled)
		{
			return true;
		}

		protected override PointF[] LineLabelGetPoints()
		{
			PointF point1, point2;

			if (this.m_Vertical)
			{
				point1 = new PointF(Vertices[0].X - this.m_TextSize.Height - TICKWIDTH, Vertices[0].Y);
				point2 = new PointF(Vertices[1].X - this.m_TextSize.Height - TICKWIDTH, Vertices[1].Y);

				if (this.ShowLabels)
				{
					point1.X -= this.m_TextSize.Width;
					point2.X -= this.m_TextSize.Width;
				}

				// Text always points in the positive x direction...
				if (Vertices[1].Y < Vertices[0].Y)
				{
					// so swap things round if we are going up:
					return new [] {point2, point1};
				}
			}
			else
			{
				point1 = new PointF(Vertices[0].X, Vertices[0].Y + this.m_TextSize.Height + TICKWIDTH);
				point2 = new PointF(Vertices[1].X, Vertices[1].Y + this.m_TextSize.Height + TICKWIDTH);

				if (this.ShowLabels)
				{
					point1.Y += this.m_TextSize.Height;
					point2.Y += this.m_TextSize.Height;
				}
			}
			return new []{point1, point2};
		}

		public override List<Target> GenerateTargets(UserSocket floating)
		{
			List<Target> targets = base.GenerateTargets(floating);
			// NB: The labelling system relies on ClickPosition.ShapeIndex so the indexes here should have
			// a link with that system to let us know we are hovering over an existing or new axis tick:
			this.IterateTicks((position, index, value) =>
			{
				// The 1.5707964 given below is to ensure that axis ticks are drawn
				// horizontal next to vertical ticks and vice versa. However it relies on the
				// parent group to rotate itself correctly. There has been a problem with
				// this -- there was two transformations applied at once, which was resolved,
				// but in fact it could erroneously apply 90 degrees to both, which meant
				// that the targets appeared to be the correct angle, but the labels were not
				// visible.
				if (index > 0)
				{
					targets.Add(new Target(this, position, Target.Types.Vertex, floating, Target.Priorities.Vertex, (float)Math.PI / 2f) { ShapeIndex = index });
				}
			});
			return targets;
		}

		/// <summary>
		/// Iterate over the ticks, in increasing order of value, passing the actual
		/// position to the function if it exists
		/// </summary>
		private void IterateTicks(Action<PointF, int, float> function)
		{
			PointF[] minMax = this.GetOrderedPoints();
			float tickInterval = ActualTickInterval;
			if (Math.Sign(tickInterval) != Math.Sign(this.EndValue - this.StartValue))
			{
				tickInterval = -tickInterval;
			}
			PointF position = minMax[0];
			float value = this.StartValue;
			int index = 0;
			while ((this.EndValue >= this.StartValue && value <= this.EndValue) ||
				   (this.EndValue < this.StartValue && value >= this.EndValue))
			{
				function.Invoke(position, index, value);
				if (this.m_Vertical)
				{
					position.Y -= this.TickSpacing;
				}
				else
				{
					position.X += this.TickSpacing;
				}

				// Do this as a multiplication, to minimise rounding errors:
				index++;
				value = this.StartValue + (tickInterval * index);
			}
		}

		private float GetTickIndexAt(PointF pt)
		{
			PointF[] minMax = this.GetOrderedPoints();
			if (!m_Vertical)
				return (pt.X - minMax[0].X) / this.TickSpacing;
			return -(pt.Y - minMax[0].Y) / this.TickSpacing;
		}

		private PointF GetTickPosition(float tick)
		{
			PointF minimum = this.GetOrderedPoints()[0];
			if (this.m_Vertical)
				return new PointF(minimum.X, minimum.Y - tick * this.TickSpacing);
			return new PointF(minimum.X + tick * this.TickSpacing, minimum.Y);
		}

		public PointF LabelReferencePointFromTickPoint(PointF position)
		{
			// Offset it away from the axis, clear of the ticks:
			if (this.m_Vertical)
				position.X -= TICKSIZELONG + 1f;
			else
				position.Y += TICKSIZELONG + 1f;
			return position;
		}

		public PointF LabelReferencePointFromTickPoint(float targetIndex)
		{
			float tickPosition = targetIndex >= AxisTarget.BETWEENINDEX ? targetIndex - AxisTarget.BETWEENINDEX + 0.5f : targetIndex - AxisTarget.TICKINDEX;
			return LabelReferencePointFromTickPoint(GetTickPosition(tickPosition));
		}

		internal AxisTarget GetLabelTarget(ClickPosition position)
		{
			if (this.ShowLabels)
				return null;

			PointF tickPosition = Geometry.ClosestPointOnLineLimited(this.Vertices[0], this.Vertices[1], position.Exact, false);
			float tickIndex = GetTickIndexAt(tickPosition);
			int tickBelow = (int)tickIndex;
			float proximity = tickIndex - tickBelow;
			AxisTarget target;
			if (proximity > 0.25f && (proximity < 0.75f || tickIndex >= this.NumberTicks))
			{
				target = new AxisTarget(this, GetTickPosition(tickBelow + 0.5f), Target.Types.Line, UserSocket.CreateForPoint(tickPosition), tickBelow); 
			}
			else
			{
				if (proximity > 0.5f && tickBelow < this.NumberTicks) tickBelow++;
				target = new AxisTarget(this, GetTickPosition(tickBelow), Target.Types.Vertex, UserSocket.CreateForPoint(tickPosition), tickBelow);
			}

			if (m_Links != null && m_Links.Any())
			{
				// Ignore ticks that are already linked:
				if (m_Links.Any(L => L.Index == target.ShapeIndex))
					return null;
				// All labels on an axis must be of the same kind, either on the ticks or
				// between them:
				if (m_Links.Any(L => (!L.Shape.Degenerate) && (L.Index >= AxisTarget.BETWEENINDEX) != target.IsBetween))
					return null;
			}
			return target;
		}

		internal AxisTarget GetLabelTarget(int shapeIndex)
		{
			if (shapeIndex >= AxisTarget.BETWEENINDEX)
				return new AxisTarget(this, GetTickPosition(shapeIndex - AxisTarget.BETWEENINDEX + 0.5f), Target.Types.Line, null, shapeIndex - AxisTarget.BETWEENINDEX);
			else
				return new AxisTarget(this, GetTickPosition(shapeIndex - AxisTarget.TICKINDEX), Target.Types.Vertex, null, shapeIndex - AxisTarget.TICKINDEX);
		}

		public void NotifyLinkedGraphText(GraphText text, int shapeIndex)
		{
			this.AddLink(text, shapeIndex);
		}

		public void RemoveLinkedGraphText(GraphText text)
		{
			m_Links?.RemoveAll(L => L.Shape == text);
		}

		public override void OnLinkedChanged(Transaction transaction)
		{
			transaction.Edit(this);
			m_Links.RemoveAll(L =>
				L.Shape == null || L.Shape.Status == StatusValues.Deleted);
		}

		public (bool, GraphText) CheckLabelIndex(int index)
		{
			int tickIndex = TickBelowFromLinkIndex(index);
			if (tickIndex < 0 || tickIndex > this.NumberTicks)
			{
				// Out of range of our axis, which might conceivably have changed since we
				// made that link:
				return (false, null);
			}
			return (true, (GraphText)m_Links?.FirstOrDefault(L => L.Index == index)?.Shape);
		}

		public static int TickBelowFromLinkIndex(int link)
		{
			if (link < AxisTarget.BETWEENINDEX)
				return link - AxisTarget.TICKINDEX;
			return link - AxisTarget.BETWEENINDEX;
		}

		public IEnumerable<GraphText> GetLabels()
		{
			return m_Links?.Select(L => (GraphText)L.Shape) ?? new GraphText[]{};
		}

		private void EnsureNumberFormat()
		{
			if (g_NumberFormat == null)
			{
				g_NumberFormat = new StringFormat()
				{
					HotkeyPrefix = HotkeyPrefix.None,
					Trimming = StringTrimming.Character
				};
			}

			if (this.m_Vertical)
			{
				g_NumberFormat.LineAlignment = StringAlignment.Center;
				g_NumberFormat.Alignment = StringAlignment.Far;
			}
			else
			{
				g_NumberFormat.LineAlignment = StringAlignment.Far;
				g_NumberFormat.Alignment = StringAlignment.Center;
			}
		}

		protected override void PrepareDraw(DrawResources resources)
		{
			base.PrepareDraw(resources);
			resources.CustomPen = resources.Graphics.CreateStroke(this.LineStyle.Colour,
				TICKWIDTH, resources.EdgeAlpha);
		}

		internal bool ShowLabels => this.LabelFormat != OMIT_FORMAT;

		protected override void InternalDraw(Canvas gr, DrawResources resources)
		{
			CreateText();
			base.InternalDraw(gr, resources);    // Draws the axis line
			// Make sure we don't draw without having measured first:
			if (this.m_TextSize.Height == 0f && this.UsesText)
			{
				this.MeasureText();
			}
			this.EnsureNumberFormat();

			// Need to ensure font is not null!
			if (this.UsesText)
			{
				CustomText.EnsureFont(resources.CoordScale);
			}

			this.IterateTicks((position, index, value) =>
			{
				string label = "";

				if (this.ShowLabels)
				{
					if (resources.TextBrush != null)
					{
						// When editing in a UserEditor, we disallow fonts, but it's still
						// useful to see where the axis is:
						if (index % NumberInterval == 0)
						{
							label = value.
							ToString(string.IsNullOrEmpty(this.LabelFormat) ? "0.#####" : this.LabelFormat);
						}
					}
				}

				if (value == 0 && this.HideZero) label = "";

				float size = this.NumberInterval < 5 ? TICKSIZE : index % this.NumberInterval == 0 ? TICKSIZELONG : TICKSIZESHORT;

				if (this.m_Vertical)
				{
					if (resources.CustomPen != null)
					{
						gr.DrawLine(position.X, position.Y, position.X - size, position.Y, resources.CustomPen);
					}
					if (!string.IsNullOrEmpty(label))
					{
						gr.DrawString(label, CustomText.Font, resources.TextBrush,
							new RectangleF(position.X - this.m_TextSize.Width - size,
								position.Y - (this.m_TextSize.Height / 2),
								this.m_TextSize.Width, this.m_TextSize.Height), g_NumberFormat);
					}
				}
				else
				{
					if (resources.CustomPen != null)
					{
						gr.DrawLine(position.X, position.Y, position.X, position.Y + (size), resources.CustomPen);
					}
					if (!string.IsNullOrEmpty(label))
					{
						gr.DrawString(label, CustomText.Font, resources.TextBrush,
							new RectangleF(position.X - (this.m_TextSize.Width / 2),
								position.Y + size,
								this.m_TextSize.Width, this.m_TextSize.Height), g_NumberFormat);
					}
				}
			});
		}

		protected override void DrawLabel(Canvas gr, DrawResources resources)
		{
			if (HasText())
			{
				base.DrawLabel(gr, resources);
			}
		}

		public override void DrawLineTarget(Target target, Graphics gr, Pen pn, int activePhase)
		{
			// Only place we DrawLineTarget different is for the AxisTarget type, because
			// the default code uses the ClosestPointOnLineFrom(Start, Finish, center),
			// which is horrendously inefficient when the target is a tick
			if (target.ShapeIndex < AxisTarget.TICKINDEX)
			{
				base.DrawLineTarget(target, gr, pn, activePhase);
				return;
			}
			SizeF span = m_Vertical ? new SizeF(0f, TickSpacing / 2) : new SizeF(TickSpacing / 2, 0f);
			gr.DrawLine(pn, target.Position.X - span.Width, target.Position.Y - span.Height, target.Position.X + span.Width,
				target.Position.Y + span.Height);
		}

		internal class AxisTarget : Target
		{
			public const int TICKINDEX = 1000;
			public const int BETWEENINDEX = 2000;
			private readonly SizeF m_Size;
			public readonly float LineLength;

			public AxisTarget(Axis shape, PointF position, Types type, UserSocket source, int tickIndexBelow) : base(shape, position, type, source, Priorities.Vertex, (float)Math.PI / 2f)
			{
				ShapeIndex = tickIndexBelow + ((type == Types.Line) ? BETWEENINDEX : TICKINDEX);
				m_Size = new SizeF(shape.m_Vertical ? 5f : shape.TickSpacing + 1,
					shape.m_Vertical ? shape.TickSpacing + 1 : 5f);
				LineLength = shape.TickSpacing;
			}

			public override RectangleF RefreshBounds(float scale)
			{
				if (Type != Types.Line)
				{
					return base.RefreshBounds(scale);
				}
				else
				{
					float halfWidth = (m_Size.Width / 2) * GraphicsUtilities.MillimetreSize;
					float halfHeight = (m_Size.Height / 2) * GraphicsUtilities.MillimetreSize;
					return new RectangleF(Position.X - halfWidth, Position.Y - halfHeight, halfWidth * 2,
						halfHeight * 2);
				}
			}

			public bool IsBetween => this.ShapeIndex >= BETWEENINDEX;
		}
	}
}
