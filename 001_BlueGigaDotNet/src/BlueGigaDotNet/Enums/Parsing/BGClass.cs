using System;

namespace BlueGigaDotNet
{
    /// <summary>
    /// Enum of the various message classes for command/responses/events.
    /// These are the first byte in the command function.
    /// </summary>
    public enum BGClass : byte
    {
        System = 0x00,
        Flash = 0x01,
        Attributes = 0x02,
        Connection = 0x03,
        ATTClient = 0x04,
        SM = 0x05,
        GAP = 0x06,
        Hardware = 0x07,
        Test = 0x08,
        DFU = 0x09,
        /// <summary>
        /// Last is one past DFU, so the listed classes are exactly those below it.
        /// </summary>
        Last = 0x0A
    }
}
