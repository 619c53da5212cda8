// Stand-in for Rg.Plugins.Popup (not served): popup pages kept on a stack above the app's pages.
// A pushed popup appears and a popped one disappears, as the plugin's renderer makes them; a popup
// popped with animation stays on the stack while its disappearing animation runs, and removing it
// again meanwhile waits for that removal, as in the plugin; the host platform shows the top of the
// stack over the current page.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Interfaces;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Interfaces
{
    public interface IPopupAnimation
    {
    }

    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }
        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
        Task PopAllAsync(bool animate = true);
        Task RemovePageAsync(PopupPage page, bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public IPopupAnimation Animation { get; set; }

        public bool CloseWhenBackgroundIsClicked { get; set; } = true;

        /// <summary>
        /// A tap outside the popup: true closes it.
        /// </summary>
        protected virtual bool OnBackgroundClicked()
        {
            return CloseWhenBackgroundIsClicked;
        }
    }
}

namespace Rg.Plugins.Popup.Animations
{
    public enum MoveAnimationOptions
    {
        Center,
        Left,
        Right,
        Top,
        Bottom
    }

    public class ScaleAnimation : IPopupAnimation
    {
        public MoveAnimationOptions PositionIn { get; set; }
        public MoveAnimationOptions PositionOut { get; set; }
        public double ScaleIn { get; set; }
        public double ScaleOut { get; set; }
        public uint DurationIn { get; set; }
        public uint DurationOut { get; set; }
        public Easing EasingIn { get; set; }
        public Easing EasingOut { get; set; }
        public bool HasBackgroundAnimation { get; set; }
    }
}

namespace Rg.Plugins.Popup.Services
{
    public class PopupNavigation : IPopupNavigation
    {
        /// <summary>
        /// How long the disappearing animation of a popup lasts.
        /// </summary>
        private const int DisappearingAnimationMs = 200;

        private readonly List<PopupPage> stack = new List<PopupPage>();
        private readonly Dictionary<PopupPage, Task> disappearing = new Dictionary<PopupPage, Task>();

        public static IPopupNavigation Instance { get; } = new PopupNavigation();

        /// <summary>
        /// Raised after the stack changed, for the host platform to show it.
        /// </summary>
        public static event EventHandler StackChanged;

        public IReadOnlyList<PopupPage> PopupStack
        {
            get { lock (stack) { return stack.ToList(); } }
        }

        /// <summary>
        /// Whether a popup is still running its disappearing animation, for the host platform to
        /// wait for.
        /// </summary>
        public static bool IsDismissing
        {
            get
            {
                var navigation = (PopupNavigation)Instance;
                lock (navigation.stack) { return navigation.disappearing.Count > 0; }
            }
        }

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            lock (stack)
            {
                stack.Add(page);
            }
            page.Parent = Application.Current.MainPage;
            page.SendAppearing();
            StackChanged?.Invoke(this, EventArgs.Empty);
            return Task.CompletedTask;
        }

        public Task PopAsync(bool animate = true)
        {
            PopupPage page;
            lock (stack)
            {
                if (stack.Count == 0)
                {
                    throw new InvalidOperationException("No Page in PopupStack");
                }
                page = stack[stack.Count - 1];
            }
            return RemovePageAsync(page, animate);
        }

        public async Task PopAllAsync(bool animate = true)
        {
            foreach (PopupPage page in PopupStack.Reverse())
            {
                await RemovePageAsync(page, animate);
            }
        }

        public async Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            Task animation;
            lock (stack)
            {
                if (!stack.Contains(page))
                {
                    return;
                }
                if (!disappearing.TryGetValue(page, out animation))
                {
                    animation = animate ? Task.Delay(DisappearingAnimationMs) : Task.CompletedTask;
                    disappearing[page] = animation;
                }
            }
            await animation;
            lock (stack)
            {
                disappearing.Remove(page);
                if (!stack.Remove(page))
                {
                    return;
                }
            }
            page.SendDisappearing();
            StackChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtension
    {
        public static Task PushPopupAsync(this INavigation sender, PopupPage page, bool animate = true)
        {
            return Services.PopupNavigation.Instance.PushAsync(page, animate);
        }

        public static Task PopPopupAsync(this INavigation sender, bool animate = true)
        {
            return Services.PopupNavigation.Instance.PopAsync(animate);
        }
    }
}
