/*
 * sqlite-net row for one diagnostic run, linked to its login and its ModelImport, with start and
 * end times. ModelDiagId is assigned on insert.
 */
using System;

using SQLite;
namespace ServiceApp.Core.Model
{
    public class ModelDiag
    {
        [PrimaryKey, AutoIncrement, NotNull]
		public int ModelDiagId
		{
			get;
			set;
		}
		public int AppLoginId
		{
			get;
			set;
		}
		public int ModelImportId
		{
			get;
			set;
		}
		public DateTime DiagStartDate
		{
			get;
			set;
		}
		public DateTime DiagEndDate
		{
			get;
			set;
		}
	}
}
