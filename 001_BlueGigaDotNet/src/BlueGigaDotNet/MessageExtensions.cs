/*
 * Extension helpers: DisplayArray formats each byte with a per-byte format, by default [XX];
 * ToBytes ASCII-encodes a string; HexToBytes parses pairs of hex digits.
 */
using System.Text;

namespace BlueGigaDotNet;

public static class ByteExtension {
    public static string DisplayArray(this byte[] data, string format = "[{0:X2}]") {
        StringBuilder str = new StringBuilder();
        foreach (byte datum in data) {
            str.AppendFormat(format, datum);
        }
        return str.ToString();
    }

}


public static class StringExension {
    public static byte[] ToBytes(this string text) {
        return System.Text.Encoding.ASCII.GetBytes(text);
    }

    /// <summary>
    /// An odd length throws; "0AFF" gives 0x0A, 0xFF, and a non-hex pair throws from
    /// Convert.ToByte.
    /// </summary>
    public static byte[] HexToBytes(this string text) {
        var len = text.Length;

        if (len % 2 != 0)
            throw new FormatException("String does not have even number of characters.");

        var bytes = new byte[len / 2];

        for (int i = 0; i < len; i += 2) {
            bytes[i / 2] = Convert.ToByte(text.Substring(i, 2), 16);
        }

        return bytes;
    }

}
