/*
 * Tests update files and the images inside them. A saved file loads back with equal CRCs, payloads
 * and load maps, and one flipped byte makes the whole file invalid. An image whose stored CRC does
 * not match its payload is dropped on load. Each image type gets its own load map. Every test
 * writes into a fresh temporary directory that the constructor creates and Dispose deletes,
 * because xUnit creates a new instance for each test.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using USB;
using Xunit;

namespace USB.Tests
{
    // Update files and images
    public class UpdateFileTests : IDisposable
    {
        /// <summary>
        /// The Guid makes the directory unique to each test instance, so tests never see one
        /// another's files.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "usbtests-" + Guid.NewGuid().ToString("N"));

        public UpdateFileTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            // The recursive delete also removes every payload and update file the test wrote.
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// The fixed seed makes the random payload the same on every run.
        /// </summary>
        string Payload(string name, int length, int seed)
        {
            byte[] b = new byte[length];
            new Random(seed).NextBytes(b);
            string path = Path.Combine(dir, name);
            File.WriteAllBytes(path, b);
            return path;
        }

        [Fact]
        public void SavedFile_LoadsBackValid_AndAChangedByteIsRefused()
        {
            string proc = Payload("app.bin", 1000, 1), fpga = Payload("fpga.bin", 300, 2);
            string path = Path.Combine(dir, "update.mcia");
            USBUpdateFile saved = new USBUpdateFile(path);
            Assert.True(saved.AddImage(proc, "PROC"));
            Assert.True(saved.AddImage(fpga, "FPGA"));
            // A missing source file returns false and adds nothing, so the file ends up with two
            // images.
            Assert.False(saved.AddImage(Path.Combine(dir, "missing.bin"), "PBTL"));
            Assert.True(saved.Save());

            USBUpdateFile loaded = new USBUpdateFile(path);
            Assert.True(loaded.IsValid);
            Assert.Equal(saved.FileCRC, loaded.FileCRC);
            // FileLength equals the size on disk, and StreamCRC over the whole saved file
            // reproduces FileCRC.
            Assert.Equal((uint)new FileInfo(path).Length, loaded.FileLength);
            using (BinaryReader br = new BinaryReader(File.OpenRead(path)))
                Assert.Equal(loaded.FileCRC, USBUpdateFile.StreamCRC(br));
            Assert.Equal(2, loaded.Images.Count);
            Assert.Equal(saved.Images.Select(i => i.ImageType), loaded.Images.Select(i => i.ImageType));
            for (int i = 0; i < 2; i++)
            {
                USBImage a = saved.Images[i], b = loaded.Images[i];
                Assert.Equal(a.Payload, b.Payload);
                Assert.Equal(a.CRC, b.CRC);
                Assert.Equal(a.LoadMap.StartAddress, b.LoadMap.StartAddress);
                Assert.Equal(a.LoadMap.SignatureAddress, b.LoadMap.SignatureAddress);
                Assert.Equal(a.LoadMap.MemoryEnd, b.LoadMap.MemoryEnd);
            }

            byte[] bytes = File.ReadAllBytes(path);
            // Flipping one bit near the end breaks the file CRC. The loader then refuses the file
            // and loads no images at all.
            bytes[bytes.Length - 10] ^= 0x01;
            File.WriteAllBytes(path, bytes);
            USBUpdateFile changed = new USBUpdateFile(path);
            Assert.False(changed.IsValid);
            Assert.Empty(changed.Images);
        }

        [Fact]
        public void ImageWhoseCrcDoesNotMatchItsPayload_IsNotLoaded()
        {
            string path = Path.Combine(dir, "badimage.mcia");
            byte[] payload = File.ReadAllBytes(Payload("boot.bin", 200, 3));
            // Complementing CalcCRC32 started at 0xFFFFFFFF gives the standard CRC-32, the form
            // the loader checks images against.
            uint crc = ~Utilities.CRC32.CalcCRC32(payload, payload.Length, 0xFFFFFFFF);
            USBUpdateFile saved = new USBUpdateFile(path);
            saved.AddImage(new USBImage(1, "PBTL", (uint)payload.Length, crc, payload));
            // crc ^ 1 differs only in the lowest bit, which is enough to reject this image.
            saved.AddImage(new USBImage(1, "PROC", (uint)payload.Length, crc ^ 1, payload));
            saved.Save();

            USBUpdateFile loaded = new USBUpdateFile(path);
            // The file CRC is computed at save time, so the file itself still counts as valid even
            // though one image inside it is bad.
            Assert.True(loaded.IsValid);
            Assert.Equal("PBTL", Assert.Single(loaded.Images).ImageType);
        }

        /// <summary>
        /// Each image type has a fixed start and signature address. The CRC address always follows
        /// the signature by 4 bytes.
        /// </summary>
        [Theory]
        [InlineData("PBTL", 0u, 0xBFF8u)]
        [InlineData("PROC", 0xC000u, 0x1FFF8u)]
        [InlineData("PRO1", 0xC000u, 0x15FF8u)]
        [InlineData("PRO2", 0x16000u, 0x1FFF8u)]
        [InlineData("FBTL", 0u, 0x1FFFF8u)]
        [InlineData("FPGA", 0x200000u, 0x3FFFF8u)]
        public void LoadFromFile_SetsCrcAndLoadMapOfItsType(string type, uint start, uint signature)
        {
            string path = Path.Combine(dir, "image.bin");
            File.WriteAllBytes(path, Encoding.ASCII.GetBytes("123456789"));
            USBImage image = new USBImage();
            Assert.True(image.LoadFromFile(path, type));
            // The image CRC is the standard CRC-32 of the file contents, 0xCBF43926 for
            // "123456789".
            Assert.Equal(0xCBF43926u, image.CRC);
            Assert.Equal(9u, image.Size);
            Assert.Equal(start, image.LoadMap.StartAddress);
            Assert.Equal(signature, image.LoadMap.SignatureAddress);
            Assert.Equal(signature + 4, image.LoadMap.CRCAddress);
        }
    }
}
