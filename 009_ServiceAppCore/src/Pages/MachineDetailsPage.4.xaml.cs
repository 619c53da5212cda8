/*
 * Builds, in code, the view for one logbook entry: a divider above a grid with an event icon, two
 * title lines, a date-and-name line, a description and an attachments section. Styles, converters
 * and the attachment item template are fetched by key through FindResource while the tree is
 * built, so each key must already be resolvable when LoadDataTemplate runs. FindResource searches
 * parentValues in order, then the application's resources, and throws if none holds the key. Every
 * binding uses a relative path, so values come from whatever binding context the entry view
 * receives.
 */
using System.Collections.Generic;
using MvvmCross.Forms.Views;
using ServiceApp.Core.Resources;
using ServiceApp.Core.ViewModels;
using Xamarin.Forms;

namespace ServiceApp.Core.Pages
{
    public partial class MachineDetailsPage : MvxContentPage<MachineDetailsViewModel>
    {
        private sealed partial class LogbookTemplate
        {
            /// <summary>
            /// Each call builds a new, independent view tree and returns its root StackLayout. If
            /// any resource key is missing, the KeyNotFoundException from FindResource ends
            /// construction and nothing is returned.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var root = new StackLayout();

                var divider = new BoxView
                {
                    Style = (Style)FindResource("Divider")
                };
                root.Children.Add(divider);

                // The five Auto rows each size to their content. The first column is fixed at 60
                // units for the icon, and the star column takes the rest of the width.
                var grid = new Grid
                {
                    RowSpacing = 1,
                    Margin = new Thickness(0, 0),
                    RowDefinitions =
                    {
                        new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") },
                        new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") },
                        new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") },
                        new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") },
                        new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") },
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("60") },
                        new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") }
                    }
                };

                var eventImage = new Image
                {
                    Margin = new Thickness(5, 0, 15, 0),
                };
                // The image stays in the default column 0 and spans rows 0 to 2, so the icon sits
                // beside the three text lines. Its margin keeps 15 units of space between the icon
                // and the text.
                Grid.SetRow(eventImage, 0);
                Grid.SetRowSpan(eventImage, 3);
                // The same EventType value feeds both the icon and the bold title through two
                // different converters. Changing one converter key leaves the other unaffected.
                eventImage.SetBinding(Image.SourceProperty, new Binding("EventType", converter: (IValueConverter)FindResource("EventTypeToImageNameConverter")));
                grid.Children.Add(eventImage);

                var eventTitleLabel = new Label
                {
                    Style = (Style)FindResource("BoldLabel"),
                };
                Grid.SetRow(eventTitleLabel, 0);
                Grid.SetColumn(eventTitleLabel, 1);
                eventTitleLabel.SetBinding(Label.TextProperty, new Binding("EventType", converter: (IValueConverter)FindResource("EventTypeToTitleConverter")));
                grid.Children.Add(eventTitleLabel);

                var titleLabel = new Label
                {
                    Style = (Style)FindResource("HintLabel"),
                };
                Grid.SetRow(titleLabel, 1);
                Grid.SetColumn(titleLabel, 1);
                titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
                grid.Children.Add(titleLabel);

                var dateAndNameLabel = new Label();
                Grid.SetRow(dateAndNameLabel, 2);
                Grid.SetColumn(dateAndNameLabel, 1);
                dateAndNameLabel.SetBinding(Label.TextProperty, new Binding("DateAndName"));
                grid.Children.Add(dateAndNameLabel);

                var descriptionLabel = new Label();
                Grid.SetRow(descriptionLabel, 3);
                Grid.SetColumn(descriptionLabel, 0);
                // Spanning both columns lets the description use the full width, including the
                // space under the icon column.
                Grid.SetColumnSpan(descriptionLabel, 2);
                descriptionLabel.SetBinding(Label.TextProperty, new Binding("Description"));
                grid.Children.Add(descriptionLabel);

                var attachmentsLayout = new StackLayout();
                Grid.SetRow(attachmentsLayout, 4);
                Grid.SetColumn(attachmentsLayout, 0);
                Grid.SetColumnSpan(attachmentsLayout, 2);
                // Binding IsVisible on the outer StackLayout hides the heading and the attachment
                // list together when HasAttachments is false.
                attachmentsLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasAttachments"));

                var attachmentsLabel = new Label
                {
                    TextTransform = TextTransform.Uppercase,
                    Margin = new Thickness(0, 10),
                    Text = AppResources.label_logbook_attachments,
                    Style = (Style)FindResource("BoldLabel"),
                };
                attachmentsLayout.Children.Add(attachmentsLabel);

                // With wrapping on and start alignment, attachment items flow left to right and
                // continue on new lines instead of overflowing.
                var attachmentsFlex = new FlexLayout
                {
                    Wrap = FlexWrap.Wrap,
                    AlignItems = FlexAlignItems.Start,
                    JustifyContent = FlexJustify.Start,
                };
                // BindableLayout creates one child per item in Attachments. The item template is
                // assigned once with SetValue, not bound, so it is fixed when the view is built.
                attachmentsFlex.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("Attachments"));
                attachmentsFlex.SetValue(BindableLayout.ItemTemplateProperty, FindResource("LogbookAttachmentTemplate"));
                attachmentsLayout.Children.Add(attachmentsFlex);

                grid.Children.Add(attachmentsLayout);
                root.Children.Add(grid);

                return root;
            }

            /// <summary>
            /// The first match wins, so earlier entries in parentValues shadow later ones with the
            /// same key. A VisualElement entry is searched through its Resources, a
            /// ResourceDictionary entry directly, and entries of any other type are skipped.
            /// </summary>
            private object FindResource(string key)
            {
                foreach (var parent in parentValues)
                {
                    if (parent is VisualElement element && element.Resources.TryGetValue(key, out var elementValue))
                        return elementValue;

                    if (parent is ResourceDictionary dictionary && dictionary.TryGetValue(key, out var dictionaryValue))
                        return dictionaryValue;
                }

                // Application-wide resources are only the fallback, and they are skipped entirely
                // when Application.Current is null.
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                    return appValue;

                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }
        }
    }
}
