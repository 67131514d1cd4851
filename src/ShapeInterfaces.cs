using System.Collections.Generic;
using System.Drawing;

namespace Splash
{
    /// <summary>
    /// Holds shapes (the page, or a shape containing others), and is told when they change
    /// </summary>
    public interface IShapeParent
    {
        /// <summary>Called by a contained shape when it changes</summary>
        void NotifyIndirectChange(Shape shape, Shape.ChangeAffects affected);

        /// <summary>Called by a contained shape when it changes, giving the area affected</summary>
        void NotifyIndirectChange(Shape shape, Shape.ChangeAffects affected, RectangleF area);
    }

    /// <summary>
    /// Something which contains shapes which the user can select and edit
    /// </summary>
    public interface IShapeContainer : IEnumerable<Shape>
    {
        /// <summary>False if a click at the point should not select the shape hit within this container</summary>
        bool AllowClick(PointF target, Shape hit);

        /// <summary>The shapes directly within this (not those within them)</summary>
        IEnumerable<Shape> DirectContents { get; }

        bool HasContents { get; }

        void ContentRemove(Shape shape);

        void ContentAdd(Shape shape);

        /// <summary>Replaces one contained shape with others, in the same place in the order</summary>
        void ContentSubstitute(Shape remove, IEnumerable<Shape> add);

        /// <summary>Called after the contents have been changed by the editor</summary>
        void FinishedModifyingContents(Transaction transaction, Shape.GrabMovement move = null);

        /// <summary>Moves the shapes within this container to the target; false if this container does not do it</summary>
        bool MoveWithin(List<Shape> shapes, PointF target, Shape.GrabMovement move, Transaction transaction);

        /// <summary>The contents, from the front to the back</summary>
        IEnumerable<Shape> Reverse { get; }
    }

    /// <summary>
    /// A shape onto which other shapes can be dropped
    /// </summary>
    public interface IShapeTarget
    {
        /// <summary>Draws the highlight shown while a shape is dragged over this</summary>
        void DrawHover(Canvas gr, float scale, float coordScale);

        /// <summary>True if the shape can be dropped on this</summary>
        bool Accept(Shape shape);

        /// <summary>Drops the shape onto this (when this is not a container which takes it)</summary>
        void DropNotContainer(Shape shape, Transaction transaction);
    }
}
