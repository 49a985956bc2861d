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
            string com2 = "";

            if (args.Length != 0)
            {
                com = args[0];
            }
            else
            {
                Console.Write("Enter COM Port to Device: ");
                com = Console.ReadLine().Trim(' ').ToUpper();

                Console.Write("Enter COM Port for Terminal:");
                com2 = Console.ReadLine().Trim(' ').ToUpper();
            }
            
            //check if our entered com port is valid
            if (!SerialPort.GetPortNames().Contains(com))
            {
                ColorConsole.WriteLine("Port " + com + " not found", ConsoleColor.Red);
                return;
            }
            if (!SerialPort.GetPortNames().Contains(com2))
            {
                ColorConsole.WriteLine("Port " + com2 + " not found", ConsoleColor.DarkRed);
                com2 = "";
            }
            try
            {
                using (BlueGigaModule module = new BlueGigaModule(com))
                {
                    //init variables
                    bool running = true;
                    ConsoleKeyInfo i = new ConsoleKeyInfo();

                    if (com2 != "")
                    {
                        module.SerialSPP = new SerialPort(com2);
                        module.SerialSPP.Open();
                    }

                    module.Advertise();
                    while (running)
                    {
                        if (Console.KeyAvailable)
                        {
                            i = Console.ReadKey();
                            if (i.KeyChar == 'a')
                            {
                                Console.WriteLine();
                                module.Advertise();
                                System.Threading.Thread.Sleep(250);
                            }
                            if(i.KeyChar == 'r')
                            {
                                Console.WriteLine();
                                module.Reset();
                            }
                            if (i.KeyChar == 'q')
                            {
                                Console.WriteLine();
                                running = false;
                            }
                            if(i.KeyChar == 'd')
                            {
                                Console.WriteLine();
                                module.Disconnect();
                                module.Advertise();
                            }
                        }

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
