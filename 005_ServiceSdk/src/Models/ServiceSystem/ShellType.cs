/*
 * Shell choice on a ServiceCommand; Cmd, value 0, is the default.
 */
namespace Service.Sdk.Models.ServiceSystem;

public enum ShellType
{
    Cmd = 0,
    PowerShell = 1,
}
