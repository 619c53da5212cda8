/*
 * Lists the models stored for the current region and filters them by a search string. The
 * constructor clears the search and starts RefreshServiceList. That method replaces ServiceList
 * with the database result on the main thread, then copies it into _serviceFullList through
 * UpdateLocal. The copy is the unfiltered source: SearchString either rebuilds ServiceList from it
 * by matching model number or description, or restores it when the search drops under three
 * characters. ModelListCountCheck keeps IsListViewVisibility and noDataLayoutVisibility opposite
 * for whatever ServiceList holds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using ServiceApp.Core.Common;
using ServiceApp.Core.Interface;
using ServiceApp.Core.Model;
using ServiceApp.Core.Resources.Strings;
using Xamarin.Forms;

namespace ServiceApp.Core.ViewModel
{
    public class ServiceViewModel : ViewModelBase
    {
        /// <summary>
        /// Snapshot of the last loaded list; it is null until the first query completes, so
        /// filtering does nothing until then.
        /// </summary>
        List<ModelImport> _serviceFullList;

        public ObservableCollection<ModelImport> ServiceList
        {
            get { return GetValue<ObservableCollection<ModelImport>>(); }
            set { SetValue(value); }
        }

        public ServiceViewModel()
        {
            ServiceList = new ObservableCollection<ModelImport>();
            AddAppliance();
        }

        public string EnterModelNumberPlaceHolder
        {
            get { return LocalizationResource.EnterModelOrDescriptionText; }
        }

        public string SearchString
        {
            get { return GetValue<string>(); }
            set
            {
                SetValue(value);
                // Under three characters, or null, no filter applies: the full list is restored
                // only if a filter had shrunk it.
                if (value == null || value.Length < 3)
                {
                    // Counts are compared rather than contents: with 10 loaded models and a
                    // filtered list of 2, 2 < 10 restores the copy, while a list already at full
                    // size is left alone.
                    if (Convert.ToInt32(ServiceList.Count()) < Convert.ToInt32(_serviceFullList == null ? 0 : Convert.ToInt32(_serviceFullList.Count())))
                    {
                        // Clearing empties only the old collection; _serviceFullList is a separate
                        // List, so the copy survives.
                        ServiceList.Clear();
                        ServiceList = new ObservableCollection<ModelImport>(_serviceFullList);
                    }

                    ModelListCountCheck(ServiceList);
                }
                else
                {
                    GetFilteredList();
                }
            }
        }

        public void ModelListCountCheck(ObservableCollection<ModelImport> ServiceList)
        {
            if (ServiceList.Count > 0)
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

        public string SearchPlaceholderText
        {
            get { return LocalizationResource.EnterModelOrDescriptionText; }
        }

        public bool IsListViewVisibility
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public bool noDataLayoutVisibility
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public string emptyInfo
        {
            get { return LocalizationResource.NoDownloadData + LocalizationResource.DownloadsTitle; }
        }

        public string ModelName
        {
            get { return LocalizationResource.DiagnosticsTitle; }
        }

        public void AddAppliance()
        {
            // Clearing the search first keeps it consistent with the unfiltered list that the
            // refresh installs.
            SearchString = string.Empty;
            RefreshServiceList();
        }

        void GetFilteredList()
        {
            if (SearchString == null || _serviceFullList == null)
            {
                return;
            }

            // All whitespace is removed and case is ignored on both sides: "ab 12" becomes "ab12"
            // and matches a model "AB12X" or a description containing "AB 12".
            string searchStr = Regex.Replace(SearchString, @"\s", "").ToLower();
            // Checked again after stripping: "a  b" passes the setter's length test but becomes
            // "ab", so the list is left as it was.
            if (searchStr.Length > 2)
            {
                ServiceList.Clear();
                ServiceList = new ObservableCollection<ModelImport>(_serviceFullList.Where(ls => Regex.Replace(ls.ModelNo, @"\s", "").ToLower().Contains(searchStr)
                                                            || Regex.Replace(ls.Description, @"\s", "").ToLower().Contains(searchStr)));
                ModelListCountCheck(ServiceList);
            }
        }

        async void RefreshServiceList()
        {
            ServiceList.Clear();
            AppFactory.Resolve<ILoggerService>().LogInfo("Get Region Id " + AppState.RegionId);

            await AppFactory.GetDb().GetModelsWithRegionAsync(AppState.RegionId).ContinueWith(t => Device.BeginInvokeOnMainThread(() =>
            {
                ServiceList = new ObservableCollection<ModelImport>(t.Result);
                if (t.Result.Count > 0)
                {
                    IsListViewVisibility = true;
                    noDataLayoutVisibility = false;
                }
                else
                {
                    IsListViewVisibility = false;
                    noDataLayoutVisibility = true;
                }
                // Must come after the assignment above, so the snapshot taken is the full,
                // unfiltered result.
                UpdateLocal();
            }));
        }

        public async void Diagnostics()
        {
            await ShowPage(PageName.DiagHomePage, DiagFunctionality.Diagnosis);
        }


        public void ClearSearch()
        {
            SearchString = string.Empty;
        }

        void UpdateLocal()
        {
            _serviceFullList = new List<ModelImport>();
            // ToList copies the items into a new List, so later changes to ServiceList do not
            // alter the snapshot.
            _serviceFullList = ServiceList.ToList();
        }
    }
}
