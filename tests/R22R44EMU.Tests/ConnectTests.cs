/*
 * Exercises the EMU program's Form1 against the device through the shared Rig helper. The tests
 * cover starting and reading the summary, disconnecting and reconnecting from the menu, and
 * starting with only the bootloader present. They also check the feature flags and aircraft types
 * that follow from the firmware version. Each test that starts a form stops it in a finally block.
 * The bootloader test also puts the device back out of bootloader mode, so later tests find it
 * again.
 */
using System.Data;
using System.Threading;
using System.Windows.Forms;
using R22R44_EMU;
using USB;
using Xunit;

namespace R22R44EMU.Tests
{
    // Start, connect, status and summary; the feature flags they rest on
    public class ConnectTests
    {
        [Fact]
        public void StartConnectsAndShowsTheSummary()
        {
            // The identifier is written before Start, so the summary decodes it into the type
            // label and serial number 4321.
            Rig.WriteIdentifier("B 4321 ");
            Form1 form = Rig.Start();
            try
            {
                Assert.Contains("Connected", form.Text("richStatus"));
                Assert.Contains("EMU Firmware Version: 1.3.0.24", form.Text("richStatus"));
                form.Get<TabControl>("tabControl1").SelectedIndex = 1;
                Assert.Equal("EMU Firmware Version: 1.3.0.24", form.Text("lblSWVersion"));
                Assert.Equal("Aircraft Type: R22 Beta / Mariner - C143", form.Text("lblACType"));
                Assert.Equal("Aircraft Serial Number: 4321", form.Text("lblACSerial"));
                Assert.Equal(Rig.T0, form.Data().FirstTimestamp);
                // Records are 48 bytes, so the expected count is the seed's length divided by 48.
                Assert.Equal((uint)Rig.Seed.Length / 48, form.Data().RecordCount);
            }
            finally
            {
                Rig.Stop(form);
            }
        }

        [Fact]
        public void MenuDisconnectsAndConnectsAgain()
        {
            Form1 form = Rig.Start();
            try
            {
                // Disconnect drops the form's device reference to null; Connect makes a new one
                // and enables the second tab again.
                form.Menu("mnuDisconnect");
                Assert.Null(form.Get<USBDevice>("usbdevice"));
                Assert.Equal("Disconnected", form.Text("richStatus"));
                form.Menu("mnuConnect");
                Assert.NotNull(form.Get<USBDevice>("usbdevice"));
                Assert.Contains("Connected", form.Text("richStatus"));
                Assert.True(form.Get<TabControl>("tabControl1").TabPages[1].Enabled);
            }
            finally
            {
                Rig.Stop(form);
            }
        }

        [Fact]
        public void WithOnlyTheBootloaderOnTheBusTheStatusSaysNotConnected()
        {
            USBDevice emu = Rig.Device();
            // Setting bootloader mode and resetting leaves only the bootloader present; the
            // one-second sleep gives the device time to restart.
            emu.WriteProcessor(USBRegister.PROCESSOR_BOOTLOADER_MODE, (byte)1);
            emu.WriteProcessor(USBRegister.PROCESSOR_RESET, (byte)1);
            Thread.Sleep(1000);
            Form1 form = Rig.Start();
            try
            {
                Assert.Contains("NOT Connected", form.Text("richStatus"));
                Assert.False(form.Get<TabControl>("tabControl1").TabPages[1].Enabled);
            }
            finally
            {
                Rig.Stop(form);
                // After the form is stopped, the bootloader is opened through Form1's bootloader
                // finder to clear bootloader mode and reset, restoring the device for the next
                // tests.
                USBDevice boot = new USBDevice(LibUsbDotNet.UsbDevice.OpenUsbDevice(Form1.UsbFinderBtlr));
                boot.Open();
                boot.WriteProcessor(USBRegister.PROCESSOR_BOOTLOADER_MODE, (byte)0);
                boot.WriteProcessor(USBRegister.PROCESSOR_RESET, (byte)1);
                Thread.Sleep(1000);
            }
        }

        [Fact]
        public void FeatureFlagsFollowTheSoftwareVersion()
        {
            Form1 form = new Form1();
            // Calls SetFeatureFlags with a version, then reads nine bFF_ fields in a fixed order,
            // one digit per flag.
            string Flags(long version)
            {
                form.Call("SetFeatureFlags", version);
                string s = "";
                foreach (string f in new[] { "SysVolts", "GovVolts", "GovEnable", "GovSwitch", "MultiRead", "ValidValueFlags", "GetPreciseTime", "SetPreciseTime", "CalRTC" })
                    s += form.Get<bool>("bFF_" + f) ? "1" : "0";
                return s;
            }
            Assert.Equal("000000000", Flags(0x01030007));
            Assert.Equal("100000000", Flags(0x01030008));
            Assert.Equal("100100000", Flags(0x0103000b));
            Assert.Equal("011100000", Flags(0x0103000f));
            Assert.Equal("100110000", Flags(0x01030014));
            Assert.Equal("100111111", Flags(0x01030015));
            form.Dispose();

            // all aircraft types from 1.3.0.24 on: 1.3.0.100 is later, 1.3.0.9 earlier
            try
            {
                foreach (var (build, types) in new[] { (100, 15), (9, 8) })
                {
                    // Rig.Firmware[0] is the build byte: build 100 must give all 15 aircraft types
                    // and build 9 only 8; the finally puts back 0x18, build 24.
                    Rig.Firmware[0] = (byte)build;
                    form = Rig.Start();
                    Assert.Equal(types, form.Get<DataTable>("dtAircraftType").Rows.Count);
                    Rig.Stop(form);
                }
            }
            finally
            {
                Rig.Firmware[0] = 0x18;
            }
        }
    }
}
