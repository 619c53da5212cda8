namespace ServiceApp.Core.Infrastructure.Hints
{
    /// <summary>The app was started by opening a push notification about a call.</summary>
    public class OpenedPushHint
    {
        public OpenedPushHint(string callId)
        {
            CallId = callId;
        }

        public string CallId { get; }
    }
}
