/*
 * Holds an image's address layout (start, signature address and memory end), from which the
 * length, CRC and application length are derived.
 */
namespace USB
{
    public class LoadData
    {
        public LoadData()
        {
            // Set the default given the full memory
            this.StartAddress = 0;
            this.SignatureAddress = (uint)MicroAddress.APP_SIG;
            this.MemoryEnd = (uint)MicroAddress.MICRO_MEMORY_END;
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
                // The CRC word follows the length word stored at the signature address; for
                // example, signature 100 puts the CRC at 104.
                return SignatureAddress + 4;
            }
        }
        public uint AppLength
        {
            get
            {
                // The subtraction is unsigned, so a signature address below the start wraps to a
                // very large length.
                return SignatureAddress-StartAddress;
            }
        }

        public uint MemoryEnd { get; set; }

    }
}
