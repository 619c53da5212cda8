/*
 * sqlite-net row for a setting file downloaded for a ModelImport. It holds the hash, file type,
 * name, local path, result flag and message. It also has the part description, document
 * description, node address, release date and part number that ModelFileRecord carries, with
 * ReleaseDate stored as DateTime. Its auto-assigned SettingWalletId is the value
 * SettingUpdateDetails rows refer to.
 */
using System;

using SQLite;
namespace ServiceApp.Core.Model
{
    public class SettingWallet
    {
        [PrimaryKey, AutoIncrement, NotNull]
		public int SettingWalletId
		{
			get;
			set;
		}
		public int ModelImportId
		{
			get;
			set;
		}
		public DateTime SettingDownloadDate
		{
			get;
			set;
		}
		public string Hash
		{
			get;
			set;
		}
		public string FileType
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
		public string PartDescription
		{
			get;
			set;
		}
		public string DocumentDescription
		{
			get;
			set;
		}
		public string NodeAddress
		{
			get;
			set;
		}
		public DateTime ReleaseDate
		{
			get;
			set;
		}
		public string PartNumber
		{
			get;
			set;
		}
	}
}
