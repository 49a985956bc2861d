// Stands in for LibUsbDotNet.UsbDevice and LibUsbDotNet.IUsbDevice of the LibUsbDotNet library:
// the bus listing, opening and closing a device, and its endpoints.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LibUsbDotNet.Info;
using LibUsbDotNet.Main;

namespace LibUsbDotNet
{
    public interface IUsbDevice
    {
        bool IsOpen { get; }
        bool GetConfiguration(out byte config);
        bool SetConfiguration(byte config);
        bool ClaimInterface(int interfaceID);
        bool ReleaseInterface(int interfaceID);
        bool ResetDevice();
    }

    public abstract class UsbDevice
    {
        private readonly List<UsbEndpointBase> endpoints = new List<UsbEndpointBase>();
        private readonly Queue<byte[]> replies = new Queue<byte[]>();

        protected UsbDevice(UsbRegistry registry)
        {
            UsbRegistryInfo = registry;
            Info = new UsbDeviceInfo(registry);
        }

        public static UsbRegDeviceList AllDevices
        {
            get
            {
                List<UsbRegistry> list = new List<UsbRegistry>();
                int pid, generation;
                if (EmuStandIn.OnBus(out pid, out generation))
                    list.Add(new UsbRegistry(pid, generation));
                return new UsbRegDeviceList(list);
            }
        }

        public static UsbRegDeviceList AllLibUsbDevices => AllDevices;

        public static string LastErrorString { get; internal set; } = "";

        public static UsbDevice OpenUsbDevice(UsbDeviceFinder finder)
        {
            UsbRegistry reg = AllDevices.Find(r => r.Vid == finder.Vid && r.Pid == finder.Pid);
            if (reg == null)
            {
                LastErrorString = "Device not found";
                return null;
            }
            return reg.Device.Open() ? reg.Device : null;
        }

        /// <summary>
        /// Does nothing here, whereas LibUsbDotNet's Exit shuts the library down.
        /// </summary>
        public static void Exit()
        {
        }

        public UsbDeviceInfo Info { get; }
        public UsbRegistry UsbRegistryInfo { get; }
        public bool IsOpen { get; private set; }
        public ReadOnlyCollection<UsbEndpointBase> ActiveEndpoints => endpoints.AsReadOnly();

        // False once the device has left the bus (a re-enumerated device is a new UsbDevice)
        internal bool Attached => EmuStandIn.IsAttached(UsbRegistryInfo.Generation);

        public bool Open()
        {
            if (!Attached)
            {
                LastErrorString = "Device not found";
                return false;
            }
            IsOpen = true;
            return true;
        }

        public bool Close()
        {
            foreach (UsbEndpointBase ep in endpoints)
                ep.Dispose();
            endpoints.Clear();
            ClearReplies();
            IsOpen = false;
            return true;
        }

        /// <summary>
        /// The endpoint ID, buffer size and type are ignored, and every reader shares the device's
        /// one reply queue.
        /// </summary>
        public UsbEndpointReader OpenEndpointReader(ReadEndpointID readEndpointID, int readBufferSize, EndpointType endpointType)
        {
            UsbEndpointReader reader = new UsbEndpointReader(this, new UsbEndpointInfo());
            endpoints.Add(reader);
            return reader;
        }

        public UsbEndpointWriter OpenEndpointWriter(WriteEndpointID writeEndpointID, EndpointType endpointType)
        {
            UsbEndpointWriter writer = new UsbEndpointWriter(this, new UsbEndpointInfo());
            endpoints.Add(writer);
            return writer;
        }

        internal void QueueReply(byte[] reply)
        {
            lock (replies)
                replies.Enqueue(reply);
        }

        internal byte[] TakeReply()
        {
            lock (replies)
                return replies.Count > 0 ? replies.Dequeue() : null;
        }

        internal void ClearReplies()
        {
            lock (replies)
                replies.Clear();
        }
    }
}
