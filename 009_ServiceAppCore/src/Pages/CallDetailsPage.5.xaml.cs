/*
 * Builds in code the row shown for one action log entry: a StackLayout wrapping a four-row,
 * three-column Grid whose views bind to properties of the entry. Tapping the row runs the page
 * view model's OpenActionLogEntryCommand with the entry as its parameter. Styles and the date
 * converter are resolved by key through FindResource, which searches the elements in parentValues
 * before the application's resources.
 */
using System.Linq;
using MvvmCross.Forms.Views;
using ServiceApp.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ServiceApp.Core.Pages
{
    public partial class CallDetailsPage : MvxContentPage<CallDetailsViewModel>
    {
        private sealed partial class ActionLogEntryTemplate
        {
            internal object LoadDataTemplate()
            {
                var layout = new StackLayout();
                // Each created row gets its own name scope, so names registered inside one item
                // stay separate from those of other items.
                NameScope.SetNameScope(layout, new NameScope());

                var grid = new Grid
                {
                    RowSpacing = 1D,
                    Margin = new Thickness(0D, 10D)
                };
                // Four auto-height rows hold, in order, the heading, the creation date, the
                // display name and the description.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // Columns are a fixed 60-unit icon column, a star column for the text, and a fixed
                // 45-unit column for the navigation image.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(45) });

                var tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("ViewModel.OpenActionLogEntryCommand", source: parentValues.OfType<CallDetailsPage>().FirstOrDefault()));
                // The path "." passes the whole entry object as the command parameter.
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                grid.GestureRecognizers.Add(tapGestureRecognizer);

                var iconImage = new Image { Margin = new Thickness(5D, 0D, 15D, 0D) };
                Grid.SetRow(iconImage, 0);
                Grid.SetColumn(iconImage, 0);
                // Spanning three rows centres the icon beside the heading, date and name, while
                // the description row runs below it.
                Grid.SetRowSpan(iconImage, 3);
                iconImage.SetBinding(Image.SourceProperty, "IconName");
                grid.Children.Add(iconImage);

                var headingLabel = new Label();
                Grid.SetRow(headingLabel, 0);
                Grid.SetColumn(headingLabel, 1);
                headingLabel.SetBinding(Label.TextProperty, "Heading");
                headingLabel.Style = (Style)FindResource("BoldLabel");
                grid.Children.Add(headingLabel);

                var creationDateLabel = new Label();
                Grid.SetRow(creationDateLabel, 1);
                Grid.SetColumn(creationDateLabel, 1);
                creationDateLabel.SetBinding(Label.TextProperty,
                    new Binding("CreationDate", converter: (IValueConverter)FindResource("DateTimeToLocalTimeConverter"), stringFormat: "{0:g}"));
                creationDateLabel.Style = (Style)FindResource("HintLabel");
                grid.Children.Add(creationDateLabel);

                var displayNameLabel = new Label();
                Grid.SetRow(displayNameLabel, 2);
                Grid.SetColumn(displayNameLabel, 1);
                displayNameLabel.SetBinding(Label.TextProperty, "DisplayName");
                displayNameLabel.Style = (Style)FindResource("HintLabel");
                grid.Children.Add(displayNameLabel);

                var descriptionLabel = new Label();
                Grid.SetRow(descriptionLabel, 3);
                Grid.SetColumn(descriptionLabel, 1);
                descriptionLabel.SetBinding(Label.TextProperty, "EnhancedDescription");
                descriptionLabel.Style = (Style)FindResource("HideLabelWithoutValue");
                grid.Children.Add(descriptionLabel);

                var navigationImage = new Image();
                Grid.SetRow(navigationImage, 0);
                Grid.SetColumn(navigationImage, 2);
                Grid.SetRowSpan(navigationImage, 3);
                // The navigation image is visible only while the entry's HasDetails value is true.
                navigationImage.SetBinding(VisualElement.IsVisibleProperty, "HasDetails");
                navigationImage.SetBinding(Image.SourceProperty, "IconNameNavigation");
                navigationImage.Margin = new Thickness(5D, 0D, 15D, 0D);
                grid.Children.Add(navigationImage);

                layout.Children.Add(grid);
                return layout;
            }

            private object FindResource(string key)
            {
                // The first element whose Resources contain the key wins, so a dictionary met
                // earlier in parentValues overrides later ones, and elements with null Resources
                // are skipped.
                foreach (var element in parentValues.OfType<VisualElement>())
                {
                    if (element.Resources != null && element.Resources.TryGetValue(key, out var value))
                        return value;
                }
                // The application's dictionary is used only when no element in parentValues holds
                // the key.
                return Application.Current.Resources[key];
            }
        }
    }
}
