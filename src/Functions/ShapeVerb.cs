namespace Splash.Functions
{
    /// <summary>
    /// The verbs given to the shape being created (or the selected shape) through its verb methods: Choose, Complete, Cancel
    /// and the verbs which change a shape step by step (Increment, Decrement...), at the position of the mouse
    /// </summary>
    internal class ShapeVerb : Verb
    {
        public static void RegisterVerbs()
        {
            for (Codes code = Codes.Choose; code <= Codes.CountDownOne; code++)
                Register(code, new ShapeVerb());
        }

        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            pnlView.DoShapeVerb(Code, source);
        }

        public override bool IsApplicable2(EditableView pnlView) => pnlView != null && pnlView.ShapeVerbApplicable(Code);

        public override bool AbandonsCurrent => false;

        public override bool IncludeOnContextMenu => false;
    }
}
