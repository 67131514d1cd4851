using System;
using System.Collections.Generic;
using System.Drawing;

namespace Splash
{
    public abstract partial class Shape
    {
        /// <summary>
        /// Every kind of shape (and some tools which are selected like shapes).  The value is the type byte which identifies the
        /// shape in data files, so values must never change
        /// </summary>
        public enum Shapes
        {
            Null = 0,
            Line = 1,
            PolyLine = 2,
            IrregularPolygon = 3,
            Triangle = 4,
            Square = 5,
            Rectangle = 6,
            Circle = 7,
            Ellipse = 8,
            Arc = 9,
            Semicircle = 10,
            Pie = 11,
            TextLine = 12,
            Marker = 13,
            Equation = 14,
            NumberLine = 15,
            NumberArcLine = 16,
            NumberArc = 17,
            NumberGrid = 18,
            HundredGrid = 19,
            Protractor = 20,
            AngleLabel = 21,
            Axis = 22,
            CurlyBracket = 23,
            InfiniteLine = 24,
            Eraser = 25,
            TableCell = 26,
            Stack = 27,
            Ant = 28,
            Splatter = 29,
            JigsawPiece = 30,
            MaskedImage = 31,
            Image = 32,
            Path = 33,
            Group = 34,
            OrthogonalRectangle = 35,
            LandmarkSquare = 36,
            PDFFragment = 37,
            Parallelogram = 38,
            Rhombus = 39,
            Isosceles = 40,
            Equilateral = 41,
            Polygon = 42,
            Curve = 43,
            ClosedCurve = 44,
            Arrow = 45,
            Connector = 46,
            FreeText = 47,
            GraphText = 48,
            Flow = 49,
            Container = 50,
            Ruler = 51,
            Scissors = 52,
            Pencil = 53,
            Button = 54,
            Label = 55,
            FloatingLabel = 56,
            Orthogonal = 57,
            Clock = 58,
            NumberBlock = 59,
            Tally = 60,
            Stamp = 61,
            GenericPath = 62,
            Geodreieck = 63,
            UserSocket = 64,
            Table = 65,
            CellText = 66,
            TransformMove = 100,
            TransformMoveVH = 101,
            TransformRotate = 102,
            TransformScale = 103,
            TransformMirror = 104,
            Selector = 120,
            SelectionBox = 121,
            JigsawSelector = 122,
            /// <summary>Used in lists of shapes for a shape stored in the palette (rather than one of the built-in shapes), combined with its index in AppliedConfig.PaletteShapes()</summary>
            _PaletteShape = 1024,
            /// <summary>Matches any shape</summary>
            Any = 199,
            Undefined = -1
        }

        /// <summary>The broad classes of shape, which determine how the tool behaves</summary>
        public enum Classes
        {
            Normal,
            Transformation,
            Measure,
            Selector,
            Special
        }

        /// <summary>The result of passing a mouse or keyboard verb to a shape</summary>
        public enum VerbResult
        {
            /// <summary>The shape is still being created/edited</summary>
            Continuing,
            /// <summary>The shape is complete</summary>
            Completed,
            /// <summary>The shape should be deleted</summary>
            Destroyed,
            /// <summary>The action was not accepted; the shape is unchanged</summary>
            Rejected,
            /// <summary>The shape was not changed (but the action was not an error)</summary>
            Unchanged,
            /// <summary>The shape did not expect this verb</summary>
            Unexpected,
            /// <summary>The shape is complete and a new one should be started (see Spawn)</summary>
            Spawn,
            /// <summary>The shape should be replaced by another</summary>
            Substitute
        }

        public enum StatusValues
        {
            /// <summary>Not yet in any page</summary>
            Unused,
            /// <summary>Being created by the user</summary>
            Creating,
            Complete,
            /// <summary>Complete, and being moved by the user</summary>
            Moved,
            Deleted
        }

        [Flags]
        public enum GeneralFlags
        {
            None = 0,
            /// <summary>Only used by activities, so may not be shown in the general list of shapes</summary>
            Activity = 0x1,
            AlwaysResetToolAfterCreation = 0x2,
            DisallowResetToolAfterCreation = 0x4,
            ChooseFallingEdge = 0x8,
            ContinuousRefreshDuringCreation = 0x10,
            EntryAreaMeaningful = 0x20,
            IgnoreDegenerateWhenCreating = 0x40,
            NoAutoMoveGrabspot = 0x80,
            NoColourOnTransformCopy = 0x100,
            NoCutComplexMessage = 0x200,
            NoEmptyLabelMessage = 0x400,
            NoIntersections = 0x800,
            NoSelectAfterCreate = 0x1000,
            NotWithinContainer = 0x2000,
            PromptExistingAsNew = 0x4000,
            ProtectBounds = 0x8000,
            ShowParts = 0x10000,
            StoreIfAbandoned = 0x20000
        }

        /// <summary>What can be done with a shape (by the user)</summary>
        [Flags]
        public enum AllowedActions
        {
            None = 0,
            TransformMove = 0x1,
            TransformRotate = 0x2,
            TransformScale = 0x4,
            TransformLinearStretch = 0x8,
            Flip = 0x10,
            Tidy = 0x20,
            Merge = 0x40,
            Group = 0x80,
            Copy = 0x100,
            Delete = 0x200,
            ChangeLevel = 0x400,
            Arrowheads = 0x800,
            CanIntersect = 0x1000,
            CanReverse = 0x2000,
            AllowModifyEndPoints = 0x4000,
            Extend = 0x8000,
            Fill = 0x10000,
            FillCombo = 0x20000,
            HasColour = 0x40000,
            LabelText = 0x80000,
            MoveToPixels = 0x100000,
            Negative = 0x200000,
            PermittedArea = 0x400000,
            Power = 0x800000,
            Recolour = 0x1000000,
            Rubbery = 0x2000000,
            Translate = 0x4000000,
            Typing = 0x8000000,
            /// <summary>All the transformations which move a shape</summary>
            Movement = TransformMove | TransformRotate | TransformScale | TransformLinearStretch | Flip,
            /// <summary>What most shapes allow</summary>
            Standard = Movement | Tidy | Merge | Group | Copy | Delete | ChangeLevel | HasColour | LabelText | MoveToPixels | Recolour | PermittedArea
        }

        /// <summary>What is protected against change by the user (in a protected document)</summary>
        [Flags]
        public enum ProtectOptions
        {
            None = 0,
            /// <summary>The shape cannot be deleted or otherwise altered</summary>
            Protect = 0x1,
            Colour = 0x2,
            Move = 0x4,
            Resize = 0x8,
            Text = 0x10,
            /// <summary>The shape is hidden from the user</summary>
            Visibility = 0x40,
            /// <summary>New shapes cannot be created within this one</summary>
            CreateWithin = 0x80,
            /// <summary>Shapes attached to this are not stuck to it</summary>
            DiSuperglue = 0x100,
            /// <summary>Hidden, with the protection which that implies (the allow options other than text are not offered for a hidden shape)</summary>
            VisibilityWithInferred = Visibility | Protect | Colour | Move | Resize,
            CannotTransform = Move | Resize,
            /// <summary>The options turned on when protection is first applied: all but Visibility</summary>
            DefaultOn = 0xFFFFBF,
            All = Move | Resize | Colour | Text | Protect | CreateWithin
        }

        public enum SnapModes
        {
            Off,
            Grid,
            Shape,
            Angle,
            Socket
        }

        public enum LabelModes
        {
            NotSupported,
            /// <summary>A label may be added by the user</summary>
            Allowed,
            /// <summary>The shape always has a label</summary>
            Always,
            /// <summary>The shape's own text is its label</summary>
            IntrinsicOnly,
            IntrinsicTextPlusLabel
        }

        public enum LabelPositions
        {
            /// <summary>The label is placed on a line</summary>
            Line,
            /// <summary>The label is placed within the shape</summary>
            TextShape
        }

        /// <summary>The verbs shown in prompts (these are flags as a prompt can describe several)</summary>
        [Flags]
        public enum ShapeVerbs
        {
            None = 0,
            Choose = 0x1,
            Complete = 0x2,
            Cancel = 0x4,
            Increment = 0x8,
            Decrement = 0x10,
            Type = 0x20,
            Info = 0x40,
            Warning = 0x80
        }

        public enum GrabTypes
        {
            /// <summary>Moves the whole shape</summary>
            Move,
            SingleVertex,
            Radius,
            /// <summary>Resizes from a corner of the bounds (the index is the corner: 0 = top left, clockwise)</summary>
            Corner,
            /// <summary>Resizes from the middle of one edge (the index is the edge: 0 = top, clockwise)</summary>
            EdgeMoveH,
            EdgeMoveV,
            Rotate,
            CellTopCentre,
            CellBottomCentre,
            /// <summary>Not shown, but may be dragged</summary>
            Invisible
        }

        public enum SocketRoles
        {
            EndPoint1 = 1000,
            EndPoint2,
            MidPoint
        }

        /// <summary>Changes in the environment of a shape, of which it may need to be told</summary>
        public enum EnvironmentChanges
        {
            Paper,
            ApparentWidth
        }

        /// <summary>What is affected by a change to a shape; see IShapeParent.NotifyIndirectChange</summary>
        [Flags]
        public enum ChangeAffects
        {
            None = 0,
            RepaintNeeded = 0x1,
            Bounds = 0x2,
            GrabSpots = 0x4,
            Changed = 0x8,
            Delete = 0x10,
            UpdatePrompts = 0x20,
            StyleInformation = 0x40,
            ApplyDefaultStyles = 0x80,
            Diagnostic = 0x100,
            MoveMouse = 0x200,
            ScrollIntoView = 0x400,
            SetPaletteExclusion = 0x800,
            SubstituteCurrent = 0x1000,
            UpdateVerbButtonApplicability = 0x2000
        }

        /// <summary>Why a list of contained shapes is being gathered (see AddToFlatList)</summary>
        public enum FlatListPurpose
        {
            /// <summary>The shapes which the user can see and select</summary>
            ExposedShapes,
            /// <summary>Every shape, for diagnostics</summary>
            DiagnosticAll,
            /// <summary>Shapes which might be the target of a search</summary>
            ForFinding,
            /// <summary>Shapes which have a style</summary>
            Style,
            /// <summary>Shapes which use a texture</summary>
            HasTexture,
            /// <summary>Shapes whose text can be translated</summary>
            Translate
        }

        #region Prompt
        /// <summary>
        /// One line of advice to the user on what they can do next with the shape
        /// </summary>
        public class Prompt
        {
            public ShapeVerbs Verbs;
            /// <summary>Text key of the short prompt</summary>
            public string ShortText;
            /// <summary>Text key of the full prompt, and its image (a resource name)</summary>
            public string LongText;
            public string ImageName;
            public Image Image;

            public Prompt(ShapeVerbs verbs, string text, string longText = "", string imageName = "")
            {
                Verbs = verbs;
                ShortText = text;
                LongText = string.IsNullOrEmpty(longText) ? text : longText;
                ImageName = imageName;
            }

            public Prompt(ShapeVerbs verbs, string text, Image image, string longText)
            {
                Verbs = verbs;
                ShortText = text;
                LongText = string.IsNullOrEmpty(longText) ? text : longText;
                Image = image;
            }

            public override string ToString() => Strings.Item(ShortText);
        }
        #endregion

        #region Grab spots and movement
        /// <summary>
        /// A point on a selected shape which can be dragged to change the shape
        /// </summary>
        public class GrabSpot
        {
            public Shape Shape;
            public GrabTypes GrabType;
            public PointF Position;
            /// <summary>For some types, the fixed point about which the change happens</summary>
            public PointF Focus;
            /// <summary>Identifies which vertex/corner etc. this is, for the shape</summary>
            public int ShapeIndex;

            public GrabSpot(Shape shape, GrabTypes type, PointF position, int shapeIndex = 0)
            {
                Shape = shape;
                GrabType = type;
                Position = position;
                ShapeIndex = shapeIndex;
            }

            public GrabSpot(Shape shape, GrabTypes type, PointF position, PointF focus, int shapeIndex)
                : this(shape, type, position, shapeIndex)
            {
                Focus = focus;
            }

            public const int RADIUS = 4;

            /// <summary>True if the point (in data coordinates) is on this spot, when drawn at the given scale</summary>
            public bool HitTest(PointF point, float scale)
            {
                return Geometry.DirtyDistance(point, Position) <= RADIUS / scale;
            }
        }

        /// <summary>
        /// Describes a drag of a grab spot by the user; Current is updated as the mouse moves
        /// </summary>
        public class GrabMovement
        {
            public GrabSpot Spot;
            public ClickPosition Current;
            public ClickPosition Start;
            public SnapModes SnapMode;
            /// <summary>For spots which move the whole shape, the transformation being applied</summary>
            public Transformation Transform;
            public Page Page;

            public GrabMovement(GrabSpot spot, ClickPosition start, SnapModes snapMode, Page page)
            {
                Spot = spot;
                Start = start;
                Current = start;
                SnapMode = snapMode;
                Page = page;
            }

            public GrabTypes GrabType => Spot.GrabType;
            public int ShapeIndex => Spot.ShapeIndex;
        }

        /// <summary>
        /// A point on a shape to which other shapes can connect
        /// </summary>
        public class Socket
        {
            public Shape Shape;
            public int Index;
            public PointF Position;

            public Socket(Shape shape, int index, PointF position)
            {
                Shape = shape;
                Index = index;
                Position = position;
            }

            public Socket(Shape shape, SocketRoles role, PointF position)
                : this(shape, (int)role, position)
            { }

            public static readonly Socket Nothing = new Socket(null, -1, PointF.Empty);
        }
        #endregion
    }

    /// <summary>Which part of a view's drawing buffers is being drawn</summary>
    public enum InvalidationBuffer
    {
        /// <summary>The complete shapes on the page</summary>
        Base,
        /// <summary>The selection marks drawn over the base</summary>
        Selection,
        /// <summary>The shape currently being created or moved</summary>
        Current,
        /// <summary>The excluded area of a protected page</summary>
        ExcludedArea,
        All,
        /// <summary>Not drawing on screen (printing, images...)</summary>
        NotApplicable
    }
}
