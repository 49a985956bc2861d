// Stands in for LibUsbDotNet.Main of the LibUsbDotNet library: the device registry and its list,
// the device finder, the error codes and the endpoint enums.
using System;
using System.Collections;
using System.Collections.Generic;
using LibUsbDotNet.LibUsb;

namespace LibUsbDotNet.Main
{
    /// <summary>
    /// Only four codes, unlike LibUsbDotNet's much larger ErrorCode.
    /// </summary>
    public enum ErrorCode { None = 0, IoTimedOut, DeviceNotFound, ObjectDisposed }

    public enum ReadEndpointID : byte { Ep01 = 0x81 }

    public enum WriteEndpointID : byte { Ep02 = 0x02 }

    public enum EndpointType : byte { Bulk = 2 }

    public class UsbDeviceFinder
    {
        public UsbDeviceFinder(int vid, int pid)
        {
            Vid = vid;
            Pid = pid;
        }

        public int Vid { get; }
        public int Pid { get; }
    }

    // One device as it is on the bus at the time of the listing
    public class UsbRegistry
    {
        private UsbDevice device;

        internal UsbRegistry(int pid, int generation)
        {
            Pid = pid;
            Generation = generation;
            // Only three keys, all taken from EmuStandIn, whereas LibUsbDotNet fills this from the
            // system's device properties.
            DeviceProperties = new Dictionary<string, object>
            {
                { "DeviceDesc", EmuStandIn.Product(pid) },
                { "Mfg", EmuStandIn.Manufacturer },
                { "SerialNumber", EmuStandIn.Serial },
            };
        }

        internal int Generation { get; }

        public int Vid => EmuStandIn.VID;
        public int Pid { get; }
        public int Rev => EmuStandIn.Rev;
        public Dictionary<string, object> DeviceProperties { get; }

        public UsbDevice Device => device ?? (device = new LibUsbDevice(this));
    }

    public class UsbRegDeviceList : IEnumerable<UsbRegistry>
    {
        private readonly List<UsbRegistry> list;

        internal UsbRegDeviceList(List<UsbRegistry> list)
        {
            this.list = list;
        }

        public int Count => list.Count;

        public UsbRegistry Find(Predicate<UsbRegistry> match) => list.Find(match);

        public IEnumerator<UsbRegistry> GetEnumerator() => list.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => list.GetEnumerator();
    }
}
