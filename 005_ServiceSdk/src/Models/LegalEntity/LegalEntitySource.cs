/*
 * Origins a LegalEntityIdentifier can name as its Source.
 */
namespace Service.Sdk.Models.LegalEntity;

public enum LegalEntitySource
{
    ServiceAgent,
    IikoPluginMarking,
    IikoPluginEgais,
    UtmController
}
