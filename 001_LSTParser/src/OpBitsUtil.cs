/*
 * Extension that tests OpInfoBits flags: true when every bit of bit is also set in bits.
 */
namespace LSTParser
{
    public static class OpBitsUtil
    {
        public static bool HasBit(this OpInfoBits bits, OpInfoBits bit)
        {
            return (bits & bit) == bit;
        }
    }
}
