using System.Linq;
using System.Text;
using Utilities;
using Xunit;

namespace USB.Tests
{
    // The CRC and byte-order helpers against known values
    public class HelperTests
    {
        static readonly byte[] Check = Encoding.ASCII.GetBytes("123456789");

        [Fact]
        public void Crc32_IsTheStandardCrc32AfterInversion_AndRuns()
        {
            Assert.Equal(0xCBF43926u, ~CRC32.CalcCRC32(Check, Check.Length, 0xFFFFFFFF));
            uint first = CRC32.CalcCRC32(Check, 4, 0xFFFFFFFF);
            Assert.Equal(0xCBF43926u, ~CRC32.CalcCRC32(Check.Skip(4).ToArray(), 5, first));
            Assert.Equal(0xFFFFFFFFu, CRC32.CalcCRC32(Check, 0, 0xFFFFFFFF));
        }

        [Fact]
        public void Crc8_KnownValue_AndAFrameWithItsCrcChecksToZero()
        {
            // poly 0xD5, start 0xFE, MSB first
            Assert.Equal(0x4B, CRC8.BufferCRC8(Check, 0, 9));
            byte[] frame = { 0x43, 0x80 | 3, 0x00, 0x30, 1, 2, 3, 4, 0 };
            frame[8] = CRC8.BufferCRC8(frame, 1, 7);
            Assert.Equal(0, CRC8.BufferCRC8(frame, 1, 8));
            Assert.Equal(CRC8.BufferCRC8(new byte[] { 0x80 | 3, 0x00, 0x30, 1, 2, 3, 4 }, 0, 7), frame[8]);
        }

        [Fact]
        public void Swap32_AndBitSet()
        {
            Assert.Equal(0x78563412u, Endian.Swap32(0x12345678));
            Assert.Equal(0x12345678u, Endian.Swap32(Endian.Swap32(0x12345678)));
            Assert.True(BitOperations.BitSet(0x05, 0));
            Assert.False(BitOperations.BitSet(0x05, 1));
            Assert.True(BitOperations.BitSet(0x05, 2));
            Assert.True(BitOperations.BitSet(0x80, 7));
        }
    }
}
