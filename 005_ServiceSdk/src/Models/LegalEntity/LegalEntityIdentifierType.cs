/*
 * Kinds of identifier a LegalEntityIdentifier can hold.
 */
using Newtonsoft.Json;

namespace Service.Sdk.Models.LegalEntity;

public enum LegalEntityIdentifierType
{
    AgentKey,
    MarkingToken,
    EgaisToken,
    FsrarId
}
