/*
 * Groups software into three classes: module, utility or full software.
 */
namespace ServiceApp.Models.Enums
{
    public enum SoftwareClass
    {
        Module,
        Utility,
        Software
    }
}
