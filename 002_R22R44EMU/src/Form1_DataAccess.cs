/*
 * Connects the main window's grids, charts and flight list to the EMU log data and to the device's
 * register interface. Raw log records are split into flights by gaps in their timestamps, and
 * clicking a flight label binds that flight's records to a detail grid and four charts. The grids
 * run in virtual mode, so each cell request goes through GetRawItem. GetRawItem decodes one
 * fixed-size record into an array of scaled values, caches it for the current record, and converts
 * temperatures to the chosen unit. The accessor methods read and write device registers through
 * registerAPI, unpacking byte arrays into versions, counts and times counted from EPOCH. Column
 * order in CreateDataGrid, slot order in GetRawItemArray and the Column_IDs values must agree,
 * since the handlers cast column indexes straight to Column_IDs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using HighPrecisionTimer;
using BlueGigaDotNet;
using System.Diagnostics;
using LibUsbDotNet.Main;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using OfficeOpenXml.Drawing;
namespace R22R44_EMU
{
    public partial class Form1 : Form
    {
        #region Class Variables

        /// <summary>
        /// Lookup of aircraft type codes: GetAircraftType filters it on a "Code" column and reads
        /// "Aircraft Type", and LimitAircraftTypes removes rows by the first character of column 0.
        /// </summary>
        private readonly DataTable dtAircraftType = new DataTable();

        // read data is saved to disk?
        private bool bSavedToFile = true;

        private readonly MultimediaTimer HPTimer = new MultimediaTimer();

        private Crc8 crc8 = new Crc8();

        internal static string _launch_filename = "";
        #endregion

        #region Constructor, flight history, and ui functions
        public Form1()
        {
            InitializeComponent();

            // In virtual mode the grids hold no cell values of their own; each visible cell is
            // fetched on demand through CellValueNeeded, so RowCount alone decides how many rows
            // exist.
            tblRawData.VirtualMode = true;
            tblFlight.VirtualMode = true;
            tblExceed.VirtualMode = true;
            tblSensorData.VirtualMode = true;

            // These three grids share one handler that adds the grid's Tag to the row index to
            // find the log record, so each needs an int Tag before it draws; tblSensorData's
            // handler uses the row index directly.
            tblRawData.CellValueNeeded += new DataGridViewCellValueEventHandler(tblData_CellValueNeeded);
            tblFlight.CellValueNeeded += new DataGridViewCellValueEventHandler(tblData_CellValueNeeded);
            tblExceed.CellValueNeeded += new DataGridViewCellValueEventHandler(tblData_CellValueNeeded);
            tblSensorData.CellValueNeeded += new DataGridViewCellValueEventHandler(tblSensorData_CellValueNeeded);
        }

        /// <summary>
        /// Highlights the clicked flight label and loads that flight into the detail grid and the
        /// engine, temperature, pressure and EGT charts. The label's Tag is its index in Flights,
        /// so labels and Flights must be kept in step.
        /// </summary>
        private void SelectFlight(Label lbl)
        {
            const string format = "HH:mm:ss";
            Color BackColor = Color.FromArgb(255, 255, 240);

            int tag = (int)lbl.Tag;
            FlightRec fr = Flights[tag];

            // unhighlight all flight labels
            foreach (Control ctl in lbl.Parent.Controls)
            {
                if (((Label)ctl).BorderStyle != BorderStyle.None)  // only unhighlight currently highlighted flight
                {
                    ((Label)ctl).BorderStyle = BorderStyle.None;
                    ((Label)ctl).BackColor = BackColor;
                }
            }

            // highlight item that was selected
            lbl.BackColor = Color.FromArgb(255, 255, 200);
            lbl.BorderStyle = BorderStyle.FixedSingle;
            lbl.BringToFront();   // in case any flights overlap and one is in the front

            // Only the row count comes from this table, because the grid stays virtual; setting
            // Tag to the first record makes row 0 of tblFlight read record FirstRecord through
            // tblData_CellValueNeeded.
            var raw = ConvertRAWtoDataTable(fr.FirstRecord, fr.RecordCount);
            tblFlight.Tag = fr.FirstRecord;
            tblFlight.RowCount = raw.Rows.Count;
            // Repainting makes the grid request its visible cells again, now for the newly
            // selected flight.
            tblFlight.Invalidate();


            // The header uses the flight's unrounded start and stop; the 5-minute rounding below
            // only changes the chart axes.
            DateTime startTime = fr.Start;
            DateTime endTime = fr.Stop;
            string stStart = startTime.ToString(sDTFormat);
            string stStop = endTime.ToString(sDTFormat);
            string stHeader = "S/N: " + emuData.AircraftSerialNumber + "   " + fr.Name + ":  " + stStart + "  to  " + stStop;
            lblFlightHeader1.Text = stHeader;
            lblFlightHeader2.Text = stHeader;
            lblFlightHeader3.Text = stHeader;
            lblFlightHeader4.Text = stHeader;
            lblFlightHeader5.Text = stHeader;

            // round start and end date/times to next 5 minute boundry so lines page breaks on printouts are more consistent
            startTime = startTime.RoundDown(TimeSpan.FromMinutes(5));
            endTime = endTime.RoundUp(TimeSpan.FromMinutes(5));


            // All four charts bind to the same table, taking X from the TimeStamp column and Y
            // from the smoothed columns; axis limits are given as OLE Automation dates because the
            // chart keeps DateTime X values as doubles in that form.
            plotEngine.DataSource = raw;
            plotEngine.ChartAreas[0].AxisX.LabelStyle.Format = format;
            plotEngine.ChartAreas[0].AxisX.Minimum = startTime.ToOADate();
            plotEngine.ChartAreas[0].AxisX.Maximum = endTime.ToOADate();
            plotEngine.Series["Engine %"].XValueMember = "TimeStamp";
            plotEngine.Series["Engine %"].XValueType = ChartValueType.DateTime;
            plotEngine.Series["Engine %"].YValueMembers = "Engine Smooth";
            plotEngine.Series["Rotor %"].XValueMember = "TimeStamp";
            plotEngine.Series["Rotor %"].XValueType = ChartValueType.DateTime;
            plotEngine.Series["Rotor %"].YValueMembers = "Rotor Smooth";
            // When the governor-voltage feature flag is off, the Governor series is disabled and
            // left unbound.
            if (bFF_GovVolts)
            {
                plotEngine.Series["Governor"].XValueMember = "TimeStamp";
                plotEngine.Series["Governor"].YValueMembers = "Governor";
            }
            else
            {
                plotEngine.Series["Governor"].Enabled = false;
            }


            plotTemps.DataSource = raw;
            plotTemps.ChartAreas[0].AxisX.LabelStyle.Format = format;
            plotTemps.ChartAreas[0].AxisX.Minimum = startTime.ToOADate();
            plotTemps.ChartAreas[0].AxisX.Maximum = endTime.ToOADate();
            plotTemps.Series["CHT"].XValueMember = "TimeStamp";
            plotTemps.Series["CHT"].XValueType = ChartValueType.DateTime;
            plotTemps.Series["CHT"].YValueMembers = "CHT Smooth";
            plotTemps.Series["Oil Temp"].XValueMember = "TimeStamp";
            plotTemps.Series["Oil Temp"].YValueMembers = "OT Smooth";
            plotTemps.Series["Outside Temp"].XValueMember = "TimeStamp";
            plotTemps.Series["Outside Temp"].YValueMembers = "Outside Air Temp Smooth";


            plotPressure.DataSource = raw;
            plotPressure.ChartAreas[0].AxisX.LabelStyle.Format = format;
            plotPressure.ChartAreas[0].AxisX.Minimum = startTime.ToOADate();
            plotPressure.ChartAreas[0].AxisX.Maximum = endTime.ToOADate();
            plotPressure.Series["Manifold Pressure"].XValueMember = "TimeStamp";
            plotPressure.Series["Manifold Pressure"].XValueType = ChartValueType.DateTime;
            plotPressure.Series["Manifold Pressure"].YValueMembers = "Manifold Pressure Smooth";
            plotPressure.Series["Ambient Pressure"].XValueMember = "TimeStamp";
            plotPressure.Series["Ambient Pressure"].YValueMembers = "Ambient Pressure Smooth";


            plotEGTs.DataSource = raw;
            plotEGTs.ChartAreas[0].AxisX.LabelStyle.Format = format;
            plotEGTs.ChartAreas[0].AxisX.Minimum = startTime.ToOADate();
            plotEGTs.ChartAreas[0].AxisX.Maximum = endTime.ToOADate();
            plotEGTs.Series["EGT1"].XValueMember = "TimeStamp";
            plotEGTs.Series["EGT1"].XValueType = ChartValueType.DateTime;
            plotEGTs.Series["EGT1"].YValueMembers = "EGT1 Smooth";
            plotEGTs.Series["EGT2"].XValueMember = "TimeStamp";
            plotEGTs.Series["EGT2"].YValueMembers = "EGT2 Smooth";
            plotEGTs.Series["EGT3"].XValueMember = "TimeStamp";
            plotEGTs.Series["EGT3"].YValueMembers = "EGT3 Smooth";
            plotEGTs.Series["EGT4"].XValueMember = "TimeStamp";
            plotEGTs.Series["EGT4"].YValueMembers = "EGT4 Smooth";
            plotEGTs.Series["EGT5"].XValueMember = "TimeStamp";
            plotEGTs.Series["EGT5"].YValueMembers = "EGT5 Smooth";
            plotEGTs.Series["EGT6"].XValueMember = "TimeStamp";
            plotEGTs.Series["EGT6"].YValueMembers = "EGT6 Smooth";

        }

        /// <summary>
        /// Splits the raw log into flights by time gaps and stores them in Flights. Records stay in
        /// one flight while each valid timestamp is less than MIN_TIME_BETWEEN_FLIGHTS minutes
        /// after the previous valid one. After the first record of a flight, records dated on or
        /// before 1 Jan 2000 are counted in the flight but do not move its clock. With no records
        /// Flights ends up empty.
        /// </summary>
        private void BuildFlightHistory()
        {
            Flights = new List<FlightRec>();
            int nFlightLogCount = 0;
            bool bInFlight = false;
            int iCount = 0;

            FlightRec fr = default(FlightRec);

            // datePrevious holds the last valid timestamp of the open flight and becomes its Stop
            // time.
            DateTime datePrevious = default(DateTime);
            DateTime dateCurrent;

            int numRecords = emuData.RawRecordCount;
            for (int i = 0; i < numRecords; i++)
            {
                if (!bInFlight)
                {   // if we aren't currently in a flight
                    nFlightLogCount++;
                    bInFlight = true;

                    datePrevious = GetTimeStampFromRecord(i);
                    fr = new FlightRec { Name = "Flight " + nFlightLogCount.ToString(), Start = datePrevious, FirstRecord = i, RecordCount = 1 };
                    iCount = 1;

                }
                else
                {   // we are currently in a flight so see if this entry is from the same flight (or a new flight)
                    if (GetTimeStampFromRecord(i) > new DateTime(2000, 1, 1))
                    {
                        dateCurrent = GetTimeStampFromRecord(i);

                        // With a threshold of 30, a step from 10:02 to 10:03 keeps the flight
                        // open, while a step from 10:03 to 11:30 (87 minutes) closes it with Stop
                        // 10:03.
                        if ((dateCurrent - datePrevious).TotalMinutes < MIN_TIME_BETWEEN_FLIGHTS)
                        {   // we are still part of the same flight
                            datePrevious = dateCurrent;
                            iCount++;
                        }
                        else
                        {
                            fr.Stop = datePrevious;
                            fr.Duration = datePrevious - fr.Start;
                            fr.RecordCount = iCount;
                            Flights.Add(fr);

                            bInFlight = false;
                            // Stepping back one makes the next pass find bInFlight false and open
                            // a new flight at this same record, so no record is skipped or counted
                            // twice.
                            i--;    // this record starts the next flight
                        }

                    }
                    else
                        iCount++;   // kept in the flight's contiguous range of records

                }
            }

            // The last flight has no following gap to close it, so it is added here.
            if (bInFlight)
            {
                fr.Stop = datePrevious;
                fr.Duration = datePrevious - fr.Start;
                fr.RecordCount = iCount;
                Flights.Add(fr);
            }

            // Reversing puts the flight built from the latest records at index 0.
            Flights.Reverse();
        }

        /// <summary>
        /// Refreshes the status labels and the raw grid's row count after the log data has changed.
        /// </summary>
        private void UpdateRawData()
        {
            // update Status info
            lblStatus.Text = "Log Entry Count: " + emuData.RawRecordCount.ToString("N0");
            lblRawAircraftType.Text = "Aircraft Type: " + emuData.AircraftType;
            lblRawAircraftSerial.Text = "Aircraft Serial: " + emuData.AircraftSerialNumber;
            lblRawDate.Text = "Current: " + DateTime.UtcNow.ToString(sDTFormat) + " UTC";

            // Growing and then shrinking by 8 pixels leaves the size unchanged but puts the form
            // through two resize and layout passes.
            Size = new Size(this.Width + 8, this.Height + 8);
            Size = new Size(this.Width - 8, this.Height - 8);

            tblRawData.RowCount = emuData.RawRecordCount;
        }
        #endregion

        #region EMU Accessor Functions

        private static string GetSWVersion()
        {
            var swBytes = registerAPI.GetSoftwareVersion();
            return String.Format("{0}.{1}.{2}.{3}", swBytes[3], swBytes[2], swBytes[1], swBytes[0]);
        }

        /// <summary>
        /// Packs the same bytes into one number for ordered comparison: {24, 0, 3, 1} gives
        /// 0x01030018, the value LimitAircraftTypes checks against.
        /// </summary>
        private static long GetLongSWVersion()
        {
            var swBytes = registerAPI.GetSoftwareVersion();
            return (swBytes[3] << 24) | (swBytes[2] << 16) | (swBytes[1] << 8) | (swBytes[0]);
        }

        /// <summary>
        /// Unlike the software version, these bytes print in array order, each as two hex digits,
        /// so {1, 0, 10, 2} shows "01.00.0A.02".
        /// </summary>
        private static string GetApiVersion()
        {
            var ApiVersion = registerAPI.GetAPIVersion();
            return String.Format("{0:X02}.{1:X02}.{2:X02}.{3:X02}", ApiVersion[0], ApiVersion[1], ApiVersion[2], ApiVersion[3]);
        }

        /// <summary>
        /// BitConverter reads the first four bytes in the host's byte order, little-endian on usual
        /// Windows machines.
        /// </summary>
        private static uint GetRecordHours()
        {
            var time = registerAPI.GetFlightTime();
            return BitConverter.ToUInt32(time, 0);
        }

        /// <summary>
        /// Writes the value as BitConverter bytes, the same layout GetRecordHours reads back.
        /// </summary>
        private static void SetRecordHours(uint RecordHours)
        {
            var time = BitConverter.GetBytes(RecordHours);
            registerAPI.SetFlightTime(time);
        }

        /// <summary>
        /// Decodes the ID as ASCII and drops every NUL character wherever it sits, so "R2 1234"
        /// followed by zero bytes comes back as "R2 1234".
        /// </summary>
        private string GetIdentifier()
        {

            var EMUID_bytes = registerAPI.GetIdentifier();
            var EMUID = new string(Encoding.ASCII.GetString(EMUID_bytes).ToCharArray());
            string actualEMUID = "";
            foreach (char c in EMUID)
            {
                if (c != 0)
                    actualEMUID += c;
            }
            return actualEMUID;
        }

        /// <summary>
        /// Returns the first character of the raw ID; a leading zero byte comes back as '\0', which
        /// GetAircraftType treats as no code, and an empty byte array makes the index throw.
        /// </summary>
        private static char GetAircraftTypeCode()
        {
            var EMUID_bytes = registerAPI.GetIdentifier();
            var EMUID = Encoding.ASCII.GetString(EMUID_bytes).ToCharArray();
            return EMUID[0];
        }

        /// <summary>
        /// The result is empty both for a NUL code and for a code with no matching row; bShowError
        /// only decides whether the unknown-code case shows a message box.
        /// </summary>
        private string GetAircraftType(char code, bool bShowError)
        {
            // lookup aircraft type
            string result = "";

            if (code != 0)
            {
                // Single quotes are doubled so that a ' code still forms a valid DataTable filter
                // expression.
                DataRow[] dr = dtAircraftType.Select("Code = '" + code.ToString().Replace("'", "''") + "'");
                if (dr.Length > 0)
                {
                    result = dr[0]["Aircraft Type"].ToString();
                }
                else
                {
                    if (bShowError)
                    {
                        MessageBox.Show("Invalid Aircraft Type Code in EMU ID!", "EMU ID Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Takes up to six characters from index 2 and trims them: "R2 12345" (length 8, 8-2=6)
        /// gives "12345", "R2AB" gives "AB", and null or IDs of three characters or fewer give "".
        /// </summary>
        private string GetAircraftSerial(string AircraftID)
        {
            string aSerial = "";
            if (AircraftID != null)
            {
                if (AircraftID.Length > 3)
                {
                    int length = (AircraftID.Length - 2 > 6) ? 6 : AircraftID.Length - 2;
                    string aTail = AircraftID.Substring(2, length);
                    aSerial = aTail.Trim();
                }
            }

            return aSerial;
        }



        /// <summary>
        /// The four count bytes are decoded in host byte order, the same way as GetRecordHours.
        /// </summary>
        private static uint GetRecordCount()
        {
            byte[] aCount = registerAPI.GetRecordCount();

            return BitConverter.ToUInt32(aCount, 0);
        }

        private static float GetRotorLimit()
        {
            return registerAPI.GetRotorLimit();
        }

        private static float GetEngineLimit()
        {
            return registerAPI.GetEngineLimit();
        }

        private static float GetCHTLimit()
        {
            return registerAPI.GetCHTLimit();
        }

        private static float GetOTLimit()
        {
            return registerAPI.GetOTLimit();
        }

        private static float GetEgtLimit()
        {
            return registerAPI.GetEGTLimit();
        }

        /// <summary>
        /// Bytes 0–1 are ignored; bytes 2–5 are copied to positions 0–3 unchanged, so the
        /// host-order read treats byte 2 as least significant. The count is seconds after EPOCH,
        /// and a reply shorter than six bytes yields EPOCH itself.
        /// </summary>
        private static DateTime GetMechanicReset()
        {
            // seconds are on a u02 little endian -2
            byte[] aSecondsBytes = new byte[4];
            var data = registerAPI.GetMechanicReset();

            if (data.Length >= 6)
            {
                aSecondsBytes[3] = data[5];
                aSecondsBytes[2] = data[4];
                aSecondsBytes[1] = data[3];
                aSecondsBytes[0] = data[2];
                uint aSeconds = BitConverter.ToUInt32(aSecondsBytes, 0);

                DateTime mResetTime = EPOCH;
                mResetTime = mResetTime.AddSeconds(aSeconds);

                return mResetTime;
            }
            else
            {
                return EPOCH;
            }
        }

        /// <summary>
        /// Unlike the mechanic reset, the first four bytes are big-endian: they are cut to four and
        /// reversed for the little-endian read, so {0, 0, 1, 0, x} is 256 seconds after EPOCH.
        /// Replies under five bytes give EPOCH.
        /// </summary>
        private DateTime GetDateTime()
        {
            var data = registerAPI.GetDateTime();
            var aSys = EPOCH;
            if (data.Length < 5)
            {
                return aSys;
            }


            Array.Resize(ref data, 4);
            Array.Reverse(data);
            var aSysSeconds = BitConverter.ToUInt32(data, 0);
            return aSys.AddSeconds(aSysSeconds);


        }

        /// <summary>
        /// Bytes 0–3 are big-endian seconds after EPOCH as in GetDateTime; bytes 4–5 are a
        /// big-endian fraction of a second in units of 1/32768, read before the resize drops them.
        /// </summary>
        private DateTime GetPreciseTime()
        {
            var data = registerAPI.GetPreciseTime();
            var aSysTime = EPOCH;

            if (data.Length < 6)
            {
                return aSysTime;
            }

            int aSysMilisecondFraction = (data[4] << 8) + data[5];
            Array.Resize(ref data, 4);
            Array.Reverse(data);
            uint aSysSeconds = BitConverter.ToUInt32(data, 0);
            aSysTime = aSysTime.AddSeconds(aSysSeconds);

            // A fraction of 16384 adds 500 ms; values above 32768 are held to 32767, about 999.97
            // ms.
            if (aSysMilisecondFraction > 32768) aSysMilisecondFraction = 32767;
            double ms = 1000.0 * (((double)aSysMilisecondFraction) / 32768.0);
            aSysTime = aSysTime.AddMilliseconds(ms);

            return aSysTime;
        }

        /// <summary>
        /// Needs exactly six bytes, otherwise EPOCH is returned. Bytes 0–3 are big-endian seconds
        /// and bytes 4–5 big-endian milliseconds added as they are, not as a 1/32768 fraction: {0,
        /// 0, 0, 60, 1, 244} is EPOCH plus 60 s and 500 ms.
        /// </summary>
        private DateTime GetRTCCalibration()

        {


            DateTime rct = EPOCH;

            byte[] calData = registerAPI.GetRTCCalibration();
            if (calData.Length == 6)
            {
                uint seconds = ((uint)calData[0]) << 24;
                seconds = seconds | ((uint)calData[1]) << 16;
                seconds = seconds | ((uint)calData[2]) << 8;
                seconds = seconds | ((uint)calData[3]);

                uint mSeconds = ((uint)calData[4]) << 8;
                mSeconds = mSeconds | ((uint)calData[5]);

                rct = rct.AddSeconds(seconds);
                rct = rct.AddMilliseconds(mSeconds);

            }

            return rct;
        }

        /// <summary>
        /// A reply shorter than four bytes is replaced by four zero bytes, so callers can index
        /// bytes 0–3.
        /// </summary>
        private byte[] GetTCR()
        {
            var TCR = registerAPI.GetTCR();
            if (TCR.Length < 4)
            {
                return new byte[4];
            }
            return TCR;
        }

        private void SetTCR(uint newTCR)
        {
            registerAPI.SetTCR(newTCR);
        }

        /// <summary>
        /// Tests one bit of the flags already stored in emuData, not a fresh device read;
        /// GetExceedanceFlags is the method that fetches them.
        /// </summary>
        private bool GetExceedanceFlag(ExceedFlags ef)
        {
            return (emuData.ExceedanceFlags & (byte)ef) != 0;
        }

        /// <summary>
        /// The register is read twice and only the second value is kept; exactly 0x10 is reported
        /// as no flags, while 0x10 combined with other bits passes through unchanged.
        /// </summary>
        private static byte GetExceedanceFlags()
        {
            registerAPI.GetExceedances();
            var flags = registerAPI.GetExceedances();
            if (flags == 0x10)
            {
                flags = 0;
            }

            return flags;
        }
        #endregion


        #region Plotting Functions

        /// <summary>
        /// Column order is the contract: cells are fetched by casting the column index to
        /// Column_IDs, so TimeStamp stays at 0 and Gov Switch at 17 to match the slots filled in
        /// GetRawItemArray. Only the Voltage header text changes with the feature flags; its name
        /// stays "Voltage" for FormatDataGrid.
        /// </summary>
        private void CreateDataGrid(DataGridView tbl)
        {
            tbl.Columns.Clear();

            tbl.Columns.Add("TimeStamp", "TimeStamp");
            tbl.Columns.Add("Rotor Hz", "Rotor Hz"); // 30 pulses per revolution of the gear
            tbl.Columns.Add("Engine Hz", "Engine Hz"); // 6 pulses per revolution of the gear
            tbl.Columns.Add("CHT", "CHT");
            tbl.Columns.Add("OT", "OT");
            tbl.Columns.Add("Outside Air Temp", "Outside Air Temp");
            tbl.Columns.Add("Ambient Air Temp", "Ambient Air Temp");
            tbl.Columns.Add("Manifold Pressure", "Manifold Pressure");
            tbl.Columns.Add("Ambient Pressure", "Ambient Pressure");
            tbl.Columns.Add("EGT1", "EGT1");
            tbl.Columns.Add("EGT2", "EGT2");
            tbl.Columns.Add("EGT3", "EGT3");
            tbl.Columns.Add("EGT4", "EGT4");
            tbl.Columns.Add("EGT5", "EGT5");
            tbl.Columns.Add("EGT6", "EGT6");
            if (bFF_GovVolts)
            {
                tbl.Columns.Add("Voltage", "Governor Voltage");
            }
            else if (bFF_SysVolts)
            {
                tbl.Columns.Add("Voltage", "System Voltage");
            }
            else
            {
                tbl.Columns.Add("Voltage", "No Voltage");
            }
            tbl.Columns.Add("Gov Enable", "Governor Enable");
            tbl.Columns.Add("Gov Switch", "Gov Switch");

            FormatDataGrid(tbl);

        }


        /// <summary>
        /// Every column named below must exist, since indexing Columns by an unknown name yields
        /// null and the width assignment would then throw; Rotor % and Engine % are the only ones
        /// checked first.
        /// </summary>
        private void FormatDataGrid(DataGridView tbl)
        {
            tbl.ColumnHeadersDefaultCellStyle.BackColor = Color.Blue;
            tbl.ColumnHeadersDefaultCellStyle.ForeColor = Color.White;
            tbl.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            tbl.ColumnHeadersHeight = 43;
            tbl.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            tbl.EnableHeadersVisualStyles = false;

            tbl.ScrollBars = ScrollBars.Both;

            tbl.Columns["TimeStamp"].DefaultCellStyle.Format = sDTmFormat;
            tbl.Columns["TimeStamp"].Width = 180;

            tbl.Columns["Rotor Hz"].Width = 50;
            tbl.Columns["Engine Hz"].Width = 55;
            tbl.Columns["CHT"].Width = 50;
            tbl.Columns["OT"].Width = 50;
            tbl.Columns["Outside Air Temp"].Width = 80;
            tbl.Columns["Ambient Air Temp"].Width = 80;
            tbl.Columns["Manifold Pressure"].Width = 65;
            tbl.Columns["Ambient Pressure"].Width = 65;
            tbl.Columns["EGT1"].Width = 50;
            tbl.Columns["EGT2"].Width = 50;
            tbl.Columns["EGT3"].Width = 50;
            tbl.Columns["EGT4"].Width = 50;
            tbl.Columns["EGT5"].Width = 50;
            tbl.Columns["EGT6"].Width = 50;
            tbl.Columns["Voltage"].Width = 68;
            tbl.Columns["Gov Enable"].Width = 68;
            tbl.Columns["Gov Switch"].Width = 50;
            if (tbl.Columns.Contains("Rotor %"))
            {
                tbl.Columns["Rotor %"].DefaultCellStyle.Format = "##0.#";
                tbl.Columns["Rotor %"].Width = 80;
            }
            if (tbl.Columns.Contains("Engine %"))
            {
                tbl.Columns["Engine %"].DefaultCellStyle.Format = "##0.#";
                tbl.Columns["Engine %"].Width = 80;
            }

            // Starting at 1 leaves the TimeStamp column with its date format and default
            // alignment.
            for (int i = 1; i < tbl.Columns.Count; i++)
            {
                tbl.Columns[i].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                if (tbl.Columns[i].Name != "Gov Switch") //whole number format cannot be applied to string value column
                {
                    tbl.Columns[i].DefaultCellStyle.Format = "##0.##";
                }
            }
            tbl.AlternatingRowsDefaultCellStyle.BackColor = Color.FromArgb(232, 232, 255);

            // Only the raw grid is sized here; the flight grid gets its count in SelectFlight.
            if (tbl == tblRawData)
            {
                tbl.RowCount = emuData.RawRecordCount;
            }

            tbl.ScrollBars = ScrollBars.Both;
        }

        /// <summary>
        /// Maps a grid row to a log record through the grid's Tag offset, so row 3 of a flight
        /// starting at record 1200 reads record 1203.
        /// </summary>
        private void tblData_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            int rec = (int)((DataGridView)sender).Tag + e.RowIndex;

            // A row index equal to RowCount has no record behind it and is left empty.
            if (e.RowIndex == ((DataGridView)sender).RowCount) return;

            e.Value = GetRawItem(rec, (Column_IDs)e.ColumnIndex);
            if (e.Value == null) return;
            // When the log carries validity flags and showing unvalidated values is switched off,
            // a sensor column whose valid bit is clear shows "Inv" instead of its number. Columns
            // without a bit, such as time, the Hz values and the governor enable and switch, keep
            // their values.
            if (bFF_ValidValueFlags && !mnuShowUnvalidatedValues.Checked)
            {
                ushort validFlags = (ushort)GetRawItem(rec, Column_IDs.ValidFlags);
                switch ((Column_IDs)e.ColumnIndex)
                {
                case Column_IDs.CHT:
                    if ((validFlags & (int)eValidValue.CHTvalid) != 0) break;
                    e.Value = "Inv";
                    break;
                case Column_IDs.OT:
                    if ((validFlags & (int)eValidValue.OTvalid) != 0) break;
                    e.Value = "Inv";
                    break;
                case Column_IDs.OutsideAirTemp:
                    if ((validFlags & (int)eValidValue.OATvalid) != 0) break;
                    e.Value = "Inv";
                    break;
                case Column_IDs.AmbientAirTemp:
                    if ((validFlags & (int)eValidValue.AmbientTempValid) != 0) break;
                    e.Value = "Inv";
                    break;
                case Column_IDs.ManifoldPressure:
                    if ((validFlags & (int)eValidValue.ManifoldPressureValid) != 0) break;
                    e.Value = "Inv";
                    break;
                case Column_IDs.AmbientPressure:
                    if ((validFlags & (int)eValidValue.AmbientPressureValid) != 0) break;
                    e.Value = "Inv";
                    break;
                case Column_IDs.EGT1:
                    if ((validFlags & (int)eValidValue.EGTvalid_0) != 0) break;
                    e.Value = "Inv";
                    break;
                case Column_IDs.EGT2:
                    if ((validFlags & (int)eValidValue.EGTvalid_1) != 0) break;
                    e.Value = "Inv";
                    break;
                case Column_IDs.EGT3:
                    if ((validFlags & (int)eValidValue.EGTvalid_2) != 0) break;
                    e.Value = "Inv";
                    break;
                case Column_IDs.EGT4:
                    if ((validFlags & (int)eValidValue.EGTvalid_3) != 0) break;
                    e.Value = "Inv";
                    break;
                case Column_IDs.EGT5:
                    if ((validFlags & (int)eValidValue.EGTvalid_4) != 0) break;
                    e.Value = "Inv";
                    break;
                case Column_IDs.EGT6:
                    if ((validFlags & (int)eValidValue.EGTvalid_5) != 0) break;
                    e.Value = "Inv";
                    break;
                case Column_IDs.Volts:
                    if ((validFlags & (int)eValidValue.VoltValid) != 0) break;
                    e.Value = "Inv";
                    break;
                default:
                    return;
                }
            }
        }

        /// <summary>
        /// The row index is the record number directly, with no Tag offset.
        /// </summary>
        private void tblSensorData_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            if (e.RowIndex == tblSensorData.RowCount) return;

            int rec = e.RowIndex;

            e.Value = GetRawItem(rec, (Column_IDs)e.ColumnIndex);
        }

        /// <summary>
        /// Returns one scaled value, or null when there is no log or rec is past the end; a record
        /// index equal to the count passes this check, but GetRawItemArray then returns all nulls.
        /// </summary>
        private object GetRawItem(int rec, Column_IDs column)
        {
            if (emuData.RawLogData == null) return null;
            if (emuData.RawRecordCount <= 0 || rec > emuData.RawRecordCount) return null;

            // The grid asks for cells one at a time, so the decoded record is kept in
            // cachedRawItems and reused until a different record index is requested.
            if (rec != cachedRawItemRecord)
            {
                cachedRawItems = GetRawItemArray(rec);
                cachedRawItemRecord = rec;
            }
            object item = cachedRawItems[(int)column];

            if (item != null)
            {
                // Slots hold Celsius; conversion happens only here at display time, so the cached
                // array stays in Celsius whichever unit is chosen.
                if (column == Column_IDs.CHT ||
                    column == Column_IDs.OT ||
                    column == Column_IDs.OutsideAirTemp ||
                    column == Column_IDs.AmbientAirTemp ||
                    column >= Column_IDs.EGT1 && column <= Column_IDs.EGT6)
                {
                    float temp_C = (float)item;
                    item = mnuCelsius.Checked ? (temp_C) : (CtoF(temp_C));
                }
            }

            return item;
        }

        /// <summary>
        /// Decodes one RECORD_SIZE-byte record into slots that match the grid columns, with slot 18
        /// for the validity flags; missing data or an out-of-range index gives an array of 20
        /// nulls.
        /// </summary>
        private object[] GetRawItemArray(int rec)
        {
            object[] result = new object[20];

            if (emuData.RawLogData == null) return result;
            if (emuData.RawRecordCount <= 0 || rec >= emuData.RawRecordCount) return result;

            var record = new byte[RECORD_SIZE];
            Buffer.BlockCopy(emuData.RawLogData, rec * RECORD_SIZE, record, 0, RECORD_SIZE);

            var re = new ELREVANLogEntry(record, emuData.lSWVersion);

            // Bytes 2–5 are little-endian seconds after EPOCH and bytes 0–1 little-endian
            // milliseconds: bytes {244, 1, 60, 0, 0, 0} mean EPOCH plus 60 s and 500 ms.
            uint seconds = record[5];
            seconds <<= 8;
            seconds |= record[4];
            seconds <<= 8;
            seconds |= record[3];
            seconds <<= 8;
            seconds |= record[2];

            uint mSeconds = record[1];
            mSeconds <<= 8;
            mSeconds |= record[0];

            var aTime = EPOCH;
            aTime = aTime.AddSeconds(seconds);
            aTime = aTime.AddMilliseconds(mSeconds);

            result[0] = aTime;
            // Fields are fixed-point: most have 6 fractional bits (divide by 64), CHT has 4
            // (divide by 16) and the EGTs 2 (divide by 4), so a raw rotor value of 6400 gives 100.
            result[1] = re.RotorRPM / 64F;
            result[2] = re.EngineRPM / 64F;
            result[3] = re.CylinderHeadTemp / (16F);
            result[4] = re.OilTemp / 64F;
            result[5] = re.OutsideAirTemp / 64F;
            result[6] = re.AmbientAirTemp / 64F;
            result[7] = re.ManifoldPressure / 64F;
            result[8] = re.AmbientPressure / 64F;
            result[9] = re.EGT[0] / 4f;
            result[10] = re.EGT[1] / 4f;
            result[11] = re.EGT[2] / 4f;
            result[12] = re.EGT[3] / 4f;
            result[13] = re.EGT[4] / 4f;
            result[14] = re.EGT[5] / 4f;

            // Governor voltage is taken unscaled while system voltage is divided by 64; with
            // neither feature flag set the slot holds 0.
            if (bFF_GovVolts)
            {
                result[15] = re.Voltage;
            }
            else if (bFF_SysVolts)
            {
                result[15] = re.Voltage / 64F;
            }
            else
            {
                result[15] = 0;
            }

            if (bFF_GovEnable)
            {
                result[16] = re.GovEnable;
            }
            else
            {
                result[16] = 0;
            }

            if (bFF_GovSwitch)
            {
                result[17] = re.GovSwitch;
            }
            else
            {
                // When the governor-switch feature flag is off, the switch slot reads 2.
                result[17] = 2;
            }

            // Without validity flags, slot 18 stays null; tblData_CellValueNeeded reads it only
            // when bFF_ValidValueFlags is set.
            if (bFF_ValidValueFlags)
            {
                result[18] = re.ValidFlags;
            }

            return result;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Prompts only when the data came from the device, is not yet saved, and holds records;
        /// bSavedToFile starts true, so closing before any read gives no prompt. Cancel keeps the
        /// form open, and Yes saves before the rest of shutdown runs.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!bSavedToFile && !bDataFromFile)
            {
                // if there is unsaved data then prompt to save it
                if (emuData.RawRecordCount > 0)
                {
                    DialogResult answer = MessageBox.Show("Save data before exiting?", "Save Data?", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                    if (answer == DialogResult.Cancel)
                    {
                        e.Cancel = true;
                        return;
                    }
                    else if (answer == DialogResult.Yes)
                    {
                        SaveDataFile();
                    }
                }
            }

            tblRawData.CellValueNeeded -= new DataGridViewCellValueEventHandler(tblData_CellValueNeeded);
            tblFlight.CellValueNeeded -= new DataGridViewCellValueEventHandler(tblData_CellValueNeeded);
            tblExceed.CellValueNeeded -= new DataGridViewCellValueEventHandler(tblData_CellValueNeeded);

            ClearAllEMUData();

            dtAircraftType.Dispose();

            // If a device read is still running, the process is ended at once instead of closing
            // normally.
            if (bReadingEMUData)
            {
                Process.GetCurrentProcess().Kill();
            }
        }
        #endregion
        private void LimitAircraftTypes()
        {
            if (GetLongSWVersion() < 0x01030018)   // 1.3.0.24
            {
                // only show aircraft types R1, R2, R3, R5
                for (int i = dtAircraftType.Rows.Count - 1; i >= 0; i--)
                {
                    char code = ((string)dtAircraftType.Rows[i][0]).ToCharArray()[0];
                    if (code >= 'E' && code <= 'H' || code >= 'P' && code <= 'R')
                    {
                        dtAircraftType.Rows.RemoveAt(i);
                    }
                }
            }
        }
    }
}
