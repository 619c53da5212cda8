/*
 * Shows a popup where the user chooses a region from a list or a picker and applies it through a
 * SettingPageViewModel that also serves as the binding context. The picker only stores the choice;
 * the OK button or a list tap applies it, closes the popup and then runs the caller's callback.
 */
using Rg.Plugins.Popup.Pages;
using ServiceApp.Core;
using ServiceApp.Core.Common;
using ServiceApp.Core.ViewModel;
using ServiceApp.Core.Interface;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace ServiceApp.View.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegionPopup : PopupBase
    {
        private Action _OkFunction;
        /// <summary>
        /// This same instance becomes the BindingContext, so the handlers' casts reach this object.
        /// </summary>
        SettingPageViewModel _SettingPageViewModel = new SettingPageViewModel();
        public RegionPopup(string imageName, string title, Action callback)
        {
            InitializeComponent();
            BindingContext = _SettingPageViewModel;
            this.PopupImage.Source = imageName;
            this.PopupTitle.Text = title;
            this._OkFunction = callback;
        }


        void popupOk(object sender, EventArgs e)
        {
            // When ShouldBounce returns false, the handler exits without changing, closing or
            // calling back.
            if (!EventDebouncer.ShouldBounce("RegionOk"))
                return;
            (this.BindingContext as SettingPageViewModel)?.ChangeAppRegion(_SettingPageViewModel.RegionName);
            AppFactory.Resolve<IPopupService>().ClosePopup();
            // Runs after closing; a null callback is skipped.
            this._OkFunction?.Invoke();
        }

        private void ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (!EventDebouncer.ShouldBounce("RegionItemSelected"))
                return;
            // A list tap applies and confirms at once, so no OK press is needed.
            _SettingPageViewModel.RegionName = ((sender as ListView).SelectedItem).ToString();
            (this.BindingContext as SettingPageViewModel)?.ChangeAppRegion(_SettingPageViewModel.RegionName);
            AppFactory.Resolve<IPopupService>().ClosePopup();
            this._OkFunction?.Invoke();
        }
        private void Picker_SelectedIndexChanged(object sender, EventArgs e)
        {
            var item = (sender as Picker).SelectedItem;
            // Only stores the choice; nothing is applied until OK is pressed.
            _SettingPageViewModel.RegionName = (string)item;
        }
    }
}
