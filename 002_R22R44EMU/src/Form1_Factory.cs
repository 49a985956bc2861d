/*
 * Factory and bench handlers of the main form act on a connected EMU through usbdevice and on the
 * in-memory emuData record set. Clearing erases the device log and reconnects. Cloning loads a
 * saved file and writes its raw records one by one to the device, then flushes them. Sensor
 * sampling reads converted values on a timer, packs each reading into a fixed RECORD_SIZE record
 * appended to emuData.RawLogData, and shows the latest reading from the shared lastSensorTime and
 * lastSensorValues fields. File loading picks a deserializer by extension: .emu only, or .emu,
 * .txt and .xml when bTechSupport is set.
 */
using BlueGigaDotNet;
using HighPrecisionTimer;
using OfficeOpenXml;
using SharedUsbProtocol;
using System;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Windows.Forms.DataVisualization.Charting;
using System.Threading;
using USB;
using System.Diagnostics;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;

namespace R22R44_EMU
{
    public partial class Form1 : Form
    {
        #region ProgramStart

        /// <summary>
        /// Asks twice before erasing when the log holds more than 100 hours, counted as RecordCount
        /// / 3600. For example, 720,000 records gives 200 hours and a second prompt. The device log
        /// and the recorded hours are both cleared, then the EMU is disconnected and reconnected so
        /// the tabs show the emptied device.
        /// </summary>
        private void BtnClearEMUData_Click(object sender, EventArgs e)
        {
            DialogResult dlgResult = MessageBox.Show("This will ERASE ALL RECORDS!\nAre you SURE?", "Clear EMU Data", MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation);
            if (dlgResult != DialogResult.OK) return;
            // Calculate number of hours that this aircraft has operated (or powered up)
            uint hours = emuData.RecordCount / 3600;
            if (hours > 100)
            {
                dlgResult = MessageBox.Show("This will ERASE " + hours.ToString("N0") + " HOURS OF DATA!\nAre you REALLY SURE?", "Clear EMU Data", MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation);
            }
            // With 100 hours or less there is no second prompt, so dlgResult still holds the OK
            // from the first dialog and the erase goes ahead.
            if (dlgResult != DialogResult.OK) return;
            ClearLog(usbdevice);
            ResetRecordedHours(usbdevice);
            MessageBox.Show("EMU Data Log Cleared", "Cleared Data Log", MessageBoxButtons.OK, MessageBoxIcon.Information);
            // Restart
            DisconnectEMU();
            ConnectEMU();
            UpdateFactoryTab();
            ShowTabs();
        }

        /// <summary>
        /// Writes every record of a loaded data file back to the connected EMU. The ID and limits
        /// are set first, then the raw records are written, then the log is flushed and the file's
        /// record hours are applied. The current tab is disabled for the whole run so its controls
        /// can't start another operation while DoEvents pumps messages.
        /// </summary>
        private void btnCloneEMU_Click(object sender, EventArgs e)
        {
            openFileDialog1.Title = "Load EMU Data File";
            openFileDialog1.Filter = "EMU RAW|*.emu|XML|*.xml|Text|*.txt";
            openFileDialog1.DefaultExt = ".emu";
            if (openFileDialog1.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            string sFile = openFileDialog1.FileName;
            // LoadDataFile replaces emuData, so every value used below comes from the chosen file.
            if (!LoadDataFile(sFile))
            {
                MessageBox.Show("Unable to load data from '" + sFile + "'.", "Error Loading File!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            tabControl1.TabPages[tabControl1.SelectedIndex].Enabled = false;
            SetEMUID(emuData.Identifier);
            SetLimits();

            byte[] Record = new byte[RECORD_SIZE];
            Stopwatch stopwatch = new Stopwatch();

            // The count is capped at the number of whole records actually present in RawLogData.
            // For example, a RecordCount of 10,000 with only 9,500 records of bytes gives 9,500,
            // so BlockCopy never reads past the buffer.
            uint recordsAvailable = (uint)(emuData.RawLogData.Length / RECORD_SIZE);
            uint recordCount = emuData.RecordCount < recordsAvailable ? emuData.RecordCount : recordsAvailable;
            // Anything above 90,000,000 records is rejected before writing starts, and the tab is
            // re-enabled on this early exit.
            if (recordCount > 90000000)
            {
                MessageBox.Show("ERROR! RawRecordCount is impossibly large!", "Clone EMU", MessageBoxButtons.OK, MessageBoxIcon.Error);
                tabControl1.TabPages[tabControl1.SelectedIndex].Enabled = true;
                return;
            }

            stopwatch.Start();
            int x = 0;
            Int16 i16 = 0; // for GUI periodic updates
            // Each pass copies one RECORD_SIZE slice at offset x * RECORD_SIZE into the reused
            // Record buffer and sends it with one LogWrite call.
            for (x = 0; x < recordCount; x++)
            {
                Buffer.BlockCopy(emuData.RawLogData, x * RECORD_SIZE, Record, 0, RECORD_SIZE);
                Factory.LogWrite(usbdevice, Record);
                ++i16;
                // Only update display every 256 records
                if ((i16 & 0xff) == 0)
                {
                    // Runs once every 256 records. Rate is records so far over elapsed seconds.
                    // For example, x = 25,600 after 10 s gives 2,560 per second. With recordCount
                    // = 51,200 that leaves 10 s remaining, and the bar shows 50.
                    if (progressBar1 != null)
                    {
                        float timeSpent = (stopwatch.ElapsedMilliseconds / 1000.0f);
                        float perSecond = x / timeSpent;
                        var timeRemaining = TimeSpan.FromSeconds(Math.Ceiling((recordCount - x) / perSecond)).ToString(@"hh\:mm\:ss");
                        this.progressBar1.Value = (int)(x / (float)recordCount * 100.0);
                        this.lblStatus.Text = "Wrote record " + x.ToString("#,###") + ", Time Remaining: " + timeRemaining;
                    }

                    i16 = 0;
                    Application.DoEvents(); // Process any program events so we don't look stuck to the user (G-key, window close, etc).
                }
            }

            // The short pause comes before the permanent flush, so the flush is issued only after
            // the last LogWrite.
            Thread.Sleep(25);
            Factory.LogFlushPerm(usbdevice);
            SetRecordHours(emuData.RecordHours);

            stopwatch.Stop();
            var durationString = TimeSpan.FromMilliseconds(stopwatch.ElapsedMilliseconds).ToString(@"hh\:mm\:ss");
            this.lblStatus.Text = "Writing " + x.ToString("#,###") + " records took: " + durationString;
            progressBar1.Value = 0;
            // The device now holds the data, so emuData is no longer marked as coming from a file.
            bDataFromFile = false;
            UpdateFactoryTab();

            tabControl1.TabPages[tabControl1.SelectedIndex].Enabled = true;
        }

        /// <summary>
        /// Builds the ID from the selected type's Code, a space, the serial text and a trailing
        /// space. Code "X" with serial "1234567" gives "X 1234567 ". The limits for that type are
        /// then pushed to the device.
        /// </summary>
        private void BtnFacSetEMUID_Click(object sender, EventArgs e)
        {
            string id = dtAircraftType.Rows[cboFacAircraftType.SelectedIndex]["Code"].ToString();
            id += " " + txtFacAircraftSerial.Text + " ";
            SetEMUID(id);
            SetLimits();
            MessageBox.Show("EMU ID and Limits Updated Successfully.", "EMU ID Updated", MessageBoxButtons.OK, MessageBoxIcon.Information);
            UpdateFactoryTab();
        }

        /// <summary>
        /// Resets the ID on the device, then re-reads the summary so emuData and the Factory tab
        /// reflect the cleared ID.
        /// </summary>
        private void BtnClearEMUID_Click(object sender, EventArgs e)
        {
            Factory.ResetID(usbdevice);
            GetSummaryEMUData();
            cboFacAircraftType.SelectedIndex = 0;
            UpdateFactoryTab();
        }

        /// <summary>
        /// The user is told to power cycle the EMU and restart the program after the reset.
        /// </summary>
        private void BtnFacResetBootMode_Click(object sender, EventArgs e)
        {
            Factory.ResetBootMode(usbdevice);
            MessageBox.Show("EMU Boot Mode Reset\nPlease Power Cycle the EMU, and Restart this application.", "EMU Boot Mode", MessageBoxButtons.OK, MessageBoxIcon.Information);
            UpdateFactoryTab();
        }

        private void BtnFacBrowse_Click(object sender, EventArgs e)
        {
            if (dlgFacPickFirmware.ShowDialog() == DialogResult.OK)
            {
                txtFacFirmwareFile.Text = dlgFacPickFirmware.FileName;
            }
        }

        /// <summary>
        /// Checks the file header, switches the EMU into bootloader mode, drops the USB connection
        /// and hands the file to Factory.UpdateFirmware. The EMU is reconnected only when the
        /// update reports success.
        /// </summary>
        private void BtnFacUpdateFirmware_Click(object sender, EventArgs e)
        {
            string fileName = txtFacFirmwareFile.Text;
            if (!File.Exists(fileName))
            {
                MessageBox.Show("File '" + fileName + "' NOT found.", "Filename Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Only the first four bytes are read. In a shorter file, ReadByte returns -1, which
            // becomes 0xFF, so the header check below fails.
            Byte[] fileHeader = new Byte[4];
            FileStream reader = new FileStream(fileName, FileMode.Open);
            for (int i = 0; i < 4; i++)
            {
                fileHeader[i] = (Byte)reader.ReadByte();
            }
            reader.Close();
            if (Encoding.Default.GetString(fileHeader) != "MCIA")
            {
                MessageBox.Show("File '" + fileName + "' is not a valid EMU firmware file.", "Invalid Firmware File Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            lblStatus.Text = "Updating Firmware";

            Application.DoEvents();
            var data = new byte[] { 0x01 };
            // The reset is sent only when the device exists and accepted the bootloader-mode
            // write. Otherwise the code still disconnects and attempts the update.
            if (usbdevice != null && usbdevice.WriteProcessor(USBRegister.PROCESSOR_BOOTLOADER_MODE, data.Length, data))
            {
                // Send Reset command
                usbdevice.WriteProcessor(USBRegister.PROCESSOR_RESET, data.Length, data);
            }

            // The connection is closed and there is a two-second wait before
            // Factory.UpdateFirmware opens its own link to the device.
            DisconnectEMU();
            Thread.Sleep(2000);

            if (Factory.UpdateFirmware(fileName, progressBar1))
            {
                MessageBox.Show("Update is completed successfully.", "Update Firmware", MessageBoxButtons.OK, MessageBoxIcon.Information);
                lblStatus.Text = "Update Sucessful";
                ConnectEMU();
            }
            else
            {
                MessageBox.Show("Update Failed!  Ensure EMU power is on and retry update.", "Update Firmware", MessageBoxButtons.OK, MessageBoxIcon.Error);
                lblStatus.Text = "Update Failed";
            }
        }

        private void BtnFacSetLimits_Click(object sender, EventArgs e)
        {
            SetLimits();
        }

        /// <summary>
        /// Looks up the row for emuData.AircraftTypeCode in dtAircraftType and writes five float
        /// limits to the device registers. Each limit is sent as the four bytes from BitConverter,
        /// in the machine's byte order. An unknown type code shows an error and writes nothing.
        /// </summary>
        public void SetLimits()
        {
            // Single quotes in the code are doubled so the character can sit inside the quoted
            // Select filter expression.
            Char acTypeCode = emuData.AircraftTypeCode;
            // Find limits
            DataRow[] drLimits = dtAircraftType.Select("Code = '" + acTypeCode.ToString().Replace("'", "''") + "'");
            float rotorLimit, engineLimit, chtLimit, oilLimit;
            // The EGT limit has no table column and is sent as zero.
            float egtLimit = 0;
            if (drLimits.Length > 0)
            {
                // The casts require these columns to hold float values. A different type throws
                // InvalidCastException.
                rotorLimit = (float)drLimits[0]["Rotor Freq Trigger"];
                engineLimit = (float)drLimits[0]["Engine Freq Trigger"];
                chtLimit = (float)drLimits[0]["CHT Trigger"];
                oilLimit = (float)drLimits[0]["Oil Temp Trigger"];
            }
            else
            {
                MessageBox.Show("SetLimits: Invalid Aircraft Type Specified!", "Invalid Aircraft Type", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // Send Overspeed Parameters
            Byte[] bLimit = BitConverter.GetBytes(rotorLimit);
            usbdevice.WriteProcessor(MD46Register.LimitRotorRPM, bLimit.Length, bLimit);
            bLimit = BitConverter.GetBytes(engineLimit);
            usbdevice.WriteProcessor(MD46Register.LimitEngineRPM, bLimit.Length, bLimit);
            bLimit = BitConverter.GetBytes(chtLimit);
            usbdevice.WriteProcessor(MD46Register.LimitCHT, bLimit.Length, bLimit);
            bLimit = BitConverter.GetBytes(oilLimit);
            usbdevice.WriteProcessor(MD46Register.LimitOT, bLimit.Length, bLimit);
            bLimit = BitConverter.GetBytes(egtLimit);
            usbdevice.WriteProcessor(MD46Register.LimitEGT, bLimit.Length, bLimit);
            // After the five writes there is a half-second wait before the caller continues.
            Thread.Sleep(500);
        }

        /// <summary>
        /// On first use, when the grid has no columns, it builds the grid, fills the sample-rate
        /// list and attaches the timer handler. Later calls only apply the selected interval, so
        /// the handler is never attached twice.
        /// </summary>
        private void UpdateFactory2Tab()
        {
            if (tblSensorData.ColumnCount == 0)
            {
                CreateDataGrid(tblSensorData);
                cboSampleRate.DisplayMember = "Text";
                cboSampleRate.ValueMember = "Value";
                // Values are timer intervals in milliseconds: 1000 ms is 1 Hz, 66 ms is about 15
                // Hz, 10 ms is 100 Hz and 2 ms is 500 Hz.
                ComboItem<string, int>[] sampleRates = new ComboItem<string, int>[]
                {
                    new ComboItem<string, int>("1 Hz", 1000),
                    new ComboItem<string, int>("15 Hz", 66),
                    new ComboItem<string, int>("100 Hz", 10),
                    new ComboItem<string, int>("500 Hz", 2)
                };
                cboSampleRate.DataSource = sampleRates;
                cboSampleRate.SelectedIndex = 0;
                HPTimer.Elapsed += new EventHandler(tmrReadSensors_Tick);
            }
            HPTimer.Interval = (int)cboSampleRate.SelectedValue;
        }

        /// <summary>
        /// A running timer is stopped and restarted so the new interval takes effect immediately. A
        /// stopped timer just stores the interval.
        /// </summary>
        private void cboSampleRate_SelectedIndexChanged(object sender, EventArgs e)
        {
            int interval = (int)cboSampleRate.SelectedValue;
            if (HPTimer.IsRunning)
            {
                HPTimer.Stop();
                HPTimer.Interval = interval;
                HPTimer.Start();
                return;
            }
            HPTimer.Interval = interval;
        }

        /// <summary>
        /// Takes one reading, appends it to the log and displays it. The display timer is turned
        /// off first so it doesn't overwrite this reading with lastSensorValues.
        /// </summary>
        private void btnReadSensorValues_Click(object sender, EventArgs e)
        {
            if (usbdevice == null)
            {
                txtConvValues.Text = "N / A";
                return;
            }
            tmrShowSensors.Enabled = false;
            DateTime Temu;
            ConvSensor_t cs;
            ReadSensorValues(out Temu, out cs);
            StoreSensorValues(Temu, cs);
            ShowSensorValues(Temu, cs);
        }

        /// <summary>
        /// The button caption is the state flag. HPTimer does the sampling and tmrShowSensors
        /// refreshes the display, and both start and stop together.
        /// </summary>
        private void btnReadSensorValRepeatedly_Click(object sender, EventArgs e)
        {
            if (btnReadSensorValRepeatedly.Text == "Start Recording")
            {
                btnReadSensorValRepeatedly.Text = "Stop Recording";
                tmrShowSensors.Enabled = true;
                HPTimer.Start();
                return;
            }
            btnReadSensorValRepeatedly.Text = "Start Recording";
            tmrShowSensors.Enabled = false;
            HPTimer.Stop();
        }

        /// <summary>
        /// Runs at the HPTimer rate. It keeps the latest reading in fields shared with
        /// tmrShowSensors_Tick and appends it to the log, but does no display work.
        /// </summary>
        private void tmrReadSensors_Tick(object sender, EventArgs e)
        {
            if (usbdevice == null)
            {
                return;
            }
            ReadSensorValues(out lastSensorTime, out lastSensorValues);
            StoreSensorValues(lastSensorTime, lastSensorValues);
        }

        /// <summary>
        /// Updates the display at its own pace with whatever reading the sampling timer stored
        /// last. It sizes the grid to the record count, scrolls to the newest row and enables
        /// saving.
        /// </summary>
        private void tmrShowSensors_Tick(object sender, EventArgs e)
        {
            if (emuData.RawRecordCount > 0)
            {
                tblSensorData.RowCount = emuData.RawRecordCount;
                tblSensorData.FirstDisplayedScrollingRowIndex = tblSensorData.RowCount - 1;
                mnuSaveData.Enabled = true;
            }
            PrintSensorValues(lastSensorTime, lastSensorValues);
        }

        private void ShowSensorValues(DateTime Temu, ConvSensor_t cs)
        {
            PrintSensorValues(Temu, cs);
            if (emuData.RawRecordCount > 0)
            {
                tblSensorData.RowCount = emuData.RawRecordCount;
                tblSensorData.FirstDisplayedScrollingRowIndex = tblSensorData.RowCount - 1;
                mnuSaveData.Enabled = true;
            }
        }

        /// <summary>
        /// The time is taken just before the sensor read, so it comes slightly before the values it
        /// is paired with.
        /// </summary>
        private void ReadSensorValues(out DateTime Temu, out ConvSensor_t cs)
        {
            Temu = GetPreciseTime();
            cs = registerAPI.GetConvSensor();
        }

        private void PrintSensorValues(DateTime Temu, ConvSensor_t cs)
        {
            float flValue;
            float egt1 = cs.exhaustGasTempDegC1;
            float egt2 = cs.exhaustGasTempDegC2;
            float egt3 = cs.exhaustGasTempDegC3;
            float egt4 = cs.exhaustGasTempDegC4;
            float egt5 = cs.exhaustGasTempDegC5;
            float egt6 = cs.exhaustGasTempDegC6;

            string sVal;
            sVal = string.Format("EMU Time: {0:dd-MM-yyyy HH:mm:ss.fff}", Temu);
            // engineRPM and rotorRPM hold a period in nanoseconds. A period of 25,000,000 ns gives
            // 1e9 / 25e6 = 40 Hz. Zero, negative and periods of one second or more all show 0.
            flValue = (cs.engineRPM > 0 && cs.engineRPM < 1e9) ? 1e9f / cs.engineRPM : 0;       // convert nanoseconds to Hz
            sVal += "\t" + string.Format("Engine HZ: {0,8:F4}", flValue);
            flValue = (cs.rotorRPM > 0 && cs.rotorRPM < 1e9) ? 1e9f / cs.rotorRPM : 0;         // convert nanoseconds to Hz
            sVal += "\t\t" + string.Format("Rotor HZ: {0,8:F4}", flValue);
            sVal += "\t\t" + string.Format("Ambient Temp (°C): {0,7:F2}", cs.tempDegC);
            sVal += "\t" + string.Format("Outside Air Temp (°C): {0,7:F2}", cs.outsideAirTempDegC);
            sVal += "\t" + string.Format("Oil Temp (°C): {0,8:F1}", cs.oilTempDegC);
            sVal += Environment.NewLine + string.Format("Cylinder Head Temp (°C): {0,8:F1}", cs.cylinderHeadTempDegC);
            sVal += "\t" + string.Format("Ambient Pressure: {0,8:F2}", cs.ambientPressure);
            sVal += "\t" + string.Format("Manifold Pressure: {0,8:F2}", cs.manifoldPressure);
            // cs.Volts is shown as system voltage or governor voltage depending on which feature
            // flag is set, and under both labels if both flags are set.
            if (bFF_SysVolts)
            {
                sVal += "\t" + string.Format("System Voltage: {0,6:F1}", cs.Volts);
            }
            if (bFF_GovVolts)
            {
                sVal += "\t" + string.Format("Governor Voltage: {0,6:F3}", cs.Volts);
                sVal += "\t" + string.Format("Governor Enable: {0,6:F3}", cs.govEnable);
            }
            if (bFF_GovSwitch)
            {
                sVal += "\t" + string.Format("Governor Switch: {0,6:F1}", (cs.govSwitch ? "ON" : "OFF"));
            }
            else
            {
                sVal += "\t" + string.Format("Governor Switch: N/A");
            }
            sVal += Environment.NewLine + string.Format("   EGT1,     EGT2,     EGT3,      EGT4,     EGT5,     EGT6");

            sVal += Environment.NewLine + string.Format("{0,5:F2},  {1,5:F2},  {2,5:F2},  {3,5:F2},  {4,5:F2},  {5,5:F2}", egt1, egt2, egt3, egt4, egt5, egt6);

            txtConvValues.Text = sVal;
        }

        /// <summary>
        /// Packs one reading into the fixed-point MyEntry layout and appends it as one RECORD_SIZE
        /// record. The array grows by exactly one record per call, and RawRecordCount is updated
        /// only after the bytes are copied in.
        /// </summary>
        private void StoreSensorValues(DateTime Temu, ConvSensor_t cs)
        {
            bDataFromFile = false;
            int index = emuData.RawRecordCount + 1;
            Array.Resize(ref emuData.RawLogData, (index) * RECORD_SIZE);
            float flValue;
            MyEntry entry = new MyEntry();

            // Seconds holds whole seconds since EPOCH, and Milliseconds holds the 0 to 999 part.
            // For example, 12.345 s gives 12 and 345.
            TimeSpan deltaTime = Temu.Subtract(EPOCH);
            entry.Seconds = (UInt32)(deltaTime.TotalSeconds);
            entry.Milliseconds = (UInt16)(deltaTime.Milliseconds);
            // Frequencies are stored as Hz times 64. A rotor period of 20,000,000 ns is 50 Hz,
            // which is stored as 3200.
            flValue = (cs.rotorRPM > 0 && cs.rotorRPM < 1e9) ? 1e9f / cs.rotorRPM : 0; //Rotor
            entry.RotorRPM = (UInt16)(flValue * 64);
            flValue = (cs.engineRPM > 0 && cs.engineRPM < 1e9) ? 1e9f / cs.engineRPM : 0; // Engine
            entry.EngineRPM = (UInt16)(flValue * 64);
            flValue = cs.cylinderHeadTempDegC; // CHT
            // CHT uses a scale of 16, so 200.5 °C becomes 3208. The casts truncate toward zero and
            // give no overflow error.
            entry.CHT = (Int16)(flValue * 16);
            flValue = cs.oilTempDegC;          // Oil
            entry.OilTemp = (Int16)(flValue * 64);
            flValue = cs.outsideAirTempDegC;
            entry.OutsideAirTemp = (Int16)(flValue * 64);
            flValue = cs.tempDegC;
            entry.AmbientAirTemp = (Int16)(flValue * 64);
            flValue = cs.manifoldPressure;
            entry.ManifoldPressure = (Int16)(flValue * 64);
            flValue = cs.ambientPressure;
            entry.AmbientPressure = (UInt16)(flValue * 64);
            flValue = cs.exhaustGasTempDegC1;
            // EGTs use a scale of 4, so 650.25 °C becomes 2601.
            entry.EGT1 = (Int16)(flValue * 4);
            flValue = cs.exhaustGasTempDegC2;
            entry.EGT2 = (Int16)(flValue * 4);
            flValue = cs.exhaustGasTempDegC3;
            entry.EGT3 = (Int16)(flValue * 4);
            flValue = cs.exhaustGasTempDegC4;
            entry.EGT4 = (Int16)(flValue * 4);
            flValue = cs.exhaustGasTempDegC5;
            entry.EGT5 = (Int16)(flValue * 4);
            flValue = cs.exhaustGasTempDegC6;
            entry.EGT6 = (Int16)(flValue * 4);

            if (bFF_GovVolts)
            {
                // Governor values are stored in thousandths, rounded by adding 0.5. For example,
                // 4.9876 gives 4988.
                entry.GovVolts = (Int16)(cs.Volts * 1000 + 0.5f);
                entry.GovEnable = (Int16)(cs.govEnable * 1000 + 0.5f);
            }

            // When both system and governor voltage flags are set, this branch runs after the
            // governor branch and sets GovEnable back to zero.
            if (bFF_SysVolts)
            {
                flValue = cs.Volts;
                entry.SysVolts = (UInt16)(flValue * 64);
                entry.GovEnable = 0;
            }
            else if (!bFF_GovVolts)     // the governor values share these bytes
            {
                entry.SysVolts = 0;
                entry.GovEnable = 0;
            }
            if (bFF_GovSwitch)
            {
                entry.GovSwitch = (Byte)(cs.govSwitch ? 1 : 0);
            }
            else
            {
                entry.GovSwitch = 2; // Unavailable
            }

            entry.Filler1 = 0;
            entry.Filler2 = 0;
            entry.Filler3 = 0;

            // Convert record in to raw Data
            byte[] RawData = StructureToByteArray(entry);

            // Append data to the file
            Buffer.BlockCopy(RawData, 0, emuData.RawLogData, (index - 1) * RECORD_SIZE, RECORD_SIZE);
            // The record count advances only after the bytes are in place, so displays that use
            // RawRecordCount see only complete records.
            emuData.RawRecordCount = index;
        }

        #endregion

        #region FileIOSubRoutines

        /// <summary>
        /// Returns the result from the chosen loader. A missing file or an unsupported extension
        /// returns false. The extension is compared in lower case, so ".EMU" is accepted too.
        /// </summary>
        private Boolean LoadDataFile(string sFile)
        {
            Boolean bResult = false;
            string fileExtension = Path.GetExtension(sFile);

            if (!File.Exists(sFile))    // a file named on the command line
            {
                MessageBox.Show("File '" + sFile + "' NOT found.", "Load File Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            if (bTechSupport)
            {
                switch (fileExtension.ToLower())
                {
                    case ".emu":
                        bResult = LoadEmuDataFile(sFile, ref emuData);
                        // If greater than half of the records are corrupted, allow correction
                        mnuCorrectCRCData.Enabled = nBadRecords > (emuData.RawRecordCount / 2);
                        break;

                    case ".txt":
                        bResult = LoadTextDataFile(sFile, ref emuData);
                        break;

                    case ".xml":
                        bResult = LoadXMLDataFile(sFile, ref emuData);
                        break;

                    default:
                        MessageBox.Show("Unsupported File Extension", "Load File Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        break;
                }
            }
            else
            {
                if (fileExtension.ToLower() == ".emu")
                {
                    bResult = LoadEmuDataFile(sFile, ref emuData);
                }
                else
                {
                    MessageBox.Show("Unsupported File Extension", "Load File Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            // Bug fix.  Write file only works if Serial Number is 7 characters.
            emuData.AircraftSerialNumber = emuData.AircraftSerialNumber.Trim();

            // The serial number is trimmed after every attempt, including failed ones, so
            // emuData.AircraftSerialNumber must not be null here.
            return bResult;
        }

        /// <summary>
        /// Deserializes an EMUData graph through EmuDataBinder, so a type outside the allowed set
        /// raises SerializationException. That exception is caught here and returns false. In tech
        /// support mode, each record is also checked and the count of failures is kept in
        /// nBadRecords.
        /// </summary>
        private Boolean LoadEmuDataFile(String sFile, ref EMUData emudata)
        {
            FileStream trs = new FileStream(sFile, FileMode.Open);
            BinaryFormatter bformatter = new BinaryFormatter();
            bformatter.Binder = new EmuDataBinder();
            try
            {
                Application.UseWaitCursor = true;
                Application.DoEvents();
                emudata = (EMUData)bformatter.Deserialize(trs);
                if (bTechSupport)
                {
                    nBadRecords = 0;
                    // Steps through RawLogData one record at a time. A record counts as bad when
                    // the checksum over its RECORD_SIZE bytes is not zero.
                    for (int i = 0; i < emuData.RawLogData.Length; i += RECORD_SIZE)
                    {
                        if (crc8.ComputeChecksum(emuData.RawLogData, RECORD_SIZE, i) != 0)
                            ++nBadRecords;
                    }
                }
                lblStatus.Text = "Read " + emudata.RawRecordCount.ToString("#,###") + " entries from file";
            }
            catch (SerializationException e)
            {
                System.Console.WriteLine("Failed to deserialize. Reason: " + e.Message);
                MessageBox.Show("Unable to Load / Merge incompatible file.", "Unable to Load File", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Application.UseWaitCursor = false;
                return false;
            }
            finally
            {
                trs.Close();
            }
            Application.UseWaitCursor = false;
            Application.DoEvents();
            // A file that deserializes but has an empty SWversion is treated as a failed load.
            return emudata.SWversion.Length > 0;
        }

        // Restricts data file contents to this program's own types and basic runtime types
        private sealed class EmuDataBinder : SerializationBinder
        {
            /// <summary>
            /// Resolves each type named in the stream. Types from this program's own assembly are
            /// looked up by name. From mscorlib, only the System and System.Collections.Generic
            /// namespaces are allowed, excluding delegates and names ending in SerializationHolder.
            /// Anything else, or a name that doesn't resolve, throws.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                string simpleName = new AssemblyName(assemblyName).Name;
                Assembly ownAssembly = typeof(Form1).Assembly;
                Type type = null;

                if (simpleName == ownAssembly.GetName().Name)
                {
                    type = ownAssembly.GetType(typeName);
                }
                else if (simpleName == "mscorlib")
                {
                    type = typeof(object).Assembly.GetType(typeName);
                    // A type in an allowed namespace is still rejected when it derives from
                    // Delegate or its name ends in SerializationHolder.
                    if (type != null &&
                        ((type.Namespace != "System" && type.Namespace != "System.Collections.Generic") ||
                         typeof(Delegate).IsAssignableFrom(type) ||
                         type.Name.EndsWith("SerializationHolder")))
                    {
                        type = null;
                    }
                }

                if (type == null)
                {
                    throw new SerializationException("Unexpected type in data file: " + typeName);
                }
                return type;
            }
        }

        /// <summary>
        /// Reads an XML-serialized EMUData. Malformed or mismatched XML makes XmlSerializer throw
        /// InvalidOperationException, which returns false here after the wait cursor is cleared.
        /// </summary>
        private Boolean LoadXMLDataFile(String sFile, ref EMUData emudata)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(EMUData));
            FileStream trs = new FileStream(sFile, FileMode.Open);
            try
            {
                Application.UseWaitCursor = true;
                Application.DoEvents();
                emudata = (EMUData)serializer.Deserialize(trs);
                Application.UseWaitCursor = false;
                lblStatus.Text = "Read " + emudata.RawRecordCount.ToString("#,###") + " entries from file";
            }
            catch (InvalidOperationException e)
            {
                System.Console.WriteLine("Failed to deserialize. Reason: " + e.Message);
                Application.UseWaitCursor = false;
                MessageBox.Show("Unable to Load / Merge incompatible file.", "Unable to Load File", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            finally
            {
                trs.Close();
            }
            // As with the binary format, an empty SWversion counts as a failed load.
            return emudata.SWversion.Length > 0;
        }

        /// <summary>
        /// Marks the data as coming from a file, then reads the summary section and the log section
        /// from one reader in that order. The log read continues where the summary read stopped,
        /// and only the log read's result is returned.
        /// </summary>
        private Boolean LoadTextDataFile(String sFile, ref EMUData emudata)
        {
            StreamReader trs;
            Boolean bResult = false;
            bDataFromFile = true;

            trs = new StreamReader(sFile);
            if (trs != null)
            {
                LoadEMUSummaryDataFile(trs, ref emudata);
                bResult = LoadEMULogDataFile(trs, ref emudata);
                trs.Close();
                trs.Dispose();
            }
            return bResult;
        }

        #endregion
    }
}
