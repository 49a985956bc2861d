/*
 * Handles the main form's menu commands for loading EMU data from a file, printing a report,
 * switching temperature units, toggling smoothing, rewriting record checksums, help and quit. A
 * load goes through Do_LoadDataFile, which drops any USB connection and clears the old data before
 * reading the file, then marks the data as file-sourced and rebuilds the views. Printing resets
 * cur_page to 1, and PrintPage_Handler then draws one page per call, increments cur_page and sets
 * HasMorePages. Graph pages 2 and 3 follow only when an engine graph is visible on the flight or
 * exceedance tab. Changes to units or smoothing reapply the axis scales and re-select the bordered
 * label in the active panel so its graphs are redrawn.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Drawing;
using System.Drawing.Printing;
using LibUsbDotNet;

namespace R22R44_EMU
{
	public partial class Form1
	{

		/// <summary>
		/// The suggested file name is "md46_" plus the type code, left out when it is 0, plus the
		/// serial number, left out when it is null. For example, type code 44 and serial "1234"
		/// give "md46_441234.emu". The XML and text filters are offered only when bTechSupport is
		/// set.
		/// </summary>
		private void MnuLoadDataFromFile(System.Object sender, System.EventArgs e)
		{
			this.openFileDialog1.Title = "Load EMU Data File";
			if (bTechSupport)
			{
				this.openFileDialog1.Filter = "EMU RAW|*.emu|XML|*.xml|Text|*.txt";
			}
			else
			{
				this.openFileDialog1.Filter = "EMU RAW|*.emu";
			}
			this.openFileDialog1.DefaultExt = ".emu";
			string fileName = "md46_";
			fileName += emuData.AircraftTypeCode != 0 ? emuData.AircraftTypeCode.ToString() : "";
			fileName += emuData.AircraftSerialNumber != null ? emuData.AircraftSerialNumber : "";
			this.openFileDialog1.FileName = fileName + ".emu";
			DialogResult result = this.openFileDialog1.ShowDialog();
			if (result == DialogResult.OK)
			{
				fileName = this.openFileDialog1.FileName;
				Do_LoadDataFile(fileName);
				// These device-read items are disabled whenever the dialog returned OK, whether or
				// not Do_LoadDataFile managed to load the file.
				mnuReadRecentData.Enabled = false;
				mnuReadAllData.Enabled = false;
			}
		}

		/// <summary>
		/// The order matters: it disconnects from the device, clears all data and unbinds the raw
		/// grid before loading, so no stale rows or device data stay mixed with the file. If
		/// LoadDataFile returns false the form stays cleared and bDataFromFile is left unchanged.
		/// On success the feature flags are set from the file's software version before
		/// post-processing, and then tab index 3 is shown.
		/// </summary>
		private void Do_LoadDataFile(string sFile)
		{
			if (usbdevice != null)
			{
				this.DisconnectEMU();
			}

			this.ClearAllEMUData();
			this.tblRawData.DataSource = null;

			if (this.LoadDataFile(sFile))
			{
				// bDataFromFile is one of the conditions that gate mnuCorrectCRCData_Click.
				this.bDataFromFile = true;
				this.sDataFileName = Path.GetFileName(sFile);
				this.SetFeatureFlags(emuData.lSWVersion);
				this.NewDataPostProcess();
				this.UpdateSummary();
				this.tabControl1.SelectedIndex = 3;
			}
		}
		private void MnuSaveData_Click(System.Object sender, System.EventArgs e)
		{
			this.SaveDataFile();
		}

		private void mnuPrint_Click(System.Object sender, System.EventArgs e)
		{
			// Printer presence is checked before showing the print dialog so the user gets a plain
			// message instead of an empty dialog.
			if (PrinterSettings.InstalledPrinters.Count <= 0)
			{
				string msg = "Unable to print.  There is no printer installed.";
				MessageBox.Show(msg, "No Printer", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}

			DialogResult result = this.printDialog1.ShowDialog();
			if (result == DialogResult.OK)
			{
				// cur_page must be reset before Print, because PrintPage_Handler reads it to
				// choose the page content and increments it on every call.
				this.cur_page = 1;
				PrintDocument pd = new PrintDocument();
				pd.PrinterSettings = printDialog1.PrinterSettings;
				pd.PrintPage += new PrintPageEventHandler(PrintPage_Handler);
				pd.Print();
			}
		}

		/// <summary>
		/// PrintDocument calls this handler once per page and keeps calling it while HasMorePages
		/// is true. The vertical position vPos starts at the margin and grows as each block is
		/// drawn.
		/// </summary>
		public void PrintPage_Handler(Object sender, PrintPageEventArgs ev)
		{
			Graphics g = ev.Graphics;
			int margin = 20;
			int width;
			int vPos = margin;
			int x0 = margin;
			// The columns go: names at x0=20, limit at x1=170 (right-aligned up to x2=230), max
			// value 260–315 with its time at x4=320, 2nd value 410–465 with its time at x6=470,
			// and 3rd value 560–615 with its time at x8=620.
			int x1 = x0 + 150;
			int x2 = x1 + 60;
			int x3 = x1 + 90;
			int x4 = x3 + 60;
			int x5 = x4 + 90;
			int x6 = x5 + 60;
			int x7 = x6 + 90;
			int x8 = x7 + 60;

			int x9 = margin;
			string str;


			// mid is half of the printable width. It places the Exceedance Counts block beside the
			// Exceedance Flags block.
			int mid = (int)((g.VisibleClipBounds.Width) / 2);
			using SolidBrush blackBrush = new SolidBrush(Color.Black);

            string sArial = "Arial";
            using Font normFont = new Font(sArial, 10);
			using Font normBoldFont = new Font(sArial, 10, FontStyle.Bold);
			using Font mediumFont = new Font(sArial, 12);
			using Font mediumBoldFont = new Font(sArial, 12, FontStyle.Bold);
			using Font largeBoldFont = new Font(sArial, 16, FontStyle.Bold);

			using StringFormat format1 = new StringFormat();
			format1.Alignment = StringAlignment.Far;
			using StringFormat format2 = new StringFormat();
			format2.Alignment = StringAlignment.Center;


			bool bEngine = false;
			bool bExceedEngine = false;
			string sActiveFlightTime = "";

			// Only one of these two tests can hold, because they check different tab indexes. The
			// selected tab and the visibility of the graph decide whether the graph pages are
			// printed and which set of plots they use.
			if (tabControl1.SelectedIndex == 2 && plotExcEngine.Visible)
			{
				bExceedEngine = true;
				sActiveFlightTime = GetActiveFlightLabel(this.pnlExceedances);
			}
			if (tabControl1.SelectedIndex == 3 && plotEngine.Visible)
			{
				bEngine = true;
                sActiveFlightTime = GetActiveFlightLabel(this.pnlFlights);
            }

			// The width is clamped to at least 20 so the centered rectangles never get a zero or
			// negative width on a very small clip area.
			width = (int)(g.VisibleClipBounds.Width) - 2 * margin;
			if (width < 20)
            {
				width = 20;
            }

			str = "Aircraft Type: " + emuData.AircraftType;
			str += "      Aircraft Serial Number: " + emuData.AircraftSerialNumber;
			RectangleF rect = new Rectangle(margin, vPos, width, 20);
			g.DrawString(str, mediumBoldFont, blackBrush, rect, format2);
			vPos += 20;

			// The active flight label goes under the header only when graph pages will print, so
			// the header is 40 or 60 units tall before the extra 20-unit gap below.
			if(bExceedEngine || bEngine)
            {
				RectangleF rect2 = new Rectangle(margin, vPos, width, 20);
				g.DrawString(sActiveFlightTime, normFont, blackBrush, rect2, format2);
				vPos += 20;
			}
			vPos += 20;

			switch (this.cur_page)
			{
			case 1:
				g.DrawString("Summary Page", largeBoldFont, blackBrush, margin, vPos);
				vPos += 40;

				// RecordHours is divided by 3600 and shown with three decimals, so 5400 gives
				// "1.500".
				str = "Total Recorded Hours:" + (emuData.RecordHours / 3600f).ToString("N3") + "\n";
				str += "Earliest Log Entry: " + emuData.FirstTimestamp.ToString(sDTFormat) + "\n";
				str += "Latest Log Entry: " + emuData.LastTimestamp.ToString(sDTFormat) + "\n";
				str += "Log entry count: " + emuData.RecordCount.ToString("N0") + "\n";
				str += "Last Reset Date (DD - MM - YYYY): " + emuData.LastMechanicReset.ToString("dd - MM - yyyy HH: mm: ss") + " GMT\n";
				g.DrawString(str, mediumFont, blackBrush, margin, vPos);
				// This 120-unit step leaves room for the five lines of summary text drawn above.
				vPos += 120;

				//Exceedance Flags
				str = "Exceedance Flags";
				g.DrawString(str, normBoldFont, blackBrush, margin + 20, vPos);
				str = "Rotor Frequency Exceeded:\n";
				str += "Engine Frequency Exceeded:\n";
				str += "Cylinder Head Temp. Exceeded:\n";
				str += "Oil Temperature Exceeded:\n";
				g.DrawString(str, normFont, blackBrush, margin + 20, vPos + 20);
				// These YES/No answers are drawn 240 units to the right of the labels, one line
				// each, so they line up row by row.
				str = PrintExceedanceFlag(ExceedFlags.RotorFreq) + "\n";
				str += PrintExceedanceFlag(ExceedFlags.EngineFreq) + "\n";
				str += PrintExceedanceFlag(ExceedFlags.CHT_Exceed) + "\n";
				str += PrintExceedanceFlag(ExceedFlags.OilTemp) + "\n";
				g.DrawString(str, normFont, blackBrush, margin + 240, vPos + 20);

				//Exceedance Counts
				str = "Exceedance Counts";
				g.DrawString(str, normBoldFont, blackBrush, mid, vPos);
				str = "Rotor Frequency Exceeded:\n";
				str += "Engine Frequency Exceeded:\n";
				str += "Cylinder Head Temp. Exceeded:\n";
				str += "Oil Temperature Exceeded:\n";
				g.DrawString(str, normFont, blackBrush, mid, vPos + 20);
				str = emuData.ExceedRotorCount.ToString() + "\n";
				str += emuData.ExceedEngineCount.ToString() + "\n";
				str += emuData.ExceedCHTCount.ToString() + "\n";
				str += emuData.ExceedOTCount.ToString() + "\n";
				g.DrawString(str, normFont, blackBrush, mid + 240, vPos + 20);
				vPos += 120;

				//Event Summary
				str = "Event Summary";
				g.DrawString(str, mediumBoldFont, blackBrush, margin, vPos);
				vPos += 20;
				// The leading newline pushes the one-line "Name" header down to the second line,
				// level with the two-line headers beside it.
				str = "\nName";
				g.DrawString(str, normBoldFont, blackBrush, x0, vPos);
				str = "Operating\n    Limit";
				g.DrawString(str, normBoldFont, blackBrush, x1, vPos);
				str = "Maximum\nOccurrence";
				// Each of these headers is centered over a pair of columns: value and time. Here
				// that is x3 to x5, which is 260 to 410.
				g.DrawString(str, normBoldFont, blackBrush, new Rectangle(x3, vPos, x5 - x3, 40), format2);
				str = "2nd Highest\nExceedance";
				g.DrawString(str, normBoldFont, blackBrush, new Rectangle(x5, vPos, x7 - x5, 40), format2);
				str = "3rd Highest\nExceedance";
				g.DrawString(str, normBoldFont, blackBrush, new Rectangle(x7, vPos, 150, 40), format2);
				vPos += 40;

				str = "Rotor Speed (%)\n";
				str += "Rotor Speed (RPM)\n";
				str += "\n";
				str += "Engine Speed (%)\n";
				str += "Engine Speed (RPM)\n";
				str += "\n";
				str += "Cylinder Temp (°F)\n";
				str += "Cylinder Temp (°C)\n";
				str += "\n";
				str += "Oil Temp (°F)\n";
				str += "Oil Temp (°C)\n";
				str += "\n";
				g.DrawString(str, normFont, blackBrush, x0, vPos);

				str = lblRotorLimit.Text + "\n\n";
				str += lblEngineLimit.Text + "\n\n";
				str += lblCHTLimit.Text + "\n\n";
				str += lblOTLimit.Text + "\n\n";
				// The limits are right-aligned (format1) inside a 60-wide, 240-tall box between x1
				// and x2.
				g.DrawString(str, normFont, blackBrush, new Rectangle(x1, vPos, x2 - x1, 240), format1);

				str = lblRotorMax1.Text + "\n\n";
				str += lblEngineMax1.Text + "\n\n";
				str += lblCHTMax1.Text + "\n\n";
				str += lblOTMax1.Text + "\n\n";
				// The width x4 − x3 − 5 = 55 leaves a 5-unit gap between the right-aligned value
				// and its time column at x4.
				g.DrawString(str, normFont, blackBrush, new Rectangle(x3, vPos, x4 - x3 - 5, 240), format1);

				str = lblRotorMax1Time.Text + "\n\n";
				str += lblEngineMax1Time.Text + "\n\n";
				str += lblCHTMax1Time.Text + "\n\n";
				str += lblOTMax1Time.Text + "\n\n";
				g.DrawString(str, normFont, blackBrush, x4, vPos);

				str = lblRotorMax2.Text + "\n\n";
				str += lblEngineMax2.Text + "\n\n";
				str += lblCHTMax2.Text + "\n\n";
				str += lblOTMax2.Text + "\n\n";
				g.DrawString(str, normFont, blackBrush, new Rectangle(x5, vPos, x6 - x5 - 5, 240), format1);

				str = lblRotorMax2Time.Text + "\n\n";
				str += lblEngineMax2Time.Text + "\n\n";
				str += lblCHTMax2Time.Text + "\n\n";
				str += lblOTMax2Time.Text + "\n\n";
				g.DrawString(str, normFont, blackBrush, x6, vPos);

				str = lblRotorMax3.Text + "\n\n";
				str += lblEngineMax3.Text + "\n\n";
				str += lblCHTMax3.Text + "\n\n";
				str += lblOTMax3.Text + "\n\n";
				g.DrawString(str, normFont, blackBrush, new Rectangle(x7, vPos, x8 - x7 - 5, 240), format1);

				str = lblRotorMax3Time.Text + "\n\n";
				str += lblEngineMax3Time.Text + "\n\n";
				str += lblCHTMax3Time.Text + "\n\n";
				str += lblOTMax3Time.Text + "\n\n";
				g.DrawString(str, normFont, blackBrush, x8, vPos);
				// This 250-unit step is a little more than the 240-unit height of the value boxes.
				vPos += 250;

				str = "EMU Internal ID: " + emuData.EMUInternalID + "\n";
				str += "EMU Date:" + emuData.EMUDateTime.ToString(sDTFormat) + "\n";
				str += "EMU Firmware Version: " + emuData.SWversion + "\n";
				// The PC software version is read from the entry assembly, not from emuData.
				str += "PC Software Version: " + Assembly.GetEntryAssembly().GetName().Version.ToString();
				g.DrawString(str, mediumFont, blackBrush, margin, vPos);
				vPos += 60;

				// Page 1 asks for more pages only when graph pages 2 and 3 will follow.
				if (bEngine | bExceedEngine)
				{
					ev.HasMorePages = true;
				}
				else
				{
					ev.HasMorePages = false;
				}

				break;
			// Page 2 stacks the engine and pressure graphs with a 20-unit gap between them. It
			// uses the flight plots when bEngine is set and the exceedance plots otherwise.
			case 2:
				if (bEngine)
				{
					vPos = PrintSubGraph(g, margin, vPos, this.plotEngine);
					vPos += 20;
					vPos = PrintSubGraph(g, margin, vPos, this.plotPressure);
				}
				else
				{
					vPos = PrintSubGraph(g, margin, vPos, this.plotExcEngine);
					vPos += 20;
					vPos = PrintSubGraph(g, margin, vPos, this.plotExcPressure);
				}


				ev.HasMorePages = true;

				break;
			case 3:
				if (bEngine)
				{
					vPos = PrintSubGraph(g, margin, vPos, this.plotTemps);
					vPos += 20;
					// The EGT graph is printed only when its tab page exists in the graph tab
					// control.
					if (tabFlightGraphData.TabPages["tabFHEGT"] != null)
						vPos = PrintSubGraph(g, margin, vPos, this.plotEGTs);
				}
				else
				{
					vPos = PrintSubGraph(g, margin, vPos, this.plotExcTemps);
					vPos += 20;
					if (tabExcGraphData.TabPages["tabExcEGT"] != null)
						vPos = PrintSubGraph(g, margin, vPos, this.plotExcEGTs);
				}

				// Page 3 is the last page.
				ev.HasMorePages = false;
				break;

			default:
				ev.HasMorePages = false;
				break;

			}

			// The logo comes from the program's folder. If the file is missing, a blank 166×79
			// bitmap is drawn instead, so the footer layout stays the same. The image is scaled to
			// 83×40, and its top sits 40 units above the bottom of the clip area.
			string filePath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\logo.png";
			Bitmap bitmap;
			if (File.Exists(filePath))
				bitmap = new Bitmap(filePath);
			else
				bitmap = new Bitmap(166, 79);
			g.DrawImage(bitmap, new Rectangle(x9, Math.Abs((int)g.VisibleClipBounds.Height - 40), 83, 40));
			bitmap.Dispose();

			// The total page count is 3 when graph pages print and 1 otherwise, which matches the
			// HasMorePages values set above.
			str = "Page " + cur_page.ToString();
			if (bEngine || bExceedEngine)
				str += " of 3";
			else
				str += " of 1";
            RectangleF r = new Rectangle(x9, Math.Abs((int)g.VisibleClipBounds.Height - 30), width, 20);
            g.DrawString(str, normFont, blackBrush, r, format2);

			str = "Printed " + DateTime.Now.ToString(sDTFormat);
			// Drawing in the same rectangle with far alignment puts the print time at the right
			// end of the footer line, while the page number stays centered.
			g.DrawString(str, normFont, blackBrush, r, format1);

			// The increment makes the next call from PrintDocument draw the next page.
			cur_page++;
		}
		/// <summary>
		/// Returns the text of the first Label child whose border is anything other than None, with
		/// its newlines removed so it fits on one header line. Returns an empty string if no such
		/// label exists.
		/// </summary>
		private string GetActiveFlightLabel(Control control)
        {
			string sText = "";
			foreach (Control c in control.Controls)
			{
				if(c is Label)
                {
					if((c as Label).BorderStyle != BorderStyle.None)
                    {
						sText = (c as Label).Text;
						break;
                    }
                }
			}
			sText = sText.Replace("\n", "");

			return sText;
        }
		private string PrintExceedanceFlag(ExceedFlags ef)
		{
			// The ExceedFlags value is cast to a byte and used as a bit mask on the stored flags.
			// Any set bit gives "YES".
			if ((emuData.ExceedanceFlags & (byte)ef) == 0)
			{
				return "No";
			}
			else
			{
				return "YES";
			}
		}

		/// <summary>
		/// Captures the control at its on-screen size and scales it to the printable width, keeping
		/// the aspect ratio. It returns the vPos just below the image. For example, an 800×300
		/// control on a 760-wide area gets scale 0.95 and prints at 760×285.
		/// </summary>
		private int PrintSubGraph(Graphics g, int margin, int vPos, Control control)
		{
			int width = (int)(g.VisibleClipBounds.Width) - 2 * margin;

			Bitmap bitmap;
			//must make copy to use drawToBitmap
			Rectangle rectSourceRec = new Rectangle(0, 0, control.Width, control.Height);

			bitmap = new Bitmap(rectSourceRec.Width, rectSourceRec.Height);
			control.DrawToBitmap(bitmap, rectSourceRec);

			float scale = (float)width / rectSourceRec.Width;
			//so scale is now the percentage, use it to expand or shrink the image
			RectangleF newDimensions;

			int newWidth = (int)(scale * rectSourceRec.Width);
			int newHeight = (int)(scale * rectSourceRec.Height);
			newDimensions = new Rectangle(margin, vPos, newWidth, newHeight);

			g.DrawImage(bitmap, newDimensions);
			bitmap.Dispose();
			vPos += newHeight;

			return vPos;

		}

		private void MnuQuit(System.Object sender, System.EventArgs e)
		{
			// The USB library is shut down before the application exits.
			UsbDevice.Exit();
			Application.Exit();
		}

		private void mnuCelsius_Click(System.Object sender, System.EventArgs e)
		{
			// The two unit items act like a radio pair: exactly one stays checked.
			mnuFahrenheit.Checked = false;
			mnuCelsius.Checked = true;
			updateTemperatures();
		}

		private void mnuFahrenheit_Click(System.Object sender, System.EventArgs e)
		{
			mnuCelsius.Checked = false;
			mnuFahrenheit.Checked = true;
			updateTemperatures();
		}

		/// <summary>
		/// Reapplies the axis scales, then re-selects the selected label (the one with a
		/// FixedSingle border) on the active history tab. That rebuilds its graphs in the new unit.
		/// Nothing is re-selected on other tabs or when no label has that border.
		/// </summary>
		private void updateTemperatures()
		{
			Label labelToCheck = null;
			SetTermperatureScale();
			// update the text
			string activeTab = this.tabControl1.TabPages[this.tabControl1.SelectedIndex].Name;
			if ((activeTab == "tabExceedanceHistory"))
			{
				foreach (Label labelExceed in this.pnlExceedances.Controls.OfType<Label>())
				{
					if (labelExceed.BorderStyle == BorderStyle.FixedSingle)
					{
						labelToCheck = labelExceed;
						break;
					}
				}
				if (labelToCheck != null)
					SelectExceed(labelToCheck);
			}
			else if ((activeTab == "tabFlightHistory"))
			{
				foreach (Label labelFlight in this.pnlFlights.Controls.OfType<Label>())
				{
					if (labelFlight.BorderStyle == BorderStyle.FixedSingle)
					{
						labelToCheck = labelFlight;
						break;
					}
				}
				if (labelToCheck != null)
					SelectFlight(labelToCheck);
			}
		}

		/// <summary>
		/// Sets fixed axis ranges for the flight plots. The temperature and EGT axes depend on
		/// which unit item is checked; for example, EGT runs 0–1000 in steps of 100 for Celsius and
		/// 0–2000 in steps of 250 for Fahrenheit.
		/// </summary>
		private void SetFlightGraphScales()
		{
			//Flights
			this.plotEngine.ChartAreas[0].AxisY.Minimum = 0;
			this.plotEngine.ChartAreas[0].AxisY.Maximum = 120;
			this.plotEngine.ChartAreas[0].AxisY.Interval = 10;

			this.plotPressure.ChartAreas[0].AxisY.Minimum = 0;
			this.plotPressure.ChartAreas[0].AxisY.Maximum = 35;

			if (mnuCelsius.Checked)
			{
				this.plotTemps.ChartAreas[0].AxisY.Minimum = -20;
				this.plotTemps.ChartAreas[0].AxisY.Maximum = 280;
				this.plotTemps.ChartAreas[0].AxisY.Interval = 60;
				this.plotTemps.ChartAreas[0].AxisY.Title = "Temperature (C)";

				this.plotTemps.ChartAreas[0].AxisY2.Minimum = -40;
				this.plotTemps.ChartAreas[0].AxisY2.Maximum = 60;
				this.plotTemps.ChartAreas[0].AxisY2.Title = "Temperature (C)";

				this.plotEGTs.ChartAreas[0].AxisY.Minimum = 0;
				this.plotEGTs.ChartAreas[0].AxisY.Maximum = 1000;
				this.plotEGTs.ChartAreas[0].AxisY.Interval = 100;
				this.plotEGTs.ChartAreas[0].AxisY.Title = "Temperature (C)";
			}
			else
			{
				this.plotTemps.ChartAreas[0].AxisY.Minimum = -10;
				this.plotTemps.ChartAreas[0].AxisY.Maximum = 530;
				this.plotTemps.ChartAreas[0].AxisY.Interval = 60;
				this.plotTemps.ChartAreas[0].AxisY.Title = "Temperature (F)";

				this.plotTemps.ChartAreas[0].AxisY2.Minimum = -40;
				this.plotTemps.ChartAreas[0].AxisY2.Maximum = 140;
				this.plotTemps.ChartAreas[0].AxisY2.Interval = 20;
				this.plotTemps.ChartAreas[0].AxisY2.Title = "Temperature (F)";

				this.plotEGTs.ChartAreas[0].AxisY.Minimum = 0;
				this.plotEGTs.ChartAreas[0].AxisY.Interval = 250;
				this.plotEGTs.ChartAreas[0].AxisY.Maximum = 2000;
				this.plotEGTs.ChartAreas[0].AxisY.Title = "Temperature (F)";
			}
		}

		/// <summary>
		/// These are the same ranges as SetFlightGraphScales, applied to the exceedance plots.
		/// </summary>
		private void SetExceedGraphScales()
		{
			//Exceedances

			this.plotExcEngine.ChartAreas[0].AxisY.Minimum = 0;
			this.plotExcEngine.ChartAreas[0].AxisY.Maximum = 120;
			this.plotExcEngine.ChartAreas[0].AxisY.Interval = 10;

			this.plotExcPressure.ChartAreas[0].AxisY.Minimum = 0;
			this.plotExcPressure.ChartAreas[0].AxisY.Maximum = 35;

			if (mnuCelsius.Checked)
			{
				this.plotExcTemps.ChartAreas[0].AxisY.Minimum = -20;
				this.plotExcTemps.ChartAreas[0].AxisY.Maximum = 280;
				this.plotExcTemps.ChartAreas[0].AxisY.Interval = 60;
				this.plotExcTemps.ChartAreas[0].AxisY.Title = "Temperature (C)";

				this.plotExcTemps.ChartAreas[0].AxisY2.Minimum = -40;
				this.plotExcTemps.ChartAreas[0].AxisY2.Maximum = 60;
				this.plotExcTemps.ChartAreas[0].AxisY2.Title = "Temperature (C)";

				this.plotExcEGTs.ChartAreas[0].AxisY.Minimum = 0;
				this.plotExcEGTs.ChartAreas[0].AxisY.Maximum = 1000;
				this.plotExcEGTs.ChartAreas[0].AxisY.Interval = 100;
				this.plotExcEGTs.ChartAreas[0].AxisY.Title = "Temperature (C)";
			}
			else
			{
				this.plotExcTemps.ChartAreas[0].AxisY.Minimum = -10;
				this.plotExcTemps.ChartAreas[0].AxisY.Maximum = 530;
				this.plotExcTemps.ChartAreas[0].AxisY.Title = "Temperature (F)";

				this.plotExcTemps.ChartAreas[0].AxisY2.Minimum = -40;
				this.plotExcTemps.ChartAreas[0].AxisY2.Maximum = 140;
				this.plotExcTemps.ChartAreas[0].AxisY2.Title = "Temperature (F)";

				this.plotExcEGTs.ChartAreas[0].AxisY.Minimum = 0;
				this.plotExcEGTs.ChartAreas[0].AxisY.Interval = 250;
				this.plotExcEGTs.ChartAreas[0].AxisY.Maximum = 2000;
				this.plotExcEGTs.ChartAreas[0].AxisY.Title = "Temperature (F)";
			}
		}

		/// <summary>
		/// Both sets of graph scales are updated first. Then only the grid on the active tab is
		/// refreshed so its cells redraw with the current unit.
		/// </summary>
		private void SetTermperatureScale()
		{
			SetFlightGraphScales();
			SetExceedGraphScales();

			string activeTab;

			activeTab = this.tabControl1.TabPages[this.tabControl1.SelectedIndex].Name;
			if ((activeTab == "tabExceedanceHistory"))
			{
				this.tblExceed.Refresh();
			}
			else if ((activeTab == "tabFlightHistory"))
			{
				this.tblFlight.Refresh();
			}
			else if ((activeTab == "tabRawData"))
			{
				this.tblRawData.Refresh();
			}
		}

		private void mnuShowSmooth_Click(System.Object sender, System.EventArgs e)
		{
			// The check state is flipped first, so the re-selection below redraws the graphs with
			// the new smoothing setting.
			mnuShowSmooth.Checked = !mnuShowSmooth.Checked;

			if (this.tabControl1.SelectedTab.Name == "tabFlightHistory")
			{
				Label labelActive = null;

				foreach (Label label in this.pnlFlights.Controls.OfType<Label>())
				{
					if (label.BorderStyle == BorderStyle.FixedSingle)
					{
						labelActive = label;
						break;
					}
				}
				if (labelActive != null)
					SelectFlight(labelActive);
			}
			else if (this.tabControl1.SelectedTab.Name == "tabExceedanceHistory")
			{
				Label labelActive = null;

				foreach (Label label in this.pnlExceedances.Controls.OfType<Label>())
				{
					if (label.BorderStyle == BorderStyle.FixedSingle)
					{
						labelActive = label;
						break;
					}
				}
				if (labelActive != null)
					SelectExceed(labelActive);
			}
		}

		private void ChartCursorSelected(double x, double y)
		{
		}

		private void ChartCursorMoved(double x, double y)
		{
			// The chart's x value is treated as an OLE Automation date. The status bar shows it as
			// a timestamp next to y with four decimals.
			this.lblStatus.Text = DateTime.FromOADate(x).ToString(sDTFormat) + ", " + y.ToString("F4");
		}

		private void HelpToolStripMenuItem_Click(object sender, EventArgs e)
		{
            string HelpFile = AppDomain.CurrentDomain.BaseDirectory + "R22R44_EMU_Help.htm";
            System.Windows.Forms.Help.ShowHelp(this, HelpFile);
		}

        private void mnuCorrectCRCData_Click(object sender, EventArgs e)
        {
			// This runs only for data loaded from a file that has at least one raw record. It
			// steps through the raw log one RECORD_SIZE record at a time and writes each record's
			// freshly computed crc8 checksum into that record's last byte.
			if (bDataFromFile && emuData.RawRecordCount > 0)
            {
				byte crc;
				for (int i = 0; i < emuData.RawLogData.Length; i += RECORD_SIZE)
				{
					crc = crc8.ComputeChecksum(emuData.RawLogData, 47, i);

					emuData.RawLogData[i + RECORD_SIZE - 1] = crc;
				}
				// Once every checksum is rewritten, the bad-record count is zeroed and the command
				// is disabled until something else re-enables it.
				nBadRecords = 0;
				mnuCorrectCRCData.Enabled = false;
				UpdateStatus();
			}
		}

        private void mnuShowUnvalidatedValues_Click(object sender, EventArgs e)
        {
			// The toggle has no other side effect here. All three grids are refreshed so their
			// cells redraw under the new setting.
			mnuShowUnvalidatedValues.Checked = !mnuShowUnvalidatedValues.Checked;

			this.tblExceed.Refresh();
			this.tblFlight.Refresh();
			this.tblRawData.Refresh();
		}
    }
}
