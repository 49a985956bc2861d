using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

namespace R22R44_EMU
{
    partial class Form1
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.SuspendLayout();

            // menu
            this.menuStrip1 = new MenuStrip();
            this.fileToolStripMenuItem = new ToolStripMenuItem("File");
            this.mnuConnect = new ToolStripMenuItem("Connect", null, this.MnuConnect_Click, "mnuConnect");
            this.mnuDisconnect = new ToolStripMenuItem("Disconnect", null, this.MnuDisconnect_Click, "mnuDisconnect");
            this.mnuReadRecentData = new ToolStripMenuItem("Read Recent Data...", null, this.MnuReadRecentData_Click, "mnuReadRecentData");
            this.mnuReadAllData = new ToolStripMenuItem("Read All Data", null, this.MnuReadAllData_Click, "mnuReadAllData");
            this.mnuLoadData = new ToolStripMenuItem("Load Data File...", null, this.MnuLoadDataFromFile, "mnuLoadData");
            this.mnuSaveData = new ToolStripMenuItem("Save Data...", null, this.MnuSaveData_Click, "mnuSaveData");
            this.MnuMergeFileData = new ToolStripMenuItem("Merge Data File...", null, this.MnuMergeFileData_Click, "MnuMergeFileData");
            this.mnuPrint = new ToolStripMenuItem("Print...", null, this.mnuPrint_Click, "mnuPrint");
            this.mnuQuit = new ToolStripMenuItem("Quit", null, this.MnuQuit, "mnuQuit");
            this.settingsToolStripMenuItem = new ToolStripMenuItem("Settings");
            this.mnuCelsius = new ToolStripMenuItem("Celsius", null, this.mnuCelsius_Click, "mnuCelsius");
            this.mnuFahrenheit = new ToolStripMenuItem("Fahrenheit", null, this.mnuFahrenheit_Click, "mnuFahrenheit");
            this.mnuShowSmooth = new ToolStripMenuItem("Show Smoothed Values", null, this.mnuShowSmooth_Click, "mnuShowSmooth");
            this.mnuShowUnvalidatedValues = new ToolStripMenuItem("Show Unvalidated Values", null, this.mnuShowUnvalidatedValues_Click, "mnuShowUnvalidatedValues");
            this.mnuTechSupport = new ToolStripMenuItem("Tech Support");
            this.mnuCorrectCRCData = new ToolStripMenuItem("Correct CRC of Data", null, this.mnuCorrectCRCData_Click, "mnuCorrectCRCData");
            this.helpToolStripMenuItem = new ToolStripMenuItem("Help", null, this.HelpToolStripMenuItem_Click, "helpToolStripMenuItem");
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
                this.mnuConnect, this.mnuDisconnect, new ToolStripSeparator(), this.mnuReadRecentData, this.mnuReadAllData,
                new ToolStripSeparator(), this.mnuLoadData, this.mnuSaveData, this.MnuMergeFileData, new ToolStripSeparator(),
                this.mnuPrint, new ToolStripSeparator(), this.mnuQuit });
            this.settingsToolStripMenuItem.Name = "settingsToolStripMenuItem";
            this.mnuCelsius.Checked = true;
            this.mnuShowSmooth.Checked = true;
            this.settingsToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
                this.mnuCelsius, this.mnuFahrenheit, new ToolStripSeparator(), this.mnuShowSmooth, this.mnuShowUnvalidatedValues });
            this.mnuTechSupport.Name = "mnuTechSupport";
            this.mnuTechSupport.Visible = false;
            this.mnuTechSupport.DropDownItems.Add(this.mnuCorrectCRCData);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Items.AddRange(new ToolStripItem[] {
                this.fileToolStripMenuItem, this.settingsToolStripMenuItem, this.mnuTechSupport, this.helpToolStripMenuItem });

            // status
            this.statusStrip1 = new StatusStrip();
            this.lblStatus = new ToolStripStatusLabel();
            this.progressBar1 = new ToolStripProgressBar();
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Spring = true;
            this.lblStatus.TextAlign = ContentAlignment.MiddleLeft;
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new Size(200, 16);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Items.AddRange(new ToolStripItem[] { this.lblStatus, this.progressBar1 });

            // dialogs and timers
            this.openFileDialog1 = new OpenFileDialog();
            this.saveFileDialog1 = new SaveFileDialog();
            this.printDialog1 = new PrintDialog();
            this.dlgFacPickFirmware = new OpenFileDialog();
            this.dlgFacPickFirmware.Title = "Select EMU Firmware File";
            this.tmrTechnician = new System.Windows.Forms.Timer(this.components);
            this.tmrTechnician.Interval = 250;
            this.tmrTechnician.Tick += new System.EventHandler(this.TmrTechnician_Tick);
            this.tmrFactory = new System.Windows.Forms.Timer(this.components);
            this.tmrFactory.Interval = 1000;
            this.tmrFactory.Tick += new System.EventHandler(this.TmrFactory_Tick);
            this.tmrShowSensors = new System.Windows.Forms.Timer(this.components);
            this.tmrShowSensors.Interval = 500;
            this.tmrShowSensors.Tick += new System.EventHandler(this.tmrShowSensors_Tick);

            // tabControl1 and its pages
            this.tabControl1 = new TabControl();
            this.tabConnection = new TabPage("Connection") { Name = "tabConnection" };
            this.tabSummaryReport = new TabPage("Summary Report") { Name = "tabSummaryReport" };
            this.tabExceedanceHistory = new TabPage("Exceedance History") { Name = "tabExceedanceHistory" };
            this.tabFlightHistory = new TabPage("Flight History") { Name = "tabFlightHistory" };
            this.tabRawData = new TabPage("Raw Data") { Name = "tabRawData" };
            this.tabTechnician = new TabPage("Technician") { Name = "tabTechnician" };
            this.tabFactory = new TabPage("Factory") { Name = "tabFactory" };
            this.tabFactory2 = new TabPage("Factory 2") { Name = "tabFactory2" };
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.Dock = DockStyle.Fill;
            this.tabControl1.TabPages.AddRange(new TabPage[] {
                this.tabConnection, this.tabSummaryReport, this.tabExceedanceHistory, this.tabFlightHistory,
                this.tabRawData, this.tabTechnician, this.tabFactory, this.tabFactory2 });
            this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.TabControl1_SelectedIndexChanged);
            this.tabControl1.Selecting += new TabControlCancelEventHandler(this.TabControl1_Selecting);

            // 0. tabConnection
            this.richStatus = new RichTextBox();
            this.lblAppVersion = new Label();
            this.richStatus.Name = "richStatus";
            this.richStatus.Dock = DockStyle.Fill;
            this.richStatus.ReadOnly = true;
            this.lblAppVersion.Name = "lblAppVersion";
            this.lblAppVersion.Dock = DockStyle.Bottom;
            this.lblAppVersion.Height = 24;
            this.tabConnection.Controls.Add(this.richStatus);
            this.tabConnection.Controls.Add(this.lblAppVersion);

            // 1. tabSummaryReport: the EMU's details, then a table of rotor / engine / CHT / oil temperature
            this.lblSWVersion = new Label() { Name = "lblSWVersion" };
            this.lblTodaysDate = new Label() { Name = "lblTodaysDate" };
            this.lblTotalRecordTime = new Label() { Name = "lblTotalRecordTime" };
            this.lblLastReset = new Label() { Name = "lblLastReset" };
            this.lblACType = new Label() { Name = "lblACType" };
            this.lblACSerial = new Label() { Name = "lblACSerial" };
            this.lblRotorFreqExceedFlag = new Label() { Name = "lblRotorFreqExceedFlag" };
            this.lblEngineFreqExceedFlag = new Label() { Name = "lblEngineFreqExceedFlag" };
            this.lblCHTExceedFlag = new Label() { Name = "lblCHTExceedFlag" };
            this.lblOilTempExceedFlag = new Label() { Name = "lblOilTempExceedFlag" };
            this.lblRotorLimit = new Label() { Name = "lblRotorLimit" };
            this.lblEngineLimit = new Label() { Name = "lblEngineLimit" };
            this.lblCHTLimit = new Label() { Name = "lblCHTLimit" };
            this.lblOTLimit = new Label() { Name = "lblOTLimit" };
            this.lblRotorMax1 = new Label() { Name = "lblRotorMax1" };
            this.lblEngineMax1 = new Label() { Name = "lblEngineMax1" };
            this.lblCHTMax1 = new Label() { Name = "lblCHTMax1" };
            this.lblOTMax1 = new Label() { Name = "lblOTMax1" };
            this.lblRotorMax1Time = new Label() { Name = "lblRotorMax1Time" };
            this.lblEngineMax1Time = new Label() { Name = "lblEngineMax1Time" };
            this.lblCHTMax1Time = new Label() { Name = "lblCHTMax1Time" };
            this.lblOTMax1Time = new Label() { Name = "lblOTMax1Time" };
            this.lblRotorMax2 = new Label() { Name = "lblRotorMax2" };
            this.lblEngineMax2 = new Label() { Name = "lblEngineMax2" };
            this.lblCHTMax2 = new Label() { Name = "lblCHTMax2" };
            this.lblOTMax2 = new Label() { Name = "lblOTMax2" };
            this.lblRotorMax2Time = new Label() { Name = "lblRotorMax2Time" };
            this.lblEngineMax2Time = new Label() { Name = "lblEngineMax2Time" };
            this.lblCHTMax2Time = new Label() { Name = "lblCHTMax2Time" };
            this.lblOTMax2Time = new Label() { Name = "lblOTMax2Time" };
            this.lblRotorMax3 = new Label() { Name = "lblRotorMax3" };
            this.lblEngineMax3 = new Label() { Name = "lblEngineMax3" };
            this.lblCHTMax3 = new Label() { Name = "lblCHTMax3" };
            this.lblOTMax3 = new Label() { Name = "lblOTMax3" };
            this.lblRotorMax3Time = new Label() { Name = "lblRotorMax3Time" };
            this.lblEngineMax3Time = new Label() { Name = "lblEngineMax3Time" };
            this.lblCHTMax3Time = new Label() { Name = "lblCHTMax3Time" };
            this.lblOTMax3Time = new Label() { Name = "lblOTMax3Time" };
            this.lblRotorFreqExcCount = new Label() { Name = "lblRotorFreqExcCount" };
            this.lblEngineFreqExcCount = new Label() { Name = "lblEngineFreqExcCount" };
            this.lblCHTExcCount = new Label() { Name = "lblCHTExcCount" };
            this.lblOilTempExcCount = new Label() { Name = "lblOilTempExcCount" };
            this.layoutSummary = new TableLayoutPanel();
            this.layoutSummary.Name = "layoutSummary";
            this.layoutSummary.Location = new Point(12, 12);
            this.layoutSummary.AutoSize = true;
            this.layoutSummary.ColumnCount = 5;
            Label[][] summaryRows = new Label[][] {
                new Label[] { this.lblSWVersion }, new Label[] { this.lblTodaysDate }, new Label[] { this.lblTotalRecordTime },
                new Label[] { this.lblLastReset }, new Label[] { this.lblACType }, new Label[] { this.lblACSerial },
                new Label[] { new Label() { Text = " " } },
                new Label[] { new Label(), new Label() { Text = "Rotor" }, new Label() { Text = "Engine" },
                              new Label() { Text = "CHT" }, new Label() { Text = "Oil Temp" } },
                new Label[] { new Label() { Text = "Exceedance Flag" }, this.lblRotorFreqExceedFlag, this.lblEngineFreqExceedFlag,
                              this.lblCHTExceedFlag, this.lblOilTempExceedFlag },
                new Label[] { new Label() { Text = "Limit" }, this.lblRotorLimit, this.lblEngineLimit, this.lblCHTLimit, this.lblOTLimit },
                new Label[] { new Label() { Text = "Max 1" }, this.lblRotorMax1, this.lblEngineMax1, this.lblCHTMax1, this.lblOTMax1 },
                new Label[] { new Label() { Text = "Max 1 Time" }, this.lblRotorMax1Time, this.lblEngineMax1Time, this.lblCHTMax1Time, this.lblOTMax1Time },
                new Label[] { new Label() { Text = "Max 2" }, this.lblRotorMax2, this.lblEngineMax2, this.lblCHTMax2, this.lblOTMax2 },
                new Label[] { new Label() { Text = "Max 2 Time" }, this.lblRotorMax2Time, this.lblEngineMax2Time, this.lblCHTMax2Time, this.lblOTMax2Time },
                new Label[] { new Label() { Text = "Max 3" }, this.lblRotorMax3, this.lblEngineMax3, this.lblCHTMax3, this.lblOTMax3 },
                new Label[] { new Label() { Text = "Max 3 Time" }, this.lblRotorMax3Time, this.lblEngineMax3Time, this.lblCHTMax3Time, this.lblOTMax3Time },
                new Label[] { new Label() { Text = "Exceedance Count" }, this.lblRotorFreqExcCount, this.lblEngineFreqExcCount,
                              this.lblCHTExcCount, this.lblOilTempExcCount } };
            this.layoutSummary.RowCount = summaryRows.Length;
            for (int row = 0; row < summaryRows.Length; row++)
            {
                for (int col = 0; col < summaryRows[row].Length; col++)
                {
                    summaryRows[row][col].AutoSize = true;
                    summaryRows[row][col].Margin = new Padding(3, 3, 24, 3);
                    this.layoutSummary.Controls.Add(summaryRows[row][col], col, row);
                }
                if (summaryRows[row].Length == 1)
                    this.layoutSummary.SetColumnSpan(summaryRows[row][0], 5);
            }
            this.tabSummaryReport.AutoScroll = true;
            this.tabSummaryReport.Controls.Add(this.layoutSummary);

            // 2. tabExceedanceHistory: exceedance labels on the left, graphs and table on the right
            this.pnlExceedances = new Panel();
            this.lblNoExceedances = new Label();
            this.tabExcGraphData = new TabControl();
            this.tabExcEngine = new TabPage("Engine") { Name = "tabExcEngine" };
            this.tabExcTemps = new TabPage("Temperatures") { Name = "tabExcTemps" };
            this.tabExcPressure = new TabPage("Pressures") { Name = "tabExcPressure" };
            this.tabExcEGT = new TabPage("EGT") { Name = "tabExcEGT" };
            this.tabData = new TabPage("Data") { Name = "tabData" };
            this.plotExcEngine = new Chart();
            this.plotExcTemps = new Chart();
            this.plotExcPressure = new Chart();
            this.plotExcEGTs = new Chart();
            this.tblExceed = new DataGridView();
            this.lblExcFlightHdr1 = new Label();
            this.lblExcFlightHdr2 = new Label();
            this.lblExcFlightHdr3 = new Label();
            this.lblExcFlightHdr4 = new Label();
            this.lblExcFlightHdr5 = new Label();
            this.pnlExceedances.Name = "pnlExceedances";
            this.pnlExceedances.Dock = DockStyle.Left;
            this.pnlExceedances.Width = 330;
            this.pnlExceedances.AutoScroll = true;
            this.lblNoExceedances.Name = "lblNoExceedances";
            this.lblNoExceedances.Text = "No exceedances found.";
            this.lblNoExceedances.AutoSize = true;
            this.lblNoExceedances.Location = new Point(350, 20);
            this.lblNoExceedances.Visible = false;
            this.tabExcGraphData.Name = "tabExcGraphData";
            this.tabExcGraphData.Dock = DockStyle.Fill;
            this.tabExcGraphData.TabPages.AddRange(new TabPage[] {
                this.tabExcEngine, this.tabExcTemps, this.tabExcPressure, this.tabExcEGT, this.tabData });
            this.tabExceedanceHistory.Controls.Add(this.tabExcGraphData);
            this.tabExceedanceHistory.Controls.Add(this.pnlExceedances);
            this.tabExceedanceHistory.Controls.Add(this.lblNoExceedances);

            // 3. tabFlightHistory: flight labels on the left, graphs and table on the right
            this.pnlFlights = new Panel();
            this.lblNoFlightData = new Label();
            this.tabFlightGraphData = new TabControl();
            this.tabFHEngine = new TabPage("Engine") { Name = "tabFHEngine" };
            this.tabFHTemps = new TabPage("Temperatures") { Name = "tabFHTemps" };
            this.tabFHPressure = new TabPage("Pressures") { Name = "tabFHPressure" };
            this.tabFHEGT = new TabPage("EGT") { Name = "tabFHEGT" };
            this.tabFlightData = new TabPage("Data") { Name = "tabFlightData" };
            this.plotEngine = new Chart();
            this.plotTemps = new Chart();
            this.plotPressure = new Chart();
            this.plotEGTs = new Chart();
            this.tblFlight = new DataGridView();
            this.lblFlightHeader1 = new Label();
            this.lblFlightHeader2 = new Label();
            this.lblFlightHeader3 = new Label();
            this.lblFlightHeader4 = new Label();
            this.lblFlightHeader5 = new Label();
            this.pnlFlights.Name = "pnlFlights";
            this.pnlFlights.Dock = DockStyle.Left;
            this.pnlFlights.Width = 330;
            this.pnlFlights.AutoScroll = true;
            this.lblNoFlightData.Name = "lblNoFlightData";
            this.lblNoFlightData.Text = "No flight data.";
            this.lblNoFlightData.AutoSize = true;
            this.lblNoFlightData.Location = new Point(350, 20);
            this.lblNoFlightData.Visible = false;
            this.tabFlightGraphData.Name = "tabFlightGraphData";
            this.tabFlightGraphData.Dock = DockStyle.Fill;
            this.tabFlightGraphData.TabPages.AddRange(new TabPage[] {
                this.tabFHEngine, this.tabFHTemps, this.tabFHPressure, this.tabFHEGT, this.tabFlightData });
            this.tabFlightHistory.Controls.Add(this.tabFlightGraphData);
            this.tabFlightHistory.Controls.Add(this.pnlFlights);
            this.tabFlightHistory.Controls.Add(this.lblNoFlightData);

            // the graph pages: a header label on top, the chart filling the rest; "Outside Temp" on the secondary Y axis
            Chart[] charts = { this.plotExcEngine, this.plotExcTemps, this.plotExcPressure, this.plotExcEGTs,
                               this.plotEngine, this.plotTemps, this.plotPressure, this.plotEGTs };
            string[] chartNames = { "plotExcEngine", "plotExcTemps", "plotExcPressure", "plotExcEGTs",
                                    "plotEngine", "plotTemps", "plotPressure", "plotEGTs" };
            TabPage[] chartPages = { this.tabExcEngine, this.tabExcTemps, this.tabExcPressure, this.tabExcEGT,
                                     this.tabFHEngine, this.tabFHTemps, this.tabFHPressure, this.tabFHEGT };
            Label[] chartHeaders = { this.lblExcFlightHdr1, this.lblExcFlightHdr2, this.lblExcFlightHdr3, this.lblExcFlightHdr4,
                                     this.lblFlightHeader1, this.lblFlightHeader2, this.lblFlightHeader3, this.lblFlightHeader4 };
            string[][] seriesNames = {
                new string[] { "Engine %", "Rotor %", "Governor" },
                new string[] { "CHT", "Oil Temp", "Outside Temp" },
                new string[] { "Manifold Pressure", "Ambient Pressure" },
                new string[] { "EGT1", "EGT2", "EGT3", "EGT4", "EGT5", "EGT6" } };
            for (int i = 0; i < charts.Length; i++)
            {
                charts[i].Name = chartNames[i];
                charts[i].Dock = DockStyle.Fill;
                charts[i].ChartAreas.Add(new ChartArea("ChartArea1"));
                foreach (string name in seriesNames[i % 4])
                {
                    Series series = new Series(name);
                    series.XValueType = ChartValueType.DateTime;
                    if (name == "Outside Temp")
                        series.YAxisType = AxisType.Secondary;
                    charts[i].Series.Add(series);
                }
                chartHeaders[i].Dock = DockStyle.Top;
                chartHeaders[i].Height = 24;
                chartPages[i].Controls.Add(charts[i]);
                chartPages[i].Controls.Add(chartHeaders[i]);
            }
            this.lblExcFlightHdr1.Name = "lblExcFlightHdr1";
            this.lblExcFlightHdr2.Name = "lblExcFlightHdr2";
            this.lblExcFlightHdr3.Name = "lblExcFlightHdr3";
            this.lblExcFlightHdr4.Name = "lblExcFlightHdr4";
            this.lblFlightHeader1.Name = "lblFlightHeader1";
            this.lblFlightHeader2.Name = "lblFlightHeader2";
            this.lblFlightHeader3.Name = "lblFlightHeader3";
            this.lblFlightHeader4.Name = "lblFlightHeader4";

            // the data pages and the other tables: read-only, filling their page; Tag holds the first record
            this.tblRawData = new DataGridView();
            this.tblSensorData = new DataGridView();
            DataGridView[] tables = { this.tblExceed, this.tblFlight, this.tblRawData, this.tblSensorData };
            string[] tableNames = { "tblExceed", "tblFlight", "tblRawData", "tblSensorData" };
            for (int i = 0; i < tables.Length; i++)
            {
                ((System.ComponentModel.ISupportInitialize)(tables[i])).BeginInit();
                tables[i].Name = tableNames[i];
                tables[i].Dock = DockStyle.Fill;
                tables[i].ReadOnly = true;
                tables[i].AllowUserToAddRows = false;
                tables[i].AllowUserToDeleteRows = false;
                tables[i].Tag = 0;
            }
            this.lblExcFlightHdr5.Name = "lblExcFlightHdr5";
            this.lblExcFlightHdr5.Dock = DockStyle.Top;
            this.lblExcFlightHdr5.Height = 24;
            this.tabData.Controls.Add(this.tblExceed);
            this.tabData.Controls.Add(this.lblExcFlightHdr5);
            this.lblFlightHeader5.Name = "lblFlightHeader5";
            this.lblFlightHeader5.Dock = DockStyle.Top;
            this.lblFlightHeader5.Height = 24;
            this.tabFlightData.Controls.Add(this.tblFlight);
            this.tabFlightData.Controls.Add(this.lblFlightHeader5);

            // 4. tabRawData
            this.lblRawAircraftType = new Label() { Name = "lblRawAircraftType", AutoSize = true, Margin = new Padding(3, 6, 30, 3) };
            this.lblRawAircraftSerial = new Label() { Name = "lblRawAircraftSerial", AutoSize = true, Margin = new Padding(3, 6, 30, 3) };
            this.lblRawDate = new Label() { Name = "lblRawDate", AutoSize = true, Margin = new Padding(3, 6, 30, 3) };
            this.flowRawHeader = new FlowLayoutPanel();
            this.flowRawHeader.Name = "flowRawHeader";
            this.flowRawHeader.Dock = DockStyle.Top;
            this.flowRawHeader.Height = 28;
            this.flowRawHeader.Controls.AddRange(new Control[] { this.lblRawAircraftType, this.lblRawAircraftSerial, this.lblRawDate });
            this.tabRawData.Controls.Add(this.tblRawData);
            this.tabRawData.Controls.Add(this.flowRawHeader);

            // 5. tabTechnician
            this.lblMechEMUID = new Label() { Name = "lblMechEMUID", AutoSize = true, Location = new Point(12, 12) };
            this.lblTechAircraftType = new Label() { Name = "lblTechAircraftType", AutoSize = true, Location = new Point(12, 36) };
            this.lblTechAircraftSerial = new Label() { Name = "lblTechAircraftSerial", AutoSize = true, Location = new Point(12, 60) };
            this.lblEMUDateTimeValue = new Label() { Name = "lblEMUDateTimeValue", AutoSize = true, Location = new Point(12, 96) };
            this.lblTechDiff = new Label() { Name = "lblTechDiff", AutoSize = true, Location = new Point(12, 120) };
            this.btnSetEmuDateTime = new Button() { Name = "btnSetEmuDateTime", Text = "Set EMU Date and Time", Location = new Point(12, 148), Size = new Size(420, 28) };
            this.btnMechanicsReset = new Button() { Name = "btnMechanicsReset", Text = "Mechanic's Reset", Location = new Point(12, 186), Size = new Size(200, 28) };
            this.btnCalibrateRTC = new Button() { Name = "btnCalibrateRTC", Text = "RTC Internal Calibration", Location = new Point(12, 224), Size = new Size(200, 28) };
            this.txtCalibrationProgress = new TextBox() { Name = "txtCalibrationProgress", ReadOnly = true, Location = new Point(224, 228), Size = new Size(500, 24) };
            this.grpSetNewID = new GroupBox() { Name = "grpSetNewID", Text = "Set New EMU ID", Location = new Point(12, 270), Size = new Size(420, 130) };
            this.cboAircraftType = new ComboBox() { Name = "cboAircraftType", DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(120, 24), Size = new Size(280, 24) };
            this.txtTechAircraftSerial = new TextBox() { Name = "txtTechAircraftSerial", Location = new Point(120, 58), Size = new Size(160, 24) };
            this.btnSetEMUID = new Button() { Name = "btnSetEMUID", Text = "Set EMU ID", Location = new Point(120, 92), Size = new Size(160, 28) };
            this.btnSetEmuDateTime.Click += new System.EventHandler(this.BtnSetEmuDateTime_Click);
            this.btnMechanicsReset.Click += new System.EventHandler(this.btnMechanicsReset_Click);
            this.btnCalibrateRTC.Click += new System.EventHandler(this.btnCalibrateRTC_Click);
            this.cboAircraftType.SelectedIndexChanged += new System.EventHandler(this.cboAircraftType_SelectedIndexChanged);
            this.txtTechAircraftSerial.TextChanged += new System.EventHandler(this.txtTechAircraftSerial_TextChanged);
            this.btnSetEMUID.Click += new System.EventHandler(this.BtnSetEMUID_Click);
            this.grpSetNewID.Controls.AddRange(new Control[] {
                new Label() { Text = "Aircraft Type:", AutoSize = true, Location = new Point(10, 28) }, this.cboAircraftType,
                new Label() { Text = "Serial Number:", AutoSize = true, Location = new Point(10, 62) }, this.txtTechAircraftSerial,
                this.btnSetEMUID });
            this.tabTechnician.Controls.AddRange(new Control[] {
                this.lblMechEMUID, this.lblTechAircraftType, this.lblTechAircraftSerial, this.lblEMUDateTimeValue, this.lblTechDiff,
                this.btnSetEmuDateTime, this.btnMechanicsReset, this.btnCalibrateRTC, this.txtCalibrationProgress, this.grpSetNewID });

            // 6. tabFactory
            this.lblFacCurrentEMUID = new Label() { Name = "lblFacCurrentEMUID", AutoSize = true, Location = new Point(12, 12) };
            this.lblFacAircraftType = new Label() { Name = "lblFacAircraftType", AutoSize = true, Location = new Point(12, 36) };
            this.cboFacAircraftType = new ComboBox() { Name = "cboFacAircraftType", DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(120, 66), Size = new Size(280, 24) };
            this.txtFacAircraftSerial = new TextBox() { Name = "txtFacAircraftSerial", Location = new Point(120, 100), Size = new Size(160, 24) };
            this.btnFacSetEMUID = new Button() { Name = "btnFacSetEMUID", Text = "Set EMU ID", Location = new Point(290, 98), Size = new Size(110, 28) };
            this.btnClearEMUID = new Button() { Name = "btnClearEMUID", Text = "Clear EMU ID", Location = new Point(410, 98), Size = new Size(110, 28) };
            this.grpSetLimits = new GroupBox() { Name = "grpSetLimits", Text = "Limits", Location = new Point(12, 140), Size = new Size(520, 175) };
            this.lblFacRotorLimit = new Label() { Name = "lblFacRotorLimit", AutoSize = true, Location = new Point(10, 44) };
            this.lblFacEngineLimit = new Label() { Name = "lblFacEngineLimit", AutoSize = true, Location = new Point(10, 68) };
            this.lblFacCHTLimit = new Label() { Name = "lblFacCHTLimit", AutoSize = true, Location = new Point(10, 92) };
            this.lblFacOTLimit = new Label() { Name = "lblFacOTLimit", AutoSize = true, Location = new Point(10, 116) };
            this.lblFacCurRotorLimit = new Label() { Name = "lblFacCurRotorLimit", AutoSize = true, Location = new Point(270, 44) };
            this.lblFacCurEngLimit = new Label() { Name = "lblFacCurEngLimit", AutoSize = true, Location = new Point(270, 68) };
            this.lblFacCurCHTLimit = new Label() { Name = "lblFacCurCHTLimit", AutoSize = true, Location = new Point(270, 92) };
            this.lblFacCurOTlimit = new Label() { Name = "lblFacCurOTlimit", AutoSize = true, Location = new Point(270, 116) };
            this.btnFacSetLimits = new Button() { Name = "btnFacSetLimits", Text = "Set Limits", Location = new Point(10, 140), Size = new Size(140, 28) };
            this.grpRTCCallibration = new GroupBox() { Name = "grpRTCCallibration", Text = "RTC Calibration", Location = new Point(560, 12), Size = new Size(600, 380) };
            this.btnRTCStartCallibrate = new Button() { Name = "btnRTCStartCallibrate", Text = "Start Calibration", Location = new Point(10, 24), Size = new Size(180, 28) };
            this.btnRTCFinishCalibration = new Button() { Name = "btnRTCFinishCalibration", Text = "Finish Calibration", Location = new Point(200, 24), Size = new Size(180, 28) };
            this.btnUpdateRTCCalibration = new Button() { Name = "btnUpdateRTCCalibration", Text = "Update Calibration", Location = new Point(390, 24), Size = new Size(180, 28) };
            this.txtNewCIR = new TextBox() { Name = "txtNewCIR", Location = new Point(90, 62), Size = new Size(80, 24) };
            this.txtNewTCR = new TextBox() { Name = "txtNewTCR", Location = new Point(270, 62), Size = new Size(80, 24) };
            this.lblMechTimeDifference = new Label() { Name = "lblMechTimeDifference", AutoSize = true, Location = new Point(10, 98) };
            this.lblCurCIC = new Label() { Name = "lblCurCIC", AutoSize = true, Location = new Point(220, 98) };
            this.lblTempTCR = new Label() { Name = "lblTempTCR", AutoSize = true, Location = new Point(360, 98) };
            this.lblCalibrationStarted = new Label() { Name = "lblCalibrationStarted", AutoSize = true, Location = new Point(10, 124) };
            this.txtCalibSearch = new TextBox() { Name = "txtCalibSearch", Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Location = new Point(10, 190), Size = new Size(580, 180) };
            this.btnClearEMUData = new Button() { Name = "btnClearEMUData", Text = "Clear EMU Data", Location = new Point(12, 330), Size = new Size(160, 28) };
            this.btnCloneEMU = new Button() { Name = "btnCloneEMU", Text = "Clone EMU...", Location = new Point(182, 330), Size = new Size(160, 28) };
            this.btnFacResetBootMode = new Button() { Name = "btnFacResetBootMode", Text = "Reset Boot Mode", Location = new Point(352, 330), Size = new Size(160, 28) };
            this.txtFacFirmwareFile = new TextBox() { Name = "txtFacFirmwareFile", Location = new Point(120, 374), Size = new Size(300, 24) };
            this.btnFacBrowse = new Button() { Name = "btnFacBrowse", Text = "Browse...", Location = new Point(430, 372), Size = new Size(100, 28) };
            this.btnFacUpdateFirmware = new Button() { Name = "btnFacUpdateFirmware", Text = "Update Firmware", Location = new Point(120, 406), Size = new Size(160, 28) };
            this.cboFacAircraftType.SelectedIndexChanged += new System.EventHandler(this.cboFacAircraftType_SelectedIndexChanged);
            this.txtFacAircraftSerial.TextChanged += new System.EventHandler(this.txtFacAircraftSerial_TextChanged);
            this.btnFacSetEMUID.Click += new System.EventHandler(this.BtnFacSetEMUID_Click);
            this.btnClearEMUID.Click += new System.EventHandler(this.BtnClearEMUID_Click);
            this.btnFacSetLimits.Click += new System.EventHandler(this.BtnFacSetLimits_Click);
            this.btnRTCStartCallibrate.Click += new System.EventHandler(this.btnRTCStartCallibrate_Click);
            this.btnRTCFinishCalibration.Click += new System.EventHandler(this.btnRTCFinishCalibration_Click);
            this.btnUpdateRTCCalibration.Click += new System.EventHandler(this.btnUpdateRTCCalibration_Click);
            this.txtNewCIR.TextChanged += new System.EventHandler(this.txtNewCIR_TextChanged);
            this.txtNewTCR.TextChanged += new System.EventHandler(this.txtNewTCR_TextChanged);
            this.btnClearEMUData.Click += new System.EventHandler(this.BtnClearEMUData_Click);
            this.btnCloneEMU.Click += new System.EventHandler(this.btnCloneEMU_Click);
            this.btnFacResetBootMode.Click += new System.EventHandler(this.BtnFacResetBootMode_Click);
            this.btnFacBrowse.Click += new System.EventHandler(this.BtnFacBrowse_Click);
            this.btnFacUpdateFirmware.Click += new System.EventHandler(this.BtnFacUpdateFirmware_Click);
            this.grpSetLimits.Controls.AddRange(new Control[] {
                new Label() { Text = "New limits:", AutoSize = true, Location = new Point(10, 20) },
                new Label() { Text = "Current limits in the EMU:", AutoSize = true, Location = new Point(270, 20) },
                this.lblFacRotorLimit, this.lblFacEngineLimit, this.lblFacCHTLimit, this.lblFacOTLimit,
                this.lblFacCurRotorLimit, this.lblFacCurEngLimit, this.lblFacCurCHTLimit, this.lblFacCurOTlimit, this.btnFacSetLimits });
            this.grpRTCCallibration.Controls.AddRange(new Control[] {
                this.btnRTCStartCallibrate, this.btnRTCFinishCalibration, this.btnUpdateRTCCalibration,
                new Label() { Text = "New CIR:", AutoSize = true, Location = new Point(10, 66) }, this.txtNewCIR,
                new Label() { Text = "New TCR:", AutoSize = true, Location = new Point(190, 66) }, this.txtNewTCR,
                this.lblMechTimeDifference, this.lblCurCIC, this.lblTempTCR, this.lblCalibrationStarted, this.txtCalibSearch });
            this.tabFactory.Controls.AddRange(new Control[] {
                this.lblFacCurrentEMUID, this.lblFacAircraftType,
                new Label() { Text = "Aircraft Type:", AutoSize = true, Location = new Point(12, 70) }, this.cboFacAircraftType,
                new Label() { Text = "Serial Number:", AutoSize = true, Location = new Point(12, 104) }, this.txtFacAircraftSerial,
                this.btnFacSetEMUID, this.btnClearEMUID, this.grpSetLimits, this.grpRTCCallibration,
                this.btnClearEMUData, this.btnCloneEMU, this.btnFacResetBootMode,
                new Label() { Text = "Firmware File:", AutoSize = true, Location = new Point(12, 378) }, this.txtFacFirmwareFile,
                this.btnFacBrowse, this.btnFacUpdateFirmware });

            // 7. tabFactory2: buttons and sample rate on top, converted values below them, the recorded table filling the rest
            this.pnlFactory2Top = new Panel() { Name = "pnlFactory2Top", Dock = DockStyle.Top, Height = 40 };
            this.btnReadSensorValues = new Button() { Name = "btnReadSensorValues", Text = "Read Sensor Values", Location = new Point(8, 6), Size = new Size(170, 28) };
            this.btnReadSensorValRepeatedly = new Button() { Name = "btnReadSensorValRepeatedly", Text = "Start Recording", Location = new Point(188, 6), Size = new Size(170, 28) };
            this.cboSampleRate = new ComboBox() { Name = "cboSampleRate", DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(470, 8), Size = new Size(120, 24) };
            this.txtConvValues = new TextBox() { Name = "txtConvValues", Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Top, Height = 120 };
            this.btnReadSensorValues.Click += new System.EventHandler(this.btnReadSensorValues_Click);
            this.btnReadSensorValRepeatedly.Click += new System.EventHandler(this.btnReadSensorValRepeatedly_Click);
            this.cboSampleRate.SelectedIndexChanged += new System.EventHandler(this.cboSampleRate_SelectedIndexChanged);
            this.pnlFactory2Top.Controls.AddRange(new Control[] {
                this.btnReadSensorValues, this.btnReadSensorValRepeatedly,
                new Label() { Text = "Sample Rate:", AutoSize = true, Location = new Point(380, 12) }, this.cboSampleRate });
            this.tabFactory2.Controls.Add(this.tblSensorData);
            this.tabFactory2.Controls.Add(this.txtConvValues);
            this.tabFactory2.Controls.Add(this.pnlFactory2Top);

            foreach (DataGridView table in tables)
                ((System.ComponentModel.ISupportInitialize)(table)).EndInit();

            // Form1
            this.ClientSize = new Size(1200, 800);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "Form1";
            this.Text = "R22 / R44 EMU";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.Shown += new System.EventHandler(this.Form1_Shown);
            this.FormClosing += new FormClosingEventHandler(this.Form1_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private MenuStrip menuStrip1;
        private ToolStripMenuItem fileToolStripMenuItem;
        private ToolStripMenuItem mnuConnect;
        private ToolStripMenuItem mnuDisconnect;
        private ToolStripMenuItem mnuReadRecentData;
        private ToolStripMenuItem mnuReadAllData;
        private ToolStripMenuItem mnuLoadData;
        private ToolStripMenuItem mnuSaveData;
        private ToolStripMenuItem MnuMergeFileData;
        private ToolStripMenuItem mnuPrint;
        private ToolStripMenuItem mnuQuit;
        private ToolStripMenuItem settingsToolStripMenuItem;
        private ToolStripMenuItem mnuCelsius;
        private ToolStripMenuItem mnuFahrenheit;
        private ToolStripMenuItem mnuShowSmooth;
        private ToolStripMenuItem mnuShowUnvalidatedValues;
        private ToolStripMenuItem mnuTechSupport;
        private ToolStripMenuItem mnuCorrectCRCData;
        private ToolStripMenuItem helpToolStripMenuItem;
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel lblStatus;
        private ToolStripProgressBar progressBar1;
        private OpenFileDialog openFileDialog1;
        private SaveFileDialog saveFileDialog1;
        private PrintDialog printDialog1;
        private OpenFileDialog dlgFacPickFirmware;
        private System.Windows.Forms.Timer tmrTechnician;
        private System.Windows.Forms.Timer tmrFactory;
        private System.Windows.Forms.Timer tmrShowSensors;
        private TabControl tabControl1;
        private TabPage tabConnection;
        private TabPage tabSummaryReport;
        private TabPage tabExceedanceHistory;
        private TabPage tabFlightHistory;
        private TabPage tabRawData;
        private TabPage tabTechnician;
        private TabPage tabFactory;
        private TabPage tabFactory2;
        // tabConnection
        private RichTextBox richStatus;
        private Label lblAppVersion;
        // tabSummaryReport
        private TableLayoutPanel layoutSummary;
        private Label lblSWVersion;
        private Label lblTodaysDate;
        private Label lblTotalRecordTime;
        private Label lblLastReset;
        private Label lblACType;
        private Label lblACSerial;
        private Label lblRotorFreqExceedFlag;
        private Label lblEngineFreqExceedFlag;
        private Label lblCHTExceedFlag;
        private Label lblOilTempExceedFlag;
        private Label lblRotorLimit;
        private Label lblEngineLimit;
        private Label lblCHTLimit;
        private Label lblOTLimit;
        private Label lblRotorMax1;
        private Label lblRotorMax2;
        private Label lblRotorMax3;
        private Label lblRotorMax1Time;
        private Label lblRotorMax2Time;
        private Label lblRotorMax3Time;
        private Label lblEngineMax1;
        private Label lblEngineMax2;
        private Label lblEngineMax3;
        private Label lblEngineMax1Time;
        private Label lblEngineMax2Time;
        private Label lblEngineMax3Time;
        private Label lblCHTMax1;
        private Label lblCHTMax2;
        private Label lblCHTMax3;
        private Label lblCHTMax1Time;
        private Label lblCHTMax2Time;
        private Label lblCHTMax3Time;
        private Label lblOTMax1;
        private Label lblOTMax2;
        private Label lblOTMax3;
        private Label lblOTMax1Time;
        private Label lblOTMax2Time;
        private Label lblOTMax3Time;
        private Label lblRotorFreqExcCount;
        private Label lblEngineFreqExcCount;
        private Label lblCHTExcCount;
        private Label lblOilTempExcCount;
        // tabExceedanceHistory
        private Panel pnlExceedances;
        private Label lblNoExceedances;
        private TabControl tabExcGraphData;
        private TabPage tabExcEngine;
        private TabPage tabExcTemps;
        private TabPage tabExcPressure;
        private TabPage tabExcEGT;
        private TabPage tabData;
        private Chart plotExcEngine;
        private Chart plotExcTemps;
        private Chart plotExcPressure;
        private Chart plotExcEGTs;
        private DataGridView tblExceed;
        private Label lblExcFlightHdr1;
        private Label lblExcFlightHdr2;
        private Label lblExcFlightHdr3;
        private Label lblExcFlightHdr4;
        private Label lblExcFlightHdr5;
        // tabFlightHistory
        private Panel pnlFlights;
        private Label lblNoFlightData;
        private TabControl tabFlightGraphData;
        private TabPage tabFHEngine;
        private TabPage tabFHTemps;
        private TabPage tabFHPressure;
        private TabPage tabFHEGT;
        private TabPage tabFlightData;
        private Chart plotEngine;
        private Chart plotTemps;
        private Chart plotPressure;
        private Chart plotEGTs;
        private DataGridView tblFlight;
        private Label lblFlightHeader1;
        private Label lblFlightHeader2;
        private Label lblFlightHeader3;
        private Label lblFlightHeader4;
        private Label lblFlightHeader5;
        // tabRawData
        private FlowLayoutPanel flowRawHeader;
        private DataGridView tblRawData;
        private Label lblRawAircraftType;
        private Label lblRawAircraftSerial;
        private Label lblRawDate;
        // tabTechnician
        private Label lblMechEMUID;
        private Label lblTechAircraftType;
        private Label lblTechAircraftSerial;
        private Label lblEMUDateTimeValue;
        private Label lblTechDiff;
        private Button btnSetEmuDateTime;
        private Button btnMechanicsReset;
        private Button btnCalibrateRTC;
        private TextBox txtCalibrationProgress;
        private GroupBox grpSetNewID;
        private ComboBox cboAircraftType;
        private TextBox txtTechAircraftSerial;
        private Button btnSetEMUID;
        // tabFactory
        private Label lblFacCurrentEMUID;
        private Label lblFacAircraftType;
        private ComboBox cboFacAircraftType;
        private TextBox txtFacAircraftSerial;
        private Button btnFacSetEMUID;
        private Button btnClearEMUID;
        private GroupBox grpSetLimits;
        private Label lblFacRotorLimit;
        private Label lblFacEngineLimit;
        private Label lblFacCHTLimit;
        private Label lblFacOTLimit;
        private Label lblFacCurRotorLimit;
        private Label lblFacCurEngLimit;
        private Label lblFacCurCHTLimit;
        private Label lblFacCurOTlimit;
        private Button btnFacSetLimits;
        private GroupBox grpRTCCallibration;
        private Button btnRTCStartCallibrate;
        private Button btnRTCFinishCalibration;
        private Button btnUpdateRTCCalibration;
        private TextBox txtNewCIR;
        private TextBox txtNewTCR;
        private Label lblMechTimeDifference;
        private Label lblCalibrationStarted;
        private Label lblCurCIC;
        private Label lblTempTCR;
        private TextBox txtCalibSearch;
        private Button btnClearEMUData;
        private Button btnCloneEMU;
        private Button btnFacResetBootMode;
        private TextBox txtFacFirmwareFile;
        private Button btnFacBrowse;
        private Button btnFacUpdateFirmware;
        // tabFactory2
        private Panel pnlFactory2Top;
        private Button btnReadSensorValues;
        private Button btnReadSensorValRepeatedly;
        private ComboBox cboSampleRate;
        private TextBox txtConvValues;
        private DataGridView tblSensorData;
    }
}
