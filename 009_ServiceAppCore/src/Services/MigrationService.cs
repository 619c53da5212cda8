/*
 * Compares a version number kept in settings with a fixed target. When Migrate runs, it applies
 * the steps for older versions and then records the target. NeedsMigration lets callers skip
 * Migrate when the stored value already equals the target.
 */
using Microsoft.Extensions.Logging;
using MvvmCross;
using ServiceApp.Core.Interfaces;
using System;
using System.Threading.Tasks;

namespace ServiceApp.Core.Services
{
    public class MigrationService : IMigrationService
    {
        private const int CurrentVersionTarget = 3;

        private readonly ILogger<MigrationService> logger;
        private readonly ISettingsService settingsService;

        public MigrationService(ILogger<MigrationService> logger, ISettingsService settingsService)
        {
            this.logger = logger;
            this.settingsService = settingsService;
        }

        private int CurrentVersion => settingsService.Get<int>("MigrationVersion");
        public bool NeedsMigration => settingsService.Get<int>("MigrationVersion") != CurrentVersionTarget;

        public Task Migrate()
        {
            try
            {
                var migrationVersion = CurrentVersion;

                // With a target of 3, the inner check passes only for stored versions of 0 or
                // below, so only those cause a logout. Stored values 1 and 2 go straight to
                // storing the target.
                if (migrationVersion <= 0 || migrationVersion >= CurrentVersionTarget)
                { 
                    if (migrationVersion < 2)
                    {
                        Mvx.IoCProvider.Resolve<IAuthenticationService>().Logout();
                    }
                }

                settingsService.Store("MigrationVersion", CurrentVersionTarget);
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed. Because the store step is then skipped, the old
                // version stays and NeedsMigration keeps returning true.
                logger.LogError(ex, "Failed to run migrations, disregarding error.");
            }

            return Task.CompletedTask;
        }
    }
}
