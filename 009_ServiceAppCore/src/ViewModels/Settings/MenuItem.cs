/*
 * Pairs the display title of a settings menu entry with the command it runs; both are fixed at
 * construction.
 */
namespace ServiceApp.Core.ViewModels.Settings
{
    using MvvmCross.Commands;

    public class MenuItem
    {
        public string Title { get; }

        public IMvxCommand Command { get; }

        public MenuItem(string title, IMvxCommand command)
        {
            this.Title = title;
            this.Command = command;
        }
    }
}
