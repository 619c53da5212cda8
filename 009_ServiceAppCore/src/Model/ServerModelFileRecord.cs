/*
 * A model's number, hash and description, together with an array of its files. Each
 * ModelFileRecord gives a file's name, type, category, hash, part and document descriptions, node
 * address, release date and part number.
 */
namespace ServiceApp.Core.Model
{
    public class ServerModelFileRecord
    {
        public string modelNumber { get; set; }

        public string modelHash { get; set; }

        public string modelDescription { get; set; }

        public ModelFileRecord[] modelFiles { get; set; }

    }
    public class ModelFileRecord
    {
        public string fileName { get; set; }

        public string fileType { get; set; }

        public string category { get; set; }

        public string fileHash { get; set; }

        public string partDescription { get; set; }

        public string documentDescription { get; set; }

        public string nodeAddress { get; set; }

        /// <summary>
        /// releaseDate is a string here, while the wallet tables store ReleaseDate as DateTime, so
        /// it must be parsed when copied into them.
        /// </summary>
        public string releaseDate { get; set; }

        public string partNumber { get; set; }

    }
}
