/*
 * Contract for showing and hiding an overlay message; it raises OverlayChanged and exposes the
 * overlay's visibility and text.
 */
using ServiceApp.Infrastructure;

namespace ServiceApp.Interfaces
{
    public interface IOverlayService
    {
        event EventHandler<OverlayChangedEventArgs> OverlayChanged;

        void Show(string message);
        void Hide();

        bool IsVisible { get; }
        string Message { get; }
    }
}
