namespace Splash
{
    /// <summary>
    /// Constants as single precision numbers, for the geometry which works in floats
    /// </summary>
    public static class Sx
    {
        public const float PI = (float)System.Math.PI;
    }
}
