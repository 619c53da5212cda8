/*
 * Holds an overlay's visibility and message and notifies listeners on each change. Show and Hide
 * set the lock-protected properties and then raise OverlayChanged outside any lock.
 */
using System;
using ServiceApp.Infrastructure;
using ServiceApp.Interfaces;

namespace ServiceApp.Services;

public class OverlayService : IOverlayService
{
    private readonly object _sync = new();
    private bool _isVisible;
    private string? _message;

    public event EventHandler<OverlayChangedEventArgs>? OverlayChanged;

    public bool IsVisible
    {
        get { lock (_sync) return _isVisible; }
        private set { lock (_sync) _isVisible = value; }
    }

    public string? Message
    {
        get { lock (_sync) return _message; }
        private set { lock (_sync) _message = value; }
    }

    public void Show(string message)
    {
        Message = message;
        IsVisible = true;
        OverlayChanged?.Invoke(this, new OverlayChangedEventArgs(true, message));
    }

    public void Hide()
    {
        IsVisible = false;
        OverlayChanged?.Invoke(this, new OverlayChangedEventArgs(false, null));
        // The message is cleared only after listeners have been notified, so a handler reading
        // Message during Hide still sees the old text.
        Message = null;
    }
}
