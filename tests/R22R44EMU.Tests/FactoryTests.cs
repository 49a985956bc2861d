/*
 * Drives the factory and factory 2 tabs of Form1 against the device. The tests check what the form
 * shows and also what it wrote to processor registers, read back through a separate USBDevice
 * handle. Tests that change the device take a restore action from Rig.Keep first. They call it
 * last in their finally block, after stopping the form and closing their own handle. Dialogs are
 * answered through Rig.Answer, whose returned string lists each caption followed by '|'. The
 * factory 2 tests cover one-off sensor reads, recording driven by the form's multimedia timer, and
 * one stored record per timer tick.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using HighPrecisionTimer;
using R22R44_EMU;
using USB;
using Xunit;

namespace R22R44EMU.Tests
{
    // The factory tab (gated: the tests set the Factory stand-in and tech support themselves)
    public class FactoryTests
    {
        /// <summary>
        /// Reads a four-byte limit register and decodes it as a float with BitConverter, in the
        /// machine's byte order.
        /// </summary>
        static float Limit(USBDevice emu, ushort reg) => BitConverter.ToSingle(emu.ReadProcessor(reg, 4), 0);

        /// <summary>
        /// Reads the 20-byte identifier register as ASCII and strips trailing NUL padding, so an
        /// identifier of all zero bytes comes back as an empty string.
        /// </summary>
        static string Id(USBDevice emu) => Encoding.ASCII.GetString(emu.ReadProcessor(MD46Register.Identifier, 20)).TrimEnd('\0');

        [Fact]
        public void RtcCalibrationStartsFinishesAndUpdates()
        {
            Action restore = Rig.Keep();
            Form1 form = Rig.StartFactory();
            USBDevice emu = Rig.Device();
            try
            {
                form.Show("tabFactory");
                emu.WriteProcessor(MD46Register.RTC_TCR, 4, new byte[4]);     // calibration written a moment ago:
                emu.ReadProcessor(MD46Register.RTC_TCR, 4);                   // its CIC count is still running
                // The precise time is put five minutes behind UTC, so starting calibration has a
                // time difference to report; the checks that follow find the clock set back to
                // within a second of UTC.
                Form1.registerAPI.SetPreciseDateTime(DateTime.UtcNow.AddMinutes(-5));
                form.Press("btnRTCStartCallibrate");
                Assert.StartsWith("Time Diff at start of calibration:", form.Text("lblStatus"));
                Assert.Equal(0, emu.ReadProcessor(MD46Register.RTC_TCR, 4)[3]);        // the CIC count has run out
                // GetRTCCalibration returns when calibration began, so it must lie within the last
                // second.
                DateTime start = (DateTime)form.Call("GetRTCCalibration");
                Assert.InRange((DateTime.UtcNow - start).TotalSeconds, 0, 1);
                Assert.InRange(((DateTime)form.Call("GetPreciseTime") - DateTime.UtcNow).TotalSeconds, -1, 1);

                // Finishing shows the optimal CIR and TCR both in the search text and in the two
                // boxes; parsing them as byte and sbyte also checks that they are in range.
                form.Press("btnRTCFinishCalibration");
                string cir = form.Text("txtNewCIR"), tcr = form.Text("txtNewTCR");
                Assert.Contains("Optimal CIR: " + byte.Parse(cir) + " TCR: " + sbyte.Parse(tcr), form.Text("txtCalibSearch"));

                // CIR 12 and TCR -5 land in the register's first two bytes, TCR first: -5 as a
                // signed byte is 0xFB, then 12.
                form.Get<TextBox>("txtNewCIR").Text = "12";
                form.Get<TextBox>("txtNewTCR").Text = "-5";
                form.Press("btnUpdateRTCCalibration");
                byte[] reg = emu.ReadProcessor(MD46Register.RTC_TCR, 4);
                Assert.Equal(new byte[] { 0xFB, 12 }, reg.Take(2));
                // Updating stores a new calibration time, which cannot be earlier than the start
                // read above.
                Assert.True((DateTime)form.Call("GetRTCCalibration") >= start);

                form.Menu("mnuReadAllData");                                   // the progress bar counts in percent again
                // A full read after calibration must still bring in both flights of
                // Rig.FlightRecords records each.
                Assert.Equal(Rig.FlightRecords * 2, form.Data().RawRecordCount);
            }
            finally
            {
                Rig.Stop(form);
                emu.CloseDevice();
                restore();
            }
        }

        [Fact]
        public void RtcCalibrationUpdateRefusesAValueThatIsNotANumber()
        {
            Action restore = Rig.Keep();
            Form1 form = Rig.StartFactory();
            USBDevice emu = Rig.Device();
            try
            {
                form.Show("tabFactory");
                // The register starts as 3, 4. Each invalid entry must leave those bytes untouched
                // and name the bad field in the status: "x" is not a CIR number, and "-5.5" is not
                // an integer TCR.
                emu.WriteProcessor(MD46Register.RTC_TCR, 4, new byte[] { 3, 4, 0, 0 });
                foreach (var c in new[] { new[] { "x", "1", "CIR" }, new[] { "1", "-5.5", "TCR" } })
                {
                    form.Get<TextBox>("txtNewCIR").Text = c[0];
                    form.Get<TextBox>("txtNewTCR").Text = c[1];
                    form.Press("btnUpdateRTCCalibration");
                    Assert.Equal("Invalid value for new " + c[2] + "!", form.Text("lblStatus"));
                    Assert.Equal(new byte[] { 3, 4 }, emu.ReadProcessor(MD46Register.RTC_TCR, 4).Take(2));
                }
            }
            finally
            {
                Rig.Stop(form);
                emu.CloseDevice();
                restore();
            }
        }

        [Fact]
        public void SetEmuIdAndSetLimitsWriteTheDeviceAndTheLabelsShowIt()
        {
            Action restore = Rig.Keep();
            Form1 form = Rig.StartFactory();
            USBDevice emu = Rig.Device();
            try
            {
                form.Show("tabFactory");
                // Index 10 is an aircraft type with code letter N. Setting the ID writes the
                // identifier "N 1234 ", letter, space, serial and space, and writes that type's
                // limits, which the labels then show.
                form.Get<ComboBox>("cboFacAircraftType").SelectedIndex = 10;
                form.Get<TextBox>("txtFacAircraftSerial").Text = "1234";
                Assert.Equal("EMU ID Updated|", Rig.Answer(DialogResult.OK, () => form.Press("btnFacSetEMUID")));
                Assert.Equal("N 1234 ", Id(emu));
                Assert.Equal("Current EMU ID: \"N 1234 \"", form.Text("lblFacCurrentEMUID"));
                Assert.Equal("Rotor Frequency Limit: 76", form.Text("lblFacCurRotorLimit"));
                Assert.Equal("Engine Frequency Limit: 637", form.Text("lblFacCurEngLimit"));
                // The CHT limit is checked in the device register and the oil temperature limit in
                // its label, so both the written value and the shown one are covered.
                Assert.Equal(266.67f, Limit(emu, MD46Register.LimitCHT));
                Assert.Equal("Oil Temperature Limit: 122.22", form.Text("lblFacCurOTlimit"));

                // Choosing index 5 updates the pending engine limit label at once, before anything
                // is written. Set Limits then writes that type's rotor and engine limits and
                // leaves the identifier unchanged.
                form.Get<ComboBox>("cboFacAircraftType").SelectedIndex = 5;
                Assert.Equal("Engine Frequency Limit: 95.2", form.Text("lblFacEngineLimit"));
                form.Press("btnFacSetLimits");
                Assert.Equal(81.3f, Limit(emu, MD46Register.LimitRotorRPM));
                Assert.Equal(95.2f, Limit(emu, MD46Register.LimitEngineRPM));
                Assert.Equal("N 1234 ", Id(emu));
            }
            finally
            {
                Rig.Stop(form);
                emu.CloseDevice();
                restore();
            }
        }

        [Fact]
        public void ClearEmuIdAndResetBootModeWriteTheDevice()
        {
            Action restore = Rig.Keep();
            Rig.WriteIdentifier("B 4321 ");
            Form1 form = Rig.StartFactory();
            USBDevice emu = Rig.Device();
            try
            {
                form.Show("tabFactory");
                // Clearing writes 20 zero bytes, so the label shows an empty ID and the type combo
                // falls back to index 0.
                form.Press("btnClearEMUID");
                Assert.Equal(new byte[20], emu.ReadProcessor(MD46Register.Identifier, 20));
                Assert.Equal("Current EMU ID: \"\"", form.Text("lblFacCurrentEMUID"));
                Assert.Equal(0, form.Get<ComboBox>("cboFacAircraftType").SelectedIndex);

                // Bootloader mode is set by hand first, so the reset button has a 1 to clear; it
                // shows one dialog and writes 0.
                emu.WriteProcessor(USBRegister.PROCESSOR_BOOTLOADER_MODE, (byte)1);
                Assert.Equal("EMU Boot Mode|", Rig.Answer(DialogResult.OK, () => form.Press("btnFacResetBootMode")));
                Assert.Equal(0, emu.ReadProcessor(USBRegister.PROCESSOR_BOOTLOADER_MODE));
            }
            finally
            {
                Rig.Stop(form);
                emu.CloseDevice();
                restore();
            }
        }

        [Fact]
        public void ClearEmuDataLeavesNoRecordsAndNoHours()
        {
            Action restore = Rig.Keep();
            USBDevice emu = Rig.Device();
            // A non-zero flight time is written before the form starts, so clearing has hours to
            // remove.
            emu.WriteProcessor(MD46Register.FlightTime, 4, BitConverter.GetBytes(7200u));
            Form1 form = Rig.StartFactory();
            try
            {
                Assert.Equal(Rig.FlightRecords * 2u, form.Data().RecordCount);
                form.Show("tabFactory");
                // A confirmation and a result dialog follow. Then the device's entry count and
                // flight time, and the form's record count and hours, are all zero. The form keeps
                // its device.
                Assert.Equal("Clear EMU Data|Cleared Data Log|", Rig.Answer(DialogResult.OK, () => form.Press("btnClearEMUData")));
                Assert.Equal(0u, BitConverter.ToUInt32(emu.ReadProcessor(MD46Register.LogEntryCount, 4), 0));
                Assert.Equal(0u, BitConverter.ToUInt32(emu.ReadProcessor(MD46Register.FlightTime, 4), 0));
                Assert.Equal(0u, form.Data().RecordCount);
                Assert.Equal(0u, form.Data().RecordHours);
                Assert.NotNull(form.Get<USBDevice>("usbdevice"));
            }
            finally
            {
                Rig.Stop(form);
                emu.CloseDevice();
                restore();
            }
        }

        [Fact]
        public void CloneEmuWritesTheRecordsAndHoursOfASavedFile()
        {
            Action restore = Rig.Keep();
            // A unique name in the temp folder; the finally deletes it.
            string file = Path.Combine(Path.GetTempPath(), "clone-" + Guid.NewGuid().ToString("N") + ".emu");
            USBDevice emu = Rig.Device();
            Rig.WriteIdentifier("B 4321 ");
            emu.WriteProcessor(MD46Register.FlightTime, 4, BitConverter.GetBytes(5400u));
            Form1 form = Rig.StartFactory();
            try
            {
                // The full data is saved while the identifier is "B 4321 " and the flight time
                // 5400. Then the identifier is emptied, LogControl gets 0x01 and the flight time
                // is zeroed, so the clone has to write all three back.
                form.Menu("mnuReadAllData");
                form.Call("SaveEmuDataFile", file);
                Rig.WriteIdentifier("");
                emu.WriteProcessor(MD46Register.LogControl, (byte)0x01);
                emu.WriteProcessor(MD46Register.FlightTime, 4, new byte[4]);

                form.Show("tabFactory");
                form.Get<OpenFileDialog>("openFileDialog1").FileName = file;
                Assert.Equal("Load EMU Data File|", Rig.Answer(DialogResult.OK, () => form.Press("btnCloneEMU")));
                // The clone brings back the seed's entry count, flight time, identifier and rotor
                // limit; a fresh full read then returns the seed's bytes unchanged.
                Assert.Equal((uint)Rig.Seed.Length / 48, BitConverter.ToUInt32(emu.ReadProcessor(MD46Register.LogEntryCount, 4), 0));
                Assert.Equal(5400u, BitConverter.ToUInt32(emu.ReadProcessor(MD46Register.FlightTime, 4), 0));
                Assert.Equal("B 4321 ", Id(emu));
                Assert.Equal(81.3f, Limit(emu, MD46Register.LimitRotorRPM));

                form.Menu("mnuReadAllData");
                Assert.Equal(Rig.Seed, form.Data().RawLogData);

                // a file that is not EMU data clones nothing, not the data loaded before it either
                File.WriteAllText(file, "not EMU data");
                emu.WriteProcessor(MD46Register.LogControl, (byte)0x01);
                form.Show("tabFactory");
                // A text file fails after the confirmation with two error dialogs, and the entry
                // count stays zero.
                Assert.Equal("Load EMU Data File|Unable to Load File|Error Loading File!|", Rig.Answer(DialogResult.OK, () => form.Press("btnCloneEMU")));
                Assert.Equal(0u, BitConverter.ToUInt32(emu.ReadProcessor(MD46Register.LogEntryCount, 4), 0));
            }
            finally
            {
                Rig.Stop(form);
                emu.CloseDevice();
                File.Delete(file);
                restore();
            }
        }

        [Fact]
        public void UpdateFirmwareFlashesAnMciaFileAndConnectsAgain()
        {
            string dir = Path.Combine(Path.GetTempPath(), "fw-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // 1000 bytes from Random seeded with 7, so every run builds the same image.
            byte[] app = new byte[1000];
            new Random(7).NextBytes(app);
            File.WriteAllBytes(Path.Combine(dir, "app.bin"), app);
            // The update file holds one image made from app.bin and tagged PROC; Save writes it as
            // emu.mcia in the same folder.
            USBUpdateFile mcia = new USBUpdateFile(Path.Combine(dir, "emu.mcia"));
            mcia.AddImage(Path.Combine(dir, "app.bin"), "PROC");
            mcia.Save();
            Form1 form = Rig.StartFactory();
            try
            {
                form.Show("tabFactory");
                form.Get<TextBox>("txtFacFirmwareFile").Text = mcia.FilePath;
                Assert.Equal("Update Firmware|", Rig.Answer(DialogResult.OK, () => form.Press("btnFacUpdateFirmware")));
                Assert.Equal("Connected to EMU", form.Text("lblStatus"));     // after "Update Sucessful"
                // After flashing, the form holds a device with product ID 0x0046 that is out of
                // bootloader mode.
                USBDevice emu = form.Get<USBDevice>("usbdevice");
                Assert.Equal(0x0046, emu.PID);
                Assert.Equal(0, emu.ReadProcessor(USBRegister.PROCESSOR_BOOTLOADER_MODE));
            }
            finally
            {
                Rig.Stop(form);
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void UpdateFirmwareRefusesAMissingFileAndOneThatIsNotMcia()
        {
            // The file is named but not created, so the first press takes the missing-file path.
            string file = Path.Combine(Path.GetTempPath(), "fw-" + Guid.NewGuid().ToString("N") + ".bin");
            Form1 form = Rig.StartFactory();
            try
            {
                form.Show("tabFactory");
                USBDevice connected = form.Get<USBDevice>("usbdevice");
                form.Get<TextBox>("txtFacFirmwareFile").Text = file;
                Assert.Equal("Filename Error|", Rig.Answer(DialogResult.OK, () => form.Press("btnFacUpdateFirmware")));
                // Then the file exists, but its content is not an update file, which gives a
                // different error caption.
                File.WriteAllBytes(file, Encoding.ASCII.GetBytes("M215 not an EMU firmware file"));
                Assert.Equal("Invalid Firmware File Error|", Rig.Answer(DialogResult.OK, () => form.Press("btnFacUpdateFirmware")));
                // Neither refusal replaces the connected device or puts it into bootloader mode.
                Assert.Same(connected, form.Get<USBDevice>("usbdevice"));
                Assert.Equal(0, connected.ReadProcessor(USBRegister.PROCESSOR_BOOTLOADER_MODE));
            }
            finally
            {
                Rig.Stop(form);
                File.Delete(file);
            }
        }
    }

    // The factory 2 tab: sensor values read once or recorded at a sample rate
    public class Factory2Tests
    {
        [Fact]
        public void ReadSensorValuesShowsTheValuesAndAppendsARecord()
        {
            Action restore = Rig.Keep();
            Form1 form = Rig.StartFactory();
            try
            {
                form.Show("tabFactory2");
                // Counted before the read, so the check is relative to whatever records the form
                // already holds.
                int before = form.Data().RawRecordCount;
                form.Press("btnReadSensorValues");
                string shown = form.Text("txtConvValues");
                Assert.Contains("Engine HZ: 500.0000", shown);
                Assert.Contains("Rotor HZ:  70.0000", shown);
                Assert.Contains("Cylinder Head Temp (°C):    200.0", shown);
                Assert.Contains("520.00,  521.00", shown);
                Assert.Equal(before + 1, form.Data().RawRecordCount);
                Assert.Equal(before + 1, form.Get<DataGridView>("tblSensorData").RowCount);
                // The Column_IDs enum is found through Form1's assembly and parsed by name to pick
                // the rotor column of the new record.
                Assert.Equal(70f, form.Call("GetRawItem", before, Enum.Parse(typeof(Form1).Assembly.GetType("R22R44_EMU.Column_IDs"), "Rotor_Hz")));

                // Disconnected, a read shows "N / A" instead of values.
                form.Call("DisconnectEMU");
                form.Press("btnReadSensorValues");
                Assert.Equal("N / A", form.Text("txtConvValues"));

                // 1.3.0.15 records the governor voltage (13.5 V in the newest log record) in thousandths
                Rig.Firmware[0] = 0x0f;
                // The newest record is rebuilt three hours after T0. The governor voltage 13.5 is
                // stored at byte 36 as a 16-bit value scaled by 64, that is 864. The whole 48-byte
                // record is written at 0x5100 while the form is disconnected.
                byte[] last = Rig.Record(Rig.T0.AddHours(3), 70f, 500f, 200f, 100f, 400f);
                BitConverter.GetBytes((ushort)(13.5 * 64)).CopyTo(last, 36);
                USBDevice emu = Rig.Device();
                emu.WriteProcessor(0x5100, 48, last);
                emu.CloseDevice();
                form.Call("ConnectEMU");
                form.Press("btnReadSensorValues");
                // This reading is the second appended in this test, so it sits at index before +
                // 1.
                Assert.Equal((short)13500, ((object[])form.Call("GetRawItemArray", before + 1))[15]);
            }
            finally
            {
                // The build byte goes back to 24 (0x18) for the other tests.
                Rig.Firmware[0] = 0x18;
                Rig.Stop(form);
                restore();
            }
        }

        [Fact]
        public void RecordingAddsRecordsAtTheSampleRateUntilStopped()
        {
            Form1 form = Rig.StartFactory();
            try
            {
                form.Show("tabFactory2");
                // Sample rate index 1 sets the timer interval to 66 ms.
                form.Get<ComboBox>("cboSampleRate").SelectedIndex = 1;
                Assert.Equal(66, form.Get<MultimediaTimer>("HPTimer").Interval);
                System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
                form.Press("btnReadSensorValRepeatedly");
                Assert.Equal("Stop Recording", form.Text("btnReadSensorValRepeatedly"));
                // Sleeps in 20 ms steps and pumps the form's messages with DoEvents for about 600
                // ms while recording runs.
                while (watch.ElapsedMilliseconds < 600)
                {
                    Thread.Sleep(20);
                    Application.DoEvents();
                }
                form.Press("btnReadSensorValRepeatedly");
                // At most one record per 66 ms tick: about 600 / 66 = 9 ticks, plus one, bounds
                // the count from above, and at least 3 must have been stored.
                long ticks = watch.ElapsedMilliseconds / 66;
                Assert.Equal("Start Recording", form.Text("btnReadSensorValRepeatedly"));
                // After stopping, 100 ms lets a tick already under way finish; the count must then
                // stay the same for the next 300 ms.
                Thread.Sleep(100);
                int recorded = form.Data().RawRecordCount;
                Assert.InRange(recorded, 3, ticks + 1);
                Thread.Sleep(300);
                Assert.Equal(recorded, form.Data().RawRecordCount);
            }
            finally
            {
                Rig.Stop(form);
            }
        }

        [Fact]
        public void EachTickStoresOneRecordHoweverOftenTheTabIsVisited()
        {
            Form1 form = Rig.StartFactory();
            try
            {
                // The tab is shown three times before one tick is raised, and still exactly one
                // record may be stored.
                form.Show("tabFactory2");
                form.Show("tabFactory");
                form.Show("tabFactory2");
                MultimediaTimer timer = form.Get<MultimediaTimer>("HPTimer");
                // Elapsed is read as a private instance field of MultimediaTimer; invoking that
                // delegate runs every attached handler once.
                EventHandler elapsed = (EventHandler)typeof(MultimediaTimer).GetField("Elapsed", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(timer);
                elapsed(timer, EventArgs.Empty);
                Assert.Equal(1, form.Data().RawRecordCount);
            }
            finally
            {
                Rig.Stop(form);
            }
        }
    }
}
