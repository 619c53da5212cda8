/*
 * Declares a page that MvvmCross presents modally and pairs with LocalHtmlViewModel, with its
 * layout defined in XAML.
 */
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Forms.Views;
using ServiceApp.Core.ViewModels;
using Xamarin.Forms;

namespace ServiceApp.Core.Pages
{
    [MvxModalPresentation]
    public partial class LocalHtmlPage : MvxContentPage<LocalHtmlViewModel>
	{
		public LocalHtmlPage ()
		{
			// Builds the XAML layout; controls declared there do not exist until this runs.
			InitializeComponent ();
		}
	}
}
