/*
 * Holds one client's named-pipe server stream with its reader and writer. IoLock admits one holder
 * at a time. IsConnected reads the pipe directly.
 */
using System.IO.Pipes;

namespace ServiceApp.Models.ServiceHub;

public sealed class ClientConnection
{
    public ClientConnection(string clientId, NamedPipeServerStream pipe, StreamReader reader, StreamWriter writer)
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
        // Writer, then reader, then pipe; each step swallows its own exception so the later ones
        // still run.
        try { Writer.Dispose(); } catch { }
        try { Reader.Dispose(); } catch { }
        try { Pipe.Dispose(); } catch { }
    }
}
