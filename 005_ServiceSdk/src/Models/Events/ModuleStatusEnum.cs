/*
 * The two module states carried by ModuleStatusChangedEvent: Ok and Error.
 */
namespace Service.Sdk.Models.Events;

public enum ModuleStatusEnum
{
    Ok,
    Error
}
