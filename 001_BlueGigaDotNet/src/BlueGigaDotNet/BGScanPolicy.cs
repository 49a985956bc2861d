/*
 * Enumerates scan policy choices; members take implicit values 0, 1 and 2.
 */
namespace BlueGigaDotNet
{

    public enum BGScanPolicy
    {
        All,
        Whitelist,
        Max
    }

}
