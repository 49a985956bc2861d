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
                // Record i = 130 gives flight 1, k 10, stamped T0 + 2 h + 10 s.
                int flight = i / FlightRecords, k = i % FlightRecords;
                DateTime t = T0.AddHours(2 * flight).AddSeconds(k);
                float rotor = flight == 1 && k == 60 ? 85f : 70f;
                float cht = flight == 1 && k == 70 ? 280f : 200f;
                // EGT grows with k and flight, so no two records are alike. Record i lands at byte
                // 48 × i.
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
            // Seconds since 1970 with the DateTime kind ignored. Bytes 0–1 take the millisecond
            // part, which is 0 for whole-second times.
            TimeSpan ts = t - new DateTime(1970, 1, 1);
            BitConverter.GetBytes((ushort)ts.Milliseconds).CopyTo(r, 0);
            BitConverter.GetBytes((uint)ts.TotalSeconds).CopyTo(r, 2);
            // Fixed point, and the casts truncate. Rotor 70 Hz gives 4480, CHT 200 × 16 gives
            // 3200, oil 100 × 64 gives 6400.
            BitConverter.GetBytes((ushort)(rotorHz * 64)).CopyTo(r, 6);
            BitConverter.GetBytes((ushort)(engineHz * 64)).CopyTo(r, 8);
            BitConverter.GetBytes((short)(cht * 16)).CopyTo(r, 10);
            BitConverter.GetBytes((short)(ot * 64)).CopyTo(r, 12);
            // Six EGT values one degree apart, × 4: 400 gives 1600, 401 gives 1604, and so on.
            for (int i = 0; i < 6; i++)
                BitConverter.GetBytes((short)((egt + i) * 4)).CopyTo(r, 14 + 2 * i);
            BitConverter.GetBytes((short)(15 * 64)).CopyTo(r, 26);
            BitConverter.GetBytes((short)(20 * 64)).CopyTo(r, 28);
            BitConverter.GetBytes((short)(24 * 64)).CopyTo(r, 30);
            BitConverter.GetBytes((ushort)(29 * 64)).CopyTo(r, 32);
            // Bytes 34–44 stay zero. The flags go in bytes 45–46, and the default 0xFFFC clears
            // only bits 0 and 1.
            BitConverter.GetBytes(validFlags).CopyTo(r, 45);
            // Byte 47 is the CRC over bytes 0–46, so it must be computed after every field is
            // written.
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

        // The EMU stand-in's software version register: build, 0, minor, major
        public static byte[] Firmware => (byte[])typeof(UsbDevice).Assembly.GetType("LibUsbDotNet.EmuStandIn").GetField("version", Any).GetValue(null);

        public static void WriteIdentifier(string id)
        {
            USBDevice d = Device();
            // The id must be at most 20 ASCII characters. PadRight only lengthens, so a longer id
            // would pass more bytes than the 20 stated.
            d.WriteProcessor(0x1010, 20, Encoding.ASCII.GetBytes(id.PadRight(20, '\0')));
            d.CloseDevice();
        }

        // Connected to the EMU of an R22 Beta (S/N 4321) with its limits, all its records read
        public static Form1 ReadAll()
        {
            USBDevice d = Device();
            d.WriteProcessor(0x1010, 20, Encoding.ASCII.GetBytes("B 4321 ".PadRight(20, '\0')));
            // Five floats at 0x3000, 0x3004 … 0x3010. The fifth is 0.
            float[] limits = { 81.3f, 618.8f, 266.67f, 122.22f, 0f };
            for (int i = 0; i < limits.Length; i++)
                d.WriteProcessor((ushort)(0x3000 + 4 * i), 4, BitConverter.GetBytes(limits[i]));
            // Written and closed before Form1 exists, so the form sees these values from its first
            // read.
            d.CloseDevice();
            Form1 form = Start();
            form.Menu("mnuReadAllData");
            return form;
        }

        // Dialogs that no test answered: closed after a while so that the test fails instead of hanging
        static string unexpected = "";
        static Timer watchdog;
        /// <summary>
        /// True while Answer runs, so the watchdog leaves expected dialogs to Answer and does not
        /// count them.
        /// </summary>
        static bool answering;

        // Reads the registers the technician and factory jobs change; the returned action writes them back
        // and puts the seeded log back on the device
        public static Action Keep()
        {
            USBDevice d = Device();
            // Must be called before the test changes anything. The action only writes back what
            // was read here.
            byte[] id = d.ReadProcessor(0x1010, 20), hours = d.ReadProcessor(0x2000, 4), tcr = d.ReadProcessor(0x00c2, 4);
            byte[] limits = Enumerable.Range(0, 5).SelectMany(i => d.ReadProcessor((ushort)(0x3000 + 4 * i), 4)).ToArray();
            d.CloseDevice();
            return () =>
            {
                USBDevice w = Device();
                w.WriteProcessor(0x1010, 20, id);
                // i counts bytes: i = 8 writes limits[8..11] to 0x3008, the layout read above.
                for (int i = 0; i < 20; i += 4)
                    w.WriteProcessor((ushort)(0x3000 + i), 4, limits.Skip(i).Take(4).ToArray());
                w.WriteProcessor(0x2000, 4, hours);
                w.WriteProcessor(0x00c2, 4, tcr);
                w.WriteProcessor(0x0040, (byte)0);
                w.WriteProcessor(0x5000, (byte)0x01);
                // 48 bytes per write to 0x5100 appends one record, so this takes 240 writes for
                // the two seeded flights.
                for (int i = 0; i < Seed.Length; i += 48)
                    w.WriteProcessor(0x5100, 48, Seed.Skip(i).Take(48).ToArray());
                w.CloseDevice();
            };
        }

        // Form1 as Program.Main creates it, shown
        public static Form1 Start(string file = "")
        {
            // A WinForms timer ticks only while messages are pumped. A dialog it cancels leaves
            // its caption in unexpected, which Stop asserts empty.
            watchdog = new Timer { Interval = 3000 };
            watchdog.Tick += (s, e) => unexpected += answering ? "" : CloseDialogs(DialogResult.Cancel, null);
            watchdog.Start();
            // Static, so it must be set before the constructor runs.
            typeof(Form1).GetField("_launch_filename", Any).SetValue(null, file);
            Form1 form = new Form1();
            form.Show();
            // Lets Load and the first paint run before the test touches the form.
            Application.DoEvents();
            return form;
        }

        // Form1 shown as the factory library would leave it (Factory loaded, tech support, the factory tabs kept);
        // the gate in Form1_Load is not passed: the stand-in is set here
        public static Form1 StartFactory()
        {
            Form1 form = Start();
            form.Set("Factory", new R22R44_EMU_Factory.Factory());
            form.Set("bTechSupport", true);
            TabControl tabs = form.Get<TabControl>("tabControl1");
            tabs.TabPages.Add(form.Get<TabPage>("tabFactory"));
            tabs.TabPages.Add(form.Get<TabPage>("tabFactory2"));
            return form;
        }

        // Selects a tab page as a click on its tab does
        public static void Show(this Form1 form, string tab)
        {
            form.Get<TabControl>("tabControl1").SelectedTab = form.Get<TabPage>(tab);
            Application.DoEvents();
        }

        public static void Press(this Form1 form, string button)
        {
            form.Get<Button>(button).PerformClick();
        }

        public static void Stop(Form1 form)
        {
            // Without this, Close asks "Save Data?" after a read from the EMU.
            form.Set("bSavedToFile", true);
            // Releases the device before the next test opens it.
            form.Call("DisconnectEMU");
            form.Close();
            form.Dispose();
            // Disposed and cleared before the assert, so a failing test leaves no ticking timer
            // and no captions behind for the next one.
            watchdog.Dispose();
            string dialogs = unexpected;
            unexpected = "";
            Assert.Equal("", dialogs);
        }

        public static T Get<T>(this Form1 form, string name)
        {
            // An unknown name makes GetField return null, which throws here. A wrong T throws
            // InvalidCastException.
            return (T)typeof(Form1).GetField(name, Any).GetValue(form);
        }

        public static void Set(this Form1 form, string name, object value)
        {
            typeof(Form1).GetField(name, Any).SetValue(form, value);
        }

        public static object Call(this Form1 form, string name, params object[] args)
        {
            // Among overloads with the same parameter count, the first one listed is called.
            return typeof(Form1).GetMethods(Any).First(m => m.Name == name && m.GetParameters().Length == args.Length).Invoke(form, args);
        }

        public static Form1.EMUData Data(this Form1 form)
        {
            return form.Get<Form1.EMUData>("emuData");
        }

        public static string Text(this Form1 form, string control)
        {
            object c = form.Get<object>(control);
            // A ToolStripItem is not a Control, so it needs its own branch.
            return c is ToolStripItem item ? item.Text : ((Control)c).Text;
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
            // Ticks only while action pumps messages, as a modal dialog's loop does. The captions
            // come back joined, e.g. "No Printer|".
            timer.Tick += (s, e) => captions += CloseDialogs(answer, prepare);
            timer.Start();
            answering = true;
            try
            {
                action();
            }
            finally
            {
                // In finally, so a throwing action still hands dialogs back to the watchdog.
                answering = false;
                timer.Stop();
                timer.Dispose();
            }
            return captions;
        }

        static string CloseDialogs(DialogResult answer, Action<Form> prepare)
        {
            string captions = "";
            // ToArray takes a snapshot first, because closing a dialog changes OpenForms.
            foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToArray())
            {
                captions += dialog.Text + "|";
                // Runs before the answer, so it can fill the dialog in first.
                prepare?.Invoke(dialog);
                // Mono's file dialogs take OK only from their own Open/Save button, which checks the file name
                if (answer == DialogResult.OK && dialog.GetType().DeclaringType == typeof(CommonDialog) && dialog.AcceptButton is Button accept)
                    accept.PerformClick();
                else
                    dialog.DialogResult = answer;
            }
            return captions;
        }
    }
}
