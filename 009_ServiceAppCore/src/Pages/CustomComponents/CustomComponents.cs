using System;
using ServiceApp.Core.Resources;
using Xamarin.Forms;

namespace ServiceApp.Core.Pages.CustomComponents
{
    /// <summary>A multi-line entry that grows with its text.</summary>
    public class CustomEditor : Editor
    {
        public CustomEditor()
        {
            AutoSize = EditorAutoSizeOption.TextChanges;
        }
    }

    /// <summary>Shows its own page; a link the user follows opens outside the app.</summary>
    public class CustomWebView : WebView
    {
        public CustomWebView()
        {
            Navigating += (sender, args) =>
            {
                if (Uri.TryCreate(args.Url, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeMailto))
                {
                    args.Cancel = true;
                    _ = Xamarin.Essentials.Launcher.TryOpenAsync(uri);
                }
            };
        }
    }

    /// <summary>A toolbar item that IsVisible takes off its page's toolbar and puts back (after the
    /// page's current work: a binding may set IsVisible while the page goes through its toolbar).</summary>
    public class CustomToolbarItem : ToolbarItem
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(CustomToolbarItem), true,
            propertyChanged: (bindable, oldValue, newValue) => Device.BeginInvokeOnMainThread(((CustomToolbarItem)bindable).UpdateToolbar));

        private Page page;

        public bool IsVisible
        {
            get => (bool)GetValue(IsVisibleProperty);
            set => SetValue(IsVisibleProperty, value);
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            page ??= Parent as Page;
            UpdateToolbar();
        }

        private void UpdateToolbar()
        {
            if (page == null)
            {
                return;
            }
            if (IsVisible && !page.ToolbarItems.Contains(this))
            {
                page.ToolbarItems.Add(this);
            }
            else if (!IsVisible)
            {
                page.ToolbarItems.Remove(this);
            }
        }
    }

    /// <summary>A list whose rows are tapped, never left selected.</summary>
    public class CustomNoneSelectableListView : ListView
    {
        public CustomNoneSelectableListView() : base(ListViewCachingStrategy.RecycleElement)
        {
            ItemTapped += (sender, args) => SelectedItem = null;
        }
    }

    public delegate void FlashButtonClickedHandler(Button sender, EventArgs e);

    /// <summary>The hints over the camera picture of the code scanner, and its flashlight button.</summary>
    public class ScanPageOverlay : Grid
    {
        public ScanPageOverlay()
        {
            var flashButton = new Button { Text = AppResources.txt_qr_code_scanner_flash, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.End };
            flashButton.Clicked += (sender, args) => FlashButtonClicked?.Invoke(flashButton, args);
            Children.Add(new Label { Text = AppResources.txt_qr_code_scanner_top, HorizontalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.Start });
            Children.Add(new Label { Text = AppResources.txt_qr_code_scanner_bottom, HorizontalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.Center });
            Children.Add(flashButton);
        }

        public event FlashButtonClickedHandler FlashButtonClicked;
    }
}
