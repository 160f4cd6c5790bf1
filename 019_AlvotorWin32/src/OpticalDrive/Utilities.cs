/*
 * Reverses the byte order of 16-, 32- and 64-bit signed integers, converting between big-endian
 * and little-endian layouts.
 */
namespace Alvotor.Win32.OpticalDrive
{
    public static class Utilities
    {
        public static long SwapBytes(long value)
        {
            // Working on the unsigned form keeps right shifts from copying the sign bit;
            // 0x0102030405060708 becomes 0x0807060504030201.
            var x = (ulong)value;
            return (long)((x & 0x00000000000000FFUL) << 56 |
						  (x & 0x000000000000FF00UL) << 40 |
						  (x & 0x0000000000FF0000UL) << 24 |
						  (x & 0x00000000FF000000UL) << 8 |
						  (x & 0x000000FF00000000UL) >> 8 |
						  (x & 0x0000FF0000000000UL) >> 24 |
						  (x & 0x00FF000000000000UL) >> 40 |
						  (x & 0xFF00000000000000UL) >> 56);
        }


        /// <summary>
        /// 0x12345678 becomes 0x78563412.
        /// </summary>
        public static int SwapBytes(int value)
        {
            var x = (uint)(value);
            return (int)((x & 0x000000FF) << 24 | (x & 0x0000FF00) << 8 | (x & 0x00FF0000) >> 8 | (x & 0xFF000000) >> 24);
        }


        public static short SwapBytes(short value)
        {
            var x = (ushort)(value);
            return (short)(((x & 0xFF00) >> 8) | ((x & 0x00FF) << 8));
        }
    }
}
