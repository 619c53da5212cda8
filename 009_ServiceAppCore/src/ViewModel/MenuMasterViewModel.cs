/*
 * Supplies the side menu's fixed list of entries, its localized title and a version label built
 * from the platform service.
 */
using System.Collections.ObjectModel;

using ServiceApp.Core.Model;
using ServiceApp.Core.Common;
using ServiceApp.Core.Interface;

namespace ServiceApp.Core.ViewModel
{
	public class MenuMasterViewModel : ViewModelBase
	{
		public ObservableCollection<MenuItem> MenuItems
		{
			get { return GetValue<ObservableCollection<MenuItem>>(); }
			set { SetValue(value); }
		}

		public string MenuName
		{
			get { return Resources.Strings.LocalizationResource.MenuTitle; }
		}

		public string VersionName
		{
			// The version is read from the platform service on every access, not cached.
			get { return Resources.Strings.LocalizationResource.VersionName + " : " + AppFactory.Resolve<IPlatformService>().VersionName(); }
		}

		public MenuMasterViewModel()
		{
			// Ids run 0 to 5 in display order, and each Image is a file name.
			MenuItems = new ObservableCollection<MenuItem>(new[]
			{
				new MenuItem(){Id = 0,Title = Resources.Strings.LocalizationResource.HomeTitle ,Image ="home.png"},
				new MenuItem(){Id = 1,Title = Resources.Strings.LocalizationResource.DownloadsTitle ,Image ="download_menu.png"},
				new MenuItem(){Id = 2,Title = Resources.Strings.LocalizationResource.SettingsTitle,Image ="settings.png"},
				new MenuItem(){Id = 3,Title = Resources.Strings.LocalizationResource.HelpTitle,Image ="help.png"},
				new MenuItem(){Id = 4,Title = Resources.Strings.LocalizationResource.TermsOfUseText,Image ="licence.png"},
				new MenuItem(){Id = 5,Title = Resources.Strings.LocalizationResource.LogoutText,Image ="logout.png"}
			});
		}

	}
}
