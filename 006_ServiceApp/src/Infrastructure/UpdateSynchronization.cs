using System.Diagnostics;
using Service.Sdk.Interface;

namespace ServiceApp.Infrastructure;

/// <summary>
/// The application's self-update and the plugin update never run at the same time.
/// </summary>
public static class UpdateSynchronization
{
    public static readonly SemaphoreSlim UpdateSemaphore = new(1, 1);
}

/// <summary>
/// One plugin update run that has already taken UpdateSemaphore: logs the run's start and length and
/// releases the semaphore when disposed, once.
/// </summary>
public sealed class UpdateRunScope : IDisposable
{
    private readonly ILoggerService _loggerService;
    private readonly Stopwatch _stopwatch = Stopwatch.StartNew();
    private int _disposed;

    public UpdateRunScope(ILoggerService loggerService)
    {
        _loggerService = loggerService;
        _loggerService.Info("Начало обновления модулей.");
    }

    public void Dispose()
    {
        if (Interlocked.Exchange(ref _disposed, 1) != 0)
            return;

        _loggerService.Info($"Обновление модулей завершено за {_stopwatch.Elapsed.TotalSeconds:F1} сек.");
        UpdateSynchronization.UpdateSemaphore.Release();
    }
}
