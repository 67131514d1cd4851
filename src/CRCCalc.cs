/*
 * Computes a CRC-32 checksum using a 256-entry lookup table, which is built once when the class is
 * first used, and folds each byte of the data into a running value.
 */
namespace Splash
{
    /// <summary>
    /// CRC-32 (the common polynomial 0xEDB88320) of a block of data
    /// </summary>
    public static class CRCCalc
    {
        private static readonly uint[] g_Table = CreateTable();

        private static uint[] CreateTable()
        {
            uint[] table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                table[n] = c;
            }
            return table;
        }

        public static int Calc(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in data)
                crc = g_Table[(crc ^ b) & 0xFF] ^ (crc >> 8);
            // The final inversion means empty data gives 0, and unchecked lets results above
            // int.MaxValue wrap to negative ints.
            return unchecked((int)(crc ^ 0xFFFFFFFF));
        }
    }
}
