/*
 * Immutable event data carrying an overlay's visibility flag and message, both set in the
 * constructor.
 */
namespace ServiceApp.Infrastructure;

public class OverlayChangedEventArgs : EventArgs
{
    public OverlayChangedEventArgs(bool isVisible, string message)
    {
        IsVisible = isVisible;
        Message = message;
    }

    public bool IsVisible { get; }
    public string Message { get; }
}
