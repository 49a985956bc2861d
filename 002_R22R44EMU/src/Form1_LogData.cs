/*
 * Turns raw EMU log records into a display table and refreshes the form's tabs, charts and status
 * after new data arrives. GetLogRange programs the register interface with a time window, polls
 * fixed-size records into a buffer sized by emuData.RecordCount, and returns the bytes with a
 * count; ReadEMURawData stores that result in emuData, and ReadSingleEMUDateTime decodes one
 * record's timestamp. NewDataPostProcess then clears the flight and exceedance views, rebuilds the
 * grids, decides whether EGT data exists and shows or hides the EGT tab pages.
 * ConvertRAWtoDataTable fills rows through GetRawItemArray and passes each channel through
 * ComputeSmoothAndScale. The methods share emuData and form flags such as bFF_MultiRead,
 * bEGTEnabled, bReadingEMUData and bSavedToFile.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO.Ports;

using LibUsbDotNet;
using LibUsbDotNet.Main;

using USB;
using System.Diagnostics;
using System.IO;
using System.Drawing.Printing;
using System.Drawing.Text;

using BlueGigaDotNet;
using OfficeOpenXml;

namespace R22R44_EMU
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Builds a table of at most recCount records, starting at raw record recStart. When the
        /// type code is 0 or unknown, or RawLogData is null, it returns the empty table from
        /// CreateLogDataTable.
        /// </summary>
        private DataTable ConvertRAWtoDataTable(int recStart, int recCount)
        {
            DataTable dt;
            int i;
            uint irc = 0;
            float ToGov, ToRotor, ToEngine;
            char type = emuData.AircraftTypeCode;

            dt=CreateLogDataTable();

            // The aircraft type letter range picks the factors passed as `scale` for the rotor,
            // engine and governor columns. For example, type 'F' falls in E..L, so the engine
            // column is multiplied by 1.1764706 and the governor column by -1.
            if (type >= 'A' && type <= 'D')
            {
                ToRotor = 1.3784461f;
                ToEngine = 0.18102698f;
                ToGov = -2.0f;
            }
            else if (type >= 'E' && type <= 'L')
            {
                ToRotor = 1.3784461f;
                ToEngine = 1.1764706f;
                ToGov = -1.0f;
            }
            else if (type >= 'M' && type <= 'O')
            {
                ToRotor = 1.4477212f;
                ToEngine = 0.17320427f;
                ToGov = -1.0f;
            }
            else if (type >= 'P' && type <= 'Z')
            {
                ToRotor = 1.4477212f;
                ToEngine = 1.1258278f;
                ToGov = -1.0f;
            }
            else if (type == 0)
            {
                return dt;
            }
            else
            {
                MessageBox.Show("Invalid Aircraft Type Detected", "ConvertRAWtoDataTable Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return dt;
            }
            if (emuData.RawLogData != null)
            {
                uint iMax = (uint)emuData.RawRecordCount;
                float CUtoF,CUtoFo; 

                // RawRecordCount is cast to uint, so a negative count becomes a huge value and is
                // rejected here. For example, -1 becomes 4294967295, which is above 2e9.
                if (iMax > 2000000000)
                {
                    MessageBox.Show("Error in internal record count.\nPlease reread or reload the data and try again.", "Convert RAW Data...", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return dt;
                }

                // The body runs once before the loop test. irc counts records examined, not rows
                // added, so skipped records still count against recCount.
                i=recStart;
                do
                {
                    object[] rowArray = GetRawItemArray(i);
                    // A row is kept only when its first item, the timestamp, is later than EPOCH.
                    if((DateTime)rowArray[0] > EPOCH)
                        dt.Rows.Add(rowArray);
                    irc++;
                    i++;
                }
                while ((i < iMax)&&(irc<recCount));
                // Temperatures are converted as value*1.8+32 through the scale and offset
                // arguments. For example, 100 becomes 212 in Fahrenheit, while Celsius leaves
                // values unchanged (factor 1, offset 0).
                CUtoF = mnuFahrenheit.Checked ? 1.8f : 1f;
                CUtoFo = mnuFahrenheit.Checked ? 32.0f : 0f;

                // With smoothing on, each channel gets its own window length. The governor column
                // is scaled in place (the source and destination are the same), and only when
                // bFF_GovVolts is set. Passing ewa_m = 1 makes the exponential stage return the
                // window average unchanged.
                if (mnuShowSmooth.Checked)
                {
                    ComputeSmoothAndScale(dt, "Rotor Hz", "Rotor Smooth", 4, 1f / 1f, ToRotor);
                    ComputeSmoothAndScale(dt, "Engine Hz", "Engine Smooth", 7, 1f / 1f, ToEngine);
                    if (bFF_GovVolts)
                        ComputeSmoothAndScale(dt, "Governor", "Governor", 7, 1f / 1f, ToGov);
                    ComputeSmoothAndScale(dt, "CHT", "CHT Smooth", 50, 1f / 1f, CUtoF, CUtoFo);
                    ComputeSmoothAndScale(dt, "OT", "OT Smooth", 50, 1f / 1f, CUtoF, CUtoFo);
                    ComputeSmoothAndScale(dt, "Outside Air Temp", "Outside Air Temp Smooth", 100, 1f / 1f, CUtoF, CUtoFo);

                    ComputeSmoothAndScale(dt, "Manifold Pressure", "Manifold Pressure Smooth", 30, 1f / 1f, 1f);
                    ComputeSmoothAndScale(dt, "Ambient Pressure", "Ambient Pressure Smooth", 4, 1f / 1f, 1f); 
                    if (bEGTEnabled)
                    {
                        ComputeSmoothAndScale(dt, "EGT1", "EGT1 Smooth", 4, 1f / 1f, CUtoF, CUtoFo);
                        ComputeSmoothAndScale(dt, "EGT2", "EGT2 Smooth", 4, 1f / 1f, CUtoF, CUtoFo);
                        ComputeSmoothAndScale(dt, "EGT3", "EGT3 Smooth", 4, 1f / 1f, CUtoF, CUtoFo);
                        ComputeSmoothAndScale(dt, "EGT4", "EGT4 Smooth", 4, 1f / 1f, CUtoF, CUtoFo);
                        ComputeSmoothAndScale(dt, "EGT5", "EGT5 Smooth", 4, 1f / 1f, CUtoF, CUtoFo);
                        ComputeSmoothAndScale(dt, "EGT6", "EGT6 Smooth", 4, 1f / 1f, CUtoF, CUtoFo);
                    }
                }
                else
                {
                    // A window of 1 makes ComputeSmoothAndScale skip smoothing and only apply
                    // scale and offset to each row.
                    ComputeSmoothAndScale(dt, "Rotor Hz", "Rotor Smooth", 1, 1f / 1f, ToRotor);
                    ComputeSmoothAndScale(dt, "Engine Hz", "Engine Smooth", 1, 1f / 1f, ToEngine);
                    if (bFF_GovVolts)
                        ComputeSmoothAndScale(dt, "Governor", "Governor", 1, 1f / 1f, ToGov);
                    ComputeSmoothAndScale(dt, "CHT", "CHT Smooth", 1, 1f / 1f, CUtoF, CUtoFo);
                    ComputeSmoothAndScale(dt, "OT", "OT Smooth", 1, 1f / 1f, CUtoF, CUtoFo);
                    ComputeSmoothAndScale(dt, "Outside Air Temp", "Outside Air Temp Smooth", 1, 1f / 1f, CUtoF, CUtoFo);

                    ComputeSmoothAndScale(dt, "Manifold Pressure", "Manifold Pressure Smooth", 1, 1f / 1f, 1f);
                    ComputeSmoothAndScale(dt, "Ambient Pressure", "Ambient Pressure Smooth", 1, 1f / 1f, 1f);
                    if (bEGTEnabled)
                    {
                        ComputeSmoothAndScale(dt, "EGT1", "EGT1 Smooth", 1, 1f / 1f, CUtoF, CUtoFo);
                        ComputeSmoothAndScale(dt, "EGT2", "EGT2 Smooth", 1, 1f / 1f, CUtoF, CUtoFo);
                        ComputeSmoothAndScale(dt, "EGT3", "EGT3 Smooth", 1, 1f / 1f, CUtoF, CUtoFo);
                        ComputeSmoothAndScale(dt, "EGT4", "EGT4 Smooth", 1, 1f / 1f, CUtoF, CUtoFo);
                        ComputeSmoothAndScale(dt, "EGT5", "EGT5 Smooth", 1, 1f / 1f, CUtoF, CUtoFo);
                        ComputeSmoothAndScale(dt, "EGT6", "EGT6 Smooth", 1, 1f / 1f, CUtoF, CUtoFo);
                    }
                }
            }
            return dt;
        }

        /// <summary>
        /// Fills dst_name for every row. It uses a binomially weighted moving average of src_name
        /// over bezier_n rows, optionally blended with the previous output by ewa_m, then applies
        /// scale and offset. The first and last bezier_n/2 rows have no full window and get their
        /// raw values scaled.
        /// </summary>
        private void ComputeSmoothAndScale(DataTable DT, string src_name, string dst_name, int bezier_n = 4, float ewa_m = 1f, float scale = 1f, float offset = 0.0f)
        {
            int i, j;
            int n;
            DataRow row;
            float ewa;
            float[] s = new float[bezier_n];
            float[] t = new float[bezier_n];
            float accum;
            float tsum;
            int bezier_cnt_divider = bezier_n >> 1; //leave this stuff...it is a faster version of bezier_n/2

            n = DT.Rows.Count;
            // With fewer rows than the window, or a window of 1, each row is only scaled. When
            // src_name equals dst_name, each cell is read before it is written, so scale applies
            // once per cell.
            if (n < bezier_n || bezier_n == 1) //array too small or bizier off, copy only            
            {
                i = 0;
                while (i < n)
                {
                    row = DT.Rows[i];
                    row[dst_name] = ((float)row[src_name] * scale) + offset;
                    i++;
                }
                return;
            }
            //calc the coefficients one time for speed
            i = 0;
            // Builds a row of Pascal's triangle in place. For bezier_n = 4 the array goes [1] →
            // [1,1] → [1,2,1] → [1,3,3,1]. This works because the inner loop runs from high index
            // to low, so each t[j-1] it reads is still the previous row's value.
            while (i < bezier_n)
            {
                t[i] = 1;
                j = i - 1;
                while (j > 0)
                {
                    t[j] += t[j - 1];
                    j--;
                }
                i++;
            }
            // The weights sum to 2^(bezier_n-1), which is 8 for a window of 4. Dividing by that
            // sum makes them add up to 1: [0.125, 0.375, 0.375, 0.125].
            tsum = 0;
            i = 0;
            while (i < bezier_n)
            {
                tsum += t[i];
                i++;
            }
            //turns divide into mult
            tsum = 1f / tsum;
            i=0;
            while (i < bezier_n)
            {
                t[i] *= tsum;
                i++;
            }

            //preload array
            i = 0;
            // Loads the first bezier_n source values into the sliding window. Rows before
            // bezier_cnt_divider get their raw values scaled; for a window of 4, that is rows 0
            // and 1.
            while (i < bezier_n)
            {
                row = DT.Rows[i];
                s[i] = (float)row[src_name];
                if (i < bezier_cnt_divider)
                {
                    row[dst_name] = (s[i] * scale) + offset;
                }
                i++;
            }

            //have first 4. Can do EWA (Exponential Weighted Average)
            ewa = s[bezier_cnt_divider];
            i = bezier_cnt_divider;
            // For row i the window holds rows i-half through i-half+bezier_n-1. For a window of 4,
            // row 2 averages rows 0..3; then the window shifts and row 4 is loaded for row 3. The
            // loop stops at n-half, so the last row read is row n-1.
            while (i < n-(bezier_cnt_divider))
            {
                accum = 0;

                for (j = 0; j < bezier_n; j++)
                {
                    accum += t[j] * s[j];
                }
                // With ewa_m = 1 this reduces to accum. Smaller values keep part of the previous
                // output, e.g. 0.5 averages the new window value with the last result.
                ewa = ((1f - ewa_m) * ewa) + (ewa_m * accum);
                for (j = 1; j < bezier_n; j++)
                {
                    s[j - 1] = s[j];
                }

                row = DT.Rows[i];
                row[dst_name] = (ewa * scale) + offset;
                row = DT.Rows[i + bezier_cnt_divider];
                s[bezier_n - 1] = (float)row[src_name];

                i++;
            }

            // The remaining tail rows are filled from the window slots starting at half. For a
            // window of 4, the last two rows receive their own raw values, scaled.
            j = bezier_cnt_divider;
            while (i < n)
            {
                row = DT.Rows[i];
                row[dst_name] = (s[j] * scale) + offset;
                i++;
                j++;
            }           

        }

        /// <summary>
        /// Reads the first six bytes little-endian: bytes 0-1 are milliseconds and bytes 2-5 are
        /// seconds, both added to EPOCH. For example, E8 03 3C 00 00 00 gives EPOCH plus 60 s plus
        /// 1000 ms. Arrays shorter than six bytes return EPOCH.
        /// </summary>
        DateTime Data2TimeStamp(byte[] data)
        {
            DateTime ts_ret=EPOCH;

            if (data.Length >= 6)
            {
                ushort ms;
                uint secs;

                ms = (ushort)((data[1] << 8) | (data[0]));
                secs = (uint)(((data[5] << 8 | data[4]) << 8 | data[3]) << 8 | data[2]);
                ts_ret = ts_ret.AddSeconds(secs);
                ts_ret = ts_ret.AddMilliseconds(ms);
            }
            return ts_ret;
        }

        /// <summary>
        /// Requests one record (increment 1, range mode, no progress display) and decodes its
        /// timestamp. If nothing is returned, the empty array decodes to EPOCH. In multi-read mode,
        /// one read is issued first and its result discarded.
        /// </summary>
        private DateTime ReadSingleEMUDateTime(DateTime dtStart, DateTime dtStop)
        {
            byte[] bReadData;
            DateTime dtEMU = EPOCH;

            if (bFF_MultiRead)
            {
                GetLogRange(dtStart, dtStop, 1, true, false);
            }
            (bReadData, _) = GetLogRange(dtStart, dtStop, 1, true, false);

            dtEMU = Data2TimeStamp(bReadData);

            return dtEMU;
        }

        /// <summary>
        /// Reads the whole window with increment 0 into emuData.RawLogData and RawRecordCount. With
        /// progress shown, bRange controls whether a repeated timestamp ends the read.
        /// </summary>
        private void ReadEMURawData(DateTime dtStart, DateTime dtStop, bool bRange)
        {
            if (bFF_MultiRead)
            {
                GetLogRange(dtStart, dtStart, 1, true, false);
            }
            (emuData.RawLogData,emuData.RawRecordCount) = GetLogRange(dtStart, dtStop, 0, bRange, true);
        }

        /// <summary>
        /// Sets start, stop, increment and read control on registerAPI, then polls ReadLogData. It
        /// copies whole records into a buffer of emuData.RecordCount records and returns the bytes,
        /// trimmed to rcnt records, together with rcnt. bPrograss drives the progress bar and
        /// status label.
        /// </summary>
        private (byte[] bRawData, int rcnt) GetLogRange(DateTime start, DateTime stop, uint increment, bool isRange, bool bPrograss)
        {
            byte[] ret;
            int rcnt = 0;
            uint lastHi = 1;
            uint lastLo = 1;
            uint currHi = 0;
            uint currLo = 0;
            uint nTotalRecords = 0;
            byte[] bReadControl = { 0x01 };
            byte[] bChunk;
            int iRemaining;
            int i;
            bool bDone = false;
            Stopwatch s = new Stopwatch();
            long currentime;
            float fTime;
            float fRPS;
            string sTime;
            int nDelay;
            int i2;

            // The flag stays set for the whole read and is cleared just before returning.
            bReadingEMUData = true;

            // The delays are compared against Stopwatch.Elapsed.Ticks, which are TimeSpan ticks of
            // 100 ns. Polls are therefore spaced at least 5 ms apart in multi-read mode and 1 ms
            // otherwise.
            if (bFF_MultiRead)
                nDelay = 50000;
            else
                nDelay = 10000;

            registerAPI.SetLogStartTime(start);
            registerAPI.SetLogStopTime(stop);
            registerAPI.SetLogIncrementTime(increment);
            registerAPI.SetLogReadControl(bReadControl);
            nTotalRecords = emuData.RecordCount;

            // Capacity is fixed by emuData.RecordCount. The copy loop stops at that many records,
            // so extra data the device returns is not stored.
            ret = new byte[nTotalRecords * RECORD_SIZE];
            bChunk = new byte[3 * 1024];

            i2 = 0;
            s.Start();
            currentime = s.Elapsed.Ticks;
            while (!bDone)
            {
                if ((s.Elapsed.Ticks - currentime)>= nDelay)
                {
                    currentime = s.Elapsed.Ticks;
                    if (bFF_MultiRead)
                    {
                        // Multi-read asks for 3 KB at a time, and a short chunk marks the last
                        // one. Single-read asks for one record, and any other length ends the
                        // read.
                        bChunk = registerAPI.ReadLogData(3 * 1024);

                        if (bChunk.Length < (3 * 1024))
                        {
                            bDone = true;
                        }
                    }
                    else
                    {
                        bChunk = registerAPI.ReadLogData(RECORD_SIZE);
                        if (bChunk.Length != RECORD_SIZE)
                        {
                            bDone = true;
                        }
                    }
                    i = 0;
                    iRemaining = bChunk.Length;
                    // Only whole records are copied. A chunk tail shorter than RECORD_SIZE is not
                    // kept.
                    while ((iRemaining >= RECORD_SIZE) && (rcnt < nTotalRecords))
                    {
                        Array.Copy(bChunk, i, ret, i2, RECORD_SIZE);
                        if (isRange)
                        {
                            // Uses the same timestamp layout as Data2TimeStamp. Two consecutive
                            // records with identical timestamps end the read, and the repeated
                            // record is still copied and counted.
                            currHi = (uint)((((((bChunk[i + 5] << 8) | bChunk[i + 4]) << 8) | bChunk[i + 3]) << 8) | bChunk[i + 2]);
                            currLo = (uint)((bChunk[i + 1] << 8) | bChunk[i]);
                            if ((lastHi == currHi) && (lastLo == currLo))
                            {
                                bDone = true;
                            }
                            lastHi = currHi;
                            lastLo = currLo;
                        }
                        i += RECORD_SIZE; iRemaining -= RECORD_SIZE; 
                        rcnt++; i2 += RECORD_SIZE;
                    }

                    // Progress updates after every chunk in multi-read mode, and otherwise when
                    // rcnt is a multiple of 32. For example, 3200 records in 4 s gives 800 per
                    // second; with 8000 left, the label shows 00:00:10. DoEvents lets the form
                    // process queued events during the loop.
                    if ((bPrograss) && (nTotalRecords > 0) && ((bFF_MultiRead == true) || ((rcnt & 0x1F) == 0))) //every 32 reads update the status
                    {
                        if (progressBar1 != null)
                        {
                            fTime = s.ElapsedMilliseconds / 1000.0f;
                            // Both zero guards keep the time-remaining division finite at the
                            // start of a read.
                            if (fTime == 0)
                                fTime = 1f;
                            if (rcnt == 0)
                                fRPS = 1f;
                            else
                                fRPS = rcnt / fTime;
                            sTime = TimeSpan.FromSeconds(Math.Ceiling(((nTotalRecords - rcnt) / fRPS))).ToString(@"hh\:mm\:ss");
                            progressBar1.Value = (int)((float)rcnt / (float)nTotalRecords * 100);
                            lblStatus.Text = "Read record " + rcnt.ToString("#,###") + ", Time Remaining: " + sTime;
                        }
                        Application.DoEvents();
                    }

                    if ((rcnt >= nTotalRecords) || (bDone))
                    {
                        break;
                    }
                }
            }
            // A successful read marks the data as not yet saved. With no records,
            // emuData.RawLogData is shrunk to one record and its count zeroed, even when called
            // for a single-record read.
            if ((rcnt > 0) && (rcnt <= nTotalRecords))
            {
                bSavedToFile = false;
            }
            else if (rcnt == 0)
            {
                Array.Resize(ref emuData.RawLogData, RECORD_SIZE);
                emuData.RawRecordCount = 0;
                bSavedToFile = true;
            }

            if (bPrograss)
            {
                progressBar1.Value = 0;
                lblStatus.Text = "Read " + rcnt.ToString("#,###") + " records from EMU";
            }
            bReadingEMUData = false;
            // Trims the result to the records actually read, so the caller's count and byte length
            // agree.
            Array.Resize(ref ret, rcnt * RECORD_SIZE);
            return (ret, rcnt);
        }

        /// <summary>
        /// Removes only Label controls from pnlFlights, walking backward so each removal does not
        /// shift the indices still to be visited. It then unbinds and empties every series of the
        /// four flight charts and the flight grid.
        /// </summary>
        private void ResetFlightHistory()
        {
            //Clear the old Stats;
            Control c;
            for (int i = pnlFlights.Controls.Count - 1; i >= 0; i--)
            {
                c = pnlFlights.Controls[i];
                if (c is Label)
                    pnlFlights.Controls.Remove(c);
            }

            lblFlightHeader1.Text = "Flight: <Start> to <Stop>";

            //Reset the charts
            plotEngine.DataSource = null;
            for (int j = 0; j < plotEngine.Series.Count; j++)
            {
                plotEngine.Series[j].Points.Clear();
            }
            plotTemps.DataSource = null;
            for (int j = 0; j < plotTemps.Series.Count; j++)
            {
                plotTemps.Series[j].Points.Clear();
            }
            plotPressure.DataSource = null;
            for (int j = 0; j < plotPressure.Series.Count; j++)
            {
                plotPressure.Series[j].Points.Clear();
            }
            plotEGTs.DataSource = null;
            for (int j = 0; j < plotEGTs.Series.Count; j++)
            {
                plotEGTs.Series[j].Points.Clear();
            }

            tblFlight.DataSource = null;

        }

        /// <summary>
        /// Same reset as ResetFlightHistory, applied to the exceedance panel, its four charts and
        /// the exceedance grid.
        /// </summary>
        private void ResetExceedanceHistory()
        {
            //Clear the old Stats;
            Control c;
            for (int i = pnlExceedances.Controls.Count - 1; i >= 0; i--)
            {
                c = pnlExceedances.Controls[i];
                if (c is Label)
                    pnlExceedances.Controls.Remove(c);
            }

            lblExcFlightHdr1.Text = "Flight: <Start> to <Stop>";

            //Reset the charts
            plotExcEngine.DataSource = null;
            for (int j = 0; j < plotExcEngine.Series.Count; j++)
            {
                plotExcEngine.Series[j].Points.Clear();
            }
            plotExcTemps.DataSource = null;
            for (int j = 0; j < plotExcTemps.Series.Count; j++)
            {
                plotExcTemps.Series[j].Points.Clear();
            }
            plotExcPressure.DataSource = null;
            for (int j = 0; j < plotExcPressure.Series.Count; j++)
            {
                plotExcPressure.Series[j].Points.Clear();
            }
            plotExcEGTs.DataSource = null;
            for (int j = 0; j < plotExcEGTs.Series.Count; j++)
            {
                plotExcEGTs.Series[j].Points.Clear();
            }

            tblExceed.DataSource = null;
        }

        private void NewDataPostProcess()
        {
            ResetFlightHistory();       // the labels and graphs are built anew from the data
            ResetExceedanceHistory();
            // Reset before ScanForEGTs and the build calls below read the newly loaded records.
            cachedRawItemRecord = -1;
            if (emuData.RawRecordCount > 0)
            {
                CreateDataGrid(tblRawData);
                CreateDataGrid(tblFlight);
                CreateDataGrid(tblExceed);
            }

            lblStatus.Text = "Record Count: " + emuData.RecordCount.ToString();
            // bEGTEnabled must be set before the flight and exceedance builds and the tab toggling
            // that follow.
            bEGTEnabled = ScanForEGTs();
            BuildFlightHistory();
            BuildFlightLabels();
            BuildExceedanceLabels();
            if (bEGTEnabled)
            {
                // A removed EGT page is kept in tmpFHEGTTabPage and tmpExcEGTTabPage and
                // reinserted at index 3 once EGT data appears. The presence of tabFHEGT decides
                // the action for both tab controls.
                if (tabFlightGraphData.TabPages["tabFHEGT"] == null)
                {
                    if (tmpFHEGTTabPage != null)
                        tabFlightGraphData.TabPages.Insert(3, tmpFHEGTTabPage);
                    if (tmpExcEGTTabPage != null)
                        tabExcGraphData.TabPages.Insert(3, tmpExcEGTTabPage);
                }

            }
            else
            {
                if (tabFlightGraphData.TabPages["tabFHEGT"] != null)
                {
                    tmpFHEGTTabPage = tabFlightGraphData.TabPages["tabFHEGT"];
                    tabFlightGraphData.TabPages.Remove(tabFlightGraphData.TabPages["tabFHEGT"]);
                    tmpExcEGTTabPage = tabExcGraphData.TabPages["tabExcEGT"];
                    tabExcGraphData.TabPages.Remove(tabExcGraphData.TabPages["tabExcEGT"]);
                }
            }

            // These menu items are enabled here when records exist but are not disabled when the
            // count is zero.
            if (emuData.RawRecordCount > 0)
            {
                MnuMergeFileData.Enabled = true;
                mnuSaveData.Enabled = true;
                mnuPrint.Enabled = true;
            }

            RefreshTabs();
            ShowTabs();
            lblStatus.Text = "LogData Record Count = " + emuData.RawRecordCount.ToString();
        }

        /// <summary>
        /// Takes the sum of the six EGT channels in record 0 as a baseline. It returns true as soon
        /// as any of the first 1000 records (or fewer, if fewer exist) differs from that sum by
        /// more than 100. Readings that stay flat, even at a nonzero level, give false.
        /// </summary>
        private bool ScanForEGTs()
        {
            int i;
            uint n = 1000;
            if (emuData.RawRecordCount > 0)
            {
                if (emuData.RawRecordCount < n)
                {
                    n = (uint)emuData.RawRecordCount;
                }
                float a = 0; ;
                a += (float)GetRawItem(0, Column_IDs.EGT1);
                a += (float)GetRawItem(0, Column_IDs.EGT2);
                a += (float)GetRawItem(0, Column_IDs.EGT3);
                a += (float)GetRawItem(0, Column_IDs.EGT4);
                a += (float)GetRawItem(0, Column_IDs.EGT5);
                a += (float)GetRawItem(0, Column_IDs.EGT6);
                for (i = 1; i < n; i++)
                {
                    float s;
                    s = (float)GetRawItem(i, Column_IDs.EGT1);
                    s += (float)GetRawItem(i, Column_IDs.EGT2);
                    s += (float)GetRawItem(i, Column_IDs.EGT3);
                    s += (float)GetRawItem(i, Column_IDs.EGT4);
                    s += (float)GetRawItem(i, Column_IDs.EGT5);
                    s += (float)GetRawItem(i, Column_IDs.EGT6);
                    if ((Math.Abs(s - a)) > 100)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Stops both timers, then runs the update for the selected tab's page name, falling back
        /// to UpdateStatus for unknown names. Only the technician tab restarts its timer;
        /// tmrFactory stays off after every refresh.
        /// </summary>
        private void RefreshTabs()
        {
            tabControl1.SuspendLayout();
            tmrTechnician.Enabled = false;
            tmrFactory.Enabled = false;
            switch (tabControl1.TabPages[tabControl1.SelectedIndex].Name)
            {
                case "tabConnection":
                    {
                        UpdateStatus();
                        break;
                    }
                case "tabSummaryReport":
                    {
                        UpdateSummary();
                        break;
                    }
                case "tabExceedanceHistory":
                    {
                        UpdateExceedanceHistory();
                        break;
                    }
                case "tabFlightHistory":
                    {
                        UpdateFlightHistory();
                        break;
                    }
                case "tabRawData":
                    {
                        UpdateRawData();
                        break;
                    }
                case "tabTechnician":
                    {
                        UpdateTechnicianTab();
                        tmrTechnician.Enabled = true;
                        break;
                    }
                case "tabFactory":
                    {
                        UpdateFactoryTab();
                        break;
                    }
                case "tabFactory2":
                    {
                        UpdateFactory2Tab();
                        break;
                    }
                default:
                    UpdateStatus();
                    break;
            };
            foreach (TabPage page in tabControl1.TabPages)     // Mono, unlike .NET, leaves a page shown out of turn visible
                if (page != tabControl1.SelectedTab) page.Hide();
            tabControl1.ResumeLayout();
        }

        private bool UpdateStatus()
        {
            string rtfString;

            // Color table entry 1 is black (\cf1) and entry 2 is red (\cf2). Used for normal text
            // and for warnings.
            rtfString = "{\\rtf1\\ansi\\deff0{\\colortbl;\\red0\\green0\\blue0;\\red255\\green0\\blue0;}";
            if (!bDataFromFile)
            {
                if (usbdevice == null)
                {
                    rtfString += @"\cf2\b NOT Connected \b0\line";
                    rtfString += @"\cf1\line Please Connect the EMU with a USB cable then Power Cycle the EMU." + @"\line or Load an existing EMU file.";
                    // Without a USB device, tabs are disabled only when no records are held, so
                    // data already read stays viewable.
                    if (emuData.RecordCount == 0)
                    {
                        HideTabs();
                    }
                }
                else
                {
                    ShowTabs();
                    rtfString += @"\cf1\b Connected \b0 ";
                }
            }
            else
            {
                rtfString += @"\cf1\b Loaded " + sDataFileName + @"\b0 ";
            }


            if ((bDataFromFile) || (usbdevice != null))
            {
                rtfString += @"\line EMU Internal ID: " + emuData.EMUInternalID;
                rtfString += @"\cf1";
                rtfString += @"\line Type of Aircraft: " + emuData.AircraftType;
                rtfString += @"\line EMU Date:" + emuData.EMUDateTime.ToString(sDTFormat);
                rtfString += @"\line EMU Firmware Version: " + emuData.SWversion;
                rtfString += @"\line Last Technician Reset (DD-MM-YYYY): " + emuData.LastMechanicReset.ToString("dd-MM-yyyy HH:mm:ss") + " GMT";
                // Divides RecordHours by 3600 and shows three decimals, e.g. 5400 becomes 1.500.
                rtfString += @"\line Recorded Hours: " + ((float)emuData.RecordHours / 60 / 60).ToString("N3");
                rtfString += @"\line Earliest Log Entry: " + emuData.FirstTimestamp.ToString(sDTFormat);
                rtfString += @"\line Latest Log Entry: " + emuData.LastTimestamp.ToString(sDTFormat);

                rtfString += @"\line Log entry count: " + emuData.RecordCount.ToString("N0");
                // The count of altered or corrupt records appears only in tech support mode and
                // only when it is above zero.
                if ((bTechSupport)&&(nBadRecords>0))
                {
                    rtfString += @"\line \cf2\b Detectected " + nBadRecords.ToString("#,###") + @" altered / currupt records.\b0";
                }
            }

            richStatus.Rtf = rtfString;
            lblStatus.Text = (bDataFromFile ? "Loaded File " + sDataFileName : "Connected to EMU");
            mnuPrint.Enabled = true;
            return true;
        }

        private void HideTabs()
        {
            // The loop starts at index 1, so the first tab page always stays enabled.
            for (int i = 1; i < tabControl1.TabPages.Count; i++)
            {
                tabControl1.TabPages[i].Enabled = false;
            }
        }

        private void ShowTabs()
        {
            for (int i = 1; i < tabControl1.TabPages.Count; i++)
            {
                // Every tab after the first is enabled, except the technician tab, which is
                // enabled only while a USB device is present.
                if (tabControl1.TabPages[i].Name != "tabTechnician")
                {
                    tabControl1.TabPages[i].Enabled = true;
                }
                else
                {
                    if (usbdevice == null)
                    {
                        tabControl1.TabPages[i].Enabled = false;
                    }
                    else
                    {
                        tabControl1.TabPages[i].Enabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Multiplies the frequency by both factors. For example, 100 Hz with ToPCT 0.5 and ToRPM
        /// 30 gives "100.0 Hz / 50% / 3000 RPM".
        /// </summary>
        private string FormatSummaryValues(float fHz, float ToPCT, float ToRPM)
        {
            float fPCT = fHz * ToPCT;
            float fRPM = fHz * ToRPM;
            return string.Format("{0:F1} Hz / {1:F0}% / {2:F0} RPM", fHz, fPCT, fRPM);
        }

        /// <summary>
        /// Both temperatures are right-aligned in four characters with no decimals; Fahrenheit
        /// comes from CtoF.
        /// </summary>
        private string FormatSummaryTemp(float fDegC)
        {
            float fDegF = CtoF(fDegC);
            return string.Format("{0,4:F0} C  / {1,4:F0} F", fDegC, fDegF);
        }
    }
}
