/*
 * Moves EMU flight data between the form's emuData object and files, and starts device reads from
 * the menus. Text files hold a 'Name = value' summary followed by a comma-separated record table;
 * SaveTextDataFile writes that layout, and LoadEMUSummaryDataFile and LoadEMULogDataFile parse it.
 * Records live in emuData.RawLogData as packed RECORD_SIZE-byte blocks counted by RawRecordCount.
 * A merge loads a second file into a temporary EMUData, appends its records with CombineEMUData,
 * and then SortEMUData orders them by timestamp and drops duplicates. bTechSupport widens the file
 * types offered.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using USB;
using static System.Collections.Specialized.BitVector32;
using System.Collections.Specialized;
using OfficeOpenXml.Drawing.Chart;

namespace R22R44_EMU
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Reads 'Name = value' lines into emudata until an error, end of stream, or as many lines
        /// as EMUData has public fields. Skipped names count toward that limit, so a file from
        /// SaveTextDataFile, which writes one line per public instance field, leaves the reader on
        /// its column header line. An error stops the reading and is shown in a message box. The
        /// aircraft type and serial are still derived afterwards, and the fields read before the
        /// error are kept.
        /// </summary>
        private void LoadEMUSummaryDataFile(StreamReader sr, ref EMUData emudata)
        {
            string sStr;
            int index = 0;
            int fieldcount = typeof(EMUData).GetFields().Length;

            string sError = "";

            while (sError == "" && index < fieldcount && (sStr = sr.ReadLine()) != null)
            {
                string[] sSplit;
                sSplit = sStr.Split('=');
                if (sSplit.Length > 0)
                {
                    string s0 = sSplit[0].Trim();
                    // Everything after the first '=' is rejoined with no separator, so 'A = b=c'
                    // gives the value 'bc'. A line with no '=' gives an empty value.
                    string s1 = String.Join("", sSplit.Skip(1)).Trim();
                    switch (s0)
                    {
                        case "RecordCount":
                            if (!uint.TryParse(s1, out emudata.RecordCount))
                            {
                                sError = "Record Count is invalid!";
                            }
                            break;

                        case "Identifier":
                            emudata.Identifier = s1;
                            break;

                        case "EMUDateTime":
                            // SaveTextDataFile appends ' GMT' to each DateTime, and it is stripped
                            // here so the rest matches sDTFormat exactly. The en-US culture is
                            // used whatever the machine's settings are.
                            s1 = s1.Replace(" GMT", "");
                            if (!DateTime.TryParseExact(s1, sDTFormat, new System.Globalization.CultureInfo("en-US"), System.Globalization.DateTimeStyles.None, out emudata.EMUDateTime))
                            {
                                sError = "EMU Date and Time is invalid!";
                            }
                            break;

                        case "RecordHours":
                            float temp;
                            if (!float.TryParse(s1, out temp))
                            {
                                sError = "RecordHours is invalid!";
                            }
                            else
                            {
                                // The file stores hours as a decimal, but the field holds whole
                                // seconds. For example, 1.5 becomes 5400, and the cast truncates
                                // any fraction of a second.
                                emudata.RecordHours = (uint)(temp*3600);
                            }
                            break;

                        case "lSWVersion":
                            if (!Int64.TryParse(s1, out emudata.lSWVersion))
                            {
                                sError = "Long Software Version is invalid!";
                            }
                            SetFeatureFlags(emuData.lSWVersion);     // the flags of the data in use: a file being merged leaves them
                            break;

                        case "SWversion":
                            emudata.SWversion = s1;
                            break;

                        case "EMUInternalID":
                            emudata.EMUInternalID = s1;
                            break;

                        case "LastMechanicReset":
                            s1 = s1.Replace(" GMT", "");
                            if (!DateTime.TryParseExact(s1, sDTFormat, new System.Globalization.CultureInfo("en-US"), System.Globalization.DateTimeStyles.None, out emudata.LastMechanicReset))
                            {
                                sError = "Last Mechanic Reset is invalid!";
                            }
                            break;

                        case "ExceedanceFlags":
                            if (!Byte.TryParse(s1, out emudata.ExceedanceFlags))
                            {
                                sError = "Can not read Exceedance Flags";
                            }
                            break;

                        case "RotorLimit":
                            if (!float.TryParse(s1, out emudata.RotorLimit))
                            {
                                sError = "Unable to read Rotor Limit";
                            }
                            break;

                        case "EngineLimit":
                            if (!float.TryParse(s1, out emudata.EngineLimit))
                            {
                                sError = "Unable to read Engine Limit";
                            }
                            break;

                        case "CHTLimit":
                            if (!float.TryParse(s1, out emudata.CHTLimit))
                            {
                                sError = "Unable to read CHT Limit";
                            }
                            break;

                        case "OTLimit":
                            if (!float.TryParse(s1, out emudata.OTLimit))
                            {
                                sError = "Unable to read Oil Temp Limit";
                            }
                            break;

                        case "EGTLimit":
                            if (!float.TryParse(s1, out emudata.EGTLimit))
                            {
                                sError = "Unable to read Exhaust Gas Temp Limit";
                            }
                            break;

                        case "ExceedRotorCount":
                            if (!UInt32.TryParse(s1, out emudata.ExceedRotorCount))
                            {
                                sError = "ExceedRotorCount is invalid!";
                            }
                            break;

                        case "MaxRotor":
                            // ParseMaxs receives the field name and raw text, and its outcome is
                            // not checked here, so a malformed Max line never sets sError.
                            ParseMaxs("MaxRotor", s1);
                            break;

                        case "ExceedEngineCount":
                            if (!UInt32.TryParse(s1, out emudata.ExceedEngineCount))
                            {
                                sError = "ExceedEngineCount is invalid!";
                            }
                            break;

                        case "MaxEngine":
                            ParseMaxs("MaxEngine", s1);
                            break;

                        case "ExceedCHTCount":
                            if (!UInt32.TryParse(s1, out emudata.ExceedCHTCount))
                            {
                                sError = "ExceedCHTCount is invalid!";
                            }
                            break;

                        case "MaxCHT":
                            ParseMaxs("MaxCHT", s1);
                            break;

                        case "ExceedOTCount":
                            if (!UInt32.TryParse(s1, out emudata.ExceedOTCount))
                            {
                                sError = "ExceedOTCount is invalid!";
                            }
                            break;

                        case "MaxOT":
                            ParseMaxs("MaxOT", s1);
                            break;

                        case "ExceedEGTCount":
                            if (!UInt32.TryParse(s1, out emudata.ExceedEGTCount))
                            {
                                sError = "ExceedEGTCount is invalid!";
                            }
                            break;

                        case "MaxEGT":
                            ParseMaxs("MaxEGT", s1);
                            break;

                        case "RawRecordCount":
                            if (!Int32.TryParse(s1, out emudata.RawRecordCount))
                            {
                                sError = "RAW Record Count is invalid!";
                            }
                            break;

                        case "FirstTimestamp":
                            s1 = s1.Replace(" GMT", "");
                            if (!DateTime.TryParseExact(s1, sDTFormat, new System.Globalization.CultureInfo("en-US"), System.Globalization.DateTimeStyles.None, out emudata.FirstTimestamp))
                            {
                                sError = "EarliestRecord is invalid!";
                            }
                            break;

                        case "LastTimestamp":
                            s1 = s1.Replace(" GMT", "");
                            if (!DateTime.TryParseExact(s1, sDTFormat, new System.Globalization.CultureInfo("en-US"), System.Globalization.DateTimeStyles.None, out emudata.LastTimestamp))
                            {
                                sError = "Last Record is invalid!";
                            }
                            break;

                        // These names are accepted and ignored. RawLogData comes from the record
                        // table instead, and the aircraft fields are rebuilt from Identifier after
                        // the loop.
                        case "RotorMaximum":
                        case "EngineMaximum":
                        case "CHTMaximum":
                        case "OTMaximum":
                        case "RawLogData":      // dont read this!
                            break;

                        case "AircraftTypeCode":      // dont read this!
                            break;

                        case "AircraftType":      // dont read this!
                            break;

                        case "AircraftSerialNumber":      // dont read this!
                            break;

                        // Any other name ends the read with an error, so nothing after an
                        // unrecognised line is loaded.
                        default:
                            sError = "Error during Load:  Unknown field name '" + s0 + "'";
                            break;
                    }
                    index++;
                }
            }

            if (sError != "")
            {
                MessageBox.Show(sError, "Read / Merge Data File", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // The first character of Identifier becomes the aircraft type code. With no
            // Identifier, the code keeps whatever value emudata already had before the type and
            // serial are looked up.
            if (emudata.Identifier != null && emudata.Identifier.Length > 0)
            {
                emudata.AircraftTypeCode = emudata.Identifier[0];
            }
            emudata.AircraftType = GetAircraftType(emudata.AircraftTypeCode, false);
            emudata.AircraftSerialNumber = GetAircraftSerial(emudata.Identifier);
            return;
        }

        /// <summary>
        /// Reads the comma-separated record table into emudata.RawLogData as packed
        /// RECORD_SIZE-byte records, sizing the buffer from the RawRecordCount that the summary
        /// supplied. The first line sets the column count that every later line must match. It
        /// returns false only when the header line is missing or an exception is thrown. A parse
        /// error is shown, but true is still returned, keeping the records stored before the bad
        /// line.
        /// </summary>
        private bool LoadEMULogDataFile(StreamReader sr, ref EMUData emudata)
        {
            string sStr;
            int index = 0;
            int fieldcount = emudata.GetType().GetFields().Length;
            string[] sSplit;
            string sError = "";
            DateTime dt;

            byte[] barr = new byte[RECORD_SIZE];

            try
            { 
                // Marks the current data as coming from a file; the device read handlers set this
                // back to false.
                bDataFromFile = true;
                // The buffer is sized from the summary's count. A table with more data lines than
                // that makes BlockCopy throw, and the catch below reports it and returns false.
                Array.Resize(ref emudata.RawLogData, emudata.RawRecordCount * RECORD_SIZE);

                if ((sStr = sr.ReadLine()) == null)
                {
                    MessageBox.Show("Error reading Column Names");
                    return false;
                }
                // Only columns 0 to 14 are parsed below, so a table narrower than 15 columns
                // throws on its first data line and is caught.
                int sCount = sStr.Split(',').Length;
                index++;
                int iRecord = 0;
                sError = "";
                float fTemp;

                while (sError == "" && (sStr = sr.ReadLine()) != null)
                {
                    index++;    // line number
                    sSplit = sStr.Split(',');
                    if (sSplit.Length != sCount)
                    {
                        sError = "Corrupted data detected on line: " + index.ToString();
                    }
                    else
                    {
                        MyEntry record = new MyEntry();
                        // A failed parse leaves dt at DateTime.MinValue, which is how the failure
                        // is detected. A good time is stored as whole seconds plus milliseconds
                        // since EPOCH.
                        DateTime.TryParseExact(sSplit[0].Trim(), sDTmFormat, new System.Globalization.CultureInfo("en-US"), System.Globalization.DateTimeStyles.None, out dt);
                        if (dt == DateTime.MinValue)
                        {
                            sError = "Invalid DateTime in line:" + index.ToString();
                        }
                        else
                        {
                            TimeSpan ts = dt.Subtract(EPOCH);
                            record.Seconds = (uint)ts.TotalSeconds;
                            record.Milliseconds = (ushort)ts.Milliseconds;
                        }
                        if (!float.TryParse(sSplit[1], out fTemp))
                        {
                            sError = "Invalid float in line:" + index.ToString();
                        }
                        else
                        {
                            // Values are stored as fixed-point integers: RPMs, oil and air
                            // temperatures and pressures are scaled by 64, CHT by 16 and EGTs by
                            // 4, and the cast truncates. For example, a rotor RPM of 101.53 gives
                            // 6497 (101.53*64 = 6497.92). A bad field sets sError, but the rest of
                            // the line is still parsed.
                            record.RotorRPM = (UInt16)(fTemp * 64);
                        }
                        if (!float.TryParse(sSplit[2], out fTemp))
                        {
                            sError = "Invalid float in line:" + index.ToString();
                        }
                        else
                        {
                            record.EngineRPM = (UInt16)(fTemp * 64);
                        }
                        if (!float.TryParse(sSplit[3], out fTemp))
                        {
                            sError = "Invalid float in line:" + index.ToString();
                        }
                        else
                        {
                            record.CHT = (short)(fTemp * 16);
                        }
                        if (!float.TryParse(sSplit[4], out fTemp))
                        {
                            sError = "Invalid float in line:" + index.ToString();
                        }
                        else
                        {
                            record.OilTemp = (short)(fTemp * 64);
                        }
                        if (!float.TryParse(sSplit[5], out fTemp))
                        {
                            sError = "Invalid float in line:" + index.ToString();
                        }
                        else
                        {
                            record.OutsideAirTemp = (short)(fTemp * 64);
                        }
                        if (!float.TryParse(sSplit[6], out fTemp))
                        {
                            sError = "Invalid float in line:" + index.ToString();
                        }
                        else
                        {
                            record.AmbientAirTemp = (short)(fTemp * 64);
                        }
                        if (!float.TryParse(sSplit[7], out fTemp))
                        {
                            sError = "Invalid float in line:" + index.ToString();
                        }
                        else
                        {
                            record.ManifoldPressure = (short)(fTemp * 64);
                        }
                        if (!float.TryParse(sSplit[8], out fTemp))
                        {
                            sError = "Invalid float in line:" + index.ToString();
                        }
                        else
                        {
                            record.AmbientPressure = (UInt16)(fTemp * 64);
                        }
                        if (!float.TryParse(sSplit[9], out fTemp))
                        {
                            sError = "Invalid float in line:" + index.ToString();
                        }
                        else
                        {
                            record.EGT1 = (short)(fTemp * 4);
                        }
                        if (!float.TryParse(sSplit[10], out fTemp))
                        {
                            sError = "Invalid float in line:" + index.ToString();
                        }
                        else
                        {
                            record.EGT2 = (short)(fTemp * 4);
                        }
                        if (!float.TryParse(sSplit[11], out fTemp))
                        {
                            sError = "Invalid float in line:" + index.ToString();
                        }
                        else
                        {
                            record.EGT3 = (short)(fTemp * 4);
                        }
                        if (!float.TryParse(sSplit[12], out fTemp))
                        {
                            sError = "Invalid float in line:" + index.ToString();
                        }
                        else
                        {
                            record.EGT4 = (short)(fTemp * 4);
                        }
                        if (!float.TryParse(sSplit[13], out fTemp))
                        {
                            sError = "Invalid float in line:" + index.ToString();
                        }
                        else
                        {
                            record.EGT5 = (short)(fTemp * 4);
                        }
                        if (!float.TryParse(sSplit[14], out fTemp))
                        {
                            sError = "Invalid float in line:" + index.ToString();
                        }
                        else
                        {
                            record.EGT6 = (short)(fTemp * 4);
                        }
                        record.Filler1 = 0;
                        record.Filler2 = 0;
                        record.Filler3 = 0;

                        // The line is packed even when a field failed, but it is only stored while
                        // no error has been seen, so iRecord counts stored records only.
                        barr = StructureToByteArray(record);
                        if(sError.Length == 0)
                        { 
                            System.Buffer.BlockCopy(barr, 0, emudata.RawLogData, iRecord * RECORD_SIZE, RECORD_SIZE);
                            iRecord++;
                        }
                        // Every 128 lines (when index is a multiple of 128), the status text and
                        // progress bar are refreshed, and DoEvents keeps the window responsive
                        // during long loads. Progress is stored records over the summary's
                        // RawRecordCount.
                        if((index & 0x7f) == 0)
                        { 
                            lblStatus.Text = "Read " + index.ToString() + " records from file";
                            if (progressBar1 != null)
                            {
                                progressBar1.Value = (int)((float)iRecord / (float)emudata.RawRecordCount * 100.0);
                            }
                            Application.DoEvents();
                        }
                    }
                }
                if (sError.Length > 0)
                {
                    MessageBox.Show(sError, "Load / Merge Data File", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                // The count becomes what was actually stored. RawLogData keeps the size set from
                // the summary, so any unused tail stays zero-filled.
                emudata.RawRecordCount = iRecord;
                progressBar1.Value = 0;
                lblStatus.Text = "Read " + index.ToString() + " records from file";
                NewDataPostProcess();
            }
            catch (Exception ee)
            {
                MessageBox.Show("Error during Load / Merge: " + ee.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Loads a file into a temporary EMUData based on its case-sensitive extension. The records
        /// are merged only when the aircraft type code and trimmed serial number equal those of the
        /// current data; the merged records are then re-sorted and de-duplicated. An unrecognised
        /// extension or a failed load leaves the current data untouched, with no message from here,
        /// and a mismatch is reported with nothing merged.
        /// </summary>
        private void MergeDataFile(string sFile)
        {
            bool bSuccess = false;
            string ext = Path.GetExtension(sFile);
            EMUData emuTemp = new EMUData();

            switch (ext)
            {
                case ".txt":
                    bSuccess = LoadTextDataFile(sFile, ref emuTemp);
                    break;
                case ".emu":
                    bSuccess = LoadEmuDataFile(sFile, ref emuTemp);
                    break;
                case ".xml":
                    bSuccess = LoadXMLDataFile(sFile, ref emuTemp);
                    break;
            }
            // The ?. keeps a missing serial as null instead of throwing, and trimming strips
            // padding from the loaded serial before the comparison below.
            emuTemp.AircraftSerialNumber = emuTemp.AircraftSerialNumber?.Trim();
            if (bSuccess)
            {
                if (emuTemp.AircraftTypeCode == emuData.AircraftTypeCode &&
                    emuTemp.AircraftSerialNumber == emuData.AircraftSerialNumber)
                {
                    CombineEMUData(emuTemp);
                    // The temporary buffer is dropped once its records have been copied into
                    // emuData.
                    emuTemp.RawLogData = null;
                    SortEMUData();
                    NewDataPostProcess();
                }
                else
                {
                    MessageBox.Show("Error! Attempt to merge different aircraft data.", "Merge Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Orders emuData's records by timestamp and keeps one record per distinct timestamp, then
        /// shrinks RawLogData and sets RawRecordCount to match. Each record's key comes from its
        /// first six bytes: bytes 0-1 are read as little-endian milliseconds and bytes 2-5 as
        /// little-endian seconds, combined as seconds*1000 + milliseconds.
        /// </summary>
        private void SortEMUData()
        {
            if (emuData.RawLogData == null || emuData.RawLogData.Length == 0) return;

            int i, record_index;
            byte b0, b1, b2, b3, b4;
            Int64 tmp;
            int dt;
            long ldt, lcurr;

            // Records are counted from the array length, not RawRecordCount, so a zero-filled tail
            // left by LoadEMULogDataFile is included here.
            int EMU_count = emuData.RawLogData.Length / RECORD_SIZE;
            Timestamps[] ts = new Timestamps[EMU_count];

            for (int rec=0;rec<EMU_count; rec++)
            {
                i = rec * RECORD_SIZE;
                b0 = emuData.RawLogData[i + 0];
                b1 = emuData.RawLogData[i + 1];
                b2 = emuData.RawLogData[i + 2];
                b3 = emuData.RawLogData[i + 3];
                b4 = emuData.RawLogData[i + 4];

                // Because + binds tighter than <<, this assembles bytes 5, 4, 3, 2 from high to
                // low. For example, bytes 2-5 of 0x10 0x00 0x00 0x00 give 16 seconds.
                tmp = (((emuData.RawLogData[i + 5] << 8) + b4 << 8) + b3 << 8) + b2;

                dt = (b1 << 8) + b0;
                // For example, 16 seconds with bytes 0-1 of 0xF4 0x01 (500 ms) gives the key
                // 16500.
                ts[rec].time = tmp * 1000 + dt;
                ts[rec].rec = rec;
            }

            // Array.Sort is not stable, so among records with equal keys, it is not fixed which
            // one survives the de-duplication below.
            Array.Sort(ts, (x, y) => x.time.CompareTo(y.time));

            byte[] raw = new byte[EMU_count * RECORD_SIZE];
            lcurr = 0;
            record_index = 0;

            for (int rec = 0; rec < ts.Length; rec++)
            {
                ldt = ts[rec].time;
     
                // After sorting, equal keys are adjacent and only the first of each run is copied.
                // Because lcurr starts at 0, key-0 records at the front of the sorted array, such
                // as zero-filled tail records, are dropped as well.
                if (ldt != lcurr)
                {
                    Buffer.BlockCopy(emuData.RawLogData, ts[rec].rec * RECORD_SIZE, raw, record_index, RECORD_SIZE);
                    record_index += RECORD_SIZE;
                    lcurr = ldt;
                }
            }
            int recs = record_index / RECORD_SIZE;
            Array.Resize(ref raw, record_index);
            emuData.RawLogData = raw;
            emuData.RawRecordCount = recs;
        }

        /// <summary>
        /// Appends emuTemp's first RawRecordCount records after emuData's first RawRecordCount
        /// records. Any bytes past that point in the old array are overwritten or cut off by the
        /// resize. Order and duplicates are left for SortEMUData. emuTemp.RawLogData must hold at
        /// least temp records, or BlockCopy throws.
        /// </summary>
        private void CombineEMUData(EMUData emuTemp)
        {
            int curr = emuData.RawRecordCount;
            int temp = emuTemp.RawRecordCount;

            Array.Resize(ref emuData.RawLogData, (curr + temp) * RECORD_SIZE);

            Buffer.BlockCopy(emuTemp.RawLogData, 0, emuData.RawLogData, curr * RECORD_SIZE, temp * RECORD_SIZE);
            emuData.RawRecordCount = curr + temp;
        }

        /// <summary>
        /// Shows a save dialog that starts in the user's Documents folder under R22_R44_EMU\logs,
        /// creating that folder if needed. The suggested name is the aircraft type, the trimmed
        /// serial and today's date as yyyyMMdd. Tech support users may pick .emu, .xlsx, .txt or
        /// .xml, and everyone else only .emu.
        /// </summary>
        private void SaveDataFile()
        {
            string sFilePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\R22_R44_EMU\\logs\\";
            if (!Directory.Exists(sFilePath))
            {
                Directory.CreateDirectory(sFilePath);
            }
            saveFileDialog1.Title = "Save EMU Data";
            if (bTechSupport)   // TECSPT will also be able to save to excel
            {
                saveFileDialog1.Filter = "EMU RAW|*.emu|Excel|*.xlsx|Text|*.txt|XML|*.xml";
            }
            else            // we only allow RAW
            {
                saveFileDialog1.Filter = "EMU RAW|*.emu";
            }
            saveFileDialog1.DefaultExt = ".emu";
            saveFileDialog1.InitialDirectory = sFilePath;
            saveFileDialog1.CheckPathExists = false;
            string sfile;
            // Type codes below 77 are labelled R22 and all others R44; this only affects the
            // suggested file name.
            string actype = (emuData.AircraftTypeCode < 77) ? "R22" : "R44";
            string sDate = DateTime.Now.ToString("yyyyMMdd");
            saveFileDialog1.FileName = actype + "_" + emuData.AircraftSerialNumber.Trim() + "_" + sDate;

            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                sfile = saveFileDialog1.FileName;

                // An empty name is ignored. _SaveDataFile picks the writer from the extension.
                if (sfile != "")
                {
                    _SaveDataFile(sfile);
                }
            }
        }

        /// <summary>
        /// The switch compares extensions exactly, so '.EMU' or '.Xml' is rejected as unsupported.
        /// Without bTechSupport, only .emu is written, even if a typed name carries another
        /// extension that the dialog filter did not offer.
        /// </summary>
        private void _SaveDataFile(string sFile)
        {
            string sExtension = Path.GetExtension(sFile);
            if (bTechSupport)
            {
                switch (sExtension)
                {
                    case ".emu":
                        SaveEmuDataFile(sFile);
                        break;
                    case ".xlsx":
                        SaveExcelDataFile(sFile);
                        break;
                    case ".txt":
                        SaveTextDataFile(sFile);
                        break;
                    case ".xml":
                        SaveXMLDataFile(sFile);
                        break;
                    default:
                        MessageBox.Show("Unsupported File Extension", "Save File Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        break;
                }
            }
            else
            {
                if (sExtension == ".emu")
                {
                    SaveEmuDataFile(sFile);
                }
                else
                {
                    MessageBox.Show("Unsupported File Extension", "Save File Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
    
            
        }
        /// <summary>
        /// Writes the whole emuData object, raw records included, with BinaryFormatter into a
        /// created or truncated file. bSavedToFile is set only after Serialize returns, and the
        /// stream is closed in finally even on failure. The "#,###" format shows an empty count
        /// when there are zero records.
        /// </summary>
        private void SaveEmuDataFile(string sFile)
        {
            BinaryFormatter binaryFormatter = new BinaryFormatter();
            FileStream fileStream = null;

            try
            {
                fileStream = new FileStream(sFile, FileMode.Create);
                Application.UseWaitCursor = true;
                Application.DoEvents();

                binaryFormatter.Serialize(fileStream, emuData);
                bSavedToFile = true;

                Application.UseWaitCursor = false;
                lblStatus.Text = "Wrote " + emuData.RawRecordCount.ToString("#,###") + " entries to file";
            }
            catch (Exception e)
            {
                Application.UseWaitCursor = false;
                MessageBox.Show("Failed to save data: " + e.Message);
            }
            finally
            {
                fileStream?.Close();
            }
        }

        /// <summary>
        /// Builds a workbook with a Summary sheet and a Raw Data sheet, then saves it to sFile. The
        /// Summary sheet has one row per public instance field of emuData: the name goes in column
        /// 1 and the value goes after it. The Raw Data sheet has a styled header row and one row
        /// per record. Any exception abandons the whole save and is shown in a message box.
        /// </summary>
        private void SaveExcelDataFile(string sFile)
        {
            int row = 1;
            int col = 1;

            try
            {
                Application.UseWaitCursor = true;
                Application.DoEvents();

                using (ExcelPackage excelPackage = new ExcelPackage())
                {
                    var wsSummary = excelPackage.Workbook.Worksheets.Add("Summary");

                    foreach (FieldInfo f in typeof(EMUData).GetFields(BindingFlags.Public | BindingFlags.Instance))
                    {
                        // The cast throws for a generic field that is not a List<Exceedance>, and
                        // the catch below then abandons the whole save. Each exceedance takes two
                        // cells: the value, then its time with a millisecond date format.
                        if (f.FieldType.IsGenericType)    //  its allowed if we allow EMUData to have Exceedance entries in the class
                        {
                            List<Exceedance> lst = (List<Exceedance>)f.GetValue(emuData);
                            wsSummary.SetValue(row, col++, f.Name);
                            foreach (Exceedance e in lst)
                            {
                                wsSummary.SetValue(row, col++, e.fValue);
                                wsSummary.SetValue(row, col, e.dtWhen);
                                wsSummary.Cells[row, col++].Style.Numberformat.Format = "dd-MM-yyyy HH:mm:ss.000";
                            }
                            row++;
                            col = 1;
                        }
                        else if (f.GetValue(emuData) is DateTime)
                        {
                            wsSummary.SetValue(row, col++, f.Name);
                            wsSummary.SetValue(row, col, f.GetValue(emuData));
                            wsSummary.Cells[row, col].Style.Numberformat.Format = "dd-MM-yyyy HH:mm:ss.000";
                            row++;
                            col = 1;
                        }
                        else if (f.GetValue(emuData) is char)
                        { 
                            wsSummary.SetValue(row, col++, f.Name);
                            wsSummary.SetValue(row, col, f.GetValue(emuData).ToString());
                            // "@" is Excel's text format, so the type code is kept as a character.
                            wsSummary.Cells[row, col].Style.Numberformat.Format = "@";
                            row++;
                            col = 1;
                        }
                        else if (f.Name != "RawLogData")        // Not including RawLogData at this point
                        {
                            wsSummary.SetValue(row, col++, f.Name);
                            wsSummary.SetValue(row, col, f.GetValue(emuData));
                            row++;
                            col = 1;
                        }
                    }
                    // Only columns 1 to 7 are autofitted, so longer exceedance rows keep default
                    // widths there.
                    wsSummary.Cells[1, 1, row-1, 7].AutoFitColumns();
                    var wsData = excelPackage.Workbook.Worksheets.Add("Raw Data");      // RawLogData
                    row = 1;
                    col = 1;
                    // The DataTable supplies only column names. Names containing '%' or 'Smooth'
                    // are left out, and width becomes the number of columns kept.
                    DataTable dt = ConvertRAWtoDataTable(0,1);
                    foreach (DataColumn dc in dt.Columns)
                    {
                        if (!dc.ColumnName.Contains("%") && !dc.ColumnName.Contains("Smooth"))
                        {
                            wsData.SetValue(row, col++, dc.ColumnName);
                        }
                    }
                    int width = col - 1;
                    wsData.Cells[1, 1, 1, width].Style.Font.Bold = true;
                    wsData.Cells[1, 1, 1, width].Style.Font.Color.SetColor(Color.White);
                    wsData.Cells[1, 1, 1, width].Style.Fill.PatternType = ExcelFillStyle.Solid;
                    wsData.Cells[1, 1, 1, width].Style.Fill.BackgroundColor.SetColor(Color.DarkBlue);
                    row++;
                    col = 1;
                    for (int rec = 0; rec < emuData.RawRecordCount; rec ++)
                    {
                        // Each item from GetRawItemArray goes into the next column with no check
                        // against width. Headers and data line up only when it yields the kept
                        // columns in the same order.
                        foreach (object item in GetRawItemArray( rec ))
                        {
                            wsData.SetValue(row, col++, item);
                        }
                        row++;
                        col = 1;
                    }
                    // Column 1 holds the record timestamps, shown to the millisecond.
                    wsData.Column(1).Style.Numberformat.Format = "dd-MM-yyyy HH:mm:ss.000";
                    wsData.Cells[1, 1, row-1, width].AutoFitColumns();

                    excelPackage.SaveAs(new FileInfo(sFile));
                }
                bSavedToFile = true;

                Application.UseWaitCursor = false;
                lblStatus.Text = "Wrote " + emuData.RawRecordCount.ToString("#,###") + " entries to '" + sFile + "'";
            }
            catch (Exception e)
            {
                Application.UseWaitCursor = false;
                MessageBox.Show("Failed to save data: " + e.Message);
            }
        }


        /// <summary>
        /// Serializes emuData with XmlSerializer into a created or truncated file. As with the
        /// binary writer, bSavedToFile is set only on success, and the stream is closed in finally.
        /// </summary>
        private void SaveXMLDataFile(string sFile)
        {
            System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(EMUData));
            FileStream fileStream = null;

            try
            {
                fileStream = new FileStream(sFile, FileMode.Create);
                Application.UseWaitCursor = true;
                Application.DoEvents();

                xmlSerializer.Serialize(fileStream, emuData);
                bSavedToFile = true;

                Application.UseWaitCursor = false;
                lblStatus.Text = "Wrote " + emuData.RawRecordCount.ToString("#,###") + " entries to file";
            }
            catch (Exception e)
            {
                Application.UseWaitCursor = false;
                MessageBox.Show("Failed to save data: " + e.Message);
            }
            finally
            {
                fileStream?.Close();
            }
        }

        /// <summary>
        /// Writes the text layout that the summary and log readers above parse. It starts with one
        /// 'Name = value' line per public instance field, then a header line of the kept column
        /// names, then one comma-separated line per record. DateTimes are written in sDTFormat with
        /// ' GMT' appended, which the summary reader strips. Exceedance lists are written as
        /// alternating values and sDTmFormat times.
        /// </summary>
        private void SaveTextDataFile(string sFile)
        {
            StreamWriter sw = null;
            List<string> exceedList;
            string sData;
            List<string> sList = new List<string>();

            try
            {
                sw = new StreamWriter(sFile);
                foreach (FieldInfo f in typeof(EMUData).GetFields(System.Reflection.BindingFlags.Public | BindingFlags.Instance))
                {
                    if (f.FieldType.IsGenericType)    //  its allowed if we allow EMUData to have Exceedance entries in the class
                    {
                        List<Exceedance> lst = (List<Exceedance>)f.GetValue(emuData);
                        exceedList = new List<string>();
                        foreach (Exceedance e in lst)
                        {
                            exceedList.Add(e.fValue.ToString());
                            exceedList.Add(e.dtWhen.ToString(sDTmFormat));
                        }
                        sData = f.Name + " = " + string.Join(", ", exceedList);
                        sw.WriteLine(sData);
                    }
                    else if (f.GetValue(emuData) is DateTime)
                    {
                        sData = ((DateTime)f.GetValue(emuData)).ToString(sDTFormat);
                        sw.WriteLine("{0} = {1} GMT", f.Name, sData);
                    }
                    else if (f.Name == "RecordHours")
                    {
                        // Seconds are converted back to hours with three decimals, so 5400 becomes
                        // 1.500. The rounding also writes 5401 seconds as 1.500, which reloads as
                        // 5400.
                        float hours = (float)((uint)f.GetValue(emuData))/3600;
                        sw.WriteLine("{0} = {1:N3}", f.Name, hours);
                    }
                    else
                    {
                        // Every other field uses its default text, including RawLogData, whose
                        // summary line the reader accepts and skips.
                        sw.WriteLine("{0} = {1}", f.Name, f.GetValue(emuData));
                    }
                }
                DataTable dt = ConvertRAWtoDataTable(0, 1);
                foreach (DataColumn dc in dt.Columns)
                {
                    if (!dc.ColumnName.Contains("%") && !dc.ColumnName.Contains("Smooth"))
                    {
                        sList.Add(dc.ColumnName);
                    }
                }
                sw.WriteLine(string.Join(", ", sList));
                for (int rec = 0; rec < emuData.RawRecordCount; rec++)
                {
                    object[] obj = GetRawItemArray(rec);
                    // Only the timestamp is reformatted, to the sDTmFormat that the log reader
                    // parses. Joining with ", " is harmless on reload, since the reader trims the
                    // time and float parsing allows the leading space.
                    obj[0] = ((DateTime)(obj[0])).ToString(sDTmFormat);
                    sw.WriteLine(string.Join(", ", obj));
                }
                bSavedToFile = true;
            }
            catch(Exception e)
            {
                MessageBox.Show("Error during save operation:" + e.Message.ToString(), "", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Flushes and closes even after a failed write, so the lines written before an
                // exception stay in the file.
                if (sw != null)
                {
                    sw.Flush();
                    sw.Close();
                    sw.Dispose();
                }
            }
        }

        /// <summary>
        /// Reconnects from scratch: any existing device is disconnected first. The tabs and both
        /// read menu items then follow whether ConnectEMU succeeded.
        /// </summary>
        private void MnuConnect_Click(object sender, EventArgs e)
        {
            if (usbdevice != null)
            {
                DisconnectEMU();
            }
            if (ConnectEMU())
            {
                ShowTabs();
                mnuReadRecentData.Enabled = true;
                mnuReadAllData.Enabled = true;
            }
            else
            {
                HideTabs();
                mnuReadRecentData.Enabled = false;
                mnuReadAllData.Enabled = false;
            }
        }

        private void MnuDisconnect_Click(object sender, EventArgs e)
        {
            DisconnectEMU();
            richStatus.Text = "Disconnected";
            mnuReadRecentData.Enabled = false;
            mnuReadAllData.Enabled = false;
        }

        /// <summary>
        /// Offers a date range that defaults to the seven days ending at LastTimestamp, moved later
        /// if that would start before FirstTimestamp. It then clears the old log data and reads
        /// that range from the device. Cancelling the dialog leaves existing data in place.
        /// </summary>
        private void MnuReadRecentData_Click(object sender, EventArgs e)
        {
            DateTime dtStop;
            DateTime dtStart;
            bDataFromFile = false;
            if (usbdevice == null)
            {
                MessageBox.Show("Please connect to the EMU first!", "Read Recent Data Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            frmReadDateRange DateRange = new frmReadDateRange();

            dtStop = emuData.LastTimestamp;
            if (emuData.LastTimestamp > dtStop)
            {
                dtStop = emuData.LastTimestamp;
            }
            // For example, with ten days of data the start is seven days back, while with three
            // days of data it moves up to FirstTimestamp.
            dtStart = dtStop.AddDays(-7);
            if (emuData.FirstTimestamp > dtStart)
            {
                dtStart = emuData.FirstTimestamp;
            }
            DateRange.dtStart = dtStart;
            DateRange.dtStop = dtStop;

            if (DateRange.ShowDialog() != DialogResult.OK)
            {
                DateRange.Dispose();
                return;
            }
            // Old data is cleared only after the user confirms the range.
            ClearPreviousLogData();
            this.tabConnection.Focus();

            dtStart = DateRange.dtStart;
            dtStop = DateRange.dtStop;
            DateRange.Dispose();
            bDataFromFile = false;
            ReadEMURawData( dtStart, dtStop, true );
            NewDataPostProcess();
            tabControl1.SelectedIndex = 3;
        }

        /// <summary>
        /// Estimates how long a full read will take by timing a short read of the whole log window,
        /// and asks for confirmation when the estimate exceeds 10 seconds. It then clears existing
        /// data and reads everything from EPOCH to FARFUTURE.
        /// </summary>
        private void MnuReadAllData_Click(object sender, EventArgs e)
        {
            uint ui;
            byte[] dr;
            int total_records;
            byte[] bone = { 1 };

            Stopwatch st = new Stopwatch();
            if (usbdevice == null)
            {
                MessageBox.Show("Please connect to the EMU first!", "Read Recent Data Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            tabConnection.Focus();
            tabControl1.SelectedIndex = 0;

            UpdateStatus();

            ui = emuData.RecordCount;
            // Before the benchmark reads, the log window is set to all time with a zero increment,
            // and the read-control value 1 is written.
            registerAPI.SetLogStartTime(EPOCH);
            registerAPI.SetLogStopTime(FARFUTURE);
            registerAPI.SetLogIncrementTime(0);
            registerAPI.SetLogReadControl(bone);

            // benchmark

            total_records = 0;

            st.Start();

            // With the multi-read feature flag, 30 reads of 3072 bytes are timed; otherwise a
            // single one-record read is timed. A read is counted only when its length is a whole
            // number of records, so short or uneven reads add nothing.
            for (int c = 0; c < (bFF_MultiRead ? 30 : 1); c++)
            {
                if (bFF_MultiRead)
                {
                    dr = registerAPI.ReadLogData(3072);
                }
                else
                {
                    dr = registerAPI.ReadLogData(RECORD_SIZE);
                }
                int i = dr.Length / RECORD_SIZE;
                if ((i * RECORD_SIZE) == dr.Length)
                {
                    total_records += i;
                }
            }

            st.Stop();

            // ElapsedTicks divided by Stopwatch.Frequency gives elapsed seconds.
            float t = (float)st.ElapsedTicks / (float)Stopwatch.Frequency;

            float f = total_records / t;
            // The estimate in seconds is RecordCount divided by records per second. For example,
            // 960 records in 0.48 s is 2000 per second, so 120000 records gives 60 s, shown as '0
            // days 00:01:00'. A zero rate gives 0, which skips the prompt.
            double dd = (f > 0) ? (ui / f) : 0f;
            // convert time to human readable
            var timeSpan = TimeSpan.FromSeconds(dd);

            string str = timeSpan.ToString(@"d' days 'hh':'mm':'ss");

            if (dd > 10)
            {
                DialogResult d = MessageBox.Show("Reading all data will take approximately " + str, "Read All Data", MessageBoxButtons.OKCancel, MessageBoxIcon.Information);
                // Cancelling returns before any existing data is cleared.
                if( d == DialogResult.Cancel) return;
            }
            ClearPreviousLogData();

            bDataFromFile = false;
            ReadEMURawData(EPOCH, FARFUTURE, false);
            NewDataPostProcess();
            tabControl1.SelectedIndex = 3;
        }

        /// <summary>
        /// Lets the user pick a file to merge. Tech support users may choose .emu, .xml or .txt,
        /// which are the extensions MergeDataFile can load, and others only .emu. The suggested
        /// name is 'md46_' followed by the current type code and serial.
        /// </summary>
        private void MnuMergeFileData_Click(object sender, EventArgs e)
        {
            openFileDialog1.Title = "Merge EMU Data File";
            if (bTechSupport)
            {
                openFileDialog1.Filter = "EMU RAW|*.emu|XML|*.xml|Text|*.txt";
            }
            else
            {
                openFileDialog1.Filter = "EMU RAW|*.emu";
            }
            openFileDialog1.DefaultExt = ".emu";
            openFileDialog1.FileName = "md46_" + emuData.AircraftTypeCode.ToString() + "_" + emuData.AircraftSerialNumber;

            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                string sfile = openFileDialog1.FileName;
                MergeDataFile(sfile);
                tabControl1.SelectedIndex = 3;
            }
        }

    }
}
