/*
 * Takes a data file name from the command line, then runs the main form.
 */
using System;
using System.Windows.Forms;

namespace R22R44_EMU
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] cmdline)
        {
            int i = 0;
            // Each non-empty argument overwrites _launch_filename, so the last one wins;
            // Form1_Shown then loads that file instead of connecting to the unit.
            while (i < cmdline.Length)
            {
                switch (cmdline[i])
                {
                    case "":
                        break;
                    default:
                        if(cmdline[i].Length > 0)
                            Form1._launch_filename = cmdline[i];
                        break;
                }
                i++;
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}
