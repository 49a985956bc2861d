/*
 * Pairs a message header with a parameter value and the delegate that handles it; handlers receive
 * the message index and the raw payload bytes.
 */
namespace BlueGigaDotNet;

public class Message {
    public MessageHeader Header;
    public uint Parameters;
    public MessageHandler Handler;

    public Message(MessageHeader header, uint parameters, MessageHandler handler) {
        Header = header;
        Parameters = parameters;
        Handler = handler;
    }
}

public delegate void MessageHandler(BGMessageIndex message, byte[] data);
