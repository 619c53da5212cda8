/*
 * Kinds of operation a ServiceCommand can carry; Command is the only one.
 */
namespace Service.Sdk.Models.ServiceSystem;

public enum OperationType
{
    Command = 0,
}
