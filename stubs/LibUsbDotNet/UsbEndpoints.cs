// Stands in for LibUsbDotNet.UsbEndpointReader and UsbEndpointWriter of the LibUsbDotNet library:
// bulk transfers to and from the EMU stand-in. A write hands one frame to the device; its reply,
// if any, waits for the next read. A read with no reply returns IoTimedOut at once.
using System;
using LibUsbDotNet.Info;
using LibUsbDotNet.Main;

namespace LibUsbDotNet
{
    public abstract class UsbEndpointBase : IDisposable
    {
        internal UsbEndpointBase(UsbDevice device, UsbEndpointInfo info)
        {
            Device = device;
            EndpointInfo = info;
        }

        internal UsbDevice Device { get; }
        public UsbEndpointInfo EndpointInfo { get; }
        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }

    public class UsbEndpointReader : UsbEndpointBase
    {
        internal UsbEndpointReader(UsbDevice device, UsbEndpointInfo info) : base(device, info)
        {
        }

        /// <summary>
        /// The timeout argument is never used, whereas LibUsbDotNet waits up to that many
        /// milliseconds for data.
        /// </summary>
        public ErrorCode Read(byte[] buffer, int timeout, out int transferLength)
        {
            transferLength = 0;
            if (IsDisposed)
                return ErrorCode.ObjectDisposed;
            if (!Device.IsOpen || !Device.Attached)
            {
                UsbDevice.LastErrorString = "Device not found";
                return ErrorCode.DeviceNotFound;
            }
            byte[] reply = Device.TakeReply();
            if (reply == null)
                return ErrorCode.IoTimedOut;
            transferLength = Math.Min(reply.Length, buffer.Length);
            Array.Copy(reply, buffer, transferLength);
            return ErrorCode.None;
        }

        public ErrorCode ReadFlush()
        {
            Device.ClearReplies();
            return ErrorCode.None;
        }
    }

    public class UsbEndpointWriter : UsbEndpointBase
    {
        internal UsbEndpointWriter(UsbDevice device, UsbEndpointInfo info) : base(device, info)
        {
        }

        /// <summary>
        /// The timeout is unused, and the whole buffer counts as written because the frame goes
        /// straight to EmuStandIn.Transfer.
        /// </summary>
        public ErrorCode Write(byte[] buffer, int timeout, out int transferLength)
        {
            transferLength = 0;
            if (IsDisposed)
                return ErrorCode.ObjectDisposed;
            byte[] reply;
            if (!Device.IsOpen || !EmuStandIn.Transfer(Device.UsbRegistryInfo.Generation, buffer, out reply))
            {
                UsbDevice.LastErrorString = "Device not found";
                return ErrorCode.DeviceNotFound;
            }
            if (reply != null)
                Device.QueueReply(reply);
            transferLength = buffer.Length;
            return ErrorCode.None;
        }

        public ErrorCode Flush() => ErrorCode.None;
    }
}
