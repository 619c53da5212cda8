// Stand-in for MvvmCross 8's view models and application (MvvmCross.ViewModels), part of the
// MvvmCross stand-in (see Mvx.cs): property change notification, view models with their
// lifecycle, the view model requests, the application and its start.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MvvmCross.IoC;
using MvvmCross.Navigation;

namespace MvvmCross.ViewModels
{
    public enum MvxInpcInterceptionResult
    {
        NotIntercepted,
        RaisePropertyChanged,
        DoNotRaisePropertyChanged
    }

    public abstract class MvxNotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        /// <summary>Calls onChanged with whether the value changed.</summary>
        protected virtual bool SetProperty<T>(ref T storage, T value, Action<bool> onChanged, [CallerMemberName] string propertyName = null)
        {
            var changed = SetProperty(ref storage, value, propertyName);
            onChanged?.Invoke(changed);
            return changed;
        }

        /// <summary>Calls afterAction only when the value changed.</summary>
        protected virtual bool SetProperty<T>(ref T storage, T value, Action afterAction, [CallerMemberName] string propertyName = null)
        {
            if (!SetProperty(ref storage, value, propertyName))
            {
                return false;
            }
            afterAction?.Invoke();
            return true;
        }

        public Task RaisePropertyChanged<T>(Expression<Func<T>> property) =>
            RaisePropertyChanged(((MemberExpression)property.Body).Member.Name);

        public Task RaisePropertyChanged([CallerMemberName] string whichProperty = "") =>
            RaisePropertyChanged(new PropertyChangedEventArgs(whichProperty));

        public Task RaiseAllPropertiesChanged() => RaisePropertyChanged(new PropertyChangedEventArgs(string.Empty));

        /// <summary>
        /// Handlers run synchronously on the caller's thread, and the returned task is already
        /// complete. MvvmCross by default moves the event to the UI thread and returns the task of
        /// that dispatch.
        /// </summary>
        public virtual Task RaisePropertyChanged(PropertyChangedEventArgs changedArgs)
        {
            if (InterceptRaisePropertyChanged(changedArgs) != MvxInpcInterceptionResult.DoNotRaisePropertyChanged)
            {
                PropertyChanged?.Invoke(this, changedArgs);
            }
            return Task.CompletedTask;
        }

        /// <summary>Runs the action on the UI thread of the Forms platform.</summary>
        protected void InvokeOnMainThread(Action action) => Xamarin.Forms.Device.BeginInvokeOnMainThread(action);

        protected virtual MvxInpcInterceptionResult InterceptRaisePropertyChanged(PropertyChangedEventArgs changedArgs) =>
            MvxInpcInterceptionResult.NotIntercepted;
    }

    public class MvxObservableCollection<T> : ObservableCollection<T>
    {
        public MvxObservableCollection() { }
        public MvxObservableCollection(IEnumerable<T> items) : base(items) { }

        /// <summary>Replaces the items, telling the change once (as a reset).</summary>
        public void ReplaceWith(IEnumerable<T> items)
        {
            var list = new List<T>(items);
            Items.Clear();
            list.ForEach(Items.Add);
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
        }
    }

    public interface IMvxViewModel
    {
        void ViewAppearing();
        void ViewAppeared();
        void ViewDisappearing();
        void ViewDisappeared();
        void ViewDestroy(bool viewFinishing = true);
        void Prepare();
        Task Initialize();
        Task InitializeTask { get; set; }
    }

    public interface IMvxViewModel<in TParameter> : IMvxViewModel
    {
        void Prepare(TParameter parameter);
    }

    public abstract class MvxViewModel : MvxNotifyPropertyChanged, IMvxViewModel
    {
        public virtual void ViewAppearing() { }
        public virtual void ViewAppeared() { }
        public virtual void ViewDisappearing() { }
        public virtual void ViewDisappeared() { }
        public virtual void ViewDestroy(bool viewFinishing = true) { }
        public virtual void Prepare() { }
        public virtual Task Initialize() => Task.CompletedTask;

        /// <summary>The run of Initialize that the navigation service started.</summary>
        public Task InitializeTask { get; set; }
    }

    public abstract class MvxViewModel<TParameter> : MvxViewModel, IMvxViewModel<TParameter>
    {
        public abstract void Prepare(TParameter parameter);
    }

    public abstract class MvxNavigationViewModel : MvxViewModel
    {
        protected MvxNavigationViewModel(ILoggerFactory logFactory, IMvxNavigationService navigationService)
        {
            LoggerFactory = logFactory;
            NavigationService = navigationService;
            Log = logFactory.CreateLogger(GetType().Name);
        }

        protected virtual ILoggerFactory LoggerFactory { get; }
        protected virtual IMvxNavigationService NavigationService { get; }
        protected virtual ILogger Log { get; }
    }

    public abstract class MvxNavigationViewModel<TParameter> : MvxNavigationViewModel, IMvxViewModel<TParameter>
    {
        protected MvxNavigationViewModel(ILoggerFactory logFactory, IMvxNavigationService navigationService) : base(logFactory, navigationService) { }

        public abstract void Prepare(TParameter parameter);
    }

    /// <summary>A view model that takes a TParameter and gives a TResult back when it closes.</summary>
    public abstract class MvxNavigationViewModel<TParameter, TResult> : MvxNavigationViewModel<TParameter>
    {
        /// <summary>
        /// TResult is not used here, and this stub gives no way to return a result when the view
        /// model closes. In MvvmCross this view model holds a close completion source that the
        /// navigation service awaits for the result.
        /// </summary>
        protected MvxNavigationViewModel(ILoggerFactory logFactory, IMvxNavigationService navigationService) : base(logFactory, navigationService) { }
    }

    public class MvxViewModelRequest
    {
        public MvxViewModelRequest(Type viewModelType)
        {
            ViewModelType = viewModelType;
        }

        public Type ViewModelType { get; set; }
        public IDictionary<string, string> PresentationValues { get; set; }
    }

    public class MvxViewModelInstanceRequest : MvxViewModelRequest
    {
        public MvxViewModelInstanceRequest(IMvxViewModel viewModel) : base(viewModel.GetType())
        {
            ViewModelInstance = viewModel;
        }

        public IMvxViewModel ViewModelInstance { get; }
    }

    public interface IMvxApplication
    {
        void Initialize();
        Task Startup();
    }

    public abstract class MvxApplication : IMvxApplication
    {
        public virtual void Initialize() { }

        public virtual Task Startup() => Task.CompletedTask;

        protected void RegisterCustomAppStart<TMvxAppStart>() where TMvxAppStart : class, IMvxAppStart =>
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IMvxAppStart, TMvxAppStart>();
    }

    public interface IMvxAppStart
    {
        Task StartAsync(object hint = null);
        bool IsStarted { get; }
    }

    public abstract class MvxAppStart : IMvxAppStart
    {
        private int started;

        protected MvxAppStart(IMvxApplication application, IMvxNavigationService navigationService)
        {
            Application = application;
            NavigationService = navigationService;
        }

        protected IMvxApplication Application { get; }
        protected IMvxNavigationService NavigationService { get; }

        public bool IsStarted => started == 1;

        /// <summary>Runs the start once: the application's start-up, then the first view model.</summary>
        public async Task StartAsync(object hint = null)
        {
            if (Interlocked.Exchange(ref started, 1) == 1)
            {
                return;
            }
            var applicationHint = await ApplicationStartup(hint);
            await NavigateToFirstViewModel(applicationHint ?? hint);
        }

        protected virtual async Task<object> ApplicationStartup(object hint = null)
        {
            await Application.Startup();
            return hint;
        }

        protected abstract Task NavigateToFirstViewModel(object hint = null);
    }
}
