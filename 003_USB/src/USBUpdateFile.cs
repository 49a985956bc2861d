/*
 * Reads and writes an update container: a 32-byte header (ID, total length, file and hardware
 * versions, image count, CRC) followed by images that USBImage serializes itself. Load checks a
 * whole-file CRC taken with the CRC field zeroed, then checks the ID, then keeps each image whose
 * payload CRC matches. AddImage and RemoveImages edit the in-memory list, and Save writes it back,
 * patching the length and CRC after the body. Dispose disposes the held images.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using Utilities;

namespace USB
{
    public class USBUpdateFile : IDisposable
    {
        /// <summary>
        /// Header layout as Load reads it: bytes 0-3 ID, 4-7 length, 8-9 file version, 10-11
        /// hardware version, 12-14 reserved, 15 image count, 16-27 reserved, 28-31 CRC.
        /// </summary>
        private const int FILE_HEADER_SIZE = 32;
        private const int FILE_HEADER_FILE_LEN_OFFSET = 4;
        private const int FILE_HEADER_CRC_OFFSET = 28;
        private const int FILE_HEADER_IMAGE_CNT_OFFSET = 15;
        private const int RESERVED_VAL = 0;
        /// <summary>
        /// Chunk size for both CRC routines; it must be at least 32 so the whole CRC field falls
        /// inside the first chunk and gets zeroed.
        /// </summary>
        private const int BUFFER_SIZE = 256;

        public string FilePath
        {
            get { return filepath; }
        }


        private string filepath = "";

        public List<USBImage> Images
        {
            get { return images; }
        }

        public string FileID { get; set; }
        public uint FileCRC { get { return fileCRC; } }
        /// <summary>
        /// Bytes combine big-endian, so the default {1, 0} gives 0x0100 = 256.
        /// </summary>
        public ushort FileVersion { get { return (ushort)((headerVersion[0] << 8) + headerVersion[1]); } }
        public ushort HardwareVersion { get { return (ushort)((hwVersion[0] << 8) + hwVersion[1]); } }
        public uint FileLength { get { return fileLength; } }
        public int ImageCount { get { return imageCnt; } }
        public bool IsValid { get; private set; }

        /// <summary>
        /// WriteUpdateFile always writes this ID, so a file loaded as "M215" is saved as "MCIA".
        /// </summary>
        readonly byte[] mcia_id = new byte[4] { (byte)'M', (byte)'C', (byte)'I', (byte)'A' };
        byte[] id = new byte[4];
        string idString = "";
        uint fileLength;
        byte[] headerVersion = new byte[2] { 1, 0 };
        byte[] hwVersion = new byte[2] { 1, 0 };
        byte imageCnt;
        uint fileCRC;
        List<USBImage> images = new List<USBImage>(4);


        public USBUpdateFile(string filepath)
        {
            this.filepath = filepath;
            this.IsValid = false;
            Load();
        }

        public USBUpdateFile()
        {
            this.IsValid = false;
        }

        /// <summary>
        /// The running value starts at 0xffffffff, passes through CRC32.CalcCRC32 chunk by chunk
        /// and is complemented at the end; the four bytes at offset 28 count as zero, so the stored
        /// CRC does not feed into itself.
        /// </summary>
        public static uint CalcFileCRC(string filename)
        {
            Stream input = new FileStream(filename, FileMode.Open);
            if (input == null)
                return 0;
            uint crc = 0xffffffff;// init_crc;
            byte[] buffer = new byte[BUFFER_SIZE];
            int totalBytesRead = 0;
            int bytesRead = 0;
            do
            {
                bytesRead = input.Read(buffer, 0, BUFFER_SIZE);
                // With 256-byte reads the first chunk (totalBytesRead 0) spans offset 28, so
                // buffer[28..31] are zeroed. The test is strict, so a file of 28 bytes or fewer is
                // hashed unchanged.
                if (totalBytesRead < FILE_HEADER_CRC_OFFSET && totalBytesRead + bytesRead > FILE_HEADER_CRC_OFFSET)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        buffer[FILE_HEADER_CRC_OFFSET - totalBytesRead + i] = 0;
                    }
                }
                crc = CRC32.CalcCRC32(buffer, bytesRead, crc);
                totalBytesRead += bytesRead;
            } while (bytesRead > 0);
            crc = ~crc;
            input.Close();
            return (crc);
        }
        /// <summary>
        /// Calculate CRC of stream.
        /// </summary>
        /// <param name="br"></param>
        /// <returns></returns>
        public static uint StreamCRC(BinaryReader br)
        {
            // Same as CalcFileCRC, but it reads br from its current position to the end and leaves
            // br open; offset 28 counts from that starting position.
            uint crc = 0xffffffff;
            byte[] buffer = new byte[BUFFER_SIZE];
            int totalBytesRead = 0;
            int bytesRead = 0;
            do
            {
                bytesRead = br.Read(buffer, 0, BUFFER_SIZE);
                if (totalBytesRead < FILE_HEADER_CRC_OFFSET && totalBytesRead + bytesRead > FILE_HEADER_CRC_OFFSET)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        buffer[FILE_HEADER_CRC_OFFSET - totalBytesRead + i] = 0;
                    }
                }
                crc = CRC32.CalcCRC32(buffer, bytesRead, crc);
                totalBytesRead += bytesRead;
            } while (bytesRead > 0);
            crc = ~crc;
            return (crc);
        }

        /// <summary>
        /// A missing file returns true after resetting the header fields, leaving IsValid
        /// unchanged. A CRC or ID mismatch returns false with the fields already read left in
        /// place.
        /// </summary>
        public bool Load()
        {
            if (!File.Exists(filepath))
            {
                fileLength = 0;
                imageCnt = 0;
                fileCRC = 0xffffffff;
                headerVersion = new byte[2] { 1, 0 };
                hwVersion = new byte[2] { 1, 0 };
                images.Clear();
                return true;
            }
            uint calculatedFileCRC = CalcFileCRC(filepath);

            using (BinaryReader br = new BinaryReader(File.OpenRead(filepath)))
            {
                if (br == null)
                {
                    Console.WriteLine("Could not open file for reading: " + filepath);
                    return false;
                }
                id = br.ReadBytes(4);
                fileLength = br.ReadUInt32();
                headerVersion = br.ReadBytes(2);
                hwVersion = br.ReadBytes(2);
                br.ReadBytes(3); // Dummy
                imageCnt = br.ReadByte();
                br.ReadBytes(12); // Dummy
                fileCRC = br.ReadUInt32();

                if (fileCRC != calculatedFileCRC)
                {
                    Console.WriteLine("File CRCs do not match: " + calculatedFileCRC.ToString("x4") + " | " + fileCRC.ToString("x4"));
                    return false;
                }
                idString = Encoding.Default.GetString(id);
                if (idString != "MCIA" && idString != "M215")
                {
                    Console.WriteLine("Invalid File ID: " + idString);
                    return false;
                }
                images.Clear();
                // Each image is read before its payload CRC is checked. A mismatched image is
                // skipped with a message, Load still succeeds, and imageCnt keeps the header
                // count.
                for (int i = 0; i < imageCnt; i++)
                {
                    USBImage img = new USBImage();
                    img.Read(br);
                    // Same seed and final complement as CalcFileCRC, but covering the payload
                    // only, with nothing zeroed.
                    uint crc = ~CRC32.CalcCRC32(img.Payload, img.Payload.Length, 0xffffffff);

                    if (img.CRC == crc)
                        images.Add(img);
                    else
                    {
                        Console.WriteLine("Image Payload CRC does not match Image Header");
                        Console.WriteLine("Could not add image " + i + " - " + img.ImageType);
                    }
                }
            }
            this.IsValid = true;
            return true;
        }
        /// <summary>
        /// The result of WriteUpdateFile is ignored, so this returns true whenever it returns.
        /// </summary>
        public bool Save()
        {
            if (this.filepath != null)
                WriteUpdateFile();
            return true;
        }

        #region Image Actions
        /// <summary>
        /// Create Usb Image from the build and add to image list
        /// </summary>
        /// <param name="buildImage"></param>
        /// <param name="imageType"></param>
        /// <returns></returns>
        public bool AddImage(string buildImage, string imageType)
        {
            // On a failed load the list is untouched; otherwise the new image replaces any
            // existing image with the same ImageType.
            USBImage image = new USBImage();
            if (!image.LoadFromFile(buildImage, imageType))
                return false;
            // Remove other image of same type
            images.RemoveAll(x => (((x.ImageType == image.ImageType))));

            // Add image, loaded without errors
            images.Add(image);
            // Narrowed to byte, so 256 images would store 0.
            imageCnt = (byte)images.Count;

            return true;
        }
        public bool AddImage(USBImage image)
        {
            // Remove other image of same type
            images.RemoveAll(x => (((x.ImageType == image.ImageType))));

            // Add image assuming no errors loading
            images.Add(image);
            imageCnt = (byte)images.Count;

            return true;
        }


        public bool RemoveImages(string type)
        {
            try
            {
                // Matches on the first four characters of type; a shorter string makes Substring
                // throw, which is caught and returns false. With an empty list the lambda never
                // runs, so true is returned. imageCnt is not changed.
                images.RemoveAll(x => x.ImageType == type.Substring(0, 4));
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine("Remove Image Error: " + e.Message);
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Works in three steps: write the header and images with an estimated length, patch the
        /// length from the byte counts the images report, then close and patch in the CRC of the
        /// finished file. The CRC must come last because it covers the length field.
        /// </summary>
        private bool WriteUpdateFile()
        {
            int writeSize = 0;
            BinaryWriter bw = new BinaryWriter(new FileStream(filepath, FileMode.Create, FileAccess.Write));
            bw.Write(mcia_id);

            fileLength = FILE_HEADER_SIZE;

            foreach (USBImage img in images)
            {
                fileLength += (UInt32)(USBImage.IMAGE_HEADER_SIZE + USBImage.LOADMAP_HEADER_SIZE + img.Payload.Length);
            }

            bw.Write(fileLength);
            bw.Write(headerVersion);
            bw.Write(hwVersion);
            bw.Write((UInt16)RESERVED_VAL);
            bw.Write((byte)RESERVED_VAL);
            bw.Write((byte)images.Count);
            // Reserved
            bw.Write(RESERVED_VAL);
            bw.Write(RESERVED_VAL);
            bw.Write(RESERVED_VAL);
            bw.Write(RESERVED_VAL);
            bw.Flush();

            foreach (USBImage img in images)
            {
                writeSize += img.Write(bw);
            }

            // Update File Length
            bw.Seek(FILE_HEADER_FILE_LEN_OFFSET, SeekOrigin.Begin);
            // This int fills the same 4 bytes; the fileLength field keeps the earlier estimate.
            bw.Write(FILE_HEADER_SIZE + writeSize);
            bw.Flush();

            bw.Close();
            // Calculate and update file CRC in Header
            fileCRC = CalcFileCRC(filepath);

            // FileMode.Open keeps the written bytes, where Create would truncate them.
            bw = new BinaryWriter(new FileStream(filepath, FileMode.Open, FileAccess.Write));
            bw.Seek(FILE_HEADER_CRC_OFFSET, SeekOrigin.Begin);
            bw.Write(FileCRC);
            bw.Flush();
            bw.Close();

            return true;
        }

        /// <summary>
        /// Disposes each image but leaves it in the list.
        /// </summary>
        public virtual void Dispose()
        {
            foreach (USBImage img in images)
            {
                img.Dispose();
            }
        }

    }
}
