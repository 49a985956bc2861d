/*
 * Holds one command as a header, a payload sized by the header length, and a separate trailing
 * data array. ParseData splits a received buffer into header fields and payload. GetMessagePayload
 * emits the 4 header bytes followed by the first Length payload bytes, and SendMessage writes data
 * after them.
 */
namespace BlueGigaDotNet;

public class CommandPacket {
    public const uint HeaderLength = 4;

    public MessageHeader header = new MessageHeader();
    public byte[] payload = new byte[128];

    public byte[] data = new byte[128];

    public CommandPacket(byte[] buffer = null) {
        if (buffer != null) {
            ParseData(buffer);
        }
    }

    /// <summary>
    /// Buffers shorter than 4 bytes are ignored; bytes from index 4 on are copied to the start of
    /// payload.
    /// </summary>
    public void ParseData(byte[] buffer) {
        if (buffer.Length >= HeaderLength) {
            header.Type = (BGMessageType)buffer[0];
            header.Length = buffer[1];
            header.Class = (BGClass)buffer[2];
            header.CommandResponse = (BGCommandResponse)(buffer[2] << 8 | buffer[3]);
            byte i = (byte)HeaderLength;
            while (i < buffer.Length) {
                payload[i - HeaderLength] = buffer[i++];
            }
        }
    }

    public byte[] GetMessagePayload() {

        List<byte> msg = new List<byte>();

        msg.AddRange(header.Data);
        msg.AddRange(payload.Take(header.Length));

        return msg.ToArray();
    }
}
