// Stand-in for MvvmCross 8's navigation service and presenter contracts (MvvmCross.Navigation,
// MvvmCross.Presenters), part of the MvvmCross stand-in (see Mvx.cs): a view model built by the
// container, prepared, initialised and shown by the view presenter; close and presentation hints.
using System;
using System.Threading.Tasks;
using MvvmCross.IoC;
using MvvmCross.Presenters;
using MvvmCross.Presenters.Hints;
using MvvmCross.ViewModels;

namespace MvvmCross.Navigation
{
    public interface IMvxNavigateEventArgs
    {
        IMvxViewModel ViewModel { get; }
    }

    public class MvxNavigateEventArgs : EventArgs, IMvxNavigateEventArgs
    {
        public MvxNavigateEventArgs(IMvxViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public IMvxViewModel ViewModel { get; }
    }

    public interface IMvxNavigationService
    {
        event EventHandler<IMvxNavigateEventArgs> DidNavigate;

        Task<bool> Navigate<TViewModel>() where TViewModel : IMvxViewModel;
        Task<bool> Navigate<TViewModel, TParameter>(TParameter param) where TViewModel : IMvxViewModel<TParameter>;
        Task<bool> Navigate(Type viewModelType);
        Task<bool> Close(IMvxViewModel viewModel);
        Task<bool> ChangePresentation(MvxPresentationHint hint);
    }

    /// <summary>
    /// Builds the view model through the container, prepares it with the parameter, starts its
    /// Initialize, has the presenter show its view, waits for Initialize and raises DidNavigate.
    /// </summary>
    public class MvxNavigationService : IMvxNavigationService
    {
        private readonly IMvxIoCProvider ioc;
        private readonly IMvxViewPresenter presenter;

        public MvxNavigationService(IMvxIoCProvider ioc, IMvxViewPresenter presenter)
        {
            this.ioc = ioc;
            this.presenter = presenter;
        }

        public event EventHandler<IMvxNavigateEventArgs> DidNavigate;

        public Task<bool> Navigate<TViewModel>() where TViewModel : IMvxViewModel => Navigate(typeof(TViewModel));

        public Task<bool> Navigate(Type viewModelType) => Show((IMvxViewModel)ioc.IoCConstruct(viewModelType), vm => { });

        public Task<bool> Navigate<TViewModel, TParameter>(TParameter param) where TViewModel : IMvxViewModel<TParameter> =>
            Show(ioc.IoCConstruct(typeof(TViewModel)) as IMvxViewModel, vm => ((IMvxViewModel<TParameter>)vm).Prepare(param));

        public Task<bool> Close(IMvxViewModel viewModel) => presenter.Close(viewModel);

        public Task<bool> ChangePresentation(MvxPresentationHint hint) => presenter.ChangePresentation(hint);

        private async Task<bool> Show(IMvxViewModel viewModel, Action<IMvxViewModel> prepare)
        {
            viewModel.Prepare();
            prepare(viewModel);
            viewModel.InitializeTask = viewModel.Initialize();
            var shown = await presenter.Show(new MvxViewModelInstanceRequest(viewModel));
            await viewModel.InitializeTask;
            DidNavigate?.Invoke(this, new MvxNavigateEventArgs(viewModel));
            return shown;
        }
    }
}

namespace MvvmCross.Presenters
{
    public interface IMvxViewPresenter
    {
        Task<bool> Show(MvxViewModelRequest request);
        Task<bool> Close(IMvxViewModel viewModel);
        Task<bool> ChangePresentation(MvxPresentationHint hint);
    }
}

namespace MvvmCross.Presenters.Hints
{
    public abstract class MvxPresentationHint
    {
    }

    /// <summary>Pops pages (and modals) until the view of ViewModelToPopTo is on top.</summary>
    public class MvxPopPresentationHint : MvxPresentationHint
    {
        public MvxPopPresentationHint(Type viewModelToPopTo, bool animated = true)
        {
            ViewModelToPopTo = viewModelToPopTo;
            Animated = animated;
        }

        public Type ViewModelToPopTo { get; }
        public bool Animated { get; }
    }
}

namespace MvvmCross.Presenters.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public abstract class MvxBasePresentationAttribute : Attribute
    {
        public Type ViewType { get; set; }
        public Type ViewModelType { get; set; }
    }

    /// <summary>A view model that picks its own presentation for a request (null: the view's).</summary>
    public interface IMvxOverridePresentationAttribute
    {
        MvxBasePresentationAttribute PresentationAttribute(MvxViewModelRequest request);
    }
}
