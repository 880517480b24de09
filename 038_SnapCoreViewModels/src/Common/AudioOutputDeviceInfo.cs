using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Input;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.Locale;
using Briteza.AudioOutputDevices;

namespace Snap.Core.ViewModels.Common;

/// <summary>
/// Wraps one IAudioOutputDevice as a row of the device picker. Name, Id and ThumbnailData are
/// filled from the device through the shared binding description, so they have no public setters.
/// </summary>
public class AudioOutputDeviceInfo : INotifyPropertyChanged
{
    private static readonly SimpleOneWayBindingDescription<AudioOutputDeviceInfo, IAudioOutputDevice>
        BindingDescription;

    private readonly SimpleOneWayBindingContext<AudioOutputDeviceInfo, IAudioOutputDevice> _bindingContext;
    private readonly AudioOutputDevicePickerViewModel _owner;
    private byte[]? _thumbnailData;

    /// <summary>
    /// Creates a new audio output device info object.
    /// </summary>
    /// <param name="owner">The owner view model.</param>
    /// <param name="device">The audio output device.</param>
    public AudioOutputDeviceInfo(AudioOutputDevicePickerViewModel owner, IAudioOutputDevice device)
    {
        _owner = owner;

        // Initialize the binding context.
        _bindingContext = new SimpleOneWayBindingContext<AudioOutputDeviceInfo, IAudioOutputDevice>(this, device,
            BindingDescription, true);

        // Initialize the command.
        this.PreviewCommand =
            new MvxCommand(() => { _owner.PreviewAudioOutputDevice(this); });
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public string Name { get; private set; } = null!;

    public string Id { get; private set; } = null!;

    public IBritezaImage? Thumbnail { get; private set; }

    /// <summary>
    /// IsSelected and IsPlaying are written by the owning picker, not by this class.
    /// </summary>
    public bool IsSelected { get; set; }

    public bool IsPlaying { get; set; }

    public int DeviceVolumeLabel { get; set; }

    public ICommand PreviewCommand { get; }

    /// <summary>
    /// Only a binding target. Each assignment rebuilds Thumbnail, and a null value clears it.
    /// </summary>
    [PropertyChanged.DoNotCheckEquality]
    private byte[] ThumbnailData
    {
        get => _thumbnailData!;
        set
        {
            _thumbnailData = value;
            Thumbnail = _thumbnailData is not null ? new UserImage(_thumbnailData) : null;
        }
    }

    /// <summary>
    /// Static constructor.
    /// </summary>
    /// <remarks>
    /// Binding descriptions are created per-type and are shared among instances.
    /// Binding contexts exist per-instance, and use the binding description
    /// to manage the data binding.
    /// </remarks>
    static AudioOutputDeviceInfo()
    {
        var bindingDescription = new SimpleOneWayBindingDescription<AudioOutputDeviceInfo, IAudioOutputDevice>();

        bindingDescription.Add(vm => vm.Name, m => m.DisplayName);
        bindingDescription.Add(vm => vm.Id, m => m.Identifier);
        // Binds to the private byte property rather than Thumbnail so the image is built in its
        // setter.
        bindingDescription.Add(vm => vm.ThumbnailData, m => m.Thumbnail);
        BindingDescription = bindingDescription;
    }
}
