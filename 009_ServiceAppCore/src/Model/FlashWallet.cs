/*
 * sqlite-net row for a flash file downloaded for a model import. FlashWalletId is assigned on
 * insert, and ModelImportId links the row to a ModelImport. It stores the file's name, local path
 * and hash with part metadata, a success flag and a message.
 */
using System;

using SQLite;
namespace ServiceApp.Core.Model
{
    public class FlashWallet
    {
        [PrimaryKey, AutoIncrement, NotNull]
		public int FlashWalletId
		{
			get;
			set;
		}
		public int ModelImportId
		{
			get;
			set;
		}
		public DateTime FlashDownloadDate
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
		/// <summary>
		/// MaxLength sets the declared column size when sqlite-net creates the table.
		/// </summary>
		[SQLite.MaxLength(500)]
		public string FileName
		{
			get;
			set;
		}

		[SQLite.MaxLength(2000)]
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
