namespace BlueGigaDotNet
{

    /// <summary>
    /// For Discovters, we need to loop a 20 byte array until we find the right property type and value.
    /// </summary>
    public enum GATTPropertyType
    {
        /// <summary>
        /// The client characteristic configuration descriptor shall be 
        /// configured to notify or  indicate  when   the   Characteristic
        /// Value changes.This is specified as a 16-bit Bluetooth UUID
        /// </summary>
        Notify,
        /// <summary>
        /// Values are implicit from Notify = 0, so Read is 1 and WriteNoResponse is 4. Reordering
        /// renumbers them.
        /// </summary>
        Read,
        Write,
        Constant,
        WriteNoResponse,
    }

}
