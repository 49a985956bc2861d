/*
 * Connectable modes numbered 0 to 3; Max marks the end.
 */
namespace BlueGigaDotNet
{
    public enum BGConnectableMode
    {
        NonConnectable = 0,
        DirectedConnectable = 1,
        UndirectedConnectable = 2,
        ScannableNonConnectable = 3,
        Max = 4
    }
}
