/*
 * Attaches to an Entry and undoes any edit that makes its text longer than EntryLength by
 * restoring the text from before that edit. The TextChanged handler is added on attach and removed
 * on detach.
 */
using Xamarin.Forms;

namespace ServiceApp.CustomControls
{
    public class BehaviorEntryLengthValidator : Behavior<Entry>
    {
        public int EntryLength { get; set; }

        protected override void OnAttachedTo(Entry bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.TextChanged += EntryTextChanged;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.TextChanged -= EntryTextChanged;
        }

        private void EntryTextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;

            // Text may be null after a clear.
            if (entry.Text != null && entry.Text.Length > EntryLength)
            {
                // The handler is unhooked during the restore so the assignment does not re-enter
                // it. With EntryLength 3, typing a fourth character puts the previous three back.
                entry.TextChanged -= EntryTextChanged;
                entry.Text = e.OldTextValue;
                entry.TextChanged += EntryTextChanged;
            }
        }
    }
}
