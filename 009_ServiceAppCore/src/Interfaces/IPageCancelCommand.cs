/*
 * Exposes a cancel command for pages that support cancelling.
 */
using MvvmCross.Commands;

namespace ServiceApp.Core.Interfaces
{
    public interface IPageCancelCommand
    {
        IMvxCommand CancelCommand { get; }
    }
}
