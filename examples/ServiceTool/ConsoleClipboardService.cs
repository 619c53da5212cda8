using System;
using ServiceApp.Core.Interface;

namespace ServiceApp.Example
{
    /// <summary>
    /// The platform's clipboard and toast on this machine, in place of the Android clipboard
    /// service: the copied text is kept here (the console has no clipboard of its own) and a toast
    /// is written to the console.
    /// </summary>
    public class ConsoleClipboardService : IClipboardService
    {
        public string Text { get; private set; }

        public void CopyToClipboard(string text)
        {
            Text = text;
        }

        public void ShowToastMessage(string text)
        {
            Console.Out.WriteLine("[toast] " + text);
        }
    }
}
