/*
 * Holds a characteristic value as an object, either a string or a number parsed from hex text.
 * StringToHex chooses the number type from the text length, and AsString and AsUInt32 cast or
 * convert the stored object back.
 */
using System.Globalization;

namespace BlueGigaDotNet;

public class GATTValue {

    private bool IsHex;

    public object Value = "";

    public string AsString => (string)Value;

    public uint AsUInt32 => (uint)Convert.ToInt64(Value);

    /// <summary>
    /// charLen is the byte count rounded up: more than 4 bytes tries Int64, more than 2 tries
    /// UInt32, more than 1 tries Int16, else Byte. A failed parse falls through to the next smaller
    /// type. "1A2B3" gives charLen 3 and parses as UInt32 0x1A2B3. If every attempt fails, Value
    /// becomes null and false is returned.
    /// </summary>
    public bool StringToHex(string value) {
        bool convSuccess = false;
        int charLen = (value.Length + 1) / 2;

        long longResult;
        uint uintResult;
        short shortResult;
        byte byteResult;

        NumberFormatInfo numberFormat = new NumberFormatInfo();

        // Attempt 8 byte type
        if ((charLen > 4) && (Int64.TryParse(value, System.Globalization.NumberStyles.HexNumber, numberFormat, out longResult))) {
            Value = longResult;
            convSuccess = true;
        }

        // Attempt move to 4 byte type
        else if ((charLen > 2) && (UInt32.TryParse(value, System.Globalization.NumberStyles.HexNumber, numberFormat, out uintResult))) {
            Value = uintResult;
            convSuccess = true;
        }

        // Attempt move to 2 byte type
        else if ((charLen > 1) && (Int16.TryParse(value, System.Globalization.NumberStyles.HexNumber, numberFormat, out shortResult))) {
            Value = shortResult;
            convSuccess = true;
        }

        // Attempt move to 1 byte type
        else if ((charLen > 0) && (Byte.TryParse(value, System.Globalization.NumberStyles.HexNumber, numberFormat, out byteResult))) {
            Value = byteResult;
            convSuccess = true;
        }
        else {
            Value = null;
        }

        // Returns false if value could not be converted
        return convSuccess;
    }
}
