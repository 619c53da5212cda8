/*
 * Shows a popup with an image, title and message; the OK handler closes the popup through the
 * resolved popup service and then runs the callback passed to the constructor.
 */
using Rg.Plugins.Popup.Pages;
using System;
using Rg.Plugins.Popup.Interfaces;
using ServiceApp.Core.Common;
using ServiceApp.Core.Interface;
using ServiceApp.Core.Resources.Strings;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ServiceApp.View.Popup
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class InformationPopup : PopupBase
	{
		private Action _OkFunction;

		public InformationPopup(string imageName, string title, string description, Action callback, bool isMessageTextCenterAlign = true)
		{
			InitializeComponent();
			
			PopupImage.Source = imageName;
			PopupTitle.Text = title;
			PopupDetails.Text = description;
			
			// The message keeps the XAML alignment unless the caller passes false, which aligns it
			// to the start.
			if (!isMessageTextCenterAlign)
			{
				PopupDetails.HorizontalTextAlignment = TextAlignment.Start;
			}

			_OkFunction = callback;
			btnOk.Text = LocalizationResource.OkButtonText;
		}

		private void popupOk(object sender, EventArgs e)
		{
			// The handler continues only when ShouldBounce returns true for the "InformationOk"
			// key.
			if(!EventDebouncer.ShouldBounce("InformationOk")) return;

			AppFactory.Resolve<IPopupService>().ClosePopup();
			// Runs after the close call; a null callback is skipped.
			_OkFunction?.Invoke();
		}
	}
}
