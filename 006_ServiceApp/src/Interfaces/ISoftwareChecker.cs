using ServiceApp.Models;

namespace ServiceApp.Interfaces;

public interface ISoftwareChecker
{
    /// <summary>
    /// Асинхронная проверка установки ПО с автоматическим обнаружением пути.
    /// </summary>
    Task<Models.Software> Check();

    /// <summary>
    /// Проверка установки ПО с использованием заранее известного пути.
    /// </summary>
    Task<Models.Software> Check(string customPath);

    /// <summary>
    /// Default member that just calls the path-discovering Check.
    /// </summary>
    public Task<Models.Software> CheckAsync()
    {
        return Check();
    }
}
