/*
 * Customizes MvvmCross Forms page presentation for an app whose root can be a tabbed page holding
 * a navigation page per tab. A modal page opened while no modal is showing gets a title bar with a
 * close button. Content pages are pushed into the first page of the modal stack when a modal is
 * showing, otherwise into the main page, and tabbed pages either become the root or are appended
 * as tabs. Pushing and closing both resolve the selected tab's navigation stack through
 * FindNavigationPageInTabbedPageByAttribute, which reads the tab index from the RootPage view
 * model. That index must stay in step with the tab children. FormsApplication.MainPage is the
 * shared state every method starts from.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Exceptions;
using MvvmCross.Forms.Presenters;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Forms.Views;
using MvvmCross.Presenters.Attributes;
using MvvmCross.ViewModels;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Pages;
using Xamarin.Forms;
using TabbedPage = Xamarin.Forms.TabbedPage;

namespace ServiceApp.Core.Helper
{
    public class CustomFormsPagePresenter : MvxFormsPagePresenter
    {
        public CustomFormsPagePresenter(IMvxFormsViewPresenter platformPresenter) : base(platformPresenter)
        {
        }

        public override Page CreatePage(Type viewType, MvxViewModelRequest request, MvxBasePresentationAttribute attribute)
        {
            var page = base.CreatePage(viewType, request, attribute);

            // The modal stack is checked before this page is shown, so only a modal opened over no
            // other modal gets the custom bar. A modal stacked on top of another modal keeps the
            // default title view.
            if (attribute is MvxModalPresentationAttribute && !(FormsApplication.MainPage?.Navigation?.ModalStack?.Any() ?? false))
            {
                var closeButton = new ImageButton
                {
                    Source = "Cross",
                    BackgroundColor = Color.Transparent,
                    WidthRequest = 44,
                    HeightRequest = 44,
                    Aspect = Aspect.AspectFit,
                    Margin = 5,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                closeButton.Pressed += (sender, args) => closeButton.Opacity = 0.5;
                closeButton.Released += (sender, args) => closeButton.Opacity = 1;

                // If the page's view model implements IPageCancelCommand, the close button runs
                // its CancelCommand and lets the view model decide what closing does. Otherwise
                // the presenter closes the page's binding context directly, and the cast expects
                // that context to be an IMvxViewModel.
                if (page is MvxContentPage contentPage && contentPage.DataContext is IPageCancelCommand context)
                {
                    closeButton.Clicked += (sender, args) => context.CancelCommand.Execute();
                }
                else
                {
                    closeButton.Clicked += (sender, args) => Close((IMvxViewModel) page.BindingContext);
                }

                // This empty view fills the third 44-wide column, matching the close button column
                // on the left, so the star-sized title column sits in the middle of the bar.
                var leftContentItem = new ContentView();
                var titleLabel = new Label
                {
                    Text = page.Title, 
                    FontSize = 20, 
                    FontAttributes = FontAttributes.Bold, 
                    VerticalOptions = LayoutOptions.Center, 
                    VerticalTextAlignment = TextAlignment.Center
                };
                if (Device.RuntimePlatform == Device.iOS)
                {
                    titleLabel.HorizontalTextAlignment = TextAlignment.Center;
                    titleLabel.FontSize = 17;
                }

                var titleGrid = new Grid
                {
                    VerticalOptions = LayoutOptions.Center,
                    RowDefinitions =
                    {
                        new RowDefinition {Height = GridLength.Auto}
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition {Width = 44},
                        new ColumnDefinition {Width = GridLength.Star},
                        new ColumnDefinition {Width = 44}
                    }
                };
                titleGrid.Children.Add(closeButton, 0, 0);
                titleGrid.Children.Add(titleLabel, 1, 0);
                titleGrid.Children.Add(leftContentItem, 2, 0);
                
                // The grid becomes the page's title view, so it is shown only when the page sits
                // inside a NavigationPage.
                NavigationPage.SetTitleView(page, titleGrid);
            }

            return page;
        }

        public override async Task<bool> ShowContentPage(Type view, MvxContentPagePresentationAttribute attribute, MvxViewModelRequest request)
        {
            // Until a main page exists there is no stack to push onto, so the base presenter shows
            // the first page.
            if (FormsApplication.MainPage == null)
            {
                return await base.ShowContentPage(view, attribute, request);
            }

            // The modal state is read once, before the page is created. The same answer then
            // drives both the creation flag and the choice of container below.
            var modalPresented = FormsApplication.MainPage.Navigation.ModalStack.Any();
            var page = await CloseAndCreatePage(view, request, attribute, !modalPresented, true, true);

            var containerPage = FormsApplication.MainPage;
            if (modalPresented)
            {
                // With a modal showing, the target is the first entry of ModalStack, not MainPage.
                containerPage = FormsApplication.MainPage.Navigation.ModalStack.FirstOrDefault();
            }

            await PushOrReplacePage(containerPage, page, attribute);

            return true;
        }

        public override async Task PushOrReplacePage(Page rootPage, Page page, MvxPagePresentationAttribute attribute)
        {
            if (rootPage == null)
            {
                // A null root falls back to the main page, so callers may pass null.
                rootPage = FormsApplication.MainPage;
            }

            var navPage = GetPageOfType<NavigationPage>(rootPage);
            // When the attribute does not wrap in a navigation page, the lookup keeps navPage as
            // found. When it does wrap but the root holds no TabbedPage, navPage becomes null and
            // the base presenter handles the push instead.
            navPage = FindNavigationPageInTabbedPageByAttribute(navPage, rootPage, attribute);

            if (navPage == null)
            {
                await base.PushOrReplacePage(rootPage, page, attribute);
                return;
            }

            // If the selected tab's current page is itself a NavigationPage, the call recurses
            // into it, so the page lands in the innermost navigation stack.
            if (attribute.WrapInNavigationPage && navPage.CurrentPage is NavigationPage currentNavigationPage)
            {
                await PushOrReplacePage(currentNavigationPage, page, attribute);
                return;
            }

            if (attribute.WrapInNavigationPage)
            {
                // NoHistory replaces the root with a new navigation page containing only this
                // page, which drops the old stack. Without NoHistory the page is pushed onto the
                // found stack, animated as the attribute says.
                if (attribute.NoHistory)
                {
                    var navigationPage = CreateNavigationPage(page);
                    ReplacePageRoot(rootPage, navigationPage, attribute);
                }
                else
                {
                    await navPage.PushAsync(page, attribute.Animated);
                }
            }
            else
            {
                // Without wrapping, the page itself replaces the root.
                ReplacePageRoot(rootPage, page, attribute);
            }
        }

        public override async Task<bool> ShowTabbedPage(Type view, MvxTabbedPagePresentationAttribute attribute, MvxViewModelRequest request)
        {
            // Unlike ShowContentPage, all three creation flags are always true here.
            var page = await CloseAndCreatePage(view, request, attribute, true, true, true);

            if (attribute.Position == TabbedPosition.Root)
            {
                // A Root-positioned tabbed page goes to the main page. Any other page type with
                // Root position is rejected with an MvxException.
                if (page is TabbedPage)
                {
                    await PushOrReplacePage(FormsApplication.MainPage, page, attribute);
                }
                else
                {
                    throw new MvxException("A root page should be of type TabbedPage");
                }
            }
            else
            {
                var tabHost = GetPageOfType<TabbedPage>();
                // If no tabbed host exists, an empty TabbedPage is shown first and this page then
                // becomes its first tab.
                if (tabHost == null)
                {
                    Trace.WriteLine("Current root is not a TabbedPage show your own first to use custom Host. Assuming we need to create one.");
                    tabHost = new TabbedPage();
                    await PushOrReplacePage(FormsApplication.MainPage, tabHost, attribute);
                }

                if (attribute.WrapInNavigationPage)
                {
                    // currentPage holds the unwrapped page, so the lambda reads its title and icon
                    // even though page is reassigned to the wrapper in the same statement. Copying
                    // them to the wrapper lets the tab bar show them.
                    var currentPage = page;
                    page = CreateNavigationPage(page).Build(tp =>
                    {
                        tp.Title = currentPage.Title;
                        tp.IconImageSource = currentPage.IconImageSource;
                    });
                }

                tabHost.Children.Add(page);
            }

            return true;
        }

        protected override async Task<bool> ClosePage(Page rootPage, Page page, MvxPagePresentationAttribute attribute)
        {
            // By default the top navigation page is used. The selected tab's navigation page takes
            // over only when the page being closed is its current page.
            var topNavigationPage = TopNavigationPage();
            var tabNavigationPage = FindNavigationPageInTabbedPageByAttribute(null, rootPage, attribute);
            if (tabNavigationPage != null && tabNavigationPage.CurrentPage == page)
            {
                topNavigationPage = tabNavigationPage;
            }

            var navigation = topNavigationPage?.Navigation;

            // A given page is removed from wherever it sits in the stack, while a null page pops
            // the top page. The method returns true in every case, even when no navigation was
            // found and nothing happened.
            if (page != null)
            {
                navigation?.RemovePage(page);
            }
            else
            {
                if (navigation != null)
                {
                    await navigation.PopAsync(attribute.Animated);
                }
            }
            
            return true;
        }

        protected override Task<bool> FindAndCloseViewFromViewModel(IMvxViewModel mvxViewModel, Page rootPage, MvxPagePresentationAttribute attribute)
        {
            // The top navigation stack is searched for the page whose view model is the one to
            // close. The as cast gives null if the match is not a Page.
            var page = TopNavigationPage()?.Navigation?.NavigationStack?.OfType<IMvxPage>()
                .FirstOrDefault(x => x.ViewModel == mvxViewModel) as Page;

            if (page == null)
            {
                var navPage = FindNavigationPageInTabbedPageByAttribute(null, rootPage, attribute);
                // This fallback only checks the selected tab's current page, and it expects that
                // page to implement IMvxPage.
                if (navPage != null && ((IMvxPage)navPage.CurrentPage).ViewModel == mvxViewModel)
                {
                    page = navPage.CurrentPage;
                }
            }

            if (page != null)
            {
                return ClosePage(rootPage, page, attribute);
            }

            // False means no page was found for the view model, so nothing was closed.
            return Task.FromResult(false);
        }

        /// <summary>
        ///     Finds the navigation page of the currently selected tab
        /// </summary>
        private NavigationPage FindNavigationPageInTabbedPageByAttribute(
            NavigationPage navPage,
            Page rootPage,
            MvxPagePresentationAttribute attribute)
        {
            // The caller's navPage is returned unchanged when the attribute does not wrap, or when
            // the tabbed page found is not a RootPage. A root with no TabbedPage at all gives
            // null.
            if (!attribute.WrapInNavigationPage)
            {
                return navPage;
            }

            var tabbedPage = FindTabbedPage(rootPage);
            if (tabbedPage == null)
            {
                return null;
            }

            if (!(tabbedPage is RootPage rootTabbedPage))
            {
                return navPage;
            }

            // The tab comes from the view model's Index, not from the TabbedPage selection. An
            // index past the last child gives null, and a child that is not a NavigationPage makes
            // the cast throw.
            var selectedTabIndex = rootTabbedPage.ViewModel.Index;
            return (NavigationPage)tabbedPage.Children.ElementAtOrDefault(selectedTabIndex);
        }

        private TabbedPage FindTabbedPage(Page page)
        {
            // The search descends through nested navigation pages via their current page. Any
            // other page type ends it with null.
            switch (page)
            {
                case TabbedPage tabbedPage:
                    return tabbedPage;
                case NavigationPage navigationPage:
                    return FindTabbedPage(navigationPage.CurrentPage);
                default:
                    return null;
            }
        }
    }
}
