/*
 * Run-as choice on a ServiceCommand; its default value, 0, is System.
 */
namespace Service.Sdk.Models.ServiceSystem;

public enum RunAs
{
    System = 0,
    UserAdmin = 1,
}
