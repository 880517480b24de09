/*
 * Exposes hardware information, FAC control, audio jack state for two I110 generations, SwiftKey
 * prediction, and native and Nuance text to speech through one service object, forwarding each
 * interface call to a library object that is created on first use. Library objects the client
 * works with, such as voices, sessions and sequences, stay inside the service in per-kind
 * dictionaries, and the client only ever holds the random Guid handles that later calls use to
 * look them up. Library events and speech progress go out through MakeCallback, which builds an
 * AdapterServiceCallback over RaiseEvent, the only method that raises EventRaised. Start must run
 * first to record the hardware type and do the I110 setup. Dispose undoes that setup, releases the
 * FAC client and SwiftKey SDK, and drops the cached TTS engines. Both TTS engines are wrapped in
 * nested classes that catch and log every exception thrown inside them and return default values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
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
using Snap.Windows.Adapter.Server.FrameworkAbstraction;
using Snap.Windows.Adapter.Server.Utilities;
using Briteza.AudioOutputDevices.Windows.Common;
using Briteza.CommonAccessories;
using Briteza.GibbonAccessories.Net;
using Briteza.GibbonMlkAccessories.Net;
using Briteza.HardwareInfo;
using Briteza.HardwareInfo.Net.HardwareLicensing;
using Briteza.MediaFramework.WindowsCommon;
using Briteza.Prediction.SwiftKey;
using Briteza.Prediction.SwiftKey.Native;
using Briteza.Tts;
using Briteza.Tts.Net;
using Briteza.Tts.Nuance;
using Briteza.Tts.Nuance.Net;

namespace Snap.Windows.Adapter.Server.Service
{
    /// <summary>
    /// Service instance for host application.
    /// </summary>
    sealed class AdapterService : IAdapterService, IHardwareInfoApi, IFacApi, II110FirstGenerationApi,
                                  I110SecondGenerationApi, ISwiftKeySdkApi, INuanceTtsApi, INativeTtsApi, IDisposable
    {
        #region Fields
      
        /// <summary>
        /// Static, so one logger is shared by every instance; it is filled on first use of the
        /// Logger property, and the nested TTS wrappers log through it too.
        /// </summary>
        private static ILogger _logger;
        /// <summary>
        /// Set only by Start, and read by InitializeForHardware and DisposeForHardware; a service
        /// disposed without Start switches on the enum's default value instead.
        /// </summary>
        private AdapterHardwareType _hardwareType;
        /// <summary>
        /// Null until the first FAC call goes through GetOrCreateFacClient, and set back to null by
        /// TryDisposeFac so that the next FAC call builds and initializes a new client.
        /// </summary>
        private FacClient _facClient;

        /// <summary>
        /// Cached result of FactoryHardwareInfo. Once stored, including the NoHardwareInfo
        /// fallback, it is never cleared, so the lookup is not repeated for this instance.
        /// </summary>
        private IHardwareInfo _hardwareInfo;

        #endregion Fields

        #region Public Methods

        /// <summary>
        /// Reports the version of the process's entry assembly, not of the assembly holding this
        /// class, as dotted text.
        /// </summary>
        public string ServiceVersion()
        {
            // GetEntryAssembly returns null when the process was started from unmanaged code, so
            // this chain can throw; any exception yields an empty string instead of reaching the
            // client.
            try
            {
                return Assembly.GetEntryAssembly().GetName().Version.ToString();
            }
            catch
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Lets a client test the event path: an event named "Pong" with null data goes out through
        /// EventRaised, and with no subscriber nothing happens.
        /// </summary>
        public void Ping() => RaiseEvent("Pong", null);

        /// <summary>
        /// Runs the managed cleanup in Dispose(bool) and tells the garbage collector not to
        /// finalize this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Raised at the end of Start with this service as sender, and only if Initialize returned
        /// without throwing.
        /// </summary>
        public event EventHandler<EventArgs> ServiceOpened;

        /// <summary>
        /// Carries every outgoing notification as an event name plus a payload; RaiseEvent is its
        /// only raiser, and MakeCallback hands RaiseEvent to each callback object it builds.
        /// </summary>
        public event Action<string, Object> EventRaised;

        /// <summary>
        /// The hardware type must be stored before Initialize, because InitializeForHardware
        /// chooses the I110 setup from it.
        /// </summary>
        public void Start(AdapterHardwareType hardwareType)
        {
            // Save our startup parameters
            _hardwareType = hardwareType;

            // Perform our AdapterObject acton
            Initialize();

            // All done, let caller know we have opened
            ServiceOpened?.Invoke(this, EventArgs.Empty);
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Created through NLogProvider on first access; the backing field is static, so every
        /// instance and the nested classes reuse it.
        /// </summary>
        private static ILogger Logger => _logger ?? (_logger = NLogProvider.GetLogFor<AdapterService>());

        /// <summary>
        /// Builds a new AdapterServiceCallback around RaiseEvent for each call and passes it to the
        /// action, so each event handler only has to invoke one typed method, such as
        /// Fac_TrackedEyeChanged, on it.
        /// </summary>
        private void MakeCallback(Action<IAdapterServiceCallback> callbackAction)
        {
            var callbackObj = new AdapterServiceCallback(RaiseEvent);
            callbackAction(callbackObj);
        }

        /// <summary>
        /// Null-conditional invoke: when nothing subscribes to EventRaised, the event is dropped
        /// silently.
        /// </summary>
        private void RaiseEvent(string eventName, Object data) => EventRaised?.Invoke(eventName, data);

        /// <summary>
        /// Only the hardware step does any work; the five Try initializers are empty, and every
        /// other component is created on its first call.
        /// </summary>
        private void Initialize()
        {
            InitializeForHardware();
            TryInitializeFac();
            TryInitializeSwiftKey();
            TryInitializeNuanceTts();
            TryInitializeHardwareInfo();
            TryInitializeNativeTts();
        }

        /// <summary>
        /// Only the disposing path does anything. Hardware cleanup runs first, then the FAC client
        /// is unhooked and disposed, the SwiftKey SDK is disposed, and the cached Nuance and native
        /// engines are dropped; the hardware info step does nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            DisposeForHardware();
            TryDisposeFac();
            TryDisposeSwiftKey();
            TryDisposeNuanceTts();
            TryDisposeHardwareInfo();
            TryDisposeNativeTts();
        }

        /// <summary>
        /// Only the first and second I110 generations have a case; any other hardware type falls
        /// through the switch and no setup is done.
        /// </summary>
        private void InitializeForHardware()
        {
            switch (_hardwareType)
            {
                case AdapterHardwareType.I110FirstGeneration:
                    I110FirstGeneration_InitializeAdapter();
                    break;

                case AdapterHardwareType.I110SecondGeneration:
                    I110SecondGeneration_InitializeAdapter();
                    break;
            }
        }

        /// <summary>
        /// Switches on the same stored type as InitializeForHardware, so Dispose pairs with the
        /// setup Start chose; other types again do nothing.
        /// </summary>
        private void DisposeForHardware()
        {
            switch (_hardwareType)
            {
                case AdapterHardwareType.I110FirstGeneration:
                    I110FirstGeneration_DisposeAdapter();
                    break;

                case AdapterHardwareType.I110SecondGeneration:
                    I110SecondGeneration_DisposeAdapter();
                    break;
            }
        }

        #region IFacApi

        /// <summary>
        /// Every FAC call goes through this property, so the first one creates, hooks up and
        /// initializes the client.
        /// </summary>
        private FacClient FacClient => GetOrCreateFacClient();

        /// <summary>
        /// Each Fac_ member only forwards to the client; results and any exceptions come straight
        /// from FacClient, with no handling here.
        /// </summary>
        public AdapterWindowsControlMode Fac_GetWindowsControlMode() => FacClient.GetWindowsControlMode();

        public void Fac_SetWindowsControlMode(AdapterWindowsControlMode mode) =>
            FacClient.SetWindowsControlMode(mode);

        public AdapterInteractionMode Fac_GetInteractionMode() => FacClient.GetInteractionMode();

        public void Fac_SetInteractionMode(AdapterInteractionMode mode) => FacClient.SetInteractionMode(mode);

        public AdapterTrackedEye Fac_GetTrackedEye() => FacClient.GetTrackedEye();

        public bool Fac_IsWakeOnGazeEnabled() => FacClient.IsWakeOnGazeEnabled();

        public bool Fac_IsBlinkActivationSupported() => FacClient.IsBlinkActivationSupported();

        public bool Fac_IsWindowsControlSupported() => FacClient.IsWindowsControlSupported();

        public bool Fac_IsWindowsControlModeSupported(AdapterWindowsControlMode mode) => FacClient.IsWindowsControlModeSupported(mode);

        public void Fac_SuppressWindowsControl(bool suppress) => FacClient.SuppressWindowsControl(suppress);

        public void Fac_SetIsEnabled(bool enabled) => FacClient.SetIsEnabled(enabled);

        public void Fac_Calibrate() => FacClient.Calibrate();

        public void Fac_ShowTrackStatusWindow() => FacClient.ShowTrackStatusWindow();

        public void Fac_OpenSettingsApplication() => FacClient.OpenSettingsApplication();

        /// <summary>
        /// A null snapshot from FacClient reaches the client unchanged.
        /// </summary>
        public AdapterFacSettings? Fac_GetSettingsSnapshot() => FacClient.GetSettingsSnapshot();

        /// <summary>
        /// FAC is not set up at start; GetOrCreateFacClient does this on first use instead.
        /// </summary>
        private void TryInitializeFac()
        {
            // no-op
        }

        private FacClient GetOrCreateFacClient()
        {
           
            if (_facClient == null)
            {
                _facClient = new FacClient();
                // The three handlers are attached before Initialize, so any change event raised
                // during Initialize already finds them.
                _facClient.InteractionModeChanged += OnFacClientInteractionModeChanged;
                _facClient.WindowsControlModeChanged += OnFacClientWindowsControlModeChanged;
                _facClient.TrackedEyeChanged += OnFacClientTrackedEyeChanged;
                _facClient.Initialize();
            }

            return _facClient;
        }

        /// <summary>
        /// Detaches the same three handlers before disposing, so later events from the old client
        /// no longer reach MakeCallback.
        /// </summary>
        private void TryDisposeFac()
        {
            if (_facClient != null)
            {
                _facClient.InteractionModeChanged -= OnFacClientInteractionModeChanged;
                _facClient.WindowsControlModeChanged -= OnFacClientWindowsControlModeChanged;
                _facClient.TrackedEyeChanged -= OnFacClientTrackedEyeChanged;
                _facClient.Dispose();
                // Clearing the field lets a later FAC call create a fresh client rather than use
                // the disposed one.
                _facClient = null;
            }
        }

        /// <summary>
        /// Each FAC change event becomes the matching Fac_ callback carrying the new value; the
        /// sender is not passed on.
        /// </summary>
        private void OnFacClientInteractionModeChanged(object sender, AdapterInteractionMode mode) =>
            MakeCallback(instance => instance.Fac_InteractionModeChanged(mode));

        private void OnFacClientWindowsControlModeChanged(object sender, AdapterWindowsControlMode mode) => 
            MakeCallback(instance => instance.Fac_WindowsControlModeChanged(mode));

        private void OnFacClientTrackedEyeChanged(object sender, AdapterTrackedEye e) => 
            MakeCallback(instance => instance.Fac_TrackedEyeChanged(e));

        #endregion IFacApi

        #region IHardwareInfoApi

		/// <summary>
		/// Acquires the hardware info and returns it.
		/// </summary>
		private IHardwareInfo HardwareInfo => _hardwareInfo ?? (_hardwareInfo = FactoryHardwareInfo());

        /// <summary>
        /// Returns the hardware type.
        /// </summary>
        public AdapterHardwareType HardwareInfo_GetHardwareType() => ToAdapterHardwareType(HardwareInfo.HardwareType);

        /// <summary>
        /// Returns the serial number of the I-110 attached to this computer.
        /// </summary>
        public string HardwareInfo_GetSerialNumber() => HardwareInfo.HardwareIdentifier.Identifier;

        /// <summary>
        /// Hardware info needs no start step; the HardwareInfo property looks it up on first use.
        /// </summary>
        private void TryInitializeHardwareInfo()
        {
            // no-op
        }

        /// <summary>
        /// Nothing is released here: the cached hardware info stays in its field after Dispose.
        /// </summary>
        private void TryDisposeHardwareInfo()
        {
            // no-op
        }

        /// <summary>
        /// Any failure falls back to an Unknown instance with an empty identifier. The
        /// HardwareInfo property caches the fallback, so a failed lookup is not retried for this
        /// service instance.
        /// </summary>
        private static IHardwareInfo FactoryHardwareInfo()
        {
            try
            {
                // Logger.Info is passed as the provider's logging callback, so messages from the
                // provider land in this class's log.
                return NetHardwareInfoFactory
                    .FactoryHardwareInfoProvider(Logger.Info)
                    .GetHardwareInfo();
            }
            catch (Exception e)
            {
                // Logged at Info level before the fallback is returned; for example, after a
                // failed lookup HardwareInfo_GetHardwareType returns WindowsGeneric, because
                // Unknown has no case in ToAdapterHardwareType.
                Logger.Info("Exception in AdapterService.FactoryHardwareInfo()", e);
                return new NoHardwareInfo();
            }
        }

        /// <summary>
        /// Each known type maps one to one. Any value without a case, including Unknown,
        /// becomes AdapterHardwareType.WindowsGeneric.
        /// </summary>
        private static AdapterHardwareType ToAdapterHardwareType(HardwareType type)
        {
            // The BritezaTango names lose their prefix on the adapter side; for example
            // BritezaTangoLite maps to TangoLite and BritezaTangoAcDc to TangoAcdc.
            switch (type)
            {
                case HardwareType.ISeries12:                 return AdapterHardwareType.ISeries12;
                case HardwareType.ISeries15:                 return AdapterHardwareType.ISeries15;
                case HardwareType.ISeries12Plus:             return AdapterHardwareType.ISeries12Plus;
                case HardwareType.ISeries15Plus:             return AdapterHardwareType.ISeries15Plus;
                case HardwareType.Indi10:                    return AdapterHardwareType.Indi10;
                case HardwareType.Indi7:                     return AdapterHardwareType.Indi7;
                case HardwareType.I110FirstGeneration:       return AdapterHardwareType.I110FirstGeneration;
                case HardwareType.I110SecondGeneration:      return AdapterHardwareType.I110SecondGeneration;
                case HardwareType.ISeries13:                 return AdapterHardwareType.ISeries13;
                case HardwareType.ISeries16:                 return AdapterHardwareType.ISeries16;
                case HardwareType.EyeMobilePlus:             return AdapterHardwareType.EyeMobilePlus;
                case HardwareType.ISeriesTD13:               return AdapterHardwareType.ISeriesTD13;
                case HardwareType.ISeriesTD16:               return AdapterHardwareType.ISeriesTD16;
                case HardwareType.I110ThirdGeneration:       return AdapterHardwareType.I110ThirdGeneration;
                case HardwareType.BritezaTango:              return AdapterHardwareType.Tango;
                case HardwareType.BritezaTangoAcDc:          return AdapterHardwareType.TangoAcdc;
                case HardwareType.BritezaTangoFaaGeo:        return AdapterHardwareType.TangoFaaGeo;
                case HardwareType.BritezaTangoFaaNet:        return AdapterHardwareType.TangoFaaNet;
                case HardwareType.BritezaTangoLite:          return AdapterHardwareType.TangoLite;
                case HardwareType.BritezaTangoWFG:           return AdapterHardwareType.TangoWFG;
                case HardwareType.BritezaTangoWFGLite:       return AdapterHardwareType.TangoWFGLite;
                case HardwareType.BritezaTangoWFN:           return AdapterHardwareType.TangoWFN;
                case HardwareType.BritezaTangoWFNLite:       return AdapterHardwareType.TangoWFNLite;
                case HardwareType.BritezaTangoWLGA:          return AdapterHardwareType.TangoWLGA;
                case HardwareType.BritezaTangoWLGALite:      return AdapterHardwareType.TangoWLGALite;
                case HardwareType.BritezaTangoWaves:         return AdapterHardwareType.TangoWaves;
                case HardwareType.BritezaTangoWavesFaaGeo:   return AdapterHardwareType.TangoWavesFaaGeo;
                case HardwareType.BritezaTangoWavesFaaNet:   return AdapterHardwareType.TangoWavesFaaNet;
            }

            return AdapterHardwareType.WindowsGeneric;
        }

        /// <summary>
        /// This is the fallback returned when hardware lookup throws. It always reports Unknown,
        /// with an empty software identifier.
        /// </summary>
        class NoHardwareInfo : IHardwareInfo
        {
            public Briteza.HardwareInfo.HardwareType HardwareType { get; } = Briteza.HardwareInfo.HardwareType.Unknown;

            /// <summary>
            /// Built once per fallback object and tagged with SoftwareIdentifier as its source.
            /// </summary>
            public HardwareIdentifier HardwareIdentifier { get; } =
                new HardwareIdentifier(HardwareIdentifierSource.SoftwareIdentifier, "");
        }

        #endregion IHardwareInfoApi

        #region II110FirstGenerationApi

        /// <summary>
        /// Created on first use; for the first generation that happens in Start, when the audio
        /// jack handler is attached.
        /// </summary>
        private Gibbon Gibbon => _gibbon ?? (_gibbon = new Gibbon());
        private Gibbon _gibbon;

		/// <summary>
		/// The device id goes straight to Gibbon; no check is made here.
		/// </summary>
		public bool I110FirstGeneration_IsAudioJackDevice(string deviceId) => Gibbon.IsAudioJackDevice(deviceId);

		/// <summary>
		/// Reads the current jack state on demand and converts it with the same mapping used for
		/// change events.
		/// </summary>
		public AdapterAudioJackState I110FirstGeneration_GetAudioJackState()
		{
			var state = Gibbon.GetAudioJackState();

			return ToAdapterAudioJackState(state);
		}

		/// <summary>
		/// Runs from Start only when the stored type is I110FirstGeneration; the property creates
		/// the Gibbon object and the handler is subscribed to jack changes.
		/// </summary>
		private void I110FirstGeneration_InitializeAdapter() => Gibbon.OnAudioJackStateChanged += Gibbon_OnAudioJackStateChanged;

		/// <summary>
		/// Runs from Dispose for the same stored type and unsubscribes the handler attached in
		/// Start.
		/// </summary>
		private void I110FirstGeneration_DisposeAdapter() => Gibbon.OnAudioJackStateChanged -= Gibbon_OnAudioJackStateChanged;

        /// <summary>
        /// Each jack change becomes an I110FirstGeneration_OnAudioJackStateChanged callback
        /// carrying the converted state.
        /// </summary>
        private void Gibbon_OnAudioJackStateChanged(object sender, AudioJackState state) => MakeCallback(callback =>
        {
            callback.I110FirstGeneration_OnAudioJackStateChanged(ToAdapterAudioJackState(state));
        });

        /// <summary>
        /// Shared by both generations: Out maps to Unplugged, In maps to Plugged, and any other
        /// value maps to Unknown.
        /// </summary>
        private AdapterAudioJackState ToAdapterAudioJackState(AudioJackState state)
        {
            switch (state)
            {
                case AudioJackState.Out : return AdapterAudioJackState.Unplugged;
                case AudioJackState.In  : return AdapterAudioJackState.Plugged;
            }

            return AdapterAudioJackState.Unknown;
        }

        #endregion II110FirstGenerationApi

        #region I110SecondGenerationApi

        /// <summary>
        /// Created on first use; Start does not touch it, so it is first built by a client call or
        /// by DisposeForHardware.
        /// </summary>
        private GibbonMlk GibbonMlk => _gibbonMlk ?? (_gibbonMlk = new GibbonMlk());

        private GibbonMlk _gibbonMlk;

        /// <summary>
        /// The client must start the second generation with this call; the result of
        /// GibbonMlk.Initialize is returned as is.
        /// </summary>
        public bool I110SecondGeneration_Initialize() => GibbonMlk.Initialize();

        /// <summary>
        /// For the second generation, Uninitialize can run twice: once from this client call and
        /// again from DisposeForHardware during Dispose.
        /// </summary>
        public void I110SecondGeneration_Uninitialize() => GibbonMlk.Uninitialize();

        public bool I110SecondGeneration_IsAudioJackDevice(string deviceId) => GibbonMlk.IsAudioJackDevice(deviceId);

        /// <summary>
        /// Uses the same jack state mapping as the first generation.
        /// </summary>
        public AdapterAudioJackState I110SecondGeneration_GetAudioJackState()
        {
            var state = GibbonMlk.GetAudioJackState();

            return ToAdapterAudioJackState(state);
        }

        /// <summary>
        /// Start does no setup for the second generation; the client starts it through
        /// I110SecondGeneration_Initialize.
        /// </summary>
        private void I110SecondGeneration_InitializeAdapter() { }

        /// <summary>
        /// Called from Dispose when the stored type is I110SecondGeneration; if no GibbonMlk exists
        /// yet, the property creates one before Uninitialize runs.
        /// </summary>
        private void I110SecondGeneration_DisposeAdapter() => GibbonMlk.Uninitialize();

        #endregion I110SecondGenerationApi

        #region INativeTtsApi

        /// <summary>
        /// Built on first use by FactoryNativeTtsEngine and cleared by TryDisposeNativeTts, after
        /// which the next access builds a new engine.
        /// </summary>
        private INativeEngine NativeTts => _nativeTts ?? (_nativeTts = FactoryNativeTtsEngine());

        private INativeEngine _nativeTts;

        /// <summary>
        /// Maps the Guid handles given to the client onto native voices; created by the first
        /// FactoryVoice call and never reassigned afterward.
        /// </summary>
        private Dictionary<Guid, ITtsVoice> _nativeVoices;

        /// <summary>
        /// Blocks until GetVoicesAsync finishes; a failed task rethrows from .Result wrapped in an
        /// AggregateException. Each voice is converted with NativeToAdapterVoiceInfo, which packs
        /// the key and tag for the way back.
        /// </summary>
        public List<AdapterTtsVoiceInfo> NativeTts_Engine_GetVoices() =>
            NativeTts.GetVoicesAsync(CancellationToken.None)
                .Result.Select(v => NativeToAdapterVoiceInfo(v))
                .ToList();

        /// <summary>
        /// Converts the client's info back using the running engine's Uid, creates the voice, and
        /// stores it under a new random Guid; two calls with the same info give two voices with
        /// different handles.
        /// </summary>
        public Guid NativeTts_Engine_FactoryVoice(AdapterTtsVoiceInfo info)
        {
            if (_nativeVoices == null)
            {
                _nativeVoices = new Dictionary<Guid, ITtsVoice>();
            }

            // Whatever the wrapped FactoryVoice returns is stored, including null when creation
            // threw inside the wrapper.
            var voice = NativeTts.FactoryVoice(AdapterToNativeVoiceInfo(info, NativeTts.Info.Uid));

            var id = Guid.NewGuid();

            _nativeVoices[id] = voice;

            return id;
        }

        /// <summary>
        /// An unknown handle, or a call before any voice exists, is ignored; a known voice is
        /// disposed before its entry is removed, so repeating the call with that handle does
        /// nothing.
        /// </summary>
        public void NativeTts_Voice_Dispose(Guid voiceId)
        {
            if (_nativeVoices == null)
            {
                return;
            }

            if (!_nativeVoices.TryGetValue(voiceId, out var voice))
            {
                return;
            }

            voice.Dispose();

            _nativeVoices.Remove(voiceId);
        }

        /// <summary>
        /// Halts the voice if the handle is known; the bool returned by Halt is discarded.
        /// </summary>
        public void NativeTts_Voice_Halt(Guid voiceId)
        {
            if (_nativeVoices == null)
            {
                return;
            }

            if (!_nativeVoices.TryGetValue(voiceId, out var voice))
            {
                return;
            }

            voice.Halt();
        }

        /// <summary>
        /// Rate, pitch and volume are applied on every call, so each utterance uses the values sent
        /// with it. The handle is passed as the speech tag so that OnNativeVoiceSpeechEvent can
        /// tell which voice produced an event.
        /// </summary>
        public void NativeTts_Voice_Speak(Guid voiceId, float rate, float pitch, float volume, string playbackDeviceId, string text)
        {
            if (_nativeVoices == null)
            {
                return;
            }

            if (!_nativeVoices.TryGetValue(voiceId, out var voice))
            {
                return;
            }

            voice.Rate = rate;
            voice.Pitch = pitch;
            voice.Volume = volume;
            // Only Text is set on the speakable, and the playback device id goes to the voice
            // unchanged.
            voice.Speak(new AppTtsSpeakable {Text = text}, playbackDeviceId, OnNativeVoiceSpeechEvent, tag: voiceId);
        }

        private void TryInitializeNativeTts()
        {
            // no-op
        }

        /// <summary>
        /// Only the engine reference is dropped; voices already in _nativeVoices keep their
        /// entries.
        /// </summary>
        private void TryDisposeNativeTts()
        {
            _nativeTts = null;
        }


        /// <summary>
        /// Speech progress handler for every native voice; the tag is the Guid that
        /// NativeTts_Voice_Speak passed, so the cast back to Guid holds for speech started by this
        /// class.
        /// </summary>
        private void OnNativeVoiceSpeechEvent(ISpeakable speakable, ReadTextEvent readTextEvent, object tag)
        {
            var voiceId = (Guid)tag;

            // We're hosed
            if (_nativeVoices == null)
            {
                return;
            }

            // We've been disposed
            if (!_nativeVoices.ContainsKey(voiceId))
            {
                return;
            }

            // Converts the library event to an AdapterReadTextEvent and reports it with the voice
            // handle so the client can match it to its own voice.
            MakeCallback(instance => instance.NativeTts_Voice_ReadTextEvent(voiceId, ToAdapterReadTextEvent(readTextEvent)));
        }

        /// <summary>
        /// Each call builds new device collection and audio streamer factory instances over the Wrt
        /// types and wraps the engine so its exceptions are caught and logged.
        /// </summary>
        private static INativeEngine FactoryNativeTtsEngine()
        {
            var deviceCollection = new AppAudioOutputDeviceCollection(new WrtAudioOutputDeviceCollection());

            return new NetNativeExceptionHandlingEngine(
                new AppTtsAudioStreamerFactory(new WrtAudioStreamFactory(), deviceCollection));
        }

        /// <summary>
        /// Tag becomes a two-element array: the voice key first, then the library tag if it is a
        /// string, otherwise null. For example Key "k1" with Tag "t1" gives ["k1", "t1"], which
        /// AdapterToNativeVoiceInfo splits back into Key and Tag.
        /// </summary>
        private static AdapterTtsVoiceInfo NativeToAdapterVoiceInfo(TtsVoiceInfo info) =>
            new AdapterTtsVoiceInfo()
            {
                DisplayName = info.DisplayName,
                Language = info.Language,
                Age = ToAdapterVoiceAge(info.Age),
                Gender = ToAdapterVoiceGender(info.Gender),
                Version = info.Version,
                Tag = new[] { info.Key, info.Tag as string }
            };

        /// <summary>
        /// Reverses the packing done by NativeToAdapterVoiceInfo, so info.Tag must hold at least
        /// two elements. Quality is always Premium, and EngineUid comes from the running engine,
        /// not from the client.
        /// </summary>
        private static TtsVoiceInfo AdapterToNativeVoiceInfo(AdapterTtsVoiceInfo info, string engineUid) =>
            new TtsVoiceInfo()
            {
                EngineUid = engineUid,
                DisplayName = info.DisplayName,
                Key = info.Tag[0],
                Language = info.Language,
                Age = ToTtsVoiceAge(info.Age),
                Gender = ToTtsVoiceGender(info.Gender),
                Quality = VoiceQuality.Premium,
                Version = info.Version,
                Tag = info.Tag[1]

            };

        #endregion INativeTtsApi

        #region INuanceTtsApi

        /// <summary>
        /// Built on first use by FactoryNuanceTtsEngine and cleared by TryDisposeNuanceTts, after
        /// which the next access builds a new engine.
        /// </summary>
        private INuanceEngine NuanceTts => _nuanceTts ?? (_nuanceTts = FactoryNuanceTtsEngine());

        private INuanceEngine _nuanceTts;

        /// <summary>
        /// Handle table for Nuance voices, kept apart from _nativeVoices, so a handle from the
        /// native engine is not found by the Nuance methods.
        /// </summary>
        private Dictionary<Guid, ITtsVoice> _nuanceVoices;

        /// <summary>
        /// Blocks on the task as the native path does; here Tag passes through as a string array
        /// instead of being packed.
        /// </summary>
        public List<AdapterTtsVoiceInfo> NuanceTts_Engine_GetVoices() =>
            NuanceTts.GetVoicesAsync(CancellationToken.None).Result
                .Select(v => NuanceToAdapterVoiceInfo(v))
                .ToList();

        /// <summary>
        /// A false here can also mean that the wrapper caught and logged an exception, since that
        /// returns default(bool).
        /// </summary>
        public bool NuanceTts_Engine_CanUninstallVoice(AdapterTtsVoiceInfo info) => NuanceTts.CanUninstallVoice(AdapterToNuanceVoiceInfo(info, NuanceTts.Info.Uid));

        /// <summary>
        /// Blocks on the uninstall task and returns its result.
        /// </summary>
        public bool NuanceTts_Engine_UninstallVoice(AdapterTtsVoiceInfo info) => NuanceTts.UninstallVoiceAsync(AdapterToNuanceVoiceInfo(info, NuanceTts.Info.Uid)).Result;

        /// <summary>
        /// Same handle scheme as the native engine: a new random Guid for each voice created.
        /// </summary>
        public Guid NuanceTts_Engine_FactoryVoice(AdapterTtsVoiceInfo info)
        {
            if (_nuanceVoices == null)
            {
                _nuanceVoices = new Dictionary<Guid, ITtsVoice>();
            }

            var voice = NuanceTts.FactoryVoice(AdapterToNuanceVoiceInfo(info, NuanceTts.Info.Uid));

            var id = Guid.NewGuid();

            _nuanceVoices[id] = voice;

            return id;
        }

        /// <summary>
        /// Same handle rules as NativeTts_Voice_Dispose: unknown handles are ignored, and a known
        /// voice is disposed before its entry is removed.
        /// </summary>
        public void NuanceTts_Voice_Dispose(Guid voiceId)
        {
            if (_nuanceVoices == null)
            {
                return;
            }

            if (!_nuanceVoices.TryGetValue(voiceId, out var voice))
            {
                return;
            }

            voice.Dispose();

            _nuanceVoices.Remove(voiceId);
        }

        /// <summary>
        /// Halts only a known voice; the bool from Halt is discarded.
        /// </summary>
        public void NuanceTts_Voice_Halt(Guid voiceId)
        {
            if (_nuanceVoices == null)
            {
                return;
            }

            if (!_nuanceVoices.TryGetValue(voiceId, out var voice))
            {
                return;
            }

            voice.Halt();
        }

        /// <summary>
        /// Applies rate, pitch and volume before each utterance and tags the speech with the handle
        /// for OnNuanceVoiceSpeechEvent.
        /// </summary>
        public void NuanceTts_Voice_Speak(Guid voiceId, float rate, float pitch, float volume, string playbackDeviceId, string text)
        {
            if (_nuanceVoices == null)
            {
                return;
            }

            if (!_nuanceVoices.TryGetValue(voiceId, out var voice))
            {
                return;
            }

            voice.Rate = rate;
            voice.Pitch = pitch;
            voice.Volume = volume;
            voice.Speak(new AppTtsSpeakable {Text = text}, playbackDeviceId, OnNuanceVoiceSpeechEvent, tag: voiceId);
        }

        private void TryInitializeNuanceTts()
        {
            // no-op
        }

        /// <summary>
        /// Drops only the engine reference, as the native path does; _nuanceVoices keeps its
        /// entries.
        /// </summary>
        private void TryDisposeNuanceTts()
        {
            _nuanceTts = null;
        }

        /// <summary>
        /// Same filtering as the native handler: events for handles already removed by
        /// NuanceTts_Voice_Dispose are dropped.
        /// </summary>
        private void OnNuanceVoiceSpeechEvent(ISpeakable speakable, ReadTextEvent readTextEvent, object tag)
        {
            var voiceId = (Guid) tag;

            // We're hosed
            if (_nuanceVoices == null)
            {
                return;
            }

            // We've been disposed
            if (!_nuanceVoices.ContainsKey(voiceId))
            {
                return;
            }

            MakeCallback(instance => instance.NuanceTts_Voice_ReadTextEvent(voiceId, ToAdapterReadTextEvent(readTextEvent)));
        }

		/// <summary>
		/// Unlike the native engine, this one also gets an AppTtsLogger and a
		/// NuanceTtsVoicePathProvider; the wrapper leaves its engine null if NetNuanceEngine's
		/// constructor throws.
		/// </summary>
		private static INuanceEngine FactoryNuanceTtsEngine()
		{
			var loggerAdapter = new AppTtsLogger();

			var deviceCollection = new AppAudioOutputDeviceCollection(new WrtAudioOutputDeviceCollection());

			var voicePathProvider = new NuanceTtsVoicePathProvider();

			var audioStreamerFactory = new AppTtsAudioStreamerFactory(new WrtAudioStreamFactory(), deviceCollection);

			return new NuanceExceptionHandlingEngine(loggerAdapter, voicePathProvider, audioStreamerFactory);
		}

        /// <summary>
        /// The library tag is passed on as is when it is a string array; any other tag type gives a
        /// null Tag.
        /// </summary>
        private static AdapterTtsVoiceInfo NuanceToAdapterVoiceInfo(TtsVoiceInfo info) =>
            new AdapterTtsVoiceInfo()
            {
                DisplayName = info.DisplayName,
                Language = info.Language,
                Age = ToAdapterVoiceAge(info.Age),
                Gender = ToAdapterVoiceGender(info.Gender),
                Version = info.Version,
                Tag = info.Tag as string[]
        };

        /// <summary>
        /// Any age without a case, including the library's Unknown, maps to
        /// AdapterVoiceAge.Unknown.
        /// </summary>
        private static AdapterVoiceAge ToAdapterVoiceAge(VoiceAge age)
        {
            switch (age)
            {
                case VoiceAge.Child:  return AdapterVoiceAge.Child;
                case VoiceAge.Teen:   return AdapterVoiceAge.Teen;
                case VoiceAge.Adult:  return AdapterVoiceAge.Adult;
                case VoiceAge.Senior: return AdapterVoiceAge.Senior;
            }

            return AdapterVoiceAge.Unknown;
        }

        /// <summary>
        /// Any gender without a case maps to AdapterVoiceGender.Unknown.
        /// </summary>
        private static AdapterVoiceGender ToAdapterVoiceGender(VoiceGender gender)
        {
            switch (gender)
            {
                case VoiceGender.Male:   return AdapterVoiceGender.Male;
                case VoiceGender.Female: return AdapterVoiceGender.Female;
            }

            return AdapterVoiceGender.Unknown;
        }

        /// <summary>
        /// Key is left empty and Quality is Normal; the whole Tag array goes back as the library
        /// tag, which completes the round trip started by NuanceToAdapterVoiceInfo.
        /// </summary>
        private static TtsVoiceInfo AdapterToNuanceVoiceInfo(AdapterTtsVoiceInfo info, string engineUid) =>
            new TtsVoiceInfo()
            {
                EngineUid = engineUid,
                DisplayName = info.DisplayName,
                Key = "",
                Language = info.Language,
                Age = ToTtsVoiceAge(info.Age),
                Gender = ToTtsVoiceGender(info.Gender),
                Quality = VoiceQuality.Normal,
                Version = info.Version,
                Tag = info.Tag
            };

        /// <summary>
        /// Inverse of ToAdapterVoiceAge; values without a case become VoiceAge.Unknown.
        /// </summary>
        private static VoiceAge ToTtsVoiceAge(AdapterVoiceAge age)
        {
            switch (age)
            {
                case AdapterVoiceAge.Child:  return VoiceAge.Child;
                case AdapterVoiceAge.Teen:   return VoiceAge.Teen;
                case AdapterVoiceAge.Adult:  return VoiceAge.Adult;
                case AdapterVoiceAge.Senior: return VoiceAge.Senior;
            }

            return VoiceAge.Unknown;
        }

        /// <summary>
        /// Inverse of ToAdapterVoiceGender; values without a case become VoiceGender.Unknown.
        /// </summary>
        private static VoiceGender ToTtsVoiceGender(AdapterVoiceGender gender)
        {
            switch (gender)
            {
                case AdapterVoiceGender.Male:   return VoiceGender.Male;
                case AdapterVoiceGender.Female: return VoiceGender.Female;
            }

            return VoiceGender.Unknown;
        }

        /// <summary>
        /// Copies offset and length unchanged and converts only the trigger.
        /// </summary>
        private static AdapterReadTextEvent ToAdapterReadTextEvent(ReadTextEvent rte) =>
            new AdapterReadTextEvent()
            {
                Trigger = ToAdapterReadTextTrigger(rte.Trigger),
                TextOffset = rte.TextOffset,
                TextLength = rte.TextLength
            };

        /// <summary>
        /// Both Interrupted and any trigger without a case are reported to the client as Interrupted.
        /// </summary>
        private static AdapterReadTextTrigger ToAdapterReadTextTrigger(ReadTextTrigger trigger)
        {
            switch (trigger)
            {
                case ReadTextTrigger.Start:          return AdapterReadTextTrigger.Start;
                case ReadTextTrigger.Word:           return AdapterReadTextTrigger.Word;
                case ReadTextTrigger.End:            return AdapterReadTextTrigger.End;
                case ReadTextTrigger.Interrupted:    return AdapterReadTextTrigger.Interrupted;
            }

            return AdapterReadTextTrigger.Interrupted;
        }

        #endregion INuanceTtsApi

        #region ISwiftKeySdkApi

        /// <summary>
        /// Created by NativeSdkFactory on first use by any SwiftKey call; SwiftKeySdk_Dispose and
        /// TryDisposeSwiftKey clear it, so the next call creates a new SDK.
        /// </summary>
        private ISwiftKeySdk SwiftKeySdk => _swiftKeySdk ?? (_swiftKeySdk = NativeSdkFactory.CreateNativeSwiftkeySdk());

        private ISwiftKeySdk _swiftKeySdk;

        /// <summary>
        /// Each of these six tables maps client-visible Guid handles to SDK objects of one kind. A
        /// table is created by the first call that stores into it, and an entry leaves only through
        /// the matching _Dispose method.
        /// </summary>
        private Dictionary<Guid, ISession> _sessions;

        private Dictionary<Guid, IModelSetDescription> _modelSetDescriptions;

        private Dictionary<Guid, ITagSelector> _tagSelectors;

        private Dictionary<Guid, IResultsFilter> _resultsFilters;

        private Dictionary<Guid, ISequence> _sequences;

        private Dictionary<Guid, IContextCurrentWord> _contextCurrentWords;

        /// <summary>
        /// No setup is needed here, because the SwiftKeySdk property creates the SDK on first use.
        /// </summary>
        public void SwiftKeySdk_Create()
        {
            // no-op;
        }

        /// <summary>
        /// Does nothing if the SDK was never created. Only the SDK object is released; handles
        /// already in the tables keep their entries.
        /// </summary>
        public void SwiftKeySdk_Dispose()
        {
            _swiftKeySdk?.Dispose();
            _swiftKeySdk = null;
        }

        /// <summary>
        /// Blocks on session creation and returns a new handle; the license string goes to the SDK
        /// unchanged.
        /// </summary>
        public Guid SwiftKeySdk_CreateSession(string license)
        {
            if (_sessions == null)
            {
                _sessions = new Dictionary<Guid, ISession>();
            }

            var session = SwiftKeySdk.CreateSession(license).Result;

            var sessionId = Guid.NewGuid();

            _sessions[sessionId] = session;

            return sessionId;
        }

        /// <summary>
        /// Disposes the session and forgets its handle; objects made through it, such as sequences,
        /// have their own handles and are not disposed here.
        /// </summary>
        public void SwiftKeySdk_Session_Dispose(Guid sessionId)
        {
            if (_sessions == null)
            {
                return;
            }

            if (!_sessions.TryGetValue(sessionId, out var session))
            {
                return;
            }

            session.Dispose();

            _sessions.Remove(sessionId);
        }

        /// <summary>
        /// Loads a description from a file path and returns a handle that SwiftKeySdk_Session_Load
        /// accepts.
        /// </summary>
        public Guid SwiftKeySdk_CreateModelSetDescription(string filePath)
        {
            if (_modelSetDescriptions == null)
            {
                _modelSetDescriptions = new Dictionary<Guid, IModelSetDescription>();
            }

            var modelSetDescription = SwiftKeySdk.CreateModelSetDescription(filePath).Result;

            var modelSetDescriptionId = Guid.NewGuid();

            _modelSetDescriptions[modelSetDescriptionId] = modelSetDescription;

            return modelSetDescriptionId;
        }

        /// <summary>
        /// Stored in the same table as file-based descriptions, so either kind of handle works with
        /// Session_Load and ModelSetDescription_Dispose; the model type is mapped by ToSwiftKey
        /// first.
        /// </summary>
        public Guid SwiftKeySdk_CreateDynamicModelSetDescription(string filePath, int ngramOrder, string[] tags, AdapterDynamicModelType modelType)
        {
            if (_modelSetDescriptions == null)
            {
                _modelSetDescriptions = new Dictionary<Guid, IModelSetDescription>();
            }

            var modelSetDescription = SwiftKeySdk.CreateDynamicModelSetDescription(filePath, ngramOrder, tags, ToSwiftKey(modelType)).Result;

            var modelSetDescriptionId = Guid.NewGuid();

            _modelSetDescriptions[modelSetDescriptionId] = modelSetDescription;

            return modelSetDescriptionId;
        }

        public void SwiftKeySdk_ModelSetDescription_Dispose(Guid modelSetDescriptionId)
        {
            if (_modelSetDescriptions == null)
            {
                return;
            }

            if (!_modelSetDescriptions.TryGetValue(modelSetDescriptionId, out var modelSetDescription))
            {
                return;
            }

            modelSetDescription.Dispose();

            _modelSetDescriptions.Remove(modelSetDescriptionId);
        }

        /// <summary>
        /// Returns a handle that SwiftKeySdk_Trainer_AddSequence2 accepts as its tag selector.
        /// </summary>
        public Guid SwiftKeySdk_CreateAllModelsTagSelector()
        {
            if (_tagSelectors == null)
            {
                _tagSelectors = new Dictionary<Guid, ITagSelector>();
            }

            var selector = SwiftKeySdk.CreateAllModelsTagSelector().Result;

            var selectorId = Guid.NewGuid();

            _tagSelectors[selectorId] = selector;

            return selectorId;
        }

        /// <summary>
        /// Unknown handles are ignored; a known selector is disposed and then removed.
        /// </summary>
        public void SwiftKeySdk_TagSelector_Dispose(Guid tagSelectorId)
        {
            if (_tagSelectors == null)
            {
                return;
            }

            if (!_tagSelectors.TryGetValue(tagSelectorId, out var selector))
            {
                return;
            }

            selector.Dispose();

            _tagSelectors.Remove(tagSelectorId);
        }

        /// <summary>
        /// Each adapter enum goes through its ToSwiftKey overload, where values without a case fall
        /// back to that overload's default; total is passed through unchanged.
        /// </summary>
        public Guid SwiftKeySdk_CreateResultsFilter(int total,
                                                    AdapterCapitalizationHint capitalizationHint,
                                                    AdapterVerbatimMode verbatimMode,
                                                    AdapterPredictionMode predictionMode,
                                                    AdapterCorrectionMode correctionMode,
                                                    AdapterPredictionSearchType searchType)
        {
            if (_resultsFilters == null)
            {
                _resultsFilters = new Dictionary<Guid, IResultsFilter>();
            }

            var resultsFilter = SwiftKeySdk.CreateResultsFilter(total,
                                                                ToSwiftKey(capitalizationHint),
                                                                ToSwiftKey(verbatimMode),
                                                                ToSwiftKey(predictionMode),
                                                                ToSwiftKey(correctionMode),
                                                                ToSwiftKey(searchType))
                                                        .Result;

            var resultsFilterId = Guid.NewGuid();

            _resultsFilters[resultsFilterId] = resultsFilter;

            return resultsFilterId;
        }

        /// <summary>
        /// Unknown handles are ignored; a known filter is disposed and then removed.
        /// </summary>
        public void SwiftKeySdk_ResultsFilter_Dispose(Guid resultsFilterId)
        {
            if (_resultsFilters == null)
            {
                return;
            }

            if (!_resultsFilters.TryGetValue(resultsFilterId, out var resultsFilter))
            {
                return;
            }

            resultsFilter.Dispose();

            _resultsFilters.Remove(resultsFilterId);
        }

        /// <summary>
        /// Returns false instead of throwing when either table is missing or either handle is
        /// unknown; otherwise it blocks on Load and returns its result.
        /// </summary>
        public bool SwiftKeySdk_Session_Load(Guid sessionId, Guid modelSetDescriptionId)
        {
            if ((_sessions == null) || (_modelSetDescriptions == null))
            {
                return false;
            }

            if (!_sessions.TryGetValue(sessionId, out var session) ||
                !_modelSetDescriptions.TryGetValue(modelSetDescriptionId, out var modelSetDescription))
            {
                return false;
            }

            return session.Load(modelSetDescription).Result;
        }

        /// <summary>
        /// Unknown handles are ignored silently; the flag goes straight to the session.
        /// </summary>
        public void SwiftKeySdk_Session_EnableStochasticTokenization(Guid sessionId, bool enable)
        {
            if (_sessions == null)
            {
                return;
            }

            if (!_sessions.TryGetValue(sessionId, out var session))
            {
                return;
            }

            session.EnableStochasticTokenization(enable);
        }

        /// <summary>
        /// target and property are passed to the SDK unchanged; nothing is checked here.
        /// </summary>
        public void SwiftKeySdk_Session_SetFloatParameter(Guid sessionId, string target, string property, float value)
        {
            if (_sessions == null)
            {
                return;
            }

            if (!_sessions.TryGetValue(sessionId, out var session))
            {
                return;
            }

            session.SetFloatParameter(target, property, value);
        }

        /// <summary>
        /// Trains on a sequence made by Tokenizer_Split; if either handle is unknown, the call
        /// returns without any feedback.
        /// </summary>
        public void SwiftKeySdk_Trainer_AddSequence(Guid sessionId, Guid sequenceId)
        {
            if ((_sessions == null) || (_sequences == null))
            {
                return;
            }

            if (!_sessions.TryGetValue(sessionId, out var session))
            {
                return;
            }

            if (!_sequences.TryGetValue(sequenceId, out var sequence))
            {
                return;
            }

            // The sequence stays in _sequences after training until SwiftKeySdk_Sequence_Dispose
            // removes it.
            session.Trainer.AddSequence(sequence);
        }

        /// <summary>
        /// Works like SwiftKeySdk_Trainer_AddSequence but also needs a tag selector handle, and all
        /// three tables must exist.
        /// </summary>
        public void SwiftKeySdk_Trainer_AddSequence2(Guid sessionId, Guid sequenceId, Guid tagSelectorId)
        {
            if ((_sessions == null) || (_sequences == null) || (_tagSelectors == null))
            {
                return;
            }

            if (!_sessions.TryGetValue(sessionId, out var session))
            {
                return;
            }

            if (!_sequences.TryGetValue(sequenceId, out var sequence))
            {
                return;
            }

            if (!_tagSelectors.TryGetValue(tagSelectorId, out var selector))
            {
                return;
            }

            session.Trainer.AddSequence(sequence, selector);
        }

        /// <summary>
        /// Blocks on Write and returns its result; false also covers a missing table or an unknown
        /// session.
        /// </summary>
        public bool SwiftKeySdk_Trainer_Write(Guid sessionId)
        {
            if (_sessions == null)
            {
                return false;
            }

            if (!_sessions.TryGetValue(sessionId, out var session))
            {
                return false;
            }

            return session.Trainer.Write().Result;
        }

        /// <summary>
        /// Guid.Empty is returned instead of a handle for an unknown session; the sequence table is
        /// created only after the session check passes.
        /// </summary>
        public Guid SwiftKeySdk_Tokenizer_Split(Guid sessionId, string value)
        {
            if (_sessions == null)
            {
                return Guid.Empty;
            }

            if (!_sessions.TryGetValue(sessionId, out var session))
            {
                return Guid.Empty;
            }

            if (_sequences == null)
            {
                _sequences = new Dictionary<Guid, ISequence>();
            }

            // The sequence is stored under a new handle and can feed Trainer_AddSequence or serve
            // as the history for Predictor_GetPredictions2.
            var sequence = session.Tokenizer.Split(value).Result;

            var sequenceId = Guid.NewGuid();

            _sequences[sequenceId] = sequence;

            return sequenceId;
        }

        /// <summary>
        /// Like Split, but produces the context and current word object that
        /// SwiftKeySdk_Predictor_GetPredictions expects; contextSize and atStartOfMessage go to the
        /// tokenizer unchanged.
        /// </summary>
        public Guid SwiftKeySdk_Tokenizer_SplitContextCurrentWord(Guid sessionId, string value, int contextSize, bool atStartOfMessage)
        {
            if (_sessions == null)
            {
                return Guid.Empty;
            }

            if (!_sessions.TryGetValue(sessionId, out var session))
            {
                return Guid.Empty;
            }

            if (_contextCurrentWords == null)
            {
                _contextCurrentWords = new Dictionary<Guid, IContextCurrentWord>();
            }

            var contextCurrentWord = session.Tokenizer.SplitContextCurrentWord(value, contextSize, atStartOfMessage).Result;

            var contextCurrentWordId = Guid.NewGuid();

            _contextCurrentWords[contextCurrentWordId] = contextCurrentWord;

            return contextCurrentWordId;
        }

        /// <summary>
        /// Unknown handles are ignored; a known sequence is disposed and then removed.
        /// </summary>
        public void SwiftKeySdk_Sequence_Dispose(Guid sequenceId)
        {
            if (_sequences == null)
            {
                return;
            }

            if (!_sequences.TryGetValue(sequenceId, out var sequence))
            {
                return;
            }

            sequence.Dispose();

            _sequences.Remove(sequenceId);
        }

        /// <summary>
        /// Unknown handles are ignored; a known context is disposed and then removed.
        /// </summary>
        public void SwiftKeySdk_ContextCurrentWord_Dispose(Guid contextId)
        {
            if (_contextCurrentWords == null)
            {
                return;
            }

            if (!_contextCurrentWords.TryGetValue(contextId, out var contextCurrentWord))
            {
                return;
            }

            contextCurrentWord.Dispose();

            _contextCurrentWords.Remove(contextId);
        }

        /// <summary>
        /// A missing table or an unknown handle yields an empty list rather than an error, so a bad
        /// handle looks the same as having no predictions.
        /// </summary>
        public List<AdapterSwiftKeySdkPrediction> SwiftKeySdk_Predictor_GetPredictions(Guid sessionId,
                                                                                       Guid contextId,
                                                                                       Guid resultsFilterId)
        {
            if ((_sessions == null) || (_contextCurrentWords == null) || (_resultsFilters == null))
            {
                return new List<AdapterSwiftKeySdkPrediction>();
            }

            if (!_sessions.TryGetValue(sessionId, out var session) ||
                !_contextCurrentWords.TryGetValue(contextId, out var contextCurrentWord) ||
                !_resultsFilters.TryGetValue(resultsFilterId, out var resultsFilter))
            {
                return new List<AdapterSwiftKeySdkPrediction>();
            }

            // Blocks on the SDK call, then copies each prediction's Size and Prediction into a new
            // AdapterSwiftKeySdkPrediction.
            return session.Predictor.GetPredictions(contextCurrentWord, resultsFilter).Result
                          .Select(prediction => new AdapterSwiftKeySdkPrediction
                          {
                              Size = prediction.Size,
                              Prediction = prediction.Prediction
                          })
                          .ToList();
        }

        /// <summary>
        /// The history is a sequence handle from Tokenizer_Split and context is raw text; as with
        /// the first overload, any missing table or handle gives an empty list.
        /// </summary>
        public List<AdapterSwiftKeySdkPrediction> SwiftKeySdk_Predictor_GetPredictions2(Guid sessionId,
                                                                                        Guid historyId,
                                                                                        string context,
                                                                                        Guid resultsFilterId)
        {
            if ((_sessions == null) || (_sequences == null) || (_resultsFilters == null))
            {
                return new List<AdapterSwiftKeySdkPrediction>();
            }

            if (!_sessions.TryGetValue(sessionId, out var session) ||
                !_sequences.TryGetValue(historyId, out var sequence) ||
                !_resultsFilters.TryGetValue(resultsFilterId, out var resultsFilter))
            {
                return new List<AdapterSwiftKeySdkPrediction>();
            }

            // LowerCase is always sent with this overload, whatever the results filter was created
            // with.
            var capitalizationHint = CapitalizationHint.LowerCase;

            return session.Predictor.GetPredictions(sequence, context, resultsFilter, capitalizationHint).Result
                          .Select(prediction => new AdapterSwiftKeySdkPrediction
                          {
                              Size = prediction.Size,
                              Prediction = prediction.Prediction
                          })
                          .ToList();
        }

        private void TryInitializeSwiftKey()
        {
            // no-op
        }

        /// <summary>
        /// Same release as SwiftKeySdk_Dispose, run from Dispose; if the client already called
        /// SwiftKeySdk_Dispose, there is nothing left to release.
        /// </summary>
        private void TryDisposeSwiftKey()
        {
            _swiftKeySdk?.Dispose();
            _swiftKeySdk = null;
        }

        /// <summary>
        /// Any value without a case maps to OtherDynamicModel.
        /// </summary>
        private static DynamicModelType ToSwiftKey(AdapterDynamicModelType modelType)
        {
            switch (modelType)
            {
                case AdapterDynamicModelType.PrimaryDynamicModel: return DynamicModelType.PrimaryDynamicModel;
                case AdapterDynamicModelType.OtherDynamicModel: return DynamicModelType.OtherDynamicModel;
            }

            return DynamicModelType.OtherDynamicModel;
        }

        /// <summary>
        /// Any value without a case maps to ForceLowerCase.
        /// </summary>
        private static CapitalizationHint ToSwiftKey(AdapterCapitalizationHint capitalizationHint)
        {
            switch (capitalizationHint)
            {
                case AdapterCapitalizationHint.LowerCase: return CapitalizationHint.LowerCase;
                case AdapterCapitalizationHint.InitialUpperCase: return CapitalizationHint.InitialUpperCase;
                case AdapterCapitalizationHint.UpperCase: return CapitalizationHint.UpperCase;
                case AdapterCapitalizationHint.ForceLowerCase: return CapitalizationHint.ForceLowerCase;
            }

            return CapitalizationHint.ForceLowerCase;
        }

        /// <summary>
        /// Any value without a case maps to Disabled.
        /// </summary>
        private static VerbatimMode ToSwiftKey(AdapterVerbatimMode verbatimMode)
        {
            switch (verbatimMode)
            {
                case AdapterVerbatimMode.Enabled: return VerbatimMode.Enabled;
                case AdapterVerbatimMode.Disabled: return VerbatimMode.Disabled;
            }

            return VerbatimMode.Disabled;
        }

        /// <summary>
        /// Any value without a case maps to RetrospectiveCorrect.
        /// </summary>
        private static PredictionMode ToSwiftKey(AdapterPredictionMode predictionMode)
        {
            switch (predictionMode)
            {
                case AdapterPredictionMode.CurrentWordPredict: return PredictionMode.CurrentWordPredict;
                case AdapterPredictionMode.RetrospectiveCorrect: return PredictionMode.RetrospectiveCorrect;
            }

            return PredictionMode.RetrospectiveCorrect;
        }

        /// <summary>
        /// Any value without a case maps to Aggressive.
        /// </summary>
        private static CorrectionMode ToSwiftKey(AdapterCorrectionMode correctionMode)
        {
            switch (correctionMode)
            {
                case AdapterCorrectionMode.Default: return CorrectionMode.Default;
                case AdapterCorrectionMode.Aggressive: return CorrectionMode.Aggressive;
            }

            return CorrectionMode.Aggressive;
        }

        /// <summary>
        /// Any value without a case maps to Normal.
        /// </summary>
        private static PredictionSearchType ToSwiftKey(AdapterPredictionSearchType searchType)
        {
            switch (searchType)
            {
                case AdapterPredictionSearchType.Pinyin: return PredictionSearchType.Pinyin;
                case AdapterPredictionSearchType.Zhuyin: return PredictionSearchType.Zhuyin;
                case AdapterPredictionSearchType.Cangjie: return PredictionSearchType.Cangjie;
                case AdapterPredictionSearchType.Stroke: return PredictionSearchType.Stroke;
                case AdapterPredictionSearchType.Japanese: return PredictionSearchType.Japanese;
            }

            return PredictionSearchType.Normal;
        }

        #endregion ISwiftKeySdkApi

        #endregion Private Methods

        #region Nested type: NetNativeExceptionHandlingEngine

        /// <summary>
        /// Runs every member call on NetNativeEngine through Try, so an exception is logged and
        /// turned into the member's default value instead of reaching AdapterService.
        /// </summary>
        public class NetNativeExceptionHandlingEngine : INativeEngine
        {
            #region Fields

            /// <summary>
            /// Null if NetNativeEngine's constructor threw; each member then fails inside Try with
            /// a NullReferenceException and returns its default.
            /// </summary>
            private readonly NetNativeEngine _impl;

            #endregion Fields
            /// <summary>
            /// CallerMemberName gives ".ctor" here, so a failed construction is logged under that
            /// name and leaves _impl null.
            /// </summary>
            public NetNativeExceptionHandlingEngine(ITtsAudioStreamerFactory audioStreamerFactory)
            {
                _impl = Try(() => new NetNativeEngine(audioStreamerFactory));
            }

            public TtsEngineInfo Info => Try(() => _impl.Info);

            /// <summary>
            /// Try only sees exceptions thrown before the task is returned; a task that faults
            /// later is returned as is, and null is returned if the call itself throws.
            /// </summary>
            public Task<IReadOnlyList<TtsVoiceInfo>> GetVoicesAsync(CancellationToken cancellationToken) =>
                Try(() => _impl.GetVoicesAsync(cancellationToken));

            /// <summary>
            /// Voices are wrapped too, so calls on them share this engine's Try and logging; if the
            /// inner factory throws, the caller gets null.
            /// </summary>
            public ITtsVoice FactoryVoice(TtsVoiceInfo info) => Try(() => FactoryVoiceWrapper(info));

            public Task<TtsVoiceInfo> InstallVoiceAsync(string voiceDataLocation, ITtsZipFileService zipFileService, ITtsOperationProgressCallback<bool> progressCallback, CancellationToken cancellationToken) =>
                Try(() => _impl.InstallVoiceAsync(voiceDataLocation, zipFileService, progressCallback, cancellationToken));

            public bool CanUninstallVoice(TtsVoiceInfo voiceInfo) => Try(() => _impl.CanUninstallVoice(voiceInfo));

            public Task<bool> UninstallVoiceAsync(TtsVoiceInfo voiceInfo) => Try(() => _impl.UninstallVoiceAsync(voiceInfo));

            public string GetPreferredPreviewText(TtsVoiceInfo voiceInfo) => Try(() => _impl.GetPreferredPreviewText(voiceInfo));

            private ITtsVoice FactoryVoiceWrapper(TtsVoiceInfo info) =>
                new NetNativeExceptionHandlingVoice(_impl.FactoryVoice(info), this);

            /// <summary>
            /// CallerMemberName fills in the calling member, so a failure in Info logs "Unknown
            /// exception executing Info" through AdapterService's static Logger. default(T) is null
            /// for references and tasks, false for bool and 0 for numbers.
            /// </summary>
            private T Try<T>(Func<T> op, [CallerMemberName] string caller = "")
            {
                try
                {
                    return op();
                }
                catch (Exception e)
                {
                    Logger.Info(e, $"Unknown exception executing {caller}");
                    return default(T);
                }
            }

            /// <summary>
            /// Adapts an Action to the Func overload by returning a dummy 0, and passes caller
            /// along so the log names the original member rather than this method.
            /// </summary>
            private void Try(Action op, [CallerMemberName] string caller = "") =>
                Try(() =>
                    {
                        op();
                        return 0;
                    },
                    caller);

            #region Nested type: NetNativeExceptionHandlingVoice

            /// <summary>
            /// Forwards each ITtsVoice member to the real voice through the owner's Try, so
            /// failures are logged and return defaults; Halt, for example, returns false on an
            /// exception.
            /// </summary>
            private class NetNativeExceptionHandlingVoice : ITtsVoice
            {
                #region Fields

                private readonly ITtsVoice _impl;
                /// <summary>
                /// Used only for its Try method and the logging behind it.
                /// </summary>
                private readonly NetNativeExceptionHandlingEngine _owner;

                #endregion Fields
                public NetNativeExceptionHandlingVoice(ITtsVoice impl, NetNativeExceptionHandlingEngine owner)
                {
                    _impl = impl;
                    _owner = owner;
                }

                public TtsVoiceInfo Info => _owner.Try(() => _impl.Info);

                public ITtsAudioFormat AudioFormat => _owner.Try(() => _impl.AudioFormat);

                public float Rate
                {
                    get => _owner.Try(() => _impl.Rate);
                    // A failing setter is logged and otherwise ignored; AdapterService's Speak
                    // methods set rate, pitch and volume through these setters before each
                    // utterance.
                    set => _owner.Try(() => _impl.Rate = value);
                }

                public bool CanConfigurePitch => _owner.Try(() => _impl.CanConfigurePitch);

                public float Pitch
                {
                    get => _owner.Try(() => _impl.Pitch);
                    set => _owner.Try(() => _impl.Pitch = value);
                }

                public bool CanBoost => _owner.Try(() => _impl.CanBoost);

                public bool Boost
                {
                    get => _owner.Try(() => _impl.Boost);
                    set => _owner.Try(() => _impl.Boost = value);
                }

                /// <summary>
                /// Nullable, so a failing getter returns null rather than zero.
                /// </summary>
                public float? Volume
                {
                    get => _owner.Try(() => _impl.Volume);
                    set => _owner.Try(() => _impl.Volume = value);
                }

                public bool IsSpeaking => _owner.Try(() => _impl.IsSpeaking);

                // Never raised
                public event EventHandler<Exception> SpeechError
                {
                    // Both accessor bodies are empty, so handlers given here are discarded and the
                    // inner voice's SpeechError is never subscribed.
                    add { }
                    remove { }
                }

                public bool Halt() => _owner.Try(() => _impl.Halt());

                /// <summary>
                /// Exceptions from Speak are logged here and never reach AdapterService, whose
                /// Speak methods therefore return normally even when speaking throws.
                /// </summary>
                public void Speak(ISpeakable speakable, string playbackDeviceId, SpeechDelegate speechDelegate, object tag) =>
                    _owner.Try(() => _impl.Speak(speakable, playbackDeviceId, speechDelegate, tag));

                public void Speak(ISpeakable speakable, ITtsAudioStreamer streamer, SpeechDelegate speechDelegate, object tag) =>
                    _owner.Try(() => _impl.Speak(speakable, streamer, speechDelegate, tag));

                /// <summary>
                /// Disposal failures are logged and swallowed, so NativeTts_Voice_Dispose still
                /// removes the handle afterward.
                /// </summary>
                public void Dispose() => _owner.Try(() => _impl.Dispose());
            }

            #endregion Nested type: NetNativeExceptionHandlingVoice
        }

        #endregion Nested type: NetNativeExceptionHandlingEngine

        #region Nested type: NuanceExceptionHandlingEngine

        /// <summary>
        /// Same wrapping as the native engine, but around NetNuanceEngine and with its own Try,
        /// which logs NuanceTtsException separately from other exceptions.
        /// </summary>
        public class NuanceExceptionHandlingEngine : INuanceEngine
        {
            #region Fields

            private readonly NetNuanceEngine _impl;

            #endregion Fields
            public NuanceExceptionHandlingEngine(ITtsLogger logger,
                                                 ITtsVoicePathProvider voicePathProvider,
                                                 ITtsAudioStreamerFactory audioStreamerFactory)
            {
                // A failed construction is logged under ".ctor" and leaves _impl null, which
                // IsAvailable then reports.
                _impl = Try(() => new NetNuanceEngine(logger, voicePathProvider, audioStreamerFactory));
            }

            /// <summary>
            /// False means construction failed; every other member then throws inside Try and
            /// returns its default.
            /// </summary>
            public bool IsAvailable => _impl != null;

            public TtsEngineInfo Info => Try(() => _impl.Info);

            public Task<IReadOnlyList<TtsVoiceInfo>> GetVoicesAsync(CancellationToken cancellationToken) =>
                Try(() => _impl.GetVoicesAsync(cancellationToken));

            public ITtsVoice FactoryVoice(TtsVoiceInfo info) =>
                Try(() => FactoryVoiceWrapper(info));

            public Task<TtsVoiceInfo> InstallVoiceAsync(string voiceDataLocation, ITtsZipFileService zipFileService, ITtsOperationProgressCallback<bool> progressCallback, CancellationToken cancellationToken) =>
                Try(() => _impl.InstallVoiceAsync(voiceDataLocation, zipFileService, progressCallback, cancellationToken));

            public bool CanUninstallVoice(TtsVoiceInfo voiceInfo) => Try(() => _impl.CanUninstallVoice(voiceInfo));

            public Task<bool> UninstallVoiceAsync(TtsVoiceInfo voiceInfo) => Try(() => _impl.UninstallVoiceAsync(voiceInfo));

            public string GetPreferredPreviewText(TtsVoiceInfo voiceInfo) => Try(() => _impl.GetPreferredPreviewText(voiceInfo));

            private ITtsVoice FactoryVoiceWrapper(TtsVoiceInfo info) =>
                new NuanceExceptionHandlingVoice(_impl.FactoryVoice(info), this);

            private T Try<T>(Func<T> op, [CallerMemberName] string caller = "")
            {
                try
                {
                    return op();
                }
                catch (NuanceTtsException e)
                {
                    // The specific NuanceTtsException catch must stay ahead of the general one,
                    // since C# rejects a specific catch placed after catch (Exception); both paths
                    // return default(T).
                    Logger.Info(e, $"NuanceTtsException in {caller}");
                    return default(T);
                }
                catch (Exception e)
                {
                    Logger.Info(e, $"Unknown exception executing {caller}");
                    return default(T);
                }
            }

            /// <summary>
            /// Same Action adapter as the native engine: a dummy 0 is returned, and the caller name
            /// is forwarded for the log.
            /// </summary>
            private void Try(Action op, [CallerMemberName] string caller = "") =>
                Try(() =>
                    {
                        op();
                        return 0;
                    },
                    caller);

            #region Nested type: NuanceExceptionHandlingVoice

            /// <summary>
            /// Counterpart of NetNativeExceptionHandlingVoice: every member goes through the Nuance
            /// engine's Try, so Nuance errors get their own log line.
            /// </summary>
            private class NuanceExceptionHandlingVoice : ITtsVoice
            {
                #region Fields

                private readonly ITtsVoice _impl;
                private readonly NuanceExceptionHandlingEngine _owner;

                #endregion Fields
                public NuanceExceptionHandlingVoice(ITtsVoice impl, NuanceExceptionHandlingEngine owner)
                {
                    _impl = impl;
                    _owner = owner;
                }

                public TtsVoiceInfo Info => _owner.Try(() => _impl.Info);

                public ITtsAudioFormat AudioFormat => _owner.Try(() => _impl.AudioFormat);

                public float Rate
                {
                    get => _owner.Try(() => _impl.Rate);
                    set => _owner.Try(() => _impl.Rate = value);
                }

                public bool CanConfigurePitch => _owner.Try(() => _impl.CanConfigurePitch);

                public float Pitch
                {
                    get => _owner.Try(() => _impl.Pitch);
                    set => _owner.Try(() => _impl.Pitch = value);
                }

                public bool CanBoost => _owner.Try(() => _impl.CanBoost);

                public bool Boost
                {
                    get => _owner.Try(() => _impl.Boost);
                    set => _owner.Try(() => _impl.Boost = value);
                }

                public float? Volume
                {
                    get => _owner.Try(() => _impl.Volume);
                    set => _owner.Try(() => _impl.Volume = value);
                }

                public bool IsSpeaking => _owner.Try(() => _impl.IsSpeaking);

                // Never raised
                public event EventHandler<Exception> SpeechError
                {
                    add { }
                    remove { }
                }

                /// <summary>
                /// Returns false when Halt throws, because Try then returns default(bool).
                /// </summary>
                public bool Halt() => _owner.Try(() => _impl.Halt());

                public void Speak(ISpeakable speakable, string playbackDeviceId, SpeechDelegate speechDelegate, object tag) =>
                    _owner.Try(() => _impl.Speak(speakable, playbackDeviceId, speechDelegate, tag));

                public void Speak(ISpeakable speakable, ITtsAudioStreamer streamer, SpeechDelegate speechDelegate, object tag) =>
                    _owner.Try(() => _impl.Speak(speakable, streamer, speechDelegate, tag));

                /// <summary>
                /// Disposal failures are logged and swallowed, so NuanceTts_Voice_Dispose still
                /// removes the handle afterward.
                /// </summary>
                public void Dispose() => _owner.Try(() => _impl.Dispose());
            }

            #endregion Nested type: NuanceExceptionHandlingVoice
        }

        #endregion Nested type: NuanceExceptionHandlingEngine
    }
}
