/*
 * Requests diagnostics from a loaded plugin module over the SDK event bus and waits for the
 * answer. RequestDiagnosticsAsync stores a completion source, a target directory and an error list
 * under the request id, publishes ModuleDiagnosticEvent, then waits up to 30 seconds.
 * OnDiagnosticResultEvent finds the same id, serializes the whole result event into
 * utm_diagnostics.json in that directory, and completes the wait. Both paths share the three
 * dictionaries, which are cleared for the id when the wait ends.
 */
using Newtonsoft.Json;
using Service.Sdk.Interface;
using Service.Sdk.Models.Events;
using ServiceApp.Interfaces;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ServiceApp.Services.Diagnostics;

/// <summary>
/// Запрашивает диагностику УТМ через событие ModuleDiagnosticEvent и сохраняет результат в utm_diagnostics.json.
/// </summary>
public class UtmDiagnosticsClient : IUtmDiagnosticsClient
{
    private const string UtmDiagnosticsFileName = "utm_diagnostics.json";
    private const int DefaultTimeoutMs = 30000;

    private readonly ILoggerService _logger;
    private readonly IFileSystem _fileSystem;
    /// <summary>
    /// Keyed by request id. A repeated id overwrites the entries of an earlier request still in
    /// flight.
    /// </summary>
    private readonly ConcurrentDictionary<string, TaskCompletionSource> _pending =
        new ConcurrentDictionary<string, TaskCompletionSource>();
    private readonly ConcurrentDictionary<string, string> _tempDirByRequestId =
        new ConcurrentDictionary<string, string>();
    private readonly ConcurrentDictionary<string, ICollection<string>> _errorsByRequestId =
        new ConcurrentDictionary<string, ICollection<string>>();

    public UtmDiagnosticsClient(ILoggerService logger, IFileSystem fileSystem)
    {
        _logger = logger;
        _fileSystem = fileSystem;
        Service.Sdk.ModuleContext.EventSubscriber.SubscribeWithLast<ModuleDiagnosticResultEvent>(
            OnDiagnosticResultEvent);
    }

    public async Task RequestDiagnosticsAsync(
        string requestId,
        string targetDirectory,
        ICollection<string> errors,
        CancellationToken cancellationToken = default)
    {
        // Only plugins that are both launched and loaded count, and one is picked by the
        // GuidAttribute on its assembly matching a fixed value. With no such plugin the method
        // returns at once, adds no error and writes no file.
        bool isUtmRunning = App.Plugins.Any(x =>
        {
            if (!x.IsLaunched || !x.IsLoaded)
            {
                return false;
            }

            GuidAttribute? guidAttribute = x.Assembly.GetCustomAttributes(typeof(GuidAttribute), false)
                .Cast<GuidAttribute>()
                .FirstOrDefault();

            return guidAttribute != null &&
                   guidAttribute.Value == "8ca6f476-60ce-4f1c-be9d-0e8d912061e2";
        });

        if (!isUtmRunning)
        {
            return;
        }

        // Continuations run asynchronously, so TrySetResult in the event handler does not resume
        // the awaiting caller inline on the handler's thread.
        TaskCompletionSource tcs = new TaskCompletionSource(
            TaskCreationOptions.RunContinuationsAsynchronously);

        // Stored before publishing, so an immediate reply can still find them.
        _pending[requestId] = tcs;
        _tempDirByRequestId[requestId] = targetDirectory;
        _errorsByRequestId[requestId] = errors;

        Service.Sdk.ModuleContext.EventPublisher.Publish(new ModuleDiagnosticEvent(requestId, App.ApplicationId.ToString()));

        using CancellationTokenSource timeoutCts = new CancellationTokenSource(DefaultTimeoutMs);
        using CancellationTokenSource linkedCts =
            CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutCts.Token);

        try
        {
            // Only the 30-second timeout becomes an error entry. Cancellation through the caller's
            // token is not caught and propagates.
            await tcs.Task.WaitAsync(linkedCts.Token).ConfigureAwait(false);
        }
        catch (OperationCanceledException) when (timeoutCts.IsCancellationRequested)
        {
            errors.Add("Диагностика: таймаут ожидания ответа от модуля.");
            _logger.Info("Диагностика: таймаут ожидания ответа от модуля по событию ModuleDiagnosticResultEvent.");
        }
        finally
        {
            _pending.TryRemove(requestId, out _);
            _tempDirByRequestId.TryRemove(requestId, out _);
            _errorsByRequestId.TryRemove(requestId, out _);
        }
    }

    private void OnDiagnosticResultEvent(object? sender, ModuleDiagnosticResultEvent e)
    {
        string reqId = e.ReqId;

        if (string.IsNullOrEmpty(reqId))
        {
            return;
        }

        // TryRemove lets only the first reply for an id write the file. Replies for an unknown or
        // finished id skip writing.
        if (_tempDirByRequestId.TryRemove(reqId, out string? targetDir) &&
            !string.IsNullOrEmpty(targetDir))
        {
            try
            {
                string json = JsonConvert.SerializeObject(e, Formatting.Indented);
                string filePath = Path.Combine(targetDir, UtmDiagnosticsFileName);

                _fileSystem.WriteAllText(filePath, json, Encoding.UTF8);
            }
            catch (Exception ex)
            {
                _logger.Error("Диагностика: не удалось записать utm_diagnostics.json", ex);

                if (_errorsByRequestId.TryGetValue(reqId, out ICollection<string>? errors))
                {
                    errors.Add("УТМ: не удалось записать utm_diagnostics.json: " + ex.Message);
                }
            }
        }

        // Completed after the write, so the resumed caller already sees the file or the recorded
        // error.
        if (_pending.TryRemove(reqId, out TaskCompletionSource? tcs))
        {
            tcs.TrySetResult();
        }
    }
}
