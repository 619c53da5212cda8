/*
 * sqlite-net row for one error code and its description under a ReadError, linked through
 * ReadErrorId.
 */
using SQLite;

namespace ServiceApp.Core.Model
{
    public class ReadErrorDetail
    {
        [PrimaryKey, AutoIncrement, NotNull]
		public int ReadErrorDetailId
		{
			get;
			set;
		}
		public int ReadErrorId
		{
			get;
			set;
		}
		[MaxLength(100)]
		public string ErrorCode
		{
			get;
			set;
		}
		[MaxLength(2000)]
		public string ErrorDesc
		{
			get;
			set;
		}
	}
}
