// Stand-in for Acr.UserDialogs (no build for this platform here): the dialogs the field-service
// app shows (alert, confirm, action sheet, toast, loading), asked on a text console: the dialog is
// written out and the answer read as a line (y/n for a confirm, the option's number for an action
// sheet). When the input has ended, a confirm is answered no and an action sheet cancelled.
using System;
using System.IO;
using System.Threading.Tasks;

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
        /// <summary>The dialogs of the running app; by default asked on the process's console.</summary>
        public static IUserDialogs Instance { get; set; } = new ConsoleUserDialogs(Console.In, Console.Out);
    }

    public class ConsoleUserDialogs : IUserDialogs
    {
        private readonly TextReader input;
        private readonly TextWriter output;
        private readonly object gate = new object();

        public ConsoleUserDialogs(TextReader input, TextWriter output)
        {
            this.input = input;
            this.output = output;
        }

        public Task AlertAsync(string message, string title = null, string okText = null)
        {
            Write($"[alert] {title}: {message} [{okText ?? "Ok"}]");
            return Task.CompletedTask;
        }

        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, System.Threading.CancellationToken? cancelToken = null) =>
            Task.Run(() => Ask($"[confirm] {title}: {message} (y = {okText ?? "Ok"}, n = {cancelText ?? "Cancel"})")?.Trim().ToLowerInvariant() == "y");

        public IDisposable Confirm(ConfirmConfig config)
        {
            ConfirmAsync(config.Message, config.Title, config.OkText, config.CancelText).ContinueWith(t => config.OnAction?.Invoke(t.Result));
            return new Closer();
        }

        public Task<string> ActionSheetAsync(string title, string cancel, string destructive, System.Threading.CancellationToken? cancelToken = null, params string[] buttons) =>
            Task.Run(() =>
            {
                var options = new System.Collections.Generic.List<string>();
                if (destructive != null) options.Add(destructive);
                options.AddRange(buttons);
                var text = $"[choose] {title}";
                for (var i = 0; i < options.Count; i++)
                {
                    text += $"{Environment.NewLine}  {i + 1}. {options[i]}";
                }
                text += $"{Environment.NewLine}  0. {cancel}";
                return int.TryParse(Ask(text), out var n) && n >= 1 && n <= options.Count ? options[n - 1] : cancel;
            });

        public IDisposable Toast(string title, TimeSpan? dismissTimer = null)
        {
            Write($"[toast] {title}");
            return new Closer();
        }

        public void ShowLoading(string title = null) => Write($"[loading] {title}");

        public void HideLoading() => Write("[loading done]");

        private void Write(string text)
        {
            lock (gate)
            {
                output.WriteLine(text);
            }
        }

        private string Ask(string text)
        {
            lock (gate)
            {
                output.WriteLine(text);
                return input.ReadLine();
            }
        }

        private sealed class Closer : IDisposable
        {
            public void Dispose() { }
        }
    }
}
