using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using R22R44_EMU;
using USB;
using Xunit;

namespace R22R44EMU.Tests
{
    // The technician tab: EMU clock, set date and time, mechanic reset, set EMU ID, RTC internal calibration
    public class TechnicianTests
    {
        /// <summary>
        /// Reads the EMU clock the way the form does, through its private GetPreciseTime.
        /// </summary>
        static DateTime EmuClock(Form1 form) => (DateTime)form.Call("GetPreciseTime");

        [Fact]
        public void ClockShowsTheEmuTimeAndSetDateTimeWritesThePcClock()
        {
            Form1 form = Rig.Start();
            try
            {
                form.Show("tabTechnician");
                foreach (bool precise in new[] { true, false })
                {
                    // Both clock-writing paths are run, the precise one and the other; each pass
                    // first puts the EMU clock one hour behind UTC again.
                    form.Set("bFF_SetPreciseTime", precise);
                    Form1.registerAPI.SetPreciseDateTime(DateTime.UtcNow.AddHours(-1));
                    // One timer tick refreshes the shown EMU time and its difference from the PC
                    // clock.
                    form.Call("TmrTechnician_Tick", null, EventArgs.Empty);
                    // The time sits at characters 27 to 45 of the label, and the difference in
                    // seconds follows the first 12 characters of lblTechDiff. It should be about
                    // -3600 for the hour behind, with a couple of seconds allowed for the read and
                    // the tick.
                    DateTime shown = DateTime.ParseExact(form.Text("lblEMUDateTimeValue").Substring(27, 19), "dd-MM-yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                    Assert.InRange((DateTime.UtcNow.AddHours(-1) - shown).TotalSeconds, -1, 2);
                    Assert.InRange(double.Parse(form.Text("lblTechDiff").Substring(12), CultureInfo.InvariantCulture), -3602, -3598);

                    // Set date and time writes the PC's UTC time, so the EMU clock is then within
                    // a second of it.
                    form.Press("btnSetEmuDateTime");
                    Assert.InRange((EmuClock(form) - DateTime.UtcNow).TotalSeconds, -1, 1);
                }
            }
            finally
            {
                Rig.Stop(form);
            }
        }

        [Fact]
        public void MechanicResetSetsTheResetDateAndClearsTheExceedanceFlags()
        {
            USBDevice emu = Rig.Device();
            // The flags are written before the form starts so that it reads 0x05 on connecting.
            // This device stays open through the test and is closed after the form.
            emu.WriteProcessor(MD46Register.Exceedances, (byte)0x05);
            Form1 form = Rig.Start();
            try
            {
                Assert.Equal(0x05, form.Data().ExceedanceFlags);
                form.Show("tabTechnician");
                // The reset asks for confirmation once. OK lets it clear the register and stamp
                // the reset time from the EMU clock, which the next lines check to within two
                // seconds.
                Assert.Equal("Mechanic Reset|", Rig.Answer(DialogResult.OK, () => form.Press("btnMechanicsReset")));
                Assert.Equal(0, emu.ReadProcessor(MD46Register.Exceedances));
                Assert.InRange((EmuClock(form) - form.Data().LastMechanicReset).TotalSeconds, 0, 2);
                form.Show("tabSummaryReport");
                Assert.Contains(form.Data().LastMechanicReset.ToString("dd-MM-yyyy HH:mm:ss"), form.Text("lblLastReset"));
                Assert.Equal(0, form.Data().ExceedanceFlags);
            }
            finally
            {
                Rig.Stop(form);
                emu.CloseDevice();
            }
        }

        [Fact]
        public void SetEmuIdWritesTypeSerialAndLimitsAndTheSummaryShowsTheAircraft()
        {
            Action restore = Rig.Keep();
            Form1 form = Rig.Start();
            try
            {
                form.Show("tabTechnician");
                // Type index 10 with serial 5678 must end up as the identifier "N 5678 ", padded
                // with NULs to 20 bytes, together with rotor and engine limits 76 and 637.
                form.Get<ComboBox>("cboAircraftType").SelectedIndex = 10;
                form.Get<TextBox>("txtTechAircraftSerial").Text = "5678";
                Assert.Equal("Setting EMU ID|", Rig.Answer(DialogResult.OK, () => form.Press("btnSetEMUID")));

                USBDevice emu = Rig.Device();
                Assert.Equal("N 5678 ", Encoding.ASCII.GetString(emu.ReadProcessor(MD46Register.Identifier, 20)).TrimEnd('\0'));
                Assert.Equal(76f, BitConverter.ToSingle(emu.ReadProcessor(MD46Register.LimitRotorRPM, 4), 0));
                Assert.Equal(637f, BitConverter.ToSingle(emu.ReadProcessor(MD46Register.LimitEngineRPM, 4), 0));
                emu.CloseDevice();
                // The form shows the new ID, and the summary shows the aircraft, without a fresh
                // read.
                Assert.Equal("Current EMU ID: \"N 5678 \"", form.Text("lblMechEMUID"));
                form.Show("tabSummaryReport");
                Assert.Equal("Aircraft Type: R44 Raven I / Clipper I - C143", form.Text("lblACType"));
                Assert.Equal("Aircraft Serial Number: 5678", form.Text("lblACSerial"));
            }
            finally
            {
                Rig.Stop(form);
                restore();
            }
        }

        [Fact]
        public void SetEmuIdStaysDisabledWithoutAnAircraftTypeOrSerial()
        {
            Action restore = Rig.Keep();
            Form1 form = Rig.Start();
            try
            {
                form.Show("tabTechnician");
                ComboBox type = form.Get<ComboBox>("cboAircraftType");
                TextBox serial = form.Get<TextBox>("txtTechAircraftSerial");
                type.SelectedIndex = 2;
                // A serial of spaces counts as missing, so the button is disabled and pressing it
                // opens no dialog.
                serial.Text = "  ";
                Assert.False(form.Get<Button>("btnSetEMUID").Enabled);
                Assert.Equal("", Rig.Answer(DialogResult.OK, () => form.Press("btnSetEMUID")));
                serial.Text = "5678";
                Assert.True(form.Get<Button>("btnSetEMUID").Enabled);
                // Index 0 counts as no aircraft type, even with a serial present.
                type.SelectedIndex = 0;
                Assert.False(form.Get<Button>("btnSetEMUID").Enabled);
            }
            finally
            {
                Rig.Stop(form);
                restore();
            }
        }

        [Fact]
        public void AfterReadingDataTheTechnicianTabShowsOnlyItsOwnPage()
        {
            Form1 form = Rig.Start();
            try
            {
                form.Menu("mnuReadAllData");                 // the history pages are built and shown
                form.Show("tabTechnician");
                TabControl tabs = form.Get<TabControl>("tabControl1");
                // Only pages whose Visible is true are listed; the history pages built by the read
                // must not show alongside the technician page.
                Assert.Equal(new[] { "tabTechnician" }, tabs.TabPages.Cast<TabPage>().Where(p => p.Visible).Select(p => p.Name));
            }
            finally
            {
                Rig.Stop(form);
            }
        }

        [Fact]
        public void RtcInternalCalibrationWalksThroughItsStatusToCompleted()
        {
            Form1 form = Rig.Start();
            try
            {
                form.Show("tabTechnician");
                // Starting calibration disables the button until the last step.
                form.Press("btnCalibrateRTC");
                Assert.False(form.Get<Button>("btnCalibrateRTC").Enabled);
                string steps = "";
                // Each tick advances one step; the text before the first period names the step,
                // and five ticks reach Completed.
                for (int i = 0; i < 5; i++)
                {
                    form.Call("TmrTechnician_Tick", null, EventArgs.Empty);
                    steps += form.Text("txtCalibrationProgress").Split('.')[0] + "|";
                }
                Assert.Equal("Starting RTC Internal Calibration|Waiting for CIC to count down to 0|Measuring RTC drift over 10 seconds|Calculating correction factors|Completed|", steps);
                Assert.True(form.Get<Button>("btnCalibrateRTC").Enabled);
                // Once calibration completes, the technician timer runs at a 250 ms interval.
                Assert.Equal(250, form.Get<Timer>("tmrTechnician").Interval);
            }
            finally
            {
                Rig.Stop(form);
            }
        }
    }
}
