/*
 * sqlite-net row for a model imported under a login. It holds the model number, token, import
 * time, version string, success flag, message, a description of up to 40 characters and a hash.
 * Its auto-assigned ModelImportId is the value that wallet, diagnostic and region-map rows carry
 * in their own ModelImportId field.
 */
using System;

using SQLite;
namespace ServiceApp.Core.Model
{
    public class ModelImport
    {
        [PrimaryKey, AutoIncrement, NotNull]
		public int ModelImportId
		{
			get;
			set;
		}
		public int AppLoginId
		{
			get;
			set;
		}
		[MaxLength(200)]
		public string ModelNo
		{
			get;
			set;
		}
		[MaxLength(100)]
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
		public string Version
		{
			get;
			set;
		}
		public bool ImportStatus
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
		[MaxLength(40)]
		public string Description
		{
			get;
			set;
		}
		public string Hash
		{
			get;
			set;
		}
	}
}
