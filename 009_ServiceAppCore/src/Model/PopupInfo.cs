/*
 * Title and message text held in public fields.
 */
namespace ServiceApp.Core.Model
{
	public class PopupInfo
	{
		public string Title;
		public string Message;
	}
}
