/*
 * sqlite-net row for one step of a diagnostic run. It records the step id and name, response data,
 * status and error text under declared length limits, plus the time the step ran.
 */
using System;

using SQLite;
namespace ServiceApp.Core.Model
{
    public class ModelDiagDetail
    {
        [PrimaryKey, AutoIncrement, NotNull]
		public int DiagDetailId
		{
			get;
			set;
		}
		/// <summary>
		/// Links each step row to its ModelDiag run.
		/// </summary>
		public int ModelDiagId
		{
			get;
			set;
		}
		public int StepId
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
		[MaxLength(500)]
		public string ResponseData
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
		[MaxLength(1000)]
		public string ErrorDetail
		{
			get;
			set;
		}
		public DateTime StepDiagDate
		{
			get;
			set;
		}
	}
}
