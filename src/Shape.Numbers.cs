namespace Splash
{
    public abstract partial class Shape
    {
        /// <summary>The two ends of a line (as indices of its vertices), and how many there are</summary>
        public enum Ends
        {
            Start,
            Finish,
            Cardinality
        }
    }
}
