/*
 * Integer codes for image kinds; USBImage.Type maps four-character type strings onto them and
 * returns 255 for any unrecognised string.
 */
namespace USB
{
    public class IMAGE_TYPE
    {
        public const int IMAGETYPE_PROC_APP = 0;
        public const int IMAGETYPE_PROC_APP1 = 1;
        public const int IMAGETYPE_PROC_APP2 = 2;
        public const int IMAGETYPE_PROC_BOOT = 3;
        public const int IMAGETYPE_FPGA_MAIN = 4;
        public const int IMAGETYPE_FPGA_BOOT = 5;
        public const int IMAGETYPE_NONE = 255;
    }
}
