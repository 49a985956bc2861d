namespace USB
{
    public class LoadData
    {
        public LoadData()
        {
            // Set the default given the full memory
            this.StartAddress = 0;
            this.SignatureAddress = 131064;
            this.MemoryEnd = 131072;
        }

        public uint StartAddress { get; set; }
        public uint SignatureAddress { get; set; }
        public uint LengthAddress
        {
            get
            {
                return SignatureAddress;
            }
        }
        public uint CRCAddress
        {
            get
            {
                return SignatureAddress + 4;
            }
        }
        public uint AppLength
        {
            get
            {
                return SignatureAddress-StartAddress;
            }
        }

        public uint MemoryEnd { get; set; }

    }
}
