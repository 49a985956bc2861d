/*
 * Emulates a small register map held in memory. A control write selects a 16-bit address, a
 * control byte and a length, and later data reads and writes act on that address, so
 * WriteRegisterControl must come first. Info and limit registers return fixed or computed values.
 * Log registers forward to an owned LogServer filled with a generated log. LogDumpEnabled mirrors
 * whether entries are being dumped automatically, and any other data write clears it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace BlueGigaDotNet
{
    public class RegisterServer
    {
        // object for controlling log read
        public LogServer LogServer = new LogServer();

        public bool LogDumpEnabled { get; set; }

        /// <summary>
        /// These are set by WriteRegisterControl; Length also sets how many bytes ReadLimits
        /// returns.
        /// </summary>
        private ushort Address;
        private byte Control;
        private byte Length;

        /// <summary>
        /// This field is never assigned in this class, so it reads as 0.
        /// </summary>
        private byte Exceedances;

        private byte[] buffer = new byte[128];

        /// <summary>
        /// ReadRegisterData returns these arrays themselves, so a caller that changes the result
        /// alters the stored versions.
        /// </summary>
        public byte[] SoftwareVersion = new byte[] { 0x00, 0x01, 0x00, 0x00 };
        public byte[] APIVersion = new byte[] { 0x00, 0x01, 0x00, 0x00 };
        public string Identifier = "";

        private EpochTime CurrentTime = new EpochTime(DateTime.UtcNow);

        private TimeSpan FlightTime = new TimeSpan(13, 59, 37); 
        private float LimitRotorRPM = 408.0f;
        private float LimitEngineRPM = 2718.0f;
        private float LimitCHT = 260.0f;
        private float LimitOT = 245.0f;
        private float LimitEGT = 705.0f;

        public RegisterServer()
        {
            //temporary reference for the logserver
            LogServer.Server = this;

            // With the default seed, the same ten-flight log is built on every start.
            LogServer.GenerateRandomLog(10);
        }

        public void WriteRegisterControl(byte[] data)
        {
            if(data.Length >= 2)
            {
                // The address arrives big-endian: { 0x12, 0x34 } selects 0x1234. Input shorter
                // than 2 bytes is ignored.
                Address = (ushort)(data[0] << 8 | data[1]);
                // Control and Length change only on an exact 4-byte write. A write of 2, 3 or 5 or
                // more bytes moves the address and keeps the previous pair.
                if(data.Length == 4)
                {
                    this.Control = data[2];
                    this.Length = data[3];
                }
            }
        }

        public byte[] ReadRegisterControl()
        {
            // Uses the same layout that WriteRegisterControl accepts, so a read-back can be
            // written again unchanged.
            return new byte[] { (byte)(Address >> 8), (byte)(Address & 0xFF), Control, Length };
        }

        public bool WriteRegisterData(byte[] data)
        {
            bool result = true;
            if (this.Address == Register.LogReadControl) //Start Read Log Entries
            {
                // data must hold at least one byte. Auto-dump turns on only when every
                // MaskAutoDump bit is set in data[0].
                LogDumpEnabled = (data[0] & Register.MaskAutoDump) == Register.MaskAutoDump;
                LogServer.AutoDumpEnabled = LogDumpEnabled;
            }
            else
            {
                // Any other data write stops auto-dump, including writes to addresses that are
                // then rejected with false.
                LogDumpEnabled = false;
                switch (this.Address)
                {
                    case Register.LogReadStartTime: // Log Read Start Time
                        // The LogServer setters snap these times onto existing log stamps, so a
                        // read-back may differ from the value written.
                        LogServer.LogReadStartTime = new EpochTime(data);
                        break;
                    case Register.LogReadEndTime: // Log Read End Time
                        LogServer.LogReadEndTime = new EpochTime(data);
                        break;
                    case Register.LogReadIncrementTime: // Log Read Increment Time
                        // The LogServer setter caps the increment at 60 seconds and drops the
                        // milliseconds.
                        LogServer.LogReadIncrementTime = new EpochTime(data);
                        break;
                    default:
                        result = false;
                        break;
                }
            }

            return result;
        }

        public byte[] ReadRegisterData()
        {
            // Unknown addresses read back as these four filler bytes.
            byte[] result = new byte[] { 0x85, 0x85, 0x85, 0x85 };

            switch (this.Address)
            {
                //Info Registers
                case Register.SoftwareVersion: // Software Version
                    result = SoftwareVersion;
                    break;
                case Register.APIVersion: // API Version
                    result = APIVersion;
                    break;
                case Register.FlightTime: // Flight Time... To be parsed elsewhere
                    result = new byte[8];
                    // Builds 8 bytes: whole hours as a uint, then minutes and seconds as ushorts,
                    // all in host byte order, unlike the big-endian address. 13:59:37 gives 13, 59
                    // and 37. The cast truncates TotalHours.
                    Array.ConstrainedCopy(BitConverter.GetBytes((uint)FlightTime.TotalHours), 0, result, 0, 4);
                    Array.ConstrainedCopy(BitConverter.GetBytes((UInt16)FlightTime.Minutes), 0, result, 4, 2);
                    Array.ConstrainedCopy(BitConverter.GetBytes((UInt16)FlightTime.Seconds), 0, result, 6, 2);
                    break;
                case Register.Identifier: // Aircraft Identifier
                    // An empty identifier yields a zero-length array.
                    result = Encoding.ASCII.GetBytes(Identifier);
                    break;
                case Register.CurrentTime: // Current Date-Time
                    // The time is refreshed on every read, so it reports the moment of the read.
                    CurrentTime = EpochTime.ConvertToEpoch(DateTime.UtcNow);
                    result = CurrentTime.GetBytes();
                    break;
                case Register.Exceedances: // Number of Exceedances
                    // Only the first byte is kept, which gives a one-byte result.
                    result[0] = Exceedances;
                    Array.Resize(ref result, 1);
                    break;
                //Setting Registers
                case Register.LimitRotorRPM: // Overspeed Limit - rotor rpm
                case Register.LimitEngineRPM: // Overspeed Limit - engine rpm
                case Register.LimitCHT: // Critical Limit - cht
                case Register.LimitOT: // Critical Limit - ot
                case Register.LimitEGT: // Critical Limit - egt
                    // All five limit addresses share one reader. It starts at the selected address
                    // and may return several limits.
                    result = ReadLimits();
                    break;

                //Log Server Control
                case Register.LogControl: // Log Server Control
                    result = LogServer.LogControl;
                    break;
                case Register.LogEntryCount: // Log Entry Count
                    result = BitConverter.GetBytes(LogServer.LogEntryCount);
                    break;
                case Register.LogReadControl: // Read Log Entry
                    // Reading this register consumes an entry and advances the read window.
                    // LogDumpEnabled is refreshed afterwards because the read may have ended
                    // auto-dump.
                    result = LogServer.ReadLogEntry();
                    LogDumpEnabled = LogServer.AutoDumpEnabled;
                    break;
                case Register.LogReadStartTime: // Log Read Start Time
                    result = LogServer.LogReadStartTime.GetBytes();
                    break;
                case Register.LogReadEndTime: // Log Read End Time
                    result = LogServer.LogReadEndTime.GetBytes();
                    break;
                case Register.LogReadIncrementTime: // Log Read Increment Time
                    result = BitConverter.GetBytes(LogServer.LogReadIncrementTime.Seconds);
                    break;
                
            }

            return result;
        }

        public byte[] ReadLimits()
        {
            List<byte> temp = new List<byte>();

            // Marks the end of the limit block, one 4-byte slot past LimitEGT.
            ushort addressCap = Register.LimitEGT + 0x0004;
            ushort addressIndex = this.Address;
            //read the length from the control... 0 means any size read (or use a max)
            int length = ((this.Length > 0) ? this.Length : 4);
            //get the actual length of the request, if it crosses the whole register, truncate it
            length -= length % 4; // always round to the nearest long
            // The length is rounded down to whole 4-byte values and cut at the end of the block.
            // Length 0 gives 4, 10 gives 8, and 3 gives 0 and an empty result. From LimitEGT, any
            // Length of 4 or more gives only that one value.
            length = Math.Min(length, addressCap - addressIndex);
            addressCap = (ushort)(addressIndex + length);
            
            // Steps through 4-byte slots. A slot whose address matches no limit adds nothing, so
            // the result can be shorter than length. Values are floats in host byte order.
            for(;addressIndex < addressCap; addressIndex += 0x04)
            {
                switch (addressIndex)
                {
                    case Register.LimitRotorRPM: // overspeed - rotor
                        temp.AddRange(BitConverter.GetBytes(LimitRotorRPM));
                        break;
                    case Register.LimitEngineRPM: // overspeed - engine
                        temp.AddRange(BitConverter.GetBytes(LimitEngineRPM));
                        break;
                    case Register.LimitCHT: // critical - cht
                        temp.AddRange(BitConverter.GetBytes(LimitCHT));
                        break;
                    case Register.LimitOT: // critical - ot
                        temp.AddRange(BitConverter.GetBytes(LimitOT));
                        break;
                    case Register.LimitEGT: // critical - egt
                        temp.AddRange(BitConverter.GetBytes(LimitEGT));
                        break;
                    default:
                        break;
                }
            }
            return temp.ToArray();
        }

        public void LoadLogFromFile(string infile)
        {
            FileInfo info = new FileInfo(infile);
            // The extension test is case-sensitive.
            if (info.Extension != ".csv")
            {
                return;
            }
        }
    }
}
