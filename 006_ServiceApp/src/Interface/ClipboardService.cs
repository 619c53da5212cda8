/*
 * Forwards clipboard copies and toast messages to the IClipboardService that Xamarin.Forms
 * DependencyService returns, resolving it again on every call.
 */
using ServiceApp.Core.Interface;
using Xamarin.Forms;
namespace ServiceApp.Interface
{
    public class ClipboardService : IClipboardService
    {
        public void CopyToClipboard(string text)
        {
            var clipboardService = DependencyService.Get<IClipboardService>();
            clipboardService.CopyToClipboard(text);
        }

        public void ShowToastMessage(string text)
        {
            var clipboardService = DependencyService.Get<IClipboardService>();
            clipboardService.ShowToastMessage(text);
        }
    }
}
