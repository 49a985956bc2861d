/*
 * Carries a changed attribute handle and its bytes; a null data argument leaves an empty array.
 */
namespace BlueGigaDotNet;

public class DataChangedArgs : EventArgs {
    public UInt16 Handle;
    public byte[] Data = new byte[0];
    public DataChangedArgs(UInt16 handle, byte[] data = null) {
        Handle = handle;
        if (data != null) {
            Data = data;
        }
    }
}
