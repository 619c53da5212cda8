/*
 * Implements the shared clipboard interface on Android. It copies text into the system clipboard
 * as a plain-text clip and shows a long toast near the top of the screen. Both methods use the
 * application context and catch any exception, logging it through the resolved logger instead of
 * throwing to the caller.
 */
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using ServiceApp.Core.Common;
using ServiceApp.Core.Interface;
using System;

namespace ServiceApp.Droid.Interface
{
    public class ClipboardService : IClipboardService
    {
        /// <summary>
        /// Copys to clipboard.
        /// </summary>
        /// <param name="text">The text.</param>
        public void CopyToClipboard(string text)
        {
            try
            {
                ClipboardManager clipboardManager = (ClipboardManager)Application.Context.GetSystemService(Context.ClipboardService);
                // The first argument is the clip's descriptive label, and the text is stored as
                // plain text.
                ClipData clipData = ClipData.NewPlainText("Android Clipboard", text);
                clipboardManager.PrimaryClip = clipData;
            }
            catch (Exception ex)
            {
                // Clipboard errors are logged with the exception text appended, and the caller
                // gets no signal of failure.
                AppFactory.Resolve<ILoggerService>().LogError("ClipboardService  CopyToClipboard():" + ex, null);
            }
        }

        /// <summary>
        /// Shows the toast message.
        /// </summary>
        /// <param name="message">The message.</param>
        public void ShowToastMessage(string message)
        {
            try
            {
                var position = GravityFlags.Top;
                Toast toast = Toast.MakeText(Application.Context, message, ToastLength.Long);
                // The offsets are in pixels from the top gravity position: 100 horizontally and
                // 200 down.
                toast.SetGravity(position, 100, 200);
                toast.Show();
            }
            catch (Exception ex)
            {
                AppFactory.Resolve<ILoggerService>().LogError("ClipboardService  ShowToastMessage():" + ex, null);
            }
        }
    }
}
