/*
 * Talks to the adapter service over a local named pipe, using request/response messages plus
 * events the server pushes. Open connects and starts a background ReadMessages loop. InvokeAsync
 * registers a TaskCompletionSource under the request's Guid, writes the request, then waits until
 * the reader finds a Response with that id and completes it. Event messages are routed by method
 * name in HandleEvent to the callback. When the reader stops or Close runs, each request still
 * pending is failed with InvalidOperationException.
 */
using System;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Concurrent;

using Snap.Windows.Adapter.Contracts;

namespace Snap.Windows.Adapter.Client.Impl
{
    internal sealed class NamedPipeAdapterConnection : IAdapterServiceConnection, IDisposable
    {
        private const string PipeName = "Snap.Windows.Adapter.Service";
        private readonly IAdapterServiceCallback _callback;
        /// <summary>
        /// Keyed by request id. An entry lives from just before the write until the reader removes
        /// it on reply or InvokeAsync's finally removes it.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, TaskCompletionSource<AdapterMessage>> _pendingRequests;
        /// <summary>
        /// Open replaces this after Close has cancelled it, so a reopened connection gets a fresh,
        /// uncancelled token for its reader.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private readonly IAdapterServiceClientLogger _logger;

        private NamedPipeClientStream _pipe;
        private Task _readTask;
        private bool _disposed;

        public NamedPipeAdapterConnection(
            IAdapterServiceCallback callback,
            IAdapterServiceClientLogger logger)
        {
            _callback = callback;
            _logger = logger;
            _pendingRequests = new ConcurrentDictionary<Guid, TaskCompletionSource<AdapterMessage>>();
            _cancellationTokenSource = new CancellationTokenSource();
        }

        public bool IsOpen => _pipe?.IsConnected ?? false;

        public bool Open(CancellationToken ct = default)
        {
            try
            {
                // The server name "." means the local machine. Asynchronous lets the background
                // reader and request writers use the same stream concurrently.
                _pipe = new NamedPipeClientStream(
                    ".",
                    PipeName,
                    PipeDirection.InOut,
                    PipeOptions.Asynchronous
                );

                // Connect throws TimeoutException after 5000 ms if no server is listening. That
                // lands in the catch, which disposes the pipe and returns false.
                _pipe.Connect(5000); // 5 second timeout

                if (_pipe.IsConnected)
                {
                    if (_cancellationTokenSource.IsCancellationRequested)
                    {
                        _cancellationTokenSource = new CancellationTokenSource();
                    }
                    // ReadMessages runs on a pool thread for the life of the connection and is the
                    // only code here that reads from the pipe.
                    _readTask = Task.Run(ReadMessages, _cancellationTokenSource.Token);
                    return true;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to connect to named pipe");
                _pipe?.Dispose();
                _pipe = null;
            }

            return false;
        }

        public void Close()
        {
            if (_disposed)
                return;

            _cancellationTokenSource?.Cancel();
            // Waits at most one second for the reader to observe the cancellation before the pipe
            // is torn down.
            _readTask?.Wait(1000);
            _pipe?.Close();
            _pipe?.Dispose();
            _pipe = null;

            // Cancel any pending requests
            FailPendingRequests("Connection closed");
            _pendingRequests.Clear();
        }

        public async Task InvokeAsync(string methodName, object parameter = null)
        {
            await InvokeAsync<object>(methodName, parameter).ConfigureAwait(false);
        }

        /// <summary>
        /// Response data is converted with GetData&lt;T&gt;. A reply with Success false becomes a
        /// plain Exception carrying the server's error text.
        /// </summary>
        public async Task<T> InvokeAsync<T>(string methodName, object parameter = null)
        {
            if (!IsOpen)
            {
                throw new InvalidOperationException("Connection is not open");
            }

            var request = AdapterMessage.CreateRequest(methodName, parameter);
            // RunContinuationsAsynchronously keeps the awaiting caller's continuation off the
            // reader thread, so SetResult in ReadMessages returns without running caller code
            // inline.
            var tcs = new TaskCompletionSource<AdapterMessage>(TaskCreationOptions.RunContinuationsAsynchronously);

            // Registered before the write so that a reply arriving immediately still finds its
            // entry.
            _pendingRequests.TryAdd(request.RequestId, tcs);

            try
            {
                using (var requestBytes = request.ToBorrowedBytes())
                {
                    await _pipe.WriteAsync(requestBytes.Buffer, 0, requestBytes.Length).ConfigureAwait(false);

                    // There is no timeout here: this completes only on a matching response or when
                    // FailPendingRequests faults it.
                    var response = await tcs.Task.ConfigureAwait(false);

                    if (!response.Success)
                    {
                        throw new Exception(response.Error);
                    }

                    return response.GetData<T>();
                }
            }
            finally
            {
                // Runs whether the write or the wait succeeded, failed or was cancelled, so
                // abandoned ids don't accumulate in the dictionary.
                _pendingRequests.TryRemove(request.RequestId, out _);
            }
        }

        public void Dispose()
        {
            if (_disposed)
                return;

            Close();
            _cancellationTokenSource?.Dispose();
            _disposed = true;
        }

        private async Task ReadMessages()
        {
            try
            {
                while (!_cancellationTokenSource.Token.IsCancellationRequested && (_pipe?.IsConnected ?? false))
                {
                    var message = await AdapterMessage.FromStreamAsync(
                        _pipe,
                        _cancellationTokenSource.Token).ConfigureAwait(false);
                    if (message.Type == MessageType.Response)
                    {
                        // A response whose id is no longer pending, for example a duplicate, is
                        // dropped silently.
                        if (_pendingRequests.TryRemove(message.RequestId, out var tcs))
                        {
                            tcs.SetResult(message);
                        }
                    }
                    else if (message.Type == MessageType.Event)
                    {
                        HandleEvent(message);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Normal shutdown
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error reading messages from named pipe");
            }

            // Callers still awaiting a reply get an exception once the reader stops.
            FailPendingRequests("Connection lost");
        }

        /// <summary>
        /// TrySetException has no effect on requests that have already completed, so running this
        /// from both Close and the reader's exit changes nothing the second time.
        /// </summary>
        private void FailPendingRequests(string reason)
        {
            foreach (var kvp in _pendingRequests)
            {
                kvp.Value.TrySetException(new InvalidOperationException(reason));
            }
        }

        private void HandleEvent(AdapterMessage eventMessage)
        {
            try
            {
                // Case labels use nameof on the callback members, so the method name sent by the
                // server must equal the callback method's name exactly.
                switch (eventMessage.Method)
                {
                    case nameof(_callback.I110FirstGeneration_OnAudioJackStateChanged):
                        _callback.I110FirstGeneration_OnAudioJackStateChanged(eventMessage.GetData<Snap.Windows.Adapter.Contracts.I110.AdapterAudioJackState>());
                        break;
                    case nameof(_callback.Fac_InteractionModeChanged):
                        _callback.Fac_InteractionModeChanged(eventMessage.GetData<Snap.Windows.Adapter.Contracts.FAC.AdapterInteractionMode>());
                        break;
                    case nameof(_callback.Fac_WindowsControlModeChanged):
                        _callback.Fac_WindowsControlModeChanged(eventMessage.GetData<Snap.Windows.Adapter.Contracts.FAC.AdapterWindowsControlMode>());
                        break;
                    case nameof(_callback.Fac_TrackedEyeChanged):
                        _callback.Fac_TrackedEyeChanged(eventMessage.GetData<Snap.Windows.Adapter.Contracts.FAC.AdapterTrackedEye>());
                        break;
                    case nameof(_callback.NuanceTts_Voice_ReadTextEvent):
                        // TTS events arrive as one DTO and are split into separate voice id and
                        // event arguments for the callback.
                        var ttsEvent = eventMessage.GetData<Snap.Windows.Adapter.Contracts.Tts.Nuance.NuanceTts_Voice_ReadTextEventDto>();
                        _callback.NuanceTts_Voice_ReadTextEvent(ttsEvent.VoiceId, ttsEvent.Event);
                        break;
                    case nameof(_callback.NativeTts_Voice_ReadTextEvent):
                        var nativeEvent = eventMessage.GetData<Snap.Windows.Adapter.Contracts.Tts.Native.NativeTts_Voice_ReadTextEventDto>();
                        _callback.NativeTts_Voice_ReadTextEvent(nativeEvent.VoiceId, nativeEvent.Event);
                        break;
                    case nameof(_callback.Pong):
                        _callback.Pong();
                        break;
                    default:
                        // Unknown event names throw here only to be caught and logged below, so
                        // one unrecognised event does not stop the read loop.
                        throw new NotImplementedException("Unhandled event method: " + eventMessage.Method);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"Error handling event {eventMessage.Method}");
            }
        }
    }
}
