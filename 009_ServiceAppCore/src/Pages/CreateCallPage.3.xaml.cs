using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Forms.Views;
using ServiceApp.Core.Models;
using ServiceApp.Core.ViewModels;
using Xamarin.Forms.Xaml;

namespace ServiceApp.Core.Pages
{
    [MvxModalPresentation]
    // ReSharper disable once RedundantExtendsListEntry
    public partial class CreateCallPage : MvxContentPage<CreateCallViewModel>
    {
    
    }
}
