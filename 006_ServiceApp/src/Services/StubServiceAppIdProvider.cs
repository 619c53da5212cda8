using ServiceApp.Interfaces;

namespace ServiceApp.Services;

/// <summary>
/// Заглушка провайдера идентификатора, всегда возвращающая ноль.
/// </summary>
public sealed class StubServiceAppIdProvider : IServiceAppIdProvider
{
    /// <summary>
    /// Always returns 0, whatever the environment.
    /// </summary>
    public long GetServiceAppId() => 0;
}
