/*
 * Migrates to version 3 from a stored version of 0 or 1. Afterwards no migration is needed and the
 * version is 3, and the sign-in survives only when the stored version was 1.
 */
using ServiceApp.Core.Interfaces;
using Xunit;

namespace FieldService.Tests
{
    public class MigrationTests : IDisposable
    {
        private readonly ExampleHost app = new ExampleHost();

        public void Dispose() => app.Dispose();

        [Theory]
        [InlineData(0, false)]
        [InlineData(1, true)]
        public async Task MigrationToVersion3SignsOutOnlyDataWithoutAVersion(int storedVersion, bool stillLoggedIn)
        {
            app.Prepare("tester");
            // Overwrites the version 3 that Prepare stored, so migration is needed again.
            app.Get<ISettingsService>().Store("MigrationVersion", storedVersion);
            var migration = app.Get<IMigrationService>();
            Assert.True(migration.NeedsMigration);

            await migration.Migrate();

            Assert.False(migration.NeedsMigration);
            Assert.Equal(3, app.Get<ISettingsService>().Get<int>("MigrationVersion"));
            Assert.Equal(stillLoggedIn, await app.Get<IAuthenticationService>().IsLoggedIn());
        }
    }
}
