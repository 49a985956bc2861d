/*
 * Tests the USB layer against the EMU device: register reads and writes through USBDevice, log
 * readout in single records and blocks, and USBManager's tracking of the device across reboots.
 * OpenApplication finds and opens the application by vendor and product id, and the caller closes
 * it when done. Record builds 48-byte log entries that the log test writes into the device and
 * expects back unchanged. Every test changes state on the same physical device, so each one puts
 * back what it altered (identifier, limit, application mode) before it ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LibUsbDotNet;
using LibUsbDotNet.DeviceNotify;
using LibUsbDotNet.Main;
using LibUsbDotNet.WinUsb;
using USB;
using Utilities;
using Xunit;

// The EMU on the stand-in bus is one device shared by every test of the process
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace USB.Tests
{
    // The devices and their manager through USBDevice and USBManager against the EMU stand-in
    public class DeviceTests
    {
        /// <summary>
        /// Register addresses; the tests use Identifier as 20 bytes, LimitRotor as a 4-byte float,
        /// the log window registers as 4-byte values, and LogReadControl as both a record port and
        /// a trigger.
        /// </summary>
        const ushort Identifier = 0x1010, LimitRotor = 0x3000;
        const ushort LogStart = 0x5020, LogStop = 0x5030, LogIncrement = 0x5040, LogReadControl = 0x5100;

        /// <summary>
        /// Takes the first device matching 0xFFFF/0x0046 and fails the test if none is found or
        /// Open returns false; the caller must call CloseDevice.
        /// </summary>
        static USBDevice OpenApplication()
        {
            UsbDevice dev = UsbDevice.OpenUsbDevice(new UsbDeviceFinder(0xFFFF, 0x0046));
            Assert.NotNull(dev);
            USBDevice d = new USBDevice(dev);
            Assert.True(d.Open());
            return d;
        }

        /// <summary>
        /// Layout: bytes 0-1 hold seconds % 1000, bytes 2-5 seconds, bytes 6-7 rotor, bytes 8-46
        /// zero, byte 47 a CRC8. For example, t0 + 5 = 1500000005 gives 5 in bytes 0-1.
        /// </summary>
        static byte[] Record(uint seconds, ushort rotor)
        {
            byte[] r = new byte[48];
            BitConverter.GetBytes((ushort)(seconds % 1000)).CopyTo(r, 0);
            BitConverter.GetBytes(seconds).CopyTo(r, 2);
            BitConverter.GetBytes(rotor).CopyTo(r, 6);
            // The CRC8 covers bytes 0-46, so a change in any earlier field changes the check byte.
            r[47] = CRC8.BufferCRC8(r, 0, 47);
            return r;
        }

        [Fact]
        public void OpenByVidPid_RoundTripsIdentifierAndLimit()
        {
            USBDevice d = OpenApplication();
            try
            {
                Assert.Equal("0x0046", d.PRODUCT_ID);
                Assert.Equal(new byte[] { 0x18, 0, 3, 1 }, d.Version);

                // Behind another driver than libusb nothing is opened, and Open says so
                USBDevice winusb = new USBDevice(new WinUsbDevice(UsbDevice.AllDevices.First()));
                Assert.False(winusb.Open());
                Assert.False(winusb.IsOpen);

                // The originals are read first so that the restore at the end leaves the shared
                // device as other tests expect it.
                byte[] oldId = d.ReadProcessor(Identifier, 20);
                byte[] oldLimit = d.ReadProcessor(LimitRotor, 4);
                Assert.Equal(20, oldId.Length);

                // Padded with NULs to the full 20 bytes, so the read-back compares equal byte for
                // byte.
                byte[] id = Encoding.ASCII.GetBytes("B 12345".PadRight(20, '\0'));
                Assert.True(d.WriteProcessor(Identifier, 20, id));
                Assert.Equal(id, d.ReadProcessor(Identifier, 20));

                // 104.5 is exactly representable as a float, so the exact equality after the round
                // trip holds.
                Assert.True(d.WriteProcessor(LimitRotor, 4, BitConverter.GetBytes(104.5f)));
                Assert.Equal(104.5f, BitConverter.ToSingle(d.ReadProcessor(LimitRotor, 4), 0));

                Assert.True(d.WriteProcessor(Identifier, 20, oldId));
                Assert.True(d.WriteProcessor(LimitRotor, 4, oldLimit));
                Assert.Equal(oldId, d.ReadProcessor(Identifier, 20));
            }
            finally
            {
                d.CloseDevice();
            }
        }

        [Fact]
        public void LogReads_SingleRecordThenCrc32CheckedBlocks_ThenFiller()
        {
            // Records in a time window of their own, so whatever else is in the log stays out of the read
            const uint t0 = 1500000000;
            // Seventy records, with timestamps t0 to t0+69 and rotor values 100 to 169.
            List<byte[]> records = Enumerable.Range(0, 70).Select(i => Record(t0 + (uint)i, (ushort)(100 + i))).ToList();
            USBDevice d = OpenApplication();
            try
            {
                foreach (byte[] r in records)
                    Assert.True(d.WriteProcessor(LogReadControl, 48, r));

                // The window is set before the trigger at LogReadControl. A stop of t0+69 includes
                // the last record.
                Assert.True(d.WriteProcessor(LogStart, 4, BitConverter.GetBytes(t0)));
                Assert.True(d.WriteProcessor(LogStop, 4, BitConverter.GetBytes(t0 + 69)));
                Assert.True(d.WriteProcessor(LogIncrement, 4, BitConverter.GetBytes(0u)));
                Assert.True(d.WriteProcessor(LogReadControl, (byte)1));

                // A 48-byte read returns one record, here the first in the window.
                Assert.Equal(records[0], d.ReadProcessor(LogReadControl, 48));

                byte[] block = new byte[0];
                // A 48*64 = 3072-byte read returns the next 64 records (1 to 64) concatenated, and
                // replaces block through ref.
                Assert.True(d.ReadProcessor(LogReadControl, 48 * 64, ref block));
                Assert.Equal(records.Skip(1).Take(64).SelectMany(r => r).ToArray(), block);

                Assert.True(d.ReadProcessor(LogReadControl, 48 * 64, ref block));
                // Only records 65 to 69 remain, so the block read returns 5*48 = 240 bytes rather
                // than a full 3072.
                Assert.Equal(records.Skip(65).SelectMany(r => r).ToArray(), block);

                // Nothing left to answer: the read fails and the filler comes back, or the number reads' error value
                Assert.Equal(new byte[] { 0x85, 0x85, 0x85, 0x85 }, d.ReadProcessor(LogReadControl, 48));
                // Once the log is exhausted, the block read reports failure instead of returning
                // an empty array.
                Assert.False(d.ReadProcessor(LogReadControl, 48 * 64, ref block));
                Assert.Equal(new byte[] { 0x85, 0x85 }, d.ReadProcessor(0x7000, 2));
                Assert.Equal(0xFFFFFFFFu, d.ReadProcessorUInt32(0x7000));
                Assert.Equal(0xFFFF, d.ReadProcessorUInt16(0x7000));
            }
            finally
            {
                d.CloseDevice();
            }
        }

        [Fact]
        public void Manager_RebootsToBootloaderAndBack_WithRemoveAndAttachEvents()
        {
            List<string> events = new List<string>();
            // The second manager filters on an id pair the bus does not offer, so its device list
            // stays empty. The using statement disposes both managers.
            using (USBManager manager = new USBManager(0xFFFF, 0x0046), other = new USBManager(0x1234, 0x5678))
            {
                // The handlers lock the list because the assertion at the end reads it under the
                // same lock.
                manager.DeviceRemoved += (s, e) => { lock (events) events.Add("removed " + e.SerialNumber); };
                manager.DeviceAttached += (s, e) => { lock (events) events.Add("attached " + e.SerialNumber); };

                USBDevice d = Assert.Single(manager.Devices);
                string serial = d.SerialString;
                Assert.False(string.IsNullOrEmpty(serial));
                // Lookup by serial returns the same instance that is held in Devices.
                Assert.Same(d, manager.FindUSB(serial));
                // A simulated arrival for a device that is already known adds no duplicate and
                // keeps the existing object.
                DeviceNotifier.RaiseVolume(EventType.DeviceArrival);
                Assert.Same(d, Assert.Single(manager.Devices));
                Assert.True(d.Open());
                try
                {
                    // Rebooting into the bootloader changes the PID on the same USBDevice
                    // instance. It also raises a removed and an attached event.
                    Assert.True(manager.RebootUSB(d, true));
                    Assert.Equal(0x0911, d.PID);
                    Assert.Equal(1, d.ReadProcessor(USBRegister.PROCESSOR_BOOTLOADER_MODE));

                    // Bootloader: flash a few bytes, the checksum is their CRC-32 read big-endian
                    byte[] image = Encoding.ASCII.GetBytes("123456789");
                    // 0xC000 equals the PROC start address in the load map theory of
                    // UpdateFileTests.
                    Assert.True(d.WriteProcessor(USBRegister.PROCESSOR, 0xC000u));
                    Assert.True(d.WriteProcessor(USBRegister.FLASH_DATA, image.Length, image));
                    // 0xCBF43926 is the standard CRC-32 check value of the ASCII string
                    // "123456789".
                    Assert.Equal(0xCBF43926u, d.ReadProcessorUInt32(USBRegister.CHECKSUM));

                    Assert.True(manager.RebootUSB(d, false));
                    Assert.Equal(0x0046, d.PID);
                    Assert.Equal(0, d.ReadProcessor(USBRegister.PROCESSOR_BOOTLOADER_MODE));
                    // After the second reboot the same object is attached again in application
                    // mode.
                    Assert.True(d.IsAttached);
                }
                finally
                {
                    // Leave the EMU as the other tests expect it: the application
                    if (d.PID != 0x0046)
                        manager.RebootUSB(d, false);
                }

                // Two reboots give exactly four events in remove/attach order, all carrying the
                // same serial.
                lock (events)
                    Assert.Equal(new[] { "removed " + serial, "attached " + serial, "removed " + serial, "attached " + serial }, events);
                Assert.Empty(other.Devices);
            }
        }
    }
}
