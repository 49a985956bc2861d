namespace BlueGigaDotNet
{

    public delegate void MessageHandler(BGMessageIndex message, byte[] data);

}
