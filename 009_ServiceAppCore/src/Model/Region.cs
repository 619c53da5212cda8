/*
 * sqlite-net row of the Region table, which ApplicationDB queries by RegionID or RegionShortName.
 * Along with the names, it holds barcode settings: a maximum length, a model length and a starting
 * prefix.
 */
using System;

using SQLite;
namespace ServiceApp.Core.Model
{
    public class Region
    {
        [PrimaryKey, AutoIncrement, NotNull]
		public int RegionID
		{
			get;
			set;
		}
		public DateTime LoadDate
		{
			get;
			set;
		}
		public string RegionName
		{
			get;
			set;
		}
		public string RegionShortName
		{
			get;
			set;
		}
		public int BarCodeMaxLength
		{
			get;
			set;
		}
		public int BarCodeModelLength
		{
			get;
			set;
		}
		public string BarCodeStartsWith
		{
			get;
			set;
		}
	}
}
