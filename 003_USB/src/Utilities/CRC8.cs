/*
 * Computes a table-driven CRC-8 over part of a byte array: the 256-entry table is built once when
 * the class is first used, and BufferCRC8 folds each byte through it.
 */
namespace Utilities
{
    // CRC-8 of the USB register frames: polynomial 0xD5, start value 0xFE, MSB first
    // (the same CRC as Crc8 in 002_R22R44EMU/src/R22R44_EMU.cs).
    public static class CRC8
    {
        private const byte CRC8_POLYNOMIAL = 0xD5;
        private const byte CRC8_INIT = 0xFE;

        private static readonly byte[] table = MakeTable();

        private static byte[] MakeTable()
        {
            byte[] t = new byte[256];
            for (int value = 0; value < 0x100; ++value)
            {
                int curByte = value;
                for (int bit = 0; bit < 8; ++bit)
                {
                    if ((curByte & 0x80) != 0)
                        curByte = (curByte << 1) ^ CRC8_POLYNOMIAL;
                    else
                        curByte = curByte << 1;
                }
                // The int keeps bits shifted past bit 7; the byte cast keeps only the low eight,
                // the remainder.
                t[value] = (byte)curByte;
            }
            return t;
        }

        public static byte BufferCRC8(byte[] buffer, int offset, uint length)
        {
            byte crc = CRC8_INIT;
            // With length 0 nothing is folded and the start value is returned.
            for (int i = offset; i < offset + length; i++)
            {
                // The CRC fills a whole byte, so XOR with the data byte indexes the table
                // directly.
                crc = table[crc ^ buffer[i]];
            }
            return crc;
        }
    }
}
