using System.Threading.Tasks;
using ServiceApp.Core.Common;
using ServiceApp.Core.Interface;
using ServiceApp.Interface;
using ServiceApp.View;
using Xamarin.Forms;

namespace ServiceApp
{
    /// <summary>
    /// The Service Tool's application: registers the app's services, sets up the database and the
    /// start flags, and opens the login, EULA or home page as they answer.
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
            AppFactory.Register<IPlatformService>(new PortablePlatformService());
            AppFactory.Register<ILoggerService>(new LoggerService());
            AppFactory.Register<INavigationService>(new NavigationService());
            AppFactory.Register<IPopupService>(new PopupService());
            AppFactory.Register<IClipboardService>(new ClipboardService());
            var network = new NetworkService();
            AppFactory.Register<NetworkServiceBase>(network);

            switch (AppFactory.InitApp())
            {
                case PageName.Home:
                    MainPage = new Home();
                    break;
                case PageName.Eula:
                    MainPage = new NavigationPage(new Eula());
                    break;
                default:
                    MainPage = new NavigationPage(new LoginPage());
                    break;
            }
            network.RegisterConnectivityEvents();
        }

        /// <summary>
        /// The navigation of the page shown: Home's detail, or the main navigation page.
        /// </summary>
        public static INavigation Navigation
        {
            get
            {
                Page main = Current.MainPage;
                return main is MasterDetailPage home ? home.Detail.Navigation : main.Navigation;
            }
        }

        /// <summary>
        /// After the EULA is accepted: the home page becomes the root.
        /// </summary>
        public static Task SetRootPage() => SetToHomePage();

        public static Task SetToHomePage()
        {
            Current.MainPage = new Home();
            return Task.CompletedTask;
        }

        public static Task SetEulaPage()
        {
            Current.MainPage = new NavigationPage(new Eula());
            return Task.CompletedTask;
        }
    }
}
