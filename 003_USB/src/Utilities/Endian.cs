namespace Utilities
{
    public static class Endian
    {
        // Reverses the byte order of a 32 bit value
        public static uint Swap32(uint value)
        {
            return ((value & 0x000000FF) << 24) |
                   ((value & 0x0000FF00) << 8) |
                   ((value & 0x00FF0000) >> 8) |
                   ((value & 0xFF000000) >> 24);
        }
    }
}
