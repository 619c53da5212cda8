/*
 * Holds a list of model number and hash pairs together with a download status.
 */
using ServiceApp.Core.Common;

namespace ServiceApp.Core.Model
{
    public class ServerModelRecord
    {
        public ServerModelRecord()
        {
            // Starts with an empty array, not null, and the status Failed, so a record that is
            // never filled in reads as a failed download with no models.
            modelHashes = new ModelRec[0];
            Status = DownloadResultStatus.Failed;
        }
        public ModelRec[] modelHashes { get; set; }
        public DownloadResultStatus Status { get; set; }
    }

    public class ModelRec
    {
        public string modelNumber
        {
            get;set;
        }

        public string modelHash
        {
            get;set;
        }
    }
}
