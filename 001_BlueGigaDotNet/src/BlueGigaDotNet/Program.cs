/*
 * Console entry point that opens the BlueGiga module on a serial port, starts advertising and then
 * polls the module in a loop. Single keys drive the module: a advertises, r resets, d disconnects
 * and advertises again, and q quits. An optional second port is opened and handed to the module as
 * SerialSPP. On exit the module stops advertising if needed and disconnects before the using block
 * disposes it. Any exception is printed, and the program then waits for Enter.
 */
using System;
using System.Linq;
using System.IO.Ports;

namespace BlueGigaDotNet
{
    static class Program
    {
        static void Main(string[] args)
        {
            string com = "";
            string terminalCom = "";

            if (args.Length != 0)
            {
                // When a port is given on the command line, no terminal port is asked for, and
                // terminalCom stays empty.
                com = args[0];
            }
            else
            {
                Console.Write("Enter COM Port to Device: ");
                com = Console.ReadLine().Trim(' ').ToUpper();

                Console.Write("Enter COM Port for Terminal:");
                terminalCom = Console.ReadLine().Trim(' ').ToUpper();
            }
            
            //check if our entered com port is valid
            if (!SerialPort.GetPortNames().Contains(com))
            {
                // Port names are matched exactly, which is why typed input is trimmed and
                // upper-cased. A missing device port ends the program at once, without the Enter
                // prompt.
                ColorConsole.WriteLine("Port " + com + " not found", ConsoleColor.Red);
                return;
            }
            if (!SerialPort.GetPortNames().Contains(terminalCom))
            {
                ColorConsole.WriteLine("Port " + terminalCom + " not found", ConsoleColor.DarkRed);
                // A missing terminal port is not fatal. An empty name also fails this check and
                // lands here.
                terminalCom = "";
            }
            try
            {
                using (BlueGigaModule module = new BlueGigaModule(com))
                {
                    //init variables
                    bool running = true;
                    ConsoleKeyInfo key = new ConsoleKeyInfo();

                    if (terminalCom != "")
                    {
                        module.SerialSPP = new SerialPort(terminalCom);
                        module.SerialSPP.Open();
                    }

                    module.Advertise();
                    while (running)
                    {
                        if (Console.KeyAvailable)
                        {
                            // ReadKey echoes the key, so each branch writes a newline first. Keys
                            // are case-sensitive.
                            key = Console.ReadKey();
                            if (key.KeyChar == 'a')
                            {
                                Console.WriteLine();
                                module.Advertise();
                                System.Threading.Thread.Sleep(250);
                            }
                            if(key.KeyChar == 'r')
                            {
                                Console.WriteLine();
                                module.Reset();
                            }
                            if (key.KeyChar == 'q')
                            {
                                Console.WriteLine();
                                running = false;
                            }
                            if(key.KeyChar == 'd')
                            {
                                Console.WriteLine();
                                module.Disconnect();
                                module.Advertise();
                            }
                        }

                        // Update runs on every pass, whether or not a key was pressed.
                        module.Update();
                    }
                    if (module.IsAdvertising)
                    {
                        module.StopAdvertising();
                    }
                    module.Disconnect();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(new string('-', Console.WindowWidth));
                Console.WriteLine("Error:");
                Console.WriteLine(e.Message);
                Console.WriteLine(new string('-', Console.WindowWidth));
            }
            Console.Write("Press enter to exit...");
            Console.ReadLine();
        }
    }
}
