/*
 * Parses a raw attribute-read payload: a little-endian handle, offset and status, then a length
 * byte at index 6 followed by that many value bytes.
 */
namespace BlueGigaDotNet;

public class AttributeReadEventArgs : EventArgs {

    public AttributeReadEventArgs(byte[] data) {
        Handle = (ushort)((data[1] << 8) | data[0]);
        Offset = (ushort)((data[3] << 8) | data[2]);
        Status = (BGStatus)((data[5] << 8) | data[4]);
        Value = data.Skip(7).Take(data[6]).ToArray();
    }

    public ushort Handle { get; set; }

    public ushort Offset { get; set; }

    public BGStatus Status { get; set; }

    public byte[] Value { get; set; }
}
