/*
 * Builds the chat item template for the call details page, showing each message's date-and-name
 * line, its description and, when present, its attachments.
 */
using ServiceApp.Core.Models;
using Xamarin.Forms;

namespace ServiceApp.Core.Pages
{
    public partial class CallDetailsPage
    {
        private static DataTemplate CreateChatTemplate()
        {
            return new DataTemplate(() =>
            {
                var header = new Label();
                // Binding paths resolve against each rendered Chat and reach through its Message.
                header.SetBinding(Label.TextProperty, nameof(Chat.Message) + "." + nameof(ActionLogEntry.DateAndLastNameText));

                var description = new Label();
                description.SetBinding(Label.TextProperty, nameof(Chat.Message) + "." + nameof(ActionLogEntry.EnhancedDescription));

                var attachments = new StackLayout();
                // When HasAttachments is false, the attachment stack stays in the layout but is
                // hidden.
                attachments.SetBinding(VisualElement.IsVisibleProperty, nameof(Chat.HasAttachments));
                attachments.SetBinding(BindableLayout.ItemsSourceProperty, nameof(Chat.Attachments));

                return new StackLayout
                {
                    Children = { header, description, attachments }
                };
            });
        }
    }
}
