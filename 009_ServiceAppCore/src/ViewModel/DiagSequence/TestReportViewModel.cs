/*
 * Backs a report page that lists the stored detail rows of one model diagnosis and shows a popup
 * for a chosen row. The constructor builds the header text at once and starts a background load
 * that replaces TestNameList with the rows read from the database for the given id.
 * ShowReportDetails picks a success, error or warning popup from the row's status, and
 * CloseButtonClick asks the navigation service to close the page. Each command first asks
 * EventDebouncer, with its own key, whether to go on. TitleViewModel carries the header strings.
 */
using ServiceApp.Core.Common;
using ServiceApp.Core.Interface;
using ServiceApp.Core.Model;
using ServiceApp.Core.Resources.Strings;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace ServiceApp.Core.ViewModel.DiagSequence
{
    public class TestReportViewModel : ViewModelBase
    {
        private int _modelDiagId;
        /// <summary>
        /// The header is set before the load starts, and the load task is not awaited, so the
        /// constructor returns while TestNameList is still the empty collection made here.
        /// </summary>
        public TestReportViewModel(int modelDiagId)
        {
            TestNameList = new ObservableCollection<ModelDiagDetail>();
            _modelDiagId = modelDiagId;
            PopulateHeader();

            Task.Run(async () =>
            {
                await LoadTestNameList();
            });

        }

        public string ModelNumber { get; set; }

        public ObservableCollection<ModelDiagDetail> TestNameList
        {
            get => GetValue<ObservableCollection<ModelDiagDetail>>();
            set => SetValue(value);
        }

        /// <summary>
        /// Stores the trimmed text, so " Step 1 " is kept as "Step 1"; StepDiagDate and Status trim
        /// the same way.
        /// </summary>
        public string StepName
        {
            get => GetValue<string>();
            set
            {
                value = value.Trim();
                SetValue(value);
            }

        }

        public string StepDiagDate
        {
            get => GetValue<string>();
            set
            {
                value = value.Trim();
                SetValue(value);
            }

        }

        public string Status
        {
            get => GetValue<string>();
            set
            {
                value = value.Trim();
                SetValue(value);
            }

        }

        public string CloseButtonText => LocalizationResource.CloseButtonText;

        public TitleViewModel TitleValue
        {
            get => GetValue<TitleViewModel>();
            set => SetValue(value);
        }
        /// <summary>
        /// Each read of this property builds a new Command instance.
        /// </summary>
        public ICommand ShowReportDetails => new Command(DisplayPopup);

        /// <summary>
        /// PG-1763
        /// Command to close the report page
        /// </summary>
        public ICommand CloseButtonClick => new Command(async () => await CloseReportPage());

        /// <summary>
        /// PG-1763
        /// Method to close the report page
        /// </summary>
        private async Task CloseReportPage()
        {

            // The close goes ahead only when ShouldBounce returns true for this key.
            if (!EventDebouncer.ShouldBounce("CloseReportPage"))
                return;

            INavigationService navigationService = AppFactory.Resolve<INavigationService>();
            await navigationService.CloseReportPage();
        }


        private async Task LoadTestNameList()
        {
            // Reads by the id passed to the constructor, then sets a new collection through
            // SetValue instead of adding to the existing one.
            var reportDetails = await AppFactory.GetDb().GetModelDiagDetailAsync(_modelDiagId);
            TestNameList = new ObservableCollection<ModelDiagDetail>(reportDetails);
        }

        private void DisplayPopup(object obj)
        {
            if (!EventDebouncer.ShouldBounce("CloseReportDisplayPopup"))
                return;
            // The command parameter must be a ModelDiagDetail, or the cast throws
            // InvalidCastException.
            var diagnoseStepDetails = (ModelDiagDetail)obj;
            // For a success row the message is ErrorDetail if not empty, then ResponseData if not
            // empty, else NoData. For example, ErrorDetail "" and ResponseData "12V" show "12V".
            if (diagnoseStepDetails.Status == "status_success")
            {
                string title = LocalizationResource.OperationSuccessText;
                string message = string.IsNullOrEmpty(diagnoseStepDetails.ErrorDetail) ? LocalizationResource.NoData : diagnoseStepDetails.ErrorDetail;
                // With no error detail, the response data is shown when there is any.
                if (string.IsNullOrEmpty(diagnoseStepDetails.ErrorDetail) && !string.IsNullOrEmpty(diagnoseStepDetails.ResponseData))
                {
                    message = diagnoseStepDetails.ResponseData;
                }
                AppFactory.Resolve<IPopupService>().ShowSuccess(title, message, null);
            }
            else if (diagnoseStepDetails.Status == "status_error")
            {
                string title = LocalizationResource.ErrorText;
                    string message = string.IsNullOrEmpty(diagnoseStepDetails.ErrorDetail) ? LocalizationResource.NoData : diagnoseStepDetails.ErrorDetail;
                // Only a null ErrorDetail keeps the NoData text. An empty one replaces it, so the
                // popup shows an empty message.
                if (diagnoseStepDetails.ErrorDetail != null)
                {
                    message = (diagnoseStepDetails.ErrorDetail);
                }
                AppFactory.Resolve<IPopupService>().ShowError(title, message, null);
            }
            else
            {
                // Every other status, null included, lands here and gets a warning popup with
                // Skipped as its title.
                string title =  LocalizationResource.Skipped;
                string message = string.IsNullOrEmpty(diagnoseStepDetails.ErrorDetail) ? LocalizationResource.NoData : diagnoseStepDetails.ErrorDetail;
                if (diagnoseStepDetails.ErrorDetail != null)
                {
                    message = (diagnoseStepDetails.ErrorDetail);
                }
                AppFactory.Resolve<IPopupService>().ShowWarning(title, message, null, true);

            }
        }

        private void PopulateHeader()
        {
            // The initializer runs after the TitleViewModel constructor, so it clears OfLabelText
            // and replaces FunctionName with the reports title. ModelNumber is empty when
            // AppState.AppIdent is null.
            TitleValue = new TitleViewModel
            {
                OfLabelText = string.Empty,
                ModelNumber = AppState.AppIdent != null ? AppState.AppIdent.ModelName : "",
                FunctionName = "/  " + LocalizationResource.ReportsTitle,
                TestTitle = LocalizationResource.TestReportSummaryHeaderText
            };
        }
    }
    /// <summary>
    /// The constructor fills OfLabelText and FunctionName with default texts, and object
    /// initializers can overwrite them afterwards.
    /// </summary>
    public class TitleViewModel
    {
        public string TestTitle { get; set; }
        public string CurrentStep { get; set; }
        public string OfLabelText { get; set; }
        public string TotalStepCount { get; set; }
        public string FunctionName { get; set; }
        public string ModelNumber { get; set; }
        public TitleViewModel()
        {
            OfLabelText = LocalizationResource.OfTextDiagTestNumber;
            FunctionName  = "/  " + LocalizationResource.FunctionTestHeaderText;
        }

    }
}
