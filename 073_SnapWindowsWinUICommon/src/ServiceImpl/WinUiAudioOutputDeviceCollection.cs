/*
 * Provides the app's audio output devices by wrapping a platform device collection and adding
 * handling for a hardware audio jack. Up to three hardware-specific jack providers exist. Each is
 * created lazily, and only when the resolved hardware matches it. They are consulted in a fixed
 * order to decide whether a device name is the jack and what the jack's state is. The cached
 * AudioJackState is refreshed when a provider starts up, on provider events, on hardware-lock
 * events and on HandleAudioJackEvent, and each real change raises OnAudioJackStateChanged. The
 * nested listener and device wrapper read that state to treat the jack output as unavailable while
 * the state is Connected, and the listener marshals its list updates onto the UI dispatcher.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.UI.Dispatching;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Utilities;
using Snap.Windows.WinUI.Common.Common;
using Briteza.AudioOutputDevices;
using Briteza.AudioOutputDevices.Windows.Common;
using Briteza.CommonAccessories;
using Briteza.GibbonAccessories;
using Briteza.HardwareInfo;

namespace Snap.Windows.WinUI.Common.ServiceImpl
{
    public class WinUiAudioOutputDeviceCollection : IAudioOutputDeviceCollection, ISnapAudioJackProviderAsync,
        ISnapAudioJackStateProvider, IAudioOutputDeviceCollectioMainThreadDispatcher, IAudioJackStateHandler
    {
        private readonly ILogger _logger;
        private readonly DispatcherQueue _dispatcher;
        /// <summary>
        /// One-slot semaphore passed to DoLockedOperation by both RunTaskAsync overloads, so
        /// dispatched delegates from this collection and its listeners share a single gate.
        /// </summary>
        private readonly SemaphoreSlim _lock;

        /// <summary>
        /// Each Lazy runs its factory on the first read of Value, which can come from
        /// IsAudioJackDeviceAsync or GetAudioJackStateAsync. A null result from a hardware mismatch
        /// is cached too, so each hardware check runs once per field.
        /// </summary>
        private Lazy<ISnapGibbonGazeAsync?> _gibbonGaze;
        private Lazy<ISnapI110FirstGenerationAsync?> _i110FirstGeneration;
        private Lazy<ISnapI110SecondGenerationAsync?> _i110SecondGeneration;
        private IAudioOutputDeviceCollection? _impl;

        public WinUiAudioOutputDeviceCollection(
            ILogger<WinUiAudioOutputDeviceCollection> logger,
            HardwareLock hardwareLock,
            DispatcherQueue dispatcher)
        {
            _logger = logger;
            // Locking the hardware triggers a fresh jack-state query through OnHardwareLocked.
            hardwareLock.Locked += OnHardwareLocked;
            _dispatcher = dispatcher;
            _lock = new SemaphoreSlim(1, 1);
            _i110FirstGeneration = new Lazy<ISnapI110FirstGenerationAsync?>(FactoryI110FirstGeneration);
            _gibbonGaze = new Lazy<ISnapGibbonGazeAsync?>(FactoryGibbonGaze);
            _i110SecondGeneration = new Lazy<ISnapI110SecondGenerationAsync?>(FactoryI110SecondGeneration);
            // Starting at NotConnected means a first query that also returns NotConnected raises
            // no change event, because UpdateAudioJackState only fires on a difference.
            AudioJackState = AudioJackState.NotConnected;
        }

        #region Properties

        /// <summary>
        /// The platform collection is created on first use and then reused. TryGetDevice and
        /// GetDeviceListener both go through it.
        /// </summary>
        private IAudioOutputDeviceCollection Impl => _impl ??= new WrtAudioOutputDeviceCollection();
        private ISnapI110FirstGenerationAsync? I110FirstGeneration => _i110FirstGeneration.Value;
        private ISnapGibbonGazeAsync? GibbonGaze => _gibbonGaze.Value;
        private ISnapI110SecondGenerationAsync? I110SecondGeneration => _i110SecondGeneration.Value;

        #endregion

        #region Methods

        public void HandleAudioJackEvent()
        {
            // Lets synchronous event callers start the async refresh. Failures go to FireAndForget
            // with the logger rather than back to the caller.
            HandleAudioJackEventAsync().FireAndForget(_logger);
        }

        /// <summary>
        /// Runs ddelegate on the dispatcher's thread, invoking it directly when already there and
        /// otherwise posting it through the dispatcher, with the whole call gated by _lock. The
        /// listener relies on this to keep its device list and events on one thread.
        /// </summary>
        public Task RunTaskAsync(Func<Task> ddelegate)
        {
            return _lock.DoLockedOperation(Local, CancellationToken.None);

            Task Local(CancellationToken ct)
            {
                if (_dispatcher.HasThreadAccess)
                {
                    return ddelegate.Invoke();
                }

                return _dispatcher.RunTaskAsync(ddelegate);
            }
        }

        /// <summary>
        /// Same as the overload above for delegates with a result. The local function's own type
        /// parameter only carries T through.
        /// </summary>
        public Task<T> RunTaskAsync<T>(Func<Task<T>> ddelegate)
        {
            return _lock.DoLockedOperation(ct => Local(ddelegate), CancellationToken.None);

            Task<T1> Local<T1>(Func<Task<T1>> local)
            {
                if (_dispatcher.HasThreadAccess)
                {
                    return local.Invoke();
                }

                return _dispatcher.RunTaskAsync(local);
            }
        }

        /// <summary>
        /// Wraps the jack device so that its IsConnected also reflects the jack state. Other
        /// devices and a null lookup result pass through unchanged.
        /// </summary>
        public async Task<IAudioOutputDevice?> TryGetDevice(string identifier)
        {
            var device = await Impl.TryGetDevice(identifier);

            if (device is null)
            {
                return null;
            }

            if (await IsAudioJackDeviceAsync(device.DisplayName))
            {
                return new BritezaHardwareAudioJackOutputDevice(device, this);
            }

            return device;
        }

        /// <summary>
        /// The listener receives this object three times, as jack provider, state provider and
        /// dispatcher, along with the platform listener it decorates.
        /// </summary>
        public IAudioOutputDeviceListener GetDeviceListener()
        {
            return new
                WinUiAudioOutputDeviceListener(_logger, Impl.GetDeviceListener(), this, this, this);
        }

        public event EventHandler<AudioJackState>? OnAudioJackStateChanged;


        /// <summary>
        /// Providers are tried in a fixed order: first generation, then Gaze, then second
        /// generation. Reading each property may run its factory. With no matching hardware, every
        /// device is reported as not being the jack.
        /// </summary>
        public Task<bool> IsAudioJackDeviceAsync(string deviceName)
        {
            if (I110FirstGeneration is not null)
            {
                return I110FirstGeneration.IsAudioJackDeviceAsync(deviceName);
            }

            if (GibbonGaze is not null)
            {
                return GibbonGaze.IsAudioJackDeviceAsync(deviceName);
            }

            if (I110SecondGeneration is not null)
            {
                return I110SecondGeneration.IsAudioJackDeviceAsync(deviceName);
            }

            return Task.FromResult(false);
        }

        /// <summary>
        /// Uses the same order, and without matching hardware the state is NotConnected. This only
        /// queries the hardware and leaves the cached AudioJackState alone;
        /// HandleAudioJackEventAsync passes the result on to UpdateAudioJackState.
        /// </summary>
        public Task<AudioJackState> GetAudioJackStateAsync()
        {
            if (I110FirstGeneration is not null)
            {
                return I110FirstGeneration.GetAudioJackStateAsync();
            }

            if (GibbonGaze is not null)
            {
                return GibbonGaze.GetAudioJackStateAsync();
            }

            if (I110SecondGeneration is not null)
            {
                return I110SecondGeneration.GetAudioJackStateAsync();
            }

            return Task.FromResult(AudioJackState.NotConnected);
        }

        #region Private

        #region Gibbon Specific stuff

        /// <summary>
        /// Cached state read synchronously by the wrapper devices' IsConnected. Only
        /// UpdateAudioJackState writes it.
        /// </summary>
        public AudioJackState AudioJackState { get; private set; }

        private ISnapI110FirstGenerationAsync? FactoryI110FirstGeneration()
        {
            // Resolving from the global container here, rather than in the constructor, defers
            // hardware detection until the first jack query.
            var hardwareInfo = CoreIoc.Provider.Resolve<IHardwareInfoProvider>().GetHardwareInfo();

            if (hardwareInfo.HardwareType != HardwareType.TouchChatWithWordPowerI110)
            {
                return null;
            }

            var gibbon = CoreIoc.Provider.Resolve<ISnapI110FirstGenerationAsync>();
            // Initialisation runs in the background while the instance is returned at once, so
            // early queries can reach the provider before its initial state has been cached.
            InitializeI110FirstGeneration(gibbon).FireAndForget(_logger);
            return gibbon;
        }

        private ISnapGibbonGazeAsync? FactoryGibbonGaze()
        {
            var hardwareInfo = CoreIoc.Provider.Resolve<IHardwareInfoProvider>().GetHardwareInfo();

            if (!hardwareInfo.IsGibbonGazeHardware())
            {
                return null;
            }

            var gaze = CoreIoc.Provider.Resolve<ISnapGibbonGazeAsync>();
            // The Gaze provider is initialised and then queried once. No change subscription is
            // made here, so later changes reach the cache through hardware-lock events or
            // HandleAudioJackEvent.
            InitializeGibbonGaze(gaze).FireAndForget(_logger);
            return gaze;
        }

        private ISnapI110SecondGenerationAsync? FactoryI110SecondGeneration()
        {
            var hardwareInfo = CoreIoc.Provider.Resolve<IHardwareInfoProvider>().GetHardwareInfo();

            if (hardwareInfo.HardwareType != HardwareType.SnapPlusWithWordPowerI110)
            {
                return null;
            }

            var gibbon = CoreIoc.Provider.Resolve<ISnapI110SecondGenerationAsync>();
            InitializeI110SecondGeneration(gibbon).FireAndForget(_logger);
            return gibbon;
        }

        private async Task InitializeI110FirstGeneration(ISnapI110FirstGenerationAsync instance)
        {
            try
            {
                // The state is read before subscribing, so the change handler is attached only if
                // that read succeeds. Only this one exception type is caught here; any other
                // exception reaches FireAndForget's logger.
                var state = await instance.GetAudioJackStateAsync();
                UpdateAudioJackState(state);
                instance.OnAudioJackStateChanged += OnGibbonAudioJackStateChanged;
            }
            catch (CouldNotConnectToHardwareServiceExcepetion)
            {
                _logger.LogError("Failed to initialize Gibbon. The most likely means the HardwareService is either not installed or not running");
            }
        }

        private async Task InitializeGibbonGaze(ISnapGibbonGazeAsync gibbonGaze)
        {
            try
            {
                await gibbonGaze.InitializeAsync();
                var state = await gibbonGaze.GetAudioJackStateAsync();
                UpdateAudioJackState(state);
            }
            catch (Exception e)
            {
                _logger.LogError(
                    e,
                    "Failed to initialize or get the current audio jack status from GibbonGaze");
            }
        }

        private async Task InitializeI110SecondGeneration(ISnapI110SecondGenerationAsync instance)
        {
            try
            {
                await instance.InitializeAsync();
                var state = await instance.GetAudioJackStateAsync();
                UpdateAudioJackState(state);
            }
            catch (Exception e)
            {
                _logger.LogError(e,
                    "Failed to initialize or get the current audio jack status from GibbonMlk");
            }
        }

        private void OnHardwareLocked(object? sender, bool locked)
        {
            // Only a transition to locked (true) re-reads the jack state; unlocking is ignored.
            if (locked)
            {
                HandleAudioJackEvent();
            }
        }

        private void OnGibbonAudioJackStateChanged(object? sender, AudioJackState state)
        {
            UpdateAudioJackState(state);
        }

        private async Task HandleAudioJackEventAsync()
        {
            var state = await GetAudioJackStateAsync();
            UpdateAudioJackState(state);
        }

        private void UpdateAudioJackState(AudioJackState state)
        {
            // Equal states are dropped, so two refreshes that both return Connected raise the
            // event only once.
            if (AudioJackState != state)
            {
                AudioJackState = state;

                // Subscribers run synchronously on whatever thread produced the update. The
                // listener then marshals its own work onto the dispatcher.
                OnAudioJackStateChanged?.Invoke(this, AudioJackState);
            }
        }

        #endregion

        #endregion

        #endregion

        #region Classes

        #region WinUiAudioOutputDeviceListener

        /// <summary>
        /// Decorates the platform listener and keeps its own list of announced devices. This lets
        /// removal and jack-state changes find the exact object, possibly a wrapper, that was
        /// raised through Added.
        /// </summary>
        private class WinUiAudioOutputDeviceListener : IAudioOutputDeviceListener
        {
            private readonly ISnapAudioJackProviderAsync _audioJackProvider;
            private readonly ISnapAudioJackStateProvider _audioJackStateProvider;
            private readonly ILogger _logger;
            private readonly IAudioOutputDeviceListener _impl;
            /// <summary>
            /// Non-null exactly while listening, so it doubles as the listening flag. Every handler
            /// ignores events while it is null.
            /// </summary>
            private List<IAudioOutputDevice>? _audioDevices;
            /// <summary>
            /// Remembers the raw platform device identified as the jack, so that a jack-state
            /// change can add it back after it was left out.
            /// </summary>
            private IAudioOutputDevice? _audioJackDevice;

            private IAudioOutputDeviceCollectioMainThreadDispatcher _dispatcher;

            public WinUiAudioOutputDeviceListener(ILogger logger,
                IAudioOutputDeviceListener impl,
                ISnapAudioJackProviderAsync audioJackProvider,
                ISnapAudioJackStateProvider audioJackStateProvider,
                IAudioOutputDeviceCollectioMainThreadDispatcher dispatcher
            )
            {
                _logger = logger;
                _impl = impl;
                _audioJackProvider = audioJackProvider;
                _audioJackStateProvider = audioJackStateProvider;
                _dispatcher = dispatcher;
                _impl.Added += OnImplAudioDeviceAdded;
                _impl.Removed += OnImplAudioDeviceRemoved;
            }

            public event EventHandler<IAudioOutputDevice>? Added;
            public event EventHandler<IAudioOutputDevice>? Removed;

            public void Dispose()
            {
                StopListening();
                _impl.Dispose();
            }

            public void StartListening()
            {
                // Repeated StartListening calls do nothing. Each start begins with an empty list,
                // so devices announced before a stop are no longer tracked afterwards.
                if (_audioDevices is null)
                {
                    _audioDevices = new List<IAudioOutputDevice>();
                    _impl.StartListening();
                    _audioJackProvider.OnAudioJackStateChanged += OnAudioJackProviderAudioJackStateChanged;
                }
            }

            public void StopListening()
            {
                if (_audioDevices is not null)
                {
                    _audioDevices = null;
                    _impl.StopListening();
                    _audioJackProvider.OnAudioJackStateChanged -= OnAudioJackProviderAudioJackStateChanged;
                }
            }

            private void OnImplAudioDeviceAdded(object? sender, IAudioOutputDevice? device)
            {
                _dispatcher.RunTaskAsync(async () =>
                {
                    // Checked on the dispatcher thread, since StopListening may have run between
                    // the event and this delegate.
                    if (_audioDevices is null || device is null)
                    {
                        return;
                    }

                    var deviceToAdd = device;

                    // If the jack state is PluggedInOff, the wrapped device is added. If it is
                    // Connected, nothing is announced, but the device is still kept in
                    // _audioJackDevice so that a later state change can add it.
                    if (await _audioJackProvider.IsAudioJackDeviceAsync(device.DisplayName))
                    {
                        _audioJackDevice = device;
                        var state = await _audioJackProvider.GetAudioJackStateAsync();

                        if (state != AudioJackState.Connected)
                        {
                            deviceToAdd = new BritezaHardwareAudioJackOutputDevice(_audioJackDevice,
                                _audioJackStateProvider);
                        }
                        else
                        {
                            deviceToAdd = null;
                        }
                    }

                    if (deviceToAdd is not null)
                    {
                        // The null-conditional guards against a stop that happened during the
                        // awaits above.
                        _audioDevices?.Add(deviceToAdd);
                        Added?.Invoke(this, deviceToAdd);
                    }
                }).FireAndForget(_logger);
            }

            private void OnImplAudioDeviceRemoved(object? sender, IAudioOutputDevice? device)
            {
                _dispatcher.RunTaskAsync(() =>
                {
                    if (_audioDevices is null || _audioDevices.Count == 0 || device is null)
                    {
                        return Task.CompletedTask;
                    }

                    // Matching by ordinal Identifier rather than by reference lets a raw platform
                    // device remove the wrapper that was added in its place.
                    var deviceFound = _audioDevices?.Find(candidate =>
                        candidate.Identifier.Equals(device.Identifier, StringComparison.Ordinal));

                    if (deviceFound is not null)
                    {
                        _audioDevices?.Remove(deviceFound);
                        Removed?.Invoke(this, deviceFound);
                    }

                    return Task.CompletedTask;
                }).FireAndForget(_logger);
            }

            private void OnAudioJackProviderAudioJackStateChanged(object? sender, AudioJackState state)
            {
                _dispatcher.RunTaskAsync(() =>
                {
                    if (_audioDevices is null || _audioJackDevice is null)
                    {
                        return Task.CompletedTask;
                    }

                    var deviceFound = _audioDevices?.Find(candidate =>
                        candidate.Identifier.Equals(_audioJackDevice.Identifier, StringComparison.Ordinal));

                    // Follows the rule used when adding devices: PluggedInOff and NotConnected
                    // show the jack output, and any other state, such as Connected, hides it.
                    // Adding only when absent and removing only when present keeps repeated events
                    // from duplicating or double-removing it.
                    if (state == AudioJackState.PluggedInOff || state == AudioJackState.NotConnected)
                    {
                        if (deviceFound is null)
                        {
                            deviceFound = new BritezaHardwareAudioJackOutputDevice(_audioJackDevice,
                                _audioJackStateProvider);
                            _audioDevices?.Add(deviceFound);
                            Added?.Invoke(this, deviceFound);
                        }
                    }
                    else
                    {
                        if (deviceFound is not null)
                        {
                            _audioDevices?.Remove(deviceFound);
                            Removed?.Invoke(this, deviceFound);
                        }
                    }

                    return Task.CompletedTask;
                }).FireAndForget(_logger);
            }
        }

        #endregion

        #region BritezaHardwareAudioJackOutputDevice

        /// <summary>
        /// Wraps the jack's platform device so that it reports disconnected whenever the cached
        /// jack state is Connected, while passing through the name, identifier and thumbnail.
        /// </summary>
        private class BritezaHardwareAudioJackOutputDevice : IAudioOutputDevice
        {
            private readonly ISnapAudioJackStateProvider _audioJackStateProvider;
            private readonly IAudioOutputDevice _impl;

            private string? _displayName;
            private string? _identifier;
            private byte[]? _thumbnail;

            public BritezaHardwareAudioJackOutputDevice(IAudioOutputDevice impl, ISnapAudioJackStateProvider audioJackStateProvider)
            {
                _impl = impl;
                _audioJackStateProvider = audioJackStateProvider;
                _impl.SafeWeakSubscribe(OnImplPropertyChanged);
            }

            #region Properties

            public string DisplayName
            {
                // The backing fields start null, so values come from the wrapped device until a
                // property-change notification copies one in.
                get => _displayName ?? _impl.DisplayName;
                private set => SetField(ref _displayName, value);
            }

            public string Identifier
            {
                get => _identifier ?? _impl.Identifier;
                private set => SetField(ref _identifier, value);
            }

            public byte[]? Thumbnail
            {
                get => _thumbnail ?? _impl.Thumbnail;
                private set => SetField(ref _thumbnail, value);
            }

            public bool IsConnected
            {
                get
                {
                    // A connected wrapped device with state PluggedInOff gives true; the same
                    // device with state Connected gives false.
                    if (_impl.IsConnected == false)
                    {
                        return false;
                    }

                    if (_audioJackStateProvider.AudioJackState == AudioJackState.Connected)
                    {
                        return false;
                    }

                    return true;
                }
            }

            #endregion

            #region INotifyPropertyChanged

            public event PropertyChangedEventHandler? PropertyChanged;

            #endregion

            #region Methods

            /// <summary>
            /// Copies the changed value into the local field so that SetField raises
            /// PropertyChanged with the wrapper as sender. Other property names, such as
            /// IsConnected, are not forwarded.
            /// </summary>
            private void OnImplPropertyChanged(object? sender, PropertyChangedEventArgs args)
            {
                switch (args.PropertyName)
                {
                    case nameof(DisplayName):
                        DisplayName = _impl.DisplayName;
                        return;
                    case nameof(Identifier):
                        Identifier = _impl.Identifier;
                        return;
                    case nameof(Thumbnail):
                        Thumbnail = _impl.Thumbnail;
                        return;
                }
            }

            private void SetField<T>(ref T field, T value,
                [System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
            {
                // Equal values raise nothing. The compiler fills in propertyName with the name of
                // the calling setter's property.
                if (EqualityComparer<T>.Default.Equals(field, value))
                {
                    return;
                }

                field = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            #endregion
        }

        #endregion

        #endregion
    }
}
