/*
 * sqlite-net row linking a Region, through RegionID, to a ModelImport, through ModelImportId, with
 * the time the link was loaded.
 */
using System;

using SQLite;
namespace ServiceApp.Core.Model
{
    public class RegionModelMap
    {
        [PrimaryKey, AutoIncrement, NotNull]
		public int RegionModelMapID
		{
			get;
			set;
		}
		public DateTime MapLoadDate
		{
			get;
			set;
		}
		public int RegionID
		{
			get;
			set;
		}
		public int ModelImportId
		{
			get;
			set;
		}
	}
}
