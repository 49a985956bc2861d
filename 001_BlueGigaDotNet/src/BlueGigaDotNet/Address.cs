/*
 * Holds a 6-byte Bluetooth address, stored in the reverse of the order it is supplied, and formats
 * it as colon-separated hex.
 */
namespace BlueGigaDotNet;

/// <summary>
/// An Address object contains a 48-bit Bluetooth Address
/// </summary>
public class Address {
    private byte[] addr = new byte[6];

    public Address() { }

    public Address(List<byte> set) {
        SetAddress(set.ToArray());
    }

    public Address(byte[] set) {
        SetAddress(set);
    }

    /// <summary>
    /// Takes the first six bytes and reverses them, so input 01 02 03 04 05 06 prints as
    /// 06:05:04:03:02:01; with fewer than six bytes the stored address stays unchanged.
    /// </summary>
    public void SetAddress(byte[] set) {
        // order little-endian
        set = set.Take(6).Reverse().ToArray();
        if (addr.Length <= set.Length) {
            Array.Copy(set, addr, addr.Length);
        }
    }

    public override string ToString() {
        return String.Format("{0:X2}:{1:X2}:{2:X2}:{3:X2}:{4:X2}:{5:X2}", addr[0], addr[1], addr[2], addr[3], addr[4], addr[5]);
    }
}
