/*
 * sqlite-net row recording one full data load for a login. It holds the region, hash, version, a
 * result flag and a message, keyed by an auto-assigned FullLoadId.
 */
using System;

using SQLite;
namespace ServiceApp.Core.Model
{
    public class FullLoad
    {
        [PrimaryKey, AutoIncrement, NotNull]
		public int FullLoadId
		{
			get;
			set;
		}
		public int AppLoginId
		{
			get;
			set;
		}
		public DateTime FullLoadDate
		{
			get;
			set;
		}
		public string Region
		{
			get;
			set;
		}
		public string Hash
		{
			get;
			set;
		}
		public int Version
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
	}
}
