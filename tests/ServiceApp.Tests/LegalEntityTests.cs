/*
 * Checks that LegalEntityRegistryService keeps the identifiers per module from the
 * ModuleLegalEntitiesEvent reports on the bus. One utm report is published before StartAsync and
 * one after, together with an agent report that has a blank entry. The payload then holds only
 * 010000000002 and A-1, and with the stub id provider its ServiceAppId is 0.
 */
using Service.Sdk.Models.Events;
using Service.Sdk.Models.LegalEntity;
using ServiceApp.Services;

namespace ServiceApp.Tests
{
    public class LegalEntityTests
    {
        /// <summary>
        /// Only the source and the value vary; every identifier has the FsrarId type.
        /// </summary>
        private static LegalEntityIdentifier Id(LegalEntitySource source, string value) =>
            new() { Source = source, Identifier = value, IdentifierType = LegalEntityIdentifierType.FsrarId };

        /// <summary>
        /// Each module's latest report replaces what it reported before; blank identifiers are left
        /// out.
        /// </summary>
        [Fact]
        public async Task RegistryKeepsEachModulesLatestIdentifiers()
        {
            var bus = new ModuleEventBus();
            var registry = new LegalEntityRegistryService(bus, new ConfigStore().Repository, new StubServiceAppIdProvider(), new TestLogger());
            // This report comes before StartAsync; the result at 390 holds only what the later utm
            // report names.
            bus.Publish(new ModuleLegalEntitiesEvent("utm", [Id(LegalEntitySource.UtmController, "010000000001"), Id(LegalEntitySource.UtmController, "010000000002")]));

            await registry.StartAsync(CancellationToken.None);
            bus.Publish(new ModuleLegalEntitiesEvent("agent", [Id(LegalEntitySource.ServiceAgent, "A-1"), Id(LegalEntitySource.ServiceAgent, " ")]));
            bus.Publish(new ModuleLegalEntitiesEvent("utm", [Id(LegalEntitySource.UtmController, "010000000002")]));
            var payload = registry.BuildPayload();
            await registry.StopAsync(CancellationToken.None);

            Assert.Equal(0, payload.ServiceAppId);
            // The identifiers are sorted ordinally, so the payload's own order does not matter
            // here.
            Assert.Equal(["010000000002", "A-1"], payload.Identifiers.Select(i => i.Identifier).Order(StringComparer.Ordinal));
        }
    }
}
