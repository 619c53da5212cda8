/*
 * Hosts the app's tab pages. ShowInitialViewModels navigates to the tab view models in tab order,
 * adding the order tab only when country settings allow it. It awaits all those navigations
 * together with the start of screen analytics. Prepare must run first so the customer parameter
 * reaches the calls tab. An OpenCallMessage sets Index to the calls tab, shifted when the order
 * tab is absent.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using ServiceApp.Core.Infrastructure.Messages;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models.Enums;
using ServiceApp.Core.ViewModels.ViewModelParameters;

namespace ServiceApp.Core.ViewModels
{
    public class RootViewModel : MvxNavigationViewModel<CustomerInfoParameter>
    {
        /// <summary>
        /// These indexes assume the order tab is shown. Without it, every later tab moves down by
        /// one.
        /// </summary>
        public const int RootTabPageMachines = 0;
        public const int RootTabPageOrder = 1;
        public const int RootTabPageCalls = 2;
        public const int RootTabPageCalendar = 3;

        private readonly IAnalyticsService analyticsService;
        private readonly ICountrySettingsService countrySettingsService;
        private CustomerInfoParameter parameter;
        private bool orderTabEnabled;
        private readonly MvxSubscriptionToken openCallToken;

        private int index;

        public IMvxAsyncCommand ShowInitialViewModelsCommand { get; }

        public int Index
        {
            get { return index; }
            set { SetProperty(ref index, value); }
        }
       

        public RootViewModel(ILoggerFactory logFactory,
                             IMvxMessenger messenger,
                             IMvxNavigationService navigationService,
                             IAnalyticsService analyticsService,
                             ICountrySettingsService countrySettingsService) : base(logFactory, navigationService)
        {
            this.analyticsService = analyticsService;
            this.countrySettingsService = countrySettingsService;
            ShowInitialViewModelsCommand = new MvxAsyncCommand(ShowInitialViewModels);
            // The token is kept in a field for the lifetime of the view model so the subscription
            // stays active.
            openCallToken = messenger.Subscribe<OpenCallMessage>(ReceivedOpenCallMessage);
        }

        public override void Prepare(CustomerInfoParameter param)
        {
            parameter = param;
        }

        private Task ShowInitialViewModels()
        {
            // && binds tighter than ||, so the order tab is on when the shop is enabled, or when
            // neither pattern-recognition disable flag is set. Example: shop off and
            // DisablePatternRecognition set gives false.
            orderTabEnabled = countrySettingsService.HasFunction(CountryFunctions.EnableShop) ||
                              !countrySettingsService.HasFunction(CountryFunctions.DisablePatternRecognition) &&
                              !countrySettingsService.HasFunction(CountryFunctions.DisableOrderTabPatternRecognition);

            // Navigations are appended in the same order as the tab index constants.
            var taskList = new List<Task>
            {
                NavigationService.Navigate<MachineOverviewViewModel>()
            };

            if (orderTabEnabled)
            {
                taskList.Add(NavigationService.Navigate<OrderViewModel>());
            }

            taskList.Add(NavigationService.Navigate<CallOverviewViewModel, CustomerInfoParameter>(parameter));
            taskList.Add(NavigationService.Navigate<CalendarViewModel>());
            taskList.Add(analyticsService.StartLoggingScreens());

            return Task.WhenAll(taskList);
        }

        void ReceivedOpenCallMessage(OpenCallMessage message)
        {
            // With the order tab this gives 2; without it, 2 - 1 = 1. orderTabEnabled stays false
            // until ShowInitialViewModels has run.
            Index = RootTabPageCalls - (orderTabEnabled ? 0 : 1);
        }
    }
}
