namespace BlueGigaDotNet 
{

    /// <summary>
    /// Addresses are grouped by their high nibble: 0x1xxx identity, 0x2xxx time, 0x3xxx limits,
    /// 0x4000 exceedances, 0x5xxx log. The limit registers sit 4 apart (0x3000 to 0x3010), and the
    /// log time registers sit 0x10 apart (0x5020, 0x5030, 0x5040).
    /// </summary>
    public static class Register
    {
        /// <summary>
        /// Local software version. Return value //1.8.0-15 +bgscript// (Represented as string).
        /// </summary>
        public const ushort SoftwareVersion = 0x0100;
        /// <summary>
        /// The major version of the BGAPI protocol raimplemented on the device (low byte, hex, uint8). Minor version of the BGAPI protocol of the device (high byte, hex, uint8). Represented as a single uint16. Return value 0x0104 means version 1.4of the API protocol.
        /// </summary>
        public const ushort APIVersion = 0x1000;
        /// <summary>
        /// Hardware unique 64-bit (8 byte) identifier. Represented as a 8-byte hex-encoded string.
        /// </summary>
        public const ushort Identifier = 0x1010;
        /// <summary>
        /// Send an absolute aircraft time value (see 0x2010). Value in seconds since 00:00:00.0000 local time of day.
        /// </summary>
        public const ushort FlightTime = 0x2000;
        /// <summary>
        /// Get the current aircraft time. Value in seconds since 00:00:00.0000 local time of day.
        /// </summary>
        public const ushort CurrentTime = 0x2010;
        /// <summary>
        /// Limit for rotor RPM (8-bit unsigned value, see 0x3000).
        /// </summary>
        public const ushort LimitRotorRPM = 0x3000;
        /// <summary>
        /// Limit for engine RPM (8-bit unsigned value, see 0x3004).
        /// </summary>
        public const ushort LimitEngineRPM = 0x3004;
        /// <summary>
        /// Limit for cylinder head temperature (8-bit signed value, see 0x3008).
        /// </summary>
        public const ushort LimitCHT = 0x3008;
        /// <summary>
        /// Limit for oil temperature (8-bit signed value, see 0x300c).
        /// </summary>
        public const ushort LimitOT = 0x300c;
        /// <summary>
        /// Limit for exhaust gas temperature (8-bit signed value, see 0x3010).
        /// </summary>
        public const ushort LimitEGT = 0x3010;
        /// <summary>
        /// Get the exceedance mask, a 16-bit value where low nibble is bit values for exceedances, high nibble is latched versions. Clear bits by writing to the exceedance register (or to bit 0x8000 for all bits).
        /// </summary>
        public const ushort Exceedances = 0x4000;
        /// <summary>
        /// Control request register (write to this register).
        /// </summary>
        public const ushort LogControl = 0x5000;
        /// <summary>
        /// How many log entries exist in the log. Values range 0-32768.
        /// </summary>
        public const ushort LogEntryCount = 0x5010;
        /// <summary>
        /// Read the log starting at time T (the value in the time register is T). The remaining log data can be read with start time increments of 4 seconds. Returns 0 if OK, 1 if an error occurred.
        /// </summary>
        public const ushort LogReadStartTime = 0x5020;
        /// <summary>
        /// Read the log ending at time T (value in the time register is T, as in register 0x5020).
        /// </summary>
        public const ushort LogReadEndTime = 0x5030;
        /// <summary>
        /// New control packets will arrive at a period of this many seconds from the last one (as in register 0x5020). Default for incremental increases is 4.0.
        /// </summary>
        public const ushort LogReadIncrementTime = 0x5040;
        /// <summary>
        /// Control commands go here.
        /// </summary>
        public const ushort LogReadControl = 0x5100;
        /// <summary>
        /// If autodump register bit is set, broadcast CAN FD frame with 64 octet data on work entering a read state. Every 4 seconds, while in the read state, send successive frames until read end time reached or 1 hour timer expires (in which case the BLE unit should automatically reset).
        /// </summary>
        public const uint MaskAutoDump = 0x01;


    }

}
