/*
 * Lists the action log entries handed in by SolutionGuideOverviewParameter. A selected entry's
 * description is opened as an absolute URI through the launcher service, and the back command
 * closes the page.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;
using ServiceApp.Core.ViewModels.ViewModelParameters;

namespace ServiceApp.Core.ViewModels.SolutionGuide
{
    /// <summary>The recent solution guides of a call; a selected one opens at its link (the entry's description).</summary>
    public class SolutionGuideOverviewViewModel : MvxNavigationViewModel<SolutionGuideOverviewParameter>
    {
        public SolutionGuideOverviewViewModel(ILoggerFactory logFactory, IMvxNavigationService navigationService,
            ILauncherService launcherService) : base(logFactory, navigationService)
        {
            // A description that is not an absolute URI, such as plain text or a relative path,
            // makes the command do nothing and complete at once.
            SelectedCommand = new MvxAsyncCommand<ActionLogEntry>(entry => Uri.TryCreate(entry.Description, UriKind.Absolute, out var uri)
                ? launcherService.OpenUri(uri)
                : Task.CompletedTask);
            BackCommand = new MvxAsyncCommand(() => NavigationService.Close(this));
        }

        /// <summary>
        /// Entries has a private setter with no change notification; it is filled only in Prepare.
        /// </summary>
        public IList<ActionLogEntry> Entries { get; private set; }
        public IMvxAsyncCommand<ActionLogEntry> SelectedCommand { get; }
        public IMvxAsyncCommand BackCommand { get; }

        public override void Prepare(SolutionGuideOverviewParameter parameter)
        {
            Entries = parameter.SolutionGuides;
        }
    }
}
