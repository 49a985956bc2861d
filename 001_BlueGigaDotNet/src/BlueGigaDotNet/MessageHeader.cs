/*
 * Wraps the 4 raw header bytes of a protocol message and exposes the fields packed into them. Byte
 * 0 holds the type in its high five bits and the top three length bits in its low three; byte 1
 * holds the low length byte; bytes 2 and 3 hold the class and the command or event code. The Type
 * and Length setters keep each other's bits, so those two can be set in any order. Data and
 * ToBytes return the live array, so changing it changes the header.
 */
namespace BlueGigaDotNet;

using System.Text;

public class MessageHeader {

    const byte TypeMask = 0xF8;
    const byte LengthMask = 0x07;

    /// <summary>Represents the size of the header in bytes.</summary>
    public static readonly int Size = 4;

    private byte[] data = new byte[Size];

    public byte Direction;

    /// <summary>Raw header bytes.</summary>
    public byte[] Data {
        get { return data; }
    }

    /// <summary>Length of payload in bytes.</summary>
    public ushort Length {
        // Range 0 to 2047; byte 0 low bits 0x02 with byte 1 0x10 give 0x210, which is 528.
        get { return (ushort)(((data[0] & LengthMask) << 8) | data[1]); }
        set { data[0] = (byte)((data[0] & TypeMask) | (value >> 8)); data[1] = (byte)(value & 0xff); }
    }

    /// <summary>Message command type.</summary>
    public BGMessageType Type {
        get { return (BGMessageType)(data[0] & TypeMask); }
        set { data[0] = (byte)((data[0] & LengthMask) | ((byte)value & TypeMask)); }
    }

    /// <summary>Message Index</summary>
    public byte Instruction { get; set; }


    /// <summary>Command/Response</summary>
    public BGCommandResponse CommandResponse {
        // Read only for command/response type headers, combining bytes 2 and 3; any other type
        // yields Error.
        get {
            if (Type == BGMessageType.CommandResponse) {
                return (BGCommandResponse)((data[2] << 8) | data[3]);
            }
            else return BGCommandResponse.Error;
        }
        set {
            data[3] = (byte)value;
            // Only the low four bits of the code's high byte are kept in byte 2.
            data[2] = (byte)(((ushort)value >> 8) & 0xf);
        }
    }

    public BGEvent Event {
        get {
            if (Type == BGMessageType.Event) {
                // The high bits come from the complement of byte 2, then byte 2 and byte 3 fill
                // the lower bits; non-event headers yield Error.
                return (BGEvent)((~data[2] << 12) | (data[2] << 8) | data[3]);
            }
            else return BGEvent.Error;
        }
        set {
            data[3] = (byte)value;
            data[2] = (byte)(((ushort)value >> 8) & 0xf);
        }
    }

    /// <summary>
    /// Class is all of byte 2, the same byte that holds the upper bits of the command or event
    /// code.
    /// </summary>
    public BGClass Class {
        get {
            return (BGClass)data[2];
        }
        set {
            data[2] = (byte)value;
        }
    }

    public MessageHeader() { }

    /// <summary>
    /// A buffer shorter than 4 bytes leaves an all-zero header.
    /// </summary>
    public MessageHeader(byte[] buffer) {
        if (buffer.Length >= Size) {
            Array.Copy(buffer, data, Size);
        }
    }

    public override string ToString() {
        StringBuilder str = new StringBuilder();

        str.Append(Enum.GetName(typeof(BGMessageType), Type));
        switch (Type) {
            case BGMessageType.CommandResponse:
                str.Append("-" + Enum.GetName(typeof(BGCommandResponse), CommandResponse));
                break;
            case BGMessageType.Event:
                str.Append("-" + Enum.GetName(typeof(BGEvent), Event));
                break;
        }

        return str.ToString();
    }

    /// <summary>
    /// Compares decoded fields plus Direction and Instruction; Instruction is a separate property,
    /// not stored in the raw bytes.
    /// </summary>
    public override bool Equals(object? obj) {
        MessageHeader? other = (MessageHeader?)obj;

        if ((Type != other.Type)
            || (Class != other.Class)
            || (Instruction != other.Instruction)
            || (Event != other.Event)
            || (CommandResponse != other.CommandResponse)
            || (Direction != other.Direction)) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Uses the same fields as Equals, so equal headers hash equally.
    /// </summary>
    public override int GetHashCode() {
        return (Type, Class, Instruction, Event, CommandResponse, Direction).GetHashCode();
    }

    public byte[] ToBytes() {
        return data;
    }
}
