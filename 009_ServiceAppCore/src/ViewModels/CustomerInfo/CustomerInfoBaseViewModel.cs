/*
 * Serves as the base for screens that show a customer information banner. Subclasses call
 * CheckForCustomerInfo, which asks the service for the current info type no more often than once
 * every 60 seconds. Setting CustomerInfoType then updates the label text, color and availability
 * flag through the SetProperty callback. ShowCustomerInfoCommand opens the service's URL for the
 * current type through the launcher service.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using ServiceApp.Core.Helper;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models.Enums;
using ServiceApp.Core.Resources;
using ServiceApp.Core.ViewModels.ViewModelParameters;
using Xamarin.Forms;

namespace ServiceApp.Core.ViewModels.CustomerInfo
{
    public abstract class CustomerInfoBaseViewModel : MvxNavigationViewModel<CustomerInfoParameter>
    {
        /// <summary>
        /// Resource keys passed to AppResourcesHelper.GetColor, one for each info type that shows a
        /// banner.
        /// </summary>
        private const string GeneralInfoLabelColor = "OrangeColor";
        private const string DisruptionInfoLabelColor = "RedColor";
        private const string MarketingInfoLabelColor = "GreenColor";

        protected readonly ICustomerInfoService CustomerInfoService;
        protected readonly IExceptionHandler ExceptionHandler;
        protected readonly IUserDialogs UserDialogs;
        protected readonly ILauncherService LauncherService;

        /// <summary>
        /// UTC time of the last finished check. It is null until the first check, which makes that
        /// check run.
        /// </summary>
        private DateTime? lastCheckOn;

        private string customerInfoLabelText;
        private Color customerInfoLabelColor;
        private CustomerInfoType customerInfoType;
        private bool infoAvailable;
        private IMvxAsyncCommand showCustomerInfoCommand;

        public string CustomerInfoLabelText
        {
            get => customerInfoLabelText;
            set => SetProperty(ref customerInfoLabelText, value);
        }

        public Color CustomerInfoLabelColor
        {
            get => customerInfoLabelColor;
            set => SetProperty(ref customerInfoLabelColor, value);
        }

        public CustomerInfoType CustomerInfoType
        {
            get => customerInfoType;
            // The callback runs only when SetProperty sees a changed value, so setting the same
            // type again does not rebuild the text or color.
            set => SetProperty(ref customerInfoType, value, () => UpdateLabelTextAndColor(value));
        }

        public bool InfoAvailable
        {
            get => infoAvailable;
            set => SetProperty(ref infoAvailable, value);
        }

        public IMvxAsyncCommand ShowCustomerInfoCommand
        {
            // Created once on first use and cached, so bindings keep the same command instance.
            get => showCustomerInfoCommand ?? (showCustomerInfoCommand = new MvxAsyncCommand(ShowCustomerInfo));
        }

        protected CustomerInfoBaseViewModel(ILoggerFactory loggerFactory,
            IMvxNavigationService navigationService,
            ICustomerInfoService customerInfoService,
            IExceptionHandler exceptionHandler,
            IUserDialogs userDialogs, 
            ILauncherService launcherService)
            : base(loggerFactory, navigationService)
        {
            CustomerInfoService = customerInfoService;
            ExceptionHandler = exceptionHandler;
            UserDialogs = userDialogs;
            LauncherService = launcherService;
        }

        public override void Prepare(CustomerInfoParameter infoParameter)
        {
            
        }

        protected async Task CheckForCustomerInfo()
        {
            // If the service throws, the exception goes to the caller and lastCheckOn stays
            // unchanged, so the next call tries again.
            if (!IsCheckRequired())
            {
                return;
            }
            CustomerInfoType = await CustomerInfoService.CheckForCustomerInfo();
            // Recorded after the await, so the 60-second window starts when the answer arrives.
            lastCheckOn = DateTime.UtcNow;
        }

        private bool IsCheckRequired()
        {
            if (!lastCheckOn.HasValue)
            {
                return true;
            }
            // A check at t=0 makes a call at t=59 skip the service and a call at t=60 query it
            // again.
            return (DateTime.UtcNow - lastCheckOn.Value).TotalSeconds >= 60; // 60 second interval
        }

        private async Task ShowCustomerInfo()
        {
            string serviceUrl = CustomerInfoService.GetCustomerInfoUrl(CustomerInfoType);
            // A type with no URL gets null or empty here, and the command does nothing.
            if (string.IsNullOrEmpty(serviceUrl))
            {
                return;
            }

            await LauncherService.OpenUri(new Uri(serviceUrl));
        }

        private void UpdateLabelTextAndColor(CustomerInfoType infoType)
        {
            switch (infoType)
            {
                case CustomerInfoType.DisruptionInfo:
                    CustomerInfoLabelText = AppResources.label_current_disruptions;
                    CustomerInfoLabelColor = AppResourcesHelper.GetColor(DisruptionInfoLabelColor);
                    InfoAvailable = true;
                    break;
                case CustomerInfoType.GeneralInfo:
                    CustomerInfoLabelText = AppResources.label_current_information;
                    CustomerInfoLabelColor = AppResourcesHelper.GetColor(GeneralInfoLabelColor);
                    InfoAvailable = true;
                    break;
                case CustomerInfoType.MarketingInfo:
                    CustomerInfoLabelText = AppResources.label_current_marketing_information;
                    CustomerInfoLabelColor = AppResourcesHelper.GetColor(MarketingInfoLabelColor);
                    InfoAvailable = true;
                    break;
                // Any other value, including the enum default, hides the banner. The text is
                // cleared and InfoAvailable is set false, while the color stays as it was.
                default:
                    CustomerInfoLabelText = null;
                    InfoAvailable = false;
                    break;
            }
        }
    }
}
