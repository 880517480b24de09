/*
 * Runs the real NamedPipeAdapterServer, backed by a FakeAdapterService, together with a real
 * NamedPipeAdapterServiceClient in the same process. Each test starts the server, connects a
 * client and makes one call. It then checks one of three things: that the call reached the service
 * and came back, that a service exception reaches the caller with its message, or that an event
 * the server sends reaches the client's handler. The class shares the "Adapter pipe" collection
 * with the client tests, so the two classes never hold the pipe at the same time.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Snap.Windows.Adapter.Client;
using Snap.Windows.Adapter.Client.Impl;
using Snap.Windows.Adapter.Contracts.FAC;
using Snap.Windows.Adapter.Server.Communication;
using Snap.Windows.Adapter.Server.Utilities;
using Xunit;

namespace Program.Tests.AdapterServer
{
    /// <summary>
    /// The helper process's pipe server and the interface's pipe client in one process, on the
    /// pipe name both of them use.
    /// </summary>
    [Collection("Adapter pipe")]
    public class NamedPipeAdapterServerTests
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Runs once, before the first test creates a server.
        /// </summary>
        static NamedPipeAdapterServerTests()
        {
            // The server's logger exists only once the provider is initialized.
            NLogProvider.Initialize(Path.GetTempPath());
        }

        [Fact]
        public async Task ClientRequest_IsDispatchedToTheService_AndAnswered()
        {
            // The function's result is the call's result: true here only for the argument "jack".
            var service = FakeAdapterService.Create((method, args) => args[0] as string == "jack");
            using var server = new NamedPipeAdapterServer(service);
            // Started before the client tries to connect.
            server.Start();
            using var client = Connect();

            var answer = await Task.Run(() => client.I110FirstGeneration_IsAudioJackDevice("jack")).WaitAsync(Timeout);

            Assert.True(answer);
            // Exactly one call reached the service, dispatched to the method with the same name as
            // the one the client called.
            var call = Assert.Single(((FakeAdapterService)(object)service).Calls);
            Assert.Equal(nameof(IAdapterServiceClient.I110FirstGeneration_IsAudioJackDevice), call.Method.Name);
        }

        [Fact]
        public async Task ServiceFailure_IsThrownToTheCaller()
        {
            // Every call throws, so the message can reach the test only through the client.
            var service = FakeAdapterService.Create((method, args) => throw new InvalidOperationException("no serial"));
            using var server = new NamedPipeAdapterServer(service);
            server.Start();
            using var client = Connect();

            var call = Task.Run(() => client.HardwareInfo_GetSerialNumber());

            // The blocking call throws an AggregateException whose inner exception carries the
            // service's message.
            var ex = await Assert.ThrowsAsync<AggregateException>(() => call.WaitAsync(Timeout));
            Assert.Equal("no serial", ex.InnerException!.Message);
        }

        [Fact]
        public async Task ServerEvent_ReachesTheConnectedClient()
        {
            var service = FakeAdapterService.Create((method, args) => true);
            using var server = new NamedPipeAdapterServer(service);
            server.Start();
            using var client = Connect();
            var raised = new TaskCompletionSource<AdapterInteractionMode>();
            client.Fac_InteractionModeChanged += (_, mode) => raised.TrySetResult(mode);
            // An answered request shows the server has taken the client on.
            await Task.Run(() => client.I110FirstGeneration_IsAudioJackDevice("jack")).WaitAsync(Timeout);

            // Sent to every connected client under the name of the client's event.
            server.SendEventToAllClients(nameof(IAdapterServiceClient.Fac_InteractionModeChanged), AdapterInteractionMode.Paused);

            Assert.Equal(AdapterInteractionMode.Paused, await raised.Task.WaitAsync(Timeout));
        }

        private static NamedPipeAdapterServiceClient Connect()
        {
            var client = new NamedPipeAdapterServiceClient(null, new RunningServerFactory());
            Assert.True(client.TryConnect());
            return client;
        }

        /// <summary>
        /// The server is already up in this process, so the client never launches one.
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
