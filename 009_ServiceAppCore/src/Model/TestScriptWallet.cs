/*
 * sqlite-net row for a test script file downloaded for a ModelImport. It holds the hash, type,
 * name, local path, result flag and message, along with part metadata and a DateTime ReleaseDate,
 * keyed by an auto-assigned TestScriptWalletId.
 */
using System;

using SQLite;
namespace ServiceApp.Core.Model
{
    public class TestScriptWallet
    {
        [PrimaryKey, AutoIncrement, NotNull]
		public int TestScriptWalletId
		{
			get;
			set;
		}
		public int ModelImportId
		{
			get;
			set;
		}
		public DateTime TestScripDownloadDate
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
