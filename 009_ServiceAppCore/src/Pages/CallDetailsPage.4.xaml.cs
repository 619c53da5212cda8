/*
 * Builds, in code, the view for one chat message on the call details page: an icon with a title
 * and a bound date and name line, the message text, an optional attachments block, acknowledge and
 * reply buttons, and a divider underneath. LoadDataTemplate assembles the whole tree and calls
 * FindStaticResource for styles and the attachment item template. Paths such as
 * Message.EnhancedDescription and HasAttachments resolve against whatever binding context the
 * returned layout receives. The two button commands instead bind to the element named CallDetails.
 */
using Xamarin.Forms;

namespace ServiceApp.Core.Pages
{
    public partial class CallDetailsPage :
        global::MvvmCross.Forms.Views.MvxContentPage<global::ServiceApp.Core.ViewModels.CallDetailsViewModel>
    {
        /// <summary>
        /// Creates a new element tree on each call, so no view is shared between calls; the
        /// declared type is object, but the value returned is always a StackLayout.
        /// </summary>
        object LoadDataTemplate()
        {
            var layout = new global::Xamarin.Forms.StackLayout();
            // Margin (0, 10) adds nothing left or right and 10 above and below; the grid has five
            // Auto rows and two columns.
            var root = new global::Xamarin.Forms.Grid() {
                RowSpacing = 1, Margin = new global::Xamarin.Forms.Thickness(0, 10)
            };
            var row1 = new global::Xamarin.Forms.RowDefinition();
            // An Auto row is as tall as its content, so row 3 gets no height from the attachments
            // block while that block is hidden, though row spacing still applies.
            row1.Height = (global::Xamarin.Forms.GridLength)new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("Auto");
            root.RowDefinitions.Add(row1);
            var row2 = new global::Xamarin.Forms.RowDefinition();
            row2.Height = (global::Xamarin.Forms.GridLength)new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("Auto");
            root.RowDefinitions.Add(row2);
            var row3 = new global::Xamarin.Forms.RowDefinition();
            row3.Height = (global::Xamarin.Forms.GridLength)new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("Auto");
            root.RowDefinitions.Add(row3);
            var row4 = new global::Xamarin.Forms.RowDefinition();
            row4.Height = (global::Xamarin.Forms.GridLength)new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("Auto");
            root.RowDefinitions.Add(row4);
            var row5 = new global::Xamarin.Forms.RowDefinition();
            row5.Height = (global::Xamarin.Forms.GridLength)new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("Auto");
            root.RowDefinitions.Add(row5);
            var col1 = new global::Xamarin.Forms.ColumnDefinition();
            // "60" converts to a fixed width of 60 units, and the "*" below gives the second
            // column all remaining width.
            col1.Width = (global::Xamarin.Forms.GridLength)new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("60");
            root.ColumnDefinitions.Add(col1);
            var col2 = new global::Xamarin.Forms.ColumnDefinition();
            col2.Width = (global::Xamarin.Forms.GridLength)new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("*");
            root.ColumnDefinitions.Add(col2);
            var image = new global::Xamarin.Forms.Image();
            // The image has no column set, so it sits in column 0 and spans rows 0 and 1, beside
            // both the title and the date line; margins of 5 left and 15 right leave it at most 40
            // of the 60 units.
            image.SetValue(global::Xamarin.Forms.Grid.RowProperty, 0);
            image.SetValue(global::Xamarin.Forms.Grid.RowSpanProperty, 2);
            image.SetValue(global::Xamarin.Forms.Image.SourceProperty, (global::Xamarin.Forms.ImageSource)new global::Xamarin.Forms.ImageSourceConverter().ConvertFromInvariantString("CallChatMessage"));
            image.SetValue(global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.Thickness(5, 0, 15, 0));
            root.Children.Add(image);
            var label = new global::Xamarin.Forms.Label();
            label.SetValue(global::Xamarin.Forms.Grid.RowProperty, 0);
            label.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 1);
            // The title is read from AppResources once, when the tree is built, and is not bound,
            // so it does not change later.
            label.SetValue(global::Xamarin.Forms.Label.TextProperty, global::ServiceApp.Core.Resources.AppResources.txt_chat_title_reply);
            label.Style = (global::Xamarin.Forms.Style)FindStaticResource("BoldLabel");
            root.Children.Add(label);
            var label1 = new global::Xamarin.Forms.Label();
            label1.SetValue(global::Xamarin.Forms.Grid.RowProperty, 1);
            label1.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 1);
            label1.SetBinding(global::Xamarin.Forms.Label.TextProperty, "Message.DateAndLastNameText");
            label1.Style = (global::Xamarin.Forms.Style)FindStaticResource("HintLabel");
            root.Children.Add(label1);
            var label2 = new global::Xamarin.Forms.Label();
            label2.SetValue(global::Xamarin.Forms.Grid.RowProperty, 2);
            label2.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 0);
            // Spanning both columns lets the message text use the full width, including the space
            // under the icon, with 20 units above it and 30 below.
            label2.SetValue(global::Xamarin.Forms.Grid.ColumnSpanProperty, 2);
            label2.SetBinding(global::Xamarin.Forms.Label.TextProperty, "Message.EnhancedDescription");
            label2.SetValue(global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.Thickness(5, 20, 0, 30));
            root.Children.Add(label2);
            var stack = new global::Xamarin.Forms.StackLayout();
            stack.SetValue(global::Xamarin.Forms.Grid.RowProperty, 3);
            stack.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 0);
            stack.SetValue(global::Xamarin.Forms.Grid.ColumnSpanProperty, 2);
            // HasAttachments is read from the root of the binding context rather than from
            // Message; when it is false, the title, the hint and the list are all hidden.
            stack.SetBinding(global::Xamarin.Forms.VisualElement.IsVisibleProperty, "HasAttachments");
            var label3 = new global::Xamarin.Forms.Label();
            label3.SetValue(global::Xamarin.Forms.Label.TextProperty, global::ServiceApp.Core.Resources.AppResources.txt_chat_attachments_title);
            label3.Style = (global::Xamarin.Forms.Style)FindStaticResource("BoldLabel");
            stack.Children.Add(label3);
            var label4 = new global::Xamarin.Forms.Label();
            label4.SetValue(global::Xamarin.Forms.Label.TextProperty, global::ServiceApp.Core.Resources.AppResources.txt_chat_attachments_description);
            label4.Style = (global::Xamarin.Forms.Style)FindStaticResource("HintLabel");
            stack.Children.Add(label4);
            var flexLayout = new global::Xamarin.Forms.FlexLayout();
            // With Wrap and Start alignment, attachment items flow from the start edge and
            // continue on a new line when a line fills.
            flexLayout.SetValue(global::Xamarin.Forms.FlexLayout.WrapProperty, (global::Xamarin.Forms.FlexWrap)new global::Xamarin.Forms.FlexWrapTypeConverter().ConvertFromInvariantString("Wrap"));
            flexLayout.SetValue(global::Xamarin.Forms.FlexLayout.AlignItemsProperty, (global::Xamarin.Forms.FlexAlignItems)new global::Xamarin.Forms.FlexAlignItemsTypeConverter().ConvertFromInvariantString("Start"));
            flexLayout.SetValue(global::Xamarin.Forms.FlexLayout.JustifyContentProperty, (global::Xamarin.Forms.FlexJustify)new global::Xamarin.Forms.FlexJustifyTypeConverter().ConvertFromInvariantString("Start"));
            // BindableLayout creates one child from ChatAttachmentItemTemplate for each item in
            // Attachments.
            flexLayout.SetBinding(global::Xamarin.Forms.BindableLayout.ItemsSourceProperty, "Attachments");
            flexLayout.SetValue(global::Xamarin.Forms.BindableLayout.ItemTemplateProperty, FindStaticResource("ChatAttachmentItemTemplate"));
            flexLayout.SetValue(global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.Thickness(0, 0, 0, 20));
            stack.Children.Add(flexLayout);
            root.Children.Add(stack);
            var stack1 = new global::Xamarin.Forms.StackLayout();
            stack1.SetValue(global::Xamarin.Forms.Grid.RowProperty, 4);
            stack1.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 0);
            stack1.SetValue(global::Xamarin.Forms.Grid.ColumnSpanProperty, 2);
            var button = new global::Xamarin.Forms.Button();
            button.SetValue(global::Xamarin.Forms.Button.TextProperty, global::ServiceApp.Core.Resources.AppResources.button_acknowledge);
            // The binding source is the element named CallDetails in this page's name scope, so
            // the command comes from that element's ViewModel rather than from the item's own
            // binding context.
            button.SetBinding(global::Xamarin.Forms.Button.CommandProperty, new global::Xamarin.Forms.Binding("ViewModel.DismissChatMessageCommand", source: global::Xamarin.Forms.NameScopeExtensions.FindByName<object>(this, "CallDetails")));
            // "." passes the button's whole inherited binding context as the parameter, so the
            // command receives the item object itself, not just its Message.
            button.SetBinding(global::Xamarin.Forms.Button.CommandParameterProperty, ".");
            button.Style = (global::Xamarin.Forms.Style)FindStaticResource("ButtonGreen");
            stack1.Children.Add(button);
            var button1 = new global::Xamarin.Forms.Button();
            button1.SetValue(global::Xamarin.Forms.Button.TextProperty, global::ServiceApp.Core.Resources.AppResources.button_reply_message);
            // This is the same as the acknowledge button except that it binds
            // ReplyChatMessageCommand.
            button1.SetBinding(global::Xamarin.Forms.Button.CommandProperty, new global::Xamarin.Forms.Binding("ViewModel.ReplyChatMessageCommand", source: global::Xamarin.Forms.NameScopeExtensions.FindByName<object>(this, "CallDetails")));
            button1.SetBinding(global::Xamarin.Forms.Button.CommandParameterProperty, ".");
            button1.Style = (global::Xamarin.Forms.Style)FindStaticResource("ButtonGreen");
            stack1.Children.Add(button1);
            root.Children.Add(stack1);
            layout.Children.Add(root);
            // The divider is added to the outer stack rather than the grid, so the grid's vertical
            // margin does not apply to it and it sits after that spacing.
            var box = new global::Xamarin.Forms.BoxView();
            box.Style = (global::Xamarin.Forms.Style)FindStaticResource("Divider");
            layout.Children.Add(box);
            return layout;
        }

        /// <summary>
        /// Searches the page's resources first and then those of Application.Current, so a key
        /// defined in both resolves to the page's value. A null dictionary or no current
        /// application just skips that level.
        /// </summary>
        object FindStaticResource(string key)
        {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value;
            var application = global::Xamarin.Forms.Application.Current;
            if (application != null && application.Resources != null && application.Resources.TryGetValue(key, out value))
                return value;
            // Reached when neither dictionary holds the key; because LoadDataTemplate calls this
            // for every style and for the item template, one missing key such as "Divider" stops
            // the whole tree from being built.
            throw new global::System.Collections.Generic.KeyNotFoundException(key);
        }
    }
}
