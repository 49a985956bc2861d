namespace BlueGigaDotNet
{

    /// <summary>
    /// Custom handle numbers for characteristics, mostly what I picked up from the
    /// ATT.BTDEF_HANDLE_x_y some are custom ones, made up.
    /// </summary>
    public static class BTHandle
    {
        /// <summary>
        /// These are compile-time consts, so callers embed the numbers when built. Changing one
        /// only takes effect in code rebuilt against it.
        /// </summary>
        public const ushort DeviceName = 3;
        public const ushort Appearance = 5;
        public const ushort ModelNumber = 8;
        public const ushort Manufacturer = 11;
        public const ushort SerialNumber = 14;
        public const ushort SoftwareRevision = 17;
        public const ushort RegisterControl = 21;
        public const ushort RegisterData = 25;
        public const ushort SPPRxData = 30;
        public const ushort SPPTxData = 33;
    }

}
