// Stand-in for Acr.UserDialogs (no build for this platform here): the dialogs the field-service
// app shows, on the running Forms platform as the native dialogs would be: alert, confirm and action
// sheet are the current page's dialogs (DisplayAlert, DisplayActionSheet) and are answered there;
// a toast and the loading indicator are written to standard output.
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        Task AlertAsync(string message, string title = null, string okText = null);
        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, System.Threading.CancellationToken? cancelToken = null);
        IDisposable Confirm(ConfirmConfig config);
        Task<string> ActionSheetAsync(string title, string cancel, string destructive, System.Threading.CancellationToken? cancelToken = null, params string[] buttons);
        IDisposable Toast(string title, TimeSpan? dismissTimer = null);
        void ShowLoading(string title = null);
        void HideLoading();
    }

    public class ConfirmConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = "Ok";
        public string CancelText { get; set; } = "Cancel";
        public Action<bool> OnAction { get; set; }
    }

    public static class UserDialogs
    {
        /// <summary>The dialogs of the running app, shown on the Forms application's main page.</summary>
        public static IUserDialogs Instance { get; set; } = new FormsUserDialogs();
    }

    public class FormsUserDialogs : IUserDialogs
    {
        private static Page Page => Application.Current?.MainPage ?? throw new InvalidOperationException("No page to show a dialog on");

        public Task AlertAsync(string message, string title = null, string okText = null) =>
            Device.InvokeOnMainThreadAsync(() => Page.DisplayAlert(title, message, okText ?? "Ok"));

        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, System.Threading.CancellationToken? cancelToken = null) =>
            Device.InvokeOnMainThreadAsync(() => Page.DisplayAlert(title, message, okText ?? "Ok", cancelText ?? "Cancel"));

        public IDisposable Confirm(ConfirmConfig config)
        {
            ConfirmAsync(config.Message, config.Title, config.OkText, config.CancelText).ContinueWith(t => config.OnAction?.Invoke(t.Result), TaskContinuationOptions.OnlyOnRanToCompletion);
            return new Closer();
        }

        /// <summary>The chosen button; the cancel text when the sheet is closed without a choice.</summary>
        public async Task<string> ActionSheetAsync(string title, string cancel, string destructive, System.Threading.CancellationToken? cancelToken = null, params string[] buttons) =>
            await Device.InvokeOnMainThreadAsync(() => Page.DisplayActionSheet(title, cancel, destructive, buttons)) ?? cancel;

        public IDisposable Toast(string title, TimeSpan? dismissTimer = null)
        {
            Console.Out.WriteLine($"[toast] {title}");
            return new Closer();
        }

        public void ShowLoading(string title = null) => Console.Out.WriteLine($"[loading] {title}");

        public void HideLoading()
        {
        }

        private sealed class Closer : IDisposable
        {
            public void Dispose() { }
        }
    }
}
