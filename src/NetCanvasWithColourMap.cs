/*
 * Wraps another canvas's underlying surface so colours given to stroke and fill creation pass
 * through an optional colour map.
 */
using System.Drawing;
using Splash.PDF;

namespace Splash
{
	class NetCanvasWithColourMap : NetCanvas
	{
		public readonly ColourMap Map;

		public NetCanvasWithColourMap(NetCanvas original, ColourMap map, bool isPrinting = false)
			: base(original.Underlying, isPrinting)
		{
			Map = map;
		}

        public override Stroke CreateStroke(Color colour, float width = 1)
        {
            // If the map is null or yields no entry, the colour is used unchanged.
            return base.CreateStroke(Map?[colour] ?? colour, width);
        }

        public override Fill CreateFill(Color colour)
        {
            return base.CreateFill(Map?[colour] ?? colour);
        }
    }
}
