using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using LibUsbDotNet;
using LibUsbDotNet.Main;
using R22R44_EMU;
using USB;
using Xunit;

// One EMU stand-in on the bus and one WinForms thread: the tests run one at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace R22R44EMU.Tests
{
    // Starts Form1 as Program does and reaches its members, against the EMU stand-in seeded with two flights
    static class Rig
    {
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        public static readonly DateTime T0 = new DateTime(2026, 11, 2, 8, 0, 0);
        public const int FlightRecords = 120;
        public static readonly byte[] Seed;

        static Rig()
        {
            // Flight 1 at T0, flight 2 two hours later; flight 2 goes over the rotor limit once and over the CHT limit once
            Seed = new byte[2 * FlightRecords * 48];
            for (int i = 0; i < 2 * FlightRecords; i++)
            {
                int flight = i / FlightRecords, k = i % FlightRecords;
                DateTime t = T0.AddHours(2 * flight).AddSeconds(k);
                float rotor = flight == 1 && k == 60 ? 85f : 70f;
                float cht = flight == 1 && k == 70 ? 280f : 200f;
                Record(t, rotor, 500f, cht, 100f, 400f + k + flight).CopyTo(Seed, 48 * i);
            }
            string path = Path.Combine(Path.GetTempPath(), "emu-standin-seed.bin");
            File.WriteAllBytes(path, Seed);
            Environment.SetEnvironmentVariable("EMU_STANDIN_LOG", path);
        }

        // A 48-byte log record (MyEntry layout) with its CRC-8 in byte 47
        public static byte[] Record(DateTime t, float rotorHz, float engineHz, float cht, float ot, float egt, ushort validFlags = 0xFFFC)
        {
            byte[] r = new byte[48];
            TimeSpan ts = t - new DateTime(1970, 1, 1);
            BitConverter.GetBytes((ushort)ts.Milliseconds).CopyTo(r, 0);
            BitConverter.GetBytes((uint)ts.TotalSeconds).CopyTo(r, 2);
            BitConverter.GetBytes((ushort)(rotorHz * 64)).CopyTo(r, 6);
            BitConverter.GetBytes((ushort)(engineHz * 64)).CopyTo(r, 8);
            BitConverter.GetBytes((short)(cht * 16)).CopyTo(r, 10);
            BitConverter.GetBytes((short)(ot * 64)).CopyTo(r, 12);
            for (int i = 0; i < 6; i++)
                BitConverter.GetBytes((short)((egt + i) * 4)).CopyTo(r, 14 + 2 * i);
            BitConverter.GetBytes((short)(15 * 64)).CopyTo(r, 26);
            BitConverter.GetBytes((short)(20 * 64)).CopyTo(r, 28);
            BitConverter.GetBytes((short)(24 * 64)).CopyTo(r, 30);
            BitConverter.GetBytes((ushort)(29 * 64)).CopyTo(r, 32);
            BitConverter.GetBytes(validFlags).CopyTo(r, 45);
            r[47] = new Crc8().ComputeChecksum(r, 47);
            return r;
        }

        // The EMU's application device, opened through the USB library
        public static USBDevice Device()
        {
            USBDevice d = new USBDevice(UsbDevice.OpenUsbDevice(new UsbDeviceFinder(0xFFFF, 0x0046)));
            Assert.True(d.Open());
            return d;
        }

        public static void WriteIdentifier(string id)
        {
            USBDevice d = Device();
            d.WriteProcessor(0x1010, 20, Encoding.ASCII.GetBytes(id.PadRight(20, '\0')));
            d.CloseDevice();
        }

        // Connected to the EMU of an R22 Beta (S/N 4321) with its limits, all its records read
        public static Form1 ReadAll()
        {
            USBDevice d = Device();
            d.WriteProcessor(0x1010, 20, Encoding.ASCII.GetBytes("B 4321 ".PadRight(20, '\0')));
            float[] limits = { 81.3f, 618.8f, 266.67f, 122.22f, 0f };
            for (int i = 0; i < limits.Length; i++)
                d.WriteProcessor((ushort)(0x3000 + 4 * i), 4, BitConverter.GetBytes(limits[i]));
            d.CloseDevice();
            Form1 form = Start();
            form.Menu("mnuReadAllData");
            return form;
        }

        // Dialogs that no test answered: closed after a while so that the test fails instead of hanging
        static string unexpected = "";
        static Timer watchdog;
        static bool answering;

        // Form1 as Program.Main creates it, shown
        public static Form1 Start(string file = "")
        {
            watchdog = new Timer { Interval = 3000 };
            watchdog.Tick += (s, e) => unexpected += answering ? "" : CloseDialogs(DialogResult.Cancel, null);
            watchdog.Start();
            typeof(Form1).GetField("_launch_filename", Any).SetValue(null, file);
            Form1 form = new Form1();
            form.Show();
            Application.DoEvents();
            return form;
        }

        public static void Stop(Form1 form)
        {
            form.Set("bSavedToFile", true);
            form.Call("DisconnectEMU");
            form.Close();
            form.Dispose();
            watchdog.Dispose();
            string dialogs = unexpected;
            unexpected = "";
            Assert.Equal("", dialogs);
        }

        public static T Get<T>(this Form1 form, string name)
        {
            return (T)typeof(Form1).GetField(name, Any).GetValue(form);
        }

        public static void Set(this Form1 form, string name, object value)
        {
            typeof(Form1).GetField(name, Any).SetValue(form, value);
        }

        public static object Call(this Form1 form, string name, params object[] args)
        {
            return typeof(Form1).GetMethods(Any).First(m => m.Name == name && m.GetParameters().Length == args.Length).Invoke(form, args);
        }

        public static Form1.EMUData Data(this Form1 form)
        {
            return form.Get<Form1.EMUData>("emuData");
        }

        public static string Text(this Form1 form, string control)
        {
            return form.Get<Control>(control).Text;
        }

        public static void Menu(this Form1 form, string item)
        {
            form.Get<ToolStripItem>(item).PerformClick();
        }

        // Runs action while answering every dialog it opens with answer; returns the dialogs' captions
        public static string Answer(DialogResult answer, Action action, Action<Form> prepare = null)
        {
            string captions = "";
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) => captions += CloseDialogs(answer, prepare);
            timer.Start();
            answering = true;
            try
            {
                action();
            }
            finally
            {
                answering = false;
                timer.Stop();
                timer.Dispose();
            }
            return captions;
        }

        static string CloseDialogs(DialogResult answer, Action<Form> prepare)
        {
            string captions = "";
            foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToArray())
            {
                captions += dialog.Text + "|";
                prepare?.Invoke(dialog);
                dialog.DialogResult = answer;
            }
            return captions;
        }
    }
}
