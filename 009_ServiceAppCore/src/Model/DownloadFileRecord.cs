/*
 * Result holders for downloads: one carries the status, stream, path and write flag of a file, the
 * other a test script version with update and model flags.
 */
using ServiceApp.Core.Common;
using System.IO;

namespace ServiceApp.Core.Model
{
    public class DownloadFileRecord
    {
        /// <summary>
        /// Starts as Failed with no stream, an empty path and no write, so a caller must set
        /// success itself.
        /// </summary>
        public DownloadFileRecord()
        {
            Status = DownloadResultStatus.Failed;
            FileStream = null;
            FilePath = string.Empty;
            FileWriteStatus = false;
        }
        public DownloadResultStatus Status { get; set; }

        public Stream FileStream { get; set; }

        public string FilePath { get; set; }

        public bool FileWriteStatus { get; set; }
    }

    internal class DownloadFileVersionRecord
    {
        public string testScriptFileVersion { get; set; }

        public bool requireUpdate { get; set; }

        public bool modelExists { get; set; }
    }
}
