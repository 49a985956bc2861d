/*
 * Four base values, all multiples of 0x0100, with BlueGiga lowest and Attribute highest.
 */
using System;

namespace BlueGigaDotNet
{
    public enum BGErrorOffsets
    {
        Bluetooth = 0x0200,
        Attribute = 0x0400,
        BlueGiga = 0x0100,
        SecurityManager = 0x0300
    }
}
