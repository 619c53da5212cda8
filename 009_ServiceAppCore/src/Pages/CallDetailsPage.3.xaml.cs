/*
 * Builds the call details page and supplies a template that shows each action log entry as a
 * bordered 50-by-50 icon tile, where tapping a tile runs the view model's open command with that
 * entry.
 */
using MvvmCross.Forms.Views;
using ServiceApp.Core.Models;
using ServiceApp.Core.ViewModels;
using Xamarin.Forms;
namespace ServiceApp.Core.Pages
{
    public partial class CallDetailsPage : MvxContentPage<CallDetailsViewModel>
    {
		public CallDetailsPage()
		{
			InitializeComponent();
		}

		internal DataTemplate CreateActionLogEntryTemplate()
		{
			return new DataTemplate(() =>
			{
				var tapGesture = new TapGestureRecognizer();
				// The command binds against the page rather than the item, because each tile's
				// binding context is the log entry itself.
				tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ViewModel.OpenActionLogEntryCommand", source: this));
				tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

				var icon = new Image
				{
					Margin = new Thickness(0d, 0d, 0d, 0d)
				};
				icon.SetBinding(Image.SourceProperty, new Binding(nameof(ActionLogEntry.IconName)));

				var frame = new Frame
				{
					BorderColor = GetResourceColor("BlackColor"),
					CornerRadius = 0f,
					HeightRequest = 50d,
					WidthRequest = 50d,
					Margin = new Thickness(2d, 2d, 2d, 2d),
					HasShadow = false,
					Content = icon
				};
				frame.GestureRecognizers.Add(tapGesture);
				return frame;
			});
		}

		private Color GetResourceColor(string key)
		{
			// A colour in the page's own resources takes precedence, and the application-wide
			// dictionary is the fallback.
			if (Resources != null && Resources.TryGetValue(key, out var value))
			{
				return (Color)value;
			}
			return (Color)Application.Current.Resources[key];
		}
    }
}
