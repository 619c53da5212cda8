/*
 * MvvmCross content page typed to LanguageSelectionViewModel; its controls come from the matching
 * XAML.
 */
using MvvmCross.Forms.Views;
using ServiceApp.Core.ViewModels.Settings;

namespace ServiceApp.Core.Pages.Settings
{
	public partial class LanguageSelectionPage : MvxContentPage<LanguageSelectionViewModel>
	{
		public LanguageSelectionPage ()
		{
			// Builds the XAML-declared controls; without it the page stays empty.
			InitializeComponent ();
		}
	}
}
