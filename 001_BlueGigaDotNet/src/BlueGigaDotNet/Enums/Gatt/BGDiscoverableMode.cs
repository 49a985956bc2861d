/*
 * Discoverable modes numbered 0 to 4; Max bounds the valid range.
 */
namespace BlueGigaDotNet
{
    public enum BGDiscoverableMode
    {
        NonDiscoverable = 0,
        LimitedDiscoverable = 1,
        GeneralDiscoverable = 2,
        Broadcast = 3,
        UserData = 4,
        Max = 5
    }
}
