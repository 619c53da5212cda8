/*
 * Shows the localized EULA HTML in a web view and adds an accept button when the license has not
 * yet been accepted. Each time the page appears it awaits AppFactory.InitEula, rebuilds the layout
 * with the web view alone, and then checks AppFactory.IsEulaEnabled. Accepting stores the
 * EULA_SHOWED preference and replaces the root page. The btnVisibile flag controls whether the
 * back button is swallowed.
 */
using ServiceApp.Core.Common;
using ServiceApp.Core.Interface;
using ServiceApp.CustomControls;
using System;
using Xamarin.Forms;

namespace ServiceApp.View
{
    public partial class Eula : ContentPage
    {
        WebView webView;
        Button acceptLicense;
        /// <summary>
        /// Set only by AddAcceptButton and never cleared here.
        /// </summary>
        bool btnVisibile;

        public Eula()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, true);
            Title = ServiceApp.Core.Resources.Strings.LocalizationResource.EULATitle;

            webView = new WebView
            {
                Source = new HtmlWebViewSource
                {
                    Html = ServiceApp.Core.Resources.Strings.LocalizationResource.EULA
                },
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            acceptLicense = new RoundCornerButton
            {
                Text = ServiceApp.Core.Resources.Strings.LocalizationResource.AcceptButtonText,
                HorizontalOptions = LayoutOptions.Fill,
                FontAttributes = FontAttributes.None,
                FontSize = 20.0,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.FromHex("deb11a"),
                CornerRadius = 15,
                BorderWidth = 0,
                Margin = new Thickness(50, 5, 50, 5),
                TextColor = Color.Black
            };
        }

        protected async override void OnAppearing()
        {
            // Order matters: the preference is stored before the root page is replaced and the
            // flags are reinitialized.
            acceptLicense.Clicked += (sender,e) => {
				AppFactory.GetDb().InsertPreference(Constants.EULA_SHOWED, Constants.TRUE);
                AppFactory.Resolve<INavigationService>().SetRootPage();
                AppFactory.InitFlags();
            };
			await AppFactory.InitEula();
            RemoveAcceptButton();
            // Setting the flag to true after adding the button means that, within this run, later
            // appearances show only the web view.
            if (!AppFactory.IsEulaEnabled)
			{
                AddAcceptButton();
				AppFactory.IsEulaEnabled = true;
            }
        }

		public static void EulaEnabledCheck()
		{
            // Fire-and-forget: the caller returns before InitEula finishes.
            AppFactory.Resolve<IPlatformService>().InvokeOnMainThread(async () =>
			{
				await AppFactory.InitEula();
			});
		}

        public void RemoveAcceptButton()
        {
            // Replaces Content with a new layout rather than removing the button, so the same
            // webView instance is reused.
            var layout = new StackLayout();
            layout.Children.Add(webView);
            Content = layout;
        }

        public void AddAcceptButton()
        {
            var layout = new StackLayout();
            layout.Children.Add(webView);
            layout.Children.Add(acceptLicense);
            Content = layout;
            btnVisibile = true;
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press as handled, so navigation is blocked until the accept
            // button has been shown once.
            if (!btnVisibile)
            {
                return true;
            }
            else
            {
                // Default handling runs, and returning false lets normal back navigation proceed.
                base.OnBackButtonPressed();
                return false;
            }
        }
    }
}
