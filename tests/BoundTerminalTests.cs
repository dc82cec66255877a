using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using PanaceaLib;
using PanaceaLib.Components;
using PanaceaLib.MasterSlave;
using Xunit;

namespace Panacea.Tests
{
    public class BoundTerminalTests : IDisposable
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);
        private readonly BoundTerminal _slave;
        private readonly BoundTerminal _master;

        public BoundTerminalTests()
        {
            var port = FreePort();
            _slave = new BoundTerminal("127.0.0.1", port, TerminalRelation.Slave);
            _master = new BoundTerminal("127.0.0.1", port, TerminalRelation.Master)
            {
                ReconnectDelay = TimeSpan.FromMilliseconds(200)
            };
        }

        [Fact]
        public async Task CoreCommandsAndMediaPlayerMessagesCrossTheLink()
        {
            await ConnectBoth();
            var core = new TaskCompletionSource<string>();
            _master.On<dynamic>("core", obj => core.TrySetResult((string)obj.Action.ToString()));
            var message = new TaskCompletionSource<MediaPlayerMessage>();
            var wire = new TaskCompletionSource<JToken>();
            _slave.On<MediaPlayerMessage>("mediaplayer", msg => message.TrySetResult(msg));
            _slave.On<JToken>("mediaplayer", obj => wire.TrySetResult(obj));

            Assert.True(_slave.Send("core", new { Action = "turnscreenon" }));
            Assert.True(_master.Send("mediaplayer", new MediaPlayerMessage { Action = "position", Position = 0.25f, Duration = 120 }));

            Assert.Equal("turnscreenon", await Result(core));
            var received = await Result(message);
            Assert.Equal("position", received.Action);
            Assert.Equal(0.25f, received.Position);
            Assert.Equal(120f, received.Duration);
            // The wire uses the [DataMember] names.
            Assert.Equal("position", (string)(await Result(wire))["action"]);
        }

        [Fact]
        public async Task DroppingOneEndRaisesDisconnected()
        {
            await ConnectBoth();
            var disconnected = new TaskCompletionSource<bool>();
            _master.Disconnected += (sender, e) => disconnected.TrySetResult(true);

            _slave.Dispose();

            Assert.True(await Result(disconnected));
            Assert.False(_master.IsConnected);
        }

        public void Dispose()
        {
            _master.Dispose();
            _slave.Dispose();
        }

        private async Task ConnectBoth()
        {
            var slaveConnected = new TaskCompletionSource<bool>();
            var masterConnected = new TaskCompletionSource<bool>();
            _slave.Connected += (sender, e) => slaveConnected.TrySetResult(true);
            _master.Connected += (sender, e) => masterConnected.TrySetResult(true);
            _slave.Start();
            _master.Start();
            Assert.True(await Result(slaveConnected));
            Assert.True(await Result(masterConnected));
        }

        private static async Task<T> Result<T>(TaskCompletionSource<T> source)
        {
            Assert.Same(source.Task, await Task.WhenAny(source.Task, Task.Delay(Timeout)));
            return await source.Task;
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
