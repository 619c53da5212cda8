using Newtonsoft.Json;
using Service.Sdk.Models.LegalEntity;

namespace ServiceApp.Models.LegalEntities;

/// <summary>
/// Payload с юридическими лицами, передаваемый в Workflow Web.
/// </summary>
public sealed class LegalEntitiesPayload
{
    /// <summary>
    /// Идентификатор приложения в Workflow Service.
    /// </summary>
    [JsonProperty("serviceAppId")]
    public long ServiceAppId { get; set; }

    /// <summary>
    /// Время сбора УЛ (UTC).
    /// </summary>
    [JsonProperty("collectedAtUtc")]
    public DateTime CollectedAtUtc { get; set; }

    /// <summary>
    /// Список идентификаторов УЛ.
    /// </summary>
    [JsonProperty("identifiers")]
    public IReadOnlyList<LegalEntityIdentifier> Identifiers { get; set; } = [];
}
