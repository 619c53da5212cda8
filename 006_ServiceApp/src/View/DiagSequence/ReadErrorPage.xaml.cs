/*
 * Shows read error details for one diagnosis id, opens a popup with a detail's code and
 * description when it is tapped, and registers the view model's events only while the page is
 * shown.
 */
using ServiceApp.CustomControls;
using ServiceApp.Core.Common;
using ServiceApp.Core.Interface;
using ServiceApp.Core.Model;
using ServiceApp.Core.ViewModel.DiagSequence;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ServiceApp.View.DiagSequence
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReadErrorPage : ViewBaseWithNavigationBack
    {
        public ReadErrorPage(ReadErrorPageModel model)
        {
            InitializeComponent();

            Title = Core.Resources.Strings.LocalizationResource.ReadErrorButtonText;

            // Only the diag id from the passed model reaches the view model.
            this.BindingContext = new ReadErrorPageViewModel(model.ModelDiagId);
        }


         private async void LvError_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as ReadErrorDetail;
            // Clearing SelectedItem below raises this handler again with null, which this check
            // turns into a no-op.
            if (item != null)
            {
                await AppFactory.Resolve<IPopupService>().ShowError(item.ErrorCode, item.ErrorDesc);
            }
           // Manually deselect item
            ((ListView)sender).SelectedItem = null;
        }

        protected override void OnAppearing()
        {
            var baseModel = (this.BindingContext as DiagSequenceViewModelBase);
            if (baseModel != null)
            {
                baseModel.RegisterEvents();
            }
        }
        protected override void OnDisappearing()
        {
            var baseModel = (this.BindingContext as DiagSequenceViewModelBase);
            if (baseModel != null)
            {
                // This undoes the registration made in OnAppearing.
                baseModel.UnRegisterEvents();
            }
        }
    }
}
