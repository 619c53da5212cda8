/*
 * sqlite-net row for one setting update: when it ran, which SettingWallet it used through
 * SettingWalletId, and its result flag and message.
 */
using System;

using SQLite;
namespace ServiceApp.Core.Model
{
    public class SettingUpdateDetails
    {
        [PrimaryKey, AutoIncrement, NotNull]
		public int SettingUpdateId
		{
			get;
			set;
		}
		public DateTime SettingUpdateDate
		{
			get;
			set;
		}
		public int SettingWalletId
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
