/*
 * Wraps a LibUsbDotNet device that speaks a small framed register protocol over two bulk
 * endpoints. A constructor locates the device and caches its names, serial and a version built
 * from the revision number. Open must then succeed before any transfer, because it claims
 * interface 0 and creates the endpoint reader and writer that write, readWithTimeout and flush
 * use. Register access flows from the typed WriteProcessor and ReadProcessor helpers through
 * WriteAddr and ReadAddr, which build a header, checksum it and, for reads, validate the echoed
 * reply. ReOpenDevice and CloseDevice reconnect by serial number, sharing the handle and interface
 * object that Open stored.
 */
using LibUsbDotNet;
using LibUsbDotNet.DeviceNotify;
using LibUsbDotNet.DeviceNotify.Info;
using LibUsbDotNet.Info;
using LibUsbDotNet.Main;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Utilities;

namespace USB
{
    public class USBDevice : IUpdateable
    {
        /// <summary>
        /// Handle set by a constructor or by ReOpenDevice; it stays null when no device with the
        /// requested serial was enumerated, which makes Open fail.
        /// </summary>
        private UsbDevice m_deviceHandle;
        /// <summary>
        /// The same device cast to IUsbDevice in Open; configuration and interface claim and
        /// release go through it, and it is null until Open has run.
        /// </summary>
        private IUsbDevice wholeUSBDevice = null;
        /// <summary>
        /// Bulk IN endpoint 1 reader and OUT endpoint 2 writer, both created at the end of a
        /// successful Open; transfers made before that find them null.
        /// </summary>
        private UsbEndpointReader read_bulk_ep = null;
        UsbEndpointWriter write_bulk_ep = null;

        public string PRODUCT_ID { get; set; }

        public readonly int READ_BUFFER_SIZE = 4096;
        /// <summary>
        /// Upper bound on a WriteAddr payload; the header stores numBytes - 1 in seven bits, so 128
        /// is the largest length it can carry.
        /// </summary>
        public readonly int WRITE_BUFFER_SIZE = 128;
        public readonly int MAX_SERIAL_NUM_LEN = 32;
        /// <summary>
        /// Timeout for every bulk write and for the single reply read in ReadAddr.
        /// </summary>
        public readonly int READ_WRITE_TIMEOUT_MS = 250;

        /// <summary>
        /// First byte of every request frame; ReadAddr rejects a reply whose first byte differs.
        /// </summary>
        public byte SYNC { get; set; } = 0x43;

        private string m_serialnum = "";
        private string m_productname = "";
        private string m_manufacturer = "";
        /// <summary>
        /// Four version parts, taken from the revision digits and later overwritten by the device's
        /// VERSION register in Open.
        /// </summary>
        byte[] m_version = new byte[4];

        public USBManager Manager { get; set; }

        public USBDevice()
        {
            
        }
        public USBDevice(IUsbDeviceNotifyInfo info)
        {
            // Looks the serial up among all enumerated devices; if none matches, every field keeps
            // its default, leaving the handle and PRODUCT_ID null.
            UsbRegistry reg = UsbDevice.AllDevices.Find((x) => x.Device != null && x.Device.Info.SerialString == info.SerialNumber);
            if(reg != null)
            {
                m_deviceHandle = reg.Device;
                m_productname = reg.Device.Info.ProductString.TrimEnd('\0');
                m_manufacturer = reg.Device.Info.ManufacturerString.TrimEnd('\0');
                m_serialnum = m_deviceHandle.Info.SerialString;
                m_version[0] = (byte)(reg.Rev / 1000);
                m_version[1] = (byte)(reg.Rev % 1000 / 100);
                m_version[2] = (byte)(reg.Rev % 100 / 10);
                m_version[3] = (byte)(reg.Rev % 10);
                // Fixed four-digit hex text, e.g. a Pid of 10 gives "0x000A".
                PRODUCT_ID = string.Format("0x{0:X4}", reg.Pid);
                IsOpen = false;
            }
        }

        public USBDevice(string serial)
        {
            // Unlike the notify-info constructor, searches only devices with a libusb driver.
            UsbRegistry reg = UsbDevice.AllLibUsbDevices.Find((x) => x.Device != null && x.Device.Info.SerialString == serial);
            if(reg != null)
            {
                m_deviceHandle = reg.Device;
                m_productname = reg.Device.Info.ProductString.TrimEnd('\0');
                m_manufacturer = reg.Device.Info.ManufacturerString.TrimEnd('\0');
                m_serialnum = m_deviceHandle.Info.SerialString;
                PRODUCT_ID = string.Format("0x{0:X4}", reg.Pid);
                m_version[0] = (byte)(reg.Rev / 1000);
                m_version[1] = (byte)(reg.Rev % 1000 / 100);
                m_version[2] = (byte)(reg.Rev % 100 / 10);
                m_version[3] = (byte)(reg.Rev % 10);
                IsOpen = false;
            }
        }

        public USBDevice(UsbDevice device)
        {
            m_deviceHandle = device;
            // Missing descriptor strings become empty instead of null.
            m_productname = device.Info.ProductString == null ? "" : device.Info.ProductString.TrimEnd('\0');
            m_manufacturer = device.Info.ManufacturerString == null ? "" : device.Info.ManufacturerString.TrimEnd('\0');
            m_serialnum = m_deviceHandle.Info.SerialString == null ? "" : m_deviceHandle.Info.SerialString;
            // Takes the product ID from the device descriptor, while the PID property reads the
            // registry entry.
            PRODUCT_ID = string.Format("0x{0:X4}", device.Info.Descriptor.ProductID);
            m_version[0] = (byte)(device.UsbRegistryInfo.Rev / 1000);
            m_version[1] = (byte)(device.UsbRegistryInfo.Rev % 1000 / 100);
            m_version[2] = (byte)(device.UsbRegistryInfo.Rev % 100 / 10);
            m_version[3] = (byte)(device.UsbRegistryInfo.Rev % 10);
            IsOpen = false;
        }
        public UsbEndpointInfo ReadEndpointInfo
        {
            get => read_bulk_ep?.EndpointInfo;
        }

        public UsbEndpointInfo WriteEndpointInfo
        {
            get => write_bulk_ep?.EndpointInfo;
        }

        public bool IsOpen { get; private set; }

        public bool IsClaimed { get; set; }

        public bool IsAttached { get; set; }

        public string SerialString
        {
            get => m_serialnum;
        }

        public string ProductName
        {
            get => m_productname;
        }

        public string Manufacturer
        {
            get => m_manufacturer;
        }

        public string VersionString
        {
            get => $"{m_version[0]}.{m_version[1]}.{m_version[2]}.{m_version[3]}";
        }

        public byte[] Version
        {
            get => m_version;
        }

        /// <summary>
        /// Read live from the registry entry, so it follows a handle replaced by ReOpenDevice; 0
        /// when there is no handle.
        /// </summary>
        public int PID
        {
            get
            {
                if (m_deviceHandle != null)
                    return m_deviceHandle.UsbRegistryInfo.Pid;
                else
                    return 0;
            }
        }

        public int VID
        {
            get
            {
                if (m_deviceHandle != null)
                    return m_deviceHandle.UsbRegistryInfo.Vid;
                else
                    return 0;
            }
        }

        /// <summary>
        /// Brings the device to a usable state in a fixed order: open, select configuration 1,
        /// claim interface 0, then open the endpoints. Each failing step logs libusb's last error
        /// and returns false, closing the handle if it was already opened; IsOpen is left unchanged
        /// on those paths.
        /// </summary>
        public bool Open()
        {
            if (m_deviceHandle != null)
            {
                wholeUSBDevice = m_deviceHandle as IUsbDevice;
                if (wholeUSBDevice != null)
                {
                    // Closes a handle that is already open so the sequence always starts from a
                    // fresh open.
                    if (m_deviceHandle.IsOpen)
                    {
                        m_deviceHandle.Close();
                    }

                    if (!m_deviceHandle.Open())
                    {
                        Console.WriteLine("Could not open device.");
                        Console.WriteLine(UsbDevice.LastErrorString);
                        return false;
                    }

                    // The current configuration is read and discarded before configuration 1 is
                    // set.
                    wholeUSBDevice.GetConfiguration(out _);
                    if (!wholeUSBDevice.SetConfiguration(1))
                    {
                        Console.WriteLine("Could not set configuration");
                        Console.WriteLine(UsbDevice.LastErrorString);
                        m_deviceHandle.Close();
                        return false;
                    }

                    if (!wholeUSBDevice.ClaimInterface(0))
                    {
                        Console.WriteLine("Could not claim interface");
                        Console.WriteLine(UsbDevice.LastErrorString);
                        m_deviceHandle.Close();
                        return false;
                    }

                    // Reader on IN endpoint 1 with a 4096-byte buffer; the writer goes on OUT
                    // endpoint 2.
                    read_bulk_ep = m_deviceHandle.OpenEndpointReader(ReadEndpointID.Ep01, READ_BUFFER_SIZE, EndpointType.Bulk);

                    write_bulk_ep = m_deviceHandle.OpenEndpointWriter(WriteEndpointID.Ep02, EndpointType.Bulk);
                }
                else
                {
                    Console.WriteLine("Device is not a whole USB device");
                    return false;
                }
                // The VERSION register is read three times and only the last reply is kept,
                // replacing the digits taken from the revision number; if that read fails,
                // ReadProcessor returns its 0x85 fill bytes instead.
                ReadProcessor(USBRegister.VERSION, 4);
                ReadProcessor(USBRegister.VERSION, 4);
                m_version = ReadProcessor(USBRegister.VERSION, 4);
                // These flags are set even when the version reads fail; only the steps above
                // decide success.
                IsOpen = true;
                IsAttached = true;
                return true;
            }
            else
            {
                Console.WriteLine("Device Handle is null");
                IsOpen = false;
                return false;
            }
        }

        /// <summary>
        /// Closes, re-enumerates libusb devices and rebinds to the one with the stored serial,
        /// returning false if it is gone. A device that already reports active endpoints is
        /// accepted as is; otherwise Open runs the full setup again.
        /// </summary>
        public bool ReOpenDevice()
        {
            if (m_deviceHandle != null)
            {
                CloseDevice();

                // Waits 100 ms once when enumeration is empty, then searches whatever the result.
                if (UsbDevice.AllLibUsbDevices.Count == 0)
                {
                    Thread.Sleep(100);
                }

                UsbRegistry find_reg = UsbDevice.AllLibUsbDevices.Find((x) => x.Device != null && x.Device.Info.SerialString == m_serialnum);

                if (find_reg != null && find_reg.Device != null)
                {
                    m_deviceHandle = find_reg.Device;
                }
                else
                {
                    return false;
                }

                if (m_deviceHandle.ActiveEndpoints.Count == 0)
                    return Open();
                else
                    return true;
            }
            else
            {
                IsOpen = false;
                return false;
            }

        }

        /// <summary>
        /// Releases interface 0 and closes only when IsOpen is set; an already-closed device also
        /// returns true. False means an exception was thrown and logged, leaving IsOpen as it was.
        /// </summary>
        public bool CloseDevice()
        {
            try
            {
                if (IsOpen && (m_deviceHandle != null)) // If the device is open and ready
                {
                    wholeUSBDevice.ReleaseInterface(0);
                    m_deviceHandle.Close();
                    IsOpen = false;
                    return true;
                }

                return true;


            }
            catch (Exception x)
            {
                Console.WriteLine("Exception:" + x.Message);
            }
            return false;
        }

        /// <summary>
        /// Issues a USB reset through the interface object; returns false without trying when Open
        /// never stored it or it is not open, and also on a failed reset or exception.
        /// </summary>
        public bool ResetDevice()
        {
            try
            {
                if (wholeUSBDevice != null && wholeUSBDevice.IsOpen)
                {
                    Console.WriteLine("Resetting Device...");
                    if (wholeUSBDevice.ResetDevice())
                    {
                        Console.WriteLine("Success");
                    }
                    else
                    {
                        Console.WriteLine("Failure");
                        Console.WriteLine(UsbDevice.LastErrorString);
                        return false;
                    }

                    return true;
                }
            }
            catch (Exception exc)
            {
                Console.WriteLine("Attempted Reset: " + exc.Message);
            }

            return false;
        }

        /// <summary>
        /// Release and claim act on interface 0 directly and change neither IsOpen nor IsClaimed;
        /// both return false before Open has stored the interface object.
        /// </summary>
        public bool ReleaseInterface()
        {
            try
            {
                if (wholeUSBDevice != null)
                {
                    Console.WriteLine("Releasing Interface 0...");
                    if (wholeUSBDevice.ReleaseInterface(0))
                    {
                        Console.WriteLine("Success");
                    }
                    else
                    {
                        Console.WriteLine("Failure - ");
                        Console.WriteLine(UsbDevice.LastErrorString);
                        return false;
                    }

                    return true;
                }
            }
            catch (Exception exc)
            {
                Console.WriteLine("Attempted to Release Interface : " + exc.Message);
            }

            return false;
        }

        public bool ClaimInterface()
        {
            try
            {
                if (wholeUSBDevice != null)
                {
                    Console.WriteLine("Claiming Interface 0...");
                    if (wholeUSBDevice.ClaimInterface(0))
                    {
                        Console.WriteLine("Success");
                    }
                    else
                    {
                        Console.WriteLine("Failure - ");
                        Console.WriteLine(UsbDevice.LastErrorString);
                        return false;
                    }

                    return true;
                }
            }
            catch (Exception exc)
            {
                Console.WriteLine("Attempted to Claim Interface : " + exc.Message);
            }

            return false;
        }

        /// <summary>
        /// Fills data from the bulk reader, up to the array's length, within timeoutMS and returns
        /// the byte count; an exception, including a null reader before Open, is logged and
        /// reported as 0 bytes.
        /// </summary>
        public int readWithTimeout(ref byte[] data, int numBytes, int timeoutMS)
        {
            int bytesRead = 0;

            try
            {
                ErrorCode ec = read_bulk_ep.Read(data, timeoutMS, out bytesRead);

                if (ec != ErrorCode.None)
                {
                }
            }
            catch (Exception exc)
            {
                Console.WriteLine("USB Read w/ Timeout Error:" + exc.Message);
            }

            return bytesRead;
        }

        /// <summary>
        /// Sends the whole array on the bulk writer with the 250 ms timeout and returns how many
        /// bytes went out; 0 when the writer is missing, disposed or throws. A non-None error code
        /// is only printed, so callers compare the count with the length.
        /// </summary>
        public int write(byte[] data, int numBytes)
        {
            int bw = 0;
            try
            {
                if (write_bulk_ep != null && !write_bulk_ep.IsDisposed)
                {
                    ErrorCode ec = write_bulk_ep.Write(data, READ_WRITE_TIMEOUT_MS, out bw);

                    if (ec != ErrorCode.None)
                    {
                        Console.WriteLine(Enum.GetName(typeof(ErrorCode), ec));
                    }
                }
            }
            catch (Exception exc)
            {
                Console.WriteLine("USB Write Error: " + exc.Message);
            }

            return bw;
        }

        /// <summary>
        /// Flushes the writer and drains pending data from the reader; a null endpoint before Open
        /// throws, and that exception is only printed.
        /// </summary>
        public void flush()
        {
            try
            {
                if (!write_bulk_ep.IsDisposed)
                    write_bulk_ep.Flush();
                if (!read_bulk_ep.IsDisposed)
                    read_bulk_ep.ReadFlush();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Frames a register write as SYNC, length byte, address low, address high, payload, CRC8.
        /// Two bytes to 0x0100 become [SYNC, 0x81, 0x00, 0x01, d0, d1, crc]: bit 7 marks a write
        /// and the low bits hold numBytes - 1. Payloads outside 1..128 or longer than data are
        /// rejected before anything is sent.
        /// </summary>
        public bool WriteAddr(byte sync, ushort addr, int numBytes, byte[] data)
        {
            if (numBytes > WRITE_BUFFER_SIZE || numBytes < 1 || numBytes > data.Length)
                return false;

            byte[] usb_write_bytes = new byte[numBytes + 5];

            usb_write_bytes[0] = sync;
            usb_write_bytes[1] = (byte)((1 << 7) | ((numBytes - 1)));
            usb_write_bytes[2] = (byte)(addr & 0xFF);
            usb_write_bytes[3] = (byte)((addr >> 8) & 0xFF);
            Array.Copy(data, 0, usb_write_bytes, 4, numBytes);
            // CRC8 starts at index 1 over numBytes + 3 bytes, covering length, address and payload
            // but not SYNC.
            usb_write_bytes[4 + numBytes] = CRC8.BufferCRC8(usb_write_bytes, 1, (uint)numBytes + 3);

            // A short write counts as failure; no retry is made.
            if (write(usb_write_bytes, usb_write_bytes.Length) != usb_write_bytes.Length)
            {
                Console.WriteLine("Device Write failed");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sends a five-byte read request (SYNC, numBytes - 1 with bit 7 clear, address low,
        /// address high, CRC8 of the middle three) and reads one reply frame with the same layout
        /// carrying the payload. The reply must echo SYNC, length and address and pass its
        /// checksum; on any failure data is left untouched and false is returned.
        /// </summary>
        public bool ReadAddr(byte sync, ushort addr, int numBytes, ref byte[] data)
        {
            byte[] addr_write = new byte[5];
            int write_count = 0;
            int read_count = 0;
            bool read_processor_memory_packet = false;
            addr_write[0] = sync;

            // Address 0x5100 with exactly 3072 bytes switches to the block form: the length byte
            // carries the block count minus one (64 blocks of 48 bytes gives 63), and the reply is
            // sized for a four-byte CRC32, so numBytes becomes 3075 and the buffer 3080.
            if (addr == (0x51 << 8) && numBytes == (48 * 64))
            {
                read_processor_memory_packet = true;
                read_count = numBytes / 48;
                addr_write[1] = (byte)(read_count - 1);
                numBytes = numBytes + 3; // 3 bytes of padding/alignment at the end of the CRC
            }
            else
            {
                // Ordinary reads are limited to 1..128 bytes, the range the seven length bits can
                // express.
                if (numBytes > 128 || numBytes < 1)
                    return false;
                addr_write[1] = (byte)((numBytes & 0x7F) - 1);
            }


            addr_write[2] = (byte)(addr & 0xFF);
            addr_write[3] = (byte)(addr >> 8 & 0xFF);
            addr_write[4] = CRC8.BufferCRC8(addr_write, 1, 3);

            write_count = write(addr_write, 5);
            if (write_count < 5)
                return false;

            byte[] read_data = new byte[numBytes + 5];

            // A single bulk read must return the whole reply frame.
            read_count = readWithTimeout(ref read_data, read_data.Length, READ_WRITE_TIMEOUT_MS);

            // Catch for firmware error - read count does not equal requested byte count - certain user read functions will throw and exception 
            if (addr != (0x51 << 8) && read_count != read_data.Length)
                return false;

            if (read_data[0] != sync)
                return false;

            // Handle the potential return count differently if this is a 48 byte*64 packet transfer
            if (read_processor_memory_packet)
            {
                // In block mode the device reports how many 48-byte blocks it sent, e.g. 0x3F
                // means 64 blocks and a 3072-byte payload, and the CRC offset below follows that
                // count.
                read_count = read_data[1] + 1;
                numBytes = 48 * read_count;
            }
            else
            {
                // Ordinary replies must repeat the requested length byte, numBytes - 1 without the
                // write bit.
                if (read_data[1] != (byte)((numBytes - 1)))
                    return false;
            }

            if (read_data[2] != (byte)(addr & 0xFF) || read_data[3] != (byte)(addr >> 8 & 0xFF))
                return false;

            /// Handle the CRC checks differently for the scenario whereby a 48 byte+ packet is being read from the device
            // - the CRC check is CRC-32 2 and it includes the read data and 3 bytes of padding to make a 32 bit CRC
            if (read_processor_memory_packet)
            {
                // The CRC32 stored right after the payload, read in the machine's byte order, is
                // compared with CRC32.CalcCRC32 over the header and payload, seeded with
                // 0xFFFFFFFF.
                uint rx_crc = BitConverter.ToUInt32(read_data, 4 + numBytes);
                uint calc_crc = Utilities.CRC32.CalcCRC32(read_data, 4 + numBytes, 0xFFFFFFFF);
                if (rx_crc != calc_crc)
                    return false;
            }
            else
            {
                if (read_data[4 + numBytes] != CRC8.BufferCRC8(read_data, 1, (uint)numBytes + 3))
                    return false;
            }

            // Only the payload is returned, in a new array that replaces the caller's.
            data = read_data.Skip(4).Take(numBytes).ToArray();
            return true;
        }

        /// <summary>
        /// The typed writes send values most significant byte first, e.g. a ushort 0x1234 goes out
        /// as 0x12, 0x34, and a uint as four bytes from the top.
        /// </summary>
        public bool WriteProcessor(ushort reg, byte data)
        {
            byte[] d = { data };
            return WriteAddr(SYNC, reg, 1, d);
        }

        public bool WriteProcessor(ushort reg, ushort data)
        {
            byte[] write_bytes = new byte[2];

            write_bytes[0] = (byte)((data >> 8) & 0xFF);
            write_bytes[1] = (byte)(data & 0xFF);

            return WriteProcessor(reg, write_bytes.Length, write_bytes);
        }

        public bool WriteProcessor(ushort reg, int numBytes, byte[] data)
        {
            if (numBytes > data.Length)
                return false;

            return WriteAddr(SYNC, reg, numBytes, data);
        }

        public bool WriteProcessor(ushort reg, uint data)
        {
            byte[] write_bytes = new byte[4];

            write_bytes[0] = (byte)((data >> 24) & 0xFF);
            write_bytes[1] = (byte)((data >> 16) & 0xFF);
            write_bytes[2] = (byte)((data >> 8) & 0xFF);
            write_bytes[3] = (byte)((data) & 0xFF);

            return WriteProcessor(reg, write_bytes.Length, write_bytes);

        }


        public bool ReadProcessor(ushort reg, int numBytes, ref byte[] data)
        {
            return ReadAddr(SYNC, reg, numBytes, ref data);
        }

        /// <summary>
        /// Returns the first numBytes bytes; when the read fails, the pre-filled 0x85 bytes come
        /// back, at most four of them, and no failure is signalled to the caller.
        /// </summary>
        public byte[] ReadProcessor(ushort reg, int numBytes)
        {
            byte[] data = new byte[4] { 0x85, 0x85, 0x85, 0x85 };

            ReadProcessor(reg, numBytes, ref data);

            return data.Take(numBytes).ToArray();
        }

        /// <summary>
        /// Returns 0 when the read fails, since the one-byte buffer is then left unchanged.
        /// </summary>
        public byte ReadProcessor(ushort reg)
        {
            byte[] data = new byte[1];

            ReadProcessor(reg, 1, ref data);

            return data[0];
        }



        /// <summary>
        /// Assembles the payload big-endian; the empty starting array makes any failed read fail
        /// the length check and yield 0xFFFFFFFF.
        /// </summary>
        public UInt32 ReadProcessorUInt32(ushort reg, int numBytes = 4)
        {
            byte[] data = new byte[0];

            UInt32 return_data = 0;

            ReadAddr(SYNC, reg, numBytes, ref data);

            // Catch for errors in the number of bytes read versus the number of bytes requested - return max value in UInt32 for error value
            if (data.Length != numBytes)
                return_data = 0xFFFFFFFF;
            else if(numBytes == 3)
                // Reads through USB interface will always return at least 4 bytes, so first shift the 3rd byte by 16 and disregard the 4th byte.
                return_data = ((UInt32)(data[0])) << 16 |
                      ((UInt32)(data[1])) << 8 |
                      ((UInt32)(data[2]));
            else
                return_data = ((UInt32)(data[0])) << 24 |
                      ((UInt32)(data[1])) << 16 |
                      ((UInt32)(data[2])) << 8 |
                      ((UInt32)(data[3]));

            return return_data;
        }

        /// <summary>
        /// Same pattern for 16 bits: one byte is returned as is, two are combined high byte first,
        /// and a failed read gives 0xFFFF.
        /// </summary>
        public ushort ReadProcessorUInt16(ushort reg, int numBytes = 2)
        {
            byte[] data = new byte[0];

            ushort return_data = 0;

            ReadAddr(SYNC, reg, numBytes, ref data);

            // Catch for errors in the number of bytes read versus the number of bytes requested - return max value in UInt16 for error value
            if (data.Length != numBytes)
                return_data = 0xFFFF;
            else if (numBytes == 1)
                return_data = data[0];
            else
                return_data = (ushort)(data[0] << 8 | data[1]);

            return return_data;
        }

        /// <summary>
        /// bit picks byte bit / 8 and bit bit % 8 of the payload, e.g. bit 10 tests bit 2 of the
        /// second byte; after a failed read it tests the 0x85 fill.
        /// </summary>
        public bool ReadProcessorBool(ushort reg, int numBytes = 1, int bit = 0)
        {
            return BitOperations.BitSet(ReadProcessor(reg, numBytes)[bit / 8], bit % 8);
        }

        /// <summary>
        /// Prints every registry property of the current handle to the console; needs a non-null
        /// handle.
        /// </summary>
        public void PrintDeviceInfo()
        {
            foreach (KeyValuePair<String, Object> property in m_deviceHandle.UsbRegistryInfo.DeviceProperties)
            {
                Console.WriteLine(property.Key.ToString() + " - " + property.Value.ToString());
            }
        }

        /// <summary>
        /// Satisfies IUpdateable with a no-op that reports success; derived device types can
        /// override it.
        /// </summary>
        public virtual bool Update(string filename)
        {
            return true;
        }
    }
}
