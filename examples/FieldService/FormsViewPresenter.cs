/*
 * Wraps MvvmCross's Forms page presenter and adds navigation stack trimming after each Show. Close
 * and ChangePresentation pass straight through to the wrapped presenter.
 */
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Forms.Presenters;
using MvvmCross.Presenters;
using MvvmCross.Presenters.Hints;
using MvvmCross.ViewModels;
using ServiceApp.Core.Extensions;
using Xamarin.Forms;

namespace ServiceApp.Example
{
    /// <summary>
    /// The platform's view presenter: hands each request to the Forms page presenter, then trims the
    /// navigation stack as the shown view model's ClearNavigationStack / RemoveFromNavigationStack
    /// attributes say.
    /// </summary>
    public class FormsViewPresenter : IMvxViewPresenter, IMvxFormsViewPresenter
    {
        public FormsViewPresenter(Application formsApplication)
        {
            FormsApplication = formsApplication;
        }

        public Application FormsApplication { get; }

        /// <summary>
        /// This must be set before any Show, Close or ChangePresentation call. Program sets it
        /// right after construction because CustomFormsPagePresenter is built with this presenter.
        /// </summary>
        public MvxFormsPagePresenter FormsPagePresenter { get; set; }

        public async Task<bool> Show(MvxViewModelRequest request)
        {
            // The trims run after the new page is shown, so they act on a stack that already
            // contains it. The returned bool is the wrapped presenter's, whatever the trims do.
            var shown = await FormsPagePresenter.Show(request);
            if (request.ShouldClearNavigationStack())
            {
                this.ClearNavigationStack();
            }

            var attributesToBeRemoved = request.GetAttributesToBeRemoved();
            if (attributesToBeRemoved.Any())
            {
                this.RemoveFromNavigationStack(attributesToBeRemoved);
            }
            return shown;
        }

        public Task<bool> Close(IMvxViewModel viewModel) => FormsPagePresenter.Close(viewModel);

        public Task<bool> ChangePresentation(MvxPresentationHint hint) => FormsPagePresenter.ChangePresentation(hint);
    }
}
