using BlueGigaDotNet;
using HighPrecisionTimer;
using LibUsbDotNet;
using LibUsbDotNet.Main;
using OfficeOpenXml;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using USB;

namespace R22R44_EMU
{
    public partial class Form1 : Form
    {
        static private bool bCalibrating = false;
        static public bool bHelpShown = false;

        /// <summary>
        /// Both finders match vendor ID 0xFFFF and differ only in product ID, 0x0046 against
        /// 0x0911.
        /// </summary>
        public static UsbDeviceFinder UsbFinderAppl = new UsbDeviceFinder(0xffff, 0x0046);
        public static UsbDeviceFinder UsbFinderBtlr = new UsbDeviceFinder(0xffff, 0x0911);

        public static RegisterClient registerAPI = new RegisterClient();

        /// <summary>
        /// EPOCH has DateTimeKind.Unspecified, and DateTime subtraction ignores Kind, so
        /// differences from it are Unix seconds only when the other time is UTC.
        /// </summary>
        static readonly private DateTime EPOCH = new DateTime(1970, 1, 1);
        /// <summary>
        /// 4294967294 is 0xFFFFFFFE, one below the largest uint, so FARFUTURE is the last second a
        /// 32-bit epoch count can hold short of 0xFFFFFFFF.
        /// </summary>
        static readonly private DateTime FARFUTURE = EPOCH.AddSeconds(4294967294);

        static readonly int MIN_TIME_BETWEEN_FLIGHTS = 5;  // Minutes between flights

        // Maximums for each sub-item, plus when they happened (might be more practical to make this a class)
        [Serializable]

        public struct EMUData
        {
            public uint RecordCount;                // How many records in logData

            // From Properties tab
            public string Identifier;           // This is a 20 character MD5 checksum
            public DateTime EMUDateTime;
            public uint RecordHours;
            public long lSWVersion;              // In binary MMmmPP format 
            public string SWversion;           // In MM.mm.PP format
            public string EMUInternalID;       // Its unique ID - also printed on the board as M/N XXXXXXXXXXXXXX
            public DateTime LastMechanicReset;  // As HH:mm:ss dd-MMM-YYYY
            public byte ExceedanceFlags;          // Raw value of exceedance flags
            public float RotorLimit;              // These are the exceedance limits in Hz [=RPM/60]
            public float EngineLimit;
            public float CHTLimit;
            public float OTLimit;

            public float RotorMaximum;            // These are the maximums (in Hz) through all the logged data
            public float EngineMaximum;
            public float CHTMaximum;
            public float OTMaximum;

            public float EGTLimit;  // R44 Cadet: Actually this is the maximum whatever the EGT ever was!!? Not the limit?

            public uint ExceedRotorCount;         // How many Rotor/Engine/etc exceedances stored
            public List<Exceedance> MaxRotor;     // List of Rotor exceedance events, each containing a value and a date/time
            public uint ExceedEngineCount;
            public List<Exceedance> MaxEngine;
            public uint ExceedCHTCount;
            public List<Exceedance> MaxCHT;
            public uint ExceedOTCount;
            public List<Exceedance> MaxOT;
            public uint ExceedEGTCount;
            public List<Exceedance> MaxEGT;

            public char AircraftTypeCode;
            public string AircraftType;
            public string AircraftSerialNumber;

            // These are in the log itself
            public DateTime FirstTimestamp; //  Timespan of this record
            public DateTime LastTimestamp;

            public int RawRecordCount;
            public Byte[] RawLogData;

        }

        private struct FlightRec
        {
            public string Name;
            public DateTime Start;
            public DateTime Stop;
            public TimeSpan Duration;
            public int FirstRecord;
            public int RecordCount;
        };

        /// <summary>
        /// Explicit offsets place each field at a fixed byte position of the raw record and let
        /// fields share bytes, as at offsets 36 to 39.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct MyEntry
        {
            [FieldOffset(0)]
            public UInt16 Milliseconds;
            /// <summary>
            /// Seconds starts at offset 2, right after the 2-byte Milliseconds, so it is not 4-byte
            /// aligned; explicit layout permits this.
            /// </summary>
            [FieldOffset(2)]
            public UInt32 Seconds;

            [FieldOffset(6)]
            public UInt16 RotorRPM;
            [FieldOffset(8)]
            public UInt16 EngineRPM;
            [FieldOffset(10)]
            public Int16 CHT;
            [FieldOffset(12)]
            public Int16 OilTemp;
            [FieldOffset(14)]
            public Int16 EGT1;
            [FieldOffset(16)]
            public Int16 EGT2;
            [FieldOffset(18)]
            public Int16 EGT3;
            [FieldOffset(20)]
            public Int16 EGT4;
            [FieldOffset(22)]
            public Int16 EGT5;
            [FieldOffset(24)]
            public Int16 EGT6;
            [FieldOffset(26)]
            public Int16 OutsideAirTemp;
            [FieldOffset(28)]
            public Int16 AmbientAirTemp;
            [FieldOffset(30)]
            public Int16 ManifoldPressure;
            [FieldOffset(32)]
            public UInt16 AmbientPressure;

            [FieldOffset(34)]
            public byte ExceedanceFlags;
            [FieldOffset(35)]
            public byte SampleRate;

            [FieldOffset(36)]
            public UInt16 SysVolts;
            /// <summary>
            /// GovVolts reads the same two bytes as SysVolts but as signed: 0xFFFF is 65535 as
            /// SysVolts and -1 as GovVolts.
            /// </summary>
            [FieldOffset(36)]
            public Int16 GovVolts; // R44
            [FieldOffset(38)]
            public Int16 GovEnable;
            /// <summary>
            /// On a little-endian host GovSwitch is byte 39, the high byte of the Int16 GovEnable
            /// at 38, so writing either changes the other.
            /// </summary>
            [FieldOffset(39)]
            public byte GovSwitch;

            [FieldOffset(40)]
            public Int16 Filler1;        // Filler
            [FieldOffset(42)]
            public Int16 Filler2;        // Filler
            [FieldOffset(44)]
            public Int16 Filler3;        // Filler
        }

        private struct Timestamps
        {
            public long time;
            public int rec;
        }

        static int cachedRawItemRecord = -1;
    }

    // These values are as used for the exceedances
    enum ExceedFlags
    {
        /// <summary>
        /// Each flag is a single bit, so several can be OR-ed into one byte; no EGT bit is defined.
        /// </summary>
        RotorFreq = 0x01,
        EngineFreq = 0x02,
        CHT_Exceed = 0x04,
        OilTemp = 0x08
    };

    /// <summary>
    /// Sixteen members, bits 0 to 15, exactly fill the UInt16 ValidFlags of ELREVANLogEntry; for
    /// example, OTvalid is 0x0008 and govSwitchValid is 0x8000.
    /// </summary>
    enum eValidValue
    {
        // Not used,  
        Unused_1 = 1<< 0,
        Unused_2 = 1 << 1,
        CHTvalid = 1 << 2,
        OTvalid = 1 << 3,
        OATvalid = 1 << 4,
        AmbientTempValid = 1 << 5,
        ManifoldPressureValid = 1 << 6,
        AmbientPressureValid = 1 << 7,
        // R22 EGT
        EGTvalid_0 = 1 << 8,
        // R44 EGTs
        EGTvalid_1 = 1 << 9,
        EGTvalid_2 = 1 << 10,
        EGTvalid_3 = 1 << 11,
        EGTvalid_4 = 1 << 12,
        EGTvalid_5 = 1 << 13,
        VoltValid = 1 << 14,
        govSwitchValid = 1 << 15,
    };

    /// <summary>
    /// Values run from 0 to 18 with no gaps, giving 19 column positions with ValidFlags last.
    /// </summary>
    enum Column_IDs
    {
        Timestamp = 0,
        Rotor_Hz = 1,
        Engine_Hz = 2,
        CHT = 3,
        OT = 4,
        OutsideAirTemp = 5,
        AmbientAirTemp = 6,
        ManifoldPressure = 7,
        AmbientPressure = 8,
        EGT1 = 9,
        EGT2 = 10,
        EGT3 = 11,
        EGT4 = 12,
        EGT5 = 13,
        EGT6 = 14,
        Volts = 15,
        GovEnable = 16,
        GovSwitch = 17,
        ValidFlags = 18,
    };

    // Record parsed from 1.3.0.0 data.
    // The U/V-index from register API are the same as above but 2 bytes
    // less as above because register API still uses old unsigned
    // temperature scale.
    public class ELREVANLogEntry : BlueGigaDotNet.LogEntry
    {
        private const long _1_3_0_0  = 0x01030000L;
        private const long _1_3_0_13 = 0x0103000dL;
        private const long _1_3_0_15 = 0x0103000fL;
        private const long _1_3_0_16 = 0x01030010L;
        private const long _1_3_0_17 = 0x01030011L;
        private const long _1_3_0_18 = 0x01030012L;
        private const long _1_3_0_20 = 0x01030014L;
        private const long _1_3_0_21 = 0x01030015L;

        // Exactly one of these is valid for EMU SW version 1.3.0.16
        public Int16 Voltage { get; set; }
        public Int16 GovEnable { get; set; }
        public byte GovSwitch { get; set; }
        public long EMUlVersion { get; set; }

        public UInt16 ValidFlags { get; set; }

        public ELREVANLogEntry(byte[] data, long EMUlVersion)
            : base(data)
        {
            // In SW version 1.3.0.8 temperatures were changed from Kelvin
            // to degrees C with a range of -128 to 384.0.
            if (EMUlVersion >= _1_3_0_18)   // EMUlVersion can be either EMU/EMUBL SW version
            {
                // Little-endian: byte 36 = 0x1C and byte 37 = 0x05 give 0x051C, which is 1308.
                this.Voltage   = (Int16)((data[37] << 8) | data[36]);
                this.GovSwitch = data[39];
            }
            else if (EMUlVersion <= _1_3_0_13 || EMUlVersion >= _1_3_0_17)   // Note, no higher version than .13
            {
                this.Voltage   = (Int16)((data[37] << 8) | data[36]);
                this.GovSwitch = data[38];
            }
            else if (EMUlVersion == _1_3_0_15 || EMUlVersion == _1_3_0_16) // Note, no lower version than .14
            {
                this.Voltage   = (Int16)((data[37] << 8) | data[36]);
                // Any non-zero byte becomes 1, so GovEnable holds only 0 or 1 here.
                this.GovEnable = (Int16)(data[38] != 0 ? 1 : 0);
                this.GovSwitch = data[39];
            }

            if (EMUlVersion >= _1_3_0_21)    // EMUlVersion can be either EMU/EMUBL SW version
            {
                ValidFlags = (UInt16)((data[46] << 8) | data[45]);
            }
        }
    }

    // Structure to hold all fields of a conventional sensor value
    public struct ConvSensor_t
    {
        /// <summary>
        /// Fields up to rotorRPM follow the 4-byte float offsets GetConvSensor reads, tempDegC at 0
        /// through rotorRPM at 64. Volts, govEnable and govSwitch come from later,
        /// version-dependent offsets.
        /// </summary>
        public float tempDegC;
        public float manifoldPressure;
        public float ambientPressure;
        public float exhaustGasTempDegC1;
        public float exhaustGasTempDegC2;
        public float exhaustGasTempDegC3;
        public float exhaustGasTempDegC4;
        public float exhaustGasTempDegC5; // R44 Cadet only
        public float exhaustGasTempDegC6; // R44 Cadet only
        public float cylinderHeadTempResistance;
        public float cylinderHeadTempDegC;
        public float oilTempResistance;
        public float oilTempDegC;
        public float outsideAirTempResistance;
        public float outsideAirTempDegC;
        public float engineRPM;
        public float rotorRPM;
        //
        public float Volts;
        public float govEnable;
        /// <summary>
        /// True when bit 0 of its source byte is set; the other seven bits are ignored.
        /// </summary>
        public bool govSwitch;
    }

    /// <summary>
    /// Every call goes through Device, which only the USBDevice constructor sets. BitConverter
    /// takes values in host byte order, except in the two time setters that pack bytes by hand.
    /// </summary>
    public class RegisterClient
    {
        private USBDevice Device { get; set; }

        /// <summary>
        /// Stays 0 until assigned, and 0 makes GetConvSensor use the oldest 68-byte layout, so set
        /// it first.
        /// </summary>
        public long emuSWVersion { get; set; }

        public RegisterClient()
        {

            Device = null;
            this.emuSWVersion = 0;
        }

        public RegisterClient(USBDevice device)
        {
            this.Device = device;
        }

        public ConvSensor_t GetConvSensor()
        {
            byte[] data;
            ConvSensor_t convSensor;

            if (this.emuSWVersion >= 0x0103000f)  // 0x0103000f = 1.3.0.15
                data = this.Device.ReadProcessor(MD46Register.ConvSensor, 77);
            else if (this.emuSWVersion >= 0x0103000b)   // 0x0103000b = 1.3.0.11
                data = this.Device.ReadProcessor(MD46Register.ConvSensor, 73);
            else if (this.emuSWVersion >= 0x01030008)   // 0x01030008 = 1.3.0.8
                data = this.Device.ReadProcessor(MD46Register.ConvSensor, 72);
            else
                data = this.Device.ReadProcessor(MD46Register.ConvSensor, 68);

            convSensor = new ConvSensor_t();
            // A reply of 4 bytes or fewer gives an all-zero struct; the float reads below need the
            // full 68 bytes.
            if (data.Length <= 4)
                return convSensor;
            // Each value is a 4-byte float in host byte order at a fixed offset, 0, 4, 8 and so on
            // up to 64.
            convSensor.tempDegC = BitConverter.ToSingle(data, 0);
            convSensor.manifoldPressure = BitConverter.ToSingle(data, 4);
            convSensor.ambientPressure = BitConverter.ToSingle(data, 8);
            convSensor.exhaustGasTempDegC1 = BitConverter.ToSingle(data, 12);
            convSensor.exhaustGasTempDegC2 = BitConverter.ToSingle(data, 16);
            convSensor.exhaustGasTempDegC3 = BitConverter.ToSingle(data, 20);
            convSensor.exhaustGasTempDegC4 = BitConverter.ToSingle(data, 24);
            convSensor.exhaustGasTempDegC5 = BitConverter.ToSingle(data, 28);
            convSensor.exhaustGasTempDegC6 = BitConverter.ToSingle(data, 32);
            convSensor.cylinderHeadTempResistance = BitConverter.ToSingle(data, 36);
            convSensor.cylinderHeadTempDegC = BitConverter.ToSingle(data, 40);
            convSensor.oilTempResistance = BitConverter.ToSingle(data, 44);
            convSensor.oilTempDegC = BitConverter.ToSingle(data, 48);
            convSensor.outsideAirTempResistance = BitConverter.ToSingle(data, 52);
            convSensor.outsideAirTempDegC = BitConverter.ToSingle(data, 56);
            convSensor.engineRPM = BitConverter.ToSingle(data, 60);
            convSensor.rotorRPM = BitConverter.ToSingle(data, 64);
            //
            if (emuSWVersion >= 0x0103000f)
            {
                convSensor.govEnable = BitConverter.ToSingle(data, 72);
                convSensor.govSwitch = ((data[76] & (1<<0)) == (1<<0));
            }
            //
            if (emuSWVersion >= 0x0103000b  && emuSWVersion < 0x0103000f)
            {
                // 0x0103000b = 1.3.0.11, 0x0103000f = 1.3.0.15
                convSensor.govSwitch = ((data[72] & (1<<0)) == (1<<0));
            }
            //
            if (emuSWVersion >= 0x01030008
                ||
                emuSWVersion == 0x01030011)
            {
                // 0x01030008 = 1.3.0.8, 0x01030011 = 1.3.0.17
                convSensor.Volts = BitConverter.ToSingle(data, 68);
            }
            return convSensor;
        }

        public byte[] GetPreciseTime()
        {
            // Get Precise UTC up to 0.5 Seconds
            return this.Device.ReadProcessor(MD46Register.RTCPreciseTime, 6);
        }

        public byte[] GetTCR()
        {
            return this.Device.ReadProcessor(MD46Register.RTC_TCR, 4);
        }

        public void SetTCR(uint newTCR)
        {
            // GetBytes gives the four bytes of newTCR in host byte order.
            byte[] data = BitConverter.GetBytes(newTCR);
            this.Device.WriteProcessor(MD46Register.RTC_TCR, data.Length, data);
        }

        public byte[] GetRTCCalibration()
        {
            return this.Device.ReadProcessor(MD46Register.RTC_Calibration, 6);
        }

        public bool SetRTCCalibration(DateTime time)
        {
            // Packs big-endian: four bytes of whole seconds since the UTC epoch, then the
            // millisecond part (0 to 999) in two bytes, so 500 ms gives 0x01 0xF4.
            // SetPreciseDateTime uses the opposite byte order and a different fraction unit.
            byte[] data = new byte[6];
            // The subtraction ignores Kind, so time must already be UTC for true Unix seconds; the
            // uint cast drops the fraction.
            TimeSpan ts = time - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            uint epochTime = (uint)ts.TotalSeconds;
            ushort timeMilliseconds = (ushort)ts.Milliseconds;

            data[0] = (byte)((epochTime >> 24) & 0xFF);
            data[1] = (byte)((epochTime >> 16) & 0xFF);
            data[2] = (byte)((epochTime >> 8) & 0xFF);
            data[3] = (byte)(epochTime & 0xFF);

            data[4] = (byte)(timeMilliseconds >> 8);
            data[5] = (byte)((timeMilliseconds & 0xFF));


            return this.Device.WriteProcessor(MD46Register.RTC_Calibration, data.Length, data);
        }

        public byte[] GetRTCInternalCalibration()
        {
            return this.Device.ReadProcessor(MD46Register.RTC_Internal_Calib, 4);
        }

        public bool SetRTCInternalCalibration()
        {
            // Always writes four zero bytes; the caller passes no value.
            byte[] data = new byte[4];
            return this.Device.WriteProcessor(MD46Register.RTC_Internal_Calib, data.Length, data);
        }

        public byte[] GetAPIVersion()
        {
            return this.Device.ReadProcessor(MD46Register.APIVersion, 4);
        }

        public byte[] GetSoftwareVersion()
        {
            // Reads USBRegister.VERSION, not MD46Register.SoftwareVersion.
            return this.Device.ReadProcessor(USBRegister.VERSION, 4);
        }

        public byte[] GetFlightTime()
        {
            return this.Device.ReadProcessor(MD46Register.FlightTime, 4);
        }

        public bool SetFlightTime(byte[] data)
        {
            // Writes data.Length bytes as given; GetFlightTime reads 4.
            return this.Device.WriteProcessor(MD46Register.FlightTime, data.Length, data);
        }

        public byte[] GetIdentifier()
        {
            return this.Device.ReadProcessor(MD46Register.Identifier, 20);
        }

        public void SetIdentifier(char[] identifier)
        {
            // Encoding.ASCII turns any non-ASCII character into '?'. The write length stays 20,
            // matching GetIdentifier, whatever the identifier's length.
            byte[] data = Encoding.ASCII.GetBytes(identifier);
            this.Device.WriteProcessor(MD46Register.Identifier, 20, data);
        }

        public float GetRotorLimit()
        {
            byte[] data = this.Device.ReadProcessor(MD46Register.LimitRotorRPM, 4);
            // Takes the first 4 bytes as a host-order float; EMUData keeps these limits in Hz.
            return BitConverter.ToSingle(data, 0);
        }
        public byte[] GetRotorMaximum()
        {
            // Each maximums register is read as a raw 40-byte block, and the caller decodes it.
            return this.Device.ReadProcessor(MD46Register.MaximumsRotorFrequency, 40);
        }

        public byte[] GetEngineMaximum()
        {
            return this.Device.ReadProcessor(MD46Register.MaximumsEngineFrequency, 40);
        }

        public byte[] GetCHTMaximum()
        {
            return this.Device.ReadProcessor(MD46Register.MaximumsCHT, 40);
        }

        public byte[] GetOTMaximum()
        {
            return this.Device.ReadProcessor(MD46Register.MaximumsOT, 40);
        }

        public byte[] GetEGTMaximum()
        {
            return this.Device.ReadProcessor(MD46Register.MaximumsEGT, 40);
        }

        public byte[] GetMechanicReset()
        {
            return this.Device.ReadProcessor(MD46Register.MechanicReset, 6);
        }

        public bool SetMechanicReset()
        {
            byte[] data = new byte[1];
            return this.Device.WriteProcessor(MD46Register.MechanicReset, data.Length, data);
        }

        public float GetEngineLimit()
        {
            byte[] data = this.Device.ReadProcessor(MD46Register.LimitEngineRPM, 4);
            return BitConverter.ToSingle(data, 0);
        }

        public float GetCHTLimit()
        {
            byte[] data = this.Device.ReadProcessor(MD46Register.LimitCHT, 4);
            return BitConverter.ToSingle(data, 0);
        }

        public float GetOTLimit()
        {
            byte[] data = this.Device.ReadProcessor(MD46Register.LimitOT, 4);
            return BitConverter.ToSingle(data, 0);
        }

        public float GetEGTLimit()
        {
            byte[] data = this.Device.ReadProcessor(MD46Register.LimitEGT, 4);
            return BitConverter.ToSingle(data, 0);
        }

        public byte[] GetDateTime()
        {
            return this.Device.ReadProcessor(MD46Register.CurrentTime, 6);
        }

        public void SetDateTime(DateTime time)
        {
            // Sends only whole seconds since the UTC epoch, as 4 host-order bytes; unlike
            // SetPreciseDateTime, it drops milliseconds.
            TimeSpan ts = time - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            byte[] data = BitConverter.GetBytes((uint)ts.TotalSeconds);
            this.Device.WriteProcessor(MD46Register.CurrentTime, data.Length, data);
        }

        public void SetPreciseDateTime(DateTime time)
        {
            // Six bytes packed little-endian by hand: seconds since the UTC epoch in bytes 0 to 3,
            // then the fraction of a second in units of 1/32768 s in bytes 4 and 5.
            TimeSpan ts = time - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            byte[] data = new byte[6];
            UInt32 calib;

            uint epochTime = (uint)ts.TotalSeconds;
            data[3] = (byte)((epochTime >> 24));
            data[2] = (byte)((epochTime >> 16) & 0xFF);
            data[1] = (byte)((epochTime >> 8) & 0xFF);
            data[0] = (byte)(epochTime & 0xFF);

            // Example: 500 ms gives 0.5 * 32768 = 16384 = 0x4000, so data[4] = 0x00 and data[5] =
            // 0x40; 999 ms gives 32735, which still fits in two bytes.
            calib = ((UInt32)(ts.Milliseconds / 1000.0 * 32768));
            data[5] = (byte)(calib >> 8);
            data[4] = (byte)(calib & 0xFF);

            this.Device.WriteProcessor(MD46Register.RTCPreciseTime, data.Length, data);
        }


        public byte GetExceedances()
        {
            // This ReadProcessor overload returns a single byte.
            return this.Device.ReadProcessor(MD46Register.Exceedances);
        }

        public void SetExceedances(byte bExceedance)
        {
            byte[] data = { bExceedance };
            this.Device.WriteProcessor(MD46Register.Exceedances, data.Length, data);
        }

        // Read Current Log
        public byte[] ReadLogData(int length)
        {
            // Reads from the same address SetLogReadControl writes; the caller chooses the length.
            return this.Device.ReadProcessor(MD46Register.LogReadControl, length);
        }

        public byte[] GetRecordCount()
        {
            return this.Device.ReadProcessor(MD46Register.LogEntryCount, 4);
        }

        public void SetLogReadControl(byte[] data)
        {
            // Only the first byte of data is written, whatever the array's length.
            this.Device.WriteProcessor(MD46Register.LogReadControl, 1, data);
        }

        public void SetLogStartTime(DateTime time)
        {
            // Whole seconds since the Unix epoch as a 4-byte host-order uint; the subtraction
            // ignores the Kind of time.
            byte[] data = BitConverter.GetBytes((UInt32)(time - new DateTime(1970, 1, 1)).TotalSeconds);

            this.Device.WriteProcessor(MD46Register.LogReadStartTime, 4, data);
        }

        public void SetLogStopTime(DateTime time)
        {
            byte[] data = BitConverter.GetBytes((UInt32)(time - new DateTime(1970, 1, 1)).TotalSeconds);

            this.Device.WriteProcessor(MD46Register.LogReadEndTime, 4, data);
        }

        public void SetLogIncrementTime(uint time)
        {

            byte[] data = BitConverter.GetBytes(time);

            this.Device.WriteProcessor(MD46Register.LogReadIncrementTime, 4, data);
        }

        public byte[] GetLogStartTime()
        {
            return this.Device.ReadProcessor(MD46Register.LogReadStartTime, 4);
        }

        public byte[] GetLogStopTime()
        {
            return this.Device.ReadProcessor(MD46Register.LogReadEndTime, 4);
        }

        public byte[] GetLogIncrementTime()
        {
            return this.Device.ReadProcessor(MD46Register.LogReadIncrementTime, 4);
        }

        public void SetCPUReset()
        {
            // GetBytes(1) yields the four bytes of the int 1, but only the first is sent, which is
            // 0x01 on a little-endian host.
            byte[] data = BitConverter.GetBytes(1);
            this.Device.WriteProcessor(MD46Register.CPUReset, 1, data);
        }

    }

    [Serializable]
    public class Exceedance : IComparable
    {
        public float fValue;
        public DateTime dtWhen;

        public int Compare(uint A, uint B)
        {
            return A.CompareTo(B);
        }

        // Sorts the largest value first
        public int CompareTo(object obj)
        {
            // A null argument counts as smaller, so nulls sort ahead of every entry; any other
            // non-Exceedance throws ArgumentException.
            if (obj == null)
                return 1;

            Exceedance other = obj as Exceedance;
            // Comparing other to this reverses the usual order, so values 3 and 7 sort as 7, 3.
            if (other != null)
                return other.fValue.CompareTo(fValue);

            throw new ArgumentException("Object is not an Exceedance");
        }
    }

    /// <summary>
    /// Table-driven CRC-8: polynomial 0xD5, start value 0xFE, most significant bit first, no final
    /// XOR. Each instance builds its 256-entry table once, on its first ComputeChecksum call.
    /// </summary>
    public class Crc8
    {
        const byte CRC8_POLYNOMIAL = 0xD5;            // 11010101
        const byte CRC8_INIT = 0xFE;                  // 11111110
        bool bInitialized = false;
        private byte[] table = new byte[256];
        public byte ComputeChecksum(byte[] data, int length)
        {
            return ComputeChecksum(data, length, 0);
        }

        public byte ComputeChecksum(byte[] data, int length, int offset)
        {
            int index;
            byte crc = CRC8_INIT;

            if (!bInitialized)
            {
                // Each entry is its index shifted through eight bits, XOR-ing the polynomial
                // whenever bit 7 is set. For example, index 1 reaches 0x80 after seven shifts,
                // then becomes 0x100 ^ 0xD5 = 0x1D5 and is stored as 0xD5.
                for (int value = 0; value < 0x100; ++value)
                {
                    int curByte = value;

                    for (int bit = 0; bit < 8; ++bit)
                    {
                        if ((curByte & 0x80) != 0)
                        {
                            // Bits above bit 7 are never masked off, but only bit 7 is tested and
                            // the final byte cast keeps the low eight, so the result matches a
                            // masked loop.
                            curByte = (curByte << 1) ^ CRC8_POLYNOMIAL;
                        }
                        else
                        {
                            curByte = (curByte << 1);
                        }
                    }
                    table[value] = (byte)curByte;
                }

                bInitialized = true;
            }

            // Covers data[offset] to data[offset + length - 1]; a length of 0 returns the initial
            // 0xFE.
            for (index = offset; index < length + offset; index++)
            {
                crc = table[crc ^ data[index]];
            }

            return crc;
        }

    }

    public static class MyExtensions
    {
        public static DateTime RoundUp(this DateTime dt, TimeSpan d)
        {
            // Adds what is missing to reach the next multiple of d, so 10:07 with a 5-minute step
            // gives 10:10 and an exact multiple stays unchanged. A zero-tick d throws
            // DivideByZeroException; Kind is kept.
            var delta = dt.Ticks % d.Ticks;
            return new DateTime(dt.Ticks + (delta > 0 ? d.Ticks - delta : 0), dt.Kind);
        } 

        public static DateTime RoundDown(this DateTime dt, TimeSpan d)
        {
            var delta = dt.Ticks % d.Ticks;
            // Drops the remainder, so 10:07 with a 5-minute step gives 10:05.
            return new DateTime(dt.Ticks - delta, dt.Kind);
        }

        public static DateTime RoundToNearest(this DateTime dt, TimeSpan d)
        {
            var delta = dt.Ticks % d.Ticks;
            // The test is strictly greater than half, so an exact halfway point rounds down:
            // 10:07:30 with a 5-minute step gives 10:05, while 10:07:31 gives 10:10.
            bool roundUp = delta > d.Ticks / 2;
            var offset = roundUp ? d.Ticks : 0;

            return new DateTime(dt.Ticks + offset - delta, dt.Kind);
        }
    }
}

/// <summary>
/// Values equal the Windows SetupAPI DIGCF_ flags, from DIGCF_DEFAULT at 1 up to
/// DIGCF_DEVICEINTERFACE at 0x10, so members combine with | for that API.
/// </summary>
[Flags]
public enum DeviceFiter
{
    Default = 1,
    Present = 2,
    AllClasses = 4,
    Profile = 8,
    DeviceInterface = 16,
}
