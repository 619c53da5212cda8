/*
 * Handles QR scan results. The scanned text is parsed as JSON into a ScanResultDto, and an invalid
 * code shows an error and resumes scanning. A valid code stops analysis, loads products if the
 * store is empty, and looks up the product by equipment number. It then builds a new ServiceCall
 * with that product and the scanned error messages, closes the scanner and opens call creation
 * with that call. If no product matched, a warning is shown afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using ServiceApp.Core.Converters.Json;
using ServiceApp.Core.Dtos.Incoming;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;
using ServiceApp.Core.Resources;
using ZXing;

namespace ServiceApp.Core.ViewModels
{
    public class ScanViewModel : MvxNavigationViewModel
    {
        private readonly IUserDialogs userDialogs;
        private readonly IExceptionHandler exceptionHandler;
        private readonly IProductRepository productRepository;
        private IMvxAsyncCommand<Result> scanResultCommand;

        private bool isAnalyzing;


        /// <summary>
        /// The command is created once and cached, so bindings keep the same instance.
        /// </summary>
        public IMvxAsyncCommand<Result> ScanResultCommand => scanResultCommand ?? (scanResultCommand = new MvxAsyncCommand<Result>(OnScanResult));

        public bool IsAnalyzing
        {
            get { return isAnalyzing; }
            set { SetProperty(ref isAnalyzing, value); }
        }


        public ScanViewModel(ILoggerFactory loggerFactory,
                             IMvxNavigationService navigationService,
                             IUserDialogs userDialogs,
                             IExceptionHandler exceptionHandler,
                             IProductRepository productRepository) : base(loggerFactory, navigationService)
        {
            this.userDialogs = userDialogs;
            this.exceptionHandler = exceptionHandler;
            this.productRepository = productRepository;
        }

        async Task OnScanResult(Result result)
        {
            userDialogs.ShowLoading(AppResources.alert_loading_title);
            if (!TryDeserializeJson(result.Text, out ScanResultDto scanResult))
            {
                userDialogs.HideLoading();
                await userDialogs.AlertAsync(AppResources.alert_error_invalid_qr_code, AppResources.alert_error_title, AppResources.alert_option_ok);
                // Setting this back to true lets the scanner deliver further results after the
                // alert.
                IsAnalyzing = true; // continue scanning
                return;
            }

            // Analysis stops while the result is processed, so another read cannot start a second
            // navigation.
            IsAnalyzing = false;

            // A failed refresh is handled here, and the lookup still runs against whatever is
            // stored, so product may be null.
            await exceptionHandler.HandleFunction(async () => await productRepository.RefreshProductsIfEmpty(false));
            var product = productRepository.GetStoredProductByEquipmentNumber(scanResult.EquipmentNumber);

            var serviceCall = GetServiceCall(product, scanResult);
            // The scanner is closed before call creation opens. The not-found alert follows the
            // navigation, so it appears over the new page.
            await NavigationService.Close(this);
            userDialogs.HideLoading();
            await NavigationService.Navigate<CreateCallViewModel, ServiceCall>(serviceCall);
            if (product == null)
            {
                await userDialogs.AlertAsync(string.Format(AppResources.alert_info_equipment_not_found, scanResult.EquipmentNumber),
                                             AppResources.alert_info_title,
                                             AppResources.alert_option_ok);
            }
        }

        bool TryDeserializeJson(string json, out ScanResultDto scanResult)
        {
            try
            {
                // Any exception from parsing, including one raised by the date converter, yields
                // false and a null result.
                scanResult = JsonConvert.DeserializeObject<ScanResultDto>(json,
                                                                          new QrCodeDateTimeConverter());
                return true;
            }
            catch (Exception ex)
            {
                Log.LogError(ex, "Failed to deserialize JSON embedded into QR code.");
                scanResult = null;
                return false;
            }
        }

        static ServiceCall GetServiceCall(Product product, ScanResultDto scanResult)
        {
            var list = new List<ErrorNumberEntry>();

            // LastMessages sets the count, and the time, component and parameter lists are matched
            // by index. Example: with 3 messages and 2 times, the third entry gets the default
            // time. A missing list gives null for every entry.
            if (scanResult.LastMessages != null)
            {
                for (var i = 0; i < scanResult.LastMessages.Count; i++)
                {
                    var message = scanResult.LastMessages.ElementAt(i);
                    var timeDate = scanResult.LastMessagesTime?.ElementAtOrDefault(i);
                    var messageComponent = scanResult.LastMessagesComponents?.ElementAtOrDefault(i);
                    var messageParameters = scanResult.LastMessagesParameters?.ElementAtOrDefault(i);

                    list.Add(new ErrorNumberEntry(message, timeDate, messageComponent, messageParameters));
                }
            }

            // A null product is still placed on the call, and the caller warns the user about it.
            var serviceCall = new ServiceCall
            {
                AffectedProduct = product,
                ErrorNumbers = list
            };

            return serviceCall;
        }
    }
}
