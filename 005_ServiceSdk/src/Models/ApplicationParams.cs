/*
 * Immutable pair of application flags, set once through the primary constructor.
 */
namespace Service.Sdk.Models;

public class ApplicationParams(bool isParticipateInFocusGroup,bool isWrf)
{
    public bool IsParticipateInFocusGroup { get; } = isParticipateInFocusGroup;
    
    public bool IsWrf { get; } = isWrf;
}
