/*
 * Counts the set bits of a 32-bit mask with parallel bit arithmetic, and reports whether exactly
 * one is set, so 8 gives true while 0 and 6 give false.
 */
namespace Assets.Scripts.Utils
{
    public class BitmaskUtil
    {
        public static bool OnlyOneBitSet(int mask)
        {
            return CountSetBits(mask) == 1;
        }

        //http://stackoverflow.com/questions/109023/how-to-count-the-number-of-set-bits-in-a-32-bit-integer
        public static int CountSetBits(int mask)
        {
            mask = mask - ((mask >> 1) & 0x55555555);
            mask = (mask & 0x33333333) + ((mask >> 2) & 0x33333333);
            return (((mask + (mask >> 4)) & 0x0F0F0F0F) * 0x01010101) >> 24;
        }
    }
}
