/*
 * Covers printing, temperature units, smoothing, unvalidated values, help and closing, mostly on a
 * form that Rig.ReadAll has filled from the seeded log. Pages are printed by calling the form's
 * PrintPage_Handler on a bitmap's Graphics after resetting cur_page to 1, so no printer is needed
 * and the page count follows HasMorePages. The help test swaps in a shell script as the help
 * viewer through an environment variable and reads back the path the script was given.
 */
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using R22R44_EMU;
using Xunit;

namespace R22R44EMU.Tests
{
    // Printing, units and views, help, quitting
    public class ViewTests
    {
        /// <summary>
        /// Counts the pages one print job produces, stopping after five so that a handler that
        /// keeps asking for more pages cannot loop forever.
        /// </summary>
        static int PrintedPages(Form1 form)
        {
            form.Set("cur_page", 1);
            int pages = 0;
            using (Bitmap page = new Bitmap(850, 1100))
            using (Graphics g = Graphics.FromImage(page))
            {
                PrintPageEventArgs ev;
                do
                {
                    // The page is 850 by 1100, 8.5 by 11 inches in the hundredths
                    // PrintPageEventArgs uses, with 50-unit margins.
                    ev = new PrintPageEventArgs(g, new Rectangle(50, 50, 750, 1000), new Rectangle(0, 0, 850, 1100), new PageSettings());
                    form.PrintPage_Handler(null, ev);
                    pages++;
                } while (ev.HasMorePages && pages < 5);
            }
            return pages;
        }

        // The printed summary page down to its last reset line (below it the time of printing)
        static byte[] SummaryTop(Form1 form)
        {
            form.Set("cur_page", 1);
            using (Bitmap page = new Bitmap(850, 1100))
            using (Graphics g = Graphics.FromImage(page))
            using (MemoryStream png = new MemoryStream())
            {
                form.PrintPage_Handler(null, new PrintPageEventArgs(g, new Rectangle(50, 50, 750, 1000), new Rectangle(0, 0, 850, 1100), new PageSettings()));
                // Only the top 250 pixels are kept as PNG bytes, so two renders can be compared
                // byte for byte without the printing time.
                using (Bitmap top = page.Clone(new Rectangle(0, 0, 850, 250), page.PixelFormat))
                    top.Save(png, ImageFormat.Png);
                return png.ToArray();
            }
        }

        [Fact]
        public void PrintsTheSummaryAloneOrThreePagesWithAFlightSelected()
        {
            Form1 form = Rig.ReadAll();
            try
            {
                TabControl tabs = form.Get<TabControl>("tabControl1");
                tabs.SelectedIndex = 1;
                // With tab index 1 selected, only the summary page is printed.
                Assert.Equal(1, PrintedPages(form));

                // a reset at 20:00 prints otherwise than one at 08:00
                Form1.EMUData data = form.Data();
                data.LastMechanicReset = Rig.T0;
                // The changed data is set back on the form before each render.
                form.Set("emuData", data);
                byte[] morning = SummaryTop(form);
                data.LastMechanicReset = Rig.T0.AddHours(12);
                form.Set("emuData", data);
                Assert.NotEqual(morning, SummaryTop(form));

                tabs.SelectedIndex = 3;
                Application.DoEvents();
                // With tab index 3 or 2 selected, and a flight already selected by the read, three
                // pages are printed.
                Assert.Equal(3, PrintedPages(form));
                tabs.SelectedIndex = 2;
                Application.DoEvents();
                Assert.Equal(3, PrintedPages(form));

                // With no printer available, the Print menu shows the No Printer dialog, which is
                // answered with OK.
                string captions = Rig.Answer(DialogResult.OK, () => form.Menu("mnuPrint"));
                Assert.Equal("No Printer|", captions);
            }
            finally
            {
                Rig.Stop(form);
            }
        }

        [Fact]
        public void TemperatureScaleSmoothingAndUnvalidatedValuesChangeTheFlightViews()
        {
            Form1 form = Rig.ReadAll();
            try
            {
                Chart temps = form.Get<Chart>("plotTemps");
                DataGridView grid = form.Get<DataGridView>("tblFlight");
                Label flight2 = form.Get<Panel>("pnlFlights").Controls.OfType<Label>().OrderBy(l => l.Top).First();
                // The top label is flight 2; selecting it binds that flight's records to the chart
                // and the grid.
                form.Call("lblFlight_Click", flight2, EventArgs.Empty);
                Assert.Equal(200f, ((DataTable)temps.DataSource).Rows[0]["CHT Smooth"]);

                form.Menu("mnuFahrenheit");
                Assert.Equal("Temperature (F)", temps.ChartAreas[0].AxisY.Title);
                // Fahrenheit converts 200 to 200 times 1.8 plus 32, which is 392, in both the
                // chart table and column 3 of the grid.
                Assert.Equal(392f, ((DataTable)temps.DataSource).Rows[0]["CHT Smooth"]);
                Assert.Equal(392f, grid.Rows[0].Cells[3].Value);
                form.Menu("mnuCelsius");
                Assert.Equal("Temperature (C)", temps.ChartAreas[0].AxisY.Title);
                Assert.Equal(200f, grid.Rows[1].Cells[3].Value);

                float Rotor() => (float)((DataTable)form.Get<Chart>("plotEngine").DataSource).Rows[60]["Rotor Smooth"];
                // Before the toggle, record 60's rotor value differs from the raw 85 scaled by the
                // factor; after it, the value equals the scaled raw value. So the toggle decides
                // whether the one-record spike is smoothed.
                Assert.NotEqual(85f * 1.3784461f, Rotor(), 2);
                form.Call("mnuShowSmooth_Click", null, EventArgs.Empty);
                Assert.Equal(85f * 1.3784461f, Rotor(), 2);

                // record 5 of flight 2 with its CHT not validated
                Form1.EMUData data = form.Data();
                // Bit 0x04 of byte 45 is cleared; byte 45 is the low byte of the valid flags in
                // Rig's record layout.
                data.RawLogData[(Rig.FlightRecords + 5) * 48 + 45] &= 0xFB;
                // The form caches the last parsed raw record by index. Setting the cache to -1
                // makes the grid parse the changed bytes again instead of showing the cached
                // values.
                typeof(Form1).GetField("cachedRawItemRecord", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, -1);
                Assert.Equal("Inv", grid.Rows[5].Cells[3].Value);
                // Turning on unvalidated values shows the stored 200 in place of Inv.
                form.Menu("mnuShowUnvalidatedValues");
                Assert.Equal(200f, grid.Rows[5].Cells[3].Value);
            }
            finally
            {
                Rig.Stop(form);
            }
        }

        [Fact]
        public void HelpOpensTheShippedPage()
        {
            // The fake viewer is a shell script that writes its arguments into the opened file,
            // and MONO_HELP_VIEWER points the help launch at it.
            string opened = Path.Combine(Path.GetTempPath(), "emu-help-" + Guid.NewGuid().ToString("N"));
            string viewer = opened + ".sh";
            File.WriteAllText(viewer, "#!/bin/sh\necho \"$@\" > " + opened + "\n");
            System.Diagnostics.Process.Start("chmod", "+x " + viewer).WaitForExit();
            Environment.SetEnvironmentVariable("MONO_HELP_VIEWER", viewer);
            Form1 form = Rig.Start();
            try
            {
                form.Menu("helpToolStripMenuItem");
                // The viewer runs in another process, so the file is polled for up to five
                // seconds, 50 checks 100 ms apart.
                for (int i = 0; i < 50 && !File.Exists(opened); i++)
                    Thread.Sleep(100);
                // The page is opened by its path in the application's base directory, and it must
                // also ship beside the Form1 assembly.
                Assert.Equal(AppDomain.CurrentDomain.BaseDirectory + "R22R44_EMU_Help.htm", File.ReadAllText(opened).Trim());
                string shipped = Path.Combine(Path.GetDirectoryName(typeof(Form1).Assembly.Location), "R22R44_EMU_Help.htm");
                Assert.True(File.Exists(shipped));
            }
            finally
            {
                Rig.Stop(form);
                File.Delete(viewer);
                File.Delete(opened);
            }
        }

        [Fact]
        public void ClosingWithUnsavedDataFromTheEMUAsksToSave()
        {
            Form1 form = Rig.ReadAll();
            try
            {
                // Data read from the EMU and not saved makes closing ask first, and Cancel keeps
                // the form open. Rig.Stop later marks the data as saved so that the final close
                // does not ask again.
                string captions = Rig.Answer(DialogResult.Cancel, () => form.Close());
                Assert.Equal("Save Data?|", captions);
                Assert.True(form.Visible);
            }
            finally
            {
                Rig.Stop(form);
            }
        }
    }
}
