/*
 * Runs the tips page shown before a pattern-recognition scan. It keeps the user's "skip this page"
 * choice in user settings under one key: Prepare loads it, and each change to the property writes
 * it back. The start command closes the page and then launches the scanner.
 */
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Microsoft.Extensions.Logging;
using ServiceApp.Core.Interfaces;

namespace ServiceApp.Core.ViewModels.PatternRecognition
{
    public class PatRecScanTipsViewModel : MvxNavigationViewModel
    {
        private bool shouldSkipScanTipsPage;

        private IMvxCommand startPatRecCommand;
        private readonly INyrisSearcherService nyrisSearcherService;
        private readonly IUserSettingsService userSettingsService;

        public PatRecScanTipsViewModel(ILoggerFactory logFactory, IMvxNavigationService navigationService, INyrisSearcherService nyrisSearcherService, IUserSettingsService userSettingsService) : base(logFactory, navigationService)
        {
            this.nyrisSearcherService = nyrisSearcherService;
            this.userSettingsService = userSettingsService;
        }

        public override void Prepare()
        {
            // Going through the property setter means the value just read is written back only if
            // it differs from the field's default.
            ShouldSkipScanTipsPage = userSettingsService.Get<bool>("SkipPatternRecognitionTipsPage");
            base.Prepare();
        }

        public bool ShouldSkipScanTipsPage
        {
            get => shouldSkipScanTipsPage;
            // SetProperty runs the callback only when the value actually changes, so setting the
            // same value does not store it again.
            set => SetProperty(ref shouldSkipScanTipsPage, value, () =>
            {
                userSettingsService.Store("SkipPatternRecognitionTipsPage", value);
            });
        }

        public IMvxCommand StartPatRecCommand => startPatRecCommand ??= new MvxCommand(StartPatternRecognition);

        private void StartPatternRecognition()
        {
            // Closes the tips page first, so it is not left on the stack under the scanner.
            NavigationService.Close(this);
            nyrisSearcherService.StartNyris(false);
        }
    }
}
