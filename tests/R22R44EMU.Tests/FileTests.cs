/*
 * Tests saving Form1's data to .emu, .txt, .xml and .xlsx files and loading it back, and starting
 * the program with a file. They also cover counting and correcting records whose CRC fails, and
 * merging a file of the same aircraft while refusing one of another. Menu dialogs are answered by
 * Rig.Answer, with ThroughMenu typing the file name into the file dialog. Every test deletes its
 * temp files in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using R22R44_EMU;
using Xunit;

namespace R22R44EMU.Tests
{
    // Save, load, merge and CRC correction of data files
    public class FileTests
    {
        /// <summary>
        /// A fresh name in the temp folder with the given extension; no file is created.
        /// </summary>
        static string TempFile(string ext)
        {
            return Path.Combine(Path.GetTempPath(), "emu-" + Guid.NewGuid().ToString("N") + ext);
        }

        static float[] Values(Form1 form, int rec)
        {
            // Item 0 is skipped and the next 14 items are cast to float.
            object[] items = (object[])form.Call("GetRawItemArray", rec);
            return items.Skip(1).Take(14).Cast<float>().ToArray();
        }

        // Clicks the menu item and types file into the file name box of the file dialog it opens before its OK
        // (Mono's file dialog: the editable combo box); returns the dialogs' captions
        static string ThroughMenu(Form1 form, string item, string file)
        {
            return Rig.Answer(DialogResult.OK, () => form.Menu(item), shown =>
            {
                foreach (ComboBox box in shown.Controls.OfType<ComboBox>().Where(c => c.DropDownStyle == ComboBoxStyle.DropDown))
                    box.Text = file;
            });
        }

        [Fact]
        public void EachFormatSavesAndLoadsBackTheSameRecordsAndSummary()
        {
            // Read once from the device and kept as the reference that every loaded file is
            // compared with.
            Form1 form = Rig.ReadAll();
            Form1.EMUData read = form.Data();
            string[] files = { TempFile(".emu"), TempFile(".txt"), TempFile(".xml"), TempFile(".xlsx") };
            try
            {
                form.Set("bTechSupport", true);
                foreach (string file in files)
                    Assert.Equal("Save EMU Data|", ThroughMenu(form, "mnuSaveData", file));
                // The .xlsx file is only checked to be non-empty; the other three formats are
                // loaded back and compared.
                Assert.True(new FileInfo(files[3]).Length > 0);
                foreach (string file in files.Take(3))
                {
                    Assert.Equal("Load EMU Data File|", ThroughMenu(form, "mnuLoadData", file));
                    Form1.EMUData loaded = form.Data();
                    Assert.True(form.Get<bool>("bDataFromFile"));
                    Assert.Equal(read.RawRecordCount, loaded.RawRecordCount);
                    // Record FlightRecords + 60 lies in the second flight, whose first value is
                    // 85; the last record's time is T0 plus 2 h 119 s.
                    Assert.Equal(85f, Values(form, Rig.FlightRecords + 60)[0]);
                    Assert.Equal(Rig.T0.AddHours(2).AddSeconds(119), form.Call("GetTimeStampFromRecord", read.RawRecordCount - 1));
                    Assert.Equal(new object[] { read.Identifier.Trim(), read.SWversion, read.RecordCount, read.EMUInternalID, read.RotorLimit },
                                 new object[] { loaded.Identifier.Trim(), loaded.SWversion, loaded.RecordCount, loaded.EMUInternalID, loaded.RotorLimit });
                    Assert.Equal("EMU Firmware Version: 1.3.0.24", form.Text("lblSWVersion"));
                    Assert.Equal(2, form.Get<Panel>("pnlFlights").Controls.Count);
                }
                // Only the first RawRecordCount × 48 bytes of the read buffer are compared with
                // the data of the .emu file loaded at start.
                Assert.Equal(read.RawLogData.Take(read.RawRecordCount * 48), Load(files[0]).RawLogData);

                // into a folder that is not there: the failed save is reported (no caption) and the wait cursor is off
                foreach (string ext in new[] { ".emu", ".xlsx", ".xml" })
                {
                    string missing = Path.Combine(Path.GetTempPath(), "emu-" + Guid.NewGuid().ToString("N"), "data" + ext);
                    Assert.Equal("|", Rig.Answer(DialogResult.OK, () => form.Call("_SaveDataFile", missing)));
                    Assert.False(Application.UseWaitCursor);
                }
            }
            finally
            {
                Rig.Stop(form);
            }

            // Starting with a file opens no device, loads the same record count, selects tab index
            // 3 and names the file in the status.
            form = Rig.Start(files[0]);
            try
            {
                Assert.Null(form.Get<USB.USBDevice>("usbdevice"));
                Assert.Equal(read.RawRecordCount, form.Data().RawRecordCount);
                Assert.Equal(3, form.Get<TabControl>("tabControl1").SelectedIndex);
                Assert.Contains("Loaded " + Path.GetFileName(files[0]), form.Text("richStatus"));
            }
            finally
            {
                Rig.Stop(form);
                foreach (string file in files)
                    File.Delete(file);
            }

            // named at start once it is gone: reported, and the program goes on
            string captions = Rig.Answer(DialogResult.OK, () => form = Rig.Start(files[0]));
            Rig.Stop(form);
            Assert.Equal("Load File Warning|", captions);
        }

        static Form1.EMUData Load(string file)
        {
            Form1 form = Rig.Start(file);
            Form1.EMUData data = form.Data();
            Rig.Stop(form);
            return data;
        }

        [Fact]
        public void BadRecordsAreCountedAndCorrectedAndOtherExtensionsRefused()
        {
            Form1 form = Rig.ReadAll();
            string file = TempFile(".emu");
            try
            {
                Form1.EMUData data = form.Data();
                // Flipping bits in byte 10 of record 5 breaks that record's CRC, so exactly one
                // bad record is counted on load.
                data.RawLogData[48 * 5 + 10] ^= 0x55;
                form.Set("emuData", data);
                form.Call("_SaveDataFile", file);
                form.Set("bTechSupport", true);
                form.Call("Do_LoadDataFile", file);
                Assert.Equal(1, form.Get<int>("nBadRecords"));
                form.Get<TabControl>("tabControl1").SelectedIndex = 0;
                Assert.Contains("Detectected 1 altered / currupt records.", form.Text("richStatus"));

                // Correction rewrites the checksums, so each 48-byte record, stored CRC included,
                // gives 0 from Crc8.
                form.Call("mnuCorrectCRCData_Click", null, EventArgs.Empty);
                Assert.Equal(0, form.Get<int>("nBadRecords"));
                byte[] raw = form.Data().RawLogData;
                Assert.All(Enumerable.Range(0, raw.Length / 48), i => Assert.Equal(0, new Crc8().ComputeChecksum(raw, 48, 48 * i)));

                // A .csv extension is refused with a warning.
                string captions = Rig.Answer(DialogResult.OK, () => form.Call("Do_LoadDataFile", Path.ChangeExtension(file, ".csv")));
                Assert.Equal("Load File Warning|", captions);
            }
            finally
            {
                Rig.Stop(form);
                File.Delete(file);
            }
        }

        [Fact]
        public void MergeCombinesAFileOfTheSameAircraftAndRefusesAnother()
        {
            Form1 form = Rig.ReadAll();
            string same = TempFile(".emu"), other = TempFile(".emu");
            try
            {
                // the same aircraft: flight 1 and the first half of flight 2, saved; then flight 2 read alone
                Form1.EMUData data = form.Data();
                // Cuts the data to flight 1 plus the first 60 records of flight 2 and resizes the
                // buffer to match.
                data.RawRecordCount = Rig.FlightRecords + 60;
                Array.Resize(ref data.RawLogData, data.RawRecordCount * 48);
                form.Set("emuData", data);
                form.Call("_SaveDataFile", same);
                // The second file differs only in identifier, type code C and serial 999.
                data.Identifier = "C 999 ";
                data.AircraftTypeCode = 'C';
                data.AircraftSerialNumber = "999";
                form.Set("emuData", data);
                form.Call("_SaveDataFile", other);
                form.Call("GetSummaryEMUData");

                // The date range dialog is given T0 + 2 h to T0 + 3 h, which selects only flight
                // 2, that is FlightRecords records.
                Rig.Answer(DialogResult.OK, () => form.Menu("mnuReadRecentData"), dialog =>
                {
                    ((frmReadDateRange)dialog).dtStart = Rig.T0.AddHours(2);
                    ((frmReadDateRange)dialog).dtStop = Rig.T0.AddHours(3);
                });
                Assert.Equal(Rig.FlightRecords, form.Data().RawRecordCount);

                // Merging the same aircraft's file fills in flight 1, and the result is exactly
                // the seed in two flights.
                Assert.Equal("Merge EMU Data File|", ThroughMenu(form, "MnuMergeFileData", same));
                Assert.Equal(Rig.Seed, form.Data().RawLogData);
                Assert.Equal(2, form.Get<Panel>("pnlFlights").Controls.Count);

                // Another aircraft's file raises a merge error and leaves the data as it was.
                Assert.Equal("Merge EMU Data File|Merge Error|", ThroughMenu(form, "MnuMergeFileData", other));
                Assert.Equal(Rig.Seed, form.Data().RawLogData);

                // a file that is not EMU data is refused
                foreach (string bad in new[] { other, Path.ChangeExtension(other, ".xml") })
                {
                    File.WriteAllText(bad, "not EMU data");
                    // Text content fails to load both as .emu and as .xml, and the merged data
                    // stays unchanged.
                    Assert.Equal("Unable to Load File|", Rig.Answer(DialogResult.OK, () => form.Call("MergeDataFile", bad)));
                    Assert.Equal(Rig.Seed, form.Data().RawLogData);
                }
            }
            finally
            {
                Rig.Stop(form);
                File.Delete(same);
                File.Delete(other);
                File.Delete(Path.ChangeExtension(other, ".xml"));
            }
        }
    }
}
