/*
 * Keeps a list of USBDevice wrappers, keyed by serial string, for libusb devices that pass a
 * vendor/product filter, and rebuilds that list on request. A notifier shared by all managers
 * reports hot-plug events: the handler flags devices attached or detached, adds newly seen
 * matching devices, and raises DeviceAttached or DeviceRemoved. RebootUSB uses processor register
 * writes to switch a device into bootloader or application mode, then polls until the device can
 * be reopened.
 */
using System;
using System.Collections.Generic;

using LibUsbDotNet;
using LibUsbDotNet.Info;
using LibUsbDotNet.Main;
using LibUsbDotNet.LibUsb;
using LibUsbDotNet.DeviceNotify;

using Utilities;

namespace USB
{
    /// <summary>
    /// Passed with DeviceAttached and DeviceRemoved; for a removal that carries no device details,
    /// Device is null and SerialNumber is empty.
    /// </summary>
    public class USBEventArgs : EventArgs
    {
        public USBDevice Device { get; set; }
        public EventType Event { get; set; }
        public string SerialNumber { get; set; }
    }

    public class USBManager : IDisposable
    {
        /// <summary>
        /// The filter works as follows: VID and PID both 0 accept every device, PID 0 accepts any
        /// product of vendor VID, and otherwise both must match; for example, VID 0x1234 with PID 0
        /// accepts both 0x1234:0x0001 and 0x1234:0x00FF.
        /// </summary>
        public int VID { get; set; }
        public int PID { get; set; }

        public List<USBDevice> Devices
        {
            get { return devices; }
        }
        private List<USBDevice> devices = new List<USBDevice>();

        public static UsbRegDeviceList AllUSB
        {
            get { return UsbDevice.AllLibUsbDevices; }

        }

        /// <summary>
        /// Created once for the type and shared by every manager; each constructor adds a handler
        /// and only Dispose removes it, so a manager that is never disposed keeps receiving events.
        /// </summary>
        private static IDeviceNotifier UsbDeviceNotifier = DeviceNotifier.OpenDeviceNotifier();

        public USBManager()
        {
            UsbDeviceNotifier.OnDeviceNotify += OnDeviceNotifyEvent;

            this.VID = 0;
            this.PID = 0;
            // The list is new and empty at this point, so InitDevices always runs.
            if (devices.Count == 0) InitDevices();
        }

        /// <summary>
        /// PID keeps its default of 0, so any product of this vendor is accepted.
        /// </summary>
        public USBManager(int vid)
        {
            UsbDeviceNotifier.OnDeviceNotify += OnDeviceNotifyEvent;

            this.VID = vid;
            if (devices.Count == 0) InitDevices();
        }

        public USBManager(int vid, int pid)
        {
            UsbDeviceNotifier.OnDeviceNotify += OnDeviceNotifyEvent;

            this.VID = vid;
            this.PID = pid;
            InitDevices();
        }

        public void CloseAllDevices()
        {
            foreach (USBDevice device in devices)
                device.CloseDevice();
        }

        public USBDevice FindUSB(string serial)
        {
            return devices.Find(x => x.SerialString == serial);
        }

        public bool RebootUSB(USBDevice device, bool bootloader)
        {
            // Prefers the list's own wrapper for this serial and falls back to the caller's object
            // when no wrapper is listed.
            USBDevice d = FindUSB(device.SerialString) ?? device;
            if ( d != device )
                Console.WriteLine("Reboot references aren't equal");

            // Drop the created references
            d.IsClaimed = false;

            // Bootloader mode writes the bootloader mask and application mode writes 0; if either
            // register write fails, the method returns false at once without waiting.
            byte mode = bootloader ? USBRegisterMask.PROCESSOR_BOOTLOADER_MODE_MASK : (byte)0x00;
            // First write the mode we intend to reset into
            if (!d.WriteProcessor(USBRegister.PROCESSOR_BOOTLOADER_MODE, mode ))
                return false;

            // Then request the reset
            mode = USBRegisterMask.PROCESSOR_RESET_MASK;
            if (!d.WriteProcessor(USBRegister.PROCESSOR_RESET, mode ))
                return false;

            // Up to 10 reopen attempts follow a 1 second pause; each attempt first waits 2 s in
            // application mode or 0.1 s in bootloader mode, so giving up takes about 21 s or 2 s
            // respectively.
            byte cntr = 10;
            // Dances with devices, wait for it to reset
            System.Threading.Thread.Sleep(1000);
            while(cntr > 0) {

                if( !bootloader )
                    System.Threading.Thread.Sleep(2000);  // Wait 2 seconds after startup - it takes awhile for the image to initialize
                else
                    System.Threading.Thread.Sleep(100);   // Wait 0.1 seconds after startup - the bootloader comes up quickly

                if (d.ReOpenDevice()) break;
                cntr--;
            }

            // A successful reopen breaks out before the decrement, so cntr reaches 0 only after
            // all 10 attempts have failed.
            if (cntr == 0) return false;

            d.IsAttached = true;
            return true;
        }

        public bool ExistsUSB(string serial)
        {
            return devices.Exists(x => x.SerialString == serial);
        }

        /// <summary>
        /// Closes and releases every listed device, empties the list, then enumerates all libusb
        /// devices again and adds those that pass the VID/PID filter.
        /// </summary>
        protected void InitDevices()
        {
            foreach (USBDevice dev in devices)
            {
                dev.CloseDevice();
                dev.IsClaimed = false;
            }
            devices.Clear();

            foreach (UsbRegistry regDev in AllUSB)
            {
                UsbDevice dev = regDev.Device;
                bool isopen = dev.IsOpen;

                // Add to list if we should
                if ((this.PID == 0 && this.VID == 0) || (this.PID == 0 && regDev.Vid == this.VID) || (regDev.Pid == this.PID && regDev.Vid == this.VID))
                {
                    AddDevice(dev);
                }
            }
        }

        public void RefreshDevices()
        {
            foreach (USBDevice dev in devices)
                dev.CloseDevice();
            devices.Clear();


            foreach (UsbRegistry regDev in AllUSB)
            {
                // The list was just cleared, so this check only skips a serial that was already
                // added earlier in this same enumeration.
                if (devices.Exists(x => x.SerialString == regDev.Device.Info.SerialString)) continue;

                // Add to list if we should
                if ((this.PID == 0 && this.VID == 0) || (this.PID == 0 && regDev.Vid == this.VID) || (regDev.Pid == this.PID && regDev.Vid == this.VID))
                {
                    AddDevice(regDev.Device);
                }
            }

        }


        /// <summary>
        /// A new serial gets a fresh wrapper marked attached and owned by this manager; a serial
        /// that is already listed keeps its existing wrapper, which is marked attached again and
        /// re-owned.
        /// </summary>
        private void AddDevice(UsbDevice dev)
        {
            // If the device is not in the list already, then we can add it...
            if (!devices.Exists(x => x.SerialString == dev.Info.SerialString))
            {
                // For now, default to the processor
                devices.Add(new USBDevice(dev) { IsAttached = true, Manager = this });
            }
            else
            {
                // Device is already in the list, mark as attached
                USBDevice d = this.FindUSB(dev.Info.SerialString);
                d.IsAttached = true;
                d.Manager = this;
            }
        }


        public void Dispose()
        {
            // Detaching from the shared notifier first stops later events from reaching this
            // manager after its list is cleared.
            UsbDeviceNotifier.OnDeviceNotify -= OnDeviceNotifyEvent;
            foreach (USBDevice device in devices)
            {
                device.CloseDevice();
            }
            devices.Clear();
        }

        private void OnDeviceNotifyEvent(object sender, DeviceNotifyEventArgs e)
        {
            USBDevice d;
            // Handling Attached
            USBEventArgs ueargs = new USBEventArgs();
            ueargs.Event = e.EventType;
            if (e.EventType == EventType.DeviceArrival && e.Device != null)
            {
                Console.WriteLine("USB Event - Device Arrival 0x{0:X4} : 0x{1:X4}", e.Device.IdVendor, e.Device.IdProduct);

                // A listed serial reuses its wrapper without checking the filter; an unlisted
                // serial must pass the VID/PID filter and is then wrapped from its serial number
                // alone, without the Manager assignment that AddDevice makes.
                if (devices.Exists(x => x.SerialString == e.Device.SerialNumber))
                {
                    d = devices.Find(x => x.SerialString == e.Device.SerialNumber);
                }
                else if ((this.PID == 0 && this.VID == 0) || (this.PID == 0 && e.Device.IdVendor == this.VID) || (e.Device.IdProduct == this.PID && e.Device.IdVendor == this.VID))
                {
                    // Device is not yet existing in list, create the device
                    d = new USBDevice(e.Device.SerialNumber);
                }
                else  // Device of another vendor/product: not for this manager
                    return;
                // Add or UpdateDevice
                ueargs.Device = d;
                ueargs.SerialNumber = e.Device.SerialNumber;
                d.IsAttached = true;
                if (!devices.Contains(d))
                    devices.Add(d);

                OnDeviceAttached(ueargs);
            }
            else if (e.EventType == EventType.DeviceRemoveComplete)
            {
                Console.WriteLine("USB Event - Remove Complete");
                // Without device details the removal cannot be matched to a wrapper, so the event
                // is raised with an empty serial and no device.
                if (e.Device != null)
                {
                    // Find yields null for an unlisted serial; removed devices stay in the list
                    // and are only flagged as detached.
                    d = devices.Find(x => x.SerialString == e.Device.SerialNumber);
                    // Handling device removal as mapped from the serial number given
                    ueargs.SerialNumber = e.Device.SerialNumber;
                    ueargs.Device = d;
                }
                else
                {
                    d = null;
                    ueargs.SerialNumber = "";
                    ueargs.Device = null;
                }


                if (d != null)
                {
                    d.IsAttached = false;
                }

                OnDeviceRemoved(ueargs);

            }
            else
            {
                Console.WriteLine("Unhandled Device Notify Event");
            }
        }

        public event EventHandler<USBEventArgs> DeviceAttached;
        protected virtual void OnDeviceAttached(USBEventArgs e)
        {
            // Copying the delegate first ensures that a subscriber removed between the null check
            // and the call cannot cause a null invocation.
            EventHandler<USBEventArgs> handler = DeviceAttached;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler<USBEventArgs> DeviceRemoved;
        protected virtual void OnDeviceRemoved(USBEventArgs e)
        {
            EventHandler<USBEventArgs> handler = DeviceRemoved;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
