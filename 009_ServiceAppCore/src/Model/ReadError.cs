/*
 * sqlite-net row for a read-error step within a diagnostic run, linked by ModelDiagId, with a step
 * name, read time and status. ReadErrorDetail rows point back to its ReadErrorId.
 */
using System;

using SQLite;
namespace ServiceApp.Core.Model
{
    public class ReadError
    {
        [PrimaryKey, AutoIncrement, NotNull]
		public int ReadErrorId
		{
			get;
			set;
		}
		public int ModelDiagId
		{
			get;
			set;
		}
		[MaxLength(200)]
		public string StepName
		{
			get;
			set;
		}
		public DateTime ReadDate
		{
			get;
			set;
		}
		[MaxLength(100)]
		public string Status
		{
			get;
			set;
		}
	}
}
