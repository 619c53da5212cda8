using MvvmCross.Forms.Views;
using ServiceApp.Core.ViewModels.TechnicalGuide;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ServiceApp.Core.Pages.TechnicalGuides
{
    /// <summary>
    /// Represents a page to view a technical guide.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TechnicalGuideDetailPage : MvxContentPage<TechnicalGuideDetailViewModel>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TechnicalGuideDetailPage"/> class.
        /// </summary>
        public TechnicalGuideDetailPage()
        {
            this.InitializeComponent();

            // The bar's back button would bypass OnBackButtonPressed, so it is hidden.
            NavigationPage.SetHasBackButton(
                this,
                false);
        }

        /// <inheritdoc/>
        protected override bool OnBackButtonPressed()
        {
            // Hardware back runs the toolbar's navigation command, queued on the main thread.
            Device.BeginInvokeOnMainThread(() => this.ViewModel.NavigationCommand.Execute());

            // Returning true cancels the default pop, so leaving goes through the command.
            return true;
        }
    }
}
