/*
 * Declares page navigation: showing pages by PageName with an optional model or functionality,
 * removing pages from the history or stack, and resetting to root, home or EULA pages.
 */
using ServiceApp.Core.Common;
using System.Threading.Tasks;

namespace ServiceApp.Core.Interface
{
  public interface INavigationService
  {
    /// <summary>
    /// When functionality is omitted, DiagFunctionality.Diagnosis is passed.
    /// </summary>
    Task ShowPage(PageName pageName,DiagFunctionality functionality = DiagFunctionality.Diagnosis);

    Task ShowPage<T>(PageName pageName, T model);

    Task RemoveCurrentPage();

    Task RemovePageAndGotoDiagHome();

    Task RemovePageAndGotoHome();

    Task CloseReportPage();

    void RemoveDeviceConnectionPageFromHistory();

    Task SetRootPage();

    Task SetToHomePage();

    void RemovePageFromStack(PageName pagename);

    Task SetEulaPage();
  }
}
