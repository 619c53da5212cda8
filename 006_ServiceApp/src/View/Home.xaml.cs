/*
 * Hosts the app's master-detail shell: picking an entry in the master pane's list swaps the detail
 * pane for a new navigation page for that entry. A public flag records whether the home tabs are
 * showing; menu choices, logout and the back button set it. Back from any other page returns to
 * home instead of leaving. On tablets the master pane stays beside the detail; on phones it closes
 * after each choice.
 */
using ServiceApp.Core;
using ServiceApp.Core.Common;
using ServiceApp.Core.Interface;
using ServiceApp.Core.Model;
using System;
using Xamarin.Forms;

namespace ServiceApp.View
{
    public partial class Home : MasterDetailPage
    {
        /// <summary>
        /// True while the home detail is shown; false after picking any other menu page.
        /// </summary>
        public bool flag;
        public Home()
        {
            flag = true;
            InitializeComponent();

            SetMasterMenu();
            MasterPage.ListView.ItemSelected += ListView_ItemSelected;
        }

        private void SetMasterMenu()
        {
            //Set MasterBehavior Property Based on Device Idiom
            if (Device.Idiom == TargetIdiom.Tablet)
                MasterBehavior = MasterBehavior.Split;
        }

        // Change Page onclick of menu item
        private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var menu = e.SelectedItem as Core.Model.MenuItem;
            if (menu == null)
                return;
            flag = false;
            switch (menu.Id)
            {
                case (int)MenuId.Home:
                    flag = true;
                    Detail = new NavigationPage(new HomeDetailPage());
                    break;
                case (int)MenuId.Download:
                    flag = false;
                    Detail = new NavigationPage(new DownloadPage());
                    break;
                case (int)MenuId.Settings:
                    flag = false;
                    Detail = new NavigationPage(new SettingsPage());
                    break;
                case (int)MenuId.Help:
                    flag = false;
                    Detail = new NavigationPage(new HelpPage());
                    break;
                case (int)MenuId.Eula:
                    flag = false;
                    Detail = new NavigationPage(new Eula());
                    break;
                case (int)MenuId.Logout:
                    LogOut();
                    Detail = new NavigationPage(new HomeDetailPage());
                    break;
            }
            if (Device.Idiom != TargetIdiom.Tablet)
                IsPresented = false;

            // Clearing the selection lets the same item be picked again; it also raises
            // ItemSelected with null, which the null check above ignores.
            MasterPage.ListView.SelectedItem = null;
        }
        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so it goes to home instead of
            // closing the app.
            if (!(flag))
            {
                Detail = new NavigationPage(new HomeDetailPage());
                flag = true;
                base.OnBackButtonPressed();
                return true;
            }
            else
            {
                return base.OnBackButtonPressed();
            }

        }
        public async void LogOut()
        {
            // Resets the stored login-screen preference before showing the login page.
            await AppFactory.GetDb().InsertPreference(Constants.LOGIN_SCREEN, Constants.FALSE);
            flag = true;
            await AppFactory.Resolve<INavigationService>().ShowPage(PageName.LoginPage, DiagFunctionality.Diagnosis);
        }
    }
}
