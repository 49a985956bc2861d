using System;
using System.Windows.Forms;

namespace R22R44_EMU
{
    static class Program
    {
        /// <summary>
        /// Main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            Form1 myForm = new Form1();

            if (args.Length != 0)
            {
                // Copy command line to global variable
                myForm.Launch_Filename = args[0];
            }
            else
            {
                // There is no command line
                myForm.Launch_Filename = "";
            }

            Application.Run(myForm);
        }
    }
}
