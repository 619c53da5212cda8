/*
 * Region short name and hash, with a model status, implementing IServerRegionRecord.
 */
using ServiceApp.Core.Common;
using ServiceApp.Core.Interface;

namespace ServiceApp.Core.Model
{
    public class ServerRegionRecord : IServerRegionRecord
    {
        public ServerRegionRecord()
        {
            // The status is Nochange until something sets it.
            ServerModelstatus = ServerModelStatus.Nochange;
        }
        public string regionShortName { get; set; }
        public string regionHash { get; set; }

        public ServerModelStatus ServerModelstatus { get; set; }

    }


}
