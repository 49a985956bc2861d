/*
 * Builds the summary page and the exceedance and flight history pages of the form from the loaded
 * flight records. BuildExceedanceLabels scans each flight's raw records for per-flight peaks,
 * merges them into the top-three lists and exceedance counts on emuData, and adds a clickable
 * label for each flight that went over a limit. UpdateSummary reads those lists and counts and
 * scales them with the factors for the aircraft type, so it shows current peaks only after that
 * rebuild. BuildFlightLabels adds a label for every flight. Clicking either kind of label unzooms
 * the charts, resets their scales and calls SelectExceed or SelectFlight, which highlight the
 * label and bind that flight's records to the grid and charts.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.IO.Ports;
using System.Runtime.Remoting.Messaging;
using System.Diagnostics.Eventing.Reader;
using LibUsbDotNet;
using LibUsbDotNet.Info;
using LibUsbDotNet.Main;
using HighPrecisionTimer;
using System.Windows.Forms.DataVisualization.Charting;
using System.Drawing.Imaging;
using Timer = System.Windows.Forms.Timer;
using BlueGigaDotNet;
using System.Threading;
using System.Windows.Forms.VisualStyles;
using System.Data.SqlTypes;
using OfficeOpenXml;
using OfficeOpenXml.Table;
using System.Resources;
using System.Data;
using System.Web;

namespace R22R44_EMU
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Fills the summary labels: header details, exceedance flags, the limit and three highest
        /// readings for rotor, engine, CHT and oil temperature, and the exceedance counts. Each
        /// reading shows two figures on two lines: percent and RPM for the speeds, Fahrenheit and
        /// Celsius for the temperatures.
        /// </summary>
        private void UpdateSummary()
        {
            // Date format for the time under each maximum value; the embedded newline puts the
            // time below the date.
            string sDateFormat = "dd-MM-yyyy\nHH:mm:ss.f";
            char cAircraftType;
            DataRow[] rows;
            float rotorPercentPerHz = 0f, rotorRPMPerPercent = 0f, engineRPMPerHz = 0f, engineRPMPerPercent = 0f;
            float rotorRPMPerHz = 0f, enginePercentPerHz = 0f;
            string limits;
            // Nothing is filled when no USB device is open and no data was read from a file, so
            // the labels keep their old text.
            if (usbdevice == null && !bDataFromFile) return;

            lblSWVersion.Text =  "EMU Firmware Version: " + emuData.SWversion;
            lblTodaysDate.Text = "EMU Date: " + emuData.EMUDateTime.ToString(sDTFormat);
            // RecordHours is divided by 3600 and shown with three decimals, so 5400 becomes
            // "1.500".
            lblTotalRecordTime.Text = "Total Recorded Hours: " + (emuData.RecordHours / 3600f).ToString("N3");
            lblLastReset.Text = "Last Reset Date (DD-MM-YYYY):  " + emuData.LastMechanicReset.ToString(sDTFormat) + " GMT";
            // An empty aircraft type marks both type and serial as not set, even if a serial
            // number is stored.
            if (emuData.AircraftType.Length > 0)
            {
                lblACType.Text = "Aircraft Type: " + emuData.AircraftType;
                lblACSerial.Text = "Aircraft Serial Number: " + emuData.AircraftSerialNumber;
            }
            else
            {
                lblACType.Text = "Aircraft Type: <Not Set>"; 
                lblACSerial.Text = "Aircraft Serial Number: <Not Set>";
            }

            // Each flag is shown as a red "Yes" or a black "No" by SetFlagLabel.
            SetFlagLabel(lblRotorFreqExceedFlag, GetExceedanceFlag(ExceedFlags.RotorFreq));
            SetFlagLabel(lblEngineFreqExceedFlag, GetExceedanceFlag(ExceedFlags.EngineFreq));
            SetFlagLabel(lblCHTExceedFlag, GetExceedanceFlag(ExceedFlags.CHT_Exceed));
            SetFlagLabel(lblOilTempExceedFlag, GetExceedanceFlag(ExceedFlags.OilTemp));

            // The type code picks the factors that turn a recorded frequency into percent and RPM.
            // In every group, the RPM-per-Hz factor equals the percent-per-Hz factor times the
            // RPM-per-percent factor; for example, 1.3784461 × 5.1 ≈ 7.030075.
            cAircraftType = emuData.AircraftTypeCode;
            switch (cAircraftType)
                {
                case 'A':
                case 'B':
                case 'C':
                case 'D':
                    // Codes A to D share rotor factors with E to L and differ only in the engine
                    // factors.
                    rotorPercentPerHz = 1.3784461f; rotorRPMPerHz = 7.030075f;
                    rotorRPMPerPercent = 5.1f; enginePercentPerHz = 0.18099548f;
                    engineRPMPerHz = 4.6153846f;
                    engineRPMPerPercent = 25.5f;
                    // The table row for this code supplies the limits below, so dtAircraftType
                    // needs a row whose Code matches; with no match, rows[0] throws.
                    rows = dtAircraftType.Select("Code = '" + cAircraftType + "'");
                    break;

                case 'E':
                case 'F':
                case 'G':
                case 'H':
                case 'I':
                case 'J':
                case 'K':
                case 'L':
                    rotorPercentPerHz = 1.3784461f; rotorRPMPerHz = 7.030075f;
                    rotorRPMPerPercent = 5.1f; enginePercentPerHz = 1.1764706f;
                    engineRPMPerHz = 4.6153846f;
                    engineRPMPerPercent = 3.9230769f;
                    rows = dtAircraftType.Select("Code = '" + cAircraftType + "'");
                    break;

                case 'M':
                case 'N':
                case 'O':
                    // Codes M to Z share rotor factors and split into two engine factor sets, M to
                    // O and P to Z.
                    rotorPercentPerHz = 1.4477211f; rotorRPMPerHz = 5.7908845f;
                    rotorRPMPerPercent = 4.0f; enginePercentPerHz = 0.17320427f;
                    engineRPMPerHz = 4.6153846f;
                    engineRPMPerPercent = 26.647058f;
                    rows = dtAircraftType.Select("Code = '" + cAircraftType + "'");
                    break;

                case 'P':
                case 'Q':
                case 'R':
                case 'S':
                case 'T':
                case 'U':
                case 'V':
                case 'W':
                case 'X':
                case 'Y':
                case 'Z':
                    rotorPercentPerHz = 1.4477211f; rotorRPMPerHz = 5.7908845f;
                    rotorRPMPerPercent = 4.0f; enginePercentPerHz = 1.1258278f;
                    engineRPMPerHz = 4.6153846f;
                    engineRPMPerPercent = 4.0995474f;
                    rows = dtAircraftType.Select("Code = '" + cAircraftType + "'");
                    break;

                // An unknown code zeroes every factor and clears the code, so the limit labels are
                // blanked, no reading turns red, and each maximum still present shows as 0.0.
                default:
                    rotorPercentPerHz = 0f; rotorRPMPerHz = 0f;
                    rotorRPMPerPercent = 0f; enginePercentPerHz = 0f;
                    engineRPMPerHz = 0f;
                    engineRPMPerPercent = 0;
                    cAircraftType = '\0';
                    rows = null;
                    break;
            }

            float flimit, value;
            // The limit label shows the table's percent limit and, below it, that limit times
            // RPM-per-percent. For type A with a table limit of 104, that gives "104" and "530",
            // because 104 × 5.1 = 530.4 and "####" drops the decimals.
            if (cAircraftType != '\0')
            {
                float temp;

                // The unboxing cast needs the column to hold float values; any other stored type
                // throws an InvalidCastException.
                temp = (float)rows[0]["Rotor Speed Limit"];
                limits = temp.ToString("####") + "\n";
                temp *= rotorRPMPerPercent;
                limits += temp.ToString("####");
                // The red test uses the emuData limit, not the table percent, and compares it with
                // the raw value before scaling, so both are in the recorded units.
                flimit = emuData.RotorLimit;
            }
            else
            {
                limits = "";
                flimit = 0f;
            }

            lblRotorLimit.Text = limits;

            // Slots 1 to 3 show the first three list entries. UpdateExceedanceList keeps the list
            // sorted highest first, and any missing slot is blanked.
            List<Exceedance> exList = emuData.MaxRotor;
            if (exList.Count >= 1)
            {
                value = exList[0].fValue;
                // A raw value of 75 Hz on type A shows as "103.4" (75 × 1.3784461) above "527.3"
                // (75 × 7.030075).
                lblRotorMax1.Text = string.Format("{0:F1}\n{1:F1}", value * rotorPercentPerHz, value * rotorRPMPerHz);
                // A reading turns red only when a positive limit is known and the raw value is
                // strictly above it; a zero limit from an unknown type never marks red.
                lblRotorMax1.ForeColor = (flimit > 0) && (value > flimit) ? Color.Red : Color.Black;
                lblRotorMax1Time.Text = exList[0].dtWhen.ToString(sDateFormat);
            }
            else
                lblRotorMax1.Text = lblRotorMax1Time.Text = "";
            if (exList.Count >= 2)
            {
                value = exList[1].fValue;
                lblRotorMax2.Text = string.Format("{0:F1}\n{1:F1}", value * rotorPercentPerHz, value * rotorRPMPerHz);
                lblRotorMax2.ForeColor = (flimit > 0) && (value > flimit) ? Color.Red : Color.Black;
                lblRotorMax2Time.Text = exList[1].dtWhen.ToString(sDateFormat);
            }
            else
                lblRotorMax2.Text = lblRotorMax2Time.Text = "";
            if (exList.Count >= 3)
            {
                value = exList[2].fValue;
                lblRotorMax3.Text = string.Format("{0:F1}\n{1:F1}", value * rotorPercentPerHz, value * rotorRPMPerHz);
                lblRotorMax3.ForeColor = (flimit > 0) && (value > flimit) ? Color.Red : Color.Black;
                lblRotorMax3Time.Text = exList[2].dtWhen.ToString(sDateFormat);
            }
            else
                lblRotorMax3.Text = lblRotorMax3Time.Text = "";

            // The same scheme as the rotor block, using the engine factors and the emuData engine
            // limit.
            if (cAircraftType != '\0')
            {
                float temp;

                temp = (float)rows[0]["Engine Speed Limit"];
                limits = temp.ToString("####") + "\n";
                temp *= engineRPMPerPercent;
                limits += temp.ToString("####");
                flimit = emuData.EngineLimit;
            }
            else
            {
                limits = "";
                flimit = 0f;
            }

            lblEngineLimit.Text = limits;

            exList = emuData.MaxEngine;
            if (exList.Count >= 1)
            {
                value = exList[0].fValue;
                lblEngineMax1.Text = string.Format("{0:F1}\n{1:F1}", value * enginePercentPerHz, value * engineRPMPerHz);
                lblEngineMax1.ForeColor = (flimit > 0) && (value > flimit) ? Color.Red : Color.Black;
                lblEngineMax1Time.Text = exList[0].dtWhen.ToString(sDateFormat);
            }
            else
                lblEngineMax1.Text = lblEngineMax1Time.Text = "";
            if (exList.Count >= 2)
            {
                value = exList[1].fValue;
                lblEngineMax2.Text = string.Format("{0:F1}\n{1:F1}", value * enginePercentPerHz, value * engineRPMPerHz);
                lblEngineMax2.ForeColor = (flimit > 0) && (value > flimit) ? Color.Red : Color.Black;
                lblEngineMax2Time.Text = exList[1].dtWhen.ToString(sDateFormat);
            }
            else
                lblEngineMax2.Text = lblEngineMax2Time.Text = "";
            if (exList.Count >= 3)
            {
                value = exList[2].fValue;
                lblEngineMax3.Text = string.Format("{0:F1}\n{1:F1}", value * enginePercentPerHz, value * engineRPMPerHz);
                lblEngineMax3.ForeColor = (flimit > 0) && (value > flimit) ? Color.Red : Color.Black;
                lblEngineMax3Time.Text = exList[2].dtWhen.ToString(sDateFormat);
            }
            else
                lblEngineMax3.Text = lblEngineMax3Time.Text = "";

            // The temperature limits in the table are in Celsius: the first line is the converted
            // Fahrenheit value and the second is the table value.
            if (cAircraftType != '\0')
            {
                float temp;

                temp = (float)rows[0]["CHT Limit"];
                temp = CtoF(temp);
                limits = temp.ToString("####") + "\n";
                limits += ((float)rows[0]["CHT Limit"]).ToString("####");
                // The CHT readings below are compared with this emuData limit in their raw unit,
                // as the rotor and engine readings are.
                flimit = emuData.CHTLimit;
            }
            else
            {
                limits = "";
                flimit = 0f;
            }
            lblCHTLimit.Text = limits;

            exList = emuData.MaxCHT;
            float temperature;

            if (exList.Count >= 1)
            {
                temperature = exList[0].fValue;
                // The stored CHT peak is treated as Celsius here: the Fahrenheit conversion goes
                // on the first line and the raw value on the second.
                lblCHTMax1.Text = String.Format("{0:F1}\n{1:F1}", CtoF(temperature), temperature);
                lblCHTMax1.ForeColor = (flimit > 0) && (temperature > flimit) ? Color.Red : Color.Black;
                lblCHTMax1Time.Text = exList[0].dtWhen.ToString(sDateFormat);
            }
            else
                lblCHTMax1.Text = lblCHTMax1Time.Text = "";
            if (exList.Count >= 2)
            {
                temperature = exList[1].fValue;
                lblCHTMax2.Text = String.Format("{0:F1}\n{1:F1}", CtoF(temperature), temperature);
                lblCHTMax2.ForeColor = (flimit > 0) && (temperature > flimit) ? Color.Red : Color.Black;
                lblCHTMax2Time.Text = exList[1].dtWhen.ToString(sDateFormat);
            }
            else
                lblCHTMax2.Text = lblCHTMax2Time.Text = "";
            if (exList.Count >= 3)
            {
                temperature = exList[2].fValue;
                lblCHTMax3.Text = String.Format("{0:F1}\n{1:F1}", CtoF(temperature), temperature);
                lblCHTMax3.ForeColor = (flimit > 0) && (temperature > flimit) ? Color.Red : Color.Black;
                lblCHTMax3Time.Text = exList[2].dtWhen.ToString(sDateFormat);
            }
            else
                lblCHTMax3.Text = lblCHTMax3Time.Text = "";

            // The same scheme as the CHT limit, using the oil temperature column and the emuData
            // limit.
            if (cAircraftType != '\0')
            {
                float temp;

                temp = (float)rows[0]["Oil Temp Limit"];
                temp = CtoF(temp);
                limits = temp.ToString("####") + "\n";
                limits += ((float)rows[0]["Oil Temp Limit"]).ToString("####");
                flimit = emuData.OTLimit;
            }
            else
            {
                limits = "";
                flimit = 0f;
            }
            lblOTLimit.Text = limits;

            exList = emuData.MaxOT;

            if (exList.Count >= 1)
            {
                temperature = exList[0].fValue;
                lblOTMax1.Text = String.Format("{0:F1}\n{1:F1}", CtoF(temperature), temperature);
                lblOTMax1.ForeColor = (flimit > 0) && (temperature > flimit) ? Color.Red : Color.Black;
                lblOTMax1Time.Text = exList[0].dtWhen.ToString(sDateFormat);
            }
            else
                lblOTMax1.Text = lblOTMax1Time.Text = "";
            if (exList.Count >= 2)
            {
                temperature = exList[1].fValue;
                lblOTMax2.Text = String.Format("{0:F1}\n{1:F1}", CtoF(temperature), temperature);
                lblOTMax2.ForeColor = (flimit > 0) && (temperature > flimit) ? Color.Red : Color.Black;
                lblOTMax2Time.Text = exList[1].dtWhen.ToString(sDateFormat);
            }
            else
                lblOTMax2.Text = lblOTMax2Time.Text = "";
            if (exList.Count >= 3)
            {
                temperature = exList[2].fValue;
                lblOTMax3.Text = String.Format("{0:F1}\n{1:F1}", CtoF(temperature), temperature);
                lblOTMax3.ForeColor = (flimit > 0) && (temperature > flimit) ? Color.Red : Color.Black;
                lblOTMax3Time.Text = exList[2].dtWhen.ToString(sDateFormat);
            }
            else
                lblOTMax3.Text = lblOTMax3Time.Text = "";


            // Counts come from UpdateExceedanceList and show in red once any flight has gone over
            // the limit.
            lblRotorFreqExcCount.Text = emuData.ExceedRotorCount.ToString();
            lblRotorFreqExcCount.ForeColor = (emuData.ExceedRotorCount > 0) ? Color.Red : Color.Black;
            lblEngineFreqExcCount.Text = emuData.ExceedEngineCount.ToString();
            lblEngineFreqExcCount.ForeColor = (emuData.ExceedEngineCount > 0) ? Color.Red : Color.Black;
            lblCHTExcCount.Text = emuData.ExceedCHTCount.ToString();
            lblCHTExcCount.ForeColor = (emuData.ExceedCHTCount > 0) ? Color.Red : Color.Black;
            lblOilTempExcCount.Text = emuData.ExceedOTCount.ToString();
            lblOilTempExcCount.ForeColor = (emuData.ExceedOTCount > 0) ? Color.Red : Color.Black;

        }

        /// <summary>
        /// Writes a red "Yes" when the flag is set and a black "No" otherwise.
        /// </summary>
        private void SetFlagLabel(Label lbl, bool flag)
        {
            if (flag)
            {
                lbl.Text = "Yes";
                lbl.ForeColor = Color.Red;
            }
            else
            {
                lbl.Text = "No";
                lbl.ForeColor = Color.Black;
            }
        }

        /// <summary>
        /// Shows the exceedance graph tab and enables scrolling only when BuildExceedanceLabels has
        /// added at least one label to the panel; otherwise it shows the no-exceedance message.
        /// </summary>
        private void UpdateExceedanceHistory()
        {
            if (pnlExceedances.Controls.Count == 0)
            {
                tabExcGraphData.Hide();
                lblNoExceedances.Visible = true;
                pnlExceedances.AutoScroll = false;
            }
            else
            {
                pnlExceedances.AutoScroll = true;
                lblNoExceedances.Visible = false;
                tabExcGraphData.Show();
                // Forces the exceedance grid to lay out again after its tab is shown.
                tblExceed.PerformLayout();
            }
        }

        /// <summary>
        /// Merges one flight's peak into a running list of peaks and adds to the count when the
        /// peak reaches the limit. The list holds either a single below-limit best-so-far entry, or
        /// up to three entries at or above the limit, sorted highest first.
        /// </summary>
        private void UpdateExceedanceList(List<Exceedance> dataList, Exceedance newEntry, 
                                          float limit, ref uint count)
        {
            // The first flight's peak is always kept, even below the limit, so the summary has a
            // value to show.
            if (dataList.Count == 0)
            {
                dataList.Add(newEntry);
            }
            else
            {
                // While the only entry is below the limit, a higher peak overwrites it in place,
                // whether or not that peak reaches the limit. This changes the object inside the
                // list, so Exceedance must be a reference type. With limit 100 and a list of [90],
                // a peak of 95 gives [95], and then 102 gives [102].
                if ((dataList.Count == 1) && (dataList[0].fValue < limit))
                {
                    if (newEntry.fValue > dataList[0].fValue)
                    {
                        dataList[0].fValue = newEntry.fValue;
                        dataList[0].dtWhen = newEntry.dtWhen;
                    }
                }
                else if (newEntry.fValue >= limit) 
                {
                    // Once the list holds an at-limit entry, every new at-limit peak is inserted,
                    // the list is re-sorted highest first and trimmed back to three. Below-limit
                    // peaks are then ignored: with [105, 102], a peak of 98 leaves the list
                    // unchanged.
                    dataList.Add(newEntry);
                    dataList.Sort((a, b) => b.fValue.CompareTo(a.fValue));
                    if (dataList.Count > 3)
                        dataList.RemoveAt(3);
                }
            }
            // The count uses the same at-or-above test, so it counts every flight that reached the
            // limit, including those dropped from the top three.
            if (newEntry.fValue >= limit)
                count += 1;
        }

        /// <summary>
        /// Rebuilds the peak lists and counts on emuData from all flights, and adds a label to the
        /// exceedance panel for each flight with at least one reading over the rotor, engine, CHT
        /// or oil temperature limit.
        /// </summary>
        private void BuildExceedanceLabels()
        {
            Color defaultBG = Color.FromArgb(255, 240, 240);
            string str;
            byte aExc;
            // The array is sized for every flight, but only the first count slots are filled, one
            // for each flight that went over a limit.
            Label[] lblFlightList = new Label[Flights.Count];
            int count = 0;
            int i, limit;
            // The limits are copied from emuData; the temperature copies are converted when
            // Fahrenheit is selected, while the emuData values stay as they are.
            float rotorLimit = emuData.RotorLimit, engineLimit = emuData.EngineLimit,
                  chtLimit = emuData.CHTLimit, otLimit = emuData.OTLimit, egtLimit = emuData.EGTLimit;
            FlightRec flight;
            DateTime startTime, stopTime;
            TimeSpan duration;

            if (mnuFahrenheit.Checked)
            {
                chtLimit = CtoF(chtLimit);
                otLimit = CtoF(otLimit);
                egtLimit = CtoF(egtLimit);
            }

            // Fresh lists and zeroed counts, so peaks from an earlier build are never merged into
            // this one.
            emuData.MaxRotor = new List<Exceedance>();
            emuData.MaxEngine = new List<Exceedance>();
            emuData.MaxCHT = new List<Exceedance>();
            emuData.MaxOT = new List<Exceedance>();
            emuData.MaxEGT = new List<Exceedance>();
            emuData.ExceedRotorCount = emuData.ExceedEngineCount = emuData.ExceedCHTCount = emuData.ExceedOTCount = emuData.ExceedEGTCount = 0;

            // Collect data for each flight
            for (int flightItem = 0; flightItem < Flights.Count; flightItem++)
            {
                float rotor, engine, cht, ot;
                float maxEGT;

                flight = Flights[flightItem];
                // aExc is a bit mask of limits crossed in this flight: 8 for rotor, 4 for engine,
                // 2 for CHT and 1 for oil temperature. EGT is tracked for peaks but never sets a
                // bit.
                aExc = 0;
                Exceedance exRotor = new Exceedance(), exEngine = new Exceedance(), exCHT = new Exceedance(),
                           exOT = new Exceedance(), exEGT = new Exceedance();
                // Peaks start at 0 with the flight start time. If every reading is 0 or less, the
                // peak stays 0 with that time, and negative readings are never recorded.
                exRotor.fValue = exEngine.fValue = exCHT.fValue = exOT.fValue = exEGT.fValue = 0;
                exRotor.dtWhen = exEngine.dtWhen = exCHT.dtWhen = exOT.dtWhen = exEGT.dtWhen = flight.Start;

                // Records from FirstRecord up to, but not including, FirstRecord + RecordCount
                // belong to this flight.
                limit = flight.FirstRecord + flight.RecordCount;
                for (i = flight.FirstRecord; i < limit; i++)
                {
                    DateTime rTime = GetTimeStampFromRecord(i);

                    rotor = (float)GetRawItem(i, Column_IDs.Rotor_Hz);
                    engine = (float)GetRawItem(i, Column_IDs.Engine_Hz);
                    cht = (float)GetRawItem(i, Column_IDs.CHT);
                    ot = (float)GetRawItem(i, Column_IDs.OT);
                    float[] egts = new float[6]
                    {
                        (float)GetRawItem(i, Column_IDs.EGT1),
                        (float)GetRawItem(i, Column_IDs.EGT2),
                        (float)GetRawItem(i, Column_IDs.EGT3),
                        (float)GetRawItem(i, Column_IDs.EGT4),
                        (float)GetRawItem(i, Column_IDs.EGT5),
                        (float)GetRawItem(i, Column_IDs.EGT6)
                    };
                    // The EGT peak for a record is the hottest of the six cylinders, floored at 0
                    // by the starting value.
                    maxEGT = 0;

                    for (int cyl = 0; cyl < 6; cyl += 1)
                    {
                        maxEGT = Math.Max(maxEGT, egts[cyl]);
                    }

                    // Strictly above the limit sets a bit, while UpdateExceedanceList counts a
                    // peak equal to the limit. A flight whose peak exactly equals the limit is
                    // counted but gets no label.
                    if (rotor > rotorLimit)
                        aExc |= 8;
                    if (engine > engineLimit)
                        aExc |= 4;
                    if (cht > chtLimit)
                        aExc |= 2;
                    if (ot > otLimit)
                        aExc |= 1;

                    // Strict greater-than keeps the earliest time when the same peak value occurs
                    // again.
                    if (rotor > exRotor.fValue)
                    {
                        exRotor.fValue = rotor; exRotor.dtWhen = rTime;
                    }
                    if (engine > exEngine.fValue)
                    {
                        exEngine.fValue = engine; exEngine.dtWhen = rTime;
                    }
                    if (cht > exCHT.fValue)
                    {
                        exCHT.fValue = cht; exCHT.dtWhen = rTime;
                    }
                    if (ot > exOT.fValue)
                    {
                        exOT.fValue = ot; exOT.dtWhen = rTime;
                    }
                    if (maxEGT > exEGT.fValue)
                    {
                        exEGT.fValue = maxEGT; exEGT.dtWhen = rTime;
                    }
                }
                // Each per-flight peak is merged once the flight's records are all scanned; the
                // ref argument lets the method update the emuData counter directly.
                UpdateExceedanceList(emuData.MaxRotor, exRotor, rotorLimit, ref emuData.ExceedRotorCount);
                UpdateExceedanceList(emuData.MaxEngine, exEngine, engineLimit, ref emuData.ExceedEngineCount);
                UpdateExceedanceList(emuData.MaxCHT, exCHT, chtLimit, ref emuData.ExceedCHTCount);
                UpdateExceedanceList(emuData.MaxOT, exOT, otLimit, ref emuData.ExceedOTCount);
                UpdateExceedanceList(emuData.MaxEGT, exEGT, egtLimit, ref emuData.ExceedEGTCount);

                // Only flights with a crossed limit get a label. Its text is the name, start and
                // stop times, duration and the list of exceedance types.
                if (aExc > 0)
                {
                    str = flight.Name;
                    startTime = flight.Start;
                    stopTime = flight.Stop;
                    duration = flight.Duration;

                    str += ":\n   " + startTime.ToString(sDTFormat);
                    str += "   " + stopTime.ToString(sDTFormat);
                    str += "\n   Duration: " + duration.ToString(@"g");
                    str += "\n   Exceedance Type: ";
                    // The separator after each type depends on whether any lower bit is set. For
                    // aExc = 10 (rotor and CHT), 10 & 7 = 2 gives "Rotor, ", then 10 & 1 = 0 gives
                    // "CHT ", for "Rotor, CHT ".
                    if ((aExc & 8) > 0)
                        str += "Rotor" + ((aExc & 7) > 0 ? ", " : " ");
                    if ((aExc & 4) > 0)
                        str += "Engine" + ((aExc & 3) > 0 ? ", " : " ");
                    if ((aExc & 2) > 0)
                        str += "CHT" + ((aExc & 1) > 0 ? ", " : " ");
                    if ((aExc & 1) > 0)
                        str += "OT";

                    // Tag holds the index into Flights, not into the label array, so SelectExceed
                    // can find the flight even when flights without exceedances are skipped.
                    lblFlightList[count] = new Label()
                    {
                        Name = "lbl" + str,
                        Tag = flightItem,
                        Text = str,
                        AutoSize = true,
                        Padding = new Padding(3, 3, 10, 3),
                        BackColor = defaultBG
                    };
                    // Labels stack down the panel, the first at 4 pixels and each one 8 pixels
                    // below the bottom of the one before. This works because AutoSize has already
                    // sized the label from its text.
                    if (count == 0)
                        lblFlightList[count].Top = 4;
                    else
                        lblFlightList[count].Top = lblFlightList[count - 1].Bottom + 8;
                    lblFlightList[count].Click += new EventHandler(lblExceed_Click);
                    pnlExceedances.Controls.Add(lblFlightList[count]);
                    count += 1;
                }
            }
            // With at least one exceedance, the first label is selected so the grid and charts
            // show that flight right away; otherwise the tab is hidden.
            if (count > 0)
            {
                SelectExceed(lblFlightList[0]);
                tabExceedanceHistory.Show();
            }
            else
            {
                tabExceedanceHistory.Hide();
            }
        }

        /// <summary>
        /// Click handler for exceedance labels: clears any zoom on the four exceedance charts and
        /// resets their scales before loading the clicked flight.
        /// </summary>
        private void lblExceed_Click(object sender, EventArgs e)
        {
            Label selectedlabel = (Label)sender;

            MSChartExtension.Unzoom(plotExcEngine);
            MSChartExtension.Unzoom(plotExcTemps);
            MSChartExtension.Unzoom(plotExcPressure);
            MSChartExtension.Unzoom(plotExcEGTs);

            SetExceedGraphScales();
            SelectExceed(selectedlabel);
        }

        /// <summary>
        /// Highlights the chosen exceedance label, points the exceedance grid at the flight's
        /// records, and binds the flight's data table to the four exceedance charts with an X range
        /// covering the flight.
        /// </summary>
        private void SelectExceed(Label lbl)
        {
            Color defaultBG = Color.FromArgb(255, 240, 240);
            int item = (int)lbl.Tag;
            FlightRec flight = Flights[item];
            DateTime startTime, stopTime;
            string sStartTime, sStopTime, sHeaderText;
            DataTable dataTable;

            // Every label in the panel goes back to the unselected look first, so only the chosen
            // one carries the border and the darker background.
            foreach (Control ctl in lbl.Parent.Controls)
                if (ctl is Label)
                {
                    ((Label)ctl).BorderStyle = BorderStyle.None;
                    ((Label)ctl).BackColor = defaultBG;
                }
            lbl.BorderStyle = BorderStyle.FixedSingle;
            lbl.BackColor = Color.FromArgb(255, 200, 200);
            lbl.BringToFront();

            // One data table for the flight's record range feeds all four charts; the column names
            // used below must exist in it.
            dataTable = ConvertRAWtoDataTable(flight.FirstRecord, flight.RecordCount);

            // The grid gets the first record number as its Tag and one row per record, and it is
            // invalidated so it repaints with the new range.
            tblExceed.Tag = flight.FirstRecord;
            tblExceed.RowCount = flight.RecordCount;
            tblExceed.Invalidate();
            FormatDataGrid(tblExceed);

            if (lbl.Tag != null)
            {
                item = (int)lbl.Tag;
                flight = Flights[item];
                startTime = flight.Start;
                stopTime = flight.Stop;
                sStartTime = startTime.ToString(sDTFormat);
                sStopTime = stopTime.ToString(sDTFormat);
                sHeaderText = "S/N: " + emuData.AircraftSerialNumber + "   " + flight.Name + ":  " + sStartTime + "  to  " + sStopTime;
                lblExcFlightHdr1.Text = sHeaderText;
                lblExcFlightHdr2.Text = sHeaderText;
                lblExcFlightHdr3.Text = sHeaderText;
                lblExcFlightHdr4.Text = sHeaderText;
                lblExcFlightHdr5.Text = sHeaderText;

                // Start and stop pass through RoundDown and RoundUp with a one-minute span, then
                // become the X axis limits as OLE Automation dates, the form the chart uses for
                // DateTime axes.
                startTime = startTime.RoundDown(TimeSpan.FromMinutes(1d));
                stopTime = stopTime.RoundUp(TimeSpan.FromMinutes(1d));

                // Each series takes its X from TimeStamp and its Y from a column ending in
                // "Smooth". XValueType is set on the first series of each chart, and on both
                // series of the pressure chart.
                plotExcEngine.DataSource = dataTable;
                plotExcEngine.ChartAreas[0].AxisX.LabelStyle.Format = "HH:mm:ss";
                plotExcEngine.ChartAreas[0].AxisX.Minimum = startTime.ToOADate();
                plotExcEngine.ChartAreas[0].AxisX.Maximum = stopTime.ToOADate();
                plotExcEngine.Series["Engine %"].XValueMember = "TimeStamp";
                plotExcEngine.Series["Engine %"].XValueType = ChartValueType.DateTime;
                plotExcEngine.Series["Engine %"].YValueMembers = "Engine Smooth";
                plotExcEngine.Series["Rotor %"].XValueMember = "TimeStamp";
                plotExcEngine.Series["Rotor %"].YValueMembers = "Rotor Smooth";
                // Without governor data the series is disabled, and this method never sets Enabled
                // back to true.
                if (bFF_GovVolts)
                {
                    plotExcEngine.Series["Governor"].XValueMember = "TimeStamp";
                    plotExcEngine.Series["Governor"].YValueMembers = "Governor";
                }
                else
                    plotExcEngine.Series["Governor"].Enabled = false;

                plotExcTemps.DataSource = dataTable;
                plotExcTemps.ChartAreas[0].AxisX.LabelStyle.Format = "HH:mm:ss";
                plotExcTemps.ChartAreas[0].AxisX.Minimum = startTime.ToOADate();
                plotExcTemps.ChartAreas[0].AxisX.Maximum = stopTime.ToOADate();
                plotExcTemps.Series["CHT"].XValueMember = "TimeStamp";
                plotExcTemps.Series["CHT"].XValueType = ChartValueType.DateTime;
                plotExcTemps.Series["CHT"].YValueMembers = "CHT Smooth";
                plotExcTemps.Series["Oil Temp"].XValueMember = "TimeStamp";
                plotExcTemps.Series["Oil Temp"].YValueMembers = "OT Smooth";
                plotExcTemps.Series["Outside Temp"].XValueMember = "TimeStamp";
                plotExcTemps.Series["Outside Temp"].YValueMembers = "Outside Air Temp Smooth";

                plotExcPressure.DataSource = dataTable;
                plotExcPressure.ChartAreas[0].AxisX.LabelStyle.Format = "HH:mm:ss";
                plotExcPressure.ChartAreas[0].AxisX.Minimum = startTime.ToOADate();
                plotExcPressure.ChartAreas[0].AxisX.Maximum = stopTime.ToOADate();
                plotExcPressure.Series["Manifold Pressure"].XValueMember = "TimeStamp";
                plotExcPressure.Series["Manifold Pressure"].XValueType = ChartValueType.DateTime;
                plotExcPressure.Series["Manifold Pressure"].YValueMembers = "Manifold Pressure Smooth";
                plotExcPressure.Series["Ambient Pressure"].XValueMember = "TimeStamp";
                plotExcPressure.Series["Ambient Pressure"].XValueType = ChartValueType.DateTime;
                plotExcPressure.Series["Ambient Pressure"].YValueMembers = "Ambient Pressure Smooth";

                plotExcEGTs.DataSource = dataTable;
                plotExcEGTs.ChartAreas[0].AxisX.LabelStyle.Format = "HH:mm:ss";
                plotExcEGTs.ChartAreas[0].AxisX.Minimum = startTime.ToOADate();
                plotExcEGTs.ChartAreas[0].AxisX.Maximum = stopTime.ToOADate();
                plotExcEGTs.Series["EGT1"].XValueMember = "TimeStamp";
                plotExcEGTs.Series["EGT1"].XValueType = ChartValueType.DateTime;
                plotExcEGTs.Series["EGT1"].YValueMembers = "EGT1 Smooth";
                plotExcEGTs.Series["EGT2"].XValueMember = "TimeStamp";
                plotExcEGTs.Series["EGT2"].YValueMembers = "EGT2 Smooth";
                plotExcEGTs.Series["EGT3"].XValueMember = "TimeStamp";
                plotExcEGTs.Series["EGT3"].YValueMembers = "EGT3 Smooth";
                plotExcEGTs.Series["EGT4"].XValueMember = "TimeStamp";
                plotExcEGTs.Series["EGT4"].YValueMembers = "EGT4 Smooth";
                plotExcEGTs.Series["EGT5"].XValueMember = "TimeStamp";
                plotExcEGTs.Series["EGT5"].YValueMembers = "EGT5 Smooth";
                plotExcEGTs.Series["EGT6"].XValueMember = "TimeStamp";
                plotExcEGTs.Series["EGT6"].YValueMembers = "EGT6 Smooth";

                // All eight charts are unzoomed, including the flight-history charts, so neither
                // page keeps a zoom from an earlier selection.
                MSChartExtension.Unzoom(plotExcEngine);
                MSChartExtension.Unzoom(plotExcTemps);
                MSChartExtension.Unzoom(plotExcPressure);
                MSChartExtension.Unzoom(plotExcEGTs);
                MSChartExtension.Unzoom(plotEngine);
                MSChartExtension.Unzoom(plotTemps);
                MSChartExtension.Unzoom(plotPressure);
                MSChartExtension.Unzoom(plotEGTs);
            }
        }

        /// <summary>
        /// Shows the flight graph tab and enables scrolling only when the flight panel has labels;
        /// otherwise it shows the no-flight-data message.
        /// </summary>
        private void UpdateFlightHistory()
        {
            if (pnlFlights.Controls.Count == 0)
            {
                tabFlightGraphData.Hide();
                lblNoFlightData.Visible = true;
                pnlFlights.AutoScroll = false;
            }
            else
            {
                pnlFlights.AutoScroll = true;
                lblNoFlightData.Visible = false;
                tabFlightGraphData.Show();
                tblFlight.PerformLayout();
            }
        }

        /// <summary>
        /// Adds one clickable label to the flight panel for every flight, with its name, start and
        /// stop times and duration, and then selects the first one.
        /// </summary>
        private void BuildFlightLabels()
        {
            Label[] lblFlightList = new Label[Flights.Count];
            string str;
            int index = 0;

            foreach (FlightRec f in Flights)
            {
                DateTime startTime, stopTime;
                TimeSpan duration;

                str = f.Name;
                startTime = f.Start;
                stopTime = f.Stop;
                duration = f.Duration;

                str += ":\n   " + startTime.ToString(sDTFormat);
                str += "   " + stopTime.ToString(sDTFormat);
                str += "\n   Duration: " + duration.ToString("g");
                // Tag equals the position in Flights because the loop walks Flights in order;
                // SelectFlight uses that index to find the flight.
                lblFlightList[index] = new Label()
                {
                    Name = "lbl" + str,
                    Tag = index,
                    Text = str,
                    AutoSize = true,
                    Padding = new Padding(3, 3, 10, 3),
                    BackColor = Color.FromArgb(255, 255, 240)
                };
                // Labels are stacked with the same 4-pixel top and 8-pixel gap as the exceedance
                // labels.
                if (index == 0)
                    lblFlightList[index].Top = 4;
                else
                    lblFlightList[index].Top = lblFlightList[index - 1].Bottom + 8;
                lblFlightList[index].Click += new EventHandler(lblFlight_Click);
                pnlFlights.Controls.Add(lblFlightList[index]);
                index += 1;
            }
            // An empty flight list hides the flight history tab instead of selecting a label.
            if (index > 0)
            {
                SelectFlight(lblFlightList[0]);
                tabFlightHistory.Show();
            }
            else
            {
                tabFlightHistory.Hide();
            }
        }

        /// <summary>
        /// Click handler for flight labels: unzooms the four flight charts and resets their scales
        /// before SelectFlight loads the clicked flight.
        /// </summary>
        private void lblFlight_Click(object sender, EventArgs e)
        {
            Label selectedlabel = (Label)sender;

            MSChartExtension.Unzoom(plotEngine);
            MSChartExtension.Unzoom(plotTemps);
            MSChartExtension.Unzoom(plotPressure);
            MSChartExtension.Unzoom(plotEGTs);

            SetFlightGraphScales();
            SelectFlight(selectedlabel);
        }

    }
}
