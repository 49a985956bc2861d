/*
 * Drives a Bluetooth module over a serial port. Commands are built by the BlueAPI instance, whose
 * Output delegate is bound to SendMessage, and replies are pulled in by Read, which reads a 4-byte
 * header on one call and its payload on a later call before passing both to API.CallHandler. Most
 * operations send one command and then call AwaitResponse, which polls Read until a message is
 * handled or the timeout passes. Init must run first: it opens the port, wires the read, write and
 * disconnect callbacks, fetches the local address and writes the name and device-information
 * strings. Remote attribute reads and writes are answered from RegisterServer and the RegisterData
 * buffer, and an optional second serial port is bridged to the SPP attributes.
 */
using System.Linq;
using System.IO.Ports;

namespace BlueGigaDotNet;

public class BlueGigaModule : IDisposable {

    /// <summary>
    /// Init binds this instance's Output delegate and callbacks, so a replacement assigned after
    /// Init would be left unwired.
    /// </summary>
    protected BlueAPI API = new BlueAPI();

    public SerialPort SerialBT;
    public SerialPort? SerialSPP { get; set; }

    /// <summary>
    /// Header of a message whose payload has not been read yet; null while the next header is
    /// awaited. This state is what lets Read split one message across calls.
    /// </summary>
    private MessageHeader? CurrentReceiveHeader;

    public bool IsConnected { get { return API.IsConnected; } }
    public bool IsAdvertising { get { return API.IsAdvertising; } }

    /// <summary>
    /// Becomes true only when Init gets a reply to the address request within 500 ms.
    /// </summary>
    public bool IsAttached { get; private set; }

    public Address HardwareAddress = new Address();
    public string DeviceName = "ELBERA MD46 EMU";
    public string ModelString = "MD46 EMU";
    public string ManufacturerString = "CallaVo Instruments and Avionics";
    public string SerialString = "A18-10000";
    public string SoftwareVersion = "1.0.0";

    public ushort Apperance;

    /// <summary>
    /// Local copy of the register block; reads, writes and sends replace the whole array, so its
    /// length can differ from 40.
    /// </summary>
    public byte[] RegisterData = new byte[40];
    public delegate void DataUpdated(object sender, DataChangedArgs e);
    /// <summary>
    /// Starts as an empty delegate so it can be invoked without a null check.
    /// </summary>
    public DataUpdated OnDataUpdate = delegate (object sender, DataChangedArgs e) {
    };

    /// <summary>
    /// Passes straight through to Server, so this holds no copy of its own.
    /// </summary>
    public byte[] RegisterControl {
        get { return Server.ReadRegisterControl(); }
        set { Server.WriteRegisterControl(value); }
    }

    public RegisterServer Server = new RegisterServer();

    /// <summary>
    /// Opens the named port at 115200 baud, odd parity, 8 data bits and one stop bit.
    /// </summary>
    public BlueGigaModule(string com) {
        Init(new SerialPort(com, 115200, Parity.Odd, 8, StopBits.One));
    }

    public BlueGigaModule(SerialPort port) {
        Init(port);
    }

    /// <summary>
    /// The status request and attribute writes are sent only after the address request gets a
    /// reply; on a timeout the module stays detached and nothing else is written.
    /// </summary>
    public void Init(SerialPort port) {
        SerialBT = port;
        if (!SerialBT.IsOpen) SerialBT.Open();
        IsAttached = false;
        API.Output = new BlueAPI.OutputDelegate(SendMessage);
        API.OnAttributeUserRead = new BlueAPI.AttributeUserRead(this.AttributeUserRead);
        API.OnAttributeUserWrite = new BlueAPI.AttributeUserWrite(this.AttributeUserWrite);
        API.OnConnectionDisconnected = new BlueAPI.ConnectionDisconnected(this.OnConnectionDisconnected);


        API.SendMessage(BGMessageIndex.CommandSystemAddressGet);
        if (AwaitResponse(500)) {
            API.ConnectionGetStatus();
            AwaitResponse(1000);
            // Copies the address the API recorded while handling the replies above.
            HardwareAddress = API.LocalAddress;
            WriteGAPValues();
            WriteDISValues();
            IsAttached = true;
        }
        else {
            ColorConsole.WriteLine("ERROR: Could not initialize device", ConsoleColor.Red);
        }

    }

    /// <summary>
    /// Writes the ASCII device name to its attribute and waits up to 500 ms.
    /// </summary>
    public void WriteGAPValues() {
        AttributeWriteServer(BTHandle.DeviceName, System.Text.Encoding.ASCII.GetBytes(DeviceName));
        AwaitResponse(500);
    }

    /// <summary>
    /// Each string is written and awaited in turn, so at most one write is outstanding; a timeout
    /// is logged and the next write still goes out.
    /// </summary>
    public void WriteDISValues() {
        AttributeWriteServer(BTHandle.ModelNumber, System.Text.Encoding.ASCII.GetBytes(ModelString));
        AwaitResponse(500);

        AttributeWriteServer(BTHandle.Manufacturer, System.Text.Encoding.ASCII.GetBytes(ManufacturerString));
        AwaitResponse(500);

        AttributeWriteServer(BTHandle.SerialNumber, System.Text.Encoding.ASCII.GetBytes(SerialString));
        AwaitResponse(500);

        AttributeWriteServer(BTHandle.SoftwareRevision, System.Text.Encoding.ASCII.GetBytes(SoftwareVersion));
        AwaitResponse(500);

    }

    /// <summary>
    /// The RegisterControl getter reads Server, so the first line writes Server's own value back;
    /// that value is then written to the local RegisterControl attribute.
    /// </summary>
    public void SendRegisterControl() {
        Server.WriteRegisterControl(RegisterControl);
        AttributeWriteServer(BTHandle.RegisterControl, Server.ReadRegisterControl());
        AwaitResponse(500);
    }

    /// <summary>
    /// Sends through AttributeSendClient, which splits the data into chunks when it is longer than
    /// 20 bytes.
    /// </summary>
    public void SendRegisterData() {
        AttributeSendClient(BTHandle.RegisterData, RegisterData);
        AwaitResponse(500);
    }

    /// <summary>
    /// Does not wait for a reply, so the response is picked up by the next Read or AwaitResponse.
    /// </summary>
    public void WriteRegisterData() {
        AttributeWriteServer(BTHandle.RegisterData, RegisterData);
    }

    public void Reset() {
        API.SendMessage(BGMessageIndex.CommandSystemReset, 0);
    }

    /// <summary>
    /// Sends only the end-procedure command and reports failure when no reply arrives within 500
    /// ms.
    /// </summary>
    public void Connect() {
        API.SendMessage(BGMessageIndex.CommandGAPEndProcedure);
        if (!AwaitResponse(500)) {
            ColorConsole.WriteLine("Could not connect", ConsoleColor.Red);
        }

    }

    /// <summary>
    /// Sends only a connection-status request with argument 0 and does not wait for the reply.
    /// </summary>
    public void Scan() {
        API.SendMessage(BGMessageIndex.CommandConnectionGetStatus, 0);
    }

    public void Advertise() {
        /* 
         * 200 = 125ms
         * 400 = 250ms
         * 800 = 500ms
         * 
         * */
        API.GAPSetAdvertisingParameters(200, 200, 7);
        AwaitResponse(500);
        // The discoverable mode is set only when the parameter command got a reply, so a timeout
        // leaves the module not advertising.
        if (!API.ResponseTimeOut) {
            API.GAPSetMode(BGDiscoverableMode.GeneralDiscoverable, BGDiscoverMode.Generic);
            AwaitResponse(500);
        }
    }

    public void StopAdvertising() {
        API.GAPSetMode(BGDiscoverableMode.NonDiscoverable, BGDiscoverMode.Limited);
        AwaitResponse(500);
    }

    public void Disconnect() {
        API.ConnectionDisconnect();
        AwaitResponse(500);
    }

    public void AttributeWriteServer(UInt16 handle, byte[] data) {
        API.WriteAttribute(handle, data);
    }

    /// <summary>
    /// Up to 20 bytes go in one send. Longer payloads go as chunks whose first byte is a byte
    /// counter followed by up to 19 data bytes; 40 bytes become chunks carrying 19, 19 and 2 data
    /// bytes with counters 0, 1 and 2. Each chunk waits for a reply, and a timeout stops sending
    /// and skips the local update at the end.
    /// </summary>
    public void AttributeSendClient(UInt16 handle, byte[] data) {

        ColorConsole.WriteLine("[Send Attribute]", ConsoleColor.White);

        byte[] sent = data;

        // If the payload is smaller than 20 bytes just send it
        if (data.Length <= 20) {

            API.SendAttribute(0, handle, data);
        }
        else {
            // Otherwise if the payload is too large send it in 20 byte chunks

            byte count = 0;

            while (data.Length > 0) {

                byte[] buffer = new byte[20];

                // 19 is the buffer length less the counter byte.
                int segment = ((data.Length > buffer.Length - 1) ? buffer.Length - 1 : data.Length);

                buffer[0] = count;

                // Copy our subset the target array less reserved first index byte
                Array.ConstrainedCopy(data, 0, buffer, 1, segment);

                // Shorten the segment take by one byte to account for index being included in count
                buffer = buffer.Take(segment + 1).ToArray();

                API.SendAttribute(0, handle, buffer);

                AwaitResponse(500);
                if (API.ResponseTimeOut) {
                    return;
                }

                // Drops the bytes just sent so the next pass starts at the following segment.
                data = data.Skip(segment).ToArray();

                ++count;
            }
        }

        // After a full send, the original payload is stored back into the matching local copy.
        if (handle == BTHandle.RegisterData) {
            RegisterData = sent;
        }
        else if (handle == BTHandle.RegisterControl) {
            RegisterControl = sent;
        }

    }

    /// <summary>
    /// One polling step: handle at most one stage of an incoming message, forward any SPP bytes,
    /// and while Server.LogDumpEnabled is set push the current register data, raise OnDataUpdate
    /// and pause 10 ms.
    /// </summary>
    public void Update() {
        Read();

        ReadFromSerial();

        if (Server.LogDumpEnabled) {
            AttributeSendClient(BTHandle.RegisterData, Server.ReadRegisterData());
            OnDataUpdate(this, new DataChangedArgs(BTHandle.RegisterData));
            Thread.Sleep(10);
        }
    }

    /// <summary>
    /// Clears ResponseTimeOut, then polls Read until it returns nonzero. Read returns 0 after a
    /// header, so a reply takes at least two passes: one for the header, one for the payload and
    /// handler. Any handled message ends the wait, not only the expected reply. Past the timeout it
    /// sets ResponseTimeOut and returns false.
    /// </summary>
    private bool AwaitResponse(int timeout = 500) {

        DateTime TimeStart = DateTime.Now;
        TimeSpan TimeElapsed = new TimeSpan(0);
        API.ResponseTimeOut = false;
        while (Read() == 0) {
            TimeElapsed = DateTime.Now - TimeStart;
            if (TimeElapsed.TotalMilliseconds > timeout) {
                API.ResponseTimeOut = true;
                ColorConsole.WriteLine("ERROR: Response Timeout", ConsoleColor.Red);
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Writes the header plus the first header.Length payload bytes, then packet.data when it is
    /// not empty; the log line shows every byte written. On a closed port nothing is sent and only
    /// a console message results.
    /// </summary>
    private void SendMessage(CommandPacket packet) {
        var payload = packet.GetMessagePayload();
        if (SerialBT.IsOpen) {
            SerialBT.Write(payload, 0, payload.Length);
            if (packet.data.Length > 0) {
                SerialBT.Write(packet.data, 0, packet.data.Length);
                payload = payload.Concat(packet.data).ToArray();
            }

            ColorConsole.WriteLine("Transmit: " + payload.DisplayArray(), ConsoleColor.DarkGreen);
        }
        else {

            ColorConsole.WriteLine("Serial Port Closed", ConsoleColor.Red);

        }
    }

    /// <summary>
    /// Returns 0 when nothing was available or only a header was read, and the full message size
    /// once a payload was read and dispatched.
    /// </summary>
    public int Read() {
        if (CurrentReceiveHeader == null) {
            ReadHeader();
        }
        else {
            return ReadData(CurrentReceiveHeader);
        }
        return 0;
    }

    /// <summary>
    /// Waits until all 4 header bytes are buffered, so a header is never read in part; Direction 1
    /// marks it as coming from the device.
    /// </summary>
    private int ReadHeader() {
        byte[] data = new byte[256];

        if (SerialBT.BytesToRead < MessageHeader.Size) {
            return 0;
        }

        int read = SerialBT.Read(data, 0, MessageHeader.Size);

        CurrentReceiveHeader = new MessageHeader(data);
        CurrentReceiveHeader.Direction = 1; /* From Device */

        return read;
    }

    /// <summary>
    /// The payload is read only once it is fully buffered; a zero-length payload is dispatched at
    /// once. The handler always gets the 256-byte array, not one trimmed to the length. Clearing
    /// the header afterward makes the next Read start a new message. A 2-byte payload returns 6.
    /// </summary>
    private int ReadData(MessageHeader header) {

        int read = 0;
        byte[] data = new byte[256];

        if (header.Length > 0) {
            // If not all the data is in the buffer loop back to Read() 
            if (SerialBT.BytesToRead < header.Length) {
                return 0;
            }

            read = SerialBT.Read(data, 0, header.Length);
        }

        API.CallHandler(header, data);

        CurrentReceiveHeader = null;

        return (read + MessageHeader.Size);
    }

    /// <summary>
    /// Does nothing without an SPP port. Moves at most 20 buffered bytes per call into the SPP
    /// transmit attribute and waits 100 ms; the rest waits for later calls.
    /// </summary>
    public void ReadFromSerial() {

        if (SerialSPP == null) {
            return;
        }

        byte[] buffer = new byte[20]; //  max regular message size is 20 bytes

        int Length = SerialSPP.BytesToRead;

        if (Length > 0) {

            //  clamp length to buffer size
            Length = (Length > 20 ? 20 : Length);

            SerialSPP.Read(buffer, 0, Length);

            API.WriteAttribute(BTHandle.SPPTxData, buffer.Take(Length).ToArray());

            AwaitResponse(100);
        }

    }

    /// <summary>
    /// Splits s into pieces of up to 20 characters, each ASCII-encoded, written and awaited for 50
    /// ms; 45 characters go as 20, 20 and 5.
    /// </summary>
    public void WriteSerialTx(string s) {

        int total = s.Length;
        int written = 0;

        while (written < total) {

            int Length = total - written;

            Length = (Length > 20 ? 20 : Length); //  max regular message size is 20 bytes

            byte[] buffer = System.Text.Encoding.ASCII.GetBytes(s.Skip(written).Take(Length).ToArray());

            API.WriteAttribute(BTHandle.SPPTxData, buffer);
            AwaitResponse(50);

            written += Length;
        }

    }



    /// <summary>
    /// Answers a remote read from the stored strings, Server or RegisterData; unknown handles get
    /// the single byte 0xFF and a console note. Result code 0 goes back in every case, then
    /// OnDataUpdate is raised.
    /// </summary>
    private void AttributeUserRead(object sender, AttributeUserReadEventArgs args) {
        byte[] response = new byte[] { 0xFF };

        if (args.Handle == BTHandle.ModelNumber) {
            // Model string
            response = ModelString.ToBytes();
        }
        else if (args.Handle == BTHandle.Manufacturer) {
            // Manufacturer string
            response = ManufacturerString.ToBytes();
        }
        else if (args.Handle == BTHandle.SerialNumber) {
            // Serial Number
            response = SerialString.ToBytes();
        }
        else if (args.Handle == BTHandle.SoftwareRevision) {
            // Software Version
            response = SoftwareVersion.ToBytes();
        }
        else if (args.Handle == BTHandle.RegisterControl) {
            response = Server.ReadRegisterControl();
        }
        else if (args.Handle == BTHandle.RegisterData) {
            // A read at offset 0 refreshes RegisterData from Server, so later offset reads of one
            // long read continue from the same snapshot; offset 22 with MaxSize 18 returns bytes
            // 22 to 39.
            if (args.Offset == 0) {
                RegisterData = Server.ReadRegisterData();
            }
            response = RegisterData.Skip(args.Offset).Take(args.MaxSize).ToArray();
        }
        else {
            System.Console.WriteLine(String.Format("Need to send response to {0} {1:X4}", args.Connection, args.Handle));
        }

        API.UserReadResponse(args.Connection, 0, response);

        OnDataUpdate(this, new DataChangedArgs(args.Handle));

    }

    private void OnConnectionDisconnected(object sender, EventArgs args) {
    }

    /// <summary>
    /// Handles remote writes: SPP bytes go to the second port, control bytes to Server, and
    /// register data is gathered from chunks. An acknowledgement goes back only for the
    /// WriteRequestUser reason; any exception is logged and answered with code 128.
    /// </summary>
    private void AttributeUserWrite(object sender, AttributeUserWriteEventArgs args) {

        byte result = 0;

        try {
            // Serial Port Pass thru
            if (args.Handle == BTHandle.SPPRxData) {

                string s = System.Text.Encoding.ASCII.GetString(args.Data);

                if (SerialSPP != null && SerialSPP.IsOpen) {
                    SerialSPP.Write(s);
                }

                System.Console.WriteLine("SPP Data Rx: " + s);
            }
            else if (args.Handle == BTHandle.RegisterControl) {
                RegisterControl = args.Data;
            }
            else if (args.Handle == BTHandle.RegisterData) {
                // Offset 0 starts a new block and any other offset appends in arrival order,
                // whatever its value. The block is committed when a chunk shorter than 20 bytes
                // arrives or 40 bytes are gathered: 20 + 20 commits at 40, 20 + 5 at 25. If Server
                // rejects it, result 1 is sent.
                if (args.Offset == 0) {
                    RegisterData = args.Data;
                }
                else {
                    RegisterData = RegisterData.Concat(args.Data).ToArray();
                }

                if (args.Data.Length < 20 || RegisterData.Length >= 40) {
                    /* This is the last bit of data: a short chunk or the whole 40-byte block */
                    if (!Server.WriteRegisterData(RegisterData)) {
                        result = 0x1;
                    }
                }
            }

            if (args.AttributeChangeReason == BGAttributeChangeReason.WriteRequestUser) {
                API.UserWriteResponse(args.Connection, result);
            }

            OnDataUpdate(this, new DataChangedArgs(args.Handle, args.Data));

        }
        catch (Exception ex) {
            ColorConsole.WriteLine("User Attribute Write Error: " + ex.Message, ConsoleColor.Red);
            API.UserWriteResponse(args.Connection, 128);
            AwaitResponse(500);
        }

    }

    /// <summary>
    /// Only RegisterControl yields data; any other handle writes nothing.
    /// </summary>
    private void SendDataUpdate(UInt16 Handle) {
        byte[]? data = null;

        if (Handle == BTHandle.RegisterControl) {
            data = Server.ReadRegisterControl();
        }

        if (data != null) {
            AttributeWriteServer(Handle, data);
        }
    }

    /// <summary>
    /// Disconnects when connected, otherwise stops advertising when advertising, then disposes the
    /// API and closes the main serial port, logging any close error.
    /// </summary>
    public void Dispose() {

        if (IsConnected) {
            Disconnect();
        }
        else if (IsAdvertising) {
            StopAdvertising();
        }

        API.Dispose();

        try {
            if (SerialBT != null && SerialBT.IsOpen) {
                SerialBT.Close();
            }
        }
        catch {
            ColorConsole.WriteLine("Error closing serial port, it may already be closed.", ConsoleColor.Gray);
        }

    }
}
