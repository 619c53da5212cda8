/*
 * Keeps a searchable list of diagnostic test steps and starts a diagnosis after the user confirms
 * a warning. The constructor loads the steps from AppFactory.DiagObj.FillTestSteps. The full set
 * is kept in _TestFullList, and DiagTestList is the filtered view bound to the page. Setting
 * SearchString either restores the full list (for fewer than three characters) or rebuilds
 * DiagTestList through GetFilteredList. StartDaig shows a warning popup, and WarningOkClick is its
 * OK callback: it closes the popup and starts diagnosis for the current model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using ServiceApp.Core.Common;
using ServiceApp.Core.Interface;
using ServiceApp.Core.Model;
using ServiceApp.Core.Resources.Strings;
using Xamarin.Forms;

namespace ServiceApp.Core.ViewModel.DiagSequence
{
    public class JumbingTestViewModel : DiagSequenceViewModelBase
    {
        #region constructor
        public JumbingTestViewModel()
        {
            FillTestSteps();
        }
        #endregion

        #region private fields      
        /// <summary>
        /// Unfiltered snapshot taken in FillTestSteps; every filter and every restore rebuilds
        /// DiagTestList from this list.
        /// </summary>
        private List<JumbTestModel> _TestFullList;
        #endregion

        #region public properties

        public string SearchString
        {
            get { return GetValue<string>(); }
            set
            {
                SetValue(value);

                // Fewer than three characters means no filter. A null value also means no filter,
                // because it is checked before Length is read.
                if (value == null || value.Length < 3)
                {
                    // The shown list is rebuilt only when it has fewer items than the full list,
                    // which means a filter is active. For example, 3 shown of 10 makes 3 < 10, so
                    // the list is restored. A null _TestFullList counts as 0, so nothing is
                    // restored.
                    if (Convert.ToInt32(DiagTestList.Count()) <
                        Convert.ToInt32(_TestFullList?.Count() == null ? 0 : Convert.ToInt32(_TestFullList.Count())))
                    {
                        DiagTestList.Clear();
                        // The old collection is cleared and then replaced through the property
                        // setter rather than refilled in place.
                        DiagTestList = new ObservableCollection<JumbTestModel>(_TestFullList);
                    }
                    // The list and no-data flags are updated only on this branch.
                    ModelListCountCheck(DiagTestList);
                    return;
                }

                GetFilteredList();
            }
        }
        /// <summary>
        /// Gets or sets the is list view visibility.
        /// </summary>
        /// <value>The is list view visibility.</value>
        public bool IsListViewVisibility
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        /// <summary>
        /// Gets or sets the no data visibility.
        /// </summary>
        /// <value>The no data visibility.</value>
        public bool noDataLayoutVisibility
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Gets or sets the diag steps.
        /// </summary>
        public ObservableCollection<JumbTestModel> DiagTestList
        {
            get { return GetValue<ObservableCollection<JumbTestModel>>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Gets the search placeholder text.
        /// </summary>
        public string SearchPlaceholderText
        {
            get { return LocalizationResource.SearchDiagStepsText; }
        }

        #endregion

        #region public methods

        /// <summary>
        /// Fills the test steps.
        /// </summary>
        public void FillTestSteps()
        {
            DiagTestList = new ObservableCollection<JumbTestModel>();
            // The steps come from the diagnostic object; the copy taken next keeps filtering from
            // losing items.
            DiagTestList = new ObservableCollection<JumbTestModel>(AppFactory.DiagObj.FillTestSteps());
            _TestFullList = DiagTestList.ToList();
        }

        private void GetFilteredList()
        {
            if (SearchString == null)
            {
                return;
            }
            // Whitespace is removed and the text lowercased on both sides, so the query "door l"
            // becomes "doorl" and matches the test name "Door Lock".
            string searchStr = Regex.Replace(SearchString, @"\s", "").ToLower();
            // The length is checked again after whitespace is stripped. "a  b" passes the setter
            // with 4 characters but becomes "ab", so the current list is left unchanged.
            if (searchStr.Length > 2)
            {
                DiagTestList.Clear();
                DiagTestList = new ObservableCollection<JumbTestModel>(_TestFullList.Where(ls => Regex.Replace(ls.TestName, @"\s", "").ToLower().Contains(searchStr)));
            }
        }

        /// <summary>
        /// Checks the model list count.
        /// </summary>
        /// <param name="JumbTestList">The jumb test list.</param>
        public void ModelListCountCheck(ObservableCollection<JumbTestModel> JumbTestList)
        {
            if (JumbTestList.Count > 0)
            {
                IsListViewVisibility = true;
                noDataLayoutVisibility = false;
            }
            else
            {
                IsListViewVisibility = false;
                noDataLayoutVisibility = true;
            }
        }

        public async Task StartDaig()
        {
            // Returns at once when the debouncer answers false for this key, so repeated taps do
            // not open stacked popups.
            if (!EventDebouncer.ShouldBounce("StartDaig"))
            {
                return;
            }
            // WarningOkClick is passed as the popup's confirm callback, so diagnosis starts only
            // after the user accepts.
            await AppFactory.Resolve<IPopupService>().ShowWarning(LocalizationResource.FunctionTestHeaderText, LocalizationResource.EnterDiagnosisWarningMessage, WarningOkClick, true);
        }

        private async void WarningOkClick()
        {
            if (!EventDebouncer.ShouldBounce("WarningOkJumbing"))
            {
                return;
            }

            await AppFactory.Resolve<IPopupService>().ClosePopup();
            // The diagnosis is started for the model name held in AppState.AppIdent.
            await AppFactory.DiagObj.Start(AppState.AppIdent.ModelName);
        }
        #endregion
    }
}
