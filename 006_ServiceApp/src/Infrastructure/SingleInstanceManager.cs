using System.IO.Pipes;

namespace ServiceApp.Infrastructure;

/// <summary>
/// One primary instance per user. The primary holds a named mutex, and its pipe server takes the
/// requests of later processes: "activate" brings its window forward, "takeover" ends it so that the
/// new process becomes primary. Each request is answered with "ok".
/// </summary>
public sealed class SingleInstanceManager
{
    private const string ActivateCommand = "activate";
    private const string TakeoverCommand = "takeover";
    private const int ConnectTimeoutMs = 5000;
    private static readonly TimeSpan TakeoverTimeout = TimeSpan.FromSeconds(30);

    private readonly string _mutexName;
    private readonly string _pipeName;
    private Mutex _mutex;
    private bool _ownsMutex;
    private CancellationTokenSource _serverCancellation;
    private Action _activate;

    public SingleInstanceManager() : this("ServiceApp.SingleInstance." + Environment.UserName)
    {
    }

    internal SingleInstanceManager(string name)
    {
        _mutexName = @"Local\" + name;
        _pipeName = name;
    }

    /// <summary>
    /// True when this process is now the primary instance. Otherwise the primary is asked to come
    /// forward and false is returned; with takeOver the primary is asked to end instead, and this
    /// process waits for its place. The mutex is owned by the calling thread, which must also call
    /// Release. activate is not kept here: StartPipeServer takes the one the pipe server calls.
    /// </summary>
    public bool TryEnterAsPrimaryInstance(bool takeOver, Action activate)
    {
        _mutex = new Mutex(false, _mutexName);
        if (TryAcquire(TimeSpan.Zero))
            return true;

        if (!takeOver)
        {
            Send(ActivateCommand);
            Close();
            return false;
        }

        App.Logger.Info("Основной экземпляр приложения уступает место новому процессу.");
        Send(TakeoverCommand);
        if (TryAcquire(TakeoverTimeout))
            return true;

        App.Logger.Info("Основной экземпляр приложения не завершился вовремя.");
        Close();
        return false;
    }

    /// <summary>
    /// Answers later processes until Release. An activation calls activate on the server's thread.
    /// </summary>
    public void StartPipeServer(Action activate)
    {
        _activate = activate;
        _serverCancellation = new CancellationTokenSource();
        var cancellationToken = _serverCancellation.Token;
        Task.Run(() => ServeAsync(cancellationToken));
    }

    public void Release()
    {
        _serverCancellation?.Cancel();
        if (_ownsMutex)
        {
            _mutex.ReleaseMutex();
            _ownsMutex = false;
        }

        Close();
    }

    private bool TryAcquire(TimeSpan timeout)
    {
        try
        {
            _ownsMutex = _mutex.WaitOne(timeout);
        }
        catch (AbandonedMutexException)
        {
            // The previous primary ended without releasing it; the mutex is ours now.
            _ownsMutex = true;
        }

        return _ownsMutex;
    }

    private void Close()
    {
        _mutex?.Dispose();
        _mutex = null;
    }

    private void Send(string command)
    {
        try
        {
            using var client = new NamedPipeClientStream(".", _pipeName, PipeDirection.InOut);
            // The primary may still be starting and not listening yet.
            client.Connect(ConnectTimeoutMs);
            using var reader = new StreamReader(client, leaveOpen: true);
            using var writer = new StreamWriter(client, leaveOpen: true) { AutoFlush = true };
            writer.WriteLine(command);
            // Waits for the primary's answer.
            reader.ReadLine();
        }
        catch (Exception ex) when (ex is TimeoutException or IOException)
        {
            App.Logger.Info($"Основной экземпляр приложения не ответил на запрос {command}: {ex.Message}");
        }
    }

    private async Task ServeAsync(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            try
            {
                await using var server = new NamedPipeServerStream(_pipeName, PipeDirection.InOut, 1,
                    PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                await server.WaitForConnectionAsync(cancellationToken);
                using var reader = new StreamReader(server, leaveOpen: true);
                await using var writer = new StreamWriter(server, leaveOpen: true) { AutoFlush = true };
                var command = await reader.ReadLineAsync(cancellationToken);
                if (command != ActivateCommand && command != TakeoverCommand)
                    continue;

                await writer.WriteLineAsync("ok");
                if (command == ActivateCommand)
                {
                    _activate?.Invoke();
                    continue;
                }

                App.Logger.Info("Новый процесс приложения забирает роль основного экземпляра; завершение работы.");
                Environment.Exit(0);
            }
            catch (OperationCanceledException)
            {
                return;
            }
            catch (Exception ex)
            {
                App.Logger.Error("Ошибка канала единственного экземпляра приложения", ex);
            }
        }
    }
}
