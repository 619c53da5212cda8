/*
 * sqlite-net row of the LanguageModel table, which ApplicationDB queries by LangID or by
 * LangShortName. LangID is assigned on insert.
 */
using System;

using SQLite;
namespace ServiceApp.Core.Model
{
    public class LanguageModel
    {
        [PrimaryKey, AutoIncrement, NotNull]
		public int LangID
		{
			get;
			set;
		}
		public DateTime LoadDate
		{
			get;
			set;
		}
		public string LangName
		{
			get;
			set;
		}
		public string LangShortName
		{
			get;
			set;
		}
	}
}
