/*
 * Diagnostic outcome; Errors and ErrorMessage are null until assigned.
 */
namespace Service.Sdk.Models;

public class DiagnosticResult
{
    public bool IsSuccess { get; set; }
    public List<string> Errors { get; set; }
    public string ErrorMessage { get; set; }
}
