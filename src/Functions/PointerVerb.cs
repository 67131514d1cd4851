namespace Splash.Functions
{
    /// <summary>
    /// The verbs which move the mouse pointer from the keyboard: Up, Right, Down, Left, the step sizes and the jumps to the numbered targets
    /// </summary>
    internal class PointerVerb : Verb
    {
        public static void RegisterVerbs()
        {
            for (Codes code = Codes.Up; code <= Codes.Jump7; code++)
                Register(code, new PointerVerb());
        }

        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            pnlView.DoPointerVerb(Code);
        }

        public override bool IsApplicable2(EditableView pnlView) => pnlView?.CurrentPage != null;

        public override bool AbandonsCurrent => false;

        public override bool IncludeOnContextMenu => false;
    }
}
