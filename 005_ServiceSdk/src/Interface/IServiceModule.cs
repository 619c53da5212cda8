namespace Service.Sdk.Interface;

/// <summary>
/// The entry type of a plugin: the host creates it once when the plugin is launched, and the
/// plugin registers its services in the constructor.
/// </summary>
public interface IServiceModule
{
}
