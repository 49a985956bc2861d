/*
 * A fixed-size dialog with two date-time pickers in the "dd-MM-yyyy HH:mm:ss" format, one for a
 * start time and one for a stop time. dtStart and dtStop read and write the pickers directly, so a
 * caller can preset both and read them back once ShowDialog returns OK. The two buttons close the
 * dialog through their DialogResult.
 */
using System;
using System.Windows.Forms;

namespace R22R44_EMU
{
    // Asks for the date range of the records to read from the EMU
    public class frmReadDateRange : Form
    {
        private readonly DateTimePicker dtpStart = new DateTimePicker();
        private readonly DateTimePicker dtpStop = new DateTimePicker();

        /// <summary>
        /// Setting a value outside the picker's MinDate to MaxDate range throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public DateTime dtStart
        {
            get { return dtpStart.Value; }
            set { dtpStart.Value = value; }
        }

        public DateTime dtStop
        {
            get { return dtpStop.Value; }
            set { dtpStop.Value = value; }
        }

        public frmReadDateRange()
        {
            Text = "Read Recent Data";
            ClientSize = new System.Drawing.Size(320, 130);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            foreach (DateTimePicker dtp in new DateTimePicker[] { dtpStart, dtpStop })
            {
                dtp.Format = DateTimePickerFormat.Custom;
                dtp.CustomFormat = "dd-MM-yyyy HH:mm:ss";
                dtp.Width = 200;
                dtp.Left = 100;
            }
            dtpStart.Top = 15;
            dtpStop.Top = 50;
            Button btnOK = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 100, Top = 90 };
            Button btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Left = 200, Top = 90 };
            Controls.AddRange(new Control[] { new Label { Text = "From:", Left = 15, Top = 18, Width = 80 }, dtpStart,
                new Label { Text = "To:", Left = 15, Top = 53, Width = 80 }, dtpStop, btnOK, btnCancel });
            // Enter acts as OK and Escape acts as Cancel.
            AcceptButton = btnOK;
            CancelButton = btnCancel;
        }
    }
}
