namespace Splash.Functions
{
    public abstract partial class Action
    {
        /// <summary>The action which changes the parameter, with the value given as PersistValueText gives it; null if there is none</summary>
        public static Action Create(Parameters change, string value)
        {
            switch (change)
            {
                case Parameters.Action_Matrix:
                    string[] parts = value.Split('/');
                    return new MatrixAction(int.Parse(parts[0]), int.Parse(parts[1]), parts[2][0], parts.Length > 3 ? int.Parse(parts[3]) : 0);
                case Parameters.Action_Symbol:
                case Parameters.Action_Glyph:
                case Parameters.Action_TimesItalic:
                    return new EquationTypingAction(change, value);
            }
            return null;
        }
    }
}
