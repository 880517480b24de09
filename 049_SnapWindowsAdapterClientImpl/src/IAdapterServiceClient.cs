/*
 * Declares every request a client can make of the adapter server, grouped by a prefix per
 * subsystem: I110 audio jack, FAC gaze control, SwiftKey SDK text prediction, Nuance and native
 * text-to-speech, and hardware info. Each SwiftKey SDK member returns a Task and takes an optional
 * cancellation token, while the other calls return their results directly. Objects on the server
 * are referred to by Guid: a Create or Factory call returns the id, later calls pass it back, and
 * a matching Dispose call releases it. Server pushes arrive as events, and the TTS events carry
 * the voice id they concern.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Snap.Windows.Adapter.Contracts.FAC;
using Snap.Windows.Adapter.Contracts.HardwareInfo;
using Snap.Windows.Adapter.Contracts.I110;
using Snap.Windows.Adapter.Contracts.SwiftKey;
using Snap.Windows.Adapter.Contracts.Tts;

namespace Snap.Windows.Adapter.Client
{
    /// <summary>
    /// Client side of the adapter service: each member is a call to the adapter server process, and
    /// each event is raised when the server pushes it. Dispose closes the connection.
    /// </summary>
    public interface IAdapterServiceClient : IDisposable
    {
        string ServiceVersion { get; }

        /// <summary>
        /// Connects to the adapter service, starting the server when needed; false when it cannot.
        /// </summary>
        bool TryConnect(CancellationToken ct = default);

        /// <summary>
        /// Closes the connection; safe to call repeatedly.
        /// </summary>
        void Close();

        // I110 first and second generation

        event EventHandler<AdapterAudioJackState>? I110FirstGeneration_AudioJackStateChanged;

        bool I110FirstGeneration_IsAudioJackDevice(string? deviceId);

        AdapterAudioJackState I110FirstGeneration_GetAudioJackState();

        /// <summary>
        /// Paired with I110SecondGeneration_Uninitialize; the first generation members have no such
        /// pair.
        /// </summary>
        bool I110SecondGeneration_Initialize();

        void I110SecondGeneration_Uninitialize();

        bool I110SecondGeneration_IsAudioJackDevice(string? deviceId);

        AdapterAudioJackState I110SecondGeneration_GetAudioJackState();

        // FAC

        event EventHandler<AdapterInteractionMode>? Fac_InteractionModeChanged;

        event EventHandler<AdapterWindowsControlMode>? Fac_WindowsControlModeChanged;

        event EventHandler<AdapterTrackedEye>? Fac_TrackedEyeChanged;

        /// <summary>
        /// Settable, as is Fac_InteractionMode, whereas Fac_TrackedEye below can only be read.
        /// </summary>
        AdapterWindowsControlMode Fac_WindowsControlMode { get; set; }

        AdapterInteractionMode Fac_InteractionMode { get; set; }

        AdapterTrackedEye Fac_TrackedEye { get; }

        bool Fac_IsWakeOnGazeEnabled { get; }

        bool Fac_IsBlinkActivationSupported { get; }

        bool Fac_IsWindowsControlSupported { get; }

        /// <summary>
        /// Lets a caller test a mode before assigning it to Fac_WindowsControlMode.
        /// </summary>
        bool Fac_IsWindowsControlModeSupported(AdapterWindowsControlMode mode);

        void Fac_SuppressWindowsControl(bool suppress);

        void Fac_SetIsEnabled(bool enabled);

        void Fac_Calibrate();

        void Fac_ShowTrackStatusWindow();

        void Fac_OpenSettingsApplication();

        /// <summary>
        /// Nullable, so a caller must check for null before reading the settings.
        /// </summary>
        AdapterFacSettings? Fac_GetSettingsSnapshot();

        // SwiftKey SDK

        Task SwiftKeySdk_CreateAsync(CancellationToken cancellationToken = default);

        Task SwiftKeySdk_DisposeAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// The returned session id is what the Session_, Trainer_, Tokenizer_ and Predictor_ calls
        /// take; SwiftKeySdk_Session_DisposeAsync releases it.
        /// </summary>
        Task<Guid> SwiftKeySdk_CreateSessionAsync(string license, CancellationToken cancellationToken = default);

        Task SwiftKeySdk_Session_DisposeAsync(Guid sessionId, CancellationToken cancellationToken = default);

        /// <summary>
        /// The returned id goes to SwiftKeySdk_Session_LoadAsync and is released with
        /// SwiftKeySdk_ModelSetDescription_DisposeAsync.
        /// </summary>
        Task<Guid> SwiftKeySdk_CreateModelSetDescriptionAsync(string filePath, CancellationToken cancellationToken = default);

        /// <summary>
        /// Tags may be null; the returned id is used and released like the one from
        /// SwiftKeySdk_CreateModelSetDescriptionAsync.
        /// </summary>
        Task<Guid> SwiftKeySdk_CreateDynamicModelSetDescriptionAsync(string filePath, int ngramOrder, string[]? tags = null, AdapterDynamicModelType modelType = default, CancellationToken cancellationToken = default);

        Task SwiftKeySdk_ModelSetDescription_DisposeAsync(Guid modelSetDescriptionId, CancellationToken cancellationToken = default);

        /// <summary>
        /// The returned id is what the four-argument SwiftKeySdk_Trainer_AddSequenceAsync overload
        /// takes.
        /// </summary>
        Task<Guid> SwiftKeySdk_CreateAllModelsTagSelectorAsync(CancellationToken cancellationToken = default);

        Task SwiftKeySdk_TagSelector_DisposeAsync(Guid tagSelectorId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Every option but verbatimMode defaults to its enum's default value, while verbatimMode
        /// defaults to Enabled; the returned id is passed to either GetPredictionsAsync overload.
        /// </summary>
        Task<Guid> SwiftKeySdk_CreateResultsFilterAsync(int total, AdapterCapitalizationHint capitalizationHint = default, AdapterVerbatimMode verbatimMode = AdapterVerbatimMode.Enabled, AdapterPredictionMode predictionMode = default, AdapterCorrectionMode correctionMode = default, AdapterPredictionSearchType searchType = default, CancellationToken cancellationToken = default);

        Task SwiftKeySdk_ResultsFilter_DisposeAsync(Guid resultsFilterId, CancellationToken cancellationToken = default);

        Task<bool> SwiftKeySdk_Session_LoadAsync(Guid sessionId, Guid modelSetDescriptionId, CancellationToken cancellationToken = default);

        Task SwiftKeySdk_Session_EnableStochasticTokenizationAsync(Guid sessionId, bool enable, CancellationToken cancellationToken = default);

        Task SwiftKeySdk_Session_SetFloatParameterAsync(Guid sessionId, string target, string property, float value, CancellationToken cancellationToken = default);

        Task SwiftKeySdk_Trainer_AddSequenceAsync(Guid sessionId, Guid sequenceId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Same as the overload above, plus a tag selector id from
        /// SwiftKeySdk_CreateAllModelsTagSelectorAsync.
        /// </summary>
        Task SwiftKeySdk_Trainer_AddSequenceAsync(Guid sessionId, Guid sequenceId, Guid tagSelectorId, CancellationToken cancellationToken = default);

        Task<bool> SwiftKeySdk_Trainer_WriteAsync(Guid sessionId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Returns a sequence id for SwiftKeySdk_Trainer_AddSequenceAsync;
        /// SwiftKeySdk_Sequence_DisposeAsync releases it.
        /// </summary>
        Task<Guid> SwiftKeySdk_Tokenizer_SplitAsync(Guid sessionId, string value, CancellationToken cancellationToken = default);

        /// <summary>
        /// Returns a context id for the first SwiftKeySdk_Predictor_GetPredictionsAsync overload;
        /// SwiftKeySdk_ContextCurrentWord_DisposeAsync releases it.
        /// </summary>
        Task<Guid> SwiftKeySdk_Tokenizer_SplitContextCurrentWordAsync(Guid sessionId, string value, int contextSize, bool atStartOfMessage, CancellationToken cancellationToken = default);

        Task SwiftKeySdk_Sequence_DisposeAsync(Guid sequenceId, CancellationToken cancellationToken = default);

        Task SwiftKeySdk_ContextCurrentWord_DisposeAsync(Guid contextId, CancellationToken cancellationToken = default);

        Task<List<AdapterSwiftKeySdkPrediction>> SwiftKeySdk_Predictor_GetPredictionsAsync(Guid sessionId, Guid contextId, Guid resultsFilterId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Takes a history id and the context as a string instead of a prepared context id.
        /// </summary>
        Task<List<AdapterSwiftKeySdkPrediction>> SwiftKeySdk_Predictor_GetPredictionsAsync(Guid sessionId, Guid historyId, string context, Guid resultsFilterId, CancellationToken cancellationToken = default);

        // Nuance TTS

        event EventHandler<(Guid VoiceId, AdapterReadTextEvent Event)>? NuanceTts_Voice_ReadTextEvent;

        List<AdapterTtsVoiceInfo> NuanceTts_Engine_GetVoices();

        /// <summary>
        /// Lets a caller check a voice before NuanceTts_Engine_UninstallVoice; the native engine
        /// has neither call.
        /// </summary>
        bool NuanceTts_Engine_CanUninstallVoice(AdapterTtsVoiceInfo info);

        bool NuanceTts_Engine_UninstallVoice(AdapterTtsVoiceInfo info);

        /// <summary>
        /// Returns the voice id the NuanceTts_Voice_ calls take and NuanceTts_Voice_ReadTextEvent
        /// reports; NuanceTts_Voice_Dispose releases it.
        /// </summary>
        Guid NuanceTts_Engine_FactoryVoice(AdapterTtsVoiceInfo info);

        void NuanceTts_Voice_Dispose(Guid voiceId);

        void NuanceTts_Voice_Halt(Guid voiceId);

        void NuanceTts_Voice_Speak(Guid voiceId, float rate, float pitch, float volume, string playbackDeviceId, string text);

        // Native TTS

        event EventHandler<(Guid VoiceId, AdapterReadTextEvent Event)>? NativeTts_Voice_ReadTextEvent;

        List<AdapterTtsVoiceInfo> NativeTts_Engine_GetVoices();

        /// <summary>
        /// Returns the voice id the NativeTts_Voice_ calls take and NativeTts_Voice_ReadTextEvent
        /// reports; NativeTts_Voice_Dispose releases it.
        /// </summary>
        Guid NativeTts_Engine_FactoryVoice(AdapterTtsVoiceInfo info);

        void NativeTts_Voice_Dispose(Guid voiceId);

        void NativeTts_Voice_Halt(Guid voiceId);

        void NativeTts_Voice_Speak(Guid voiceId, float rate, float pitch, float volume, string playbackDeviceId, string text);

        // Hardware info

        AdapterHardwareType HardwareInfo_GetHardwareType();

        /// <summary>
        /// Nullable, so a caller must handle a missing serial number.
        /// </summary>
        string? HardwareInfo_GetSerialNumber();
    }
}
