/*
 * Tracks web connection availability and whether the current user's speech or audio-feedback
 * voices include any voice whose traits carry the Fetched flag, exposing both as change-notifying
 * flags. The constructor reads the initial connection state and subscribes to connection changes
 * and to user switches. Each user switch rebinds handlers on both voice collections and on every
 * voice in them, so adding, removing or re-describing a voice re-evaluates ShouldShow. Dispose
 * unhooks the service events and both collections.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Snap.Core.EntityModel;
using Briteza.Tts;

namespace Snap.Core.Services.Impl;

/// <summary>
/// Manages cached internet connection status and provides element for internet symbol display.
/// </summary>
internal sealed class NetworkIconService : INetworkIconService
{
    private readonly IWebConnectionStatusService _connectionStatusService;
    private readonly IUserService _userService;

    private IVoiceCollection _feedbackVoices;
    private bool _isConnected;
    private bool _shouldShow;
    
    private IVoiceCollection _speechVoices;

    /// <summary>
    /// Creates new instance
    /// </summary>
    public NetworkIconService(IWebConnectionStatusService connectionStatusService, IUserService userService)
    {
        _connectionStatusService = connectionStatusService;
        _userService = userService;

        // StatusChanged only reports later transitions, so the current state is read once here.
        _isConnected = _connectionStatusService.IsWebConnectionAvailable();

        _connectionStatusService.StatusChanged += OnConnectionStatusChanged;

        _userService.PropertyChanged += OnUserServicePropertyChanged;
        // Handles the user already present at construction; later switches arrive through
        // OnUserServicePropertyChanged.
        SubscribeToCurrentUser(_userService.CurrentUser);
    }

    /// <inheritdoc />
    public void Dispose()
    {
        _connectionStatusService.StatusChanged -= OnConnectionStatusChanged;

        _userService.PropertyChanged -= OnUserServicePropertyChanged;

        // Passing null detaches the collection and per-voice handlers and clears the field;
        // ShouldShow is left unchanged.
        SetVoiceCollection(ref _speechVoices, null);
        SetVoiceCollection(ref _feedbackVoices, null);
    }

    /// <inheritdoc />
    public event PropertyChangedEventHandler PropertyChanged;

    /// <inheritdoc />
    public bool ShouldShow
    {
        get => _shouldShow;
        private set
        {
            if (_shouldShow == value)
                return;

            SetField(ref _shouldShow, value);
        }
    }

    /// <inheritdoc />
    public bool IsConnected
    {
        get => _isConnected;
        private set
        {
            if (_isConnected == value)
                return;

            SetField(ref _isConnected, value);
        }
    }

    private void OnConnectionStatusChanged(IWebConnectionStatusService sender, bool webConnectionAvailable)
    {
        IsConnected = webConnectionAvailable;
    }

    private void OnUserServicePropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Changes to any other user-service property leave the voice subscriptions alone.
        if (e.PropertyName != nameof(IUserService.CurrentUser))
            return;

        SubscribeToCurrentUser(_userService.CurrentUser);
    }

    private void SubscribeToCurrentUser(IUser user)
    {
        SetVoiceCollection(ref _speechVoices, user?.SpeechVoices);
        SetVoiceCollection(ref _feedbackVoices, user?.AudioFeedbackVoices);
        EvaluateVoices();
    }

    /// <summary>
    /// Old handlers are removed before the field is replaced, so voices of a previous user stop
    /// triggering evaluation. Passing the same collection again unsubscribes and resubscribes,
    /// leaving one handler per voice.
    /// </summary>
    private void SetVoiceCollection(ref IVoiceCollection field, IVoiceCollection collection)
    {
        if (field is not null)
        {
            field.CollectionChanged -= OnVoiceCollectionChanged;
            foreach (Voice voice in field)
                voice.PropertyChanged -= OnVoiceInfoChanged;
        }

        field = collection;

        if (field is not null)
        {
            field.CollectionChanged += OnVoiceCollectionChanged;
            foreach (Voice voice in field)
                voice.PropertyChanged += OnVoiceInfoChanged;
        }
    }

    private void OnVoiceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        // Handlers follow items as they enter or leave the collection, so voices added later are
        // watched too.
        if (e.OldItems is not null)
            foreach (Voice voice in e.OldItems)
                voice.PropertyChanged -= OnVoiceInfoChanged;

        if (e.NewItems is not null)
            foreach (Voice voice in e.NewItems)
                voice.PropertyChanged += OnVoiceInfoChanged;

        EvaluateVoices();
    }

    private void OnVoiceInfoChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(Voice.Info))
            EvaluateVoices();
    }

    private void EvaluateVoices()
    {
        // Either collection suffices: if no speech voice is fetched but one feedback voice is,
        // ShouldShow becomes true.
        ShouldShow = HasOnlineVoice(_speechVoices) || HasOnlineVoice(_feedbackVoices);

        static bool HasOnlineVoice(IVoiceCollection voices)
        {
            // A null collection or a voice with null Info counts as not fetched.
            return voices?.Any(v => v.Info?.Traits.HasFlag(VoiceTraits.Fetched) ?? false) ?? false;
        }
    }

    private void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
    {
        // Notification is raised only on an actual change; the name comes from the calling setter,
        // for example "ShouldShow".
        if (Equals(field, value))
            return;

        field = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
