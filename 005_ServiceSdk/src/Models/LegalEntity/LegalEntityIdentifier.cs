/*
 * One identifier value with its source, its kind and a UTC update time; Identifier is null until
 * set.
 */
namespace Service.Sdk.Models.LegalEntity;

public sealed class LegalEntityIdentifier
{
    public LegalEntitySource Source { get; set; }
        
    public LegalEntityIdentifierType IdentifierType { get; set; }
        
    public string Identifier { get; set; }
        
    public DateTime UpdatedAtUtc { get; set; }
}
