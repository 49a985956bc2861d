/*
 * Encodes outgoing commands and decodes incoming responses and events for a Bluetooth module's
 * message protocol, using a lookup table built by LoadAPI. Each Message entry pairs a header
 * template with a packed list of parameter type codes and a handler. To send, a convenience method
 * calls SendMessage. SendMessage lays the arguments out by those type codes in a CommandPacket and
 * passes it to the Output delegate. To receive, the stream reader calls CallHandler with a parsed
 * header and payload, and the matching handler decodes fixed byte offsets into the event-args
 * classes. The handlers also update the shared IsConnected, IsAdvertising and ResponseReceived
 * flags, write to the console and raise the On* delegates. The table must be filled before either
 * path works: the constructor fills it, and Dispose empties it again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BlueGigaDotNet
{
    /// <summary>
    /// Public state is written from two directions: the send helpers set flags as soon as a command
    /// leaves, and the handlers set them when module messages arrive. Each flag therefore reflects
    /// whichever of those happened last, not a confirmed module state.
    /// </summary>
    public class BlueAPI : IDisposable
    {
        public delegate void AttributeUserRead(object sender, AttributeUserReadEventArgs e);
        public delegate void AttributeUserWrite(object sender, AttributeUserWriteEventArgs e);
        public delegate void AttributeRead(object sender, AttributeReadEventArgs e);
        public delegate void ConnectionDisconnected(object sender, EventArgs e);
        /// <summary>
        /// Receives each fully built packet from SendMessage; the transport that actually writes it
        /// is whatever the caller assigns to Output.
        /// </summary>
        public delegate void OutputDelegate(CommandPacket packet);

        public enum APIMode { Server, Client };

        public class ConnectionStatusArgs : EventArgs
        {
            public byte Connection;
            public byte Flags;
            public Address Address;
            public byte AddressType;
            public UInt16 ConnectionInterval;
            public UInt16 Timeout;
            public UInt16 Latency;
            public byte Bonding;

            /// <summary>
            /// Expects at least 16 bytes laid out as: connection (0), flags (1), address (2..7),
            /// address type (8), then interval, timeout and latency as little-endian pairs (9..14),
            /// and bonding (15).
            /// </summary>
            public ConnectionStatusArgs(byte[] data)
            {
                Connection = data[0];
                Flags = data[1];
                // The six address bytes are reversed before building the Address, so data[7]
                // becomes its first byte; ResponseHandler passes the system address bytes
                // unreversed.
                Address = new Address(data.Skip(2).Take(6).Reverse().ToArray());
                AddressType = data[8];
                // Low byte comes first: data[9]=0x28 and data[10]=0x00 give 40, which
                // EventConnectionStatusHandler prints as 40 * 1.25 = 50 ms.
                ConnectionInterval = (UInt16)(data[10] << 8 | data[9]);
                Timeout = (UInt16)(data[12] << 8 | data[11]);
                Latency = (UInt16)(data[14] << 8 | data[13]);
                Bonding = data[15];

            }

        }

        public class VersionIndicationArgs : EventArgs
        {
            public byte Connection;
            public byte Version;
            public UInt16 Manufacturer;
            public UInt16 Subversion;

            /// <summary>
            /// Reads six bytes: connection, version, then manufacturer and subversion as
            /// little-endian pairs.
            /// </summary>
            public VersionIndicationArgs(byte[] data)
            {
                Connection = data[0];
                Version = data[1];
                Manufacturer = (ushort)(data[3] << 8 | data[2]);
                Subversion = (ushort)(data[5] << 8 | data[4]);
            }

        }
        /// <summary>
        /// Maps each message index to its header, parameter codes and handler; SendMessage looks
        /// entries up by key, CallHandler by header equality, and both fail once Clear has emptied
        /// it.
        /// </summary>
        public readonly Dictionary<BGMessageIndex, Message> API = new Dictionary<BGMessageIndex, Message>();

        public bool IsConnected = false;
        public bool IsAdvertising = false;
        public bool IsScanning = false;

        /// <summary>
        /// Set to true, with ResponseReceived reset to false, each time SendMessage hands a packet
        /// to Output.
        /// </summary>
        public bool CommandSent = false;
        /// <summary>
        /// Only ResponseHandler sets this, so responses routed to StatusHandler (several GAP and
        /// attribute responses) leave it false.
        /// </summary>
        public bool ResponseReceived = false;
        public bool ResponseTimeOut = false;
        /// <summary>
        /// Starts as a no-op, so sending before a transport is attached builds the packet and then
        /// drops it.
        /// </summary>
        public OutputDelegate Output = (packet) => { };

        public Address LocalAddress = new Address();

        /// <summary>
        /// The no-op defaults let the handlers invoke these without a null check; assigning null to
        /// one would make its handler throw, and CallHandler would catch and print that.
        /// </summary>
        public AttributeRead OnAttributeRead = (sender, e) => { };
        public AttributeUserRead OnAttributeUserRead = (sender, e) => { };
        public AttributeUserWrite OnAttributeUserWrite = (sender, e) => { };
        public ConnectionDisconnected OnConnectionDisconnected = (sender, e) => { };

        static public Guid UUID = new Guid("ebc2129c-59c3-4e1e-973e-83bb8d8e8b86");

        /// <summary>
        /// LoadAPI is private and only called here, so an instance always carries the Server table
        /// plus the shared entries; Client-only indices make SendMessage throw.
        /// </summary>
        public BlueAPI()
        {
            LoadAPI(APIMode.Server);
        }

        /// <summary>
        /// Clears first so a reload does not hit Dictionary.Add's duplicate-key exception;
        /// mode-specific entries go in first, then the entries both modes share.
        /// </summary>
        void LoadAPI(APIMode mode = APIMode.Server)
        {
            API.Clear();

            if (mode == APIMode.Server)
            {
                // The parameter codes are read low nibble first, so 0x824 yields three arguments
                // with codes 4, 2 and 8, which matches WriteAttribute passing handle, offset,
                // value.
                API.Add(BGMessageIndex.CommandAttributesWrite, new Message(
                    new MessageHeader() { Direction = 0x00, Type = BGMessageType.CommandResponse, Length = 4, Class = BGClass.Attributes, CommandResponse = BGCommandResponse.AttributesWrite },
                    0x824,
                    CommandHandler));

                // For response and event entries the parameter value is not read by CallHandler;
                // their handlers parse the payload bytes by fixed offsets instead.
                API.Add(BGMessageIndex.ResponseAttributesWrite, new Message(
                    new MessageHeader() { Direction = 0x01, Type = BGMessageType.CommandResponse, Length = 2, Class = BGClass.Attributes, CommandResponse = BGCommandResponse.AttributesWrite },
                    0x04,
                    StatusHandler));

                API.Add(BGMessageIndex.CommandAttributesSend, new Message(
                    new MessageHeader() { Direction = 0x00, Type = BGMessageType.CommandResponse, Length = 4, Class = BGClass.Attributes, CommandResponse = BGCommandResponse.AttributesSend },
                    0x842,
                    CommandHandler));

                API.Add(BGMessageIndex.ResponseAttributesSend, new Message(
                    new MessageHeader() { Direction = 0x01, Type = BGMessageType.CommandResponse, Length = 2, Class = BGClass.Attributes, CommandResponse = BGCommandResponse.AttributesSend },
                    0x04,
                    StatusHandler));

                API.Add(BGMessageIndex.CommandAttributesUserReadResponse, new Message(
                    new MessageHeader() { Direction = 0x00, Type = BGMessageType.CommandResponse, Length = 3, Class = BGClass.Attributes, CommandResponse = BGCommandResponse.AttributesUserReadResponse },
                    0x822,
                    CommandHandler));

                API.Add(BGMessageIndex.ResponseAttributesUserReadResponse, new Message(
                    new MessageHeader() { Direction = 0x01, Type = BGMessageType.CommandResponse, Length = 0, Class = BGClass.Attributes, CommandResponse = BGCommandResponse.AttributesUserReadResponse },
                    0x0,
                    ResponseHandler));

                API.Add(BGMessageIndex.CommandAttributesUserWriteResponse, new Message(
                    new MessageHeader() { Direction = 0x00, Type = BGMessageType.CommandResponse, Length = 0, Class = BGClass.Attributes, CommandResponse = BGCommandResponse.AttributesUserWriteResponse },
                    0x22,
                    CommandHandler));

                API.Add(BGMessageIndex.ResponseAttributesUserWriteResponse, new Message(
                    new MessageHeader() { Direction = 0x01, Type = BGMessageType.CommandResponse, Length = 0, Class = BGClass.Attributes, CommandResponse = BGCommandResponse.AttributesUserWriteResponse },
                    0x0,
                    ResponseHandler));

                API.Add(BGMessageIndex.CommandGAPSetAdvParameters, new Message(
                    new MessageHeader() { Direction = 0x00, Type = BGMessageType.CommandResponse, Length = 5, Class = BGClass.GAP, CommandResponse = BGCommandResponse.GAPSetAdvParameters },
                    0x244,
                    CommandHandler));

                API.Add(BGMessageIndex.ResponseGAPSetAdvParameters, new Message(
                    new MessageHeader() { Direction = 0x01, Type = BGMessageType.CommandResponse, Length = 2, Class = BGClass.GAP, CommandResponse = BGCommandResponse.GAPSetAdvParameters },
                    0x04,
                    StatusHandler));

                API.Add(BGMessageIndex.CommandGAPSetAdvData, new Message(
                    new MessageHeader() { Direction = 0x00, Type = BGMessageType.CommandResponse, Length = 2, Class = BGClass.GAP, CommandResponse = BGCommandResponse.GAPSetAdvData },
                    0x82,
                    CommandHandler));

                API.Add(BGMessageIndex.ResponseGAPSetAdvData, new Message(
                    new MessageHeader() { Direction = 0x01, Type = BGMessageType.CommandResponse, Length = 2, Class = BGClass.GAP, CommandResponse = BGCommandResponse.GAPSetAdvData },
                    0x04,
                    StatusHandler));

                // Read results are decoded by AttributeReadHandler and surfaced through
                // OnAttributeRead.
                API.Add(BGMessageIndex.ResponseAttributesRead, new Message(
                    new MessageHeader() { Direction = 0x01, Type = BGMessageType.CommandResponse, Length = 7, Class = BGClass.Attributes, CommandResponse = BGCommandResponse.AttributesRead },
                    0x8444,
                    AttributeReadHandler));

                API.Add(BGMessageIndex.EventAttributesUserReadRequest, new Message(
                    new MessageHeader() { Direction = 0x01, Type = BGMessageType.Event, Length = 6, Class = BGClass.Attributes, Event = BGEvent.AttributesUserReadRequest },
                    0x2442,
                    AttributeUserReadHandler));

                // Attribute value events arrive through AttributeUserWriteHandler, so a client
                // writing an attribute shows up as OnAttributeUserWrite.
                API.Add(BGMessageIndex.EventAttributesValue, new Message(
                    new MessageHeader() { Direction = 0x01, Type = BGMessageType.Event, Length = 11, Class = BGClass.Attributes, Event = BGEvent.AttributesValue },
                    0x84422,
                    AttributeUserWriteHandler));

                API.Add(BGMessageIndex.EventConnectionFeatureInd, new Message(
                    new MessageHeader() { Direction = 0x01, Type = BGMessageType.Event, Length = 2, Class = BGClass.Connection, Event = BGEvent.ConnectionFeatureInd },
                    0x82,
                    EventsHandler));

                API.Add(BGMessageIndex.EventConnectionVersionInd, new Message(
                    new MessageHeader() { Direction = 0x01, Type = BGMessageType.Event, Length = 6, Class = BGClass.Connection, Event = BGEvent.ConnectionVersionInd },
                    0x4422,
                    ConnectionVersionIndicationHandler));

                // Protocol errors from the module are only printed via StatusHandler; no flag
                // changes.
                API.Add(BGMessageIndex.EventSystemProtocolError, new Message(
                    new MessageHeader() { Direction = 0x01, Type = BGMessageType.Event, Length = 2, Class = BGClass.System, Event = BGEvent.SystemProtocolError },
                    0x04,
                    StatusHandler));

                API.Add(BGMessageIndex.EventAttributesStatus, new Message(
                    new MessageHeader() { Direction = 0x01, Type = BGMessageType.Event, Length = 3, Class = BGClass.Attributes, Event = BGEvent.AttributesStatus },
                    0x24,
                    EventsHandler));

            }
            else
            {
                // Client-mode table: connection setup, scan parameters and discovery, with scan
                // results decoded by ScanResponseHandler.
                API.Add(BGMessageIndex.CommandGAPConnectDirect, new Message(
                    new MessageHeader() { Direction = 0x00, Type = BGMessageType.CommandResponse, Length = 15, Class = BGClass.GAP, CommandResponse = BGCommandResponse.GAPConnectDirect },
                    0x44442A,
                    CommandHandler));

                API.Add(BGMessageIndex.ResponseGAPConnectDirect, new Message(
                    new MessageHeader() { Direction = 0x01, Type = BGMessageType.CommandResponse, Length = 3, Class = BGClass.GAP, CommandResponse = BGCommandResponse.GAPConnectDirect },
                    0x24,
                    ResponseHandler));

                API.Add(BGMessageIndex.CommandGAPConnectSelective, new Message(
                    new MessageHeader() { Direction = 0, Type = BGMessageType.CommandResponse, Length = 8, Class = BGClass.GAP, CommandResponse = BGCommandResponse.GAPConnectSelective },
                    0x4444,
                    CommandHandler));

                API.Add(BGMessageIndex.ResponseGAPConnectSelective, new Message(
                    new MessageHeader() { Direction = 0x01, Type = BGMessageType.CommandResponse, Length = 3, Class = BGClass.GAP, CommandResponse = BGCommandResponse.GAPConnectSelective },
                    0x24,
                    ResponseHandler));

                API.Add(BGMessageIndex.CommandGAPSetFiltering, new Message(
                    new MessageHeader() { Direction = 0x00, Type = BGMessageType.CommandResponse, Length = 3, Class = BGClass.GAP, CommandResponse = BGCommandResponse.GAPSetFiltering },
                    0x222,
                    CommandHandler));

                API.Add(BGMessageIndex.ResponseGAPSetFiltering, new Message(
                    new MessageHeader() { Direction = 0x01, Type = BGMessageType.CommandResponse, Length = 2, Class = BGClass.GAP, CommandResponse = BGCommandResponse.GAPSetFiltering },
                    0x04,
                    ResponseHandler));

                API.Add(BGMessageIndex.CommandGAPSetScanParameters, new Message(
                    new MessageHeader() { Direction = 0x00, Type = BGMessageType.CommandResponse, Length = 5, Class = BGClass.GAP, CommandResponse = BGCommandResponse.GAPSetScanParameters },
                    0x244,
                    CommandHandler));

                API.Add(BGMessageIndex.ResponseGAPSetScanParameters, new Message(
                    new MessageHeader() { Direction = 0x01, Type = BGMessageType.CommandResponse, Length = 2, Class = BGClass.GAP, CommandResponse = BGCommandResponse.GAPSetScanParameters },
                    0x04,
                    StatusHandler));

                API.Add(BGMessageIndex.CommandGAPSetDirectedConnectableMode, new Message(
                    new MessageHeader() { Direction = 0x00, Type = BGMessageType.CommandResponse, Length = 7, Class = BGClass.GAP, CommandResponse = BGCommandResponse.GAPSetDirectedConnectableMode },
                    0x2A,
                    CommandHandler));

                API.Add(BGMessageIndex.ResponseGAPSetDirectedConnectableMode, new Message(
                    new MessageHeader() { Direction = 0x01, Type = BGMessageType.CommandResponse, Length = 2, Class = BGClass.GAP, CommandResponse = BGCommandResponse.GAPSetDirectedConnectableMode },
                    0x04,
                    ResponseHandler));

                API.Add(BGMessageIndex.CommandGAPSetInitiatingConParameters, new Message( // HOST->LOCAL  ::     { cmd_gap_set_initiating_con_parameters, 3 bytes payload }
                    new MessageHeader() { Direction = 0x00, Type = BGMessageType.CommandResponse, Length = 4, Class = BGClass.GAP, CommandResponse = BGCommandResponse.GAPSetInitiatingConParameters },
                    0x44,
                    CommandHandler));

                API.Add(BGMessageIndex.ResponseGAPSetInitiatingConParameters, new Message( //LOCAL->HOST       ::     {rsp_gap_set_initiating_con_parameters, 2 bytes payload }
                    new MessageHeader() { Direction = 0x01, Type = BGMessageType.CommandResponse, Length = 2, Class = BGClass.GAP, CommandResponse = BGCommandResponse.GAPSetInitiatingConParameters },
                    0x04,
                    ResponseHandler));

                API.Add(BGMessageIndex.CommandGAPSetNonresolvableAddress, new Message( //HOST->LOCAL     ::      { cmd_gap_set_nonresolvable_address, 1 bytes payload }
                    new MessageHeader() { Direction = 0x00, Type = BGMessageType.CommandResponse, Length = 2, Class = BGClass.GAP, CommandResponse = BGCommandResponse.GAPSetNonresolvableAddress },
                    0x82,
                    CommandHandler));

                API.Add(BGMessageIndex.ResponseGAPSetNonresolvableAddress, new Message( // LOCAL->HOST   ::     {rsp_gap_set_nonresolvable_address, 2 bytes payload }
                    new MessageHeader() { Direction = 0x01, Type = BGMessageType.CommandResponse, Length = 2, Class = BGClass.GAP, CommandResponse = BGCommandResponse.GAPSetNonresolvableAddress },
                    0x04,
                    ResponseHandler));

                API.Add(BGMessageIndex.CommandGAPDiscover, new Message( // HOST->LOCAL  ::    { cmd_gap_discover, 1 bytes payload }
                    new MessageHeader() { Direction = 0x00, Type = BGMessageType.CommandResponse, Length = 1, Class = BGClass.GAP, CommandResponse = BGCommandResponse.GAPDiscover },
                    0x02,
                    CommandHandler));

                API.Add(BGMessageIndex.ResponseGAPDiscover, new Message( // LOCAL->HOST   ::    {rsp_gap_discover, 2 bytes payload }
                    new MessageHeader() { Direction = 0x01, Type = BGMessageType.CommandResponse, Length = 2, Class = BGClass.GAP, CommandResponse = BGCommandResponse.GAPDiscover },
                    0x04,
                    StatusHandler));

                API.Add(BGMessageIndex.EventGAPScanResponse, new Message( // LOCAL->HOST   ::    { evt_gap_scan_response, 11 bytes payload }
                    new MessageHeader() { Direction = 0x01, Type = BGMessageType.Event, Length = 11, Class = BGClass.GAP, Event = BGEvent.GAPScanResponse },
                    0x822A23,
                    ScanResponseHandler));
            }


            // Shared entries, added after the mode branch; since Dictionary.Add throws on a
            // repeated key, none of these indices may also be added in either branch.
            API.Add(BGMessageIndex.CommandSystemReset, new Message( // HOST->LOCAL   ::  system_reset , 1 bytes payload }
                new MessageHeader() { Direction = 0x00, Type = BGMessageType.CommandResponse, Length = 1, Class = BGClass.System, CommandResponse = BGCommandResponse.SystemReset },
                0x2,
                CommandHandler));

            API.Add(BGMessageIndex.CommandSystemAddressGet, new Message( // HOST->LOCAL    ::   { system_address_get, 0 bytes payload }
                new MessageHeader() { Direction = 0x00, Type = BGMessageType.CommandResponse, Length = 0, Class = BGClass.System, CommandResponse = BGCommandResponse.SystemAddressGet },
                0x0,
                CommandHandler));

            API.Add(BGMessageIndex.ResponseSystemAddressGet, new Message( // LOCAL->HOST     ::  { rsp_system_address_get, 6 bytes payload }
                new MessageHeader() { Direction = 0x01, Type = BGMessageType.CommandResponse, Length = 0x00, Class = BGClass.System, CommandResponse = BGCommandResponse.SystemAddressGet },
                0xB,
                ResponseHandler));

            API.Add(BGMessageIndex.CommandAttributesRead, new Message( // HOST->LOCAL    ::   { cmd_attributes_read, 4 bytes payload }
                new MessageHeader() { Direction = 0x00, Type = BGMessageType.CommandResponse, Length = 4, Class = BGClass.Attributes, CommandResponse = BGCommandResponse.AttributesRead },
                0x44,
                CommandHandler));




            API.Add(BGMessageIndex.CommandGAPEndProcedure, new Message( //HOST->LOCAL  ::    { cmd_gap_end_procedure, 0 bytes payload }
                new MessageHeader() { Direction = 0x00, Type = BGMessageType.CommandResponse, Length = 0, Class = BGClass.GAP, CommandResponse = BGCommandResponse.GAPEndProcedure },
                0x0,
                CommandHandler));

            API.Add(BGMessageIndex.ResponseGAPEndProcedure, new Message( // LOCAL->HOST    ::  { cmd_gap_end_procedure, 2 bytes payload }
                new MessageHeader() { Direction = 0x01, Type = BGMessageType.CommandResponse, Length = 2, Class = BGClass.GAP, CommandResponse = BGCommandResponse.GAPEndProcedure },
                0x04,
                StatusHandler));




            API.Add(BGMessageIndex.CommandGAPSetMode, new Message( //HOST->LOCAL  ::    { cmd_gap_set_mode, 2 bytes payload }
                new MessageHeader() { Direction = 0x00, Type = BGMessageType.CommandResponse, Length = 2, Class = BGClass.GAP, CommandResponse = BGCommandResponse.GAPSetMode },
                0x22,
                CommandHandler));

            API.Add(BGMessageIndex.ResponseGAPSetMode, new Message( // LOCAL->HOST    ::  { rsp_gap_set_mode, 2 bytes payload }
                new MessageHeader() { Direction = 0x01, Type = BGMessageType.CommandResponse, Length = 2, Class = BGClass.GAP, CommandResponse = BGCommandResponse.GAPSetMode },
                0x04,
                StatusHandler));




            API.Add(BGMessageIndex.CommandConnectionGetStatus, new Message( // HOST->LOCAL   ::    { cmd_connection_get_status, 1 bytes payload }
                new MessageHeader() { Direction = 0x00, Type = BGMessageType.CommandResponse, Length = 1, Class = BGClass.Connection, CommandResponse = BGCommandResponse.ConnectionGetStatus },
                0x2,
                CommandHandler));

            API.Add(BGMessageIndex.ResponseConnectionGetStatus, new Message( // LOCAL->HOST      ::  { rsp_connection_get_status, 2 bytes payload }
                new MessageHeader() { Direction = 0x01, Type = BGMessageType.CommandResponse, Length = 1, Class = BGClass.Connection, CommandResponse = BGCommandResponse.ConnectionGetStatus },
                0x2,
                ResponseHandler));




            API.Add(BGMessageIndex.CommandConnectionDisconnect, new Message( // HOST->LOCAL    ::   { cmd_connection_disconnect, 1 bytes payload }
                new MessageHeader() { Direction = 0x00, Type = BGMessageType.CommandResponse, Length = 1, Class = BGClass.Connection, CommandResponse = BGCommandResponse.ConnectionDisconnect },
                0x2,
                CommandHandler));

            API.Add(BGMessageIndex.ResponseConnectionDisconnect, new Message( // LOCAL->HOST      ::  { rsp_connection_disconnect, 3 bytes payload }
                new MessageHeader() { Direction = 0x01, Type = BGMessageType.CommandResponse, Length = 3, Class = BGClass.Connection, CommandResponse = BGCommandResponse.ConnectionDisconnect },
                0x42,
                ResponseHandler));



            // Registered in both modes, so connection state tracking in
            // EventConnectionStatusHandler works whichever table is loaded.
            API.Add(BGMessageIndex.EventConnectionStatus, new Message(  //LOCAL->HOST       ::   { evt_connection_status, 16 bytes payload }
                new MessageHeader() { Direction = 0x01, Type = BGMessageType.Event, Length = 16, Class = BGClass.Connection, Event = BGEvent.ConnectionStatus },
                0x24442A22,
                EventConnectionStatusHandler));

            API.Add(BGMessageIndex.EventConnectionDisconnected, new Message( // LOCAL->HOST      ::  { evt_connection_disconnected, 3 bytes payload }
                new MessageHeader() { Direction = 0x01, Type = BGMessageType.Event, Length = 3, Class = BGClass.Connection, Event = BGEvent.ConnectionDisconnected },
                0x42,
                ConnectionDisconnectedHandler));

        }

        /// <summary>
        /// Builds a packet from the table entry and the arguments, in the order the entry's type
        /// codes dictate, then hands it to Output.
        /// </summary>
        public void SendMessage(BGMessageIndex message, params object[] parameters)
        {
            // The packet's header is replaced from the table entry right after the lookup.
            var packet = new CommandPacket(null);
            // An index absent from the loaded table, or any index after Dispose, throws here
            // before anything is written.
            if (!API.Keys.Contains(message))
            {
                throw new NotImplementedException("Message Index [" + Enum.GetName(typeof(BGMessageIndex), message) + "] not implemented.");
            }
            packet.header = API[message].Header;
            uint parameterTypes = API[message].Parameters;

            int i = 0;
            int pos = 0;
            ushort size = 0;
            byte[] temp = new byte[] { };

            // Consumes one 4-bit type code per iteration and stops when no nonzero nibbles remain,
            // so an entry with parameters 0 sends an empty payload and ignores any arguments.
            while (parameterTypes > 0)
            {
                if (i > parameters.Count()) throw new IndexOutOfRangeException();
                var parmType = (BGParameterType)(parameterTypes & 0x0F);
                switch (parmType)
                {
                    case BGParameterType.UInt8:
                    case BGParameterType.Int8:
                        // Convert.ToByte throws OverflowException for values outside 0..255, so
                        // passing 300 for a byte field fails rather than wrapping.
                        packet.payload[pos] = Convert.ToByte(parameters[i++]); pos += 1;
                        break;
                    case BGParameterType.UInt16:
                    case BGParameterType.Int16:
                        // BitConverter emits the host's byte order, which is low byte first on
                        // little-endian machines.
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(parameters[i++])), 0, packet.payload, pos, 2);
                        pos += 2;
                        break;
                    case BGParameterType.UInt32:
                    case BGParameterType.Int32:
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(parameters[i++])), 0, packet.payload, pos, 4);
                        pos += 4;
                        break;
                    case BGParameterType.HWAddress:
                        // Copies the first six bytes exactly as given with no reversal; an array
                        // shorter than six throws IndexOutOfRangeException.
                        byte[] addr = (byte[])parameters[i++];
                        for (int j = 0; j < 6; j++)
                        {
                            packet.payload[pos++] = addr[j];
                        }
                        break;
                    case BGParameterType.UInt8Array:
                    case BGParameterType.String:
                        // Array arguments put only a one-byte length into the payload; the bytes
                        // themselves go to packet.data starting at index 0. The cast keeps only
                        // the low 8 bits, so a 300-byte array writes 44.
                        temp = (byte[])parameters[i++];
                        size = (ushort)temp.Length;
                        packet.payload[pos++] = (byte)size;
                        Array.Copy(temp, 0, packet.data, 0, size);
                        break;
                    case BGParameterType.UInt16Array:
                        temp = (byte[])parameters[i++];
                        size = (ushort)temp.Length;
                        // Same as above, but the length prefix is two bytes, low byte first.
                        packet.payload[pos++] = (byte)(size & 0xFF);
                        packet.payload[pos++] = (byte)((size >> 8) & 0xFF);
                        Array.Copy(temp, 0, packet.data, 0, size);
                        break;

                }
                // Shifts the next parameter code into the low nibble.
                parameterTypes >>= 4;
            }

            // The header length covers the fixed payload plus any array bytes; for example, a
            // 4-byte fixed part followed by a 3-byte array gives Length 7.
            packet.header.Length = (ushort)pos;
            if (size > 0) packet.header.Length += size;

            // Trims both buffers to what was actually written, so the transport sends neither
            // unused payload slots nor unused data bytes.
            packet.payload = packet.payload.Take(pos).ToArray();
            packet.data = packet.data.Take(size).ToArray();

            // The flags are set before Output runs, so a response handled synchronously inside
            // Output is not overwritten afterwards.
            if (Output != null)
            {
                CommandSent = true;
                ResponseReceived = false;
                Output(packet);
            }
        }

        /// <summary>
        /// Entry point for incoming messages: matches the header against the table, using
        /// MessageHeader.Equals, and runs that entry's handler on the payload.
        /// </summary>
        public void CallHandler(MessageHeader header, byte[] data)
        {
            try
            {
                // First throws InvalidOperationException when no header matches; that is caught
                // below like any handler failure.
                var message = API.First(x => x.Value.Header.Equals(header)).Key;
                API[message].Handler(message, data);
            }
            catch (Exception e)
            {
                // Every failure, whether an unknown header, a short payload or an exception from a
                // subscriber, is reduced to a console line and not rethrown.
                Console.WriteLine(e.Message);
            }
        }

        public void CommandHandler(BGMessageIndex message, byte[] data)
        {

        }

        /// <summary>
        /// Marks that a response arrived, then decodes the few responses that carry data worth
        /// showing.
        /// </summary>
        public void ResponseHandler(BGMessageIndex message, byte[] data)
        {
            ResponseReceived = true;

            switch (message)
            {
                case BGMessageIndex.ResponseAttributesWrite:
                case BGMessageIndex.ResponseAttributesSend:
                    // The two-byte result code is read little-endian and printed by enum name; an
                    // undefined code prints an empty name.
                    var status = (UInt16)(data[1] << 8 | data[0]);
                    ColorConsole.WriteLine("Result: " + Enum.GetName(typeof(BGStatus), status), ConsoleColor.Gray);
                    break;

                case BGMessageIndex.ResponseSystemAddressGet:
                    // Stores the six address bytes in received order and replaces LocalAddress
                    // wholesale.
                    LocalAddress = new Address(data);
                    ColorConsole.WriteLine("Local Device Addres: " + LocalAddress.ToString(), ConsoleColor.Gray);
                    break;

                case BGMessageIndex.ResponseGAPEndProcedure:
                    break;
            }
        }

        /// <summary>
        /// Logs every event it receives; attribute status events are also decoded.
        /// </summary>
        public void EventsHandler(BGMessageIndex message, byte[] data)
        {
            Console.WriteLine("EventsHandler: " + Enum.GetName(typeof(BGMessageIndex), message));

            switch (message)
            {
                case BGMessageIndex.EventAttributesStatus:
                    var sbResult = new StringBuilder();
                    // Handle is bytes 0..1, little-endian; byte 2 holds the flags, with bit 0 for
                    // notify and bit 1 for indicate, so a value of 0x03 prints both as true.
                    sbResult.AppendFormat("Handle {0:X2} - Status", (ushort)(data[1] << 8 | data[0]));
                    sbResult.Append(" Notify: ");
                    sbResult.Append(((data[2] & 0x01) == 0x01) ? "true" : "false");
                    sbResult.Append(" Indicate: ");
                    sbResult.Append(((data[2] & 0x02) == 0x02) ? "true" : "false");
                    ColorConsole.WriteLine(sbResult.ToString(), ConsoleColor.Yellow);
                    break;
                case BGMessageIndex.EventConnectionDisconnected:
                    IsConnected = false;
                    ColorConsole.WriteLine("Connection " + data[0].ToString() + " terminated", ConsoleColor.Yellow);
                    break;
            }
        }

        /// <summary>
        /// Empties the table, so afterwards SendMessage throws for every index and CallHandler only
        /// prints lookup errors.
        /// </summary>
        public void Dispose()
        {
            this.API.Clear();
        }

        /// <summary>
        /// Always targets connection 0 and clears IsConnected at once, without waiting for the
        /// disconnect response or event.
        /// </summary>
        public void ConnectionDisconnect()
        {
            SendMessage(BGMessageIndex.CommandConnectionDisconnect, 0x0);
            IsConnected = false;
        }

        public void ConnectionGetStatus()
        {
            SendMessage(BGMessageIndex.CommandConnectionGetStatus, 0x0);
        }

        /// <summary>
        /// Both modes go out as single bytes. IsAdvertising changes only for GeneralDiscoverable
        /// (true) or NonDiscoverable (false); any other discoverable mode leaves it as it was.
        /// </summary>
        public void GAPSetMode(BGDiscoverableMode discover, BGDiscoverMode connect)
        {
            SendMessage(BGMessageIndex.CommandGAPSetMode, (byte)discover, (byte)connect);

            if (discover == BGDiscoverableMode.GeneralDiscoverable)
                IsAdvertising = true;
            else if (discover == BGDiscoverableMode.NonDiscoverable)
                IsAdvertising = false;
        }

        /// <summary>
        /// Arguments are passed in the order the CommandGAPSetAdvParameters codes expect: min
        /// interval, max interval, channel mask.
        /// </summary>
        public void GAPSetAdvertisingParameters(ushort minInterval, ushort maxInterval, byte channels)
        {
            SendMessage(BGMessageIndex.CommandGAPSetAdvParameters, minInterval, maxInterval, channels);
        }

        public void GAPEndProcedure()
        {
            SendMessage(BGMessageIndex.CommandGAPEndProcedure);
        }

        /// <summary>
        /// The value travels as a length-prefixed array, so its bytes end up in packet.data rather
        /// than in the fixed payload.
        /// </summary>
        public void WriteAttribute(ushort handle, byte[] value, byte offset = 0)
        {
            SendMessage(BGMessageIndex.CommandAttributesWrite, handle, offset, value);
        }

        /// <summary>
        /// Connection and error code go in the fixed payload, and the value follows as a
        /// length-prefixed array.
        /// </summary>
        public void UserReadResponse(byte connection, byte attribute_error, byte[] value)
        {
            SendMessage(BGMessageIndex.CommandAttributesUserReadResponse, connection, attribute_error, value);
        }

        /// <summary>
        /// Only connection and error code are passed, but this entry's parameter codes are 0x22, so
        /// both are consumed.
        /// </summary>
        public void UserWriteResponse(byte connection, byte attribute_error)
        {
            SendMessage(BGMessageIndex.CommandAttributesUserWriteResponse, connection, attribute_error);
        }

        /// <summary>
        /// The argument order is connection, handle, value; it must match the 0x842 codes read low
        /// nibble first.
        /// </summary>
        public void SendAttribute(byte connection, ushort handle, byte[] value)
        {
            SendMessage(BGMessageIndex.CommandAttributesSend, connection, handle, value);
        }

        /// <summary>
        /// This entry is in the shared table, so reads can be sent in either mode.
        /// </summary>
        public void ReadAttribute(ushort handle, ushort offset)
        {
            SendMessage(BGMessageIndex.CommandAttributesRead, handle, offset);
        }

        public void ScanResponseHandler(BGMessageIndex message, byte[] data)
        {
            // RSSI is a signed byte, so 0xC4 prints as -60. Byte 1 is the packet type, and bytes
            // 2..7 are the sender address, reversed as in ConnectionStatusArgs.
            var rssi = (sbyte)data[0];
            var pkt = data[1];
            var addr = new Address(data.Skip(2).Take(6).Reverse().ToArray());
            Console.Write(addr.ToString());
            Console.Write("    RSSI: {0} Packet Type {1}", rssi, pkt);
            Console.WriteLine();
        }

        /// <summary>
        /// Bit 0 of the flags decides connected versus disconnected. On connect it clears
        /// IsAdvertising, because advertising is not expected to continue once a link is up.
        /// </summary>
        public void EventConnectionStatusHandler(BGMessageIndex message, byte[] data)
        {
            var args = new ConnectionStatusArgs(data);
            if ((args.Flags & 0x01) == 0x01)
            {
                Console.Write("Connected to " + args.Connection.ToString() + " - " + args.Address.ToString());
                // Bit 1 of the flags selects the encrypted or not-encrypted wording.
                Console.WriteLine((((args.Flags & 0x02) == 0x02) ? " Encrypted" : " Not Encrypted") + " Bonding: " + args.Bonding.ToString("X2"));
                Console.WriteLine("  Address Type: " + ((args.AddressType == 0x00) ? "Public" : "Random"));
                // Raw interval units are scaled by 1.25 and timeout units by 10 to print
                // milliseconds; latency is printed raw.
                Console.WriteLine("  Connection Interval: " + (args.ConnectionInterval * (1.25)).ToString() + " ms" + " Timeout: " + (args.Timeout * (10)).ToString() + " ms" + "  Latency: " + args.Latency.ToString());
                IsAdvertising = false;
                IsConnected = true;
            }
            else
            {
                Console.WriteLine("Disconnected from " + args.Connection.ToString());
                IsConnected = false;
            }
        }

        public void AttributeReadHandler(BGMessageIndex messageIndex, byte[] data)
        {
            var e = new AttributeReadEventArgs(data);
            // Subscribers receive the table's Message entry as sender, not this BlueAPI instance.
            OnAttributeRead(API[messageIndex], e);
        }

        public void AttributeUserReadHandler(BGMessageIndex messageIndex, byte[] data)
        {
            var e = new AttributeUserReadEventArgs(data);

            // Logs the request before raising OnAttributeUserRead; the subscriber is expected to
            // answer with UserReadResponse.
            ColorConsole.WriteLine("[User Read] Handle: " + e.Handle + " Offset: " + e.Offset + " Max Length: " + e.MaxSize, ConsoleColor.White);
            OnAttributeUserRead(API[messageIndex], e);
        }

        public void AttributeUserWriteHandler(BGMessageIndex messageIndex, byte[] data)
        {
            var e = new AttributeUserWriteEventArgs(data);

            // Logs handle, offset and the written bytes before raising OnAttributeUserWrite.
            ColorConsole.WriteLine("[User Write] Handle: " + e.Handle + " Offset: " + e.Offset + " Data: " + e.Data.DisplayArray("[{0:X2}]"), ConsoleColor.White);
            OnAttributeUserWrite(API[messageIndex], e);
        }

        public void ConnectionDisconnectedHandler(BGMessageIndex messageIndex, byte[] data)
        {
            IsConnected = false;
            // Byte 0 is the connection and bytes 1..2 the reason, little-endian; Enum.GetName
            // returns null for an undefined reason, so the message then ends after "terminated: ".
            var result = Enum.GetName(typeof(BGStatus), (BGStatus)(data[2] << 8 | data[1]));
            ColorConsole.WriteLine("Connection " + data[0] + " terminated: " + result, ConsoleColor.Yellow);
            // IsConnected is already false when subscribers run, so they can reconnect or restart
            // advertising from inside the callback.
            OnConnectionDisconnected(API[messageIndex], new EventArgs());
        }

        public void StatusHandler(BGMessageIndex messageIndex, byte[] data)
        {
            // Reads a little-endian two-byte status and prints its enum name; no flags change,
            // including ResponseReceived.
            var status = (BGStatus)(data[1] << 8 | data[0]);
            ColorConsole.WriteLine(Enum.GetName(typeof(BGStatus), status), ConsoleColor.DarkYellow);
        }

        public void ConnectionVersionIndicationHandler(BGMessageIndex messageIndex, byte[] data)
        {
            var args = new VersionIndicationArgs(data);
            // Manufacturer and subversion print as four hex digits, and version as two.
            System.Console.WriteLine(string.Format("Connection: {0} Manufacturer: 0x{1:X4} Version: 0x{2:X2} 0x{3:X4}", args.Connection, args.Manufacturer, args.Version, args.Subversion));
        }

    }

    public class AttributeUserReadEventArgs : EventArgs
    {
        public byte Connection;
        public UInt16 Handle;
        public UInt16 Offset;
        public byte MaxSize;

        /// <summary>
        /// Needs six bytes: connection, handle (1..2), offset (3..4), both little-endian, then the
        /// maximum length the reply may carry.
        /// </summary>
        public AttributeUserReadEventArgs(byte[] data)
        {
            Connection = data[0];
            Handle = (ushort)(data[2] << 8 | data[1]);
            Offset = (ushort)(data[4] << 8 | data[3]);
            MaxSize = data[5];
        }

        /// <summary>
        /// Builds the args without a packet; maxSize defaults to 20 when not given.
        /// </summary>
        public AttributeUserReadEventArgs(ushort handle, byte connection = 0, ushort offset = 0, byte maxSize = 20)
        {
            Connection = connection;
            Handle = handle;
            Offset = offset;
            MaxSize = maxSize;
        }
    }

    public class AttributeUserWriteEventArgs : EventArgs
    {
        public byte Connection { get; set; }
        public ushort Handle;
        public ushort Offset;
        public BGAttributeChangeReason AttributeChangeReason { get; set; }
        public byte[] Data;

        /// <summary>
        /// Layout: connection (0), change reason (1), handle (2..3), offset (4..5), value length
        /// (6), then the value from byte 7.
        /// </summary>
        public AttributeUserWriteEventArgs(byte[] data)
        {

            Connection = data[0];
            AttributeChangeReason = (BGAttributeChangeReason)data[1];
            Handle = (ushort)(data[3] << 8 | data[2]);
            Offset = (ushort)(data[5] << 8 | data[4]);
            // Take stops at the end of the array, so a length byte larger than the bytes actually
            // present yields a shorter Data rather than an exception.
            Data = data.Skip(7).Take(data[6]).ToArray();
        }
    }
}
