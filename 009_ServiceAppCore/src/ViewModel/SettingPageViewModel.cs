/*
 * Backs the settings page by exposing the demo-mode switch and the list of regions, and keeps the
 * selected region in app state. The constructor loads regions from the region handler, then
 * derives the display list, the selected name and the region ID from AppState.Region. Changing the
 * region updates both the short name and the ID and saves the short name as a preference. Toggling
 * demo mode changes the mock-library setting and closes any open service module.
 */
using ServiceApp.Core.Common;
using ServiceApp.Core.Interface;
using ServiceApp.Core.Model;
using System;
using System.Collections.Generic;
using System.Linq;
namespace ServiceApp.Core.ViewModel
{
    public class SettingPageViewModel : ViewModelBase
    {
        public List<ServiceApp.Core.Model.Region> AllRegionList = new List<ServiceApp.Core.Model.Region>();

        public SettingPageViewModel()
        {
            SetRegionData();
        }
        public string DemoTitle
        {
            get
            {
                return Resources.Strings.LocalizationResource.DemoMode;
            }
        }
        public string RegionName
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }
        public string RegionSelectionTitle
        {
            get { return Resources.Strings.LocalizationResource.RegionSelectionTitle; }
        }
        public string RegionPickerTitle
        {
            get { return Resources.Strings.LocalizationResource.RegionPickerTitle; }
        }
        public bool DemoStatus
        {
            get { return Settings.UseMockServiceLib; }
        }
        public List<string> RegionList
        {
            get { return GetValue<List<string>>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Runs only when the switch value differs from the stored setting; after the setting
        /// changes, an existing diagnostic object has its service module closed.
        /// </summary>
        public async void ToggleEvent(bool toggle)
        {
            if (Settings.UseMockServiceLib != toggle)
            {
                Settings.UseMockServiceLib = toggle;
                if (AppFactory.DiagObj != null)
                {
                    await AppFactory.DiagObj?.CloseServiceModule();
                }
            }
        }

        public void SetRegionData()
        {
            AllRegionList = RegionHandler.RegionList;
            InitializeRegion();            
        }
        public void InitializeRegion()
        {
            RegionList = new List<string>();
            RegionList = AllRegionList.Select(region => region.RegionName).ToList();
            // Single throws unless exactly one region has the short name held in AppState.Region,
            // and the ID lookup then needs exactly one region with that display name.
            RegionName = AllRegionList.Where(reg => reg.RegionShortName == AppState.Region).Select(r => r.RegionName).Single();
            AppState.RegionId = AllRegionList.Where(reg => reg.RegionName == RegionName).Select(r => r.RegionID).Single();
            AppFactory.Resolve<ILoggerService>().LogInfo("InitializeRegion : Selected Region - " + RegionName);
        }
        public async System.Threading.Tasks.Task ChangeAppRegion(string regionName)
        {
            // The display name picked by the user is mapped back to its short name and ID, and
            // only the short name is written to the database preference.
            AppState.Region = AllRegionList.Where(reg => reg.RegionName == regionName).Select(r => r.RegionShortName).Single();
            AppState.RegionId = AllRegionList.Where(reg => reg.RegionName == regionName).Select(r => r.RegionID).Single();
            AppFactory.Resolve<ILoggerService>().LogInfo("Region Changes : Selected Region - " + regionName);
            await AppFactory.GetDb().InsertPreference(Constants.REGION, AppState.Region);
        }

    }
}
