/*
 * Shows one machine (a Product) with its logbook entries. It offers actions to create a service
 * call, add a logbook entry, open service reports, open the machine's calls, and open logbook
 * attachments. Each time the page appears, it rereads whether the user may create cases and
 * reloads the logbooks. The repository is only queried until one fetch succeeds; AddLogbook clears
 * that flag so the list is fetched again when the user returns. Lookup errors go through the
 * exception handler, and an attachment that cannot be found or opened produces an alert.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using ServiceApp.Core.DependencyService;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;
using ServiceApp.Core.Resources;
using ServiceApp.Core.ViewModels.Logbook;
using ServiceApp.Core.ViewModels.ServiceReports;
using ServiceApp.Core.ViewModels.ViewModelParameters;

namespace ServiceApp.Core.ViewModels
{
    public class MachineDetailsViewModel : MvxNavigationViewModel<Product>
    {
        private readonly IMachineLogbookAttachmentRepository attachmentRepository;
        private readonly IMachineLogbookRepository logbookRepository;
        private readonly IUserDialogs userDialogs;
        private readonly IExceptionHandler exceptionHandler;
        private readonly IOpenAttachmentService openAttachmentService;
        private readonly IUserRolesRepository userRolesRepository;

        /// <summary>
        /// This is true once a fetch has succeeded. ReloadLogbooks then skips the repository until
        /// AddLogbook resets it.
        /// </summary>
        private bool didRefreshLogbooks;

        private Product product;
        public Product Product
        {
            get => product;
            set => SetProperty(ref product, value);
        }

        private IList<ServiceApp.Core.Models.Logbook> logbooks;
        public IList<ServiceApp.Core.Models.Logbook> Logbooks
        {
            get => logbooks;
            set => SetProperty(ref logbooks, value);
        }

        private bool isLoading;
        public bool IsLoading
        {
            get => isLoading;
            set => SetProperty(ref isLoading, value);
        }

        /// <summary>
        /// It starts as true, so the create action is allowed until ViewAppeared reads the user's
        /// roles.
        /// </summary>
        private bool isCreateCaseEnabled = true; 
        public bool IsCreateCaseEnabled 
        { 
            get => isCreateCaseEnabled;
            set => SetProperty(ref isCreateCaseEnabled, value);
        }

        public IMvxCommand CreateCallCommand => new MvxCommand(CreateCall);
        public IMvxCommand AddLogbookCommand => new MvxCommand(AddLogbook);
        public IMvxCommand OpenServiceReportsCommand => new MvxCommand(OpenServiceReports);
        public IMvxCommand OpenServiceCallsCommand => new MvxCommand(OpenServiceCalls);
        public IMvxAsyncCommand<Attachment> OpenAttachmentCommand => new MvxAsyncCommand<Attachment>(OpenAttachment);

        public MachineDetailsViewModel(
            ILoggerFactory logFactory,
            IMvxNavigationService navigationService,
            IMachineLogbookAttachmentRepository attachmentRepository,
            IMachineLogbookRepository machineLogbookRepository,
            IExceptionHandler exceptionHandler,
            IUserDialogs userDialogs,
            IOpenAttachmentService openAttachmentService,
            IUserRolesRepository userRolesRepository
            ) : base(logFactory, navigationService)
        {
            this.logbookRepository = machineLogbookRepository;
            this.attachmentRepository = attachmentRepository;
            this.exceptionHandler = exceptionHandler;
            this.userDialogs = userDialogs;
            this.openAttachmentService = openAttachmentService;
            this.userRolesRepository = userRolesRepository;
        }

        public override void Prepare(Product parameter)
        {
            // This assigns the field directly, so no change is raised for Product.
            product = parameter;
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            IsCreateCaseEnabled = userRolesRepository.CreateCasesEnabled();
            // The reload is not awaited. IsLoading becomes true before ReloadLogbooks first awaits
            // and tracks the rest of the load.
            ReloadLogbooks().ConfigureAwait(false);
        }

        private async Task RefreshRepository()
        {
            var fetchedLogbooks = await logbookRepository.FetchEntries(product).ConfigureAwait(false);
            // Entries are sorted newest first by CreationDate, and the list is replaced as a
            // whole, which raises a single change.
            Logbooks = fetchedLogbooks.OrderByDescending(l => l.CreationDate).ToList();
        }

        private async Task ReloadLogbooks()
        {
            IsLoading = true;
            // If a refresh already happened, the short-circuit skips HandleFunction entirely.
            // Otherwise its result decides whether the flag is set, so a failed fetch is tried
            // again on the next appearance.
            var success = didRefreshLogbooks || await exceptionHandler.HandleFunction(RefreshRepository);
            if(success)
            {
                didRefreshLogbooks = true;
            }

            IsLoading = false;
        }

        public void AddLogbook()
        {
            // The flag is cleared before navigating so that the new entry is fetched when this
            // page appears again.
            didRefreshLogbooks = false;
            NavigationService.Navigate<CreateLogbookViewModel, Product>(product);
        }

        public void CreateCall()
        {
            // This checks the role flag cached by the last ViewAppeared, not the repository.
            if (!IsCreateCaseEnabled)
            {
                userDialogs.AlertAsync(AppResources.alert_call_create_no_permission, AppResources.alert_call_create_no_permission_title, AppResources.alert_option_ok);
                return;
            }

            // A new call starts with an empty User and this machine as AffectedProduct.
            var serviceCall = new ServiceCall
            {
                User = new User(),
                AffectedProduct = product
            };
            NavigationService.Navigate<CreateCallViewModel, ServiceCall>(serviceCall);
        }

        private async Task OpenAttachment(Attachment attachment)
        {
            userDialogs.ShowLoading(AppResources.alert_loading_title);

            var filePath = string.Empty;
            // filePath stays empty if the lookup fails. File.Exists returns false for an empty
            // path, so a failed lookup and a missing file lead to the same alert.
            var success = await exceptionHandler.HandleFunction(async () =>
            {
                filePath = await attachmentRepository.GetAttachmentFilePath(attachment);
            });

            // The indicator is hidden on every path, before either the alert or the open.
            userDialogs.HideLoading();

            if (!(success && File.Exists(filePath)))
            {
                await userDialogs.AlertAsync(AppResources.alert_error_invalid_attachment, AppResources.alert_error_title, AppResources.alert_option_ok);
                return;
            }

            // Any exception from the platform opener becomes the same invalid-attachment alert.
            try
            {
                await openAttachmentService.Open(filePath);
            }
            catch
            {
                await userDialogs.AlertAsync(AppResources.alert_error_invalid_attachment, AppResources.alert_error_title, AppResources.alert_option_ok);
            }
        }

        public void OpenServiceReports()
        {
            // Reports are limited to this machine through a machine-specific parameter that
            // carries its ProductNumber.
            var serviceReportsMachineParameter = new ServiceReportsMachineParameter(product.ProductNumber);
            NavigationService.Navigate<ServiceReportsViewModel, ServiceReportsParameter>(serviceReportsMachineParameter);
        }

        public void OpenServiceCalls()
        {
            // The whole Product is passed, and MachineCallOverviewViewModel takes its
            // ProductNumber as the selected machine.
            NavigationService.Navigate<MachineCallOverviewViewModel, Product>(product);
        }
    }
}
