/*
 * Links two terminals over TCP. Start makes the Slave listen or sets the Master looping on
 * connect. Each accepted or connected socket becomes the current link in RunLinkAsync, whose lines
 * HandleLine parses and passes to MessageHandlers by channel. One lock guards _client, _writer,
 * _started and _disposed, and Send writes through _writer under it. A link is cleared only by the
 * loop that made it current, which then raises Disconnected. Dispose cancels the token, stops the
 * listener and closes the current socket so that pending accepts and reads end.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebSocketCommunication;

namespace PanaceaLib.MasterSlave
{
    /// <summary>
    /// The TCP link to the paired terminal, one JSON object a line: <c>{"channel": "...", "object": ...}</c>.
    /// The Slave listens on the port; the Master connects to host:port and reconnects when the link
    /// drops. Handlers run on the context they were added on (see MessageHandlers); the events on the link's threads.
    /// </summary>
    public class BoundTerminal : IDisposable
    {
        private readonly MessageHandlers _handlers = new MessageHandlers();
        /// <summary>
        /// Cancelled only by Dispose; its token ends the accept, connect and read loops and the
        /// reconnect wait.
        /// </summary>
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        private readonly object _lock = new object();
        private TcpListener _listener;
        /// <summary>
        /// _client and _writer are set together when a link becomes current and cleared together
        /// when it ends; IsConnected just checks _writer.
        /// </summary>
        private TcpClient _client;
        private StreamWriter _writer;
        /// <summary>
        /// Never reset, so Start does its work only once.
        /// </summary>
        private bool _started;
        private bool _disposed;

        public BoundTerminal(string hostName, int port, TerminalRelation relation)
        {
            HostName = hostName;
            Port = port;
            Relation = relation;
            ReconnectDelay = TimeSpan.FromSeconds(3);
        }

        #region properties

        public string HostName { get; private set; }

        public int Port { get; private set; }

        public TerminalRelation Relation { get; private set; }

        /// <summary>
        /// The Master's wait between a dropped (or failed) connection and the next attempt.
        /// </summary>
        public TimeSpan ReconnectDelay { get; set; }

        public bool IsConnected
        {
            get
            {
                lock (_lock)
                {
                    return _writer != null;
                }
            }
        }

        #endregion

        #region events

        public event EventHandler Connected;

        public event EventHandler Disconnected;

        private void Raise(EventHandler handler, string name)
        {
            if (handler == null) return;
            try
            {
                handler(this, EventArgs.Empty);
            }
            catch (Exception e)
            {
                Trace.WriteLine("BoundTerminal: " + name + " handler failed: " + e);
            }
        }

        #endregion

        /// <summary>
        /// The Slave starts listening (the port is bound when this returns); the Master starts its
        /// connect-and-reconnect loop. Later calls do nothing.
        /// </summary>
        public void Start()
        {
            lock (_lock)
            {
                if (_disposed) throw new ObjectDisposedException(GetType().Name);
                if (_started) return;
                _started = true;
                if (Relation == TerminalRelation.Slave)
                {
                    // IPAddress.Any accepts the Master on every local interface.
                    _listener = new TcpListener(IPAddress.Any, Port);
                    _listener.Start();
                }
            }
            if (Relation == TerminalRelation.Slave)
            {
                // Both loops run on the thread pool and their tasks are not kept; they end through
                // the token.
                Task.Run(() => ListenAsync(_cts.Token));
            }
            else
            {
                Task.Run(() => ConnectAsync(_cts.Token));
            }
        }

        /// <summary>
        /// Sends the object on the channel; returns false (and sends nothing) when not connected.
        /// </summary>
        public bool Send(string channel, object obj)
        {
            if (channel == null) throw new ArgumentNullException("channel");
            // The message is built and serialized outside the lock so only the write itself is
            // serialized across threads.
            var message = new JObject
            {
                ["channel"] = channel,
                ["object"] = MessageHandlers.ToToken(obj)
            };
            // Formatting.None keeps the whole message on one line, which the peer's ReadLine
            // framing needs; Send("volume", x) writes {"channel":"volume","object":...} followed
            // by "\n".
            var line = message.ToString(Formatting.None);
            lock (_lock)
            {
                if (_writer == null) return false;
                try
                {
                    _writer.WriteLine(line);
                    // Without Flush the StreamWriter could keep short messages in its buffer
                    // instead of putting them on the socket.
                    _writer.Flush();
                    return true;
                }
                catch (Exception e)
                {
                    Trace.WriteLine("BoundTerminal: send failed: " + e.Message);
                    // The read loop notices the broken link, drops it and raises Disconnected.
                    CloseClient(_client);
                    return false;
                }
            }
        }

        /// <summary>
        /// Calls the action with the payload of each message on the channel. T == object (dynamic)
        /// or a JToken type gets the JToken itself; any other T gets it through ToObject.
        /// </summary>
        public void On<T>(string channel, Action<T> action)
        {
            _handlers.Add(channel, action);
        }

        public void Off<T>(string channel, Action<T> action)
        {
            _handlers.Remove(channel, action);
        }

        public void Dispose()
        {
            TcpClient client;
            lock (_lock)
            {
                if (_disposed) return;
                _disposed = true;
                // The client is taken under the lock and closed outside it.
                client = _client;
            }
            // Cancelling before the stop and close means the accept, connect and read loops see
            // the token set when their pending call throws, so they return quietly instead of
            // tracing or retrying.
            _cts.Cancel();
            if (_listener != null)
            {
                try
                {
                    _listener.Stop();
                }
                catch
                {
                }
            }
            CloseClient(client);
        }

        #region private

        private async Task ListenAsync(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                TcpClient client;
                try
                {
                    client = await _listener.AcceptTcpClientAsync().ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    // Stopping the listener in Dispose makes the accept throw; the token check
                    // tells that apart from other failures, which are traced and retried at once.
                    if (token.IsCancellationRequested) return;
                    Trace.WriteLine("BoundTerminal: accept failed: " + e.Message);
                    continue;
                }
                // One peer at a time: a new connection from the Master replaces the old one.
                TcpClient previous;
                lock (_lock)
                {
                    previous = _client;
                }
                // Whether the old link raises Disconnected depends on whether the new one has
                // already become current when the old read loop ends.
                CloseClient(previous);
                // Not awaited, so the loop goes straight back to accepting while the link is read.
                var _ = Task.Run(() => RunLinkAsync(client, token));
            }
        }

        private async Task ConnectAsync(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                // A new TcpClient for each attempt, because a closed one can't connect again.
                var client = new TcpClient();
                try
                {
                    await client.ConnectAsync(HostName, Port).ConfigureAwait(false);
                    // Returns only when the link ends; the loop then waits ReconnectDelay and
                    // dials again, so with the default a down Slave is tried about every 3 seconds
                    // plus the time the connect takes.
                    await RunLinkAsync(client, token).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    // A failed connect lands here; its socket is closed since no link took it.
                    CloseClient(client);
                    if (token.IsCancellationRequested) return;
                    Trace.WriteLine("BoundTerminal: connect failed: " + e.Message);
                }
                try
                {
                    // Cancellation during the wait throws, which ends the loop without another
                    // attempt.
                    await Task.Delay(ReconnectDelay, token).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Makes the client the current link, reads its lines until it ends, then drops it.
        /// </summary>
        private async Task RunLinkAsync(TcpClient client, CancellationToken token)
        {
            // NoDelay sends each short line at once without batching, and KeepAlive lets the OS
            // notice a peer that vanished without closing, so the read eventually fails.
            client.NoDelay = true;
            client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
            var stream = client.GetStream();
            // No byte-order mark, so the first line the peer reads starts directly with the JSON.
            var utf8 = new UTF8Encoding(false);
            lock (_lock)
            {
                // A link that finishes connecting after Dispose is closed here and never becomes
                // current, so Connected is not raised for it.
                if (_disposed)
                {
                    CloseClient(client);
                    return;
                }
                _client = client;
                // NewLine is "\n" so every message ends the same way whatever the platform's
                // default line ending.
                _writer = new StreamWriter(stream, utf8) { NewLine = "\n" };
            }
            Raise(Connected, "Connected");
            try
            {
                using (var reader = new StreamReader(stream, utf8))
                {
                    while (!token.IsCancellationRequested)
                    {
                        var line = await reader.ReadLineAsync().ConfigureAwait(false);
                        // A null line means the peer closed its end; leaving the loop lets the
                        // finally drop the link.
                        if (line == null) break;
                        HandleLine(line);
                    }
                }
            }
            catch (Exception e)
            {
                // A read that ends because Dispose closed the socket is not traced.
                if (!token.IsCancellationRequested)
                {
                    Trace.WriteLine("BoundTerminal: link failed: " + e.Message);
                }
            }
            finally
            {
                var wasCurrent = false;
                lock (_lock)
                {
                    // If a newer accepted link has already replaced this one, its fields are left
                    // alone and no Disconnected is raised for the old one.
                    if (_client == client)
                    {
                        _client = null;
                        _writer = null;
                        wasCurrent = true;
                    }
                }
                CloseClient(client);
                if (wasCurrent)
                {
                    Raise(Disconnected, "Disconnected");
                }
            }
        }

        private void HandleLine(string line)
        {
            // Blank lines, lines that aren't JSON, JSON that isn't an object, and objects without
            // a string channel are all skipped, so one bad line never ends the link.
            if (string.IsNullOrWhiteSpace(line)) return;
            JObject message;
            try
            {
                message = JToken.Parse(line) as JObject;
            }
            catch (JsonException e)
            {
                Trace.WriteLine("BoundTerminal: unreadable line: " + e.Message);
                return;
            }
            if (message == null) return;
            var channelValue = message["channel"] as JValue;
            // For {"channel":5} the JValue holds a number, not a string, so channel is null and
            // the line is dropped.
            var channel = channelValue != null ? channelValue.Value as string : null;
            if (channel == null) return;
            // A message with no "object" key passes null as the payload.
            _handlers.Dispatch(channel, message["object"]);
        }

        private static void CloseClient(TcpClient client)
        {
            // Errors from Close are swallowed because this runs from catch, finally and Dispose
            // paths, where the socket may already be closed.
            if (client == null) return;
            try
            {
                client.Close();
            }
            catch
            {
            }
        }

        #endregion
    }
}
