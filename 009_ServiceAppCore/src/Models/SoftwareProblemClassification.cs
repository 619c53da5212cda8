namespace ServiceApp.Core.Models
{
    /// <summary>
    /// Classes of a software problem, in the order of their labels; a call without one is sent as
    /// GeneralInquiry (3, see SoftwareDto).
    /// </summary>
    public enum SoftwareProblemClassification
    {
        Standstill,
        Fault,
        SlightImpairment,
        GeneralInquiry
    }
}
