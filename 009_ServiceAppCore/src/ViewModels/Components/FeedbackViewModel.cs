/*
 * Holds a positive-or-negative rating and free-text feedback for binding, and passes the send
 * action on to a delegate given at construction.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace ServiceApp.Core.ViewModels.Components
{
    public class FeedbackViewModel : MvxViewModel
    {
        private readonly Func<Task> sendFeedbackAction;

        /// <summary>
        /// Null until a rating is chosen, so the view can tell "no answer yet" apart from a
        /// negative rating.
        /// </summary>
        private bool? isPositive;
        private string userFeedback;

        public FeedbackViewModel(Func<Task> sendFeedbackAction)
        {
            this.sendFeedbackAction = sendFeedbackAction;
        }

        public bool? IsPositive
        {
            get => isPositive;
            set => SetProperty(ref isPositive, value);
        }

        public IMvxCommand<bool> SetFeedbackRatingCommand =>
            new MvxCommand<bool>(SetFeedbackRating);

        public IMvxCommand SendFeedbackCommand =>
            new MvxAsyncCommand(SendFeedback);

        public string UserFeedback
        {
            get => userFeedback;
            set => SetProperty(ref userFeedback, value);
        }

        private void SetFeedbackRating(bool positive)
        {
            IsPositive = positive;
        }

        private Task SendFeedback()
        {
            // No values are passed in; the delegate has to read IsPositive and UserFeedback itself
            // if it needs them.
            return sendFeedbackAction();
        }
    }
}
