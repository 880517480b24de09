/*
 * Connects to an adapter service over a named pipe and exposes its remote operations as ordinary
 * methods, properties and events. TryConnect holds a shared lock while it reuses an open
 * connection or closes a stale one, starts the server through the controller and waits for it,
 * then opens a NamedPipeAdapterConnection with this object as its callback and starts a background
 * thread that pings every 30 seconds. Every service member goes through InvokeAsync, which sends a
 * remote method name with one parameter object and fails when no open connection exists. The
 * synchronous members block on the returned task, while the SwiftKey members hand the task back to
 * the caller. Calls coming back from the service arrive through the explicit
 * IAdapterServiceCallback members and are raised as events with this client as sender. Close, and
 * Dispose through it, stops the ping thread first and then closes and drops the connection.
 */
using System;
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

namespace Snap.Windows.Adapter.Client.Impl
{
    /// <summary>
    /// Implements both the client API and the callback interface, so the connection it creates can
    /// call straight back into this instance.
    /// </summary>
    public class NamedPipeAdapterServiceClient : IAdapterServiceClient, IAdapterServiceCallback
    {
        #region Types

        /// <summary>
        /// Logger with empty bodies, used when the constructor gets no logger, so _logger is never
        /// null and calls on it need no null check.
        /// </summary>
        private class DefaultLogger : IAdapterServiceClientLogger
        {
            public void Debug(string message)
            {
            }

            public void Debug(string message, params object[] args)
            {
            }

            public void Debug(Exception exception, string message, params object[] args)
            {
            }

            public void Error(string message)
            {
            }

            public void Error(string message, params object[] args)
            {
            }

            public void Error(Exception exception, string message, params object[] args)
            {
            }

            public void Info(string message)
            {
            }

            public void Info(string message, params object[] args)
            {
            }

            public void Info(Exception exception, string message, params object[] args)
            {
            }

            public void Trace(string message)
            {
            }

            public void Trace(string message, params object[] args)
            {
            }

            public void Trace(Exception exception, string message, params object[] args)
            {
            }

            public void Warn(string message)
            {
            }

            public void Warn(string message, params object[] args)
            {
            }

            public void Warn(Exception exception, string message, params object[] args)
            {
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// The logger may be null, but the controller factory may not be, and it must return a
        /// controller. The factory receives the logger argument as passed, which can be null, not
        /// the DefaultLogger substitute.
        /// </summary>
        public NamedPipeAdapterServiceClient(IAdapterServiceClientLogger? logger, IServerControllerFactory? serverControllerFactory)
        {
            _logger = logger ?? new DefaultLogger();
            var controller = serverControllerFactory?.FactoryController(logger);
            if (controller == null)
            {
                // Thrown both when the factory is null and when it returns null.
                throw new ArgumentNullException(nameof(serverControllerFactory));
            }

            _serverController = controller;
            // One lock object guards the connection and the ping thread fields across TryConnect,
            // Close and the ping loop.
            _syncLock = new();
        }

        #endregion

        #region General Plumbing Methods

        public void Dispose()
        {
            // A second call finds the thread fields and the connection already null and has
            // nothing further to do.
            Close();
        }

        /// <summary>
        /// Every remote call carries at most one parameter object, which is why the multi-argument
        /// members pack their arguments into DTOs first.
        /// </summary>
        private async Task<T> InvokeAsync<T>(string methodName, object? parameter = null)
        {
            if (_connection == null || !_connection.IsOpen)
            {
                // Because the method is async, this exception is stored in the returned task
                // rather than thrown at the call. The synchronous wrappers therefore see it
                // wrapped in an AggregateException from .Result or .Wait().
                throw new InvalidOperationException("Service not ready");
            }

            try
            {
                // ConfigureAwait(false) keeps the continuation off the caller's synchronization
                // context. This matters because the wrappers block that same caller with .Result
                // or .Wait(), and a continuation that needed the blocked context could never run.
                return await _connection.InvokeAsync<T>(methodName, parameter).ConfigureAwait(false);
            }
            catch(Exception ex)
            {
                _logger?.Error(ex, "Error invoking service method " + methodName);
                // The failure is logged and then rethrown with its stack intact, so callers still
                // see the original exception.
                throw;
            }
        }

        /// <summary>
        /// Untyped variant for operations with no result. It invokes with object? as the result
        /// type and discards the value.
        /// </summary>
        private async Task InvokeAsync(string methodName, object? parameter = null)
        {
            await InvokeAsync<object?>(methodName, parameter).ConfigureAwait(false);
            return;
        }

        /// <summary>
        /// When the controller reports the server as stopped, this starts it and polls IsRunning
        /// every 100 ms for up to 10 seconds. It stops early once the server is running or the
        /// token is cancelled. For example, if the server reports running after 350 ms, the loop
        /// exits on about its fourth check. The result is the final IsRunning value, so a cancelled
        /// or timed-out wait returns false unless the server came up anyway. The calling thread,
        /// which holds _syncLock in TryConnect, is blocked throughout.
        /// </summary>
        private bool StartServerIfNecessary(CancellationToken ct)
        {
            if (!_serverController.IsRunning)
            {
                _serverController.Start();
                var timeout = TimeSpan.FromSeconds(10);
                var start = DateTime.UtcNow;
                while (DateTime.UtcNow - start < timeout)
                {
                    if (_serverController.IsRunning || ct.IsCancellationRequested)
                    {
                        break;
                    }

                    Thread.Sleep(100);
                }
            }

            return _serverController.IsRunning;
        }

        private void StartConnectionThread()
        {
            // Created unsignalled. The ping loop uses it both as its 30-second timer and as its
            // stop signal.
            _connectionThreadExitEvent = new AutoResetEvent(false);
            // A background thread, so the ping loop does not keep the process alive on exit.
            _connectionThread = new Thread(OnConnectionThreadStart)
            {
                IsBackground = true
            };
            _connectionThread.Start();
        }

        /// <summary>
        /// Signals the ping loop to leave and waits at most one second for it to end. The fields
        /// are cleared whether or not the thread has finished by then.
        /// </summary>
        private void StopConnectionThread()
        {
            if (_connectionThreadExitEvent != null)
            {
                _connectionThreadExitEvent.Set();
                _connectionThread?.Join(1000);
            }

            // With the field null, the loop's own null check also ends it on its next pass.
            _connectionThreadExitEvent = null;
            _connectionThread = null;
        }

        /// <summary>
        /// WaitOne returns false after 30 seconds without a signal, which runs one ping, and true
        /// once signalled, which ends the loop. The first ping therefore comes 30 seconds after the
        /// thread starts.
        /// </summary>
        private void OnConnectionThreadStart()
        {
            var timeout = TimeSpan.FromSeconds(30);
            while (_connectionThreadExitEvent != null
                   && !_connectionThreadExitEvent.WaitOne(timeout))
            {
                try
                {
                    // Holding _syncLock means a ping never runs while TryConnect or Close is
                    // changing _connection, and those methods wait while a ping is in progress.
                    lock (_syncLock)
                    {
                        if ( _connection != null
                            && _connection.IsOpen)
                        {
                            // Blocks until the remote "Ping" call completes. A failure surfaces
                            // here as an AggregateException, which the catch below handles.
                            InvokeAsync("Ping").Wait();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged and swallowed so the loop keeps running for the next
                    // interval.
                    _logger?.Error(ex, "Error pinging service");
                    // Ignore all errors
                }
            }
        }
        #endregion

        #region Adapter Service Client Impl

        /// <summary>
        /// Blocks the caller until the service replies. When not connected it throws an
        /// AggregateException wrapping the "Service not ready" error.
        /// </summary>
        public string ServiceVersion
        {
            get
            {
                return InvokeAsync<string>(nameof(ServiceVersion))
                    .Result;
            }
        }

        /// <summary>
        /// Returns true only when a connection ends up open. A server that fails to start, a failed
        /// Open or an exception all lead to false. The token is passed to both the server wait and
        /// Open.
        /// </summary>
        public bool TryConnect(CancellationToken ct = default)
        {
            lock (_syncLock)
            {
                // Use existing connection if it's open
                if (_connection != null
                    && _connection.IsOpen)
                {
                    return true;
                }

                // Close any existing connection
                if (_connection != null)
                {
                    _logger.Debug("Service connection is no longer open, will attempt to reconnect");
                    // Close takes _syncLock again. This works because Monitor locks are reentrant
                    // for the thread that already holds them.
                    Close();
                }

                // Try to connect
                try
                {
                    if (!StartServerIfNecessary(ct))
                    {
                        return false;
                    }

                    // Passing this as the callback routes service notifications to the explicit
                    // IAdapterServiceCallback members below.
                    _connection = new NamedPipeAdapterConnection(this, _logger);
                    if (_connection.Open(ct))
                    {
                        // The ping thread is started only after a successful Open, so it never
                        // pings a connection that was never open.
                        StartConnectionThread();
                    }
                    else
                    {
                        // A failed Open drops the connection object. Stopping the thread here only
                        // clears fields, because none was started for this attempt.
                        _connection = null;
                        StopConnectionThread();
                    }
                }
                catch (Exception ex)
                {
                    // If Open throws, _connection stays assigned but not open, and the return
                    // below yields false. The next TryConnect then sees a non-null, closed
                    // connection and goes through Close before retrying.
                    _logger.Error(ex, "Failed to connect to the adapter service.");
                    // Ignore, connected flag value 'false' is proper return value
                }
                // Reports the connection's actual state rather than assuming success after the try
                // block.
                return _connection?.IsOpen ?? false;
            }
        }

        public void Close()
        {
            lock (_syncLock)
            {
                // The ping thread is stopped before the connection is closed and set to null, all
                // while holding _syncLock.
                StopConnectionThread();
                if (_connection != null)
                {
                    _connection.Close();
                    _connection = null;
                }
            }
        }

        #endregion

        #region Adapter Service Impl

        /// <summary>
        /// Reply to the ping loop's calls. Nothing in this client waits for it, so it needs no
        /// handling.
        /// </summary>
        void IAdapterServiceCallback.Pong()
        {
        }

        #endregion

        #region I110Service Impl

        /// <summary>
        /// Raised from the I110FirstGeneration_OnAudioJackStateChanged callback, with this client
        /// as sender.
        /// </summary>
        public event EventHandler<AdapterAudioJackState>? I110FirstGeneration_AudioJackStateChanged;

        /// <summary>
        /// The device id is sent as the single call parameter and may be null.
        /// </summary>
        public bool I110FirstGeneration_IsAudioJackDevice(string? deviceId)
        {
            return InvokeAsync<bool>(nameof(I110FirstGeneration_IsAudioJackDevice), deviceId)
                .Result;
        }

        public AdapterAudioJackState I110FirstGeneration_GetAudioJackState()
        {
            return InvokeAsync<AdapterAudioJackState>(nameof(I110FirstGeneration_GetAudioJackState), null)
                .Result;
        }

        void IAdapterServiceCallback.I110FirstGeneration_OnAudioJackStateChanged(AdapterAudioJackState state)
        {
            I110FirstGeneration_AudioJackStateChanged?.Invoke(this, state);
        }

        // I110SecondGeneration

        public bool I110SecondGeneration_Initialize()
        {
            // Blocks until the service reports whether initialisation succeeded.
            return InvokeAsync<bool>(nameof(I110SecondGeneration_Initialize), null)
                .Result;
        }

        public void I110SecondGeneration_Uninitialize()
        {
            InvokeAsync(nameof(I110SecondGeneration_Uninitialize), null)
                .Wait();
        }

        public bool I110SecondGeneration_IsAudioJackDevice(string? deviceId)
        {
            return InvokeAsync<bool>(nameof(I110SecondGeneration_IsAudioJackDevice), deviceId)
                .Result;
        }

        public AdapterAudioJackState I110SecondGeneration_GetAudioJackState()
        {
            return InvokeAsync<AdapterAudioJackState>(nameof(I110SecondGeneration_GetAudioJackState), null)
                .Result;
        }

        #endregion

        #region FAC Service Impl

        public event EventHandler<AdapterInteractionMode>? Fac_InteractionModeChanged;
        public event EventHandler<AdapterWindowsControlMode>? Fac_WindowsControlModeChanged;
        public event EventHandler<AdapterTrackedEye>? Fac_TrackedEyeChanged;

        /// <summary>
        /// The getter and setter use separate remote names, Fac_GetWindowsControlMode and
        /// Fac_SetWindowsControlMode, instead of the property name. The setter blocks until the
        /// call completes.
        /// </summary>
        public AdapterWindowsControlMode Fac_WindowsControlMode
        {
            get
            {
                return InvokeAsync<AdapterWindowsControlMode>("Fac_GetWindowsControlMode")
                    .Result;
            }
            set
            {
                InvokeAsync("Fac_SetWindowsControlMode", value)
                    .Wait();
            }
        }

        /// <summary>
        /// As with Fac_WindowsControlMode, reading and writing map to distinct remote methods.
        /// </summary>
        public AdapterInteractionMode Fac_InteractionMode
        {
            get
            {
                return InvokeAsync<AdapterInteractionMode>("Fac_GetInteractionMode")
                    .Result;
            }
            set
            {
                InvokeAsync("Fac_SetInteractionMode", value)
                    .Wait();
            }
        }

        /// <summary>
        /// Read-only here. Changes are reported through the Fac_TrackedEyeChanged event instead.
        /// </summary>
        public AdapterTrackedEye Fac_TrackedEye
        {
            get
            {
                return InvokeAsync<AdapterTrackedEye>("Fac_GetTrackedEye")
                    .Result;
            }
        }

        public bool Fac_IsWakeOnGazeEnabled
        {
            get
            {
                return InvokeAsync<bool>(nameof(Fac_IsWakeOnGazeEnabled))
                    .Result;
            }
        }

        public bool Fac_IsBlinkActivationSupported
        {
            get
            {
                return InvokeAsync<bool>(nameof(Fac_IsBlinkActivationSupported))
                    .Result;
            }
        }

        public bool Fac_IsWindowsControlSupported
        {
            get
            {
                return InvokeAsync<bool>(nameof(Fac_IsWindowsControlSupported))
                    .Result;
            }
        }

        /// <summary>
        /// The mode value itself is the single call parameter.
        /// </summary>
        public bool Fac_IsWindowsControlModeSupported(AdapterWindowsControlMode mode)
        {
            return InvokeAsync<bool>(nameof(Fac_IsWindowsControlModeSupported), mode)
                .Result;
        }

        public void Fac_SuppressWindowsControl(bool suppress)
        {
            InvokeAsync(nameof(Fac_SuppressWindowsControl), suppress)
                .Wait();
        }

        public void Fac_SetIsEnabled(bool enabled)
        {
            InvokeAsync(nameof(Fac_SetIsEnabled), enabled)
                .Wait();
        }

        public void Fac_Calibrate()
        {
            InvokeAsync(nameof(Fac_Calibrate))
                .Wait();
        }

        public void Fac_ShowTrackStatusWindow()
        {
            InvokeAsync(nameof(Fac_ShowTrackStatusWindow))
                .Wait();
        }

        public void Fac_OpenSettingsApplication()
        {
            InvokeAsync(nameof(Fac_OpenSettingsApplication))
                .Wait();
        }

        /// <summary>
        /// The result is typed nullable, so a null reply passes through to the caller unchanged.
        /// </summary>
        public AdapterFacSettings? Fac_GetSettingsSnapshot()
        {
            return InvokeAsync<AdapterFacSettings?>(nameof(Fac_GetSettingsSnapshot))
                .Result;
        }

        /// <summary>
        /// Service-side FAC changes are forwarded to the matching public events. Nothing happens
        /// when no handler is attached.
        /// </summary>
        void IAdapterServiceCallback.Fac_InteractionModeChanged(AdapterInteractionMode mode)
        {
            Fac_InteractionModeChanged?.Invoke(this, mode);
        }

        void IAdapterServiceCallback.Fac_WindowsControlModeChanged(AdapterWindowsControlMode mode)
        {
            Fac_WindowsControlModeChanged?.Invoke(this, mode);
        }

        void IAdapterServiceCallback.Fac_TrackedEyeChanged(AdapterTrackedEye trackedEye)
        {
            Fac_TrackedEyeChanged?.Invoke(this, trackedEye);
        }

        #endregion

        #region SwiftKey Service Impl

        /// <summary>
        /// These members return the remote call's task without blocking. The remote name drops the
        /// Async suffix, so a string literal is used instead of nameof. The cancellationToken is
        /// not passed to InvokeAsync.
        /// </summary>
        public Task SwiftKeySdk_CreateAsync(CancellationToken cancellationToken = default)
        {
            return InvokeAsync("SwiftKeySdk_Create", null);
        }

        public Task SwiftKeySdk_DisposeAsync(CancellationToken cancellationToken = default)
        {
            return InvokeAsync("SwiftKeySdk_Dispose", null);
        }

        /// <summary>
        /// The returned Guid is the session id that the other session, trainer, tokenizer and
        /// predictor calls take, and that SwiftKeySdk_Session_DisposeAsync receives.
        /// </summary>
        public Task<Guid> SwiftKeySdk_CreateSessionAsync(string license, CancellationToken cancellationToken = default)
        {
            return InvokeAsync<Guid>("SwiftKeySdk_CreateSession", license);
        }

        public Task SwiftKeySdk_Session_DisposeAsync(Guid sessionId, CancellationToken cancellationToken = default)
        {
            return InvokeAsync("SwiftKeySdk_Session_Dispose", sessionId);
        }

        public Task<Guid> SwiftKeySdk_CreateModelSetDescriptionAsync(string filePath, CancellationToken cancellationToken = default)
        {
            return InvokeAsync<Guid>("SwiftKeySdk_CreateModelSetDescription", filePath);
        }

        /// <summary>
        /// Five arguments are packed into one DTO because a remote call carries a single parameter
        /// object.
        /// </summary>
        public Task<Guid> SwiftKeySdk_CreateDynamicModelSetDescriptionAsync(string filePath, int ngramOrder, string[]? tags = null, AdapterDynamicModelType modelType = default, CancellationToken cancellationToken = default)
        {
            var args = new SwiftKeySdk_CreateDynamicModelSetDescriptionDto
            {
                FilePath = filePath,
                NgramOrder = ngramOrder,
                Tags = tags,
                ModelType = modelType
            };
            return InvokeAsync<Guid>("SwiftKeySdk_CreateDynamicModelSetDescription", args);
        }

        public Task SwiftKeySdk_ModelSetDescription_DisposeAsync(Guid modelSetDescriptionId, CancellationToken cancellationToken = default)
        {
            return InvokeAsync("SwiftKeySdk_ModelSetDescription_Dispose", modelSetDescriptionId);
        }

        public Task<Guid> SwiftKeySdk_CreateAllModelsTagSelectorAsync(CancellationToken cancellationToken = default)
        {
            return InvokeAsync<Guid>("SwiftKeySdk_CreateAllModelsTagSelector", null);
        }

        public Task SwiftKeySdk_TagSelector_DisposeAsync(Guid tagSelectorId, CancellationToken cancellationToken = default)
        {
            return InvokeAsync("SwiftKeySdk_TagSelector_Dispose", tagSelectorId);
        }

        /// <summary>
        /// VerbatimMode defaults to Enabled, while the other enum arguments default to their zero
        /// value.
        /// </summary>
        public Task<Guid> SwiftKeySdk_CreateResultsFilterAsync(int total, AdapterCapitalizationHint capitalizationHint = default, AdapterVerbatimMode verbatimMode = AdapterVerbatimMode.Enabled, AdapterPredictionMode predictionMode = default, AdapterCorrectionMode correctionMode = default, AdapterPredictionSearchType searchType = default, CancellationToken cancellationToken = default)
        {
            var args = new SwiftKeySdk_CreateResultsFilterDto
            {
                Total = total,
                CapitalizationHint = capitalizationHint,
                VerbatimMode = verbatimMode,
                PredictionMode = predictionMode,
                CorrectionMode = correctionMode,
                SearchType = searchType
            };
            return InvokeAsync<Guid>("SwiftKeySdk_CreateResultsFilter", args);
        }

        public Task SwiftKeySdk_ResultsFilter_DisposeAsync(Guid resultsFilterId, CancellationToken cancellationToken = default)
        {
            return InvokeAsync("SwiftKeySdk_ResultsFilter_Dispose", resultsFilterId);
        }

        public Task<bool> SwiftKeySdk_Session_LoadAsync(Guid sessionId, Guid modelSetDescriptionId, CancellationToken cancellationToken = default)
        {
            var args = new SwiftKeySdk_Session_LoadDto
            {
                SessionId = sessionId,
                ModelSetDescriptionId = modelSetDescriptionId
            };
            return InvokeAsync<bool>("SwiftKeySdk_Session_Load", args);
        }

        public Task SwiftKeySdk_Session_EnableStochasticTokenizationAsync(Guid sessionId, bool enable, CancellationToken cancellationToken = default)
        {
            var args = new SwiftKeySdk_Session_EnableStochasticTokenizationDto
            {
                SessionId = sessionId,
                Enable = enable
            };
            return InvokeAsync("SwiftKeySdk_Session_EnableStochasticTokenization", args);
        }

        public Task SwiftKeySdk_Session_SetFloatParameterAsync(Guid sessionId, string target, string property, float value, CancellationToken cancellationToken = default)
        {
            var args = new SwiftKeySdk_Session_SetFloatParameterDto
            {
                SessionId = sessionId,
                Target = target,
                Property = property,
                Value = value,
            };
            return InvokeAsync("SwiftKeySdk_Session_SetFloatParameter", args);
        }

        public Task SwiftKeySdk_Trainer_AddSequenceAsync(Guid sessionId, Guid sequenceId, CancellationToken cancellationToken = default)
        {
            var args = new SwiftKeySdk_Trainer_AddSequenceDto
            {
                SessionId = sessionId,
                SequenceId = sequenceId
            };
            return InvokeAsync("SwiftKeySdk_Trainer_AddSequence", args);
        }

        /// <summary>
        /// This overload is sent under the separate remote name SwiftKeySdk_Trainer_AddSequence2,
        /// with a DTO that adds TagSelectorId.
        /// </summary>
        public Task SwiftKeySdk_Trainer_AddSequenceAsync(Guid sessionId, Guid sequenceId, Guid tagSelectorId, CancellationToken cancellationToken = default)
        {
            var args = new SwiftKeySdk_Trainer_AddSequence2Dto
            {
                SessionId = sessionId,
                SequenceId = sequenceId,
                TagSelectorId = tagSelectorId
            };
            return InvokeAsync("SwiftKeySdk_Trainer_AddSequence2", args);
        }

        public Task<bool> SwiftKeySdk_Trainer_WriteAsync(Guid sessionId, CancellationToken cancellationToken = default)
        {
            return InvokeAsync<bool>("SwiftKeySdk_Trainer_Write", sessionId);
        }

        public Task<Guid> SwiftKeySdk_Tokenizer_SplitAsync(Guid sessionId, string value, CancellationToken cancellationToken = default)
        {
            var args = new SwiftKeySdk_Tokenizer_SplitDto
            {
                SessionId = sessionId,
                Value = value
            };
            return InvokeAsync<Guid>("SwiftKeySdk_Tokenizer_Split", args);
        }

        public Task<Guid> SwiftKeySdk_Tokenizer_SplitContextCurrentWordAsync(Guid sessionId, string value, int contextSize, bool atStartOfMessage, CancellationToken cancellationToken = default)
        {
            var args = new SwiftKeySdk_Tokenizer_SplitContextCurrentWordDto
            {
                SessionId = sessionId,
                Value = value,
                ContextSize = contextSize,
                AtStartOfMessage = atStartOfMessage
            };
            return InvokeAsync<Guid>("SwiftKeySdk_Tokenizer_SplitContextCurrentWord", args);
        }

        public Task SwiftKeySdk_Sequence_DisposeAsync(Guid sequenceId, CancellationToken cancellationToken = default)
        {
            return InvokeAsync("SwiftKeySdk_Sequence_Dispose", sequenceId);
        }

        public Task SwiftKeySdk_ContextCurrentWord_DisposeAsync(Guid contextId, CancellationToken cancellationToken = default)
        {
            return InvokeAsync("SwiftKeySdk_ContextCurrentWord_Dispose", contextId);
        }

        public Task<System.Collections.Generic.List<AdapterSwiftKeySdkPrediction>> SwiftKeySdk_Predictor_GetPredictionsAsync(Guid sessionId, Guid contextId, Guid resultsFilterId, CancellationToken cancellationToken = default)
        {
            var args = new SwiftKeySdk_Predictor_GetPredictionsDto
            {
                SessionId = sessionId,
                ContextId = contextId,
                ResultsFilterId = resultsFilterId
            };
            return InvokeAsync<System.Collections.Generic.List<AdapterSwiftKeySdkPrediction>>("SwiftKeySdk_Predictor_GetPredictions", args);
        }

        /// <summary>
        /// This second overload goes to SwiftKeySdk_Predictor_GetPredictions2. It sends a history
        /// id and a context string in place of a context id.
        /// </summary>
        public Task<System.Collections.Generic.List<AdapterSwiftKeySdkPrediction>> SwiftKeySdk_Predictor_GetPredictionsAsync(Guid sessionId, Guid historyId, string context, Guid resultsFilterId, CancellationToken cancellationToken = default)
        {
            var args = new SwiftKeySdk_Predictor_GetPredictions2Dto
            {
                SessionId = sessionId,
                HistoryId = historyId,
                Context = context,
                ResultsFilterId = resultsFilterId
            };
            return InvokeAsync<System.Collections.Generic.List<AdapterSwiftKeySdkPrediction>>("SwiftKeySdk_Predictor_GetPredictions2", args);
        }

        #endregion

        #region Nuance Tts Service Impl

        /// <summary>
        /// The tuple pairs the Guid returned by NuanceTts_Engine_FactoryVoice with the event, so
        /// handlers can tell voices apart.
        /// </summary>
        public event EventHandler<(Guid VoiceId, AdapterReadTextEvent Event)>? NuanceTts_Voice_ReadTextEvent;

        public System.Collections.Generic.List<AdapterTtsVoiceInfo> NuanceTts_Engine_GetVoices()
        {
            return InvokeAsync<System.Collections.Generic.List<AdapterTtsVoiceInfo>>(nameof(NuanceTts_Engine_GetVoices))
                .Result;
        }

        public bool NuanceTts_Engine_CanUninstallVoice(AdapterTtsVoiceInfo info)
        {
            return InvokeAsync<bool>(nameof(NuanceTts_Engine_CanUninstallVoice), info)
                .Result;
        }

        public bool NuanceTts_Engine_UninstallVoice(AdapterTtsVoiceInfo info)
        {
            return InvokeAsync<bool>(nameof(NuanceTts_Engine_UninstallVoice), info)
                .Result;
        }

        /// <summary>
        /// The Guid returned here is the voiceId that Dispose, Halt and Speak take, and that
        /// ReadTextEvent reports.
        /// </summary>
        public Guid NuanceTts_Engine_FactoryVoice(AdapterTtsVoiceInfo info)
        {
            return InvokeAsync<Guid>(nameof(NuanceTts_Engine_FactoryVoice), info)
                .Result;
        }

        public void NuanceTts_Voice_Dispose(Guid voiceId)
        {
            InvokeAsync(nameof(NuanceTts_Voice_Dispose), voiceId)
                .Wait();
        }

        public void NuanceTts_Voice_Halt(Guid voiceId)
        {
            InvokeAsync(nameof(NuanceTts_Voice_Halt), voiceId)
                .Wait();
        }

        /// <summary>
        /// The six arguments travel in one DTO. The call blocks until the remote call returns.
        /// </summary>
        public void NuanceTts_Voice_Speak(Guid voiceId, float rate, float pitch, float volume, string playbackDeviceId, string text)
        {
            var args = new NuanceTts_Voice_SpeakDto
            {
                VoiceId = voiceId,
                Rate = rate,
                Pitch = pitch,
                Volume = volume,
                PlaybackDeviceId = playbackDeviceId,
                Text = text
            };
            InvokeAsync(nameof(NuanceTts_Voice_Speak), args).Wait();
        }

        /// <summary>
        /// Wraps the voice id and event into the tuple the public event carries.
        /// </summary>
        void IAdapterServiceCallback.NuanceTts_Voice_ReadTextEvent(Guid voiceId, AdapterReadTextEvent eevent)
        {
            NuanceTts_Voice_ReadTextEvent?.Invoke(this, (voiceId, eevent));
        }

        #endregion

        #region Native Tts Service Impl

        /// <summary>
        /// Same shape as the Nuance section but with its own remote names, and without
        /// CanUninstallVoice or UninstallVoice.
        /// </summary>
        public event EventHandler<(Guid VoiceId, AdapterReadTextEvent Event)>? NativeTts_Voice_ReadTextEvent;

        public System.Collections.Generic.List<AdapterTtsVoiceInfo> NativeTts_Engine_GetVoices()
        {
            return InvokeAsync<System.Collections.Generic.List<AdapterTtsVoiceInfo>>(nameof(NativeTts_Engine_GetVoices))
                .Result;
        }

        public Guid NativeTts_Engine_FactoryVoice(AdapterTtsVoiceInfo info)
        {
            return InvokeAsync<Guid>(nameof(NativeTts_Engine_FactoryVoice), info)
                .Result;
        }

        public void NativeTts_Voice_Dispose(Guid voiceId)
        {
            InvokeAsync(nameof(NativeTts_Voice_Dispose), voiceId)
                .Wait();
        }

        public void NativeTts_Voice_Halt(Guid voiceId)
        {
            InvokeAsync(nameof(NativeTts_Voice_Halt), voiceId)
                .Wait();
        }

        /// <summary>
        /// Packs the arguments into NativeTts_Voice_SpeakDto and blocks until the remote call
        /// returns.
        /// </summary>
        public void NativeTts_Voice_Speak(Guid voiceId, float rate, float pitch, float volume, string playbackDeviceId, string text)
        {
            var args = new NativeTts_Voice_SpeakDto
            {
                VoiceId = voiceId,
                Rate = rate,
                Pitch = pitch,
                Volume = volume,
                PlaybackDeviceId = playbackDeviceId,
                Text = text
            };
            InvokeAsync(nameof(NativeTts_Voice_Speak), args).Wait();
        }

        void IAdapterServiceCallback.NativeTts_Voice_ReadTextEvent(Guid voiceId, AdapterReadTextEvent eevent)
        {
            NativeTts_Voice_ReadTextEvent?.Invoke(this, (voiceId, eevent));
        }

        #endregion

        #region Hardware Info Impl

        public AdapterHardwareType HardwareInfo_GetHardwareType()
        {
            return InvokeAsync<AdapterHardwareType>(nameof(HardwareInfo_GetHardwareType))
                .Result;
        }

        /// <summary>
        /// The result is typed nullable, so a null reply is returned as null.
        /// </summary>
        public string? HardwareInfo_GetSerialNumber()
        {
            return InvokeAsync<string?>(nameof(HardwareInfo_GetSerialNumber))
                .Result;
        }

        #endregion

        #region Private Data

        /// <summary>
        /// Shared by TryConnect, Close and the ping loop.
        /// </summary>
        private readonly object _syncLock;

        private readonly IAdapterServiceClientLogger _logger;
        private readonly IServerController _serverController;

        /// <summary>
        /// Null when not connected. It is assigned and cleared only inside _syncLock.
        /// </summary>
        private NamedPipeAdapterConnection? _connection;
        private Thread? _connectionThread;
        /// <summary>
        /// Non-null only while a ping thread has been started and not yet stopped.
        /// </summary>
        private AutoResetEvent? _connectionThreadExitEvent;

        #endregion
    }
}
