// Stands in for LibUsbDotNet.Info of the LibUsbDotNet library: the device strings and descriptor,
// and the endpoint information.
using LibUsbDotNet.Main;

namespace LibUsbDotNet.Info
{
    public class UsbDeviceInfo
    {
        internal UsbDeviceInfo(UsbRegistry registry)
        {
            // These strings come from EmuStandIn, not from the device's string descriptors as in
            // LibUsbDotNet.
            SerialString = EmuStandIn.Serial;
            ProductString = EmuStandIn.Product(registry.Pid);
            ManufacturerString = EmuStandIn.Manufacturer;
            Descriptor = new UsbDeviceDescriptor(registry.Pid);
        }

        public string SerialString { get; }
        public string ProductString { get; }
        public string ManufacturerString { get; }
        public UsbDeviceDescriptor Descriptor { get; }
    }

    public class UsbDeviceDescriptor
    {
        internal UsbDeviceDescriptor(int pid)
        {
            ProductID = pid;
        }

        public int ProductID { get; }
    }

    public class UsbEndpointInfo
    {
        internal UsbEndpointInfo()
        {
        }
    }
}
