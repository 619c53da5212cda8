/*
 * Sends requests to a controller service over a connection that ServiceHub holds under the fixed
 * name SERVICE_SYSTEM_CONTROLLER, writing one JSON line and reading one JSON line back per
 * request. Submit, GetStatus, GetClientResults and Ack each build a ServiceRequest and pass it to
 * SendAsync. SendAsync adds the hub's shared secret, holds the connection's IoLock around each
 * write/read pair, and on failure drops the connection and retries. ExecuteCommandDetailedAsync
 * chains the requests: it submits a command, polls its status until the task leaves Pending or
 * Running or the timeout passes, then acknowledges terminal results. The other public methods wrap
 * that chain or single requests to add logging, a duration or batch acknowledgement.
 */
using System.Diagnostics;
using System.IO.Pipes;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Service.Sdk;
using Service.Sdk.Interface;
using Service.Sdk.Models.ServiceSystem;
using ServiceApp.Models;
using TaskStatus = Service.Sdk.Models.ServiceSystem.TaskStatus;

namespace ServiceApp.Services;

/// <summary>
/// Реализация управления службой-контроллером через MMF-хаб
/// </summary>
public class ServiceSystemManager : IServiceSystemManager
{
    /// <summary>
    /// Pause after a failed attempt in SendAsync before the next one; it is not applied after the
    /// final attempt.
    /// </summary>
    private static readonly TimeSpan _retryDelay = TimeSpan.FromMilliseconds(300);
    /// <summary>
    /// Gap between status polls in WaitForCompletionAsync; the delay also honours the caller's
    /// cancellation token.
    /// </summary>
    private static readonly TimeSpan _pollInterval = TimeSpan.FromMilliseconds(500);
    /// <summary>
    /// Handed to the hub on every attempt, so a single request can spend this wait up to three
    /// times plus the retry pauses.
    /// </summary>
    private const int _connectTimeoutMs = 5000;
    /// <summary>
    /// Total attempts per request, including the first; only the last failure escapes as an
    /// exception, or the first one after a Submit was written.
    /// </summary>
    private const int _retryCount = 3;
    private readonly ILoggerService _loggerService;
    private readonly ServiceHub _hub;
    private readonly string _authToken;

    public ServiceSystemManager(
        ILoggerService loggerService,
        ServiceHub hub)
    {
        _loggerService = loggerService;
        _hub = hub;
        // The secret is read once here, so later changes on the hub are not seen; SendAsync puts
        // it on each request that has no token of its own.
        _authToken = hub.SharedSecret;
        // Only the fingerprint from GetSecretFingerprint is logged, never the secret itself.
        _loggerService.Info($"ServiceSystemManager использует секрет хаба: {GetSecretFingerprint(_authToken)}");
    }

    /// <inheritdoc/>
    public async Task<bool> IsServiceConnectedAsync()
    {
        return await _hub.IsClientConnectedAsync("SERVICE_SYSTEM_CONTROLLER", 1000);
    }

    /// <inheritdoc/>
    public async Task<bool> ExecuteCommandAsync(
        ServiceCommand command,
        string clientId,
        TimeSpan timeout,
        CancellationToken cancellationToken = default)
    {
        // Controller-side failures come back as false, but exceptions from SendAsync, such as
        // exhausted retries or a Submit lost after writing, propagate to the caller.
        var (success, _, _) = await ExecuteCommandDetailedAsync(
            command,
            clientId,
            timeout,
            cancellationToken);
        return success;
    }

    /// <inheritdoc/>
    public async Task<(bool Success, ServiceTaskInfo Task, string Error)> ExecuteCommandDetailedAsync(
        ServiceCommand command,
        string clientId,
        TimeSpan timeout,
        CancellationToken cancellationToken = default)
    {
        var submit = await SubmitAsync(command, clientId);
        if (!submit.Success || submit.Task == null)
            return (false, null, submit.Error);

        var operationId = submit.Task.OperationId;
        var status = await WaitForCompletionAsync(operationId, timeout, cancellationToken);
        // A response that reports success but carries no Task is treated as failure, and nothing
        // is acknowledged.
        if (!status.Success || status.Task == null)
            return (false, null, status.Error);

        // Only terminal outcomes are acknowledged; any other status that ended the polling is
        // returned without an Ack, and the Ack reply is not checked.
        if (status.Task.Status is TaskStatus.Succeeded or TaskStatus.Failed or TaskStatus.TimedOut)
            await AckAsync(operationId);

        // Only Succeeded yields true; Failed or TimedOut return false with an empty error string,
        // and the details stay in the returned task.
        return (status.Task.Status == TaskStatus.Succeeded, status.Task, string.Empty);
    }

    /// <inheritdoc/>
    public async Task<ServiceCommandExecutionResult> ExecuteCommandWithResultAsync(
        ServiceCommand command,
        string clientId,
        TimeSpan timeout,
        CancellationToken cancellationToken = default)
    {
        // The stopwatch covers submit, polling and Ack, and its value is used only when the task's
        // own timestamps give no positive duration.
        var stopwatch = Stopwatch.StartNew();
        var (success, task, error) = await ExecuteCommandDetailedAsync(
            command,
            clientId,
            timeout,
            cancellationToken);
        stopwatch.Stop();

        var fallbackMs = stopwatch.ElapsedMilliseconds;
        var duration = ResolveDurationMs(task, fallbackMs);

        return ServiceCommandExecutionResult.FromDetailed(success, task, error, duration);
    }

    private static long ResolveDurationMs(ServiceTaskInfo? task, long fallbackMs)
    {
        if (task == null)
            return fallbackMs;

        // Example: timestamps 1.25 s apart give 1250; a zero or negative difference falls back to
        // the stopwatch value.
        var duration = (long)(task.UpdatedAtUtc - task.CreatedAtUtc).TotalMilliseconds;
        return duration > 0 ? duration : fallbackMs;
    }

    private async Task<ServiceResponse> WaitForCompletionAsync(
        string operationId,
        TimeSpan timeout,
        CancellationToken cancellationToken)
    {
        // A zero or negative timeout skips the loop and returns the timeout response without
        // polling; the deadline is checked only before each poll, so the wait can overrun by one
        // request plus one interval.
        var stopAt = DateTimeOffset.UtcNow.Add(timeout);
        while (DateTimeOffset.UtcNow < stopAt)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var status = await GetStatusAsync(operationId);
            // A failed status request ends the wait at once and returns the controller's own
            // response.
            if (!status.Success)
                return status;

            // Polling continues while the task is Pending or Running, and also when a successful
            // response carries no task.
            if (status.Task != null && status.Task.Status is not (TaskStatus.Pending or TaskStatus.Running))
                return status;

            await Task.Delay(_pollInterval, cancellationToken);
        }

        return new ServiceResponse { Success = false, Error = "Таймаут ожидания статуса" };
    }

    /// <inheritdoc/>
    public async Task SendCommandAsync(ServiceCommand command, string clientId)
    {
        // Nothing is returned to the caller: the outcome is only logged, and any exception,
        // including one from SendAsync after its retries, is swallowed here.
        try
        {
            var response = await SubmitAsync(command, clientId);
            if (!response.Success || response.Task == null)
            {
                _loggerService.Info($"{clientId} | Ошибка отправки команды: {response.Error}. OperationId={response.Task?.OperationId ?? "Неизвестно"}");
                return;
            }

            _loggerService.Info($"{clientId} | Команда поставлена в очередь. OperationId={response.Task.OperationId}");
        }
        catch (Exception ex)
        {
            _loggerService.Error($"{clientId} | Возникла ошибка при отправке команды", ex);
        }

    }

    public Task<ServiceResponse> SubmitAsync(ServiceCommand command, string clientId)
    {
        var request = new ServiceRequest
        {
            RequestType = RequestType.Submit,
            Command = command,
            ClientId = clientId
        };

        _loggerService.Info(
            $"{clientId} | Отправка команды. Тип={command.OperationType} RunAs={command.RunAs} Shell={command.Shell} Аргумент={SanitizeArgument(command.Argument)}");

        return SendAsync(request);
    }

    public Task<ServiceResponse> GetStatusAsync(string operationId)
    {
        var request = new ServiceRequest
        {
            RequestType = RequestType.GetStatus,
            OperationId = operationId
        };

        return SendAsync(request);
    }

    public Task<ServiceResponse> GetClientResultsAsync(string clientId, DateTimeOffset? sinceUtc = null)
    {
        var request = new ServiceRequest
        {
            RequestType = RequestType.GetClientResults,
            ClientId = clientId,
            SinceUtc = sinceUtc
        };

        return SendAsync(request);
    }

    public Task<ServiceResponse> AckAsync(string operationId)
    {
        var request = new ServiceRequest
        {
            RequestType = RequestType.Ack,
            OperationId = operationId
        };

        return SendAsync(request);
    }

    /// <inheritdoc/>
    public async Task<ServiceResponse> FetchAndAckResultsAsync(string clientId, DateTimeOffset? sinceUtc = null)
    {
        // The fetched results are returned unchanged; acknowledging them does not update the
        // statuses in this list.
        var results = await GetClientResultsAsync(clientId, sinceUtc);
        if (!results.Success || results.Tasks.Count == 0)
            return results;

        foreach (var task in results.Tasks)
        {
            // Terminal tasks are acknowledged one at a time in list order; if an Ack throws, the
            // remaining tasks stay unacknowledged and the exception propagates, and the log line
            // is written whatever the Ack reply says.
            if (task.Status is TaskStatus.Succeeded or TaskStatus.Failed or TaskStatus.TimedOut)
            {
                await AckAsync(task.OperationId);
                _loggerService.Info($"{clientId} | Результат подтвержден (Ack). OperationId={task.OperationId}");
            }
        }

        return results;
    }

    private async Task<ServiceResponse> SendAsync(ServiceRequest request)
    {
        // The token is applied once, before the loop, so every retry sends the same token.
        ApplyAuthToken(request);
        for (var attempt = 1; attempt <= _retryCount; attempt++)
        {
            var written = false;
            try
            {
                // The connection is fetched inside the try, so a failure to connect is retried in
                // the same way as a read or write failure.
                var connection = await _hub.GetConnectionAsync("SERVICE_SYSTEM_CONTROLLER", _connectTimeoutMs);

                // The lock keeps each write and its matching read together, so concurrent callers
                // on a shared connection cannot receive each other's replies.
                await connection.IoLock.WaitAsync();
                try
                {
                    var requestJson = JsonSerializer.Serialize(request, ServiceJson.Options);
                    await connection.Writer.WriteLineAsync(requestJson);
                    // From here on the request may have reached the controller, and a Submit is no
                    // longer retried.
                    written = true;
                    var responseJson = await connection.Reader.ReadLineAsync();
                    // A blank line or end of stream counts as a failed attempt and is retried,
                    // unless the request was a Submit.
                    if (string.IsNullOrWhiteSpace(responseJson))
                        throw new InvalidOperationException("Нет ответа от службы.");

                    return JsonSerializer.Deserialize<ServiceResponse>(responseJson, ServiceJson.Options)
                           ?? throw new InvalidOperationException("Некорректный ответ.");
                }
                finally
                {
                    connection.IoLock.Release();
                }
            }
            catch (Exception) when (written && request.RequestType == RequestType.Submit)
            {
                // A submit that already reached the controller is not sent again; the connection is
                // dropped so the next request reconnects.
                _hub.RemoveConnection("SERVICE_SYSTEM_CONTROLLER");
                throw;
            }
            catch (Exception) when (attempt < _retryCount)
            {
                // Dropping the cached connection makes the next attempt get a fresh one from the
                // hub; on the last attempt this filter is false and the exception propagates
                // unchanged.
                _hub.RemoveConnection("SERVICE_SYSTEM_CONTROLLER");
                await Task.Delay(_retryDelay);
            }
        }

        throw new InvalidOperationException("Не удалось подключиться к службе.");
    }

    private void ApplyAuthToken(ServiceRequest request)
    {
        // A token already set on the request is kept, and a blank shared secret leaves the field
        // untouched.
        if (!string.IsNullOrWhiteSpace(request.AuthToken))
            return;

        if (!string.IsNullOrWhiteSpace(_authToken))
            request.AuthToken = _authToken;
    }

    private static string GetSecretFingerprint(string secret)
    {
        // There are three outcomes: a blank secret gives "<empty>", one of up to 8 characters
        // gives "****", and a longer one gives the first 8 uppercase hex digits of its SHA-256
        // hash.
        if (string.IsNullOrWhiteSpace(secret))
            return "<empty>";

        if (secret.Length <= 8)
            return "****";

        var hash = SHA256.HashData(Encoding.UTF8.GetBytes(secret));
        return Convert.ToHexString(hash)[..8];
    }

    private static string SanitizeArgument(string argument)
    {
        // A null or blank argument logs as "-"; otherwise it is trimmed, and text over 200
        // characters is cut to its first 200 plus "...", so a 250-character argument logs as 203
        // characters.
        if (string.IsNullOrWhiteSpace(argument))
            return "-";

        var normalized = argument.Trim();
        if (normalized.Length <= 200)
            return normalized;

        return normalized[..200] + "...";
    }

    private static class ServiceJson
    {
        /// <summary>
        /// Web defaults give camelCase property names; this one static instance is shared by every
        /// serialize and deserialize call.
        /// </summary>
        public static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web)
        {
            PropertyNameCaseInsensitive = true,
        };
    }
}
