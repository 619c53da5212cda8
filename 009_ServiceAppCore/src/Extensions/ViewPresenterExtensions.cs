/*
 * Extension helpers that trim the Xamarin.Forms navigation stack behind the current page.
 * ClearNavigationStack keeps only the top page of the main page's stack. RemoveFromNavigationStack
 * removes pages whose view model matches attribute-supplied types, using the selected tab's stack
 * when the main page is a RootPage. Both hide the back button when one page remains.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross.Forms.Presenters;
using ServiceApp.Core.Models.Attributes;
using ServiceApp.Core.Pages;
using ServiceApp.Core.ViewModels;
using Xamarin.Forms;
using Page = Xamarin.Forms.Page;
using NavigationPage = Xamarin.Forms.NavigationPage;

namespace ServiceApp.Core.Extensions
{
    public static class ViewPresenterExtensions
    {
        public static void ClearNavigationStack(this IMvxFormsViewPresenter presenter)
        {
            var navigation = presenter.FormsApplication.MainPage.Navigation;
            var navigationStack = navigation.NavigationStack.ToList();
            // Keeps the last entry, the visible page; with a stack of 3 the first 2 are removed,
            // and with 1 nothing is removed.
            var pagesToRemove = navigationStack.Take(navigationStack.Count - 1);
            foreach (var formsPage in pagesToRemove)
            {
                navigation.RemovePage(formsPage);
            }

            if (navigation.NavigationStack.Count == 1)
            {
                NavigationPage.SetHasBackButton(navigation.NavigationStack[0], false);
            }
        }

        public static void RemoveFromNavigationStack(this IMvxFormsViewPresenter presenter, ICollection<RemoveFromNavigationStackAttribute> attributes)
        {
            var navigation = presenter.FormsApplication.MainPage.Navigation;
            // For a RootPage, the child tab at its view model's Index supplies the navigation
            // stack instead of the main page's own.
            if(presenter.FormsApplication.MainPage is RootPage rootPage)
            {
                var selectedPageIndex = rootPage.ViewModel.Index;
                navigation = rootPage.Children[selectedPageIndex].Navigation;
            }

            var navigationStack = navigation.NavigationStack.ToList();

            // Needs the current page plus at least one page behind it; shorter stacks go straight
            // to the back-button check.
            if (navigationStack.Count >= 2)
            {
                var attributesWithOnlyWhenLast = attributes.Where(a => a.OnlyWhenLast);
                var attributesWithAlways = attributes.Where(a => !a.OnlyWhenLast);

                // The page directly below the current one, for example index 1 of a 3-page stack.
                var pageLast = navigationStack[navigationStack.Count - 2];

                // OnlyWhenLast attributes test only that one page, and the break removes it at
                // most once even when several attributes match.
                foreach (var attributeOnlyWhenLast in attributesWithOnlyWhenLast)
                {
                    if (PageHasViewModelOfType(pageLast, attributeOnlyWhenLast.ViewModelType))
                    {
                        navigation.RemovePage(pageLast);
                        break;
                    }
                }

                // The remaining attributes check every page except the current one for a matching
                // view model.
                foreach (var attributeAlways in attributesWithAlways)
                {
                    // The snapshot is taken before any removals, so a page already removed is
                    // skipped here.
                    foreach (var formsPage in navigationStack.Take(navigationStack.Count - 1))
                    {
                        if (navigation.NavigationStack.Contains(formsPage) && PageHasViewModelOfType(formsPage, attributeAlways.ViewModelType))
                        {
                            navigation.RemovePage(formsPage);
                        }
                    }
                }
            }

            if (navigation.NavigationStack.Count == 1)
            {
                NavigationPage.SetHasBackButton(navigation.NavigationStack[0], false);
            }
        }
        
        private static bool PageHasViewModelOfType(Page page, Type vmType)
        {
            // True only for an MvxContentPage whose view model's runtime type is assignable from
            // vmType, meaning vmType is that type or derives from it.
            return page is MvvmCross.Forms.Views.MvxContentPage contentPage && contentPage.ViewModel.GetType().IsAssignableFrom(vmType);
        }
    }
}
