/*
 * Declares a region record with its short name, its hash string and a ServerModelStatus.
 */
using ServiceApp.Core.Common;

namespace ServiceApp.Core.Interface
{
    public interface IServerRegionRecord
    {
        string regionShortName{get;set;}
        string regionHash{get;set;}
        ServerModelStatus ServerModelstatus { get; set; }
    }
}
