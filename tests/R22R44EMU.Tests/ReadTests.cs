using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using R22R44_EMU;
using Xunit;

namespace R22R44EMU.Tests
{
    // Reading the EMU's log, flights, exceedances and the raw table
    public class ReadTests
    {
        /// <summary>
        /// Gets the timestamp that Form1 decodes from record rec of the raw log it holds, through
        /// its private GetTimeStampFromRecord.
        /// </summary>
        static DateTime Stamp(Form1 form, int rec)
        {
            return (DateTime)form.Call("GetTimeStampFromRecord", rec);
        }

        [Fact]
        public void ReadRecentDataBringsOnlyTheRecordsOfTheRange()
        {
            Form1 form = Rig.Start();
            try
            {
                int labelsRight = 0, pickersLeft = 0;
                // The prepare action runs on each open modal dialog at every 50 ms tick, before OK
                // is set, so the range and the layout measures come from the live dialog; the
                // single caption shows that only one tick saw it.
                string captions = Rig.Answer(DialogResult.OK, () => form.Menu("mnuReadRecentData"), dialog =>
                {
                    ((frmReadDateRange)dialog).dtStart = Rig.T0.AddSeconds(30);
                    ((frmReadDateRange)dialog).dtStop = Rig.T0.AddSeconds(59);
                    // Layout check: the rightmost label edge must not pass the leftmost date
                    // picker edge.
                    labelsRight = dialog.Controls.OfType<Label>().Max(l => l.Right);
                    pickersLeft = dialog.Controls.OfType<DateTimePicker>().Min(p => p.Left);
                });
                Assert.Equal("Read Recent Data|", captions);
                Assert.True(labelsRight <= pickersLeft, "the labels cover the date pickers");
                // The range is inclusive at both ends: seconds 30 through 59 of flight 1 are 30
                // records of 48 bytes, which is 1440 bytes.
                Assert.Equal(30, form.Data().RawRecordCount);
                Assert.Equal(30 * 48, form.Data().RawLogData.Length);
                // Record 0 and record 29 carry the first and last second of the range, so nothing
                // outside it was read.
                Assert.Equal(Rig.T0.AddSeconds(30), Stamp(form, 0));
                Assert.Equal(Rig.T0.AddSeconds(59), Stamp(form, 29));
            }
            finally
            {
                Rig.Stop(form);
            }
        }

        [Fact]
        public void ReadAllDataWithSingleAndMultiRecordReads()
        {
            Form1 form = Rig.Start();
            try
            {
                // Both read paths, many records per transfer and one at a time, must give the same
                // result from the same log.
                foreach (bool multiRead in new[] { true, false })
                {
                    form.Set("bFF_MultiRead", multiRead);
                    form.Menu("mnuReadAllData");
                    Form1.EMUData data = form.Data();
                    // 240 records, the seed's 11520 bytes over 48. RawLogData is compared only
                    // over the seed's length, so a longer buffer still passes.
                    Assert.Equal(Rig.Seed.Length / 48, data.RawRecordCount);
                    Assert.Equal(Rig.Seed, data.RawLogData.Take(Rig.Seed.Length));
                    // Reading all data switches the tab control to index 3.
                    Assert.Equal(3, form.Get<TabControl>("tabControl1").SelectedIndex);
                }
            }
            finally
            {
                Rig.Stop(form);
            }
        }

        [Fact]
        public void FlightsSplitOnGapsAndSelectingOneBindsTheChartsAndTable()
        {
            Form1 form = Rig.ReadAll();
            try
            {
                // Ordered by screen position, the newest flight is on top; the two-hour gap in the
                // seed is what splits the log into two flights.
                Label[] labels = form.Get<Panel>("pnlFlights").Controls.OfType<Label>().OrderBy(l => l.Top).ToArray();
                Assert.Equal(2, labels.Length);
                Assert.StartsWith("Flight 2:\n   " + Rig.T0.AddHours(2).ToString("dd-MM-yyyy HH:mm:ss"), labels[0].Text);
                Assert.StartsWith("Flight 1:\n   " + Rig.T0.ToString("dd-MM-yyyy HH:mm:ss"), labels[1].Text);
                // the flight selected by the first read already has its EGT graphs
                Assert.NotEqual(DBNull.Value, ((DataTable)form.Get<Chart>("plotEGTs").DataSource).Rows[0]["EGT1 Smooth"]);

                // Selecting flight 1 frames its label and binds its 120 records. tblFlight's Tag
                // then holds 0, flight 1's first record, just as tblExceed's holds 120 for flight
                // 2 in the next test.
                form.Call("lblFlight_Click", labels[1], EventArgs.Empty);
                Assert.Equal(BorderStyle.FixedSingle, labels[1].BorderStyle);
                Assert.Equal(0, form.Get<DataGridView>("tblFlight").Tag);
                Assert.Equal(Rig.FlightRecords, form.Get<DataGridView>("tblFlight").RowCount);
                foreach (string plot in new[] { "plotEngine", "plotTemps", "plotPressure", "plotEGTs" })
                {
                    DataTable table = (DataTable)form.Get<Chart>(plot).DataSource;
                    Assert.Equal(Rig.T0, table.Rows[0]["TimeStamp"]);
                    Assert.Equal(Rig.FlightRecords, table.Rows.Count);
                }
                // The time axis starts at the flight's first timestamp rounded down to five
                // minutes, in OLE Automation date form.
                Assert.Equal(Rig.T0.RoundDown(TimeSpan.FromMinutes(5)).ToOADate(), form.Get<Chart>("plotEngine").ChartAreas[0].AxisX.Minimum);
            }
            finally
            {
                Rig.Stop(form);
            }
        }

        [Fact]
        public void ExceedancesNameTheirTypeAndFillTheMaximaAndCounts()
        {
            Form1 form = Rig.ReadAll();
            try
            {
                Label[] labels = form.Get<Panel>("pnlExceedances").Controls.OfType<Label>().ToArray();
                Label label = Assert.Single(labels);
                Assert.StartsWith("Flight 2:", label.Text);
                // With the limits Rig.ReadAll writes, the seed's rotor 85 passes 81.3 and CHT 280
                // passes 266.67, while engine 500 and oil temperature 100 stay under 618.8 and
                // 122.22. So only flight 2 gets an exceedance label, and it names two types.
                Assert.EndsWith("Exceedance Type: Rotor, CHT ", label.Text);
                Assert.Equal(Rig.FlightRecords, form.Get<DataGridView>("tblExceed").Tag);

                Form1.EMUData data = form.Data();
                Assert.Equal(85f, data.MaxRotor.Single().fValue);
                // The rotor maximum is flight 2's record 60, sixty seconds into that flight.
                Assert.Equal(Rig.T0.AddHours(2).AddSeconds(60), data.MaxRotor.Single().dtWhen);
                Assert.Equal(280f, data.MaxCHT.Single().fValue);

                form.Get<TabControl>("tabControl1").SelectedIndex = 1;
                Assert.Equal("1", form.Text("lblRotorFreqExcCount"));
                Assert.Equal("0", form.Text("lblEngineFreqExcCount"));
                Assert.Equal("1", form.Text("lblCHTExcCount"));
                Assert.Equal("0", form.Text("lblOilTempExcCount"));
                // The rotor maximum is shown as 85 times each of two fixed factors, one per line,
                // to one decimal.
                Assert.Equal(string.Format("{0:F1}\n{1:F1}", 85f * 1.3784461f, 85f * 7.030075f), form.Text("lblRotorMax1"));
                // The CHT maximum shows Fahrenheit over Celsius: 280 gives 536.0 over 280.0.
                Assert.Equal(string.Format("{0:F1}\n{1:F1}", 280f * 1.8f + 32f, 280f), form.Text("lblCHTMax1"));
            }
            finally
            {
                Rig.Stop(form);
            }
        }

        [Fact]
        public void RawDataTableShowsEveryRecordBehindTheGate()
        {
            Form1 form = Rig.ReadAll();
            try
            {
                form.Set("bTechSupport", true);
                TabControl tabs = form.Get<TabControl>("tabControl1");
                // tabRawData is not among the tab pages until tech support is on and the page is
                // inserted, here at index 4.
                tabs.TabPages.Insert(4, form.Get<TabPage>("tabRawData"));
                tabs.SelectedIndex = 4;
                DataGridView table = form.Get<DataGridView>("tblRawData");
                Assert.Equal(Rig.Seed.Length / 48, table.RowCount);
                // Row 180 is flight 2's record 60, whose rotor column holds the 85 spike.
                Assert.Equal(85f, table.Rows[Rig.FlightRecords + 60].Cells[1].Value);
                // The aircraft type comes from the "B 4321 " identifier that Rig.ReadAll wrote.
                Assert.Equal("Aircraft Type: R22 Beta / Mariner - C143", form.Text("lblRawAircraftType"));
            }
            finally
            {
                Rig.Stop(form);
            }
        }

        [Fact]
        public void LogEntriesParseVoltageAndGovernorByVersion()
        {
            byte[] record = Rig.Record(Rig.T0, 70f, 500f, 200f, 100f, 400f);
            // Bytes 36 and 37 form the little-endian short 0x0140, read as voltage; bytes 38 and
            // 39 carry 1 and 5, and Rig's default valid flags 0xFFFC sit in bytes 45 and 46.
            record[36] = 0x40; record[37] = 0x01; record[38] = 1; record[39] = 5;
            ELREVANLogEntry v13 = new ELREVANLogEntry(record, 0x0103000d);
            ELREVANLogEntry v16 = new ELREVANLogEntry(record, 0x01030010);
            ELREVANLogEntry v21 = new ELREVANLogEntry(record, 0x01030015);
            // The same bytes parse differently by version. Under the lowest value the governor
            // switch is byte 38 and no valid flags are read. Under the middle value GovEnable
            // reads 1 and the switch is byte 39. Under the highest value the switch stays byte 39,
            // GovEnable reads 0 and the valid flags are taken.
            Assert.Equal(new object[] { (short)0x140, (short)0, (byte)1, (ushort)0 }, new object[] { v13.Voltage, v13.GovEnable, v13.GovSwitch, v13.ValidFlags });
            Assert.Equal(new object[] { (short)0x140, (short)1, (byte)5, (ushort)0 }, new object[] { v16.Voltage, v16.GovEnable, v16.GovSwitch, v16.ValidFlags });
            Assert.Equal(new object[] { (short)0x140, (short)0, (byte)5, (ushort)0xFFFC }, new object[] { v21.Voltage, v21.GovEnable, v21.GovSwitch, v21.ValidFlags });
        }
    }
}
