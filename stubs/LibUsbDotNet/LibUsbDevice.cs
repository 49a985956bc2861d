// Stands in for LibUsbDotNet.LibUsb.LibUsbDevice of the LibUsbDotNet library: the device class behind
// UsbDevice that takes the IUsbDevice calls (configuration 1, interface 0).
using LibUsbDotNet.Main;

namespace LibUsbDotNet.LibUsb
{
    public class LibUsbDevice : UsbDevice, IUsbDevice
    {
        private byte configuration;

        internal LibUsbDevice(UsbRegistry registry) : base(registry)
        {
        }

        public bool GetConfiguration(out byte config)
        {
            config = configuration;
            return IsOpen;
        }

        public bool SetConfiguration(byte config)
        {
            if (!IsOpen || config != 1)
                return false;
            configuration = config;
            return true;
        }

        public bool ClaimInterface(int interfaceID) => IsOpen && interfaceID == 0;

        public bool ReleaseInterface(int interfaceID) => interfaceID == 0;

        // A port reset leaves the firmware running: nothing changes that the callers can see
        public bool ResetDevice() => IsOpen && Attached;
    }
}

namespace LibUsbDotNet.WinUsb
{
    // Stands in for LibUsbDotNet.WinUsb.WinUsbDevice: a device behind the WinUSB driver, which takes no
    // whole-device (IUsbDevice) calls
    public class WinUsbDevice : UsbDevice
    {
        public WinUsbDevice(UsbRegistry registry) : base(registry)
        {
        }
    }
}
