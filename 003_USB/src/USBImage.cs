using System;
using System.IO;
using System.Text;
using System.Linq;

using Utilities;

using LibUsbDotNet;
using LibUsbDotNet.Info;
using LibUsbDotNet.Main;
using LibUsbDotNet.LibUsb;

namespace USB
{
    /// <summary>
    /// Image file layout: a 24-byte header, then an optional 32-byte load map that begins with
    /// "LOAD", then the payload.
    /// </summary>
    public class USBImage : IDisposable
    {
        public static readonly int IMAGE_HEADER_SIZE = 24;
        public static readonly int LOADMAP_HEADER_SIZE = 32;

        private ushort imageVersion = 256;
        private string imageTypeString = "";
        private uint imageCRC = 0xFFFFFFFF;
        private uint imageSize;
        private byte[] imagePayload = new byte[4];

        public static byte[] LoadMapString = { 0x4C, 0x4F, 0x41, 0x44 }; // 'LOAD'

        public USBImage()
        {
            InitLoadMap();
        }

        public USBImage(ushort ver, string typeString, uint size, uint crc, byte[] payload = null)
        {
            this.imageTypeString = typeString;
            this.imageVersion = ver;
            this.imageSize = size;
            this.imageCRC = crc;
            this.imagePayload = payload;
            InitLoadMap();
        }

        public string ImageType
        {
            get
            {
                return imageTypeString;
            }
            set
            {
                imageTypeString = value;
            }
        }

        /// <summary>
        /// The match is exact and case-sensitive on the four-character tag. Any other tag gives
        /// IMAGETYPE_NONE, and InitLoadMap then keeps the LoadData defaults.
        /// </summary>
        public int Type
        {
            get
            {
                if (ImageType == "FPGA") return IMAGE_TYPE.IMAGETYPE_FPGA_MAIN;
                else if (ImageType == "FBTL") return IMAGE_TYPE.IMAGETYPE_FPGA_BOOT;
                else if (ImageType == "PROC") return IMAGE_TYPE.IMAGETYPE_PROC_APP;
                else if (ImageType == "PRO1") return IMAGE_TYPE.IMAGETYPE_PROC_APP1;
                else if (ImageType == "PRO2") return IMAGE_TYPE.IMAGETYPE_PROC_APP2;
                else if (ImageType == "PBTL") return IMAGE_TYPE.IMAGETYPE_PROC_BOOT;
                else return IMAGE_TYPE.IMAGETYPE_NONE;
            }
        }

        public ushort Version
        {
            get
            {
                return imageVersion;
            }
            set
            {
                imageVersion = value;
            }
        }

        public uint CRC
        {
            get
            {
                return imageCRC;
            }
            set
            {
                imageCRC = value;
            }
        }

        public byte[] Payload
        {
            get
            {
                return imagePayload;
            }
            set
            {
                imagePayload = value;
            }
        }

        public uint Size
        {
            get
            {
                return imageSize;
            }
            set
            {
                imageSize = value;
            }
        }

        public LoadData LoadMap { get; set; }

        /// <summary>
        /// Expects the reader at the start of a header. Header fields are read in the reader's byte
        /// order, and load map addresses are byte-swapped. Size counts only the payload, not the
        /// header or the map.
        /// </summary>
        public bool Read(BinaryReader file)
        {
            this.Size = file.ReadUInt32();
            // Type is compared as a four-character string, so the tag must be exactly four bytes
            // that decode to one character each.
            this.ImageType = Encoding.Default.GetString(file.ReadBytes(4));
            this.Version = file.ReadUInt16();
            file.ReadUInt16(); // extra 16bit padding
            file.ReadUInt32();  // extra 32bit padding
            file.ReadUInt32();  // extra 32bit padding
            this.CRC = file.ReadUInt32();
            this.Payload = file.ReadBytes(4); // Load Payload bytes with String

            // The bytes after the CRC are either the "LOAD" marker or already the first four
            // payload bytes.
            if (Payload.SequenceEqual(LoadMapString))
            {
                this.LoadMap.StartAddress = Endian.Swap32(file.ReadUInt32());
                this.LoadMap.SignatureAddress = Endian.Swap32(file.ReadUInt32());
                this.LoadMap.MemoryEnd = Endian.Swap32(file.ReadUInt32());
                file.ReadUInt32();  // extra 32bit padding
                file.ReadUInt32();  // extra 32bit padding
                file.ReadUInt32();  // extra 32bit padding
                file.ReadUInt32();  // extra 32bit padding
                this.Payload = file.ReadBytes((int)this.Size); // Read the rest of the Payload bytes
            }
            else   // We do not have a load map, load the rest of the data and initialize the map
            {
                // Read the remaining Payload - the first four bytes were read as a "LOAD" value...
                this.Payload = this.Payload.Concat(file.ReadBytes((int)this.Size - 4)).ToArray();
                // Runs after ImageType is set, because the default map depends on Type.
                InitLoadMap();
            }

            return true;
        }

        /// <summary>
        /// The whole file becomes the payload, with no header parsed. The CRC is the complement of
        /// CRC32 seeded with 0xFFFFFFFF. Any exception is printed and gives false.
        /// </summary>
        public bool LoadFromFile(string filename, string type = "PBTL")
        {
            try
            {
                FileInfo fileInfo = new FileInfo(filename);
                using (BinaryReader file = new BinaryReader(fileInfo.OpenRead()))
                {
                    this.imagePayload = file.ReadBytes((int)fileInfo.Length);
                    this.imageCRC = ~CRC32.CalcCRC32(this.imagePayload, this.imagePayload.Length, 0xFFFFFFFF);
                    this.imageSize = (uint)fileInfo.Length;
                    this.imageTypeString = type;
                    InitLoadMap();
                }
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error Loading Image Payload File: " + filename + " - " + ex.Message);
                return false;
            }
        }

        // Default mapping for the addresses given based on the image type supplied
        // this array sets the default StartAddress and the SignatureAddress
        public virtual void InitLoadMap()
        {
            // A new LoadData replaces any map read earlier, so calling this after Read discards a
            // map that came from the file. MemoryEnd is never set below, so every type keeps the
            // LoadData default.
            this.LoadMap = new LoadData();

            // Types not listed keep StartAddress 0 and SignatureAddress APP_SIG.
            switch (this.Type)
            {
                case IMAGE_TYPE.IMAGETYPE_PROC_BOOT:      // Processor loader
                    this.LoadMap.StartAddress = (uint)MicroAddress.BOOTLOADER;
                    this.LoadMap.SignatureAddress = (uint)MicroAddress.BOOTLOADER_SIG;  // 0xBFF8
                    break;

                case IMAGE_TYPE.IMAGETYPE_PROC_APP:       // Processor APP
                    this.LoadMap.StartAddress = (uint)MicroAddress.APP;      // 0xC000
                    this.LoadMap.SignatureAddress = (uint)MicroAddress.APP_SIG; // 0x1FFF8
                    break;

                case IMAGE_TYPE.IMAGETYPE_PROC_APP1:      // Processor APP 1 / 3
                    this.LoadMap.StartAddress = (uint)MicroAddress.APP;      // 0xC000
                    this.LoadMap.SignatureAddress = (uint)MicroAddress.APP_SIG_OFFSET;  // 0x15FF8
                    break;

                case IMAGE_TYPE.IMAGETYPE_PROC_APP2:      // Processor APP 2
                    this.LoadMap.StartAddress = 90112;      // 0x16000
                    this.LoadMap.SignatureAddress = (uint)MicroAddress.APP_SIG; // 0x1FFF8
                    break;

                case IMAGE_TYPE.IMAGETYPE_FPGA_BOOT:      // FPGA loader
                    this.LoadMap.StartAddress = 0;
                    this.LoadMap.SignatureAddress = 2097144; //0x1FFFF8
                    break;

                case IMAGE_TYPE.IMAGETYPE_FPGA_MAIN:      // FPGA APP
                    this.LoadMap.StartAddress = 2097152;    // 0x200000
                    this.LoadMap.SignatureAddress = 4194296; //0x3FFFF8
                    break;
            }

        }


        /// <summary>
        /// Always writes the "LOAD" map, so a written image is read back through the load map
        /// branch. The length field is Payload.Length, not Size. A null Payload throws inside the
        /// try and gives 0, possibly after part of the header is written.
        /// </summary>
        public int Write(BinaryWriter bw)
        {
            try
            {
                //  [UInt32][CHAR4 ][UInt16][UInt16][UInt32][UInt32]; // 24 bytes
                /*  [UInt32 LoadMapString] [UInt32 StartAddress] [UInt32 SignatureAddress] [UInt32 MemoryEnd] [UInt32] [UInt32] [UInt32] [UInt32] */ // 32 bytes

                bw.Write(this.Payload.Length); // Length 
                // Pads with NULs and cuts to four characters. BinaryWriter encodes chars with its
                // own encoding, so a non-ASCII character takes more than one byte and shifts every
                // later field.
                char[] ch = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Take(this.ImageType.PadRight(4, '\0').ToCharArray(), 4));
                bw.Write(ch); // Type
                bw.Write(this.Version); // Version
                // These eight padding bytes match the three skips in Read. Change both together.
                bw.Write((ushort)0);    // Pad short
                bw.Write(0);            // Pad long
                bw.Write(0);            // Pad long
                bw.Write(this.CRC); // CRC
                bw.Write(LoadMapString); // Write LOAD - Tells loader if the LoadMap is valid or needs to be mapped based on startup requirements

                // Write the map
                bw.Write(Endian.Swap32(this.LoadMap.StartAddress));
                bw.Write(Endian.Swap32(this.LoadMap.SignatureAddress));
                bw.Write(Endian.Swap32(this.LoadMap.MemoryEnd));

                bw.Write(0); // Write extra padding
                bw.Write(0);
                bw.Write(0);
                bw.Write(0);

                bw.Write(this.Payload);
                bw.Flush();

                // The constants must match the fields above: 4+4+2+2+4+4+4 = 24 for the header and
                // 4+3*4+4*4 = 32 for the map. A 1000-byte payload returns 1056.
                return (IMAGE_HEADER_SIZE + LOADMAP_HEADER_SIZE + Payload.Length); // return bytes written
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error Writing Image: " + ex.Message);
                return 0; // zero bytes written
            }

        }

        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion
    }
}
