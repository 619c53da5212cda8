// The console platform's own rules the Forms apps rest on, with pages built in code: navigation with
// Appearing/Disappearing, an alert answered, a list row tapped, a popup over a page closed with back.
// One class, so the tests (sharing the one platform) run one after another.
using System;
using System.Collections.Generic;
using ConsoleForms;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

namespace ConsoleForms.Tests
{
    public class ConsolePlatformTests
    {
        private readonly List<string> log = new List<string>();

        private static void Start(Func<Page> mainPage)
        {
            ConsolePlatform.Init();
            Application app = Device.InvokeOnMainThreadAsync(() => new Application { MainPage = mainPage() }).Result;
            ConsolePlatform.Start(app);
        }

        private ContentPage Logged(string title, View content)
        {
            var page = new ContentPage { Title = title, Content = content };
            page.Appearing += (s, e) => log.Add(title + " appearing");
            page.Disappearing += (s, e) => log.Add(title + " disappearing");
            return page;
        }

        [Fact]
        public void PushAndBackSendAppearingAndDisappearing()
        {
            Start(() =>
            {
                var next = new Button { Text = "Next" };
                var first = Logged("First", next);
                next.Clicked += (s, e) => first.Navigation.PushAsync(Logged("Second", new Label { Text = "second page" }));
                return new NavigationPage(first);
            });
            Assert.Equal(new[] { "First appearing" }, log);

            Assert.StartsWith("== Second ==", ConsolePlatform.Execute("tap next"));
            Assert.StartsWith("== First ==", ConsolePlatform.Execute("back"));
            Assert.Equal(new[] { "First appearing", "First disappearing", "Second appearing", "Second disappearing", "First appearing" }, log);
        }

        [Fact]
        public void AlertIsAnsweredByTappingItsButton()
        {
            Label answer = null;
            Start(() =>
            {
                answer = new Label();
                var delete = new Button { Text = "Delete" };
                var page = new ContentPage { Title = "Home", Content = new StackLayout { Children = { delete, answer } } };
                delete.Clicked += async (s, e) => answer.Text = "answer " + await page.DisplayAlert("Delete?", "Really delete it?", "Yes", "No");
                return page;
            });

            string screen = ConsolePlatform.Execute("tap delete");
            Assert.Contains("-- alert: Delete? --", screen);
            Assert.Contains("[Yes] [No]", screen);
            Assert.DoesNotContain("alert", ConsolePlatform.Execute("tap yes"));
            Assert.Equal("answer True", answer.Text);
        }

        [Fact]
        public void ItemSelectsTheListRowAsATap()
        {
            ListView list = null;
            Start(() =>
            {
                list = new ListView { ItemsSource = new[] { "alpha", "beta" } };
                list.ItemTapped += (s, e) => log.Add("tapped " + e.Item);
                return new ContentPage { Title = "List", Content = list };
            });
            Assert.Contains("- beta", ConsolePlatform.Screen());

            ConsolePlatform.Execute("item bet");
            Assert.Equal("beta", list.SelectedItem);
            Assert.Equal(new[] { "tapped beta" }, log);
        }

        [Fact]
        public void PopupTakesTheInputAndBackClosesIt()
        {
            Start(() =>
            {
                var open = new Button { Text = "Open" };
                open.Clicked += (s, e) => PopupNavigation.Instance.PushAsync(new ClosingPopup { Content = new Label { Text = "Choose a region" } });
                return Logged("Home", open);
            });

            string screen = ConsolePlatform.Execute("tap open");
            Assert.Contains("-- popup --" + Environment.NewLine + "Choose a region", screen);
            Assert.StartsWith("(not found: open)", ConsolePlatform.Execute("tap open"));

            Assert.DoesNotContain("Choose a region", ConsolePlatform.Execute("back"));
            Assert.Empty(PopupNavigation.Instance.PopupStack);
            Assert.Equal(new[] { "Home appearing" }, log);
        }

        private class ClosingPopup : PopupPage
        {
            protected override bool OnBackButtonPressed() => false;
        }
    }
}
