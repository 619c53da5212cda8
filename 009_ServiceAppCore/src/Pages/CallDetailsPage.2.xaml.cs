/*
 * Code-behind for an MvvmCross Forms content page typed to CallDetailsViewModel; its constructor
 * builds the page from its XAML markup.
 */
using ServiceApp.Core.Events;
using ServiceApp.Core.ViewModels;
using ServiceApp.Helper;
using MvvmCross.Forms.Views;
using MvvmCross.Plugin.Messenger;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms.Xaml;

namespace ServiceApp.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    [SuppressMessage("ReSharper", "RedundantNameQualifier")]
    public partial class CallDetailsPage : MvxContentPage<CallDetailsViewModel>
    {
        public CallDetailsPage()
        {
            // Builds the controls declared in the XAML, which the XamlCompilation attribute
            // compiles ahead of time rather than parsing at runtime.
            InitializeComponent();
        }
    }
}
