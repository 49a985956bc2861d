/*
 * Declares the shared pieces of the update code. An implementer's Update takes a path to an update
 * file and reports success as a bool. MicroAddress holds fixed microcontroller addresses, and each
 * UpdateStatus member carries display text in a Description attribute.
 */
using LibUsbDotNet.Main;
using System.ComponentModel;
using LibUsbDotNet;
using System.IO;
using System.Security.Cryptography;
using System.Windows.Forms;
using Utilities;

namespace USB
{
    public interface IUpdateable
    {
        bool Update(string filepath);
    }

    /// <summary>
    /// BOOTLOADER_SIG sits 8 bytes below APP (0xc000 - 8 = 0xbff8), and APP_SIG sits 8 bytes below
    /// MICRO_MEMORY_END (0x20000 - 8 = 0x1fff8).
    /// </summary>
    public enum MicroAddress
    {
        BOOTLOADER = 0x00000000,
        BOOTLOADER_SIG = 0xbff8,
        APP = 0x00c000,
        APP_SIG = 0x01fff8,
        MICRO_MEMORY_END = 0x020000,
        APP_SIG_OFFSET = 0x015ff8
    }

    /// <summary>
    /// Only SUCCESS = 0 and ERROR = 0xffffff are explicit; the rest count up in declaration order
    /// (NO_FILE = 1, READ_ERROR = 2, ...), so inserting or reordering members renumbers every
    /// member after that point.
    /// </summary>
    public enum UpdateStatus
    {
        [Description("Success")]
        SUCCESS = 0,
        [Description("No File")]
        NO_FILE,
        [Description("Read Error")]
        READ_ERROR,
        [Description("Device Not Open")]
        DEVICE_NOT_OPEN,
        [Description("Image Size Error")]
        IMAGE_SIZE_ERROR,
        [Description("FPGA Controller Reset Error")]
        FPGA_CONTROLLER_RESET_ERROR,
        [Description("FPGA JEDEC Read Erorr")]
        FPGA_JEDEC_READ_ERROR,
        [Description("FPGA JEDEC ID Error")]
        FPGA_JEDEC_ID_ERROR,
        [Description("FPGA Write Error")]
        FPGA_WRITE_ERROR,
        [Description("FPGA Signature Error")]
        FPGA_SIGNATURE_ERROR,
        [Description("FPGA CRC Error")]
        FPGA_CRC_ERROR,
        [Description("Processor Read Error")]
        PROC_READ_ERROR,
        [Description("Processor Erase Error")]
        PROC_ERASE_ERROR,
        [Description("Processor Write Error")]
        PROC_WRITE_ERROR,
        [Description("Processor Address Error")]
        PROC_ADDR_ERROR,
        [Description("Processor Size Error")]
        PROC_SIZE_ERROR,
        [Description("Processor Signature Error")]
        PROC_SIG_ERROR,
        [Description("Update Not Started")]
        NOT_STARTED,
        [Description("Update Started")]
        STARTED,
        [Description("Updating FPGA Image 1")]
        STARTED_IMAGE_1,
        [Description("Updating FPGA Image 2")]
        STARTED_IMAGE_2,
        [Description("Restart Error")]
        RESTART_ERROR,
        [Description("Verifying Image")]
        VERIFYING,
        [Description("Finalizing")]
        FINALIZING,
        [Description("Rebooting")]
        REBOOTING,
        [Description("Rebooting to Bootloader")]
        REBOOT_TO_BOOTLOADER,
        [Description("Rebooting to Main App")]
        REBOOT_TO_MAIN_APP,
        [Description("Bootloader Error")]
        BOOTLOADER_ERROR,
        [Description("Complete")]
        COMPLETE,
        [Description("Unknown Error")]
        ERROR = 0xffffff,
    }
}
