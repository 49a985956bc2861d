// Stands in for a BlueGiga BLE module (BGAPI over a serial port) and for the phone connected to it:
// it answers the BGAPI commands the host (BlueGigaDotNet) sends and plays the phone's
// connect / read / write / disconnect as the module's events.
using System.IO.Ports;

namespace BlueGigaStandIn;

/// <summary>A BGAPI command from the host. Handle and Data are decoded for attribute writes, sends and read responses.</summary>
public record Command(string Name, byte Class, byte Id, byte[] Payload, ushort Handle = 0, byte[] Data = null);

public class ModuleStandIn : IDisposable {
    static readonly byte[] Ok = { 0, 0 }, None = { };

    readonly SerialPort port; // sets the line up as the program does
    readonly FileStream line; // carries the bytes: SerialPort's own reads on Linux take ms each, and the program waits 500 ms at most
    readonly Thread reader;
    readonly List<Command> received = new();
    volatile bool running = true;

    /// <summary>The module's Bluetooth address as sent on the wire (least significant byte first).</summary>
    public byte[] Address = { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06 };
    public bool Connected { get; private set; }
    public bool Advertising { get; private set; }

    /// <summary>Raised on the reader thread for each command, after it was answered.</summary>
    public event Action<Command> Received;

    public ModuleStandIn(string path) {
        port = new SerialPort(path, 115200, Parity.Odd, 8, StopBits.One);
        port.Open();
        line = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 0);
        reader = new Thread(ReadLoop) { IsBackground = true, Name = "module stand-in" };
        reader.Start();
    }

    /// <summary>Everything received so far, oldest first.</summary>
    public Command[] Commands { get { lock (received) return received.ToArray(); } }

    public Command[] Named(string name) => Commands.Where(c => c.Name == name).ToArray();

    // ---- the phone ----

    public void Connect() {
        if (!Advertising) throw new InvalidOperationException("the module is not advertising");
        Connected = true;
        Advertising = false;
        // connection_status: [connection][flags: connected][phone address 6][address type][interval][timeout][latency][bonding]
        Send(0x80, 3, 0, 0, 0x01, 0x66, 0x55, 0x44, 0x33, 0x22, 0x11, 1, 39, 0, 100, 0, 0, 0, 0xFF);
    }

    public void Read(ushort handle, ushort offset = 0) {
        Phone();
        // attributes_user_read_request: [connection][handle][offset][maxsize]
        Send(0x80, 2, 1, 0, Lo(handle), Hi(handle), Lo(offset), Hi(offset), 22);
    }

    public void Write(ushort handle, byte[] data, ushort offset = 0) {
        Phone();
        // attributes_value: [connection][reason: write request user][handle][offset][len][data]
        Send(0x80, 2, 0, new byte[] { 0, 2, Lo(handle), Hi(handle), Lo(offset), Hi(offset), (byte)data.Length }.Concat(data).ToArray());
    }

    public void Disconnect() {
        Phone();
        Connected = false;
        Send(0x80, 3, 4, 0, 0x13, 0x02); // connection_disconnected, reason 0x0213: remote user terminated
    }

    void Phone() {
        if (!Connected) throw new InvalidOperationException("no phone is connected");
    }

    // ---- the module ----

    void ReadLoop() {
        try {
            for (byte[] head, payload; (head = ReadExactly(4)) != null
                    && (payload = ReadExactly(((head[0] & 0x07) << 8) | head[1])) != null;) {
                Answer(head[2], head[3], payload);
            }
            if (running) Console.Error.WriteLine("stand-in: the serial pair closed");
        }
        catch (Exception e) when (running) {
            Console.Error.WriteLine("stand-in stopped reading: " + e.Message);
        }
        catch { }
    }

    byte[] ReadExactly(int n) {
        var buffer = new byte[n];
        for (int got = 0, read; got < n; got += read) {
            if ((read = line.Read(buffer, got, n - got)) == 0) return null; // the serial pair closed
        }
        return buffer;
    }

    void Answer(byte cls, byte id, byte[] p) {
        string name;
        ushort handle = 0;
        byte[] data = null, response = Ok;
        bool dropPhone = false;
        switch ((cls, id)) {
            case (0, 2): name = "system_address_get"; response = Address; break;
            case (0, 0): name = "system_reset"; response = null; Connected = Advertising = false; break;
            case (3, 7): name = "connection_get_status"; response = new[] { p[0] }; break;
            case (3, 0): name = "connection_disconnect"; response = new byte[] { p[0], 0, 0 }; dropPhone = Connected; Connected = false; break;
            case (2, 0): name = "attributes_write"; handle = U16(p, 0); data = p.Skip(4).Take(p[3]).ToArray(); break;
            case (2, 5): name = "attributes_send"; handle = U16(p, 1); data = p.Skip(4).Take(p[3]).ToArray(); break;
            case (2, 3): name = "attributes_user_read_response"; data = p.Skip(3).Take(p[2]).ToArray(); response = None; break;
            case (2, 4): name = "attributes_user_write_response"; response = None; break;
            case (6, 8): name = "gap_set_adv_parameters"; break;
            case (6, 1): name = "gap_set_mode"; Advertising = !Connected && (p[0] != 0 || p[1] != 0); break;
            default: name = $"unknown command {cls},{id}"; response = null; break;
        }
        var command = new Command(name, cls, id, p, handle, data);
        lock (received) received.Add(command);
        if (response != null) Send(0x00, cls, id, response);
        if (dropPhone) Send(0x80, 3, 4, p[0], 0x16, 0x02); // connection_disconnected, reason 0x0216: local host terminated
        Received?.Invoke(command);
    }

    void Send(byte type, byte cls, byte id, params byte[] payload) {
        var message = new byte[4 + payload.Length];
        message[0] = (byte)(type | (payload.Length >> 8));
        message[1] = (byte)payload.Length;
        message[2] = cls;
        message[3] = id;
        payload.CopyTo(message, 4);
        lock (line) line.Write(message, 0, message.Length);
    }

    static ushort U16(byte[] p, int at) => (ushort)(p[at] | p[at + 1] << 8);
    static byte Lo(ushort v) => (byte)v;
    static byte Hi(ushort v) => (byte)(v >> 8);

    public void Dispose() {
        running = false; // the reader ends when the serial pair closes
        line.Dispose();
        port.Close();
    }
}
