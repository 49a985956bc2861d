/*
 * Byte codes for why an attribute value changed: 0, 1 or 2.
 */
namespace BlueGigaDotNet
{
    public enum BGAttributeChangeReason: byte
    {
        WriteRequest = 0x00,
        WriteCommand = 0x01,
        WriteRequestUser = 0x02
    }
}
