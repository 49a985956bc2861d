/*
 * Byte-sized advertising data type codes 0x00 to 0x0A, with service codes in More/All pairs for
 * 16-, 32- and 128-bit widths; Max bounds the range.
 */
using System;

namespace BlueGigaDotNet
{
    public enum BGGapADType: byte
    {
        None = 0x00,
        Flags = 0x01,
        Services16bitMore = 0x02,
        Services16bitAll = 0x03,
        Services32bitMore = 0x04,
        Services32bitAll = 0x05,
        Services128bitMore = 0x06,
        Services128bitAll = 0x07,
        LocalNameShort = 0x08,
        LocalNameComplete = 0x09,
        TxPower = 0x0A,
        Max = 0x0B
    }
}
