/*
 * sqlite-net row storing one string key and value, keyed by an auto-assigned PrefId.
 */
using SQLite;
namespace ServiceApp.Core.Model
{
    public class Preference
    {
        [PrimaryKey, AutoIncrement, NotNull]
		public int PrefId
		{
			get;
			set;
		}
		/// <summary>
		/// Key has no unique attribute, so nothing here stops two rows from sharing a key.
		/// </summary>
		public string Key
		{
			get;
			set;
		}
		public string Value
		{
			get;
			set;
		}
	}
}
