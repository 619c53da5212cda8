/*
 * Outcome of a software operation. The parameterless constructor means failure with an empty
 * message. The remaining strings default to empty, and RebootRequired defaults to false.
 */
namespace ServiceApp.Models;

public class SoftwareResponse
{
    public SoftwareResponse(bool isSuccess, string message = "")
    {
        IsSuccess = isSuccess;
        Message = message;
    }

    public SoftwareResponse()
    {
        IsSuccess = false;
        Message = string.Empty;
    }

    public bool IsSuccess { get; set; }
    public string Message { get; set; } = string.Empty;
    public string WarningMessage { get; set; } = string.Empty;
    public string WorkflowLogPath { get; set; } = string.Empty;
    public string ExternalLogPath { get; set; } = string.Empty;
    public bool RebootRequired { get; set; }
}
