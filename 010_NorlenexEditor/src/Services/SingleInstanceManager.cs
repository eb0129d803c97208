/*
 * Keeps a single editor process: the process that acquires the exclusive lock is first and listens
 * on a Unix domain socket, and later processes can pass their command-line arguments to it. A
 * message is a series of newline-separated encoded lines ended by "__END__", and the listener
 * answers "OK". Received arguments go to SecondInstanceActivated subscribers, or are buffered
 * under _sync until the first subscriber is added and then replayed to it. Nothing is received
 * until StartServer runs on the first instance, and Dispose stops listening and releases the lock.
 */
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using norlenex.Util;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace norlenex.Editor.Services;

public sealed class SingleInstanceManager : IDisposable
{
    private readonly SingleInstanceExclusiveLock _lock;
    private CancellationTokenSource? _cts;
    private Socket? _listenSocket;
    private Action<string[]>? _secondInstanceActivated;
    private readonly object _sync = new();
    private readonly List<string[]> _pendingActivations = new();
    private bool _disposed;

    public bool IsFirstInstance { get; }

    public event Action<string[]>? SecondInstanceActivated
    {
        add
        {
            List<string[]>? pending = null;
            lock (_sync)
            {
                // The handler is attached and the buffer drained inside one lock, so an activation
                // arriving at the same moment is either buffered and replayed here or delivered to
                // the new handler, never lost between the two.
                _secondInstanceActivated += value;
                if (_pendingActivations.Count > 0)
                {
                    pending = new List<string[]>(_pendingActivations);
                    _pendingActivations.Clear();
                }
            }

            // Buffered arguments are replayed only to the handler just added, outside the lock, so
            // handler code never runs while _sync is held; later subscribers do not see them.
            if (pending == null || value == null) return;
            foreach (string[] args in pending)
            {
                try
                {
                    value(args);
                }
                catch (Exception ex)
                {
                    Log.Error($"Replay second-instance args failed: {ex.Message}");
                }
            }
        }
        remove
        {
            lock (_sync)
            {
                _secondInstanceActivated -= value;
            }
        }
    }

    public SingleInstanceManager()
    {
        _lock = SingleInstanceExclusiveLock.TryAcquire(SingleInstancePaths.LockFilePath);
        IsFirstInstance = _lock != null;
    }

    public void StartServer()
    {
        // Only the first instance listens, and a second call is ignored because _cts is already
        // set.
        if (!IsFirstInstance || _cts != null) return;
        _cts = new CancellationTokenSource();
        var token = _cts.Token;
        _ = Task.Run(() => ListenLoopAsync(token), token);
    }

    public static bool TryNotifyRunningInstance(string[] args)
    {
        var encoded = SingleInstanceProtocol.Encode(args);
        // Up to 30 attempts; each exception waits 100 ms, so a listener that is still starting has
        // about three seconds to appear.
        for (int attempt = 0; attempt < 30; attempt++)
        {
            try
            {
                using var socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.IP);
                socket.Connect(CreateEndPoint());
                socket.SendTimeout = 2000;
                socket.ReceiveTimeout = 2000;
                using var networkStream = new NetworkStream(socket, ownsSocket: false);
                using var writer = new StreamWriter(networkStream, Utf8NoBom)
                {
                    AutoFlush = true,
                    NewLine = "\n"
                };
                using var reader = new StreamReader(networkStream, Utf8NoBom);
                foreach (var line in encoded)
                    writer.WriteLine(line);
                writer.WriteLine("__END__");
                // A reply other than "OK", including a closed connection that reads as null,
                // starts the next attempt without the 100 ms pause.
                var response = reader.ReadLine();
                if (string.Equals(response, "OK", StringComparison.Ordinal))
                    return true;
            }
            catch (SocketException)
            {
                Thread.Sleep(100);
            }
            catch (IOException)
            {
                Thread.Sleep(100);
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to notify running instance: {ex.Message}");
                Thread.Sleep(100);
            }
        }

        Log.Error("Failed to notify running instance after retries.");
        return false;
    }

    private static UnixDomainSocketEndPoint CreateEndPoint()
        => new(SingleInstancePaths.AbstractSocketName);

    private void RaiseActivated(string[] args)
    {
        Action<string[]>? handler;
        lock (_sync)
        {
            handler = _secondInstanceActivated;
            if (handler == null)
            {
                _pendingActivations.Add(args);
                Log.Debug($"Buffered second-instance activation, args={args.Length}");
                return;
            }
        }

        try
        {
            // Runs on HandleClient's thread-pool thread, not the UI thread; exceptions are logged
            // here so the reply to the sender is still written.
            handler(args);
        }
        catch (Exception ex)
        {
            Log.Error($"SecondInstanceActivated handler failed: {ex.Message}");
        }
    }

    private async Task ListenLoopAsync(CancellationToken token)
    {
        try
        {
            _listenSocket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.IP);
            // If Bind or Listen throws, the error is logged and the loop ends, so this process
            // never receives activations.
            _listenSocket.Bind(CreateEndPoint());
            _listenSocket.Listen(16);
            Log.Debug($"SingleInstance socket listening: abstract {SingleInstancePaths.AbstractSocketName.TrimStart('\0')}");
        }
        catch (Exception ex)
        {
            Log.Error($"Failed to start single-instance socket: {ex}");
            return;
        }

        while (!token.IsCancellationRequested)
        {
            Socket? accepted = null;
            try
            {
                accepted = await _listenSocket!.AcceptAsync(token).ConfigureAwait(false);
                var client = accepted;
                // Each client is served on its own task so a slow sender does not hold up further
                // accepts; clearing accepted hands ownership to HandleClient so the catch below
                // cannot dispose it.
                _ = Task.Run(() => HandleClient(client, token), token);
                accepted = null;
            }
            catch (OperationCanceledException)
            {
                break;
            }
            catch (Exception ex)
            {
                // During Dispose the token is already cancelled, so an accept failure is not
                // logged and the cancelled delay below ends the loop; otherwise the 200 ms delay
                // keeps repeated errors from spinning.
                try { accepted?.Dispose(); } catch { }
                if (!token.IsCancellationRequested)
                    Log.Error($"SingleInstance accept error: {ex.Message}");
                try
                {
                    await Task.Delay(200, token).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
            }
        }
    }

    private void HandleClient(Socket client, CancellationToken token)
    {
        try
        {
            client.SendTimeout = 2000;
            client.ReceiveTimeout = 2000;
            using (client)
            using (var networkStream = new NetworkStream(client, ownsSocket: false))
            using (var reader = new StreamReader(networkStream, Utf8NoBom))
            using (var writer = new StreamWriter(networkStream, Utf8NoBom)
            {
                AutoFlush = true,
                NewLine = "\n"
            })
            {
                var encodedLines = new List<string>();
                while (!token.IsCancellationRequested)
                {
                    var line = reader.ReadLine();
                    if (line == null) break;
                    // Whitespace and a stray byte-order mark are stripped and blank lines skipped,
                    // so only payload lines and the terminator count.
                    var trimmed = line.Trim().TrimStart('\uFEFF');
                    if (trimmed.Length == 0) continue;
                    if (trimmed == "__END__") break;
                    encodedLines.Add(trimmed);
                }
                var args = SingleInstanceProtocol.Decode(encodedLines);
                Log.Debug($"Second-instance message received, args={args.Length}");
                // Handlers run before "OK" is written, so a handler that takes longer than the
                // sender's 2000 ms receive timeout makes the sender's read fail.
                RaiseActivated(args);
                try
                {
                    writer.WriteLine("OK");
                }
                catch { }
            }
        }
        catch (Exception ex)
        {
            if (!token.IsCancellationRequested)
                Log.Error($"SingleInstance handle client error: {ex.Message}");
        }
    }

    private static readonly Encoding Utf8NoBom = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false);

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        // Cancelling first makes errors caused by closing the socket count as shutdown rather than
        // being logged; the lock is released last, after the socket is closed.
        try { _cts?.Cancel(); } catch { }
        try { _listenSocket?.Close(); } catch { }
        try { _listenSocket?.Dispose(); } catch { }
        _listenSocket = null;
        try { _cts?.Dispose(); } catch { }
        _cts = null;
        try { _lock?.Dispose(); } catch { }
    }
}
