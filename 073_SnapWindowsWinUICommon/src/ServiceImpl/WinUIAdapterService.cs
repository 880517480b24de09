/*
 * Connects the app to a separate adapter server process over a named pipe, and falls back to fixed
 * default values whenever that connection can't be used. Each forwarding member first passes a
 * gate, TryConnect or the FAC-specific TryConnectFac. It then either calls the lazily built
 * NamedPipeAdapterServiceClient or returns a default such as false, Guid.Empty, an empty list or a
 * completed task. The gate fails in three cases: a non-primary instance, after AppClosing has
 * fired, or when the client can't connect. The controller factory handed to the client builds a
 * controller that launches the server executable from the package folder. It passes the server the
 * log path, the mapped hardware type and this process id, pipes the server's output into the
 * logger, and blocks until a named event keyed by this process id is signaled. Application
 * activation triggers a reconnect attempt only for an existing client. Dispose releases the client
 * and the event subscriptions.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.ViewModels;
using Snap.Windows.Adapter.Client;
using Snap.Windows.Adapter.Client.Impl;
using Snap.Windows.Adapter.Contracts.FAC;
using Snap.Windows.Adapter.Contracts.HardwareInfo;
using Snap.Windows.Adapter.Contracts.I110;
using Snap.Windows.Adapter.Contracts.SwiftKey;
using Snap.Windows.Adapter.Contracts.Tts;
using Snap.Windows.WinUI.Common.EyeTracking;
using Briteza.HardwareInfo;
using Windows.ApplicationModel;
using Microsoft.Extensions.Logging;

namespace Snap.Windows.WinUI.Common.ServiceImpl
{
    /// <summary>
    /// Implements IAdapterServiceClient as a gatekeeper in front of the pipe client, so callers
    /// never need to check connectivity. A failed gate shows up only as the documented fallback
    /// value, never as an exception from this layer. It is also registered as an application event
    /// handler, so it must be disposed to drop that registration and the AppClosing subscription.
    /// </summary>
    public sealed class WinUIAdapterService : IAdapterServiceClient, IDisposable, IApplicationEventHandler
    {
        /// <summary>
        /// Kept so that Dispose can detach OnSnapClosing from the same object it was attached to in
        /// the constructor.
        /// </summary>
        private readonly SnapApplication _snapApplication;
        /// <summary>
        /// Kept so that Dispose can unregister this handler from the same service it registered
        /// with.
        /// </summary>
        private readonly IApplicationEventService _applicationEventService;
        /// <summary>
        /// When false, TryConnect returns false before touching Instance. No pipe client is ever
        /// created in a non-primary instance, and every call there gets its fallback value.
        /// </summary>
        private readonly bool _isPrimaryInstance;
        /// <summary>
        /// Stays null until a gate first succeeds. Close, Dispose and OnAppDidBecomeActive read
        /// this field directly rather than Instance, so that none of them creates a client as a
        /// side effect.
        /// </summary>
        private NamedPipeAdapterServiceClient _instance;
        /// <summary>
        /// Set once by OnSnapClosing and never cleared, so after the app starts closing every later
        /// gate check fails for the rest of this object's life.
        /// </summary>
        private bool _closed;

        /// <summary>
        /// Cached result of the FAC install probe, evaluated on the first FAC call
        /// rather than at construction time.
        /// </summary>
        private bool? _facInstalled;

        /// <summary>
        /// Subscribes to AppClosing and registers for activation events straight away. Both are
        /// undone only in Dispose, which is why the class is IDisposable.
        /// </summary>
        public WinUIAdapterService(SnapApplication snapApplication, IApplicationEventService applicationEventService, bool isPrimaryInstance)
        {
            _isPrimaryInstance = isPrimaryInstance;
            _snapApplication = snapApplication;
            _applicationEventService = applicationEventService;
            // Subscribing here lets _closed flip as soon as the app begins closing, so calls made
            // during shutdown return defaults instead of opening new pipe connections.
            _snapApplication.AppClosing += OnSnapClosing;

            _applicationEventService.RegisterApplicationEventHandler(this);
        }

        /// <summary>
        /// Lazily constructed on first use.
        /// </summary>
        private NamedPipeAdapterServiceClient Instance
            => _instance ??= new NamedPipeAdapterServiceClient(new AdapterServiceLogger(), new AdapterServerControllerFactory());

        /// <summary>
        /// Supplies the pipe client with the object that can tell whether the server is running and
        /// start it. Its only job is to pass the client's logger into a new controller.
        /// </summary>
        private class AdapterServerControllerFactory : IServerControllerFactory
        {
            /// <summary>
            /// Each call returns a fresh controller with its own process field, so running state is
            /// tracked per controller and never shared between instances.
            /// </summary>
            public IServerController FactoryController(IAdapterServiceClientLogger logger)
                => new WinUiAdapterServerController(logger);

            /// <summary>
            /// Tracks at most one server process, the one started by this controller's own Start
            /// call. A process started elsewhere is not detected by IsRunning.
            /// </summary>
            private class WinUiAdapterServerController : IServerController
            {
                /// <summary>
                /// File name only. Start places it under the "Adapter" folder of the installed
                /// package.
                /// </summary>
                private static readonly string AdapterProcessName = "Snap.Windows.Adapter.Server.exe";

                private readonly IAdapterServiceClientLogger _logger;
                /// <summary>
                /// Null until Start assigns it. IsRunning also resets it to null when the process
                /// can no longer be queried.
                /// </summary>
                private Process _serverProcess;

                public WinUiAdapterServerController(IAdapterServiceClientLogger logger)
                {
                    _logger = logger;
                }

                /// <summary>
                /// Reports false when no process was started, or when Start got null back.
                /// Otherwise it reports whether the started process has not yet exited.
                /// </summary>
                public bool IsRunning
                {
                    get
                    {
                        if (_serverProcess == null)
                        {
                            return false;
                        }
                        // Querying HasExited can throw, for example when the process handle is
                        // unavailable. Any exception is treated as "not running" and the process
                        // reference is dropped, so later checks return false immediately until
                        // Start runs again.
                        try
                        {
                            return !_serverProcess.HasExited;
                        }
                        catch (Exception)
                        {
                            _logger.Info("Failed to retrieve the server process. Must not be running.");
                            _serverProcess = null;
                            return false;
                        }
                    }
                }

                /// <summary>
                /// Launches the server and then blocks the calling thread until the server signals
                /// readiness through a named event. Callers should expect Start to take as long as
                /// the server's startup.
                /// </summary>
                public void Start()
                {
                    // Converts the hardware type reported by the resolved IHardwareInfoProvider
                    // into the adapter contract's enum, which is passed to the server as a
                    // command-line argument.
                    static AdapterHardwareType GetAdapterHardwareType()
                    {
                        // On an Arm64 process the result is Unspecified, and the hardware info
                        // provider is not resolved or queried at all.
                        if (RuntimeInformation.ProcessArchitecture == Architecture.Arm64)
                        {
                            return AdapterHardwareType.Unspecified;
                        }

                        // The provider is resolved from CoreIoc on every Start. Each listed
                        // HardwareType maps to the adapter value of the same name, for example
                        // HardwareType.TdI13 becomes AdapterHardwareType.TdI13. Pc and any value
                        // not listed fall to Unspecified.
                        switch (CoreIoc.Provider.Resolve<IHardwareInfoProvider>().GetHardwareInfo().HardwareType)
                        {
                            case HardwareType.I12Plus:
                                return AdapterHardwareType.I12Plus;
                            case HardwareType.I15Plus:
                                return AdapterHardwareType.I15Plus;
                            case HardwareType.Indi:
                                return AdapterHardwareType.Indi;
                            case HardwareType.Indi7:
                                return AdapterHardwareType.Indi7;
                            case HardwareType.I110:
                                return AdapterHardwareType.I110;
                            case HardwareType.I13:
                                return AdapterHardwareType.I13;
                            case HardwareType.I16:
                                return AdapterHardwareType.I16;
                            case HardwareType.TdI110:
                                return AdapterHardwareType.TdI110;
                            case HardwareType.TdI13:
                                return AdapterHardwareType.TdI13;
                            case HardwareType.TdI16:
                                return AdapterHardwareType.TdI16;
                            case HardwareType.TdPilot:
                                return AdapterHardwareType.TdPilot;
                            case HardwareType.TdNavio:
                                return AdapterHardwareType.TdNavio;
                            case HardwareType.OvaS2:
                                return AdapterHardwareType.OvaS2;
                            case HardwareType.OvaS3:
                                return AdapterHardwareType.OvaS3;
                            case HardwareType.Pc:
                            default:
                                return AdapterHardwareType.Unspecified;
                        }
                    }

                    AdapterHardwareType hardwareType = GetAdapterHardwareType();

                    // Builds the path <package install
                    // folder>\Adapter\Snap.Windows.Adapter.Server.exe. Package.Current requires
                    // the app to run with package identity.
                    var startInfo = new ProcessStartInfo(Path.Combine(Package.Current.InstalledLocation.Path, "Adapter", AdapterProcessName));
                    // First argument: the original text of NLog's "logspath" configuration
                    // variable. If that variable is not a SimpleLayout, the "as" cast gives null
                    // and null is what gets added.
                    startInfo.ArgumentList.Add((NLog.LogManager.Configuration.Variables["logspath"] as NLog.Layouts.SimpleLayout)?.OriginalText);
                    // Second argument: the enum name of the mapped hardware type, for example
                    // "I110" or "Unspecified".
                    startInfo.ArgumentList.Add($"{hardwareType}");
                    // Third argument: this process's id. The same id forms the event name awaited
                    // below, so the two sides share a name without any other exchange.
                    startInfo.ArgumentList.Add($"{Environment.ProcessId}");

                    startInfo.UseShellExecute = false;   // Disabled to allow output redirection.
                    // Both streams are redirected and then drained asynchronously by
                    // AttachLoggingOutput. Reading them continuously keeps the child from stalling
                    // once a pipe buffer fills.
                    startInfo.RedirectStandardOutput = true;
                    startInfo.RedirectStandardError = true;
                    startInfo.CreateNoWindow = true;

                    // Process.Start can return null. In that case no output is attached, but the
                    // wait for the sync event below still runs.
                    _serverProcess = Process.Start(startInfo);

                    if (_serverProcess != null)
                    {
                        AttachLoggingOutput(_serverProcess);
                    }

                    // Spins with no delay until an event named Local\Adapter{pid} exists, for
                    // example "Local\Adapter4321" for process 4321, then waits on it. Neither step
                    // has a timeout, so Start returns only once the event has been created and
                    // signaled.
                    EventWaitHandle syncEvent;
                    while (!EventWaitHandle.TryOpenExisting($@"Local\Adapter{Environment.ProcessId}", out syncEvent)) ;
                    syncEvent.WaitOne();
                    // The handle is needed only for this one wait, so it is released immediately
                    // afterward.
                    syncEvent.Dispose();
                }

                /// <summary>
                /// The handlers are attached before BeginOutputReadLine and BeginErrorReadLine
                /// start the asynchronous reads, so no line can arrive before a handler is in
                /// place.
                /// </summary>
                private void AttachLoggingOutput(Process process)
                {
                    process.OutputDataReceived += (s, e) =>
                    {
                        // A null Data value marks the end of the stream. Empty lines are skipped
                        // as well, so neither case produces a log entry.
                        if (!string.IsNullOrEmpty(e.Data))
                        {
                            // Standard output lines are logged at Debug level even though they are
                            // tagged "[Information]", so they appear only when debug logging is
                            // enabled.
                            _logger.Debug($"[AdapterProcess][Information] {e.Data}");
                        }
                    };

                    process.ErrorDataReceived += (s, e) =>
                    {
                        if (!string.IsNullOrEmpty(e.Data))
                        {
                            // Standard error lines go to the Error level with an
                            // "[AdapterProcess][Error]" prefix.
                            _logger.Error($"[AdapterProcess][Error] {e.Data}");
                        }
                    };

                    // Without these calls the OutputDataReceived and ErrorDataReceived events are
                    // never raised.
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();
                }
            }
        }
        /// <inheritdoc cref="IAdapterServiceClient.I110FirstGeneration_AudioJackStateChanged"/>
        public event EventHandler<AdapterAudioJackState> I110FirstGeneration_AudioJackStateChanged
        {
            // A handler added while the gate fails is not stored anywhere, so it won't be attached
            // if a later call connects. Subscribers must add handlers after a connection is
            // possible. Remove goes through the same gate and is skipped when it fails.
            add { if (TryConnect()) Instance.I110FirstGeneration_AudioJackStateChanged += value; }
            remove { if (TryConnect()) Instance.I110FirstGeneration_AudioJackStateChanged -= value; }
        }

        /// <inheritdoc cref="IAdapterServiceClient.I110FirstGeneration_IsAudioJackDevice"/>
        public bool I110FirstGeneration_IsAudioJackDevice(string deviceId) => TryConnect() && Instance.I110FirstGeneration_IsAudioJackDevice(deviceId);

        /// <inheritdoc cref="IAdapterServiceClient.I110FirstGeneration_GetAudioJackState"/>
        public AdapterAudioJackState I110FirstGeneration_GetAudioJackState() => TryConnect() ? Instance.I110FirstGeneration_GetAudioJackState() : AdapterAudioJackState.Disabled;

        /// <inheritdoc cref="IAdapterServiceClient.I110SecondGeneration_Initialize"/>
        public bool I110SecondGeneration_Initialize() => TryConnect() && Instance.I110SecondGeneration_Initialize();

        /// <inheritdoc cref="IAdapterServiceClient.I110SecondGeneration_Uninitialize"/>
        public void I110SecondGeneration_Uninitialize() { if (TryConnect()) Instance.I110SecondGeneration_Uninitialize(); }

        /// <inheritdoc cref="IAdapterServiceClient.I110SecondGeneration_IsAudioJackDevice"/>
        public bool I110SecondGeneration_IsAudioJackDevice(string deviceId) => TryConnect() && Instance.I110SecondGeneration_IsAudioJackDevice(deviceId);

        /// <inheritdoc cref="IAdapterServiceClient.I110SecondGeneration_GetAudioJackState"/>
        public AdapterAudioJackState I110SecondGeneration_GetAudioJackState() => TryConnect() ? Instance.I110SecondGeneration_GetAudioJackState() : AdapterAudioJackState.Disabled;

        /// <inheritdoc cref="IAdapterServiceClient.Fac_InteractionModeChanged"/>
        public event EventHandler<AdapterInteractionMode> Fac_InteractionModeChanged
        {
            // The FAC events use TryConnectFac, so subscribing and unsubscribing are skipped
            // entirely when the FAC install probe reports false.
            add { if (TryConnectFac()) Instance.Fac_InteractionModeChanged += value; }
            remove { if (TryConnectFac()) Instance.Fac_InteractionModeChanged -= value; }
        }

        /// <inheritdoc cref="IAdapterServiceClient.Fac_WindowsControlModeChanged"/>
        public event EventHandler<AdapterWindowsControlMode> Fac_WindowsControlModeChanged
        {
            // As with the other FAC events, a handler added before the gate passes is silently
            // dropped.
            add { if (TryConnectFac()) Instance.Fac_WindowsControlModeChanged += value; }
            remove { if (TryConnectFac()) Instance.Fac_WindowsControlModeChanged -= value; }
        }

        /// <inheritdoc cref="IAdapterServiceClient.Fac_TrackedEyeChanged"/>
        public event EventHandler<AdapterTrackedEye> Fac_TrackedEyeChanged
        {
            // Same FAC gate. When it fails, the handler is neither added nor removed.
            add { if (TryConnectFac()) Instance.Fac_TrackedEyeChanged += value; }
            remove { if (TryConnectFac()) Instance.Fac_TrackedEyeChanged -= value; }
        }

        /// <inheritdoc cref="IAdapterServiceClient.Fac_WindowsControlMode"/>
        public AdapterWindowsControlMode Fac_WindowsControlMode
        {
            // Reads report Touch whenever FAC is missing or the connection fails. Writes in that
            // state are discarded, so a value written and then read back can differ.
            get => TryConnectFac() ? Instance.Fac_WindowsControlMode : AdapterWindowsControlMode.Touch;
            set { if (TryConnectFac()) Instance.Fac_WindowsControlMode = value; }
        }

        /// <inheritdoc cref="IAdapterServiceClient.Fac_InteractionMode"/>
        public AdapterInteractionMode Fac_InteractionMode
        {
            // Falls back to Access on read and discards writes when the FAC gate fails, the same
            // pattern as Fac_WindowsControlMode.
            get => TryConnectFac() ? Instance.Fac_InteractionMode : AdapterInteractionMode.Access;
            set { if (TryConnectFac()) Instance.Fac_InteractionMode = value; }
        }

        /// <inheritdoc cref="IAdapterServiceClient.Fac_TrackedEye"/>
        public AdapterTrackedEye Fac_TrackedEye => TryConnectFac() ? Instance.Fac_TrackedEye : AdapterTrackedEye.None;

        /// <inheritdoc cref="IAdapterServiceClient.Fac_IsWakeOnGazeEnabled"/>
        public bool Fac_IsWakeOnGazeEnabled => TryConnectFac() && Instance.Fac_IsWakeOnGazeEnabled;

        /// <inheritdoc cref="IAdapterServiceClient.Fac_IsBlinkActivationSupported"/>
        public bool Fac_IsBlinkActivationSupported => TryConnectFac() && Instance.Fac_IsBlinkActivationSupported;

        /// <inheritdoc cref="IAdapterServiceClient.Fac_IsWindowsControlSupported"/>
        public bool Fac_IsWindowsControlSupported => TryConnectFac() && Instance.Fac_IsWindowsControlSupported;

        /// <inheritdoc cref="IAdapterServiceClient.Fac_IsWindowsControlModeSupported"/>
        public bool Fac_IsWindowsControlModeSupported(AdapterWindowsControlMode mode) => TryConnectFac() && Instance.Fac_IsWindowsControlModeSupported(mode);

        /// <inheritdoc cref="IAdapterServiceClient.Fac_SuppressWindowsControl"/>
        public void Fac_SuppressWindowsControl(bool suppress) { if (TryConnectFac()) Instance.Fac_SuppressWindowsControl(suppress); }

        /// <inheritdoc cref="IAdapterServiceClient.Fac_SetIsEnabled"/>
        public void Fac_SetIsEnabled(bool enabled) { if (TryConnectFac()) Instance.Fac_SetIsEnabled(enabled); }

        /// <inheritdoc cref="IAdapterServiceClient.Fac_Calibrate"/>
        public void Fac_Calibrate() { if (TryConnectFac()) Instance.Fac_Calibrate(); }

        /// <inheritdoc cref="IAdapterServiceClient.Fac_ShowTrackStatusWindow"/>
        public void Fac_ShowTrackStatusWindow() { if (TryConnectFac()) Instance.Fac_ShowTrackStatusWindow(); }

        /// <inheritdoc cref="IAdapterServiceClient.Fac_OpenSettingsApplication"/>
        public void Fac_OpenSettingsApplication() { if (TryConnectFac()) Instance.Fac_OpenSettingsApplication(); }

        /// <inheritdoc cref="IAdapterServiceClient.Fac_GetSettingsSnapshot"/>
        public AdapterFacSettings? Fac_GetSettingsSnapshot() => TryConnectFac() ? Instance.Fac_GetSettingsSnapshot() : null;

        /// <inheritdoc cref="IAdapterServiceClient.SwiftKeySdk_CreateAsync"/>
        public Task SwiftKeySdk_CreateAsync(CancellationToken cancellationToken = default) => TryConnect(cancellationToken) ? Instance.SwiftKeySdk_CreateAsync(cancellationToken) : Task.CompletedTask;

        /// <inheritdoc cref="IAdapterServiceClient.SwiftKeySdk_DisposeAsync"/>
        public Task SwiftKeySdk_DisposeAsync(CancellationToken cancellationToken = default) => TryConnect(cancellationToken) ? Instance.SwiftKeySdk_DisposeAsync(cancellationToken) : Task.CompletedTask;

        /// <inheritdoc cref="IAdapterServiceClient.SwiftKeySdk_CreateSessionAsync"/>
        public Task<Guid> SwiftKeySdk_CreateSessionAsync(string license, CancellationToken cancellationToken = default) => TryConnect(cancellationToken) ? Instance.SwiftKeySdk_CreateSessionAsync(license, cancellationToken) : Task.FromResult(Guid.Empty);

        /// <inheritdoc cref="IAdapterServiceClient.SwiftKeySdk_Session_DisposeAsync"/>
        public Task SwiftKeySdk_Session_DisposeAsync(Guid sessionId, CancellationToken cancellationToken = default) => TryConnect(cancellationToken) ? Instance.SwiftKeySdk_Session_DisposeAsync(sessionId, cancellationToken) : Task.CompletedTask;

        /// <inheritdoc cref="IAdapterServiceClient.SwiftKeySdk_CreateModelSetDescriptionAsync"/>
        public Task<Guid> SwiftKeySdk_CreateModelSetDescriptionAsync(string filePath, CancellationToken cancellationToken = default) => TryConnect(cancellationToken) ? Instance.SwiftKeySdk_CreateModelSetDescriptionAsync(filePath, cancellationToken) : Task.FromResult(Guid.Empty);

        /// <inheritdoc cref="IAdapterServiceClient.SwiftKeySdk_CreateDynamicModelSetDescriptionAsync"/>
        public Task<Guid> SwiftKeySdk_CreateDynamicModelSetDescriptionAsync(string filePath, int ngramOrder, string[] tags = null, AdapterDynamicModelType modelType = default, CancellationToken cancellationToken = default) => TryConnect(cancellationToken) ? Instance.SwiftKeySdk_CreateDynamicModelSetDescriptionAsync(filePath, ngramOrder, tags, modelType, cancellationToken) : Task.FromResult(Guid.Empty);

        /// <inheritdoc cref="IAdapterServiceClient.SwiftKeySdk_ModelSetDescription_DisposeAsync"/>
        public Task SwiftKeySdk_ModelSetDescription_DisposeAsync(Guid modelSetDescriptionId, CancellationToken cancellationToken = default) => TryConnect(cancellationToken) ? Instance.SwiftKeySdk_ModelSetDescription_DisposeAsync(modelSetDescriptionId, cancellationToken) : Task.CompletedTask;

        /// <inheritdoc cref="IAdapterServiceClient.SwiftKeySdk_CreateAllModelsTagSelectorAsync"/>
        public Task<Guid> SwiftKeySdk_CreateAllModelsTagSelectorAsync(CancellationToken cancellationToken = default) => TryConnect(cancellationToken) ? Instance.SwiftKeySdk_CreateAllModelsTagSelectorAsync(cancellationToken) : Task.FromResult(Guid.Empty);

        /// <inheritdoc cref="IAdapterServiceClient.SwiftKeySdk_TagSelector_DisposeAsync"/>
        public Task SwiftKeySdk_TagSelector_DisposeAsync(Guid tagSelectorId, CancellationToken cancellationToken = default) => TryConnect(cancellationToken) ? Instance.SwiftKeySdk_TagSelector_DisposeAsync(tagSelectorId, cancellationToken) : Task.CompletedTask;

        /// <inheritdoc cref="IAdapterServiceClient.SwiftKeySdk_CreateResultsFilterAsync"/>
        public Task<Guid> SwiftKeySdk_CreateResultsFilterAsync(int total, AdapterCapitalizationHint capitalizationHint = default, AdapterVerbatimMode verbatimMode = AdapterVerbatimMode.Enabled, AdapterPredictionMode predictionMode = default, AdapterCorrectionMode correctionMode = default, AdapterPredictionSearchType searchType = default, CancellationToken cancellationToken = default) => TryConnect(cancellationToken) ? Instance.SwiftKeySdk_CreateResultsFilterAsync(total, capitalizationHint, verbatimMode, predictionMode, correctionMode, searchType, cancellationToken) : Task.FromResult(Guid.Empty);

        /// <inheritdoc cref="IAdapterServiceClient.SwiftKeySdk_ResultsFilter_DisposeAsync"/>
        public Task SwiftKeySdk_ResultsFilter_DisposeAsync(Guid resultsFilterId, CancellationToken cancellationToken = default) => TryConnect(cancellationToken) ? Instance.SwiftKeySdk_ResultsFilter_DisposeAsync(resultsFilterId, cancellationToken) : Task.CompletedTask;

        /// <inheritdoc cref="IAdapterServiceClient.SwiftKeySdk_Session_LoadAsync"/>
        public Task<bool> SwiftKeySdk_Session_LoadAsync(Guid sessionId, Guid modelSetDescriptionId, CancellationToken cancellationToken = default) => TryConnect(cancellationToken) ? Instance.SwiftKeySdk_Session_LoadAsync(sessionId, modelSetDescriptionId, cancellationToken) : Task.FromResult(false);

        /// <inheritdoc cref="IAdapterServiceClient.SwiftKeySdk_Session_EnableStochasticTokenizationAsync"/>
        public Task SwiftKeySdk_Session_EnableStochasticTokenizationAsync(Guid sessionId, bool enable, CancellationToken cancellationToken = default) => TryConnect(cancellationToken) ? Instance.SwiftKeySdk_Session_EnableStochasticTokenizationAsync(sessionId, enable, cancellationToken) : Task.CompletedTask;

        /// <inheritdoc cref="IAdapterServiceClient.SwiftKeySdk_Session_SetFloatParameterAsync"/>
        public Task SwiftKeySdk_Session_SetFloatParameterAsync(Guid sessionId, string target, string property, float value, CancellationToken cancellationToken = default) => TryConnect(cancellationToken) ? Instance.SwiftKeySdk_Session_SetFloatParameterAsync(sessionId, target, property, value, cancellationToken) : Task.CompletedTask;

        /// <inheritdoc cref="IAdapterServiceClient.SwiftKeySdk_Trainer_AddSequenceAsync"/>
        public Task SwiftKeySdk_Trainer_AddSequenceAsync(Guid sessionId, Guid sequenceId, CancellationToken cancellationToken = default) => TryConnect(cancellationToken) ? Instance.SwiftKeySdk_Trainer_AddSequenceAsync(sessionId, sequenceId, cancellationToken) : Task.CompletedTask;

        /// <inheritdoc cref="IAdapterServiceClient.SwiftKeySdk_Trainer_AddSequenceAsync(System.Guid,System.Guid,System.Guid,System.Threading.CancellationToken)"/>
        public Task SwiftKeySdk_Trainer_AddSequenceAsync(Guid sessionId, Guid sequenceId, Guid tagSelectorId, CancellationToken cancellationToken = default) => TryConnect(cancellationToken) ? Instance.SwiftKeySdk_Trainer_AddSequenceAsync(sessionId, sequenceId, tagSelectorId, cancellationToken) : Task.CompletedTask;

        /// <inheritdoc cref="IAdapterServiceClient.SwiftKeySdk_Trainer_WriteAsync"/>
        public Task<bool> SwiftKeySdk_Trainer_WriteAsync(Guid sessionId, CancellationToken cancellationToken = default) => TryConnect(cancellationToken) ? Instance.SwiftKeySdk_Trainer_WriteAsync(sessionId, cancellationToken) : Task.FromResult(false);

        /// <inheritdoc cref="IAdapterServiceClient.SwiftKeySdk_Tokenizer_SplitAsync"/>
        public Task<Guid> SwiftKeySdk_Tokenizer_SplitAsync(Guid sessionId, string value, CancellationToken cancellationToken = default) => TryConnect(cancellationToken) ? Instance.SwiftKeySdk_Tokenizer_SplitAsync(sessionId, value, cancellationToken) : Task.FromResult(Guid.Empty);

        /// <inheritdoc cref="IAdapterServiceClient.SwiftKeySdk_Tokenizer_SplitContextCurrentWordAsync"/>
        public Task<Guid> SwiftKeySdk_Tokenizer_SplitContextCurrentWordAsync(Guid sessionId, string value, int contextSize, bool atStartOfMessage, CancellationToken cancellationToken = default) => TryConnect(cancellationToken) ? Instance.SwiftKeySdk_Tokenizer_SplitContextCurrentWordAsync(sessionId, value, contextSize, atStartOfMessage, cancellationToken) : Task.FromResult(Guid.Empty);

        /// <inheritdoc cref="IAdapterServiceClient.SwiftKeySdk_Sequence_DisposeAsync"/>
        public Task SwiftKeySdk_Sequence_DisposeAsync(Guid sequenceId, CancellationToken cancellationToken = default) => TryConnect(cancellationToken) ? Instance.SwiftKeySdk_Sequence_DisposeAsync(sequenceId, cancellationToken) : Task.CompletedTask;

        /// <inheritdoc cref="IAdapterServiceClient.SwiftKeySdk_ContextCurrentWord_DisposeAsync"/>
        public Task SwiftKeySdk_ContextCurrentWord_DisposeAsync(Guid contextId, CancellationToken cancellationToken = default) => TryConnect(cancellationToken) ? Instance.SwiftKeySdk_ContextCurrentWord_DisposeAsync(contextId, cancellationToken) : Task.CompletedTask;

        /// <inheritdoc cref="IAdapterServiceClient.SwiftKeySdk_Predictor_GetPredictionsAsync(System.Guid,System.Guid,System.Guid,System.Threading.CancellationToken)"/>
        public Task<System.Collections.Generic.List<AdapterSwiftKeySdkPrediction>> SwiftKeySdk_Predictor_GetPredictionsAsync(Guid sessionId, Guid contextId, Guid resultsFilterId, CancellationToken cancellationToken = default) => TryConnect(cancellationToken) ? Instance.SwiftKeySdk_Predictor_GetPredictionsAsync(sessionId, contextId, resultsFilterId, cancellationToken) : Task.FromResult(new System.Collections.Generic.List<AdapterSwiftKeySdkPrediction>());

        /// <inheritdoc cref="IAdapterServiceClient.SwiftKeySdk_Predictor_GetPredictionsAsync(System.Guid,System.Guid,System.String,System.Guid,System.Threading.CancellationToken)"/>
        public Task<System.Collections.Generic.List<AdapterSwiftKeySdkPrediction>> SwiftKeySdk_Predictor_GetPredictionsAsync(Guid sessionId, Guid historyId, string context, Guid resultsFilterId, CancellationToken cancellationToken = default) => TryConnect(cancellationToken) ? Instance.SwiftKeySdk_Predictor_GetPredictionsAsync(sessionId, historyId, context, resultsFilterId, cancellationToken) : Task.FromResult(new System.Collections.Generic.List<AdapterSwiftKeySdkPrediction>());

        /// <inheritdoc cref="IAdapterServiceClient.NuanceTts_Voice_ReadTextEvent"/>
        public event EventHandler<(Guid VoiceId, AdapterReadTextEvent Event)> NuanceTts_Voice_ReadTextEvent
        {
            // Nuance TTS read-text events are gated by the general TryConnect only. Each event
            // carries the voice id that NuanceTts_Engine_FactoryVoice returned.
            add { if (TryConnect()) Instance.NuanceTts_Voice_ReadTextEvent += value; }
            remove { if (TryConnect()) Instance.NuanceTts_Voice_ReadTextEvent -= value; }
        }

        /// <inheritdoc cref="IAdapterServiceClient.NuanceTts_Engine_GetVoices"/>
        public System.Collections.Generic.List<AdapterTtsVoiceInfo> NuanceTts_Engine_GetVoices() => TryConnect() ? Instance.NuanceTts_Engine_GetVoices() : new System.Collections.Generic.List<AdapterTtsVoiceInfo>();

        /// <inheritdoc cref="IAdapterServiceClient.NuanceTts_Engine_CanUninstallVoice"/>
        public bool NuanceTts_Engine_CanUninstallVoice(AdapterTtsVoiceInfo info) => TryConnect() && Instance.NuanceTts_Engine_CanUninstallVoice(info);

        /// <inheritdoc cref="IAdapterServiceClient.NuanceTts_Engine_UninstallVoice"/>
        public bool NuanceTts_Engine_UninstallVoice(AdapterTtsVoiceInfo info) => TryConnect() && Instance.NuanceTts_Engine_UninstallVoice(info);

        /// <inheritdoc cref="IAdapterServiceClient.NuanceTts_Engine_FactoryVoice"/>
        public Guid NuanceTts_Engine_FactoryVoice(AdapterTtsVoiceInfo info) => TryConnect() ? Instance.NuanceTts_Engine_FactoryVoice(info) : Guid.Empty;

        /// <inheritdoc cref="IAdapterServiceClient.NuanceTts_Voice_Dispose"/>
        public void NuanceTts_Voice_Dispose(Guid voiceId) { if (TryConnect()) Instance.NuanceTts_Voice_Dispose(voiceId); }

        /// <inheritdoc cref="IAdapterServiceClient.NuanceTts_Voice_Halt"/>
        public void NuanceTts_Voice_Halt(Guid voiceId) { if (TryConnect()) Instance.NuanceTts_Voice_Halt(voiceId); }

        /// <inheritdoc cref="IAdapterServiceClient.NuanceTts_Voice_Speak"/>
        public void NuanceTts_Voice_Speak(Guid voiceId, float rate, float pitch, float volume, string playbackDeviceId, string text) { if (TryConnect()) Instance.NuanceTts_Voice_Speak(voiceId, rate, pitch, volume, playbackDeviceId, text); }

        /// <inheritdoc cref="IAdapterServiceClient.HardwareInfo_GetHardwareType"/>
        public AdapterHardwareType HardwareInfo_GetHardwareType() => TryConnect() ? Instance.HardwareInfo_GetHardwareType() : AdapterHardwareType.Unspecified;

        /// <inheritdoc cref="IAdapterServiceClient.HardwareInfo_GetSerialNumber"/>
        public string HardwareInfo_GetSerialNumber() => TryConnect() ? Instance.HardwareInfo_GetSerialNumber() : string.Empty;

        /// <inheritdoc cref="IAdapterServiceClient.NativeTts_Voice_ReadTextEvent"/>
        public event EventHandler<(Guid VoiceId, AdapterReadTextEvent Event)> NativeTts_Voice_ReadTextEvent
        {
            // Native TTS read-text events follow the same gating and dropped-handler behavior as
            // the Nuance event.
            add { if (TryConnect()) Instance.NativeTts_Voice_ReadTextEvent += value; }
            remove { if (TryConnect()) Instance.NativeTts_Voice_ReadTextEvent -= value; }
        }

        /// <inheritdoc cref="IAdapterServiceClient.NativeTts_Engine_GetVoices"/>
        public System.Collections.Generic.List<AdapterTtsVoiceInfo> NativeTts_Engine_GetVoices() => TryConnect() ? Instance.NativeTts_Engine_GetVoices() : new System.Collections.Generic.List<AdapterTtsVoiceInfo>();

        /// <inheritdoc cref="IAdapterServiceClient.NativeTts_Engine_FactoryVoice"/>
        public Guid NativeTts_Engine_FactoryVoice(AdapterTtsVoiceInfo info) => TryConnect() ? Instance.NativeTts_Engine_FactoryVoice(info) : Guid.Empty;

        /// <inheritdoc cref="IAdapterServiceClient.NativeTts_Voice_Dispose"/>
        public void NativeTts_Voice_Dispose(Guid voiceId) { if (TryConnect()) Instance.NativeTts_Voice_Dispose(voiceId); }

        /// <inheritdoc cref="IAdapterServiceClient.NativeTts_Voice_Halt"/>
        public void NativeTts_Voice_Halt(Guid voiceId) { if (TryConnect()) Instance.NativeTts_Voice_Halt(voiceId); }

        /// <inheritdoc cref="IAdapterServiceClient.NativeTts_Voice_Speak"/>
        public void NativeTts_Voice_Speak(Guid voiceId, float rate, float pitch, float volume, string playbackDeviceId, string text) { if (TryConnect()) Instance.NativeTts_Voice_Speak(voiceId, rate, pitch, volume, playbackDeviceId, text); }

        /// <inheritdoc cref="IAdapterServiceClient.ServiceVersion"/>
        public string ServiceVersion => TryConnect() ? Instance.ServiceVersion : string.Empty;

        /// <summary>
        /// Acts only on a client that already exists: it neither creates one nor sets _closed. A
        /// later gate that passes still calls TryConnect on the closed client.
        /// </summary>
        public void Close() => _instance?.Close();

        /// <summary>
        /// Disposes and forgets the client, then detaches from AppClosing and unregisters from
        /// application events.
        /// </summary>
        public void Dispose()
        {
            _instance?.Dispose();
            // Clearing the field means a call that passes the gate after Dispose builds a
            // brand-new client through Instance rather than reusing the disposed one.
            _instance = null;
            _snapApplication.AppClosing -= OnSnapClosing;
            _applicationEventService.UnRegisterApplicationEventHandler(this);
        }

        /// <summary>
        /// One-way switch. There is no path back to false.
        /// </summary>
        private void OnSnapClosing() => _closed = true;

        /// <summary>
        /// Checks are ordered from cheapest to most expensive: primary-instance flag, then the
        /// closing flag, then the real connection attempt. Only the last one can construct the
        /// client and touch the pipe.
        /// </summary>
        public bool TryConnect(CancellationToken ct)
        {
            if (!_isPrimaryInstance)
            {
                // Non-primary instances return here, so Instance is never evaluated and no client
                // or server process is involved.
                return false;
            }

            // Once the app is closing, no new named-pipe connections are initiated.
            if (_closed)
            {
                // After AppClosing the client is left untouched, so shutdown doesn't start a new
                // server or pipe.
                return false;
            }

            // The first pass through here creates the client through the lazy Instance property.
            // The token is handed on so that the async SwiftKey wrappers can cancel the connection
            // attempt itself.
            return Instance.TryConnect(ct);
        }

        /// <summary>
        /// Used by the synchronous members, which can't cancel the connection attempt.
        /// </summary>
        private bool TryConnect() => TryConnect(CancellationToken.None);

        /// <summary>
        /// Short-circuits to <c>false</c> without contacting the adapter service
        /// (or even constructing the <see cref="Instance"/>) when FAC is not installed.
        /// </summary>
        private bool TryConnectFac()
        {
            // The probe runs at most once per object, and a false result is cached too, so an FAC
            // install made later is not seen by this instance. Because the probe comes before
            // TryConnect, a false result means no client is created and no connection is tried.
            _facInstalled ??= FacDetection.IsFacInstalled();
            return _facInstalled.Value && TryConnect();
        }

        /// <inheritdoc />
        Task IApplicationEventHandler.OnAppDidBecomeActive()
        {
            // Reconnects only when a client already exists, so activation alone never creates a
            // client or launches the server. The result of TryConnect is ignored.
            if (_instance != null)
            {
                TryConnect();
            }
            return Task.CompletedTask;
        }

        /// <inheritdoc />
        Task IApplicationEventHandler.OnAppWillResignActive()
        {
            // Nothing to do when the app goes inactive. The existing connection is left as it is.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Bridges the client's logger interface to Microsoft.Extensions.Logging: each Debug,
        /// Error, Info, Trace and Warn overload maps onto the matching Log* extension method.
        /// </summary>
        private class AdapterServiceLogger : IAdapterServiceClientLogger
        {

            #region Debug
            /// <summary>
            /// The message is forwarded unchanged as the log message argument, with no extra
            /// formatting done here.
            /// </summary>
            public void Debug(string message) => _logger.LogDebug(message);

            public void Debug(string message, params object[] args) => _logger.LogDebug(message, args);

            /// <summary>
            /// Overloads taking an exception pass it through as the log entry's exception,
            /// alongside the message and its arguments.
            /// </summary>
            public void Debug(Exception exception, string message, params object[] args) => _logger.LogDebug(exception, message, args);

            #endregion Debug

            #region Error
            public void Error(string message) => _logger.LogError(message);

            public void Error(string message, params object[] args) => _logger.LogError(message, args);

            public void Error(Exception exception, string message, params object[] args) => _logger.LogError(exception, message, args);
            #endregion
            #region Info
            /// <summary>
            /// Info maps to LogInformation, the only level whose name differs between the two
            /// interfaces.
            /// </summary>
            public void Info(string message) => _logger.LogInformation(message);

            public void Info(string message, params object[] args) => _logger.LogInformation(message, args);

            public void Info(Exception exception, string message, params object[] args) => _logger.LogInformation(exception, message, args);
            #endregion

            #region Trace
            public void Trace(string message) => _logger.LogTrace(message);

            public void Trace(string message, params object[] args) => _logger.LogTrace(message, args);

            public void Trace(Exception exception, string message, params object[] args) => _logger.LogTrace(exception, message, args);
            #endregion

            #region Warn
            /// <summary>
            /// Warn maps to LogWarning.
            /// </summary>
            public void Warn(string message) => _logger.LogWarning(message);

            public void Warn(string message, params object[] args) => _logger.LogWarning(message, args);

            public void Warn(Exception exception, string message, params object[] args) => _logger.LogWarning(exception, message, args);
            #endregion
            /// <summary>
            /// Although it is declared last, this field initializer runs when the logger is
            /// constructed, resolving a typed ILogger from CoreIoc. CoreIoc must therefore be set
            /// up before the first client is built through Instance.
            /// </summary>
            private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<AdapterServiceLogger>>();
        }
    }
}
