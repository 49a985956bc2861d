/*
 * Register addresses of the EMU that RegisterClient hands to USBDevice.ReadProcessor and
 * WriteProcessor, each paired there with a fixed byte count. The values rise group by group: reset
 * and sensor registers, then RTC, identification, flight time, limits, exceedances, log control
 * and finally the maximums.
 */
using System.Linq;
using R22R44_EMU;
using BlueGigaDotNet;
using USB;

namespace R22R44_EMU
{
    // This is all that's used from the Bluetooth register definition
    public static class MD46Register
    {
        //
        // R22/R44 Full
        //
        public const ushort CPUReset               = 0x30;

        // Conventional sensor
        public const ushort ConvSensor             = 0x60;

        // RTC
        public const ushort RTCPreciseTime         = 0xc1;
        /// <summary>
        /// Read and written as 4 bytes by GetTCR and SetTCR.
        /// </summary>
        public const ushort RTC_TCR                = 0xc2;
        public const ushort RTC_Calibration        = 0xca;
        public const ushort RTC_Internal_Calib     = 0xcc;

        // Current System
        public const ushort SoftwareVersion        = 0x100;

        // Identification
        public const ushort APIVersion              = 0x1000;
        public const ushort Identifier              = 0x1010;


        // Flight Information
        public const ushort FlightTime              = 0x2000;
        public const ushort CurrentTime             = 0x2010;

        // Static Setup
        public const ushort LimitRotorRPM          = 0x3000;
        /// <summary>
        /// Limits sit 4 bytes apart because each is read as one 4-byte float, e.g. by
        /// GetEngineLimit.
        /// </summary>
        public const ushort LimitEngineRPM          = 0x3004;
        public const ushort LimitCHT                = 0x3008;
        public const ushort LimitOT                 = 0x300c;
        public const ushort LimitEGT                = 0x3010;
        public const ushort Exceedances             = 0x4000;

        // Log Control
        public const ushort LogControl              = 0x5000;
        public const ushort LogEntryCount           = 0x5010;

        public const ushort LogReadStartTime        = 0x5020;
        public const ushort LogReadEndTime          = 0x5030;
        public const ushort LogReadIncrementTime    = 0x5040;

        /// <summary>
        /// SetLogReadControl writes one control byte here, and ReadLogData reads the log bytes from
        /// the same address.
        /// </summary>
        public const ushort LogReadControl          = 0x5100;
        public const ushort LogReadN                = 0x5105;

        // Maximums Log
        public const ushort MaximumsRotorFrequency  = 0x6000;
        /// <summary>
        /// RegisterClient reads each maximum as a 40-byte block, although these addresses are only
        /// 4 apart.
        /// </summary>
        public const ushort MaximumsEngineFrequency = 0x6004;
        public const ushort MaximumsCHT             = 0x6008;
        public const ushort MaximumsOT              = 0x600c;
        public const ushort MaximumsEGT             = 0x6010;
        public const ushort MaximumsManifoldPressure = 0x6014;
        /// <summary>
        /// Read as 6 bytes; SetMechanicReset writes one zero byte here.
        /// </summary>
        public const ushort MechanicReset            = 0x6018;
    }
}
