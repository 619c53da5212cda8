/*
 * One client's named-pipe server stream with its reader and writer; IoLock is a one-slot semaphore
 * for serializing pipe I/O.
 */
using System.IO.Pipes;

namespace Service.Sdk.Models.ServiceHub;

public sealed class ClientConnection
{
    public ClientConnection(
        string clientId,
        NamedPipeServerStream pipe,
        StreamReader reader,
        StreamWriter writer)
    {
        ClientId = clientId;
        Pipe = pipe;
        Reader = reader;
        Writer = writer;
    }

    public string ClientId { get; }
    public NamedPipeServerStream Pipe { get; }
    public StreamReader Reader { get; }
    public StreamWriter Writer { get; }

    public SemaphoreSlim IoLock { get; } = new(1, 1);

    public bool IsConnected => Pipe.IsConnected;

    public void Dispose()
    {
        // Disposing the writer first flushes any buffered text before the stream is released; each
        // try block swallows its own exception, so the later disposals still run.
        try { Writer.Dispose(); } catch { }
        try { Reader.Dispose(); } catch { }
        try { Pipe.Dispose(); } catch { }
    }
}
