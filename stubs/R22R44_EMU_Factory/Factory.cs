// Stand-in for R22R44_EMU_Factory.Factory, the class of the maker's factory library (Factory.dll /
// R22R44_EMU_Factory.dll) that Form1_Load loads when it is in the Windows folder. Only the members that
// the factory tab calls, written from those callers, through the project's USB library.
using System;
using System.Threading;
using System.Windows.Forms;
using LibUsbDotNet;
using R22R44_EMU;
using USB;

namespace R22R44_EMU_Factory
{
    public class Factory
    {
        const int CHUNK = 128;      // the most bytes one register write carries (USBDevice.WRITE_BUFFER_SIZE)

        // Appends one 48-byte record to the EMU log
        public void LogWrite(USBDevice device, byte[] record)
        {
            device.WriteProcessor(MD46Register.LogReadControl, record.Length, record);
        }

        public void LogFlushPerm(USBDevice device)
        {
            device.WriteProcessor(MD46Register.LogControl, (byte)0x02);
        }

        public void ResetID(USBDevice device)
        {
            device.WriteProcessor(MD46Register.Identifier, 20, new byte[20]);
        }

        public void ResetBootMode(USBDevice device)
        {
            device.WriteProcessor(USBRegister.PROCESSOR_BOOTLOADER_MODE, (byte)0);
        }

        // Flashes each image of an MCIA update file on the EMU's bootloader, then boots the application again
        public bool UpdateFirmware(string fileName, ToolStripProgressBar progress)
        {
            USBUpdateFile file = new USBUpdateFile(fileName);
            UsbDevice usb = UsbDevice.OpenUsbDevice(Form1.UsbFinderBtlr);
            if (!file.IsValid || file.Images.Count == 0 || usb == null)
                return false;
            USBDevice boot = new USBDevice(usb);
            if (!boot.Open())
                return false;
            int total = 0, done = 0;
            foreach (USBImage image in file.Images)
                total += image.Payload.Length;
            progress.Maximum = 100;     // the form's other uses of its progress bar count in percent
            bool ok = true;
            foreach (USBImage image in file.Images)
            {
                boot.WriteProcessor(USBRegister.PROCESSOR, image.LoadMap.StartAddress);
                for (int i = 0; i < image.Payload.Length; i += CHUNK)
                {
                    byte[] chunk = new byte[Math.Min(CHUNK, image.Payload.Length - i)];
                    Array.Copy(image.Payload, i, chunk, 0, chunk.Length);
                    ok &= boot.WriteProcessor(USBRegister.FLASH_DATA, chunk.Length, chunk);
                    done += chunk.Length;
                    progress.Value = done * 100 / total;
                    Application.DoEvents();
                }
                ok &= boot.ReadProcessorUInt32(USBRegister.CHECKSUM) == image.CRC;
            }
            boot.WriteProcessor(USBRegister.PROCESSOR_BOOTLOADER_MODE, (byte)0);
            boot.WriteProcessor(USBRegister.PROCESSOR_RESET, (byte)1);
            boot.CloseDevice();
            for (int i = 0; i < 50 && UsbDevice.OpenUsbDevice(Form1.UsbFinderAppl) == null; i++)
                Thread.Sleep(100);
            return ok;
        }
    }
}
