/*
 * Hosts a sound-recording dialog whose view model pushes its audio-recording view model and its
 * mode into this view through a one-way binding context built in InitializeBindings. Setting the
 * audio view model swaps a child AudioRecordingView inside the container. When the dialog loads,
 * and whenever the view model calls the delegate handed to it, the view probes the microphone with
 * MediaCapture and moves the view model's mode between Start and Denied. Dispose unhooks Loaded
 * and tears down the child view and the binding context before calling the base dispose.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.ViewModels.Common;
using Snap.Windows.WinUI.Common.Views.Sync;

namespace Snap.Windows.WinUI.Common.Views.Common;

public sealed partial class RecordSoundDialogView : SnapDialog
{
    public RecordSoundDialogView(RecordSoundDialogViewModel dataContext) : base("SnapContentDialogStyle")
    {
        InitializeComponent();
        DataContextHandler.DataContext = dataContext;
        Loaded += OnLoadedAsync;
    }

    public AudioRecordingViewModel? AudioRecordingViewModel
    {
        get => _audioRecordingView?.ViewModel;
        set
        {
            // The old view is removed and disposed before a new one is added, so the container
            // holds at most one recording view, and a null value just leaves it empty.
            if (_audioRecordingView != null)
            {
                AudioRecordingViewContainer.Children.Remove(_audioRecordingView);
                _audioRecordingView.MaybeUnconventionalDispose(false);
                _audioRecordingView = null;
            }

            if (value == null)
            {
                return;
            }

            _audioRecordingView = new AudioRecordingView(value);
            AudioRecordingViewContainer.Children.Add(_audioRecordingView);
        }
    }

    public RecordSoundMode Mode
    {
        get => _mode;
        set
        {
            if (value ==  _mode)
            {
                return;
            }
            _mode = value;

            if (_mode == RecordSoundMode.Start)
            {
                // Runs only on a change into Start, so returning to Start clears the previous
                // clip's waveform.
                _audioRecordingView.ClearVisualization();
            }
        }
    }
    public RecordSoundDialogViewModel ViewModel => (RecordSoundDialogViewModel)DataContext;
    /// <summary>
    /// Serves as the Loaded handler, so the permission probe runs each time the dialog is loaded.
    /// </summary>
    private async void OnLoadedAsync(object sender, RoutedEventArgs e)
    {
        await CheckMicrophonePermissionAsync();
    }

    protected override void Dispose(bool disposing)
    {
       // Cleanup mirrors the AudioRecordingViewModel setter and runs only on the disposing path.
       if (disposing)
       {
           Loaded -= OnLoadedAsync;
           if (_audioRecordingView != null)
           {
               AudioRecordingViewContainer.Children.Remove(_audioRecordingView);
               _audioRecordingView.MaybeUnconventionalDispose(false);
               _audioRecordingView = null;
           }

           _bindingContext?.Dispose();
           _bindingContext = null;
       }

       base.Dispose(disposing);
    }

    private async Task CheckMicrophonePermissionAsync()
    {
        try
        {
            // The capture object is created only to test access and is disposed when the try block
            // ends.
            using var mediaCapture = new global::Windows.Media.Capture.MediaCapture();
            var settings = new global::Windows.Media.Capture.MediaCaptureInitializationSettings
            {
                StreamingCaptureMode = global::Windows.Media.Capture.StreamingCaptureMode.Audio
            };
            // This throws UnauthorizedAccessException when microphone access is denied. Mode only
            // moves between Start and Denied, so recording or playback modes are left
            // alone.
            await mediaCapture.InitializeAsync(settings);
            if (ViewModel.Mode == RecordSoundMode.Denied)
            {
                // mic became available again
                ViewModel.Mode = RecordSoundMode.Start;
            }
        }
        catch (UnauthorizedAccessException)
        {
            if (ViewModel.Mode == RecordSoundMode.Start)
            {
                // mic became unavailable
                ViewModel.Mode = RecordSoundMode.Denied;
            }
        }
    }

    protected override void InitializeBindings()
    {
        // Gives the view model the same probe, so it can re-check microphone access without
        // depending on this view.
        ViewModel.CheckMicrophonePermissionAsync = CheckMicrophonePermissionAsync;
        // Disposing any earlier context first keeps repeated calls from leaving two contexts
        // pushing values into this view.
        _bindingContext?.Dispose();
        _bindingContext = null;
        _bindingContext = new SimpleOneWayBindingContext<RecordSoundDialogView, RecordSoundDialogViewModel>(this,
            ViewModel,
            BindingDescription,
            true);
    }

    /// <summary>
    /// Static and shared by every instance, and each entry maps a view property to the view model
    /// property that feeds it.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<RecordSoundDialogView, RecordSoundDialogViewModel> BindingDescription = new()
    {
       { v => v.AudioRecordingViewModel, vm => vm.AudioRecordingViewModel },
       { v => v.Mode, vm => vm.Mode }
    };

    private AudioRecordingView? _audioRecordingView;

    private SimpleOneWayBindingContext<RecordSoundDialogView, RecordSoundDialogViewModel>? _bindingContext;
    /// <summary>
    /// Starts as Start, so a first Start pushed from the view model hits the equality check and
    /// clears nothing.
    /// </summary>
    private RecordSoundMode _mode = RecordSoundMode.Start;
}
