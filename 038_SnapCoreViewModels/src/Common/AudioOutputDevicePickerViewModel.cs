/*
 * Keeps the list of audio output devices current, tracks which one matches the chosen device
 * identifier and lets the user play a short preview sound on any device. The constructor resolves
 * its services, runs InitState, then subscribes to the device listener's Added and Removed events
 * so the list changes as devices appear and disappear. Each change of Value starts a lookup of the
 * matching device, and the selection flags on the list are refreshed afterwards. Only one preview
 * runs at a time, tracked by a single cancellation token. Dispose cancels any preview and shuts
 * the listener down.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Tts;
using Snap.Core.Utilities;
using Briteza.AudioOutputDevices;
using Briteza.Sas;

namespace Snap.Core.ViewModels.Common;

/// <summary>
/// The edited value is a device identifier, and an empty string stands for the default device.
/// </summary>
public class AudioOutputDevicePickerViewModel : LocalizablePropertyViewModel<string>
{
    private readonly ILogger<AudioOutputDevicePickerViewModel> _logger =
        CoreIoc.Provider.Resolve<ILogger<AudioOutputDevicePickerViewModel>>();
    private readonly IAudioOutputDeviceCollection _audioDeviceCollection;
    private readonly IBritezaSound _previewSound;
    private readonly SpeechAudioService _sas;
    private IAudioOutputDeviceListener? _audioDeviceListener;
    /// <summary>
    /// Token of the preview that is currently playing, or null when no preview has been started or
    /// the last one was stopped.
    /// </summary>
    private ISasCancellationToken? _audioDevicePreviewToken;
    private bool _useDefaultAudioDevice;

    /// <summary>
    /// Regular Constructor.
    /// </summary>
    /// <param name="propertyOwnerInstance">The object instance that owns the property value these modal addresses.</param>
    /// <param name="propertyName">The property name on the <paramref name="propertyOwnerInstance" /> instance.</param>
    /// <param name="titleKey">The localization key to use for <see cref="LocalizablePropertyViewModel{TValue}.Title" />
    /// .</param>
    /// <param name="parentTitleKey">The localization key to use for
    /// <see cref="LocalizablePropertyViewModel{TValue}.ParentTitle" />.</param>
    public AudioOutputDevicePickerViewModel(
        object propertyOwnerInstance, string propertyName, string titleKey, string parentTitleKey)
        : base(propertyOwnerInstance, propertyName, titleKey, parentTitleKey)
    {
        // Only the Sas of the resolved ISnapSas is kept; previews are played through it.
        _sas = CoreIoc.Provider.Resolve<ISnapSas>()!.Sas;
        _previewSound = CoreIoc.Provider.Resolve<IResourceService>().GetSound("audiodevice-preview.wav");
        _audioDeviceCollection = CoreIoc.Provider.Resolve<IAudioOutputDeviceCollection>();
        _audioDeviceListener = _audioDeviceCollection.GetDeviceListener();
        // The collection starts empty, and entries are added only in OnAudioDeviceAdded.
        AudioDeviceCollection = new ObservableCollection<AudioOutputDeviceInfo>();

        // Call these functions to get the view model up-to-date.
        InitState();

        // Subscribe to the audio listener events
        _audioDeviceListener.Added += OnAudioDeviceAdded;
        _audioDeviceListener.Removed += OnAudioDeviceRemoved;
        _audioDeviceListener.StartListening();
    }

    public ObservableCollection<AudioOutputDeviceInfo> AudioDeviceCollection { get; }

    public IAudioOutputDevice? SelectedAudioOutputDevice { get; private set; }

    public string? UseDefaultAudioDeviceLabel { get; private set; }

    public bool UseDefaultAudioDevice
    {
        get => _useDefaultAudioDevice;
        set
        {
            // The guard keeps a repeated assignment from overwriting Value again.
            if (_useDefaultAudioDevice == value)
            {
                return;
            }

            _useDefaultAudioDevice = value;

            // Setting this to false leaves Value unchanged, so the previous identifier, if any,
            // stays in place until another device is chosen.
            if (_useDefaultAudioDevice)
            {
                // If Default is selected, make sure we set the Value to an empty string
                // to indicate that we are using the default audio device.
                Value = string.Empty;
            }
        }
    }

    /// <summary>
    /// Preview the audio output device, or stop the preview if already playing.
    /// </summary>
    /// <param name="deviceInfo">The device to play or stop.</param>
    public void PreviewAudioOutputDevice(AudioOutputDeviceInfo deviceInfo)
    {
        // Make sure you can't play multiple previews at once.
        if (deviceInfo.IsPlaying)
        {
            // If the tapped device is already playing, its preview is stopped and no new one is
            // started, so a second tap works as a stop.
            _audioDevicePreviewToken?.Cancel();
            _audioDevicePreviewToken = null;
        }
        else
        {
            // Any other running preview is cancelled before the new one is started, so previews
            // never overlap.
            _audioDevicePreviewToken?.Cancel();
            _audioDevicePreviewToken = _sas.Play(SnapSas.DefaultSequencer,
                _ =>
                {
                    var context = new PlaybackContext { PlaybackMode = PlaybackMode.Auto };

                    // Play the preview token
                    context.Token = new AudioDataToken
                        { AudioData = _previewSound.Data, PlaybackDeviceId = deviceInfo.Id };

                    // Callback to update the audio devices
                    context.PlaybackDelegate = delegate(PlaybackTrigger trigger, object? tag)
                    {
                        // The device may have been unplugged while its preview was playing, so
                        // flags are set only on entries still in the list.
                        if (AudioDeviceCollection.Contains(deviceInfo))
                        {
                            switch (trigger)
                            {
                                case PlaybackTrigger.PlaybackBegan:
                                    deviceInfo.IsPlaying = true;
                                    break;
                                case PlaybackTrigger.PlaybackEnded:
                                case PlaybackTrigger.PlaybackAborted:
                                    deviceInfo.IsPlaying = false;
                                    break;
                                default:
                                    break;
                            }
                        }
                    };

                    return context;
                });
        }
    }

    public override void Localize()
    {
        UseDefaultAudioDeviceLabel = Strings.UseDefaultAudioDevice;
        base.Localize();
    }

    /// <summary>
    /// The handlers are removed before the listener is stopped and disposed, so no device event
    /// reaches this object during teardown. The field is then set to null, so a second call skips
    /// this block.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _audioDevicePreviewToken?.Cancel();
            _audioDevicePreviewToken = null;

            if (_audioDeviceListener is not null)
            {
                _audioDeviceListener.Added -= OnAudioDeviceAdded;
                _audioDeviceListener.Removed -= OnAudioDeviceRemoved;
                _audioDeviceListener.StopListening();
                _audioDeviceListener.Dispose();
                _audioDeviceListener = null;
            }
        }

        base.Dispose(disposing);
    }

    protected override void OnValueChanged()
    {
        // The lookup is not awaited, and _logger is handed to FireAndForget.
        // SelectedAudioOutputDevice and the IsSelected flags therefore change some time after
        // Value does.
        SetSelectedAudioOutputDevice().FireAndForget(_logger);
    }

    /// <summary>
    /// Localize fills UseDefaultAudioDeviceLabel before the first lookup. A null or empty Value
    /// turns on UseDefaultAudioDevice, which also writes an empty string to Value.
    /// </summary>
    private void InitState()
    {
        Localize();
        OnValueChanged();

        if (string.IsNullOrEmpty(Value))
        {
            UseDefaultAudioDevice = true;
        }
    }

    private void OnAudioDeviceAdded(object? sender, IAudioOutputDevice audioOutputDevice)
    {
        AudioDeviceCollection.Add(new AudioOutputDeviceInfo(this, audioOutputDevice));
        // A newly attached device may be the one already selected, so the flags are recomputed for
        // every entry.
        UpdateCollectionSelectedAudioDevice();
    }

    private void OnAudioDeviceRemoved(object? sender, IAudioOutputDevice audioOutputDevice)
    {
        // Entries are matched by identifier rather than by reference. The loop breaks right after
        // Remove, because continuing to enumerate a modified collection would throw.
        foreach (var item in AudioDeviceCollection)
        {
            if (item.Id == audioOutputDevice.Identifier)
            {
                AudioDeviceCollection.Remove(item);
                break;
            }
        }
    }

    private async Task SetSelectedAudioOutputDevice()
    {
        // Returns null when no device matches Value, for example when Value is empty. In that case
        // every entry ends up unselected.
        SelectedAudioOutputDevice = await _audioDeviceCollection.TryGetDevice(Value);
        UpdateCollectionSelectedAudioDevice();
    }

    private void UpdateCollectionSelectedAudioDevice()
    {
        // Loop through the AudioDeviceCollection and set IsSelected to Value for each item.
        foreach (var item in AudioDeviceCollection)
        {
            // The identifiers are compared with ordinal, case-sensitive matching, so "Out1" does
            // not match "out1".
            if (SelectedAudioOutputDevice is not null &&
                SelectedAudioOutputDevice.Identifier.Equals(item.Id, StringComparison.Ordinal))
            {
                item.IsSelected = true;
            }
            else
            {
                item.IsSelected = false;
            }
        }
    }
}
