namespace ServiceApp.Core.Model
{
    /// <summary>
    /// Describes one firmware binary to be written to the appliance.
    /// </summary>
    public class FirmwareUpdateRecord
    {
        /// <summary>
        /// Path to appliance firmware .bin file
        /// </summary>
        public string BinaryFilePath { get; set; }

        /// <summary>
        /// CRC value for appliance firmware .bin file
        /// </summary>
        public uint CRC32 { get; set; }

        /// <summary>
        /// Destination/Write Address
        /// </summary>
        public uint StartAddress { get; set; }

        /// <summary>
        /// Total file size in bytes
        /// </summary>
        public double TotalBinFileSize { get; set; }
    }
}
