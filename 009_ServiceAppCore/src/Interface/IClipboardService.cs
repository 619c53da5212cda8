/*
 * A contract for a platform service that copies text to the clipboard and shows a toast message.
 */
namespace ServiceApp.Core.Interface
{
    public interface IClipboardService
    {
        void CopyToClipboard(string text);

        void ShowToastMessage(string text);
    }
}
