/*
 * Loads report records from the local database and switches a screen between a list and a no-data
 * layout. The constructor starts in the empty state and calls ListofModels, which starts
 * RefreshReportList without waiting for it. When the query finishes, the continuation moves onto
 * the main thread and replaces ReportList with the rows. It then sets IsListViewVisibility and
 * noDataLayoutVisibility to opposite values, depending on whether any rows came back.
 */
using System;
using System.Collections.ObjectModel;
using ServiceApp.Core.Common;
using ServiceApp.Core.Interface;
using ServiceApp.Core.Model;
using ServiceApp.Core.Resources.Strings;
using Xamarin.Forms;

namespace ServiceApp.Core.ViewModel
{
    public class ReportViewModel : ViewModelBase
    {
        public ReportViewModel() 
        {
            ReportList = new ObservableCollection<ReportData>();
            // Starts with the no-data layout shown; it stays that way until a query returns at
            // least one row.
            IsListViewVisibility = false;
            noDataLayoutVisibility = true;
            ListofModels();
        }

        public ObservableCollection<ReportData> ReportList
        {
            get { return GetValue<ObservableCollection<ReportData>>(); }
            set { SetValue(value); }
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
            get { return LocalizationResource.NoData; }
        }

        public string DiagStartDate
        {
            get { return GetValue<string>(); }
            set {
                // Surrounding whitespace is trimmed before storing, so " AB12 " is stored as
                // "AB12"; the value must not be null because Trim is called on it.
                value = value.Trim();
                SetValue(value); }
        }
        public string ModelNo
        {
            get { return GetValue<string>(); }
            set
            {
                value = value.Trim();
                SetValue(value);
            }
        }

        public string ReportName
        {
            get { return LocalizationResource.ReportsTitle; }
        }


        /// <summary>
        /// Public so the screen can reload the list later; it returns once the query has started,
        /// before ReportList changes.
        /// </summary>
        public void ListofModels()
        {
            RefreshReportList();
        }

        private async void RefreshReportList()
        {
            // A faulted or cancelled query leaves the empty state in place; the collection
            // is replaced rather than filled so bindings get one change notification.
            await AppFactory.GetDb().GetReportData()
                .ContinueWith(t => Device.BeginInvokeOnMainThread(() =>
                {
                    if (t.IsFaulted || t.IsCanceled)
                        return;
                    // Both branches replace the collection with the result; only the two
                    // visibility flags differ.
                    if (t.Result.Count > 0)
                    {
                        ReportList = new ObservableCollection<ReportData>(t.Result);
                        IsListViewVisibility = true;
                        noDataLayoutVisibility = false;
                    }
                    else
                    {
                        ReportList = new ObservableCollection<ReportData>(t.Result);
                        IsListViewVisibility = false;
                        noDataLayoutVisibility = true;
                    }
                }));
        }
    }
}
