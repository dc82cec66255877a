using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using WebSocketCommunication;
using Xunit;

namespace Panacea.Tests
{
    [Collection("server")]
    public class WebSocketTests : IDisposable
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);
        private readonly WebSocketCommunicator _socket;
        private readonly ConcurrentQueue<WebSocketMessage> _messages = new ConcurrentQueue<WebSocketMessage>();

        public WebSocketTests(StandInServer server)
        {
            _socket = new WebSocketCommunicator(server.Url.Replace("http://", "ws://") + "ws")
            {
                ReconnectDelay = TimeSpan.FromMilliseconds(200)
            };
            _socket.Message += (sender, e) => _messages.Enqueue(e.Message);
            // Wait returns false after 10 s, so a failed connect fails the test instead of hanging
            // it.
            Assert.True(_socket.Connect().Wait(Timeout));
            Assert.True(_socket.IsConnected);
        }

        [Fact]
        public async Task EmittedMessageComesBackToOnAndMessage()
        {
            var typed = new TaskCompletionSource<Note>();
            var untyped = new TaskCompletionSource<string>();
            // Two handlers share one verb: the typed one gets a Note through its "text" data
            // member, and the dynamic one reads the field directly. TrySetResult tolerates
            // repeated deliveries.
            _socket.On<Note>("note", note => typed.TrySetResult(note));
            _socket.On<dynamic>("note", obj => untyped.TrySetResult((string)obj.text.ToString()));

            // The server relays every message to all its clients, the sender included.
            await _socket.Emit("note", new Note { Text = "hello" });

            Assert.Equal("hello", (await Result(typed)).Text);
            Assert.Equal("hello", await Result(untyped));
            Assert.Contains(_messages, m => m.Verb == "note" && (string)m.Object["text"] == "hello");
            Assert.Contains(_messages, m => m.Verb == "hospital_server");
            Assert.True(_socket.IsConnectedWithHospitalServer);
        }

        [Fact]
        public async Task RemovedHandlerIsNotCalled()
        {
            var removedCalls = 0;
            Action<JToken> removed = obj => removedCalls++;
            var kept = new TaskCompletionSource<bool>();
            _socket.On("note", removed);
            // The handler is added and then removed before emitting, so only the kept handler
            // should see the message.
            _socket.Remove("note", removed);
            _socket.On<JToken>("note", obj => kept.TrySetResult(true));

            await _socket.Emit("note", new Note { Text = "again" });

            Assert.True(await Result(kept));
            Assert.Equal(0, removedCalls);
        }

        public void Dispose()
        {
            _socket.Dispose();
        }

        private static async Task<T> Result<T>(TaskCompletionSource<T> source)
        {
            // If the 10 s delay finishes first, Assert.Same fails, so a lost message fails the
            // test rather than blocking it. Awaiting the task again then unwraps its result.
            Assert.Same(source.Task, await Task.WhenAny(source.Task, Task.Delay(Timeout)));
            return await source.Task;
        }

        [DataContract]
        public class Note
        {
            [DataMember(Name = "text")]
            public string Text { get; set; }
        }
    }
}
