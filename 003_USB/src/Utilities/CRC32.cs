namespace Utilities
{
    // Running CRC-32, reflected polynomial 0xEDB88320. No final inversion: the callers start
    // with 0xFFFFFFFF and invert the result themselves where they want the standard CRC-32.
    public static class CRC32
    {
        private const uint CRC32_POLYNOMIAL = 0xEDB88320;

        private static readonly uint[] table = MakeTable();

        private static uint[] MakeTable()
        {
            uint[] t = new uint[256];
            for (uint value = 0; value < 256; value++)
            {
                uint c = value;
                for (int bit = 0; bit < 8; bit++)
                {
                    c = (c & 1) != 0 ? (c >> 1) ^ CRC32_POLYNOMIAL : c >> 1;
                }
                t[value] = c;
            }
            return t;
        }

        public static uint CalcCRC32(byte[] buffer, int length, uint crc)
        {
            for (int i = 0; i < length; i++)
            {
                crc = table[(crc ^ buffer[i]) & 0xFF] ^ (crc >> 8);
            }
            return crc;
        }
    }
}
