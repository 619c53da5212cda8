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
            app.Backend.Routes["/servicecall/getcases"] = _ => (200,
                "[{\"callId\":\"call-a\",\"sisCaseId\":\"1001\",\"callState\":\"CallOpen\",\"creationDate\":\"2024-03-07T10:00:00\",\"description\":\"first\"}," +
                "{\"callId\":\"call-b\",\"sisCaseId\":\"1002\",\"callState\":\"CallOpen\",\"creationDate\":\"2024-03-08T10:00:00\",\"description\":\"second\"}]");
            app.Start("US");
            ExampleHost.WaitFor("tabs:");
            ConsolePlatform.Execute("tab Calls");
            Assert.StartsWith("== Case number 1001 ==", ConsolePlatform.Execute("item first"));
        }

        public void Dispose() => app.Dispose();

        [Fact]
        public void CallDetailsOpenedFromAPushReplaceTheCallDetailsShownBefore()
        {
            Mvx.IoCProvider.Resolve<IMvxMessenger>().Publish(new OpenCallMessage(this, "call-b"));
            ExampleHost.WaitFor("== Case number 1002 ==");

            Assert.StartsWith("== Calls ==", ConsolePlatform.Execute("back"));
        }

        [Fact]
        public void TheLoginPageShownWhenTheSessionIsLostIsTheOnlyPage()
        {
            Device.BeginInvokeOnMainThread(() => Mvx.IoCProvider.Resolve<IExceptionHandler>().Handle(new SessionInvalidException()));
            ExampleHost.WaitFor("Session timeout");
            ConsolePlatform.Execute("tap OK");
            ExampleHost.WaitFor("[Login]");

            var navigation = Assert.IsType<NavigationPage>(Application.Current.MainPage);
            var login = Assert.IsType<LoginPage>(Assert.Single(navigation.Navigation.NavigationStack));
            Assert.False(NavigationPage.GetHasBackButton(login));
        }
    }
}
