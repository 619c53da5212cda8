/*
 * Shows one stored error code and its description, loaded from the database by the id passed to
 * the constructor, and offers an OK command that removes the page from navigation.
 */
using ServiceApp.Core.Common;
using ServiceApp.Core.Interface;
using ServiceApp.Core.Resources.Strings;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace ServiceApp.Core.ViewModel.DiagSequence
{
    public class ErrorDetailPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorDetailPageViewModel"/> class. 
        /// </summary>
        public ErrorDetailPageViewModel(int readErrorDetailId)
        {
            // LoadErrorDetail is async void, so the constructor returns before the data arrives.
            // ErrorCode and ErrorDetail are set later, and they stay unset if no record is found.
            this.LoadErrorDetail(readErrorDetailId);
        }

        /// <summary>
        /// Gets OkButton Text
        /// </summary>
        public string OkButtonText => LocalizationResource.OkButtonText;

        /// <summary>
        /// Gets or sets ErrorCode
        /// </summary>
        public string ErrorCode
        {
            get { return this.GetValue<string>(nameof(this.ErrorCode)); }
            set { this.SetValue(value, nameof(this.ErrorCode)); }
        }

        /// <summary>
        /// Gets or sets ErrorDetail
        /// </summary>
        public string ErrorDetail
        {
            get { return this.GetValue<string>(nameof(this.ErrorDetail)); }
            set { this.SetValue(value, nameof(this.ErrorDetail)); }
        }

        /// <summary>
        /// Gets OkButtonClick
        /// </summary>
        public ICommand OkButtonClick => new Command(async () => await this.Close());

        private async Task Close()
        {
            await AppFactory.Resolve<INavigationService>().RemoveCurrentPage();
        }

        private async void LoadErrorDetail(int readErrorDetailId)
        {
            var readErrorDetails = await AppFactory.GetDb().GetErrorCodeDetailAsync(readErrorDetailId);
            // Only the first returned record is shown. A null or empty result leaves both
            // properties untouched.
            if (readErrorDetails != null && readErrorDetails.Count > 0)
            {
                this.ErrorCode = readErrorDetails[0].ErrorCode;
                this.ErrorDetail = readErrorDetails[0].ErrorDesc;
            }
        }
    }
}
