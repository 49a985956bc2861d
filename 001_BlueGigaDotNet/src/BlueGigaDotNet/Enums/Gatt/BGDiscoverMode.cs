/*
 * Discovery modes numbered 0 to 2; Max bounds the valid range.
 */
namespace BlueGigaDotNet
{
    public enum BGDiscoverMode
    {
        Limited = 0,
        Generic = 1,
        Observation = 2,
        Max = 3
    }
}
