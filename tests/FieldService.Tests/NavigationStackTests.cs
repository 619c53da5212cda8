/*
 * Each test starts signed in on the details of case 4711001, opened from the Calls tab. It then
 * checks the navigation stack after a call is opened by message and after a lost session.
 */
using ConsoleForms;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using ServiceApp.Core.Infrastructure.Exceptions;
using ServiceApp.Core.Infrastructure.Messages;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Pages;
using Xamarin.Forms;
using Xunit;

namespace FieldService.Tests
{
    /// <summary>The presenter trims the navigation stack as the shown view model's attributes say.</summary>
    public class NavigationStackTests : IDisposable
    {
        private readonly ExampleHost app = new ExampleHost();

        public NavigationStackTests()
        {
            app.StartOnServer("tester");
            ExampleHost.WaitFor("tabs:");
            ConsolePlatform.Execute("tab Calls");
            ExampleHost.WaitFor("Cutting head collision");
            Assert.StartsWith("== Case number 4711001 ==", ConsolePlatform.Execute("item Cutting head collision"));
        }

        public void Dispose() => app.Dispose();

        [Fact]
        public void CallDetailsOpenedFromAPushReplaceTheCallDetailsShownBefore()
        {
            // The call is opened through the messenger, as a push does, without any tap on the
            // screen.
            Mvx.IoCProvider.Resolve<IMvxMessenger>().Publish(new OpenCallMessage(this, "c0000000-0000-0000-0000-000000001002"));
            ExampleHost.WaitFor("== Case number 4711002 ==");

            // Back returns to Calls, not to case 4711001, so the new details took the place of the
            // old ones.
            Assert.StartsWith("== Calls ==", ConsolePlatform.Execute("back"));
        }

        [Fact]
        public void TheLoginPageShownWhenTheSessionIsLostIsTheOnlyPage()
        {
            // Handle is called on the main thread. It shows the Session timeout alert, and tapping
            // OK leads to the login page.
            Device.BeginInvokeOnMainThread(() => Mvx.IoCProvider.Resolve<IExceptionHandler>().Handle(new SessionInvalidException()));
            ExampleHost.WaitFor("Session timeout");
            ConsolePlatform.Execute("tap OK");
            ExampleHost.WaitFor("[Login]");

            var navigation = Assert.IsType<NavigationPage>(Application.Current.MainPage);
            // The login page is the only page on the stack and shows no back button.
            var login = Assert.IsType<LoginPage>(Assert.Single(navigation.Navigation.NavigationStack));
            Assert.False(NavigationPage.GetHasBackButton(login));
        }
    }
}
