// Stand-in for MvvmCross.Forms' pages, presentation attributes and Forms application
// (MvvmCross.Forms.Views, .Presenters.Attributes, .Core), part of the MvvmCross stand-in (see
// Mvx.cs): content and tabbed pages bound to their view model.
using MvvmCross.ViewModels;
using Xamarin.Forms;

namespace MvvmCross.Forms.Views
{
    public interface IMvxPage
    {
        object DataContext { get; set; }
        IMvxViewModel ViewModel { get; set; }
    }

    /// <summary>
    /// Binds to its view model and tells it of its lifecycle: appearing, disappearing, and its
    /// destruction when the page is taken off its parent.
    /// </summary>
    public class MvxContentPage : ContentPage, IMvxPage
    {
        public object DataContext
        {
            get => BindingContext;
            set => BindingContext = value;
        }

        public IMvxViewModel ViewModel
        {
            get => DataContext as IMvxViewModel;
            set => DataContext = value;
        }

        /// <summary>Bindings on the page's ViewModel (Source={x:Reference page}, Path=ViewModel...) follow a new one.</summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            OnPropertyChanged(nameof(ViewModel));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ViewModel?.ViewAppearing();
            ViewModel?.ViewAppeared();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ViewModel?.ViewDisappearing();
            ViewModel?.ViewDisappeared();
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (Parent == null)
            {
                ViewModel?.ViewDestroy();
            }
        }
    }

    public class MvxContentPage<TViewModel> : MvxContentPage where TViewModel : class, IMvxViewModel
    {
        public new TViewModel ViewModel
        {
            get => (TViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }
    }

    public class MvxTabbedPage : TabbedPage, IMvxPage
    {
        public object DataContext
        {
            get => BindingContext;
            set => BindingContext = value;
        }

        public IMvxViewModel ViewModel
        {
            get => DataContext as IMvxViewModel;
            set => DataContext = value;
        }

        /// <summary>
        /// Only appearing reaches the view model in this stub. Disappearing and removal from the
        /// parent are not passed on, so ViewDisappearing, ViewDisappeared and ViewDestroy are never
        /// called for a tabbed page's view model. MvvmCross's MvxTabbedPage forwards OnDisappearing
        /// to its view model as MvxContentPage does.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            ViewModel?.ViewAppearing();
            ViewModel?.ViewAppeared();
        }
    }

    public class MvxTabbedPage<TViewModel> : MvxTabbedPage where TViewModel : class, IMvxViewModel
    {
        public new TViewModel ViewModel
        {
            get => (TViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }
    }
}

namespace MvvmCross.Forms.Presenters.Attributes
{
    using MvvmCross.Presenters.Attributes;

    public abstract class MvxPagePresentationAttribute : MvxBasePresentationAttribute
    {
        public virtual bool WrapInNavigationPage { get; set; } = true;
        public virtual bool NoHistory { get; set; }
        public bool Animated { get; set; } = true;
    }

    public class MvxContentPagePresentationAttribute : MvxPagePresentationAttribute
    {
    }

    public class MvxModalPresentationAttribute : MvxPagePresentationAttribute
    {
    }

    public class MvxNavigationPagePresentationAttribute : MvxPagePresentationAttribute
    {
    }

    public enum TabbedPosition
    {
        Root,
        Tab
    }

    public class MvxTabbedPagePresentationAttribute : MvxPagePresentationAttribute
    {
        public MvxTabbedPagePresentationAttribute(TabbedPosition position = TabbedPosition.Tab)
        {
            Position = position;
        }

        public TabbedPosition Position { get; set; }
    }
}

namespace MvvmCross.Forms.Core
{
    using System;

    /// <summary>The Forms application of an MvvmCross app: its lifecycle as events for the platform's host.</summary>
    public class MvxFormsApplication : Application
    {
        public event EventHandler Start;
        public event EventHandler Sleep;
        public event EventHandler Resume;

        protected override void OnStart() => Start?.Invoke(this, EventArgs.Empty);

        protected override void OnSleep() => Sleep?.Invoke(this, EventArgs.Empty);

        protected override void OnResume() => Resume?.Invoke(this, EventArgs.Empty);
    }
}
