/*
 * Plays the adapter server by hand on a NamedPipeServerStream and drives
 * NamedPipeAdapterServiceClient against it. Each test creates the server and connects a client. It
 * then reads the client's request frames with FromStreamAsync and writes replies or events with
 * ToBorrowedBytes. The checks cover replies routed by RequestId, an error reply or a lost server
 * failing the call, and events raising the client's handler. Client calls block, so each runs on
 * Task.Run, and every wait is bounded by Timeout so that a hang fails the test instead of stalling
 * it.
 */
using System;
using System.IO.Pipes;
using System.Threading.Tasks;
using Snap.Windows.Adapter.Client;
using Snap.Windows.Adapter.Client.Impl;
using Snap.Windows.Adapter.Contracts;
using Snap.Windows.Adapter.Contracts.FAC;
using Xunit;

namespace Program.Tests.AdapterClient
{
    /// <summary>
    /// The client against a fake adapter server on the same named pipe, framed with the contracts'
    /// own AdapterMessage. One class, so the tests never share the pipe at once.
    /// </summary>
    [Collection("Adapter pipe")]
    public class NamedPipeAdapterServiceClientTests
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        [Fact]
        public async Task Replies_ReachTheirOwnCallers_EvenOutOfOrder()
        {
            using var server = NewServer();
            using var client = await ConnectAsync(server);

            // Call A's request is read before call B starts, so first is A's request and second is
            // B's.
            var callA = Task.Run(() => client.I110FirstGeneration_IsAudioJackDevice("a"));
            var first = await ReadAsync(server);
            var callB = Task.Run(() => client.I110FirstGeneration_IsAudioJackDevice("b"));
            var second = await ReadAsync(server);

            Assert.Equal(nameof(IAdapterServiceClient.I110FirstGeneration_IsAudioJackDevice), first.Method);
            // Answered in reverse order: true only for device "a".
            await WriteAsync(server, AdapterMessage.CreateResponse(second.RequestId, second.GetData<string>() == "a"));
            await WriteAsync(server, AdapterMessage.CreateResponse(first.RequestId, first.GetData<string>() == "a"));

            Assert.True(await callA.WaitAsync(Timeout));
            Assert.False(await callB.WaitAsync(Timeout));
        }

        [Fact]
        public async Task ErrorReply_IsThrownToTheCaller()
        {
            using var server = NewServer();
            using var client = await ConnectAsync(server);

            var call = Task.Run(() => client.HardwareInfo_GetSerialNumber());
            var request = await ReadAsync(server);
            await WriteAsync(server, AdapterMessage.CreateResponse(request.RequestId, error: "no serial"));

            // Awaiting the Task.Run task passes on what the blocking call threw: an
            // AggregateException holding the server's error text.
            var ex = await Assert.ThrowsAsync<AggregateException>(() => call.WaitAsync(Timeout));
            Assert.Equal("no serial", ex.InnerException!.Message);
        }

        [Fact]
        public async Task ServerDisconnect_FailsTheWaitingCall()
        {
            // Not in a using, because the test disposes the server while the call is still
            // waiting.
            var server = NewServer();
            using var client = await ConnectAsync(server);

            var call = Task.Run(() => client.HardwareInfo_GetSerialNumber());
            await ReadAsync(server);
            server.Dispose();

            await Assert.ThrowsAsync<AggregateException>(() => call.WaitAsync(Timeout));
        }

        [Fact]
        public async Task ServerEvent_IsRaisedOnTheClient()
        {
            using var server = NewServer();
            using var client = await ConnectAsync(server);
            // TrySetResult, so a repeated event cannot throw inside the handler.
            var raised = new TaskCompletionSource<AdapterInteractionMode>();
            client.Fac_InteractionModeChanged += (_, mode) => raised.TrySetResult(mode);

            await WriteAsync(server, AdapterMessage.CreateEvent("Fac_InteractionModeChanged", AdapterInteractionMode.Paused));

            Assert.Equal(AdapterInteractionMode.Paused, await raised.Task.WaitAsync(Timeout));
        }

        /// <summary>
        /// Allowing one instance means a second server on this name cannot be created while this
        /// one exists. The asynchronous option lets the reads and the connection wait here run
        /// without blocking.
        /// </summary>
        private static NamedPipeServerStream NewServer() =>
            new("Snap.Windows.Adapter.Service", PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);

        private static async Task<NamedPipeAdapterServiceClient> ConnectAsync(NamedPipeServerStream server)
        {
            var client = new NamedPipeAdapterServiceClient(null, new RunningServerFactory());
            // The wait starts before TryConnect so that the connection the client makes is
            // accepted.
            var accepted = server.WaitForConnectionAsync();
            Assert.True(client.TryConnect());
            await accepted.WaitAsync(Timeout);
            return client;
        }

        private static Task<AdapterMessage> ReadAsync(NamedPipeServerStream server) =>
            AdapterMessage.FromStreamAsync(server).WaitAsync(Timeout);

        private static async Task WriteAsync(NamedPipeServerStream server, AdapterMessage message)
        {
            using var bytes = message.ToBorrowedBytes();
            await server.WriteAsync(bytes.Buffer, 0, bytes.Length);
        }

        /// <summary>
        /// The fake server is already up, so the client never launches a process.
        /// </summary>
        private sealed class RunningServerFactory : IServerControllerFactory, IServerController
        {
            public bool IsRunning => true;

            public void Start()
            {
            }

            public IServerController FactoryController(IAdapterServiceClientLogger logger) => this;
        }
    }
}
