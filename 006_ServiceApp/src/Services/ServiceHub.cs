/*
 * Runs a named-pipe hub that accepts local clients, checks a one-line JSON hello from each, and
 * keeps one live connection per client id. The constructor resolves the shared secret from
 * configuration and starts a background accept loop. Each accepted pipe is handed to a handshake
 * handler, which either rejects and closes the pipe or stores a ClientConnection. Callers then
 * poll GetConnectionAsync by client id, and the handshake handler, RemoveConnection and Dispose
 * all work on the same connection map.
 */
using System.Collections.Concurrent;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text.Json;
using Microsoft.Win32;
using Service.Sdk.Interface;
using Service.Sdk.Models;
using ServiceApp.Interfaces;
using ServiceApp.Models;
using ServiceApp.Models.ServiceHub;

namespace ServiceApp.Services;

public sealed class ServiceHub : IDisposable
{
    private const string _hubPipeName = "ServiceApp.Hub";
    /// <summary>
    /// Passed to the pipe as its instance limit, so at most this many server instances of the hub
    /// pipe can exist at once.
    /// </summary>
    private const int _maxPipeInstances = 10;
    /// <summary>
    /// Allowed gap between the client's hello timestamp and server time, in either direction.
    /// </summary>
    private static readonly TimeSpan _handshakeSkew = TimeSpan.FromMinutes(2);
    /// <summary>
    /// Ids are compared case-insensitively, so "utility" passes as well as "UTILITY".
    /// </summary>
    private static readonly HashSet<string> AllowedClientIds = new(StringComparer.OrdinalIgnoreCase)
    {
        _serviceClientId,
        _utilityClientIdExample
    };
    public const string _serviceClientId = "SERVICE_SYSTEM_CONTROLLER";
    public const string _utilityClientIdExample = "UTILITY";
    private readonly ILoggerService _loggerService;
    private readonly IAppConfigRepository _appConfigRepository;
    private readonly string _hubSharedSecret;
    private readonly Task _acceptTask;

    public string SharedSecret => _hubSharedSecret;
    /// <summary>
    /// Keyed case-insensitively like the allow list, so ids that differ only in case share one slot
    /// and a newer handshake replaces the older connection.
    /// </summary>
    private readonly ConcurrentDictionary<string, ClientConnection> _connections = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Used as a set of "clientId|reason" keys; only the keys matter and the byte value is ignored.
    /// </summary>
    private readonly ConcurrentDictionary<string, byte> _handshakeRejectLogDedup = new(StringComparer.OrdinalIgnoreCase);
    private readonly CancellationTokenSource _cts = new();

    public ServiceHub(ILoggerService loggerService, IAppConfigRepository appConfigRepository)
    {
        _loggerService = loggerService;
        _appConfigRepository = appConfigRepository;
        // Resolved before the accept loop starts, so every handshake is checked against this
        // value.
        _hubSharedSecret = ResolveHubSharedSecret();
        _loggerService.Info($"Хаб ServiceSystem запущен и ожидает подключения. Secret={GetSecretFingerprint(_hubSharedSecret)}");
        _acceptTask = Task.Run(() => AcceptLoopAsync(_cts.Token));
    }

    /// <summary>
    /// Polls the map every 100 ms until a connected entry appears or the deadline passes. With
    /// timeoutMs 250, checks run at about 0, 100 and 200 ms before it throws; with zero or a
    /// negative value the loop never runs and it throws at once.
    /// </summary>
    public async Task<ClientConnection> GetConnectionAsync(string clientId, int timeoutMs, CancellationToken cancellationToken = default)
    {
        var stopAt = DateTimeOffset.UtcNow.AddMilliseconds(timeoutMs);
        while (DateTimeOffset.UtcNow < stopAt)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (_connections.TryGetValue(clientId, out var connection) && connection.IsConnected)
            {
                return connection;
            }

            // Cancellation during the wait surfaces as OperationCanceledException instead of the
            // InvalidOperationException below.
            await Task.Delay(100, cancellationToken);
        }

        throw new InvalidOperationException("Служба не подключена к хаб-каналу.");
    }

    /// <summary>
    /// Every exception, cancellation included, is turned into false.
    /// </summary>
    public async Task<bool> IsClientConnectedAsync(string clientId, int timeoutMs, CancellationToken cancellationToken = default)
    {
        try
        {
            await GetConnectionAsync(clientId, timeoutMs, cancellationToken);
            return true;
        }
        catch
        {
            return false;
        }
    }

    public void RemoveConnection(string clientId)
    {
        if (_connections.TryRemove(clientId, out var connection))
        {
            connection.Dispose();
        }
        // Clearing the dedup keys lets the next failed handshake from this client be logged again.
        ResetHandshakeRejectLogState(clientId);
    }

    /// <summary>
    /// Creates one pipe instance per pass, waits for a client on it, hands it off, and loops to
    /// open the next instance, so new clients can connect while earlier handshakes are still
    /// running.
    /// </summary>
    private async Task AcceptLoopAsync(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            NamedPipeServerStream? server = null;
            try
            {
                // The ACL grants the process's own user full control and LocalSystem read/write.
                var pipeSecurity = new PipeSecurity();
                var currentIdentity = WindowsIdentity.GetCurrent();
                var currentUser = currentIdentity.User;
                if (currentUser != null)
                {
                    pipeSecurity.AddAccessRule(new PipeAccessRule(
                        currentUser,
                        PipeAccessRights.FullControl,
                        AccessControlType.Allow));
                }

                pipeSecurity.AddAccessRule(new PipeAccessRule(
                    new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null),
                    PipeAccessRights.ReadWrite,
                    AccessControlType.Allow));

                server = NamedPipeServerStreamAcl.Create(
                    _hubPipeName,
                    PipeDirection.InOut,
                    _maxPipeInstances,
                    PipeTransmissionMode.Message,
                    PipeOptions.Asynchronous,
                    inBufferSize: 4096,
                    outBufferSize: 4096,
                    pipeSecurity,
                    HandleInheritability.None);

                await server.WaitForConnectionAsync(cancellationToken);
                // Handshake runs in the background; the loop does not await it.
                _ = Task.Run(() => HandleClientAsync(server, cancellationToken), cancellationToken);
            }
            catch (OperationCanceledException)
            {
                server?.Dispose();
                break;
            }
            catch (Exception ex)
            {
                server?.Dispose();
                _loggerService.Error("Ошибка принятия подключения к хаб-каналу", ex);
                // Pause before building a new pipe instance after an error.
                await Task.Delay(TimeSpan.FromSeconds(1), cancellationToken);
            }
        }
    }

    /// <summary>
    /// Reads exactly one line as the hello. The checks run in a fixed order: empty, unparsable,
    /// missing id, id not allowed, stale timestamp, then the HMAC. Every rejection replies with a
    /// HelloAck and closes the pipe. On success the reader, writer and stream stay open and go into
    /// the ClientConnection.
    /// </summary>
    private async Task HandleClientAsync(NamedPipeServerStream server, CancellationToken cancellationToken)
    {
        // leaveOpen keeps the pipe usable once the reader and writer are passed into
        // ClientConnection.
        var reader = new StreamReader(server, System.Text.Encoding.UTF8, detectEncodingFromByteOrderMarks: true, bufferSize: -1, leaveOpen: true);
        // AutoFlush makes each acknowledgement line reach the client as soon as it is written.
        var writer = new StreamWriter(server, System.Text.Encoding.UTF8, bufferSize: -1, leaveOpen: true) { AutoFlush = true };
        try
        {
            var helloLine = await reader.ReadLineAsync();
            if (string.IsNullOrWhiteSpace(helloLine))
            {
                await SendHelloAckAsync(writer, accepted: false, message: "Пустое Hello-сообщение.");
                DisposeConnection(server, reader, writer);
                return;
            }

            var hello = JsonSerializer.Deserialize<HelloMessage>(helloLine, ServiceJson.Options);
            if (hello == null)
            {
                await SendHelloAckAsync(writer, accepted: false, message: "Некорректное Hello-сообщение.");
                DisposeConnection(server, reader, writer);
                return;
            }

            if (string.IsNullOrWhiteSpace(hello.ClientId))
            {
                await SendHelloAckAsync(writer, accepted: false, message: "ClientId обязателен.");
                DisposeConnection(server, reader, writer);
                return;
            }

            if (!AllowedClientIds.Contains(hello.ClientId))
            {
                await SendHelloAckAsync(writer, accepted: false, message: "Неизвестный ClientId.");
                DisposeConnection(server, reader, writer);
                return;
            }

            // Duration() makes the check symmetric: a timestamp 3 minutes old fails, and one 90
            // seconds in the future passes.
            if ((DateTimeOffset.UtcNow - hello.TimestampUtc).Duration() > _handshakeSkew)
            {
                await SendHelloAckAsync(writer, accepted: false, message: "Устаревшее Hello-сообщение.");
                DisposeConnection(server, reader, writer);
                return;
            }

            if (string.IsNullOrWhiteSpace(hello.Hmac))
            {
                if (string.Equals(hello.ClientId, _serviceClientId, StringComparison.OrdinalIgnoreCase))
                {
                    await SendHelloAckAsync(writer, accepted: true, message: "BOOTSTRAP", sharedSecret: _hubSharedSecret);
                    _loggerService.Info("Bootstrap: передан секрет хаба службе.");
                    DisposeConnection(server, reader, writer);
                    return;
                }

                LogHandshakeRejectOnce(hello.ClientId, "missing_hmac", "Handshake отклонен: отсутствует HMAC");
                await SendHelloAckAsync(writer, accepted: false, message: "Подпись HMAC обязательна.");
                DisposeConnection(server, reader, writer);
                return;
            }

            // The signed string must be rebuilt exactly as the client built it, so nonce and
            // timestamp come from the hello unchanged.
            var data = BuildHelloData(hello.ClientId, hello.Nonce, hello.TimestampUtc);
            var actualHmac = ComputeHmac(_hubSharedSecret, data);
            if (!string.Equals(actualHmac, hello.Hmac, StringComparison.Ordinal))
            {
                LogHandshakeRejectOnce(hello.ClientId, "invalid_hmac", "Handshake отклонен: неверный HMAC");
                await SendHelloAckAsync(writer, accepted: false, message: "Неверная подпись HMAC.");
                DisposeConnection(server, reader, writer);
                return;
            }

            var connection = new ClientConnection(hello.ClientId, server, reader, writer);
            // The earlier connection for this id is disposed before being replaced, so its pipe
            // does not stay open.
            if (_connections.TryGetValue(hello.ClientId, out var previous))
            {
                previous.Dispose();
            }

            _connections[hello.ClientId] = connection;
            // A successful handshake ends the current run of rejections, so later failures are
            // logged again.
            ResetHandshakeRejectLogState(hello.ClientId);
            await SendHelloAckAsync(writer, accepted: true, message: "OK");
            _loggerService.Info($"Подключен клиент: {hello.ClientId}");
        }
        catch (Exception ex)
        {
            _loggerService.Error("Ошибка обработки клиента в хаб-канале", ex);
            DisposeConnection(server, reader, writer);
        }
    }

    /// <summary>
    /// Sends one JSON line; SharedSecret is an empty string rather than null when none is given.
    /// </summary>
    private static async Task SendHelloAckAsync(StreamWriter writer, bool accepted, string message, string? sharedSecret = null)
    {
        var ack = JsonSerializer.Serialize(
            new HelloAckMessage
            {
                Type = "HelloAck",
                Accepted = accepted,
                Message = message,
                SharedSecret = sharedSecret ?? string.Empty
            },
            ServiceJson.Options);
        await writer.WriteLineAsync(ack);
    }

    /// <summary>
    /// Each dispose is wrapped on its own so a failure in one still lets the others run.
    /// </summary>
    private static void DisposeConnection(NamedPipeServerStream server, StreamReader reader, StreamWriter writer)
    {
        try { writer.Dispose(); } catch { }
        try { reader.Dispose(); } catch { }
        try { server.Dispose(); } catch { }
    }

    /// <summary>
    /// Produces "clientId|nonce|" followed by the round-trip "O" form of the UTC time. Converting
    /// to UtcDateTime first means the same instant gives the same string whatever offset the sender
    /// used.
    /// </summary>
    private static string BuildHelloData(string clientId, string nonce, DateTimeOffset timestampUtc)
    {
        return $"{clientId}|{nonce}|{timestampUtc.UtcDateTime:O}";
    }

    /// <summary>
    /// The key is the UTF-8 bytes of the secret; the 32-byte SHA-256 HMAC is returned as 44 Base64
    /// characters.
    /// </summary>
    private static string ComputeHmac(string secret, string data)
    {
        using var hmac = new HMACSHA256(System.Text.Encoding.UTF8.GetBytes(secret));
        var hash = hmac.ComputeHash(System.Text.Encoding.UTF8.GetBytes(data));
        return Convert.ToBase64String(hash);
    }

    /// <summary>
    /// TryAdd succeeds only for the first occurrence of a client and reason pair, so repeated
    /// identical rejections log once until ResetHandshakeRejectLogState removes the key.
    /// </summary>
    private void LogHandshakeRejectOnce(string clientId, string reason, string message)
    {
        var key = $"{clientId}|{reason}";
        if (_handshakeRejectLogDedup.TryAdd(key, 0))
        {
            _loggerService.Info($"{message}. ClientId={clientId}");
        }
    }

    /// <summary>
    /// Removes only the two reasons LogHandshakeRejectOnce is called with.
    /// </summary>
    private void ResetHandshakeRejectLogState(string clientId)
    {
        _handshakeRejectLogDedup.TryRemove($"{clientId}|missing_hmac", out _);
        _handshakeRejectLogDedup.TryRemove($"{clientId}|invalid_hmac", out _);
    }

    /// <summary>
    /// Uses the hub secret if set, otherwise the auth token, otherwise a generated token. Then, if
    /// either field is empty or the two differ, both are set to the chosen value and saved. For
    /// example, hub secret "a" and token "b" leave "a" in both; two equal non-empty values skip the
    /// save.
    /// </summary>
    private string ResolveHubSharedSecret()
    {
        var config = _appConfigRepository.Load();
        var configured = !string.IsNullOrWhiteSpace(config.ServiceSystemHubSecret)
            ? config.ServiceSystemHubSecret
            : config.ServiceSystemAuthToken;
        if (string.IsNullOrWhiteSpace(configured))
        {
            configured = GenerateDeviceToken();
        }

        if (string.IsNullOrWhiteSpace(config.ServiceSystemHubSecret)
            || string.IsNullOrWhiteSpace(config.ServiceSystemAuthToken)
            || !string.Equals(config.ServiceSystemHubSecret, config.ServiceSystemAuthToken, StringComparison.Ordinal))
        {
            config.ServiceSystemHubSecret = configured;
            config.ServiceSystemAuthToken = configured;
            _appConfigRepository.Save(config);
            _loggerService.Info("Сгенерирован новый секрет хаба ServiceSystem.");
        }

        return configured;
    }

    /// <summary>
    /// Hashes a fixed prefix plus the registry MachineGuid with SHA-256 and returns it as Base64.
    /// When that value cannot be read, it returns 32 random bytes as Base64 instead.
    /// </summary>
    private static string GenerateDeviceToken()
    {
        var machineGuid = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Cryptography", "MachineGuid", null) as string;
        if (string.IsNullOrWhiteSpace(machineGuid))
        {
            var fallback = new byte[32];
            RandomNumberGenerator.Fill(fallback);
            return Convert.ToBase64String(fallback);
        }

        var seed = $"SASystemController|{machineGuid}";
        var hash = SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(seed));
        return Convert.ToBase64String(hash);
    }

    /// <summary>
    /// Short secrets are fully masked. Longer ones show only the first and last four characters, so
    /// a 44-character Base64 secret appears as "abcd...wxyz".
    /// </summary>
    private static string GetSecretFingerprint(string secret)
    {
        if (string.IsNullOrWhiteSpace(secret))
        {
            return "<empty>";
        }

        if (secret.Length <= 8)
        {
            return "****";
        }

        return $"{secret[..4]}...{secret[^4..]}";
    }

    /// <summary>
    /// Cancelling the token stops the accept loop and the handshake tasks it started, then disposes
    /// every stored connection.
    /// </summary>
    public void Dispose()
    {
        _cts.Cancel();
        foreach (var connection in _connections)
        {
            connection.Value.Dispose();
        }
    }

    private static class ServiceJson
    {
        /// <summary>
        /// Web defaults read and write camelCase property names.
        /// </summary>
        public static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web)
        {
            PropertyNameCaseInsensitive = true
        };
    }
}
