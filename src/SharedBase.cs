/*
 * Abstract Datum subtype carrying a CRC value used only when saving.
 */
namespace Splash
{
	public abstract class SharedBase : Datum
	{
		// CRC for saving - not interesting to the program otherwise.

		public int CRC { get; set; }
	}
}
