// Stands in for LibUsbDotNet.DeviceNotify and LibUsbDotNet.DeviceNotify.Info of the LibUsbDotNet
// library: the arrival and removal notifications of the bus.
using System;
using LibUsbDotNet.DeviceNotify.Info;

namespace LibUsbDotNet.DeviceNotify
{
    public enum EventType { DeviceArrival, DeviceRemoveComplete }

    public class DeviceNotifyEventArgs : EventArgs
    {
        internal DeviceNotifyEventArgs(EventType type, IUsbDeviceNotifyInfo device)
        {
            EventType = type;
            Device = device;
        }

        public EventType EventType { get; }
        public IUsbDeviceNotifyInfo Device { get; }
    }

    public interface IDeviceNotifier
    {
        event EventHandler<DeviceNotifyEventArgs> OnDeviceNotify;
    }

    public static class DeviceNotifier
    {
        private static readonly Notifier notifier = new Notifier();

        /// <summary>
        /// In this stub every call returns the same shared notifier, whereas LibUsbDotNet creates a
        /// new platform notifier on each call.
        /// </summary>
        public static IDeviceNotifier OpenDeviceNotifier() => notifier;

        internal static void Raise(EventType type, int pid)
        {
            notifier.Raise(new DeviceNotifyEventArgs(type, new UsbDeviceNotifyInfo(EmuStandIn.Serial, EmuStandIn.VID, pid)));
        }

        // A volume (a drive, not a USB device) mounted or removed: the notification carries no device
        public static void RaiseVolume(EventType type) => notifier.Raise(new DeviceNotifyEventArgs(type, null));

        private class Notifier : IDeviceNotifier
        {
            public event EventHandler<DeviceNotifyEventArgs> OnDeviceNotify;

            internal void Raise(DeviceNotifyEventArgs e) => OnDeviceNotify?.Invoke(this, e);
        }
    }
}

namespace LibUsbDotNet.DeviceNotify.Info
{
    public interface IUsbDeviceNotifyInfo
    {
        string SerialNumber { get; }
        int IdVendor { get; }
        int IdProduct { get; }
    }

    internal class UsbDeviceNotifyInfo : IUsbDeviceNotifyInfo
    {
        internal UsbDeviceNotifyInfo(string serial, int vid, int pid)
        {
            SerialNumber = serial;
            IdVendor = vid;
            IdProduct = pid;
        }

        public string SerialNumber { get; }
        public int IdVendor { get; }
        public int IdProduct { get; }
    }
}
