/*
 * sqlite-net row for a firmware file downloaded under a login. It holds the version, file name,
 * local path, result flag and message, the file hash, and a CRC as hex text.
 * ServiceFirmUpdateDetails rows point to its ServFrimWalletId.
 */
using System;

using SQLite;
namespace ServiceApp.Core.Model
{
    public class ServiceFirmupdateWallet
    {
        [PrimaryKey, AutoIncrement, NotNull]
		public int ServFrimWalletId
		{
			get;
			set;
		}
		public int AppLoginId
		{
			get;
			set;
		}
		public DateTime ServFrimDownloadDate
		{
			get;
			set;
		}
		public string Version
		{
			get;
			set;
		}
		[MaxLength(500)]
		public string FileName
		{
			get;
			set;
		}
		[MaxLength(2000)]
		public string LocalPath
		{
			get;
			set;
		}
		public bool Status
		{
			get;
			set;
		}
		[MaxLength(500)]
		public string StatusMessage
		{
			get;
			set;
		}
		[MaxLength(2000)]
		public string FileHash
		{
			get;
			set;
		}
		public string CRCHex
		{
			get;
			set;
		}
	}
}
