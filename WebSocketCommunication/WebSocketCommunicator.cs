using System;
using System.Diagnostics;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WebSocketCommunication
{
    /// <summary>
    /// Websocket client to the hospital server. Messages are text frames of
    /// <c>{"verb": "...", "object": ...}</c>. Once started it keeps reconnecting whenever the link
    /// drops, until disposed. The Message event runs on the receiving thread; a verb's handlers run on the
    /// context they were added on (see MessageHandlers).
    /// </summary>
    public class WebSocketCommunicator : IDisposable
    {
        private const string HospitalServerVerb = "hospital_server";

        private readonly Uri _uri;
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        private readonly SemaphoreSlim _sendLock = new SemaphoreSlim(1, 1);
        private readonly MessageHandlers _handlers = new MessageHandlers();
        private readonly TaskCompletionSource<bool> _firstAttempt = new TaskCompletionSource<bool>();
        private readonly object _startLock = new object();
        private volatile ClientWebSocket _socket;
        private Task _loop;
        private bool _disposed;

        public WebSocketCommunicator(string url)
        {
            if (url == null) throw new ArgumentNullException("url");
            _uri = new Uri(url);
            ReconnectDelay = TimeSpan.FromSeconds(3);
        }

        #region properties

        public string Url
        {
            get { return _uri.ToString(); }
        }

        /// <summary>
        /// The wait between a dropped (or failed) connection and the next attempt.
        /// </summary>
        public TimeSpan ReconnectDelay { get; set; }

        public bool IsConnected
        {
            get
            {
                var socket = _socket;
                return socket != null && socket.State == WebSocketState.Open;
            }
        }

        /// <summary>
        /// What the server last said in its <c>hospital_server</c> message; false while disconnected.
        /// </summary>
        public bool IsConnectedWithHospitalServer { get; private set; }

        #endregion

        #region events

        /// <summary>
        /// Raised for every message that arrives, before the verb's handlers.
        /// </summary>
        public event EventHandler<MessageEventArgs> Message;

        public event EventHandler Connected;

        public event EventHandler Disconnected;

        protected virtual void OnMessage(WebSocketMessage message)
        {
            var handler = Message;
            if (handler != null)
            {
                try
                {
                    handler(this, new MessageEventArgs(message));
                }
                catch (Exception e)
                {
                    Trace.WriteLine("WebSocketCommunicator: Message handler failed: " + e);
                }
            }
        }

        protected virtual void OnConnected()
        {
            var handler = Connected;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        protected virtual void OnDisconnected()
        {
            var handler = Disconnected;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #endregion

        /// <summary>
        /// Starts the connect-and-reconnect loop in the background (once; later calls do nothing).
        /// </summary>
        public void Start()
        {
            lock (_startLock)
            {
                if (_disposed) throw new ObjectDisposedException(GetType().Name);
                if (_loop == null)
                {
                    _loop = Task.Run(() => RunAsync(_cts.Token));
                }
            }
        }

        /// <summary>
        /// Starts the loop like <see cref="Start"/> and completes after the first attempt to connect:
        /// true when it connected. A failed first attempt is retried in the background.
        /// </summary>
        public Task<bool> Connect()
        {
            Start();
            return _firstAttempt.Task;
        }

        /// <summary>
        /// Sends <c>{"verb": verb, "object": obj}</c>. Throws InvalidOperationException when not connected.
        /// </summary>
        public Task Emit(string verb, object obj)
        {
            if (verb == null) throw new ArgumentNullException("verb");
            var message = new WebSocketMessage
            {
                Verb = verb,
                Object = MessageHandlers.ToToken(obj)
            };
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message, Formatting.None));
            var socket = _socket;
            if (socket == null || socket.State != WebSocketState.Open)
            {
                throw new InvalidOperationException("The websocket is not connected.");
            }
            return SendAsync(socket, bytes);
        }

        /// <summary>
        /// Calls the action with the payload of each message of that verb. T == object (dynamic) or a
        /// JToken type gets the JToken itself; any other T gets it through ToObject.
        /// </summary>
        public void On<T>(string verb, Action<T> action)
        {
            _handlers.Add(verb, action);
        }

        public void Remove<T>(string verb, Action<T> action)
        {
            _handlers.Remove(verb, action);
        }

        public void Dispose()
        {
            lock (_startLock)
            {
                if (_disposed) return;
                _disposed = true;
            }
            var socket = _socket;
            if (socket != null && socket.State == WebSocketState.Open)
            {
                try
                {
                    socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None)
                        .Wait(TimeSpan.FromSeconds(1));
                }
                catch
                {
                }
            }
            _cts.Cancel();
            try
            {
                if (_loop != null)
                {
                    _loop.Wait(TimeSpan.FromSeconds(2));
                }
            }
            catch
            {
            }
            _firstAttempt.TrySetResult(false);
        }

        #region private

        private async Task SendAsync(ClientWebSocket socket, byte[] bytes)
        {
            await _sendLock.WaitAsync(_cts.Token).ConfigureAwait(false);
            try
            {
                await socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, _cts.Token)
                    .ConfigureAwait(false);
            }
            finally
            {
                _sendLock.Release();
            }
        }

        private async Task RunAsync(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                var socket = new ClientWebSocket();
                var connected = false;
                try
                {
                    await socket.ConnectAsync(_uri, token).ConfigureAwait(false);
                    connected = true;
                    _socket = socket;
                    _firstAttempt.TrySetResult(true);
                    OnConnected();
                    await ReceiveAsync(socket, token).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    if (!token.IsCancellationRequested)
                    {
                        Trace.WriteLine("WebSocketCommunicator: " + e.Message);
                    }
                }
                finally
                {
                    _firstAttempt.TrySetResult(false);
                    if (connected)
                    {
                        _socket = null;
                        IsConnectedWithHospitalServer = false;
                        try
                        {
                            OnDisconnected();
                        }
                        catch (Exception e)
                        {
                            Trace.WriteLine("WebSocketCommunicator: Disconnected handler failed: " + e);
                        }
                    }
                    socket.Dispose();
                }
                try
                {
                    await Task.Delay(ReconnectDelay, token).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
            }
        }

        private async Task ReceiveAsync(ClientWebSocket socket, CancellationToken token)
        {
            var buffer = new byte[8192];
            using (var message = new MemoryStream())
            {
                while (socket.State == WebSocketState.Open && !token.IsCancellationRequested)
                {
                    var result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), token).ConfigureAwait(false);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        try
                        {
                            await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", token)
                                .ConfigureAwait(false);
                        }
                        catch
                        {
                        }
                        return;
                    }
                    message.Write(buffer, 0, result.Count);
                    if (!result.EndOfMessage) continue;
                    var bytes = message.ToArray();
                    message.SetLength(0);
                    if (result.MessageType == WebSocketMessageType.Text)
                    {
                        HandleText(Encoding.UTF8.GetString(bytes));
                    }
                }
            }
        }

        private void HandleText(string text)
        {
            WebSocketMessage message;
            try
            {
                var json = JToken.Parse(text) as JObject;
                if (json == null) return;
                var verb = json["verb"] as JValue;
                message = new WebSocketMessage
                {
                    Verb = verb != null ? verb.Value as string : null,
                    Object = json["object"] ?? JValue.CreateNull()
                };
            }
            catch (JsonException e)
            {
                Trace.WriteLine("WebSocketCommunicator: unreadable message: " + e.Message);
                return;
            }
            if (message.Verb == null) return;
            if (message.Verb == HospitalServerVerb)
            {
                var payload = message.Object as JObject;
                var connected = payload != null ? payload["connected"] : null;
                IsConnectedWithHospitalServer = connected == null || connected.Type != JTokenType.Boolean
                    || (bool)connected;
            }
            OnMessage(message);
            _handlers.Dispatch(message.Verb, message.Object);
        }

        #endregion
    }
}
