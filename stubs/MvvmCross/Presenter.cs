// Stand-in for MvvmCross.Forms' page presenter (MvvmCross.Forms.Presenters), part of the MvvmCross
// stand-in (see Mvx.cs): a view model's page shown in the Forms application as its presentation
// attribute says, and closed again.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using MvvmCross.Exceptions;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Forms.Views;
using MvvmCross.Presenters;
using MvvmCross.Presenters.Attributes;
using MvvmCross.Presenters.Hints;
using MvvmCross.ViewModels;
using Xamarin.Forms;

namespace MvvmCross.Forms.Presenters
{
    /// <summary>The platform's side of the presenter: the running Forms application.</summary>
    public interface IMvxFormsViewPresenter
    {
        Application FormsApplication { get; }
    }

    public static class MvxPageExtensions
    {
        /// <summary>Applies the action to the page and hands the page back.</summary>
        public static TPage Build<TPage>(this TPage page, Action<TPage> action) where TPage : Page
        {
            action(page);
            return page;
        }
    }

    /// <summary>
    /// Shows a view model's page in the Forms application's page tree as its presentation
    /// attribute says (content page pushed on the navigation page, modal, tab, navigation root)
    /// and closes it again. The page is found by its view model type (MvxContentPage&lt;T&gt; etc.).
    /// </summary>
    public class MvxFormsPagePresenter : IMvxViewPresenter
    {
        private static readonly ConcurrentDictionary<Type, Type> ViewTypes = new ConcurrentDictionary<Type, Type>();

        public MvxFormsPagePresenter(IMvxFormsViewPresenter platformPresenter)
        {
            PlatformPresenter = platformPresenter;
        }

        protected IMvxFormsViewPresenter PlatformPresenter { get; }

        public Application FormsApplication => PlatformPresenter.FormsApplication;

        public virtual Task<bool> Show(MvxViewModelRequest request)
        {
            var viewType = GetViewType(request.ViewModelType);
            switch (GetPresentationAttribute(request, viewType))
            {
                case MvxModalPresentationAttribute modal:
                    return ShowModal(viewType, modal, request);
                case MvxTabbedPagePresentationAttribute tabbed:
                    return ShowTabbedPage(viewType, tabbed, request);
                case MvxNavigationPagePresentationAttribute navigation:
                    return ShowNavigationPage(viewType, navigation, request);
                case MvxContentPagePresentationAttribute content:
                    return ShowContentPage(viewType, content, request);
                default:
                    throw new MvxException($"No presentation for {viewType.Name}");
            }
        }

        public virtual Task<bool> Close(IMvxViewModel viewModel)
        {
            var attribute = GetPresentationAttribute(new MvxViewModelInstanceRequest(viewModel), GetViewType(viewModel.GetType()));
            if (attribute is MvxModalPresentationAttribute modal)
            {
                return CloseModal(viewModel, modal);
            }
            return FindAndCloseViewFromViewModel(viewModel, FormsApplication.MainPage, (MvxPagePresentationAttribute)attribute);
        }

        /// <summary>
        /// Only a pop hint does anything here, and every other hint is ignored but still reports
        /// true. The MvvmCross presenter instead passes each hint to the handler registered for its
        /// type.
        /// </summary>
        public virtual async Task<bool> ChangePresentation(MvxPresentationHint hint)
        {
            if (hint is MvxPopPresentationHint popHint)
            {
                var navigation = GetPageOfType<NavigationPage>()?.Navigation ?? FormsApplication.MainPage.Navigation;
                if (!await PopModalToViewModel(navigation, popHint))
                {
                    await PopToViewModel(navigation, popHint.ViewModelToPopTo, popHint.Animated);
                }
            }
            return true;
        }

        public virtual Page CreatePage(Type viewType, MvxViewModelRequest request, MvxBasePresentationAttribute attribute)
        {
            var page = (Page)Activator.CreateInstance(viewType);
            if (page is IMvxPage mvxPage)
            {
                // A request without an instance gets its view model straight from the container,
                // with no Prepare or Initialize called. MvvmCross loads it through its view model
                // loader, which runs that lifecycle.
                mvxPage.ViewModel = request is MvxViewModelInstanceRequest instanceRequest
                    ? instanceRequest.ViewModelInstance
                    : (IMvxViewModel)Mvx.IoCProvider.IoCConstruct(request.ViewModelType);
            }
            return page;
        }

        /// <summary>
        /// closePlatformViews and showPlatformViews are ignored in this stub. In MvvmCross they
        /// decide whether native platform views are closed and the platform host is shown before
        /// the page is built.
        /// </summary>
        protected virtual async Task<Page> CloseAndCreatePage(Type view, MvxViewModelRequest request, MvxPagePresentationAttribute attribute,
            bool closeModal = true, bool closePlatformViews = true, bool showPlatformViews = true)
        {
            if (closeModal)
            {
                await CloseAllModals();
            }
            return CreatePage(view, request, attribute);
        }

        protected virtual NavigationPage CreateNavigationPage(Page pageRoot) => new NavigationPage(pageRoot);

        public virtual async Task<bool> ShowContentPage(Type view, MvxContentPagePresentationAttribute attribute, MvxViewModelRequest request)
        {
            var page = await CloseAndCreatePage(view, request, attribute);
            await PushOrReplacePage(FormsApplication.MainPage, page, attribute);
            return true;
        }

        public virtual async Task<bool> ShowModal(Type view, MvxModalPresentationAttribute attribute, MvxViewModelRequest request)
        {
            var page = await CloseAndCreatePage(view, request, attribute, closeModal: false);
            if (FormsApplication.MainPage == null)
            {
                FormsApplication.MainPage = CreateNavigationPage(new ContentPage());
            }

            if (!attribute.WrapInNavigationPage)
            {
                await FormsApplication.MainPage.Navigation.PushModalAsync(page, attribute.Animated);
            }
            else if (GetModalPageOfType<NavigationPage>() is NavigationPage modalNavigation)
            {
                await PushOrReplacePage(modalNavigation, page, attribute);
            }
            else
            {
                await FormsApplication.MainPage.Navigation.PushModalAsync(CreateNavigationPage(page), attribute.Animated);
            }
            return true;
        }

        public virtual async Task<bool> CloseModal(IMvxViewModel viewModel, MvxModalPresentationAttribute attribute)
        {
            var last = FormsApplication.MainPage.Navigation.ModalStack.LastOrDefault();
            if (last is NavigationPage navigationPage && navigationPage.Navigation.NavigationStack.Count > 1)
            {
                await navigationPage.Navigation.PopAsync(attribute.Animated);
            }
            else
            {
                await FormsApplication.MainPage.Navigation.PopModalAsync(attribute.Animated);
            }
            return true;
        }

        public virtual async Task<bool> ShowNavigationPage(Type view, MvxNavigationPagePresentationAttribute attribute, MvxViewModelRequest request)
        {
            var page = await CloseAndCreatePage(view, request, attribute);
            await PushOrReplacePage(FormsApplication.MainPage, page, attribute);
            return true;
        }

        public virtual async Task<bool> ShowTabbedPage(Type view, MvxTabbedPagePresentationAttribute attribute, MvxViewModelRequest request)
        {
            var page = await CloseAndCreatePage(view, request, attribute);
            if (attribute.Position == TabbedPosition.Root)
            {
                if (!(page is TabbedPage))
                {
                    throw new MvxException("A root page should be of type TabbedPage");
                }
                await PushOrReplacePage(FormsApplication.MainPage, page, attribute);
                return true;
            }

            var tabHost = GetPageOfType<TabbedPage>();
            if (tabHost == null)
            {
                tabHost = new TabbedPage();
                await PushOrReplacePage(FormsApplication.MainPage, tabHost, attribute);
            }
            tabHost.Children.Add(attribute.WrapInNavigationPage ? CreateNavigationPage(page).Build(p => p.Title = page.Title) : page);
            return true;
        }

        public virtual async Task CloseAllModals(bool animate = false)
        {
            var navigation = FormsApplication.MainPage?.Navigation;
            while (navigation?.ModalStack.Any() ?? false)
            {
                await navigation.PopModalAsync(animate);
            }
        }

        /// <summary>Pushes the page on the innermost navigation page under rootPage, or makes it the root.</summary>
        public virtual async Task PushOrReplacePage(Page rootPage, Page page, MvxPagePresentationAttribute attribute)
        {
            rootPage ??= FormsApplication.MainPage;
            var navigationRootPage = GetPageOfType<NavigationPage>(rootPage);

            if (!attribute.WrapInNavigationPage)
            {
                ReplacePageRoot(rootPage, page, attribute);
            }
            else if (navigationRootPage?.CurrentPage is NavigationPage nested)
            {
                await PushOrReplacePage(nested, page, attribute);
            }
            else if (navigationRootPage == null || attribute.NoHistory)
            {
                ReplacePageRoot(rootPage, CreateNavigationPage(page), attribute);
            }
            else
            {
                await navigationRootPage.PushAsync(page, attribute.Animated);
            }
        }

        public virtual void ReplacePageRoot(Page existingPage, Page page, MvxPagePresentationAttribute attribute)
        {
            if (existingPage == null || existingPage == FormsApplication.MainPage)
            {
                FormsApplication.MainPage = page;
            }
            else if (existingPage.Parent is MultiPage<Page> multiPage)
            {
                multiPage.Children[multiPage.Children.IndexOf(existingPage)] = page;
            }
        }

        protected virtual async Task<bool> ClosePage(Page rootPage, Page page, MvxPagePresentationAttribute attribute)
        {
            var navigation = TopNavigationPage()?.Navigation;
            if (page != null)
            {
                navigation?.RemovePage(page);
            }
            else if (navigation != null)
            {
                await navigation.PopAsync(attribute.Animated);
            }
            return true;
        }

        protected virtual Task<bool> FindAndCloseViewFromViewModel(IMvxViewModel mvxViewModel, Page rootPage, MvxPagePresentationAttribute attribute)
        {
            var page = TopNavigationPage()?.Navigation?.NavigationStack?.OfType<IMvxPage>()
                .FirstOrDefault(p => p.ViewModel == mvxViewModel) as Page;
            return page == null ? Task.FromResult(false) : ClosePage(rootPage, page, attribute);
        }

        /// <summary>The innermost navigation page under rootPage (the main page by default), modals included.</summary>
        public virtual NavigationPage TopNavigationPage(Page rootPage = null)
        {
            rootPage ??= FormsApplication.MainPage;
            if (!(rootPage is NavigationPage navigationPage))
            {
                return null;
            }
            if (navigationPage.CurrentPage != null && TopNavigationPage(navigationPage.CurrentPage) is NavigationPage nested)
            {
                return nested;
            }
            var topModal = navigationPage.Navigation.ModalStack.LastOrDefault();
            if (topModal != null && topModal != navigationPage && TopNavigationPage(topModal) is NavigationPage modal)
            {
                return modal;
            }
            return navigationPage;
        }

        public virtual TPage GetModalPageOfType<TPage>(Page rootPage = null) where TPage : Page
        {
            rootPage ??= FormsApplication.MainPage;
            return rootPage?.Navigation.ModalStack.Select(p => GetPageOfType<TPage>(p)).FirstOrDefault(p => p != null);
        }

        /// <summary>The first page of type TPage in the tree under rootPage (the main page by default).</summary>
        public virtual TPage GetPageOfType<TPage>(Page rootPage = null) where TPage : Page
        {
            rootPage ??= FormsApplication.MainPage;
            switch (rootPage)
            {
                case TPage page:
                    return page;
                case NavigationPage navigationPage:
                    return GetPageOfType<TPage>(navigationPage.CurrentPage);
                case TabbedPage tabbedPage:
                    return tabbedPage.Children.Select(p => GetPageOfType<TPage>(p)).FirstOrDefault(p => p != null);
                default:
                    return null;
            }
        }

        protected virtual async Task<bool> PopModalToViewModel(INavigation navigation, MvxPopPresentationHint hint)
        {
            while (navigation.ModalStack.Any())
            {
                var modal = navigation.ModalStack.Last();
                if ((modal as IMvxPage)?.ViewModel?.GetType() == hint.ViewModelToPopTo)
                {
                    return true;
                }
                if (GetPageOfType<NavigationPage>(modal) is NavigationPage modalNavigation &&
                    await PopToViewModel(modalNavigation.Navigation, hint.ViewModelToPopTo, hint.Animated))
                {
                    return true;
                }
                await navigation.PopModalAsync(hint.Animated);
            }
            return false;
        }

        protected virtual async Task<bool> PopToViewModel(INavigation navigation, Type viewModelType, bool animate = false)
        {
            while (navigation.NavigationStack.Any())
            {
                if ((navigation.NavigationStack.Last() as IMvxPage)?.ViewModel?.GetType() == viewModelType)
                {
                    return true;
                }
                if (navigation.NavigationStack.Count == 1)
                {
                    break;
                }
                await navigation.PopAsync(animate);
            }
            return false;
        }

        /// <summary>The view model's own choice, else the view's attribute, else one that fits the view's kind.</summary>
        protected virtual MvxBasePresentationAttribute GetPresentationAttribute(MvxViewModelRequest request, Type viewType)
        {
            var attribute = ((request as MvxViewModelInstanceRequest)?.ViewModelInstance as IMvxOverridePresentationAttribute)?.PresentationAttribute(request)
                ?? viewType.GetCustomAttributes<MvxBasePresentationAttribute>(true).FirstOrDefault()
                ?? (typeof(TabbedPage).IsAssignableFrom(viewType) ? new MvxTabbedPagePresentationAttribute()
                    : typeof(NavigationPage).IsAssignableFrom(viewType) ? new MvxNavigationPagePresentationAttribute()
                    : (MvxBasePresentationAttribute)new MvxContentPagePresentationAttribute());
            attribute.ViewType = viewType;
            attribute.ViewModelType = request.ViewModelType;
            return attribute;
        }

        /// <summary>The page class whose generic view-model argument is the view model type.</summary>
        protected virtual Type GetViewType(Type viewModelType) => ViewTypes.GetOrAdd(viewModelType, vm =>
            AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(LoadableTypes)
                .FirstOrDefault(t => !t.IsAbstract && typeof(IMvxPage).IsAssignableFrom(t) && ViewModelTypeOf(t) == vm)
            ?? throw new MvxException($"No view for {vm.FullName}"));

        /// <summary>
        /// A view is matched only through an MvxContentPage&lt;T&gt; or MvxTabbedPage&lt;T&gt; base
        /// class, so pages of any other generic Mvx page type are never found. MvvmCross instead
        /// looks views up in the views container it fills at setup.
        /// </summary>
        private static Type ViewModelTypeOf(Type viewType)
        {
            for (var type = viewType; type != null; type = type.BaseType)
            {
                if (type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(MvxContentPage<>) || type.GetGenericTypeDefinition() == typeof(MvxTabbedPage<>)))
                {
                    return type.GetGenericArguments()[0];
                }
            }
            return null;
        }

        private static Type[] LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null).ToArray();
            }
        }
    }
}

namespace MvvmCross.Base
{
    public interface IMvxResourceLoader
    {
        bool ResourceExists(string resourcePath);
        string GetTextResource(string resourcePath);
    }
}
