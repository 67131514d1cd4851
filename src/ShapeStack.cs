/*
 * Holds one Content shape and hands out clones of it through PullShape, counting them in Created
 * against the limit Original, where int.MaxValue means no limit. Each clone is linked back with
 * AddLink. When linked copies are deleted, AffectedByLinkedChanges drops those links and lowers
 * Created, so the copies return to the stack. While copies remain, drawing shows up to five offset
 * copies of Content. PrepareDraw creates the pens and brushes that InternalDraw and DrawLabel test
 * for, giving a dashed border and a count label for teachers or when UserBorder is set. Content
 * must be set by the constructor, CopyFrom or Load before bounds, drawing or transforms are used,
 * since they call it without null checks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Text;

namespace Splash
{
	/// <summary>
	/// The IShapeParent role forwards filtered change notices from Content, and the IShapeTarget
	/// role accepts back only copies this stack handed out.
	/// </summary>
	public class ShapeStack : Shape, IShapeParent, IShapeTarget
	{
		// The shape that is being copied repeatedly.

		internal Shape Content;

		// Do we want a user to see the border of this stack - by default it is off.

		internal bool UserBorder;

		// A teacher will see a line around any stack they view - student ones are hidden.

		const float TEACHERMARGIN = 2f;

		// A stack starts with a certain number of copies available, and it uses them up.

		internal bool ShowStack = true;
		/// <summary>
		/// Scales both per-copy offsets: with the default 10, each copy behind the front one shifts
		/// 0.5 right and 1 down (0.05 × 10, 0.1 × 10).
		/// </summary>
		internal int Spread = 10;
		/// <summary>
		/// int.MaxValue marks an unlimited stack, which the label shows as ∞.
		/// </summary>
		internal int Original = int.MaxValue;
		/// <summary>
		/// Copies handed out and still linked; after load it is rebuilt from the link count rather
		/// than trusted from the file.
		/// </summary>
		internal int Created;

		// Default constructor

		public ShapeStack()
		{
		}

		// Create with a temporary shape to copy

		public ShapeStack(Shape shape)
		{
			Content = shape;
			// Every protection except CannotTransform, so the stack itself can still be moved and
			// transformed.
			m_Protect = Shape.ProtectOptions.All & ~Shape.ProtectOptions.CannotTransform;
		}

		// Access to useful parameters

		public override Shapes ShapeCode => Shapes.Stack;

		public override LabelModes LabelMode => LabelModes.NotSupported;

		public override AllowedActions Allows => AllowedActions.TransformMove | AllowedActions.Delete | AllowedActions.Copy;

		/// <summary>
		/// Stacks are treated one way if they have a supply left to use, and another if they have been used up.
		/// </summary>

		public override List<GrabSpot> GetGrabSpots(float scale)
		{
			// An unlimited stack always takes this branch, because Available never reaches zero.
			if (Available != 0)
				return new List<GrabSpot>();

			return null;
		}

		// We need to suspend the ProtectOptions.CannotTransform that is applied at pagelevel

		public override ProtectOptions Protect
		{
			get
			{
				return base.Protect;
			}
			set
			{ 
				base.Protect = value;

				// Cleared after the base setter runs, so a CannotTransform bit in the incoming
				// value never sticks on a stack.
				m_Protect &= ~ProtectOptions.CannotTransform;
			}
		}

		/// <summary>
		/// Stacks appear similar to primitives, but shouldn't allow the complex cut message
		/// if they are cut.
		/// </summary>

		public override GeneralFlags Flags
		{
			get
			{
				// The flag is added to whatever the base reports, never replacing it.
				return base.Flags | GeneralFlags.NoCutComplexMessage;
			}
		}

		// Provide information for a diagnostic report

		public override void Diagnostic(StringBuilder output)
		{
			output.Append("Contains: " + Content?.ToString());
		}

		// Take single actions - all are unexpected

		public override VerbResult Cancel(ClickPosition position)
		{
			return VerbResult.Unexpected;
		}

		public override VerbResult Choose(ClickPosition position)
		{
			return VerbResult.Unexpected;
		}

		public override VerbResult Complete(ClickPosition position)
		{
			return VerbResult.Unexpected;
		}

		public override VerbResult CompleteRetrospective()
		{
			return VerbResult.Unexpected;
		}

		public override VerbResult Float(ClickPosition position)
		{
			return VerbResult.Unexpected;
		}

		public override VerbResult Start(ClickPosition position)
		{
			return VerbResult.Unexpected;
		}

		// Details of double-click action - teachers only

		public override string DoubleClickText()
		{
			// Students get an empty string, matching DoDoubleClick, which ignores them.
			return Globals.Root.User != Users.Student ? Strings.Item("Stack_Edit") : "";
		}

		// Describes the action

		public override void DoDoubleClick(EditableView view, ClickPosition.Sources source)
		{
			if (Globals.Root.User == Users.Student)
				return;

			// On success the old area is repainted first, then the cached bounds are cleared so
			// they are recalculated from any changed settings, then the new area is repainted with
			// the Bounds flag; skipping the first call would leave the old extent unpainted.
			Globals.Root.DisplayShapeProperties(this, delegate (bool success, Transaction tx)
			{
				if (success)
				{
					Parent.NotifyIndirectChange(this, ChangeAffects.RepaintNeeded);

					m_Bounds = RectangleF.Empty;

					Parent.NotifyIndirectChange(this, ChangeAffects.RepaintNeeded | ChangeAffects.Bounds);
				}

			}, view);
		}

		// The bounds are the bounds of the shape plus an offset and a border depending on
		// whether teacher mode or not.

		protected override RectangleF CalculateBounds()
		{
			// Example: Content 20 × 10 seen by a teacher, five copies drawn, Spread 10: inflate by
			// 2 gives 24 × 14, then width grows by 5 × 0.05 × 10 = 2.5 and height by 5 × 0.1 × 10
			// = 5, giving 26.5 × 19.
			var bounds = Content.Bounds;

			if (Globals.Root.User == Users.Teacher || UserBorder)
				bounds.Inflate(TEACHERMARGIN, TEACHERMARGIN);

			bounds.Width += NumberDrawn * STACKOFFSETX * Spread;
			bounds.Height += NumberDrawn * STACKOFFSETY * Spread;

			return bounds;
		}

		// The hit area

		public override bool HitTestDetailed(PointF ptClick, float scale, bool treatAsFilled)
		{
			// Teachers hit every point passed in, border and offset copies included; students hit
			// only the shape of Content.
			if (Globals.Root.User == Users.Teacher)
				return true;

			return Content.HitTestDetailed(ptClick, scale, treatAsFilled);
		}

		// Transform by passing on the message and recalculating bounds

		public override void ApplyTransformation(Transformation transformation)
		{
			base.ApplyTransformation(transformation);

			// Content is moved with the stack and bounds are rebuilt at once, since
			// CalculateBounds derives them from Content.
			Content.ApplyTransformation(transformation);

			m_Bounds = CalculateBounds();
		}

		/// <summary>
		/// Not possible to cut this sort of shape from its contents.
		/// </summary>

		public override bool IsCut(Scissors scissors)
		{
			return false;
		}

		// Details of available shapes - calculated from the linked shapes

		public int Available => Original - Created;

		// Draw behind the shape if the stack still has items

		const float STACKOFFSETX = 0.05f;
		/// <summary>
		/// Both offsets are multiplied by Spread before use.
		/// </summary>
		const float STACKOFFSETY = 0.1f;

		/// <summary>
		/// Clamped to 1..5 from Available, or 1 when ShowStack is off; Available 3 gives 3, 0 gives
		/// 1, an unlimited stack gives 5.
		/// </summary>
		int NumberDrawn
		{
			get
			{
				return ShowStack ? Math.Max(1, Math.Min(Available, 5)) : 1;
			}
		}

		/// <summary>
		/// Provides a shape to add to the page - it is tracked via the link list so that
		/// the version in the stack can be restored if the shape is deleted. If all shapes
		/// have been provided, nothing is returned.
		/// </summary>
		/// <param name="transaction">Transaction.</param>
		/// <returns>New version of the shape, or null.</returns>

		public Shape PullShape(Transaction transaction)
        {
			// A used-up stack returns null without touching the transaction.
			if (Available <= 0)
				return null;

			// Registered with the transaction before Created changes.
			transaction.Edit(this);

			Created++;

			// The clone is unprotected so the student can freely handle the copy, while Content
			// keeps its own settings.
			m_Pulling = (Shape)Content.Clone(Mapping.Ignore);
			m_Pulling.Protect = ProtectOptions.None;

			transaction.Create(m_Pulling);

			// Repaints only when the border is shown or the last copy has just gone, which changes
			// how the stack is drawn.
			if (UserBorder || Available == 0)
				Parent.NotifyIndirectChange(this, ChangeAffects.RepaintNeeded);

			// The link lets Accept recognise the copy and lets AffectedByLinkedChanges return it
			// to the stack when deleted.
			AddLink(m_Pulling, 0);

			return m_Pulling;
        }

		/// <summary>
		/// The copy most recently pulled; Accept refuses it until the next linked-change pass
		/// clears this field.
		/// </summary>
		Shape m_Pulling;

		/// <summary>
		/// Links to shapes that have been deleted are removed, and those copies become available again.
		/// </summary>
		/// <param name="transaction">Transaction.</param>
		/// <returns>Always false.</returns>

		public override bool AffectedByLinkedChanges(Transaction transaction)
        {
			// Cleared on every pass, ending the period in which Accept refuses the last pulled
			// copy.
			m_Pulling = null;

			if (m_Links == null)
				return false;

			// A link whose shape is null or marked Deleted counts as deleted; ToList takes a
			// snapshot so removing from m_Links below does not disturb the enumeration.
			var deleted = m_Links.Where(link => link.Shape == null || link.Shape.Status == StatusValues.Deleted).ToList();

			if (deleted.Count == 0)
				return false;

			transaction.Edit(this);

			foreach(var link in deleted)
				m_Links.Remove(link);

			// Example: Created 4 with two deleted links becomes 2, so two more copies are
			// available.
			Created -= deleted.Count;

			m_Bounds = CalculateBounds();

			Parent.NotifyIndirectChange(this, ChangeAffects.RepaintNeeded | ChangeAffects.Bounds);

			// Returns false on every path, including after changes.
			return false;
        }

		/// <summary>
		/// Delete the generated shapes and reset back to base.
		/// </summary>

		public void DeleteLinkedShapes(Transaction transaction)
        {
			transaction.Edit(this);

			// Reset even when there are no links, restoring the full supply.
			Created = 0;

            if (m_Links == null)
				return;

			// If the stack is not on a page, the linked shapes are left in place but the links are
			// still dropped below.
			var page = FindPage();

			if (page != null)
            {
				foreach (var link in m_Links)
				{
					if (link.Shape != null)
						page.Delete(link.Shape, transaction);
				}
			}

			m_Links = null;
		}

		/// <summary>
		/// Break the link to the shapes from a stack, ready for a copy-by-value.
		/// </summary>

		public void DetachLinkedShapes()
        {
			// Counts and links are cleared without deleting anything, so a copy starts with the
			// full supply and shares no links.
			Created = 0;
			m_Links = null;
        }

		// Draw the stack as a number of offset copies of the shape

		public override void Draw(Canvas gr, float scale, float coordScale, StaticView view, InvalidationBuffer buffer, int fillAlpha = 255, int edgeAlpha = 255)
		{
			// A used-up stack draws Content only for teachers, at a third of the given alpha;
			// students see nothing of it.
			if (Available == 0)
			{
				// Even if not drawing the stack, it needs to draw the shape for a teacher, even if no links are longer available

				if (Globals.Root.User == Users.Teacher)
					Content.Draw(gr, scale, coordScale, view, buffer, fillAlpha / 3, edgeAlpha / 3);
			}
			else
			{
				// The copy at i = 0 is drawn last, so the unshifted copy lands on top; with three
				// drawn and Spread 10 the offsets are (1, 2), (0.5, 1), then (0, 0).
				int drawn = NumberDrawn;

				// Go through a stack that has "drawn" elements and draw each one - note that each translation
				// is reverted after the shape has been drawn.

				for (int i = drawn - 1; i >= 0; i--)
				{
					// Prepend applies the offset before the existing transform, and EndTransform
					// undoes it so offsets do not accumulate.
					gr.TranslateTransform(i * STACKOFFSETX * Spread, i * STACKOFFSETY * Spread, MatrixOrder.Prepend);

					Content.Draw(gr, scale, coordScale, view, buffer, fillAlpha, edgeAlpha);

					gr.EndTransform();
				}
			}

			base.Draw(gr, scale, coordScale, view, buffer, fillAlpha, edgeAlpha);
		}

		// Draw the highlighted box

		public override void DrawHighlight(Canvas gr, float scale, float coordScale, Target singleElement)
		{
			if (Globals.Root.User == Users.Teacher || UserBorder)
			{
				// Outlines the cached m_Bounds and disposes the stroke straight after use.
				Stroke p = gr.CreateStroke(CurrentHighlightColour, GraphicsUtilities.HIGHLIGHTEXTRAWIDTH);
				gr.Rectangle(m_Bounds, p, null);
				p.Dispose();
			}

			Content.DrawHighlight(gr, scale, coordScale, singleElement);
		}

		protected override void PrepareDraw(DrawResources resources)
		{
			base.PrepareDraw(resources);

			// We are drawing a border if the teacher is viewing the document

			if (Globals.Root.User == Users.Teacher || UserBorder)
			{
				// But don't bother if the size is too small

				if (resources.Scale >= BORDERSCALEMINIMUM)
				{
					// Set only at scale 0.15 or above; InternalDraw draws nothing while MainPen is
					// null.
					resources.MainPen = resources.Graphics.CreateStroke(Color.Gray, 0.4f, resources.EdgeAlpha);
					resources.MainPen.DashStyle = DashStyle.Dash;

					// Students won't see the stack size by default

					if (Globals.Root.User == Users.Teacher || Original < int.MaxValue)
					{
						// Only teachers, or anyone viewing a limited stack, get these; DrawLabel
						// treats a null CustomPen as "no label".
						resources.CustomPen = resources.Graphics.CreateStroke(Color.Black, 0.2f, resources.EdgeAlpha);
						resources.TextBrush = resources.Graphics.CreateFill(Color.FromArgb(resources.EdgeAlpha, Color.Black));
						resources.CustomBrush = resources.Graphics.CreateFill(Color.FromArgb(resources.EdgeAlpha, Color.White));
					}
				}
			}
		}

		/// <summary>
		/// Minimum drawing scale below which the border and label resources are not created.
		/// </summary>
		const float BORDERSCALEMINIMUM = 0.15f;

		protected override void InternalDraw(Canvas gr, DrawResources resources)
		{
			// Also used by DrawHover, which supplies its own green pen.
			if (resources.MainPen != null)
				gr.Rectangle(Bounds, resources.MainPen, null);
		}

		// Draw a label showing how many shapes can still be pulled.

		const float TEXTEXTRASPACE = 0.5f;

		protected override void DrawLabel(Canvas gr, DrawResources resources)
		{
			// No label without the pens from PrepareDraw or a canvas that can measure text.
			if (resources.CustomPen == null)
				return;

			if (!gr.SupportsTextMeasurement)
				return;

			// Dividing by CoordScale offsets the coordinate scaling; with CoordScale 2 the font is
			// 5 points.
			using (Font f = new Font(FontFamily.GenericSansSerif, 10 / resources.CoordScale, FontStyle.Regular, GraphicsUnit.Point))
			{
				string text;
				
				// Unlimited shows ∞, a teacher sees "3/5" for three of five left, a student sees
				// just "3".
				if (Original == int.MaxValue)
					text = "∞";
				else if (Globals.Root.User == Users.Teacher)
					text = Available + "/" + Original;
				else
					text = Available.ToString();

				var s = gr.MeasureString(text, f, 1000, GraphicsUtilities.StringFormatTopRight);

				// Box sits in the top-right corner of m_Bounds, sized to the text plus 0.5 in each
				// direction.
				var r = new RectangleF(m_Bounds.Right - s.Width - TEXTEXTRASPACE, m_Bounds.Top, s.Width + TEXTEXTRASPACE, s.Height + TEXTEXTRASPACE);

				gr.Rectangle(r, resources.CustomPen, resources.CustomBrush);
				gr.DrawString(text, f, resources.TextBrush, r, GraphicsUtilities.StringFormatTopCentre);
			}
		}

		// Some purposes also need the contained shape

		internal override void AddToFlatList(List<Shape> list, FlatListPurpose purpose)
		{
			base.AddToFlatList(list, purpose);

			// Content joins the flat list only for these purposes; all others see just the stack.
			switch (purpose)
			{
				case FlatListPurpose.DiagnosticAll:
				case FlatListPurpose.Translate:
				case FlatListPurpose.HasTexture:
					Content.AddToFlatList(list, purpose);
					break;
			}
		}

		#region IShapeParent Members

		/// <summary>
		/// Gets called with a change message when a shape changes. The notification is only possible if the shape cannot change
		/// its own parent. In practice, it's effect is that ChangeAffects.Delete messages are not sent.
		/// </summary>
		/// <param name="shape">Shape that is calling the change.</param>
		/// <param name="affected">Appropriate bits to send to role playing class.</param>

		public void NotifyIndirectChange(Shape shape, ChangeAffects affected)
		{
			// Delete and Changed are stripped from Content's notices; if nothing remains the call
			// stops, otherwise the rest passes to this stack's Parent.
			affected &= ~(ChangeAffects.Delete | ChangeAffects.Changed);

			if (affected == 0)
				return;

			Parent.NotifyIndirectChange(shape, affected);
		}

		/// <summary>
		/// Gets called with a change message when a shape changes. The notification is only possible if the shape cannot change
		/// its own parent. In practice, it's effect is that ChangeAffects.Delete messages are not sent.
		/// </summary>
		/// <param name="shape">Shape that is calling the change.</param>
		/// <param name="affected">Appropriate bits to send to role playing class.</param>

		public void NotifyIndirectChange(Shape shape, ChangeAffects affected, RectangleF area)
		{
			// Same filtering as the overload above, keeping the area.
			affected &= ~(ChangeAffects.Delete | ChangeAffects.Changed);

			if (affected == 0)
				return;

			Parent.NotifyIndirectChange(shape, affected, area);
		}

		#endregion

		// Pass the environment change on as well, and reset the bounds

		public override void NotifyEnvironmentChanged(EnvironmentChanges change)
		{
			base.NotifyEnvironmentChanged(change);

			Content.NotifyEnvironmentChanged(change);

			// Cleared so the bounds are recalculated after Content has reacted to the change.
			m_Bounds = RectangleF.Empty;
		}

		/// <summary>
		/// Standard function to dispose of this shape.
		/// </summary>
		/// <param name="disposing">True or false when normal or emergency deallocation.</param>

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			// The stack disposes Content along with itself on normal disposal.
			if (disposing)
				Content?.Dispose();
		}

		/// <summary>
		/// Iterate through a tool with a function.
		/// </summary>
		/// <param name="fn">Function to execute for each tool.</param>

		public override void Iterate(DatumFunction fn)
		{
			base.Iterate(fn);
			Content.Iterate(fn);
		}

		// Draw a faint green line representing this shape - since it has been suggested that
		// this shape is the parent of an item it is accepting.

		public void DrawHover(Canvas gr, float scale, float coordScale)
		{
			// Builds its own resources with a dotted green pen and reuses InternalDraw; the
			// finally block disposes them and calls ReleaseDraw even if drawing throws.
			DrawResources resources = new DrawResources(gr, scale, coordScale);

			resources.MainPen = resources.Graphics.CreateStroke(Color.Green, 0.5f);
			resources.MainPen.LineJoin = LineJoin.Round;
			resources.MainPen.DashStyle = DashStyle.Dot;

			try
			{
				InternalDraw(gr, resources);
			}
			finally
			{
				resources.Dispose();
				ReleaseDraw();
			}
		}

		/// <summary>
		/// Will accept a shape if it recognizes it as one it supplied. The shape being pulled is not accepted,
		/// those that are still waiting to be pulled.
		/// </summary>
		/// <param name="shape">Shape being checked.</param>
		/// <returns>True or false.</returns>

		public bool Accept(Shape shape)
        {
			//  Can't accept the shape that's actually just been pulled - that's part of the dragging process.

			if (shape == m_Pulling)
				return false;

			// Only shapes still linked to this stack are accepted; links of deleted copies are
			// pruned by AffectedByLinkedChanges.
			return HasLinkTo(shape);
        }

		/// <summary>
		/// Some shapes may have been accepted in error - the proposed parent says "yes" but the shape itself
		/// can't be added to it. In that case, the shape is just dropped.
		/// </summary>
		/// <param name="shape">Shape</param>
		/// <param name="transaction">Transaction</param>

		public void DropNotContainer(Shape shape, Transaction transaction)
        {
			// Nothing is deleted when the stack is not on a page.
			FindPage()?.Delete(shape, transaction);
        }

		#region Storage / Duplication

		/// <summary>
		/// A duplicate operation that can have different styles for whether an object is
		/// copied as a reference or a copy by value. It is a new sort of variant to the
		/// "clone" operation.
		/// </summary>
		/// <param name="other">Other object</param>
		/// <param name="depth">Reference or value.</param>
		/// <param name="mapID">Mapping manager to keep track of related items.</param>

		public override void CopyFrom(Datum other, CopyDepth depth, Mapping mapID)
		{
			base.CopyFrom(other, depth, mapID);
			// Outer depth with existing Content updates Content in place and keeps this stack's
			// counts and settings; otherwise Content is cloned through mapID, reparented, and
			// every setting including Created is copied.
			var source = (ShapeStack)other;

			// Clone mode keeps the link and does not use the parameters.

			if (depth == CopyDepth.Outer && Content != null)
				Content.CopyFrom(source.Content, depth, null);
			else
			{
				Content = (Shape)source.Content.Clone(mapID);
				Content.Parent = this;

				ShowStack = source.ShowStack;
				UserBorder = source.UserBorder;
				Original = source.Original;
				Created = source.Created;
				Spread = source.Spread;
			}

			// Make sure bounds are flushed

			m_Bounds = RectangleF.Empty;
		}

		public override void Load(DataReader reader)
		{
			base.Load(reader);

			// The read order must match Save exactly: Content, ShowStack, UserBorder, Original,
			// Created, Spread.
			Content = (Shape)reader.ReadData(FileMarkers.Undetermined);
			Content.Parent = this;

			ShowStack = reader.ReadBoolean();
			UserBorder = reader.ReadBoolean();
			Original = reader.ReadInt32();
			Created = reader.ReadInt32();
			Spread = reader.ReadInt32();
		}

		public override void Save(DataWriter writer)
		{
			base.Save(writer);

			writer.Write(Content);

			writer.Write(ShowStack);
			writer.Write(UserBorder);
			writer.Write(Original);
			writer.Write(Created);
			writer.Write(Spread);
		}

		// After load, all mapping has occurred.

		public override void UpdateReferencesObjectsCreated(Document document, DataReader reader)
		{
			base.UpdateReferencesObjectsCreated(document, reader);

			// Overrides the Created value read in Load with the number of links restored, or 0
			// when there are none.
			Created = m_Links?.Count ?? 0;

			Content.UpdateReferencesObjectsCreated(document, reader);
		}

		public override void UpdateReferencesIDsChanged(Mapping mapID, Document document)
		{
			base.UpdateReferencesIDsChanged(mapID, document);

			Content.UpdateReferencesIDsChanged(mapID, document);
		}

		public override int GetMinVersionToWrite()
		{
			// Only Content decides the minimum version.
			return Content.GetMinVersionToWrite();
		}

		#endregion
	}
}
