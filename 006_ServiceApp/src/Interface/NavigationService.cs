/*
 * Creates pages from PageName values, pushes them onto App.Navigation and trims that stack to
 * return to earlier pages. Pages without a model come from the first ShowPage overload, and
 * view-model pages come from the generic one. That overload casts the model with as, so a model of
 * the wrong type reaches the page as null. Stack lookups match a page by its runtime class name,
 * scanning from the top down and returning -1 when nothing matches. The removal methods use that
 * index to drop the pages in between before popping.
 */
using System;
using System.Threading.Tasks;
using ServiceApp.Core.Common;
using ServiceApp.Core.Interface;
using ServiceApp.View;
using ServiceApp.View.DiagSequence;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ServiceApp.Interface
{
    public class NavigationService : INavigationService
    {
        /// <summary>
        /// functionality reaches only the device connection, update progress and connection error
        /// pages. A name with no case here falls back to a new LoginPage.
        /// </summary>
        public async Task ShowPage(PageName pageName, DiagFunctionality functionality = DiagFunctionality.Diagnosis)
        {
            Page basePage = null;
            switch (pageName)
            {
                case PageName.LoginPage:
                    basePage = new LoginPage();
                    break;
                case PageName.DiagPage:
                    basePage = new DiagPage();
                    break;
                case PageName.DiagDeviceConnectionPage:
                    basePage = new DeviceConnectionPage(functionality);
                    break;
                case PageName.UpdateProgressPage:
                    basePage = new UpdateProgressPage(functionality);
                    break;
                case PageName.DeviceConnectionErrorPage:
                    basePage = new DeviceConnectionErrorPage(functionality);
                    break;
                case PageName.DiagHomePage:
                    basePage = new DiagHomePage();
                    break;
                case PageName.AdvancedFeaturesPage:
                    basePage = new AdvancedFeaturesPage();
                    break;
                default:
                    basePage = new LoginPage();
                    break;
            }
            await App.Navigation.PushAsync(basePage, true);
        }
        /// <summary>
        /// CommonBlankPage and JumbingTestPage ignore model. A name without a case here leaves
        /// basePage null when the push runs.
        /// </summary>
        public async Task ShowPage<T>(PageName pageName, T model)
        {
            Page basePage = null;
            switch (pageName)
            {
                case PageName.ReadErrorPage:
                    basePage = new ReadErrorPage(model as Core.Model.ReadErrorPageModel);
                    break;
                case PageName.DiagSequenceWelcomePage:
                    basePage = new DiagSequenceWelcomePage(model as Core.ViewModel.DiagSequence.WelcomePageViewModel);
                    break;
                case PageName.DiagSequenceResultPage:
                    basePage = new DiagSequenceResultPage(model as Core.ViewModel.DiagSequence.ResultPageViewModel);
                    break;
                case PageName.UserInstructionPage:
                    basePage = new UserInstructionPage(model as Core.ViewModel.DiagSequence.UserInstructionPageViewModel);
                    break;
                case PageName.UserConfirmationPage:
                    basePage = new UserConfirmationPage(model as Core.ViewModel.DiagSequence.UserConfirmationPageViewModel);
                    break;
                case PageName.PropertyDisplayPage:
                    basePage = new PropertyDisplayPage(model as Core.ViewModel.DiagSequence.PropertyDisplayPageViewModel);
                    break;
                case PageName.TestReport:
                    basePage = new TestReport(model as Core.ViewModel.DiagSequence.TestReportViewModel);
                    break;
                case PageName.InformationView:
                    basePage = new InformationView(model as ServiceApp.ViewModel.DiagSequence.InformationViewModel);
                    break;
                case PageName.CommonBlankPage:
                    basePage = new CommonBlankPage();
                    break;
                case PageName.ApplianceDataUpdatePage:
                    basePage = new ApplianceDataUpdatePage(model as Core.ViewModel.DiagSequence.ApplianceDataUpdatePageViewModel);
                    break;
                case PageName.JumbingTestPage:
                    basePage = new JumbingTestPage();
                    break;

            }
            await App.Navigation.PushAsync(basePage, true);
        }

        /// <summary>
        /// Repeatedly removes the page just below the top until two remain, then pops the top.
        /// Example: [A,B,C,D] loses C, then B, giving [A,D], and the pop leaves [A].
        /// </summary>
        public async Task CloseReportPage()
        {
            int count = App.Navigation.NavigationStack.Count;
            int i = 1;
            while (App.Navigation.NavigationStack.Count > 2)
            {

                App.Navigation.RemovePage(App.Navigation.NavigationStack[App.Navigation.NavigationStack.Count - 2]);

                var pointer = App.Navigation.NavigationStack[App.Navigation.NavigationStack.Count - 1];
                i++;
            }
            await App.Navigation.PopAsync();
        }
        public async Task RemoveCurrentPage()
        {
            await App.Navigation.PopAsync();
        }

        /// <summary>
        /// Removes the pages between the top and the topmost DiagHomePage, then pops the top.
        /// Example: [Login,DiagHome,X,Y,Z] has index 1 and count 4. X and Y are removed at 3 and 2,
        /// the loop stops at 1, and the pop leaves [Login,DiagHome]. When no DiagHomePage is found
        /// (-1), every page below the top is removed.
        /// </summary>
        public async Task RemovePageAndGotoDiagHome()
        {
            var index = GetDiagPageIndexInStack(nameof(DiagHomePage));
            int count = App.Navigation.NavigationStack.Count - 1;

            while (count-- > 0)
            {
                if (count == index)
                    break;
                // Removing from the top down leaves the indexes below count unchanged, so later
                // iterations still point at the intended pages.
                App.Navigation.RemovePage(App.Navigation.NavigationStack[count]);
            }
            // The pop is skipped when one or fewer pages remain.
            if (App.Navigation.NavigationStack.Count > 1)
            {
                await App.Navigation.PopAsync();
            }
        }

        public async Task SetRootPage()
        {
            await App.SetRootPage();
        }

        public async Task SetToHomePage()
        {
            await App.SetToHomePage();
        }

        /// <summary>
        /// The index &gt; 0 check means a missing page (-1) and the bottom page are never removed.
        /// </summary>
        public void RemoveDeviceConnectionPageFromHistory()
        {
            var index = GetDiagPageIndexInStack(nameof(DeviceConnectionPage));
            if (index > 0)
            {
                App.Navigation.RemovePage(App.Navigation.NavigationStack[index]);
            }
        }

        /// <summary>
        /// Scans from the top down, so the topmost page whose class name equals pagename wins.
        /// Returns -1 when none matches.
        /// </summary>
        private int GetDiagPageIndexInStack(string pagename)
        {
            var index = -1;
            int count = App.Navigation.NavigationStack.Count;
            while (count-- > 0)
            {
                if (App.Navigation.NavigationStack[count].GetType().Name == pagename)
                {
                    index = count;
                    break;
                }
            }
            return index;
        }

        /// <summary>
        /// Compares class names with the enum member's name, so a PageName is found only when a
        /// page class has exactly that name.
        /// </summary>
        private int GetPageIndexInStack(PageName pagename)
        {
            var index = -1;
            int count = App.Navigation.NavigationStack.Count;
            while (count-- > 0)
            {
                if (App.Navigation.NavigationStack[count].GetType().Name == pagename.ToString())
                {
                    index = count;
                    break;
                }
            }
            return index;
        }

        /// <summary>
        /// Same trimming as RemovePageAndGotoDiagHome, but looks for a page class named Home and
        /// pops only when more than two pages remain. Example: [Root,Home,X,Y] loses X, then Count
        /// 3 &gt; 2 pops Y, leaving [Root,Home].
        /// </summary>
        public async Task RemovePageAndGotoHome()
        {
            var index = GetDiagPageIndexInStack("Home");
            int count = App.Navigation.NavigationStack.Count - 1;

            while (count-- > 0)
            {
                if (count == index)
                    break;
                App.Navigation.RemovePage(App.Navigation.NavigationStack[count]);
            }
            if (App.Navigation.NavigationStack.Count > 2)
            {
                await App.Navigation.PopAsync();
            }

        }

        /// <summary>
        /// Like RemoveDeviceConnectionPageFromHistory, but the page is chosen by PageName. Index 0
        /// and -1 are left alone.
        /// </summary>
        public void RemovePageFromStack(PageName pagename)
        {
            var index = GetPageIndexInStack(pagename);
            if (index > 0)
            {
                App.Navigation.RemovePage(App.Navigation.NavigationStack[index]);
            }
        }

        public async Task SetEulaPage()
        {
            await App.SetEulaPage();
        }
    }
}
