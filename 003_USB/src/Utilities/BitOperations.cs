namespace Utilities
{
    public static class BitOperations
    {
        // True when bit number 'bit' (0 = least significant) of value is set
        public static bool BitSet(byte value, int bit)
        {
            return (value & (1 << bit)) != 0;
        }
    }
}
