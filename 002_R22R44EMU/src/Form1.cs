/*
 * Runs a Windows Forms front end for an engine monitoring unit reached over USB. Form1_Load fills
 * an aircraft-type table of limits and triggers, binds it to two combo boxes, and removes tabs
 * according to which DLLs sit in the Windows folder. Form1_Shown either opens a file named on the
 * command line or connects to the unit. Connecting reads the unit's software version, turns it
 * into feature flags, and fills the shared emuData summary. The technician and factory tabs then
 * read and write the unit's time, ID, limits and RTC correction registers through registerAPI,
 * with timers polling the clock difference, and most handlers return early while usbdevice is
 * null.
 */
using HighPrecision;
using LibUsbDotNet;
using LibUsbDotNet.LibUsb;
using LibUsbDotNet.Main;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using System.Diagnostics;
using System.Threading;
using System.Data;
using OfficeOpenXml;
using System.Globalization;
using OfficeOpenXml.Drawing.Chart;
using USB;

namespace R22R44_EMU
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Bytes per log record; a record's offset in RawLogData is its index times this, so record
        /// 3 starts at byte 144.
        /// </summary>
        const int RECORD_SIZE = 48;
        /// <summary>
        /// Display format for whole-second times; the millisecond variant below is also the exact
        /// format ParseMaxs needs for exceedance dates.
        /// </summary>
        const string sDTFormat = "dd-MM-yyyy HH:mm:ss";
        const string sDTmFormat = "dd-MM-yyyy HH:mm:ss.fff";

        /// <summary>
        /// Built with empty strings and empty lists, so Length checks and Add calls in this class
        /// work before any unit is read.
        /// </summary>
        private EMUData emuData = NewEMUData();
        private USBDevice usbdevice = null;     // null while not connected
        private List<FlightRec> Flights = new List<FlightRec>();
        /// <summary>
        /// Holds the instance made by LoadFactoryDLL; it is dynamic, so its members are resolved
        /// only at run time.
        /// </summary>
        private dynamic Factory;

        private bool bDataFromFile = false;
        private bool bTechSupport = false;
        private bool bReadingEMUData = false;
        private bool bEGTEnabled = false;
        private int nBadRecords = 0;
        private int cur_page = 1;
        private string sDataFileName = "";

        // Feature flags by EMU software version
        private bool bFF_SysVolts, bFF_GovVolts, bFF_GovEnable, bFF_GovSwitch, bFF_MultiRead;
        /// <summary>
        /// These four flags are always assigned together and share one value, set by
        /// SetFeatureFlags.
        /// </summary>
        private bool bFF_ValidValueFlags, bFF_GetPreciseTime, bFF_SetPreciseTime, bFF_CalRTC;

        private object[] cachedRawItems;
        private DateTime lastSensorTime;
        private ConvSensor_t lastSensorValues;
        private TabPage tmpFHEGTTabPage, tmpExcEGTTabPage;

        private void Form1_Load(object sender, EventArgs e)
        {
            Version v = Assembly.GetEntryAssembly().GetName().Version;
            lblAppVersion.Text = "R22 R44 EMU Application Version: " + v.ToString();

            // Column order must match the positional values in the Rows.Add calls below.
            dtAircraftType.Columns.Add("Code", typeof(string));
            dtAircraftType.Columns.Add("Aircraft Type", typeof(string));
            dtAircraftType.Columns.Add("Rotor Speed Limit", typeof(float));
            dtAircraftType.Columns.Add("Rotor Freq Trigger", typeof(float));
            dtAircraftType.Columns.Add("Engine Speed Limit", typeof(float));
            dtAircraftType.Columns.Add("Engine Freq Trigger", typeof(float));
            dtAircraftType.Columns.Add("CHT Limit", typeof(float));
            dtAircraftType.Columns.Add("CHT Trigger", typeof(float));
            dtAircraftType.Columns.Add("Oil Temp Limit", typeof(float));
            dtAircraftType.Columns.Add("Oil Temp Trigger", typeof(float));
            dtAircraftType.Columns.Add("EGT Limit", typeof(float));

            // Row 0 is the placeholder with code '\0'; every check of SelectedIndex > 0 in this
            // class treats index 0 as no aircraft chosen.
            dtAircraftType.Rows.Add("\0", "<Select Aircraft>", 0, 0, 0, 0, 0, 0, 0, 0, 0);
            // Codes A to H are the R22 rows and M to R the R44 rows; within each model, the B320
            // rows differ from the C143 rows only in Engine Freq Trigger.
            dtAircraftType.Rows.Add("A", "R22 Alpha - C143", 110, 81.3, 104, 618.8, 260, 266.67, 118.33, 122.22, 0);
            dtAircraftType.Rows.Add("B", "R22 Beta / Mariner - C143", 110, 81.3, 104, 618.8, 260, 266.67, 118.33, 122.22, 0);
            dtAircraftType.Rows.Add("C", "R22 Beta II / Mariner II - C143", 110, 81.3, 104, 618.8, 260, 266.67, 118.33, 122.22, 0);
            dtAircraftType.Rows.Add("D", "R22 HP - C143", 110, 81.3, 104, 618.8, 260, 266.67, 118.33, 122.22, 0);
            dtAircraftType.Rows.Add("E", "R22 Alpha - B320", 110, 81.3, 104, 95.2, 260, 266.67, 118.33, 122.22, 0);
            dtAircraftType.Rows.Add("F", "R22 Beta / Mariner - B320", 110, 81.3, 104, 95.2, 260, 266.67, 118.33, 122.22, 0);
            dtAircraftType.Rows.Add("G", "R22 Beta II / Mariner II - B320", 110, 81.3, 104, 95.2, 260, 266.67, 118.33, 122.22, 0);
            dtAircraftType.Rows.Add("H", "R22 HP - B320", 110, 81.3, 104, 95.2, 260, 266.67, 118.33, 122.22, 0);
            dtAircraftType.Rows.Add("M", "R44 Cadet - C143", 108, 76, 102, 637, 260, 266.67, 118.33, 122.22, 0);
            dtAircraftType.Rows.Add("N", "R44 Raven I / Clipper I - C143", 108, 76, 102, 637, 260, 266.67, 118.33, 122.22, 0);
            dtAircraftType.Rows.Add("O", "R44 Raven II / Clipper II - C143", 108, 76, 102, 637, 260, 266.67, 118.33, 122.22, 0);
            dtAircraftType.Rows.Add("P", "R44 Cadet - B320", 108, 76, 102, 98, 260, 266.67, 118.33, 122.22, 0);
            dtAircraftType.Rows.Add("Q", "R44 Raven I / Clipper I - B320", 108, 76, 102, 98, 260, 266.67, 118.33, 122.22, 0);
            dtAircraftType.Rows.Add("R", "R44 Raven II / Clipper II - B320", 108, 76, 102, 98, 260, 266.67, 118.33, 122.22, 0);

            // Both combo boxes take the same DataTable, so a combo index is also a row index into
            // dtAircraftType.Rows, which BtnSetEMUID_Click and
            // cboFacAircraftType_SelectedIndexChanged rely on.
            cboAircraftType.ValueMember = "Code";
            cboAircraftType.DisplayMember = "Aircraft Type";
            cboAircraftType.DataSource = dtAircraftType;
            cboFacAircraftType.ValueMember = "Code";
            cboFacAircraftType.DisplayMember = "Aircraft Type";
            cboFacAircraftType.DataSource = dtAircraftType;

            // Until real data is read, the timestamp range runs from the 1970 epoch to FARFUTURE;
            // the LastTimestamp set on the next line is replaced straight away.
            emuData.FirstTimestamp = new DateTime(1970, 1, 1, 0, 0, 0);
            emuData.LastTimestamp = new DateTime();
            emuData.LastTimestamp = FARFUTURE;
            
            String sWinDir = Environment.GetFolderPath(System.Environment.SpecialFolder.Windows) + "\\";
            String sDLLname = sWinDir + "Factory.dll";
            String sDLLnameAlt = sWinDir + "R22R44_EMU_Factory.dll";
            // If both factory DLL names exist, the alternate name wins.
            if (File.Exists(sDLLname) || File.Exists(sDLLnameAlt))
            {
                if (File.Exists(sDLLnameAlt))
                    sDLLname = sDLLnameAlt;
                LoadFactoryDLL(sDLLname);
                bTechSupport = true;
                mnuTechSupport.Visible = true;
            }
            else
            {
                //hide factory tabs
                tabControl1.TabPages.Remove(tabFactory);
                // Without a factory DLL, TechSupport.dll alone still shows the tech support menu;
                // with neither DLL, the raw data tabs and the smoothing menu item are removed as
                // well.
                tabControl1.TabPages.Remove(tabFactory2);
                if (File.Exists(sWinDir + "\\TechSupport.dll"))
                {
                    bTechSupport = true;
                    mnuTechSupport.Visible = true;
                }
                else
                {
                    bTechSupport = false;
                    this.settingsToolStripMenuItem.DropDownItems.Remove(this.mnuShowSmooth);
                    tabControl1.TabPages.Remove(tabRawData);
                    tabExcGraphData.TabPages.Remove(tabData);
                    tabFlightGraphData.TabPages.Remove(tabFlightData);
                }
            }
            // Double buffering cuts flicker when these grids redraw many rows.
            MakeDataGridViewDoubleBuffered(tblRawData);
            MakeDataGridViewDoubleBuffered(tblFlight);
            MakeDataGridViewDoubleBuffered(tblExceed);
            MakeDataGridViewDoubleBuffered(tblSensorData);

            SetTermperatureScale();
        }

        private void Form1_Shown(object sender, EventArgs e)
        {
            // Zoom and pan are wired once the form is shown, and each group's scales are set right
            // after its charts are wired.
            plotEngine.EnableZoomAndPanControls(ChartCursorSelected, ChartCursorMoved);
            plotTemps.EnableZoomAndPanControls(ChartCursorSelected, ChartCursorMoved);
            plotPressure.EnableZoomAndPanControls(ChartCursorSelected, ChartCursorMoved);
            plotEGTs.EnableZoomAndPanControls(ChartCursorSelected, ChartCursorMoved);
            SetFlightGraphScales();
            plotExcEngine.EnableZoomAndPanControls(ChartCursorSelected, ChartCursorMoved);
            plotExcTemps.EnableZoomAndPanControls(ChartCursorSelected, ChartCursorMoved);
            plotExcPressure.EnableZoomAndPanControls(ChartCursorSelected, ChartCursorMoved);
            plotExcEGTs.EnableZoomAndPanControls(ChartCursorSelected, ChartCursorMoved);
            SetExceedGraphScales();
            // A file passed on the command line takes precedence, and no USB connection is tried
            // in that case.
            if (_launch_filename != "")
            {
                Do_LoadDataFile(_launch_filename);
            }
            else
            {
                // Tab visibility follows whether a unit could be opened.
                if (ConnectEMU())
                    ShowTabs();
                else
                    HideTabs();
            }
        }

        private void MakeDataGridViewDoubleBuffered(DataGridView ctl)
        {
            // DoubleBuffered is a protected property, so it is set through reflection with
            // NonPublic, Instance and SetProperty.
            typeof(DataGridView).InvokeMember(
              "DoubleBuffered",
              System.Reflection.BindingFlags.NonPublic |
              System.Reflection.BindingFlags.Instance |
              System.Reflection.BindingFlags.SetProperty,
              null,
              ctl,
              new object[] { true });
        }

        private void LoadFactoryDLL(string sDLLFile)
        {
            // The assembly must contain R22R44_EMU_Factory.Factory with a parameterless
            // constructor for CreateInstance to build it.
            Assembly assembly = Assembly.LoadFile(sDLLFile);
            System.Type type = assembly.GetType("R22R44_EMU_Factory.Factory");
            Factory = Activator.CreateInstance(type);
        }

        private void ParseMaxs(string sVarName, string sValue)
        {
            // Expects sValue as comma-separated value,date pairs, for example "110.5,d1,98.0,d2",
            // where each date uses sDTmFormat; the number of items must be even.
            char[] CommaSep = new char[1];
            CommaSep[0] = ",".ToCharArray()[0];

            // An empty string is not an error and adds nothing.
            if (sValue.Length == 0)
                return;

            string[] ValueList = sValue.Split(CommaSep);
            if (ValueList.Length == 0) return;
            if ((ValueList.Length & 1) == 1)  //should have an even number of value-date pairs
            {
                MessageBox.Show(sVarName + " data is invalid.");
                return;
            }
            for (int i = 0; i < ValueList.Length; i++)
            {
                bool bValid = true;
                Exceedance MaxValue = new Exceedance();

                // A value that fails to parse shows a message and adds nothing for this item.
                if (!float.TryParse(ValueList[i], out MaxValue.fValue))
                {
                    MessageBox.Show(sVarName + " value is invalid!");
                    bValid = false;
                }
                else
                {
                    // Moves i onto the date of the pair; the for loop's own increment then moves
                    // to the next value.
                    i++;  //get the next pair
                    string sDate = ValueList[i].Trim();
                    DateTime dt = new DateTime();
                    // TryParseExact leaves DateTime.MinValue on failure, which the next check
                    // detects.
                    DateTime.TryParseExact(sDate, sDTmFormat, new CultureInfo("en-US"), DateTimeStyles.None, out dt);
                    if (dt == DateTime.MinValue)
                    {
                        MessageBox.Show(sVarName + " date is invalid!");
                        bValid = false;
                    }
                    else
                    {
                        MaxValue.dtWhen = dt;
                    }
                }

                if (bValid)
                {
                    // sVarName picks the target list; a name other than these five parses but
                    // stores nothing.
                    switch (sVarName)
                    {
                        case "MaxRotor":
                            emuData.MaxRotor.Add(MaxValue);
                            break;
                        case "MaxEngine":
                            emuData.MaxEngine.Add(MaxValue);
                            break;
                        case "MaxCHT":
                            emuData.MaxCHT.Add(MaxValue);
                            break;
                        case "MaxOT":
                            emuData.MaxOT.Add(MaxValue);
                            break;
                        case "MaxEGT":
                            emuData.MaxEGT.Add(MaxValue);
                            break;
                    }
                }
            }
        }

        private void TabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Each tab change refreshes the tab contents.
            RefreshTabs();
        }

        private void TabControl1_Selecting(object sender, TabControlCancelEventArgs e)
        {

        }

        private void UpdateTechnicianTab()
        {
            // The timer runs even without a unit; its tick handler returns early while usbdevice
            // is null.
            tmrTechnician.Enabled = true;
            btnSetEmuDateTime.Text = "Set EMU Date and Time To: " + DateTime.UtcNow.ToString(sDTFormat) + " UTC";
            // Without a unit or a software version read from it, all actions that write to the
            // unit are disabled.
            if (usbdevice == null || emuData.SWversion.Length == 0)
            {
                btnMechanicsReset.Enabled = false;
                btnSetEmuDateTime.Enabled = false;
                grpSetNewID.Enabled = false;
                return;
            }
            btnMechanicsReset.Enabled = true;
            btnSetEmuDateTime.Enabled = true;
            grpSetNewID.Enabled = true;
            string sID = GetIdentifier();
            lblMechEMUID.Text = "Current EMU ID: \"" + sID + "\"";
            char c_AircraftType = emuData.AircraftTypeCode;
            lblTechAircraftType.Text = "Aircraft Type: " + GetAircraftType(c_AircraftType, false);
            // The unit's type code is looked up in the table; the placeholder row or a code not in
            // the table opens the group for setting a new ID.
            DataRow[] rows = dtAircraftType.Select("Code = '" + c_AircraftType + "'");
            if (rows.Length > 0)
            {
                int ix = dtAircraftType.Rows.IndexOf(rows[0]);
                if (ix == 0)    //unknown aircraft
                    grpSetNewID.Visible = true;
                else if (ix > 0)
                {
                    cboAircraftType.SelectedIndex = ix;
                }
            }
            else
                grpSetNewID.Visible = true;

            lblTechAircraftSerial.Text = "Aircraft Serial No: " + emuData.AircraftSerialNumber;
            // Only an empty serial box is prefilled from the unit, so text the user has typed is
            // kept.
            if(txtTechAircraftSerial.Text.Trim().Length == 0)
            {
                if (emuData.AircraftSerialNumber.Length > 0)
                    txtTechAircraftSerial.Text = emuData.AircraftSerialNumber;
            }
            // Setting an ID needs both a real aircraft type (index above 0) and a non-blank
            // serial; the two handlers below apply the same rule.
            if (cboAircraftType.SelectedIndex > 0 && txtTechAircraftSerial.Text.Trim().Length > 0)
                btnSetEMUID.Enabled = true;
            else
                btnSetEMUID.Enabled = false;
            // The RTC calibration controls appear only when the unit's version supports
            // calibration.
            if (bFF_CalRTC)
            {
                btnCalibrateRTC.Visible = true;
                txtCalibrationProgress.Visible = true;
            }
            else
            {
                btnCalibrateRTC.Visible = false;
                txtCalibrationProgress.Visible = false;
            }
        }

        private void txtTechAircraftSerial_TextChanged(object sender, EventArgs e)
        {
            if (cboAircraftType.SelectedIndex > 0 && txtTechAircraftSerial.Text.Trim().Length > 0)
                btnSetEMUID.Enabled = true;
            else
                btnSetEMUID.Enabled = false;
        }

        private void cboAircraftType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Only acts while the technician tab is shown.
            if(tabControl1.SelectedTab.Name == "tabTechnician")
            {
                if (cboAircraftType.SelectedIndex > 0 && txtTechAircraftSerial.Text.Trim().Length > 0)
                    btnSetEMUID.Enabled = true;
                else
                    btnSetEMUID.Enabled = false;
            }
        }

        private void BtnSetEMUID_Click(object sender, EventArgs e)
        {
            if (usbdevice == null)
                return;
            // The prompt must be confirmed with OK before anything is written.
            if (MessageBox.Show("This will set a new EMU ID!\nAre you SURE?", "Setting EMU ID",
                    MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) != DialogResult.OK)
                return;
            // Builds the ID as type code, space, serial, space; for example type B with serial
            // 1234 gives "B 1234 ".
            string sID = (string)dtAircraftType.Rows[cboAircraftType.SelectedIndex]["Code"];
            sID += " " + txtTechAircraftSerial.Text + " ";
            // After the ID is written, the limits are set, then the summary is read back from the
            // unit so the tab shows what the unit now holds.
            SetEMUID(sID);
            SetLimits();
            GetSummaryEMUData();
            UpdateTechnicianTab();
        }

        private void SetEMUID(string sID)
        {
            // Round-tripping through ASCII turns any non-ASCII character into '?' before the ID is
            // sent.
            System.Text.ASCIIEncoding asciiEncoding = new System.Text.ASCIIEncoding();
            byte[] id = asciiEncoding.GetBytes(sID);
            char[] id_char = asciiEncoding.GetChars(id);
            // The ID sent is exactly 20 chars: shorter IDs are padded with '\0' and longer ones
            // are cut.
            Array.Resize(ref id_char, 20);
            registerAPI.SetIdentifier(id_char);
            emuData.Identifier = sID;
            // The first char of the ID is taken as the type code and the second space-separated
            // word as the serial; "B 1234 " splits into "B", "1234", "", giving serial "1234".
            emuData.AircraftTypeCode = sID[0];
            string[] IDparts = sID.Split(' ');
            emuData.AircraftSerialNumber = IDparts[1];
            emuData.AircraftType = GetAircraftType(emuData.AircraftTypeCode, true);
        }

        private void btnMechanicsReset_Click(object sender, EventArgs e)
        {
            if (usbdevice == null)
                return;
            // The summary is read again whether the reset succeeded or not.
            if (registerAPI.SetMechanicReset())
            {
                MessageBox.Show("Mechanic Reset completed successfully", "Mechanic Reset", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            else
            {
                MessageBox.Show("Error during Mechanic Reset", "Mechanic Reset Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            GetSummaryEMUData();
        }

        private void TmrTechnician_Tick(object sender, EventArgs e)
        {
            if (usbdevice == null)
                return;

            // EMU time uses the precise read when the version supports it; the difference is EMU
            // minus PC, so a positive value means the EMU clock is ahead.
            DateTime dtEMU = bFF_GetPreciseTime ? GetPreciseTime() : GetDateTime();
            DateTime dtUtcNow = HighResolutionDateTime.IsAvailable ? HighResolutionDateTime.UtcNow : DateTime.UtcNow;
            TimeSpan dtDiff = dtEMU - dtUtcNow;

            lblEMUDateTimeValue.Text = "Current EMU Date and Time: " + dtEMU.ToString(sDTFormat) + " UTC";
            btnSetEmuDateTime.Text = "Set EMU Date and Time to: " + dtUtcNow.ToString(sDTFormat) + " UTC";
            lblTechDiff.Text = "Difference: " + dtDiff.TotalSeconds.ToString("0.##0");
            // While a calibration runs, each tick reads the unit's calibration status byte 0 to 4
            // and shows its stage; the tick slows to 1 s while it runs and goes back to 250 ms
            // when status 0 (complete) is read.
            if (bCalibrating)
            {
                byte[] cal_status = registerAPI.GetRTCInternalCalibration();
                switch (cal_status[0])
                {
                    case 0: //cal complete
                        bCalibrating = false;
                        btnCalibrateRTC.Enabled = true;
                        tmrTechnician.Interval = 250;
                        txtCalibrationProgress.Text = "Completed.";
                        break;
                    case 1: //just starting
                        txtCalibrationProgress.Text = "Starting RTC Internal Calibration.";
                        tmrTechnician.Interval = 1000;
                        break;
                    case 2: //waiting for CIC time to run down
                        // The CIC countdown is byte 3 of the TCR read.
                        byte[] tcr = GetTCR();
                        byte cic = tcr[3];
                        txtCalibrationProgress.Text = "Waiting for CIC to count down to 0.  Current CIC: " + cic.ToString("##0");
                        break;
                    case 3: //measurng EMU RTC drift
                        txtCalibrationProgress.Text = "Measuring RTC drift over 10 seconds.";
                        break;
                    case 4: //ready to calc cal
                        txtCalibrationProgress.Text = "Calculating correction factors.";
                        break;
                }
            }
        }

        private void BtnSetEmuDateTime_Click(object sender, EventArgs e)
        {
            if (usbdevice == null)
                return;
            // The timer is stopped while the time is written, so no tick reads the clock
            // mid-update.
            tmrTechnician.Enabled = false;
            DateTime dtNow;
            if (HighResolutionDateTime.IsAvailable)
                dtNow = HighResolutionDateTime.UtcNow;
            else
                dtNow = DateTime.UtcNow;
            if (bFF_SetPreciseTime)
                registerAPI.SetPreciseDateTime(dtNow);
            else
                registerAPI.SetDateTime(dtNow);
            tmrTechnician.Enabled = true;
        }

        private void btnCalibrateRTC_Click(object sender, EventArgs e)
        {
            if (usbdevice == null)
                return;
            // Only starts the calibration on the unit; TmrTechnician_Tick tracks progress through
            // bCalibrating and re-enables the button.
            registerAPI.SetRTCInternalCalibration();
            bCalibrating = true;
            btnCalibrateRTC.Enabled = false;
        }

        private void UpdateFactoryTab()
        {
            char c_AircraftType;
            string type;
            DataRow[] rows;
            int ix;
            if (bFF_GetPreciseTime)
            {
                grpRTCCallibration.Visible = true;
                tmrFactory.Enabled = true;
                byte[] tcr = GetTCR();
                // TCR byte 1 holds CIR and byte 0 holds TCR.
                int CIR_EEPROM = tcr[1];                //this is an unsigned value
                // The cast to sbyte reads TCR as signed, so a stored byte of 0xF6 shows as -10.
                int TCR_EEPROM = ((sbyte)tcr[0]);

                this.txtNewCIR.Text = CIR_EEPROM.ToString();
                this.txtNewTCR.Text = TCR_EEPROM.ToString();
            }
            else
            {
                grpRTCCallibration.Visible = false;
                tmrFactory.Enabled = false;
            }
            lblFacCurrentEMUID.Text = "Current EMU ID: \"" + emuData.Identifier + "\"";
            c_AircraftType = emuData.AircraftTypeCode;
            lblFacAircraftType.Text = "Aircraft Type: " + GetAircraftType(c_AircraftType, false);
            // The Trigger columns of a table row are shown; when the EMU's code is found and the
            // combo is still on the placeholder, the combo jumps to that row and rows keeps the
            // EMU's own row.
            rows = dtAircraftType.Select("Code = '" + c_AircraftType + "'");
            if (rows.Length > 0)
            {
                ix = dtAircraftType.Rows.IndexOf(rows[0]);
                if (ix > 0 && cboFacAircraftType.SelectedIndex == 0)    //unknown aircraft
                    cboFacAircraftType.SelectedIndex = ix;
                else if (cboFacAircraftType.SelectedIndex > 0)
                {
                    // Otherwise a chosen combo type overrides the EMU's type for the limits shown.
                    type = (string)cboFacAircraftType.SelectedValue;
                    rows = dtAircraftType.Select("Code = '" + type + "'");
                }
                else
                    rows = dtAircraftType.Select("Code = '" + '\0' + "'");
                lblFacRotorLimit.Text = "Rotor Frequency Limit: " + rows[0]["Rotor Freq Trigger"].ToString();
                lblFacEngineLimit.Text = "Engine Frequency Limit: " + rows[0]["Engine Freq Trigger"].ToString();
                lblFacCHTLimit.Text = "Cylinder Head Temp Limit: " + rows[0]["CHT Trigger"].ToString();
                lblFacOTLimit.Text = "Oil Temperature Limit: " + rows[0]["Oil Temp Trigger"].ToString();
            }
            if (txtFacAircraftSerial.Text.Trim().Length == 0)
            {
                if (emuData.AircraftSerialNumber.Length > 0)
                    txtFacAircraftSerial.Text = emuData.AircraftSerialNumber;
            }
            if (cboFacAircraftType.SelectedIndex > 0)
                grpSetLimits.Visible = true;
            else
            {
                grpSetLimits.Visible = false;
                lblFacAircraftType.Text = "Aircraft Type: " + "Not Specified";
            }
            if (cboFacAircraftType.SelectedIndex > 0 && txtFacAircraftSerial.Text.Trim().Length > 0)
                btnFacSetEMUID.Enabled = true;
            else
                btnFacSetEMUID.Enabled = false;
            // The limits the unit holds now are read only while it is connected, beside the table
            // values shown above.
            if (usbdevice != null)
            {
                lblFacCurRotorLimit.Text = "Rotor Frequency Limit: " + GetRotorLimit().ToString();
                lblFacCurEngLimit.Text = "Engine Frequency Limit: " + GetEngineLimit().ToString();
                lblFacCurCHTLimit.Text = "Cylinder Head Temp Limit: " + GetCHTLimit().ToString();
                lblFacCurOTlimit.Text = "Oil Temperature Limit: " + GetOTLimit().ToString();
            }
            else
            {
                lblFacCurRotorLimit.Text = "Not Connected";
                lblFacCurEngLimit.Text = "";
                lblFacCurCHTLimit.Text = "";
                lblFacCurOTlimit.Text = "";
            }
        }

        private void TmrFactory_Tick(object sender, EventArgs e)
        {
            if (usbdevice == null)
                return;

            // The display needs precise time reads, so it does nothing on older versions.
            if (!bFF_GetPreciseTime)
                return;
            DateTime dtEMU = bFF_GetPreciseTime ? GetPreciseTime() : GetDateTime();
            DateTime dtUtcNow = HighResolutionDateTime.IsAvailable ? HighResolutionDateTime.UtcNow : DateTime.UtcNow;
            TimeSpan dtDiff = dtEMU - dtUtcNow;
            double milliSec = dtDiff.TotalMilliseconds;
            lblMechTimeDifference.Text = string.Format("Difference: {0:000} ms", milliSec);
            DateTime dtCalibStart = GetRTCCalibration();
            // GetRTCCalibration returns EPOCH when no calibration start has been recorded.
            if (dtCalibStart != EPOCH)
            {
                // Elapsed time since the stored calibration start, shown in seconds and as days,
                // hours, minutes and seconds.
                dtDiff = dtUtcNow - dtCalibStart;
                string txtCalibStarted = string.Format("Calibration updated at: \n{0:dd-MM-yyyy HH:mm:ss.fff} \nElapsed Time: {1:#,##0} seconds \n({2:%d} Days, {2:%h}h {2:%m}m {2:%s}s)",
                    dtCalibStart, dtDiff.TotalSeconds, dtDiff);
                lblCalibrationStarted.Text = txtCalibStarted;
            }
            // get the EMU temp
            ConvSensor_t convSensors = registerAPI.GetConvSensor();
            byte[] tcr = GetTCR();
            byte CIC = tcr[3];
            lblCurCIC.Text = "CIC: " + CIC.ToString("##0");
            string sEMUtemp = string.Format("EMU Temp: {0:0.0} °C", convSensors.tempDegC);
            lblTempTCR.Text = sEMUtemp;
        }

        private void btnRTCStartCallibrate_Click(object sender, EventArgs e)
        {
            DateTime dtNow;
            // Clears the correction register first, so the CIC countdown starts from a known
            // state.
            SetTCR(0);      //Just in case it was not properly cleared before
            byte[] tcr = GetTCR();
            //setup the display progress bar
            this.progressBar1.Maximum = tcr[3] >= 2 ? tcr[3] : 10;
            progressBar1.Value = progressBar1.Maximum;
            string sProgress = "Waiting for CIC register to count down...";
            this.lblStatus.Text = sProgress;
            this.Refresh();
            // Busy-polls the unit until CIC reaches 1 or 0; DoEvents keeps the window responsive
            // during the wait.
            do
            {
                tcr = GetTCR();
                byte cic = tcr[3];
                progressBar1.Value = cic;
                lblStatus.Text = sProgress + " CIC: " + cic.ToString();
                Application.DoEvents();
            } while (tcr[3] > 1);
            progressBar1.Value = 1;
            lblStatus.Text = "Waiting for seconds to tick over...";
            //we should be almost synchronized.  Just a short delay to get the ms approximately the same
            Thread.Sleep(1);
            // The factory timer is stopped so its reads do not fall between setting the time and
            // storing the start.
            tmrFactory.Enabled = false; //stop the callibration corrected clock ticks
            if (HighResolutionDateTime.IsAvailable)
                dtNow = HighResolutionDateTime.UtcNow;
            else
                dtNow = DateTime.UtcNow;
            if (bFF_SetPreciseTime)
                registerAPI.SetPreciseDateTime(dtNow);
            else
                registerAPI.SetDateTime(dtNow);
            //Now save the EMU time for later cross-check.
            //This date-time will be copied into the RTC_Calibration bytes (address 0x20 to 0x23)
            registerAPI.SetRTCCalibration(dtNow);

            progressBar1.Value = 0;     //Clear the iteration status box
            progressBar1.Maximum = 100;
            // verify just how much the current corrections impact the clock drift
            // get the time again to see where they are not in sync
            DateTime dtEMU = bFF_GetPreciseTime ? GetPreciseTime() : GetDateTime();
            DateTime dtUtcNow = HighResolutionDateTime.IsAvailable ? HighResolutionDateTime.UtcNow : DateTime.UtcNow;
            // This difference is PC minus EMU, the reverse sign of the timer displays.
            TimeSpan dtDiff = dtUtcNow - dtEMU;
            double milliSec = dtDiff.TotalMilliseconds;
            lblStatus.Text = string.Format("Time Diff at start of calibration: {0:G8} ms", milliSec);
            tcr = GetTCR();
            txtNewCIR.Text = tcr[1].ToString();
            txtNewTCR.Text = ((sbyte)tcr[0]).ToString();
            tmrFactory.Enabled = true;
        }

        private void btnRTCFinishCalibration_Click(object sender, EventArgs e)
        {
            DateTime dtCalEmuStart = GetRTCCalibration();
            // Finishing needs the start time written by btnRTCStartCallibrate_Click; without it
            // the method returns at once.
            if (dtCalEmuStart == EPOCH)     //this indicates we have not done the initial sync set.  We need dt_sync_start
                return;
            DateTime dtEMU, dtCalActualStart;
            int NewCIR = 0;
            int NewTCR = 0;
            const int repeat_count = 10;
            double milliseconds;
            string txtResult;
            string sCRLF = Environment.NewLine;
            Stopwatch swCalibration;
            double err, err_sec;
            double dAvgErrMeasure = 0, dAvgSqrErrMeasure = 0, dErrSqrErrMeasure = 0;
            double StdDevErrMeasure;

            //we should be synchronized with UTC.            

            double err_rate, new_comp, new_err_rate;
            int x, y;
            byte[] tcr = GetTCR();
            double newCIR, newTCR, newRatio;
            newCIR = tcr[1];   //unsigned value
            newTCR = (sbyte)tcr[0]; //signed value
            // The ratio of the correction now in the register, used below to refer the measured
            // rate back to the uncorrected clock.
            newRatio = RTC_CompFactor(newCIR, newTCR);
            milliseconds = 0;
            for (int i = 0; i < repeat_count; i++)
            {   //Set up for 1ms measurement resolution
                swCalibration = Stopwatch.StartNew();

                // Each sample removes half the stopwatch round-trip from the EMU time, taking the
                // read to land midway through the call.
                dtEMU = GetPreciseTime();                                   //get the current EMU time.  This read takes about 1ms
                double swTicks = (double)swCalibration.ElapsedTicks / (double)Stopwatch.Frequency;  //calculate the elapsed time in the stopwatch timesteps
                dtEMU = dtEMU.AddSeconds(-swTicks / 2);                     //if we assume the EMU took 1/2 the sw time between the EMU read and the SW hitting
                                                                            //then we can remove that from the EMU clock
                dtCalActualStart = HighResolutionDateTime.IsAvailable ? HighResolutionDateTime.UtcNow : DateTime.UtcNow; //get the actual PC time.  This takes some time, but we'll estimate with the stopwatch

                milliseconds = (dtCalActualStart - dtCalEmuStart).TotalMilliseconds;       //should be a long number of several hours (divide by 1000 for # of seconds)
                double ms2 = (dtEMU - dtCalEmuStart).TotalMilliseconds;
                double offset = (dtEMU - dtCalActualStart).TotalMilliseconds;
                // Rate of EMU elapsed time to PC elapsed time since the start; for example
                // 3,600,036 ms on the EMU against 3,600,000 ms on the PC gives 1.00001.
                double error_rate = ms2 / milliseconds;

                dAvgErrMeasure += error_rate;
                // Despite its name, this sums the raw offsets; together with the sum of squares it
                // gives the mean and sample standard deviation below.
                dAvgSqrErrMeasure += offset;
                dErrSqrErrMeasure += (offset * offset);

                txtResult = string.Format("Elapsed time {0:#,0.000} seconds", (milliseconds / 1000)) + sCRLF;
                txtResult += string.Format("Clock drift is {0:#,0.000} ms", offset) + sCRLF;
                txtResult += string.Format("Measurement {0:#,0} of {1:#,0}", i, repeat_count) + sCRLF;
                txtCalibSearch.Text = txtResult;
                txtCalibSearch.Refresh();
                //This extra delay to show the user what's happening
                do { } while (swCalibration.ElapsedMilliseconds < (1000/repeat_count));
            }

            err_rate = dAvgErrMeasure / repeat_count;
            err = dAvgSqrErrMeasure / repeat_count;
            // Sample standard deviation from sums: sqrt((sum of squares - sum squared / n) / (n -
            // 1)) with n = 10.
            StdDevErrMeasure = Math.Sqrt((dErrSqrErrMeasure - dAvgSqrErrMeasure * dAvgSqrErrMeasure / repeat_count) / (repeat_count - 1));

            // Multiplying by the present correction ratio gives the rate the clock would have with
            // no correction.
            err_rate *= newRatio;
            // Mean offset divided by elapsed milliseconds gives a dimensionless rate; times 1e6 it
            // is microseconds per second.
            err_sec = err / milliseconds;
            txtResult = string.Format("Elapsed time {0:#,0.000} seconds", (milliseconds / 1000)) + sCRLF;
            txtResult += string.Format("Average Clock drift is {0:#,0.000} +/- {1:0.00} ms", err, StdDevErrMeasure);
            txtResult += string.Format(",  or  {0:F6} us / s.", err_sec * 1000000.0) + sCRLF;

            //EMU_UTC = UTC * (1 + err_rate)
            //if err_rate > 0, we need to a positive compensatin factor (burn more ticks per second) and vise versa
            //      This is because we are trying to compensate the UTC time
            //      EMU_UTC = UTC * (1 + comp_factor)
            //EMU_UTC = UTC - ErrorSlop

            //Our goal is to get a comp factor to move the err_rate to zero.
            //By definition err_rate_new = err_rate_old + err_slop
            //comp_factor = erate_rate_needed = -err_rate--old     (err_slop is a fixed value)
            //The compensation factor may not be an option as it is only +ve.
            //RTC MSB + LSB, give us 7 valid bits.  This gives us 128 steps between -1 and +1.  A comp factor of 1/128.

            double minDiff = 10;
            // Brute-force search over CIR 0 to 60 and every signed TCR value, keeping the pair
            // whose factor brings err_rate times factor closest to 1; ties keep the first pair
            // found.
            for (x = 0; x <= 60; x++)
            {   //try all possibilities for CIR register
                for (y = -128; y <= 127; y++)
                {   //try all possibilities for TCR register.  i.e. try TCR and CIR (3rd byte of TCR)
                    new_comp = RTC_CompFactor(x, y);
                    new_err_rate = Math.Abs(1 - err_rate * new_comp);
                    if (new_err_rate < minDiff)
                    {   //we found a better rate simulated rate
                        minDiff = new_err_rate;
                        NewCIR = x;
                        NewTCR = y;
                    }
                }
            }
            new_comp = RTC_CompFactor(NewCIR, NewTCR);
            new_err_rate = minDiff;
            new_err_rate *= 10;     //remain consistent with tutorial example of 0.000019598
            txtResult += "Current CIR: " + newCIR.ToString() + " TCR: " + newTCR.ToString() + "    Cur Ratio:  " + newRatio.ToString("0.000000000000") + sCRLF;
            txtResult += "Optimal CIR: " + NewCIR.ToString() + " TCR: " + NewTCR.ToString();
            txtResult += string.Format("   New Comp Factor: {0:0.000000000000} ", new_comp) + "   " + sCRLF;
            txtResult += string.Format("Correction:  {0:0.000000000} ", (new_comp * err_rate)) + sCRLF;
            txtResult += sCRLF + "Current Error:   Estimated Error:" + sCRLF;
            // Each row scales the same rate: times 1e6 for µs/s, times 86,400,000 for ms/day,
            // times 86,400 × 30 for s/month and times 86,400 × 365.25 for s/year.
            txtResult += string.Format(" {0,13:N3} {1,11:N3} microseconds / second.", (err_sec * 1E6), (new_err_rate*1E6)) + sCRLF;
            txtResult += string.Format(" {0,13:N3} {1,11:N3} milliseconds / day.", (err_sec * 86400 * 1000), (new_err_rate * 86400 * 1000)) + sCRLF;
            txtResult += string.Format(" {0,13:N3} {1,11:N3} seconds / month.", (err_sec * 86400 * 30), (new_err_rate*86400*30)) + sCRLF;
            txtResult += string.Format(" {0,13:N3} {1,11:N3} seconds / year.", (err_sec * 86400 * 365.25), (new_err_rate * 86400 * 365.25)) + sCRLF;
            txtCalibSearch.Text = txtResult;

            // The best pair only fills the text boxes; btnUpdateRTCCalibration_Click writes it to
            // the unit.
            txtNewCIR.Text = NewCIR.ToString();
            txtNewTCR.Text = NewTCR.ToString();

        }

        private double RTC_CompFactor(double c, double t)
        {
            // The factor is 1 + t / ((c + 1)(32768 - t)); t = 0 gives 1 for any c, and c = 1, t =
            // 16 gives 1 + 16/65504 ≈ 1.000244.
            const double dCallibrationScale = 32768;    // this is 2^15.  The RTC is not WDT or standard binary bits.
            // Adding 1 to c keeps the divisor non-zero when c is 0; larger c shrinks the effect of
            // each t step.
            const int c_factor = 1;
            double comp = 1.0 + t / ((c + c_factor) * (dCallibrationScale - t));
            return comp;
        }

        private void txtNewCIR_TextChanged(object sender, EventArgs e)
        {
            byte v;
            // Red text marks CIR that will not parse as a byte, 0 to 255, the same test
            // btnUpdateRTCCalibration_Click applies.
            if (!byte.TryParse(txtNewCIR.Text, out v))
                txtNewCIR.ForeColor = Color.Red;
            else
                txtNewCIR.ForeColor = Color.Black;
        }

        private void txtNewTCR_TextChanged(object sender, EventArgs e)
        {
            sbyte v;
            // Red text marks TCR that will not parse as a signed byte, -128 to 127.
            if (!sbyte.TryParse(txtNewTCR.Text, out v))
                txtNewTCR.ForeColor = Color.Red;
            else
                txtNewTCR.ForeColor = Color.Black;
        }

        private void btnUpdateRTCCalibration_Click(object sender, EventArgs e)
        {
            DateTime dtEMU;
            byte newCIR;
            sbyte newTCR;
            if (!byte.TryParse(txtNewCIR.Text, out newCIR))
            {
                lblStatus.Text = "Invalid value for new CIR!";
                return;
            }
            if (!sbyte.TryParse(txtNewTCR.Text, out newTCR))
            {
                lblStatus.Text = "Invalid value for new TCR!";
                return;
            }
            // CIR goes in bits 8 to 15 and TCR's two's complement byte in bits 0 to 7; CIR 5 with
            // TCR -3 gives 0x05FD.
            uint newTCR_CIR = ((uint)(newCIR & 0xFF)) << 8 | ((uint)((byte)(newTCR) & 0xFF));
            SetTCR(newTCR_CIR);
            if (HighResolutionDateTime.IsAvailable)
                dtEMU = HighResolutionDateTime.UtcNow;
            else
                dtEMU = DateTime.UtcNow;
            // After the new correction is written, the EMU clock is reset to PC time and this
            // moment is stored as the new calibration start, so later drift measurements cover
            // only the new setting.
            if (bFF_SetPreciseTime)
                registerAPI.SetPreciseDateTime(dtEMU);
            else
                registerAPI.SetDateTime(dtEMU);
            registerAPI.SetRTCCalibration(dtEMU);
        }

        private void txtFacAircraftSerial_TextChanged(object sender, EventArgs e)
        {
            // Unlike the technician tab, any text counts here, including blanks only.
            if (txtFacAircraftSerial.Text.Length > 0 && cboFacAircraftType.SelectedIndex > 0)
                btnFacSetEMUID.Enabled = true;
            else
                btnFacSetEMUID.Enabled = false;
        }

        private void cboFacAircraftType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (tabControl1.SelectedTab.Name == "tabFactory")
            {
                // Changes only the local type code, with no write to the unit, so UpdateFactoryTab
                // shows the chosen type's triggers.
                if (cboFacAircraftType.SelectedIndex > 0)
                    emuData.AircraftTypeCode = ((string)dtAircraftType.Rows[cboFacAircraftType.SelectedIndex]["Code"])[0];
                UpdateFactoryTab();
            }
        }

        private bool ConnectEMU()
        {
            // UsbFinderAppl selects which device is opened; no match leaves the form disconnected
            // and returns false.
            UsbDevice device = UsbDevice.OpenUsbDevice(UsbFinderAppl);
            if (device == null)
            {
                usbdevice = null;
                UpdateStatus();
                return false;
            }
            usbdevice = new USBDevice(device);
            usbdevice.Open();
            registerAPI = new RegisterClient(usbdevice);
            // The version must be read before the feature flags are set, and the flags before
            // GetSummaryEMUData, which picks precise or plain time reads from them.
            registerAPI.emuSWVersion = GetLongSWVersion();
            SetFeatureFlags(registerAPI.emuSWVersion);
            LimitAircraftTypes();
            GetSummaryEMUData();
            UpdateStatus();
            return true;
        }

        private void DisconnectEMU()
        {
            if (usbdevice != null)
                usbdevice.CloseDevice();
            usbdevice = null;
            // A client built without a device replaces the connected one.
            registerAPI = new RegisterClient();
        }

        private void GetSummaryEMUData()
        {
            // Needs a connected unit, since usbdevice.SerialString is read below; the identifier
            // is read before the serial, and the type code before the type name, because each is
            // derived from the other.
            emuData.SWversion = GetSWVersion();
            emuData.lSWVersion = GetLongSWVersion();
            emuData.Identifier = GetIdentifier();
            emuData.AircraftTypeCode = GetAircraftTypeCode();
            emuData.AircraftType = GetAircraftType(emuData.AircraftTypeCode, false);
            emuData.AircraftSerialNumber = GetAircraftSerial(emuData.Identifier);
            emuData.EMUDateTime = bFF_GetPreciseTime ? GetPreciseTime() : GetDateTime();
            emuData.RecordHours = GetRecordHours();
            emuData.RecordCount = GetRecordCount();
            emuData.LastMechanicReset = GetMechanicReset();
            emuData.ExceedanceFlags = GetExceedanceFlags();
            emuData.RotorLimit = GetRotorLimit();
            emuData.EngineLimit = GetEngineLimit();
            emuData.CHTLimit = GetCHTLimit();
            emuData.OTLimit = GetOTLimit();
            emuData.EGTLimit = GetEgtLimit();
            emuData.EMUInternalID = usbdevice.SerialString;
            // The first log time is searched across the whole range from EPOCH to FARFUTURE; the
            // last is taken as the unit's current clock.
            emuData.FirstTimestamp = ReadSingleEMUDateTime(EPOCH, FARFUTURE);
            emuData.LastTimestamp = emuData.EMUDateTime;
        }

        private void SetFeatureFlags(long lSWVersion)
        {
            // Governor volts exist only on these two exact builds, and system volts from build 8
            // on except those two.
            bFF_GovVolts = lSWVersion == 0x0103000f || lSWVersion == 0x01030010;   // 1.3.0.15, 1.3.0.16
            bFF_GovEnable = bFF_GovVolts;
            bFF_SysVolts = lSWVersion >= 0x01030008 && !bFF_GovVolts;             // 1.3.0.8
            bFF_GovSwitch = lSWVersion >= 0x0103000b;                              // 1.3.0.11
            bFF_MultiRead = lSWVersion >= 0x01030014;                              // 1.3.0.20
            // The version packs one field per byte, so a plain numeric >= compares versions in
            // order.
            bFF_ValidValueFlags = bFF_GetPreciseTime = bFF_SetPreciseTime = bFF_CalRTC = lSWVersion >= 0x01030015;   // 1.3.0.21
        }

        private static EMUData NewEMUData()
        {
            // Static so it can serve as the emuData field initializer as well as the reset in
            // ClearAllEMUData.
            return new EMUData
            {
                Identifier = "", SWversion = "", EMUInternalID = "", AircraftType = "", AircraftSerialNumber = "",
                MaxRotor = new List<Exceedance>(), MaxEngine = new List<Exceedance>(), MaxCHT = new List<Exceedance>(),
                MaxOT = new List<Exceedance>(), MaxEGT = new List<Exceedance>()
            };
        }

        private void ClearAllEMUData()
        {
            emuData = NewEMUData();
            // -1 marks the raw-item cache as holding no record.
            cachedRawItemRecord = -1;
            ResetFlightHistory();
            ResetExceedanceHistory();
        }

        // The flights and exceedances are built anew from the log by NewDataPostProcess
        private void ClearPreviousLogData()
        {
            // Only the raw log is dropped; the identity, limits and times in emuData stay.
            emuData.RawLogData = null;
            emuData.RawRecordCount = 0;
        }

        private void ClearLog(USBDevice device)
        {
            // A single-byte write to LogControl.
            device.WriteProcessor(MD46Register.LogControl, (byte)0x01);
        }

        private void ResetRecordedHours(USBDevice device)
        {
            // Writes four zero bytes to the FlightTime register.
            device.WriteProcessor(MD46Register.FlightTime, 4, new byte[4]);
        }

        private DataTable CreateLogDataTable()
        {
            // The table has 33 columns: the timestamp, 15 float readings, four flags held as
            // object, and 13 smoothed copies whose " Smooth" suffix keeps names such as CHT
            // unique.
            DataTable dt = new DataTable();
            dt.Columns.Add("TimeStamp", typeof(DateTime));
            foreach (string name in new string[] { "Rotor Hz", "Engine Hz", "CHT", "OT", "Outside Air Temp", "Ambient Air Temp",
                "Manifold Pressure", "Ambient Pressure", "EGT1", "EGT2", "EGT3", "EGT4", "EGT5", "EGT6", "Governor" })
                dt.Columns.Add(name, typeof(float));
            foreach (string name in new string[] { "Gov Enable", "Gov Switch", "Valid Flags", "Spare" })
                dt.Columns.Add(name, typeof(object));
            foreach (string name in new string[] { "Rotor", "Engine", "CHT", "OT", "Outside Air Temp", "Manifold Pressure",
                "Ambient Pressure", "EGT1", "EGT2", "EGT3", "EGT4", "EGT5", "EGT6" })
                dt.Columns.Add(name + " Smooth", typeof(float));
            return dt;
        }

        private float CtoF(float degC)
        {
            // For example, 100 °C gives 212 °F.
            return degC * 1.8f + 32f;
        }

        private DateTime GetTimeStampFromRecord(int rec)
        {
            // rec must index a whole record inside RawLogData, or BlockCopy throws.
            byte[] record = new byte[RECORD_SIZE];
            Buffer.BlockCopy(emuData.RawLogData, rec * RECORD_SIZE, record, 0, RECORD_SIZE);
            return Data2TimeStamp(record);
        }

        private byte[] StructureToByteArray(MyEntry entry)
        {
            byte[] data = new byte[RECORD_SIZE];
            // Marshals the struct into a 48-byte unmanaged buffer and copies it out; the
            // marshalled size of MyEntry must fit in RECORD_SIZE.
            IntPtr ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(RECORD_SIZE);
            System.Runtime.InteropServices.Marshal.StructureToPtr(entry, ptr, false);
            System.Runtime.InteropServices.Marshal.Copy(ptr, data, 0, RECORD_SIZE);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr);
            return data;
        }
    }
}
