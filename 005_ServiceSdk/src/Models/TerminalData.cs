/*
 * Terminal shift data serialized by Newtonsoft.Json; TerminalId is written under the key
 * "terminal".
 */
using Newtonsoft.Json;

namespace Service.Sdk.Models;

public class TerminalData
{
    /// <summary>
    /// This empty constructor lets Newtonsoft.Json create the object before it fills the properties
    /// during deserialization.
    /// </summary>
    public TerminalData()
    {
    }

    /// <summary>
    /// Leaves WorkWithPackagesEnabled false; ShiftOpenDate is kept as the given string and is not
    /// parsed.
    /// </summary>
    public TerminalData(Guid terminalId, string shiftNumber, string shiftOpenDate)
    {
        TerminalId = terminalId;
        ShiftNumber = shiftNumber;
        ShiftOpenDate = shiftOpenDate;
        AutosaveGtinEnabled = false;
    }
    
    [JsonProperty("terminal")]
    public Guid TerminalId { get; set; }
    
    [JsonProperty("shiftNumber")]
    public string ShiftNumber { get; set; }
    
    [JsonProperty("shiftOpenDate")]
    public string ShiftOpenDate { get; set; }
    
    [JsonProperty("autosaveGtinEnabled")]
    public bool AutosaveGtinEnabled { get; set; }
    
    [JsonProperty("workWithPackagesEnabled")]
    public bool WorkWithPackagesEnabled { get; set; }
}
