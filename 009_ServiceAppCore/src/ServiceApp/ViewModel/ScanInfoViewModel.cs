/*
 * On construction, opens the single-download popup with two null arguments, running it on the main
 * thread through the platform service. ShowInformation is async void, so the constructor does not
 * wait for it.
 */
namespace ServiceApp.ViewModel
{
    using ServiceApp.Core.Common;
    using ServiceApp.Core.ViewModel;

    public class ScanInfoViewModel : ViewModelBase
    {
        public ScanInfoViewModel()
        {
            this.ShowInformation();
        }
        public async void ShowInformation()
        {
            await this.SingleDownload();
        }
        /// <summary>
        /// Singles the download.
        /// </summary>
        /// <returns>The download.</returns>
        private async System.Threading.Tasks.Task SingleDownload()
        {
            await AppFactory.Resolve<ServiceApp.Core.Interface.IPlatformService>().
                InvokeOnMainThread(async () =>
            {
                await AppFactory.Resolve<ServiceApp.Core.Interface.IPopupService>().ShowSingleDownloadPopup(null, null);
            });
        }
    }
}
