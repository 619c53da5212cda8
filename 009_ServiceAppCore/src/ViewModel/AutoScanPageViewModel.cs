/*
 * Looks up a scanned or typed model number in the local database and routes on the result.
 * GetFilteredList stores the number as the barcode and reloads ServiceList with the models for
 * that number and the current region. It then picks the first entry whose ModelNo matches exactly.
 * On a match it resets the appliance identity, model id, both test-step sets and the diagnostic
 * object, then opens the diagnosis home page on the main thread; otherwise it opens a blank page
 * with the AutoScan status.
 */
namespace ServiceApp.Core.ViewModel
{
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using ServiceApp.Core.Common;
    using ServiceApp.Core.Interface;
    using ServiceApp.Core.Model;
    using ServiceApp.Core.Resources.Strings;

    /// <summary>
    /// Automatic scan page view model.
    /// </summary>
    public class AutoScanPageViewModel : ViewModelBase
    {
        public string AutomaticName
        {
            get { return LocalizationResource.AutomaticTitle; }
        }
        public AutoScanPageViewModel()
        {
            this.ServiceList = new ObservableCollection<ModelImport>();
        }
        public string ModelNo
        {
            get { return this.GetValue<string>(); }
            set { this.SetValue(value); }
        }
        /// <summary>
        /// Gets or sets the service list.
        /// </summary>
        /// <value>The service list.</value>
        public ObservableCollection<ModelImport> ServiceList
        {
            get { return this.GetValue<ObservableCollection<ModelImport>>(); }
            set { this.SetValue(value); }
        }

        public ModelImport ModelData
        {
            get { return this.GetValue<ModelImport>(); }
            set { this.SetValue(value); }
        }

        /// <summary>
        /// Gets the filtered list.
        /// </summary>
        /// <returns>The filtered list.</returns>
        /// <param name="ModelNo">Model no.</param>
        public async Task GetFilteredList(string ModelNo)
        {
            // A null or empty number does nothing: no barcode is stored and no page is shown.
            if (ModelNo != null && ModelNo.Length > 0)
            {
                AppState.Barcode = ModelNo;
                await this.RefreshServiceList();

                // The string comparison is ordinal and case-sensitive, so "ab12" does not match a
                // stored "AB12".
                ModelData = ServiceList.Where(x => x.ModelNo == ModelNo).FirstOrDefault();

                if (ModelData != null && ModelData.ModelNo != string.Empty)
                {
                    AppState.AppIdent = new ApplianceIdentifier
                    {
                        ModelName = ModelData.ModelNo,
                    };
                    AppState.ModelImportId = ModelData.ModelImportId;
                    // Clearing these keeps test steps and the diagnostic object of a previous
                    // model from carrying into the new one.
                    AppState.VSITestSteps = null;
                    AppState.SNTestSteps = null;
                    AppFactory.DiagObj = null;
                    await AppFactory.Resolve<IPlatformService>().
                        InvokeOnMainThread(async () =>
                        {
                            await this.ShowPage(PageName.DiagHomePage, DiagFunctionality.Diagnosis);
                        });
                }
                else
                {
                    await AppFactory.Resolve<IPlatformService>().            
                    InvokeOnMainThread(async () =>
                    {
                        await AppFactory.Resolve<INavigationService>().ShowPage(PageName.CommonBlankPage, InfoStatus.AutoScan);
                    });
                }
            }
        }

        private async Task RefreshServiceList()
        {
            this.ServiceList.Clear();

            // Awaiting the ContinueWith task waits until ServiceList is replaced with a new
            // collection. If the query faulted, list.Result throws an AggregateException out of
            // this await.
            await AppFactory.GetDb().GetParticularModelusingModelNoAsync(AppState.Barcode, AppState.RegionId).
            ContinueWith((list) =>
            {
                this.ServiceList = new ObservableCollection<ModelImport>(list.Result);
            });
        }
    }
}
