/*
 * Flat record that combines a ModelDiag run's ids and times with the model number, token, import
 * date, status and message of a ModelImport, plus a version number and a local path. It carries no
 * SQLite attributes and no primary key.
 */
using System;

namespace ServiceApp.Core.Model
{
    public class ReportData
    {
        public int ModelDiagId
        {
            get;
            set;
        }
        public int AppLoginId
        {
            get;
            set;
        }
        public int ModelImportId
        {
            get;
            set;
        }
        public DateTime DiagStartDate
        {
            get;
            set;
        }
        public DateTime DiagEndDate
        {
            get;
            set;
        }
        public string ModelNo
        {
            get;
            set;
        }
        public string TokenId
        {
            get;
            set;
        }
        public DateTime ImportDate
        {
            get;
            set;
        }
        /// <summary>
        /// VersionNo is an int while ModelImport.Version is a string, so a value copied between
        /// them needs a conversion.
        /// </summary>
        public int VersionNo
        {
            get;
            set;
        }
        public string LocalPath
        {
            get;
            set;
        }
        public bool ImportStatus
        {
            get;
            set;
        }
        public string StatusMessage
        {
            get;
            set;
        }
    }
}
