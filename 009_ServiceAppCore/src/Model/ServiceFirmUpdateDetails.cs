/*
 * sqlite-net row recording one firmware update: when it ran, which ServiceFirmupdateWallet it used
 * through ServFrimWalletId, and its result flag and message.
 */
using System;

using SQLite;
namespace ServiceApp.Core.Model
{
    public class ServiceFirmUpdateDetails
    {
        [PrimaryKey, AutoIncrement, NotNull]
		public int ServFrimUpdateId
		{
			get;
			set;
		}
		public DateTime ServFrimUpdateDate
		{
			get;
			set;
		}
		public int ServFrimWalletId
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
