using System.Numerics;

namespace CyvoMex.Core;

public static class BitOperations
{
    public static class BitHandler
    {
        /// <summary>
        /// Bits firstBit to lastBit (both inclusive, counted from bit 0) of the value, shifted down
        /// to bit 0. Example: GetBits(0b0111_0000, 4, 6) is 7.
        /// </summary>
        public static T GetBits<T>(T value, int firstBit, int lastBit)
            where T : IBinaryInteger<T>
        {
            int width = lastBit - firstBit + 1;
            T mask = width >= value.GetByteCount() * 8 ? ~T.Zero : (T.One << width) - T.One;
            return (value >> firstBit) & mask;
        }
    }
}
