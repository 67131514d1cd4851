/*
 * Groups PDF graphics operations into a tree of GroupOperation nodes with plain operations as
 * leaves. Each node keeps the union of its children's bounds and a complexity count of every
 * operation beneath it. Add and RemoveLast keep both values up to date. ExecuteOn walks the tree
 * depth first, sending each leaf to a Processor in stored order, then estimates how much of each
 * drawing group's bounds is really used. FormGroupOperation wraps a Form XObject's contents,
 * switching the processor's resources and transformation to the form's and restoring both
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Text;
using Splash.PDF.Graphics;

namespace Splash.PDF
{
    class GroupOperation : GfxOperation, IFragment, IEnumerable<GfxOperation>
    {
        public static readonly GfxOperator GroupOperator = GfxOperator.Operators["SplashGroup"];
        /// <summary>
        /// Each child adds one, and a child group also adds its own Complexity. A group holding two
        /// leaves has 2, and a parent holding that group plus one leaf has 1 + 2 + 1 = 4.
        /// </summary>
        public int Complexity { get; private set; }
        RectangleF IFragment.Bounds { get => Bounds.Value; set => Bounds = value; }
        public int FirstOpNumber
        {
            get { return List[0].Number; }
        }


        public GroupOperation()
            : base(GroupOperator, Array.Empty<Element>())
        {
            // Starting at Empty rather than null lets a parent's Add read Bounds.Value;
            // IncludeBounds treats an empty rectangle as no bounds yet.
            Bounds = RectangleF.Empty;
        }
        protected readonly List<GfxOperation> List = new List<GfxOperation>();


        public virtual void Add(GroupOperation sub)
        {
            List.Add(sub);
            IncludeBounds(sub.Bounds.Value);
            Complexity += sub.Complexity + 1;
        }
        public virtual void Add(GfxOperation op)
        {
            List.Add(op);
            Complexity += 1;
            if (op is GroupOperation gop)
            {
                Complexity += gop.Complexity;
                IncludeBounds(gop.Bounds.Value);
            }
            else if (op.Bounds.HasValue)
            {
                IncludeBounds(op.Bounds.Value);
            }
        }
        public virtual void RemoveLast()
        {
            // Requires a non-empty list. Complexity is reduced by exactly what Add added, but a
            // union can't be shrunk, so the bounds are rebuilt from Empty by re-including each
            // remaining child.
            var last = List[List.Count - 1];
            List.RemoveAt(List.Count - 1);
            Complexity -= 1 + ((last as GroupOperation)?.Complexity ?? 0);
            Bounds = RectangleF.Empty;
            foreach (var item in List)
            {
                if (item is GroupOperation gop)
                    IncludeBounds(gop.Bounds.Value);
                else if (item.Bounds.HasValue)
                    IncludeBounds(item.Bounds.Value);
            }
        }
        public virtual void IncludeBounds(RectangleF rect)
        {
            // Zero-sized rectangles are skipped so that operations that draw nothing don't widen
            // the union toward their position.
            if (rect.IsEmpty)
                return;
            if (!Bounds.HasValue || Bounds.Value.IsEmpty)
                Bounds = rect;
            else
                Bounds = RectangleF.Union(Bounds.Value, rect);
        }
        public float UsedArea { get; private set; }

        /// <summary>
        /// Works bottom-up: subgroups are calculated first, so their UsedArea and Disconnected
        /// values are ready. The group keeps its whole bounds area unless all of these hold: it has
        /// subgroups, it holds no clipping operation, it lacks connected subgroups spanning over
        /// half its height and width, its area is at least 50, and its subgroups use no more than a
        /// fifth of it. Example: if the bounds area is 10000 and the subgroups use 1500, then 1500
        /// ≤ 2000, so the group becomes Disconnected with UsedArea 1500; with 2500 it keeps 10000.
        /// </summary>
        public void CalculateUsedArea()
        {
            UsedArea = Geometry.Area(Bounds.Value); // All of the aspects of this group are contained in the bounds.
            var subgroups = List.OfType<GroupOperation>().ToList();
            foreach (var s in subgroups)
                s.CalculateUsedArea();

            if (subgroups.Count == 0)
                return; // A single object uses all of its bounds.

            if (List.Any(op => (op.Operator.Group & GfxOperator.Groups.PathClip) > 0))
                return; // Don't consider anything unused if we clip.

            // If you have one group that cross both dimensions of this group, then the other
            // sub-groups can't be disconnected from each other.
            if (subgroups.Any(s => s.Bounds.Value.Height > Bounds.Value.Height / 2 && !s.Disconnected) &&
                subgroups.Any(s => s.Bounds.Value.Width > Bounds.Value.Width / 2 && !s.Disconnected))
                return; // Don't consider anything unused

            if (UsedArea < 50)
                return; // Don't consider small things unused.

            var subusedArea = subgroups.Sum(s => s.UsedArea);
            if (subusedArea > UsedArea / 5)
                return; // At least 1/5 of the page is in a disconnected group (can't be a single disconnected object).

            Disconnected = true;
            UsedArea = subusedArea; // Those unset areas don't contribute.
        }
        public bool Disconnected;
        public override string ToString()
        {
            if (List.Count == 0)
                return $"0 items @ {Bounds}";
            return $"{List.Count} ({FirstOpNumber}-{List.Last().Number}) items @ {Bounds}";
        }
        public int Count => List.Count;
        public virtual void Diagnostic(StringBuilder output, int indent)
        {
            output.AppendLine($"{new string(' ', indent)}{GetType()} @ {Bounds} Complexity={Complexity} SizeComplexity={SizeComplexity:0.##}, Area={Bounds?.Area().ToString() ?? "--"}, UsedArea={UsedArea}{(Disconnected?", Disconnected":"")}");
            output.AppendLine(new string(' ',indent) + "{");
            foreach (var item in List)
            {
                if (item is GroupOperation gop)
                    gop.Diagnostic(output, indent +2);
                else
                    output.AppendLine($"{new string(' ', indent)}  {item}");
            }
            output.AppendLine(new string(' ',indent) + "}");
        }
        public bool Draws => Bounds != null && !Bounds.Value.IsEmpty;
        

        /// <summary>
        /// Yields in pre-order each group that directly holds at least one non-group operation. A
        /// group holding only subgroups is not yielded, but its descendants are still visited.
        /// </summary>
        public IEnumerable<IFragment> GetOperationContainers()
        {
            if (List.Any(item => !(item is GroupOperation)))
                yield return this;
            foreach (var sub in List.Where(item => item is GroupOperation).Cast<GroupOperation>())
            foreach (var descendent in sub.GetOperationContainers())
                yield return descendent;
        }

        /// <summary>
        /// Example: if Geometry.Area gives 10000 and Complexity is 4, the result is sqrt(10000) × 4
        /// = 400.
        /// </summary>
        public float SizeComplexity => (float)(Math.Sqrt(Geometry.Area(Bounds.Value)) * Complexity);

        /// <summary>
        /// UsedArea is worked out only after every child has run, and only when Draws is true,
        /// since CalculateUsedArea reads Bounds.Value.
        /// </summary>
        public virtual void ExecuteOn(Processor processor)
        {
            foreach (var o in List)
            {
                if (o is GroupOperation op)
                    op.ExecuteOn(processor);
                else
                    processor.ExecuteOperation(o);
            }
            if (Draws)
                CalculateUsedArea();
        }

        public void IterateOn(Action<GfxOperation> function)
        {
            foreach (var o in List)
            {
                if (o is GroupOperation op)
                    op.IterateOn(function);
                else
                    function(o);
            }
        }
        public void IterateOnGroups(Action<GroupOperation> function)
        {
            function(this);
            foreach (var op in List.OfType<GroupOperation>())
                op.IterateOnGroups(function);
        }

        public const float AUTODECOMPOSETHRESHOLD = 15000;    // Bounds to size allowed before further decomposition.
        public const float AUTODECOMPOSEUSERAREATHRESHOLD = 0.16f;    
        


        /// <summary>
        /// Recognises exactly the three operations re, W, n, which set a rectangular clip without
        /// painting. It returns the re operands x, y, width and height, untransformed. Any other
        /// contents give RectangleF.Empty, which a zero-sized clip rectangle would also return.
        /// </summary>
        public RectangleF CheckIsClipRect()
        {
            if (Count != 3 ||
                List[0].Operator.Code != GfxOperator.Codes.re_Rectangle ||
                List[1].Operator.Code != GfxOperator.Codes.W_Clip ||
                List[2].Operator.Code != GfxOperator.Codes.n_AbandonPath)
                return RectangleF.Empty;
            return new RectangleF(List[0].GetFloatParameter(0), List[0].GetFloatParameter(1), List[0].GetFloatParameter(2), List[0].GetFloatParameter(3));
        }

        public IEnumerator<GfxOperation> GetEnumerator()
        {
            return List.GetEnumerator();
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return List.GetEnumerator();
        }
    }
    class FormGroupOperation : GroupOperation
    {
        // Resets the graphics state and the resources to those before the Form XObject is drawn.
        public FormGroupOperation(FormObject form, bool wasTransparencyGroup, string formName)
        {
            Form = form;
            TransparencyGroup = wasTransparencyGroup;
            FormName = formName;
        }
        public readonly FormObject Form;
        public readonly bool TransparencyGroup;
        public readonly string FormName;
        /// <summary>
        /// PrepareExecuteOn changes the processor itself, so both values must be put back here. The
        /// saved state was cloned before the form matrix was applied, so restoring it also undoes
        /// the CTM change. On a SplashRenderProcessor, a transparency group is handed over whole
        /// under a name prefixed "PDFFragTG:", and its children are not run.
        /// </summary>
        public override void ExecuteOn(Processor processor)
        {
            var prepare = PrepareExecuteOn(processor);
            var oldstate = prepare.Item1;
            var oldres = prepare.Item2;
            if (processor is SplashRenderProcessor srp && TransparencyGroup)
            {
                // This is turned into a bitmap (potentially lossy).
                srp.DoFormOperation(Form, "PDFFragTG:" + FormName);
            }
            else
            {
                // This is executed as a bunch of PathShapes.
                base.ExecuteOn(processor);
            }
            processor.Resources = oldres;
            processor.CurrentState = oldstate;
            
        }

        /// <summary>
        /// Any other caller must restore the returned state and resources itself. A form with no
        /// Matrix array uses a new Matrix, the identity.
        /// </summary>
        public (Splash.PDF.Graphics.GraphicsState, ResourceDictionary) PrepareExecuteOn(Processor processor)
        {
            var oldstate = processor.CurrentState.Clone();
            var oldres = processor.Resources;
            processor.Resources = Form.Resources;
            var matrix = (Form["Matrix"] as PDFArray)?.ToMatrix() ?? new Matrix();
            processor.CurrentState.AdjustCTM(matrix, true);
            return (oldstate, oldres);
        }
        public override void Diagnostic(StringBuilder output, int indent)
        {
            output.AppendLine($"{new string(' ',indent)}  (Form resources={Form.Resources})");
            base.Diagnostic(output, indent);
        }

        public override string ToString()
        {
            return "FormGroup " + FormName + ":" + base.ToString();
        }
    }
}
