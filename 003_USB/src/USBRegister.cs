/*
 * Names the 16-bit register addresses that ReadProcessor and WriteProcessor place in the frame
 * address field, with VERSION read during Open, plus bit masks for single-byte control and status
 * registers such as block erase, processor reset and bootloader mode.
 */
namespace USB
{
    public static class USBRegister
    {
        public static readonly ushort PROCESSOR = 0x0000;
        public static readonly ushort BLOCK_ERASE = 0x0010;
        public static readonly ushort FLASH_DATA = 0x0020;
        public static readonly ushort PROCESSOR_RESET = 0x0030;
        public static readonly ushort PROCESSOR_BOOTLOADER_MODE = 0x0040;
        public static readonly ushort USB_VOLTAGE = 0x050;
        public static readonly ushort CHECKSUM = 0x0060;
        public static readonly ushort VERSION = 0x100;
    }

    public static class USBRegisterMask
    {
        public static uint PROCESSOR_ADDR_DEFAULT = 0x000000;
        public static byte BLOCK_ERASE_ERASE_MASK = 0x01;
        public static byte BLOCK_ERASE_STATUS_MASK = 0x02;

        public static byte PROCESSOR_RESET_MASK = 0x01;
        public static byte PROCESSOR_BOOTLOADER_MODE_MASK = 0x01;
        public static byte PROCESSOR_BOOTLOADER_STATE_MASK = 0x02;
    }

}
