/*
 * A modal page bound to CreateCallViewModel that sends the hardware back button to the view
 * model's cancel command.
 */
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Forms.Views;
using ServiceApp.Core.ViewModels;
using Xamarin.Forms.Xaml;

namespace ServiceApp.Core.Pages
{
    [MvxModalPresentation()]
    public partial class CreateCallPage : MvxContentPage<CreateCallViewModel>
    {

        public CreateCallPage()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            (DataContext as CreateCallViewModel)?.CancelCommand.Execute();
            // Returning true consumes the press, so the platform's default back navigation never
            // runs, even when the data context is not a CreateCallViewModel.
            return true;
        }
    }
}
