/*
 * Hosts a named pipe endpoint through which several local clients call into an IAdapterService and
 * receive pushed events. Start runs an accept loop in the background. Each connected pipe gets a
 * GUID key in a shared dictionary and its own handler task. That task reads messages one at a
 * time, sends requests through HandleRequest by method name and writes back a response that
 * carries the same request id. SendEventToAllClients walks the same dictionary to broadcast
 * events, so a pipe can be written by its handler and by a broadcaster at once, which WriteLocked
 * serializes. Dispose cancels the shared token, closes every pipe and briefly waits for the accept
 * loop.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using Snap.Windows.Adapter.Contracts;
using Snap.Windows.Adapter.Contracts.FAC;
using Snap.Windows.Adapter.Contracts.HardwareInfo;
using Snap.Windows.Adapter.Contracts.I110;
using Snap.Windows.Adapter.Contracts.SwiftKey;
using Snap.Windows.Adapter.Contracts.Tts;
using Snap.Windows.Adapter.Contracts.Tts.Native;
using Snap.Windows.Adapter.Contracts.Tts.Nuance;
using Snap.Windows.Adapter.Server.Utilities;

namespace Snap.Windows.Adapter.Server.Communication
{
    internal sealed class NamedPipeAdapterServer : IDisposable
    {
        /// <summary>
        /// Every server instance is created under this one name, so any client connecting to it is
        /// matched with whichever instance is currently waiting.
        /// </summary>
        private const string PipeName = "Snap.Windows.Adapter.Service";

        // private fields
        private readonly CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Connected pipes keyed by the GUID string assigned on connection; entries are added by
        /// the accept loop and removed either by the client's handler when it exits or by a
        /// broadcast that found the pipe unusable.
        /// </summary>
        private readonly ConcurrentDictionary<string, NamedPipeServerStream> _clients;
        private readonly ILogger _logger;
        private readonly IAdapterService _service;
        /// <summary>
        /// Set by Start and null until then, which is why Dispose checks it before waiting.
        /// </summary>
        private Task _acceptingClientsTask;
        /// <summary>
        /// Lets a second Dispose call return at once instead of cancelling and disposing the token
        /// source again.
        /// </summary>
        private bool _disposed;

        /// <summary>
        ///     Initializes a new instance of <seealso cref="NamedPipeAdapterServer" />.
        /// </summary>
        public NamedPipeAdapterServer(IAdapterService service)
        {
            // A null service is rejected up front because every request is forwarded to it.
            _service = service ?? throw new System.ArgumentNullException(nameof(service));
            _clients = new ConcurrentDictionary<string, NamedPipeServerStream>();
            // One token source is shared by the accept loop and every client handler, so a single
            // Cancel stops all of them.
            _cancellationTokenSource = new CancellationTokenSource();
            _logger = NLogProvider.GetLogFor<NamedPipeAdapterServer>();
        }

        /// <inheritdoc />
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;

            // Cancelling first ends the pending WaitForConnectionAsync in the accept loop and
            // makes client loops stop at their next check, before the pipes are torn down below.
            _cancellationTokenSource?.Cancel();

            // Close all client connections
            foreach (var kvp in _clients)
            {
                // Each handler's finally block also removes and disposes its own pipe; once the
                // dictionary is cleared, its TryRemove simply finds nothing.
                kvp.Value?.Dispose();
            }

            _clients.Clear();

            // Wait for accept task to complete
            if (_acceptingClientsTask != null && !_acceptingClientsTask.Wait(1000))
            {
                _logger.Warn("Accepting clients task did not complete in a timely manner.");
            }

            _cancellationTokenSource?.Dispose();
        }

        /// <summary>
        /// Raised by Start on the calling thread right after the accept loop is scheduled, which
        /// can be before the first pipe instance exists.
        /// </summary>
        public event EventHandler<EventArgs> ServiceOpened;

        /// <summary>
        ///     Starts the named pipe server.
        /// </summary>
        public void Start()
        {
            // Passing the token means that if it is already cancelled, the accept loop never runs
            // and the task completes as canceled.
            _acceptingClientsTask = Task.Run(AcceptClients, _cancellationTokenSource.Token);
            ServiceOpened?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        ///     Sends an event to all connected clients.
        /// </summary>
        public void SendEventToAllClients(string eventName, object data)
        {
            // The event is serialized once and the same bytes go to every client; the using
            // statement releases them after both loops.
            using var message = AdapterMessage.CreateEvent(eventName, data).ToBorrowedBytes();
            // Keys are collected here and removed after the loop rather than while iterating.
            var disconnected = new List<string>();

            foreach (var client in _clients)
            {
                try
                {
                    // A pipe reporting itself disconnected is skipped and dropped below, just like
                    // one whose write throws.
                    if (client.Value.IsConnected)
                    {
                        // The per-pipe lock keeps this event from interleaving with a response
                        // that the client's own handler may be writing at the same moment.
                        WriteLocked(client.Value, message);
                    }
                    else
                    {
                        disconnected.Add(client.Key);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, $"Error sending event to client {client.Key}");
                    disconnected.Add(client.Key);
                }
            }

            // Remove disconnected clients
            foreach (var clientId in disconnected)
            {
                // Only pipes still in the dictionary are removed and disposed here; if the
                // client's handler removed its entry first, TryRemove fails and nothing happens.
                if (_clients.TryRemove(clientId, out var pipe))
                {
                    pipe?.Dispose();
                }
            }
        }

        /// <summary>
        /// Runs until the shared token is cancelled. Each pass creates a fresh server instance,
        /// waits for one client, hands that client off and loops, so the next client can connect
        /// while earlier ones are still being served.
        /// </summary>
        private async Task AcceptClients()
        {
            while (!_cancellationTokenSource.Token.IsCancellationRequested)
            {
                try
                {
                    // MaxAllowedServerInstances lets as many instances of this pipe name coexist
                    // as the system permits: one per connected client plus the one waiting.
                    // Asynchronous opens the pipe for overlapped I/O, which the awaited connection
                    // wait uses.
                    var pipe = new NamedPipeServerStream(
                        PipeName,
                        PipeDirection.InOut,
                        NamedPipeServerStream.MaxAllowedServerInstances,
                        PipeTransmissionMode.Byte,
                        PipeOptions.Asynchronous);

                    // Cancellation makes this await throw OperationCanceledException, which is the
                    // loop's normal exit path.
                    await pipe.WaitForConnectionAsync(_cancellationTokenSource.Token).ConfigureAwait(false);

                    // A new GUID per connection keeps keys distinct, so TryAdd is not expected to
                    // fail.
                    var clientId = Guid.NewGuid().ToString();
                    _clients.TryAdd(clientId, pipe);

                    // Handle client in background
                    _ = Task.Run(() => HandleClient(clientId, pipe), _cancellationTokenSource.Token);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    // Any failure other than cancellation is logged, and the loop tries again with
                    // a new instance.
                    _logger.Error(ex, "Error accepting client connection");
                }
            }
        }

        /// <summary>
        /// Serves one client until it disconnects, fails or the server shuts down. Requests from a
        /// single client are handled strictly in order, because the next message is read only after
        /// ProcessMessage has written its reply.
        /// </summary>
        private async Task HandleClient(string clientId, NamedPipeServerStream pipe)
        {
            try
            {
                _logger.Debug($"Client {clientId} connected");

                while (pipe.IsConnected && !_cancellationTokenSource.Token.IsCancellationRequested)
                {
                    try
                    {
                        // FromStream reads synchronously from the pipe, so this call holds a
                        // thread-pool thread while it waits for the client's next message.
                        var message = AdapterMessage.FromStream(pipe);
                        await ProcessMessage(clientId, pipe, message).ConfigureAwait(false);
                    }
                    catch (EndOfStreamException)
                    {
                        // Connection closed
                        break;
                    }
                    catch (Exception ex)
                    {
                        // Any failure other than end of stream also ends this client's session,
                        // rather than trying to read further from a stream in an unknown state.
                        _logger.Error(ex, $"Error processing message from client {clientId}");
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"Error handling client {clientId}");
            }
            finally
            {
                // Runs on every exit path, so the client always leaves the broadcast list and its
                // pipe is closed; if a broadcast already removed it, TryRemove just finds nothing.
                _clients.TryRemove(clientId, out _);
                pipe?.Dispose();
                _logger.Debug($"Client {clientId} disconnected");
            }
        }

        /// <summary>
        /// Only messages typed Request get a reply; a message of any other type is read and then
        /// ignored.
        /// </summary>
        private async Task ProcessMessage(string clientId, NamedPipeServerStream pipe, AdapterMessage message)
        {
            try
            {
                if (message.Type == MessageType.Request)
                {
                    // HandleRequest already turns service exceptions into an error response, so
                    // the catch below mainly sees failures while serializing or writing the reply.
                    var response = HandleRequest(message);
                    using var bytes = response.ToBorrowedBytes();
                    WriteLocked(pipe, bytes);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"Error processing message {message.Method}");
                // The error reply reuses the request id so the client can match it to its call; if
                // this write throws as well, the exception reaches HandleClient and ends the
                // session.
                var errorResponse = AdapterMessage.CreateResponse(message.RequestId, null, ex.Message);
                using var bytes = errorResponse.ToBorrowedBytes();
                WriteLocked(pipe, bytes);
            }
        }

        /// <summary>
        ///     Writes a whole message while holding the pipe's lock, so writes from different threads do not interleave.
        /// </summary>
        private static void WriteLocked(NamedPipeServerStream pipe, Borrow<byte> bytes)
        {
            // Every write to these pipes, from responses and broadcasts alike, goes through this
            // lock on the pipe object; any new writer must take the same lock.
            lock (pipe)
            {
                // Only the first Length bytes are written, not the whole Buffer array.
                pipe.Write(bytes.Buffer, 0, bytes.Length);
            }
        }

        /// <summary>
        /// Maps the request's method name to one IAdapterService call and wraps the return value in
        /// a response with the same request id. Case labels use nameof on the contract interfaces,
        /// so the names clients send must match those member names exactly.
        /// </summary>
        private AdapterMessage HandleRequest(AdapterMessage request)
        {
            try
            {
                // Stays null for void calls; for example, a Fac_Calibrate request is answered with
                // a null result and no error.
                object result = null;
                // A method name that matches no case falls through with result still null and is
                // answered as a success with no result.
                switch (request.Method)
                {
                    // II110FirstGenerationApi
                    case nameof(II110FirstGenerationApi.I110FirstGeneration_IsAudioJackDevice):
                        // GetData reads the request payload as the argument type the service
                        // method expects; single-argument calls pass it straight through.
                        result = _service.I110FirstGeneration_IsAudioJackDevice(request.GetData<string>());
                        break;
                    case nameof(II110FirstGenerationApi.I110FirstGeneration_GetAudioJackState):
                        result = _service.I110FirstGeneration_GetAudioJackState();
                        break;
                    // I110SecondGenerationApi
                    case nameof(I110SecondGenerationApi.I110SecondGeneration_Initialize):
                        result = _service.I110SecondGeneration_Initialize();
                        break;
                    case nameof(I110SecondGenerationApi.I110SecondGeneration_Uninitialize):
                        _service.I110SecondGeneration_Uninitialize();
                        break;
                    case nameof(I110SecondGenerationApi.I110SecondGeneration_IsAudioJackDevice):
                        result = _service.I110SecondGeneration_IsAudioJackDevice(request.GetData<string>());
                        break;
                    case nameof(I110SecondGenerationApi.I110SecondGeneration_GetAudioJackState):
                        result = _service.I110SecondGeneration_GetAudioJackState();
                        break;
                    // FacApi
                    case nameof(IFacApi.Fac_GetWindowsControlMode):
                        result = _service.Fac_GetWindowsControlMode();
                        break;
                    case nameof(IFacApi.Fac_SetWindowsControlMode):
                        _service.Fac_SetWindowsControlMode(request.GetData<AdapterWindowsControlMode>());
                        break;
                    case nameof(IFacApi.Fac_GetInteractionMode):
                        result = _service.Fac_GetInteractionMode();
                        break;
                    case nameof(IFacApi.Fac_SetInteractionMode):
                        _service.Fac_SetInteractionMode(request.GetData<AdapterInteractionMode>());
                        break;
                    case nameof(IFacApi.Fac_GetTrackedEye):
                        result = _service.Fac_GetTrackedEye();
                        break;
                    case nameof(IFacApi.Fac_IsWakeOnGazeEnabled):
                        result = _service.Fac_IsWakeOnGazeEnabled();
                        break;
                    case nameof(IFacApi.Fac_IsBlinkActivationSupported):
                        result = _service.Fac_IsBlinkActivationSupported();
                        break;
                    case nameof(IFacApi.Fac_IsWindowsControlSupported):
                        result = _service.Fac_IsWindowsControlSupported();
                        break;
                    case nameof(IFacApi.Fac_IsWindowsControlModeSupported):
                        result = _service.Fac_IsWindowsControlModeSupported(request.GetData<AdapterWindowsControlMode>());
                        break;
                    case nameof(IFacApi.Fac_SuppressWindowsControl):
                        _service.Fac_SuppressWindowsControl(request.GetData<bool>());
                        break;
                    case nameof(IFacApi.Fac_SetIsEnabled):
                        _service.Fac_SetIsEnabled(request.GetData<bool>());
                        break;
                    case nameof(IFacApi.Fac_Calibrate):
                        _service.Fac_Calibrate();
                        break;
                    case nameof(IFacApi.Fac_ShowTrackStatusWindow):
                        _service.Fac_ShowTrackStatusWindow();
                        break;
                    case nameof(IFacApi.Fac_OpenSettingsApplication):
                        _service.Fac_OpenSettingsApplication();
                        break;
                    case nameof(IFacApi.Fac_GetSettingsSnapshot):
                        result = _service.Fac_GetSettingsSnapshot();
                        break;
                    // ISwiftKeySdkApi
                    case nameof(ISwiftKeySdkApi.SwiftKeySdk_Create):
                        _service.SwiftKeySdk_Create();
                        break;
                    case nameof(ISwiftKeySdkApi.SwiftKeySdk_Dispose):
                        _service.SwiftKeySdk_Dispose();
                        break;
                    case nameof(ISwiftKeySdkApi.SwiftKeySdk_CreateSession):
                        result = _service.SwiftKeySdk_CreateSession(request.GetData<string>());
                        break;
                    case nameof(ISwiftKeySdkApi.SwiftKeySdk_Session_Dispose):
                        // Release calls such as this one take only a Guid naming the object to
                        // release.
                        _service.SwiftKeySdk_Session_Dispose(request.GetData<Guid>());
                        break;
                    case nameof(ISwiftKeySdkApi.SwiftKeySdk_CreateModelSetDescription):
                        result = _service.SwiftKeySdk_CreateModelSetDescription(request.GetData<string>());
                        break;
                    case nameof(ISwiftKeySdkApi.SwiftKeySdk_CreateDynamicModelSetDescription):
                        // Calls that take several arguments receive them packed in one DTO, which
                        // is unpacked field by field here.
                        var createDynamicModelSetdtos = request.GetData<SwiftKeySdk_CreateDynamicModelSetDescriptionDto>();
                        result = _service.SwiftKeySdk_CreateDynamicModelSetDescription(createDynamicModelSetdtos.FilePath, createDynamicModelSetdtos.NgramOrder, createDynamicModelSetdtos.Tags, createDynamicModelSetdtos.ModelType);
                        break;
                    case nameof(ISwiftKeySdkApi.SwiftKeySdk_ModelSetDescription_Dispose):
                        _service.SwiftKeySdk_ModelSetDescription_Dispose(request.GetData<Guid>());
                        break;
                    case nameof(ISwiftKeySdkApi.SwiftKeySdk_CreateAllModelsTagSelector):
                        result = _service.SwiftKeySdk_CreateAllModelsTagSelector();
                        break;
                    case nameof(ISwiftKeySdkApi.SwiftKeySdk_TagSelector_Dispose):
                        _service.SwiftKeySdk_TagSelector_Dispose(request.GetData<Guid>());
                        break;
                    case nameof(ISwiftKeySdkApi.SwiftKeySdk_CreateResultsFilter):
                        var createResultsFilterDtos = request.GetData<SwiftKeySdk_CreateResultsFilterDto>();
                        result = _service.SwiftKeySdk_CreateResultsFilter(createResultsFilterDtos.Total, createResultsFilterDtos.CapitalizationHint, createResultsFilterDtos.VerbatimMode,
                            createResultsFilterDtos.PredictionMode, createResultsFilterDtos.CorrectionMode, createResultsFilterDtos.SearchType);
                        break;
                    case nameof(ISwiftKeySdkApi.SwiftKeySdk_ResultsFilter_Dispose):
                        _service.SwiftKeySdk_ResultsFilter_Dispose(request.GetData<Guid>());
                        break;
                    case nameof(ISwiftKeySdkApi.SwiftKeySdk_Session_Load):
                        var sessionLoadDtos = request.GetData<SwiftKeySdk_Session_LoadDto>();
                        result = _service.SwiftKeySdk_Session_Load(sessionLoadDtos.SessionId, sessionLoadDtos.ModelSetDescriptionId);
                        break;
                    case nameof(ISwiftKeySdkApi.SwiftKeySdk_Session_EnableStochasticTokenization):
                        var sessionEnbleStochasticTokenizationDtos = request.GetData<SwiftKeySdk_Session_EnableStochasticTokenizationDto>();
                        _service.SwiftKeySdk_Session_EnableStochasticTokenization(sessionEnbleStochasticTokenizationDtos.SessionId, sessionEnbleStochasticTokenizationDtos.Enable);
                        break;
                    case nameof(ISwiftKeySdkApi.SwiftKeySdk_Session_SetFloatParameter):
                        var sessionSetFloatParameterDtos = request.GetData<SwiftKeySdk_Session_SetFloatParameterDto>();
                        _service.SwiftKeySdk_Session_SetFloatParameter(sessionSetFloatParameterDtos.SessionId, sessionSetFloatParameterDtos.Target, sessionSetFloatParameterDtos.Property, sessionSetFloatParameterDtos.Value);
                        break;
                    case nameof(ISwiftKeySdkApi.SwiftKeySdk_Trainer_AddSequence):
                        var trainerAddSequenceDtos = request.GetData<SwiftKeySdk_Trainer_AddSequenceDto>();
                        _service.SwiftKeySdk_Trainer_AddSequence(trainerAddSequenceDtos.SessionId, trainerAddSequenceDtos.SequenceId);
                        break;
                    case nameof(ISwiftKeySdkApi.SwiftKeySdk_Trainer_AddSequence2):
                        var trainerAddSequence2Dtos = request.GetData<SwiftKeySdk_Trainer_AddSequence2Dto>();
                        _service.SwiftKeySdk_Trainer_AddSequence2(trainerAddSequence2Dtos.SessionId, trainerAddSequence2Dtos.SequenceId, trainerAddSequence2Dtos.TagSelectorId);
                        break;
                    case nameof(ISwiftKeySdkApi.SwiftKeySdk_Trainer_Write):
                        result = _service.SwiftKeySdk_Trainer_Write(request.GetData<Guid>());
                        break;
                    case nameof(ISwiftKeySdkApi.SwiftKeySdk_Tokenizer_Split):
                        var tokenizerSplitDtos = request.GetData<SwiftKeySdk_Tokenizer_SplitDto>();
                        result = _service.SwiftKeySdk_Tokenizer_Split(tokenizerSplitDtos.SessionId, tokenizerSplitDtos.Value);
                        break;
                    case nameof(ISwiftKeySdkApi.SwiftKeySdk_Tokenizer_SplitContextCurrentWord):
                        var tokenizerSplitContextCurrentWordDtos = request.GetData<SwiftKeySdk_Tokenizer_SplitContextCurrentWordDto>();
                        result = _service.SwiftKeySdk_Tokenizer_SplitContextCurrentWord(tokenizerSplitContextCurrentWordDtos.SessionId, tokenizerSplitContextCurrentWordDtos.Value, tokenizerSplitContextCurrentWordDtos.ContextSize,
                            tokenizerSplitContextCurrentWordDtos.AtStartOfMessage);
                        break;
                    case nameof(ISwiftKeySdkApi.SwiftKeySdk_Sequence_Dispose):
                        _service.SwiftKeySdk_Sequence_Dispose(request.GetData<Guid>());
                        break;
                    case nameof(ISwiftKeySdkApi.SwiftKeySdk_ContextCurrentWord_Dispose):
                        _service.SwiftKeySdk_ContextCurrentWord_Dispose(request.GetData<Guid>());
                        break;
                    case nameof(ISwiftKeySdkApi.SwiftKeySdk_Predictor_GetPredictions):
                        var predictorGetPredictionsDtos = request.GetData<SwiftKeySdk_Predictor_GetPredictionsDto>();
                        result = _service.SwiftKeySdk_Predictor_GetPredictions(predictorGetPredictionsDtos.SessionId, predictorGetPredictionsDtos.ContextId, predictorGetPredictionsDtos.ResultsFilterId);
                        break;
                    case nameof(ISwiftKeySdkApi.SwiftKeySdk_Predictor_GetPredictions2):
                        var predictorGetPredictions2Dtos = request.GetData<SwiftKeySdk_Predictor_GetPredictions2Dto>();
                        result = _service.SwiftKeySdk_Predictor_GetPredictions2(predictorGetPredictions2Dtos.SessionId, predictorGetPredictions2Dtos.HistoryId, predictorGetPredictions2Dtos.Context, predictorGetPredictions2Dtos.ResultsFilterId);
                        break;
                    // INuanceTtsApi
                    case nameof(INuanceTtsApi.NuanceTts_Engine_GetVoices):
                        result = _service.NuanceTts_Engine_GetVoices();
                        break;
                    case nameof(INuanceTtsApi.NuanceTts_Engine_CanUninstallVoice):
                        result = _service.NuanceTts_Engine_CanUninstallVoice(request.GetData<AdapterTtsVoiceInfo>());
                        break;
                    case nameof(INuanceTtsApi.NuanceTts_Engine_UninstallVoice):
                        result = _service.NuanceTts_Engine_UninstallVoice(request.GetData<AdapterTtsVoiceInfo>());
                        break;
                    case nameof(INuanceTtsApi.NuanceTts_Engine_FactoryVoice):
                        result = _service.NuanceTts_Engine_FactoryVoice(request.GetData<AdapterTtsVoiceInfo>());
                        break;
                    case nameof(INuanceTtsApi.NuanceTts_Voice_Dispose):
                        _service.NuanceTts_Voice_Dispose(request.GetData<Guid>());
                        break;
                    case nameof(INuanceTtsApi.NuanceTts_Voice_Halt):
                        _service.NuanceTts_Voice_Halt(request.GetData<Guid>());
                        break;
                    case nameof(INuanceTtsApi.NuanceTts_Voice_Speak):
                        var voiceSpeakDtos = request.GetData<NuanceTts_Voice_SpeakDto>();
                        _service.NuanceTts_Voice_Speak(voiceSpeakDtos.VoiceId, voiceSpeakDtos.Rate, voiceSpeakDtos.Pitch, voiceSpeakDtos.Volume, voiceSpeakDtos.PlaybackDeviceId, voiceSpeakDtos.Text);
                        break;
                    // IHardwareInfoApi
                    case nameof(IHardwareInfoApi.HardwareInfo_GetHardwareType):
                        result = _service.HardwareInfo_GetHardwareType();
                        break;
                    case nameof(IHardwareInfoApi.HardwareInfo_GetSerialNumber):
                        result = _service.HardwareInfo_GetSerialNumber();
                        break;
                    // INativeTtsApi
                    case nameof(INativeTtsApi.NativeTts_Engine_GetVoices):
                        result = _service.NativeTts_Engine_GetVoices();
                        break;
                    case nameof(INativeTtsApi.NativeTts_Engine_FactoryVoice):
                        result = _service.NativeTts_Engine_FactoryVoice(request.GetData<AdapterTtsVoiceInfo>());
                        break;
                    case nameof(INativeTtsApi.NativeTts_Voice_Dispose):
                        _service.NativeTts_Voice_Dispose(request.GetData<Guid>());
                        break;
                    case nameof(INativeTtsApi.NativeTts_Voice_Halt):
                        _service.NativeTts_Voice_Halt(request.GetData<Guid>());
                        break;
                    case nameof(INativeTtsApi.NativeTts_Voice_Speak):
                        var nativeSpeakDtos = request.GetData<NativeTts_Voice_SpeakDto>();
                        _service.NativeTts_Voice_Speak(nativeSpeakDtos.VoiceId, nativeSpeakDtos.Rate, nativeSpeakDtos.Pitch, nativeSpeakDtos.Volume, nativeSpeakDtos.PlaybackDeviceId, nativeSpeakDtos.Text);
                        break;
                }
                // For example, request id 7 for Fac_GetTrackedEye yields CreateResponse(7, the
                // tracked eye, null).
                return AdapterMessage.CreateResponse(request.RequestId, result, null);
            }
            catch (Exception ex)
            {
                // Any exception from GetData or the service, such as a payload that cannot be read
                // as the expected type, becomes a response with a null result and the exception
                // message as its error, and the client session continues.
                return AdapterMessage.CreateResponse(request.RequestId, null, ex.Message);
            }
        }
    }
}
