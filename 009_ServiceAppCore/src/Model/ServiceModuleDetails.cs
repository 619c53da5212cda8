/*
 * Describes a module file: version, hash, CRC and name, plus the name and path of an existing
 * file.
 */
using ServiceApp.Core.Common;
using System;

namespace ServiceApp.Core.Model
{
    public class ServiceModuleDetails
    {
        /// <summary>
        /// Status starts as Error and keeps reading as an error until it is set.
        /// </summary>
        public ServiceModuleDetails()
        {
            Status = ServerModelStatus.Error;
        }

        public string Version { get; set; }

        public string FileHash { get; set; }

        public string FileCrc { get; set; }

        public string FileName { get; set; }

        public string ExistingFileName { get; set; }

        public string ExistingFilePath { get; set; }

        public ServerModelStatus Status { get; set; }
    }
}
