/*
 * Draws an audio waveform as bars made of composition sprite visuals under a container visual
 * attached to VisualizationContainer. A static binding description pushes the view model's
 * AudioFile and RecordingState into this view's properties. A new AudioFile redraws that file's
 * bars. Entering Capturing clears the area and starts a timer whose ticks turn the drained
 * recording buffer into one new bar that scrolls left, reusing bars in turn once as many exist as
 * fit across the width. A half-transparent overlay sweeps right while Playing, halts on Paused and
 * is removed on Capturing or ReadyData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;

using Microsoft.Extensions.Logging;
using Microsoft.UI.Composition;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Hosting;

using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Common;
using Snap.Windows.WinUI.Common.Common;

using Briteza.DataStructures;

using Windows.UI;

using static Snap.Core.Ioc.CoreIoc;

using SpriteVisual = Microsoft.UI.Composition.SpriteVisual;

namespace Snap.Windows.WinUI.Common.Views.Common;

public sealed partial class AudioRecordingView : IUnconventionalDisposable, IDisposable, IDataContextHandlerOwner
{
    /// <summary>
    /// Links view properties to view model properties. It is filled once, in the static
    /// constructor.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<AudioRecordingView, AudioRecordingViewModel> BindingDescription;
    private static readonly Color BarColor;
    private static readonly float BarSpacingPercent;
    /// <summary>
    /// Bar width as a fraction of the root's height. For example, a height of 50 gives 0.08 × 50 =
    /// 4 px bars.
    /// </summary>
    private static readonly float BarWidthPercentOfHeight;
    private static readonly float LeftRightInset;
    /// <summary>
    /// Interval in milliseconds between live bars. It also sets the view model's minimum buffer
    /// size.
    /// </summary>
    private static readonly int MillisecondsToVisualize;
    private static readonly float TopBottomInset;

    private readonly ILogger _logger = Provider.Resolve<ILogger<AudioRecordingView>>();

    /// <summary>
    /// Taken from the container's element visual. Every visual here is created with it.
    /// </summary>
    private readonly Compositor _compositor;
    private readonly ContainerVisual _visualizationRoot;
    private IAudioFile? _audioFile;
    /// <summary>
    /// Live bar width, fixed from the height at the moment capture starts.
    /// </summary>
    private float _barWidth;
    private SimpleOneWayBindingContext<AudioRecordingView, AudioRecordingViewModel>? _bindingContext;
    private SpriteVisual? _playbackVisual;
    private RecordingState _recordingState;
    private UITimer? _recordingVisualizationTimer;
    /// <summary>
    /// Live bars in creation order, with Capacity set to how many fit across. It stays null until
    /// the first capture, so capacity updates do nothing before then.
    /// </summary>
    private List<SpriteVisual>? _visibleVisuals;
    /// <summary>
    /// Once the list is full, this picks the next bar to reuse, taken modulo Count.
    /// </summary>
    private int _visualIdx;

    public AudioRecordingView(AudioRecordingViewModel viewModel)
    {
        InitializeComponent();
        VisualizationContainer.SizeChanged += OnVisualizationContainerSizeChanged;

        var parentVisual = ElementCompositionPreview.GetElementVisual(VisualizationContainer);
        _compositor = parentVisual.Compositor;

        _visualizationRoot = _compositor.CreateContainerVisual();
        // The root becomes the element's child visual, so all bars render inside the container.
        ElementCompositionPreview.SetElementChildVisual(VisualizationContainer, _visualizationRoot);

        this.DataContextHandler = new (this, viewModel);
    }

    public IAudioFile? AudioFile
    {
        get => _audioFile;
        set
        {
            // Setting the same file again does not trigger a redraw.
            if (_audioFile != value)
            {
                _audioFile = value;
                VisualizeAudioFileAsync().FireAndForget(_logger);
            }
        }
    }

    public RecordingState RecordingState
    {
        get => _recordingState;
        set
        {
            // Entering Capturing builds a fresh timer. Any other state stops the timer and drops
            // it.
            if (_recordingState != value)
            {
                _recordingState = value;
                if (_recordingState == RecordingState.Capturing)
                {
                    OnCaptureStarted();
                }
                else
                {
                    _recordingVisualizationTimer?.Stop();
                    _recordingVisualizationTimer = null;
                }

                // Runs on every state change, so the overlay always follows the current state.
                UpdatePlaybackAnimation();
            }
        }
    }

    public AudioRecordingViewModel ViewModel => (AudioRecordingViewModel)this.DataContext;

    #region IDataContextHandlerOwner Implementation
    public DataContextHandler DataContextHandler { get; }

    public void HandleNewDataContext()
    {
        // Asks for a buffer 10% longer than one tick: 100 × 1.1 = 110 ms.
        ViewModel.SetMinBufferSizeMs((int)(MillisecondsToVisualize * 1.1f));

        // The old binding context is disposed before the new one is built, so only one context
        // feeds values into this view.
        _bindingContext?.Dispose();
        _bindingContext = null;
        _bindingContext = new (this, ViewModel, BindingDescription, updateImmediately: true);
    }
    #endregion IDataContextHandlerOwner Implementation

    #region Public Methods
    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    public void UnconventionalDispose()
    {
        Dispose(true, unconventionalDispose: true);
    }

    public void ClearVisualization()
    {
        // Removes both bars and overlay from the tree. The _visibleVisuals and _playbackVisual
        // fields still hold their references.
        _visualizationRoot.Children.RemoveAll();
    }

    public void OnVisualizationContainerSizeChanged(object sender, SizeChangedEventArgs e)
    {
        _visualizationRoot.Size = new Vector2((float)VisualizationContainer.ActualWidth, (float)VisualizationContainer.ActualHeight);
        // The inset clip hides 5 px at the left and right and 2 px at the top and bottom.
        _visualizationRoot.Clip = _compositor.CreateInsetClip(LeftRightInset, TopBottomInset, LeftRightInset, TopBottomInset);
        // Recomputes how many live bars fit at the new width.
        UpdateVisibleVisualCapacity();

        // A resize redraws the saved recording at the new size. While capturing, the live bars
        // stay on screen instead.
        if (_recordingState != RecordingState.Capturing)
        {
            VisualizeRecordedDataAsync().FireAndForget(_logger);
        }

        if (_playbackVisual is not null)
        {
            _playbackVisual.Size = _visualizationRoot.Size;
        }
    }
    #endregion Public Methods

    #region Private Methods
    private void Dispose(bool disposing, bool unconventionalDispose = false)
    {
        // When disposing is false, nothing is released.
        if (!disposing) return;

        VisualizationContainer.SizeChanged -= OnVisualizationContainerSizeChanged;
        _bindingContext?.Dispose();
        _bindingContext = null;
        _recordingVisualizationTimer?.Stop();
        _recordingVisualizationTimer = null;
        // The flag is passed on so the handler can choose which kind of disposal to perform.
        this.DataContextHandler?.MaybeUnconventionalDispose(unconventionalDispose);
    }

    private void OnCaptureStarted()
    {
        _visualizationRoot.Children.RemoveAll();
        // The bar width is fixed for the whole capture. A later height change does not alter it.
        _barWidth = _visualizationRoot.Size.Y * BarWidthPercentOfHeight;
        _visibleVisuals = [];
        // The new list has capacity 0, so a positive fit grows it. For example, a width of 200 and
        // a bar width of 4 gives 50.
        UpdateVisibleVisualCapacity();
        _visualIdx = 0;
        _recordingVisualizationTimer = new (Provider.Resolve<IMainThreadDispatcher>());
        // Each tick runs through the main thread dispatcher, once every 100 ms.
        _recordingVisualizationTimer.Start(MillisecondsToVisualize, () =>
        {
            VisualizeSampleData();
        });
    }

    private void UpdatePlaybackAnimation()
    {
        if (_recordingState == RecordingState.Playing)
        {
            if (_playbackVisual is null)
            {
                // The overlay is created only once per playback. It uses the background color at
                // alpha 128 and sits above the bars.
                _playbackVisual = _compositor.CreateSpriteVisual();
                _playbackVisual.Size = _visualizationRoot.Size;
                var backgroundColor = VisualizationContainer.FindNonTransparentBackgroundColor();
                _playbackVisual.Brush = _compositor.CreateColorBrush(Color.FromArgb(128, backgroundColor.R, backgroundColor.G, backgroundColor.B));
                _visualizationRoot.Children.InsertAtTop(_playbackVisual);
            }

            var animation = _compositor.CreateScalarKeyFrameAnimation();
            // A single linear keyframe moves Offset.X from its current value to the root's width,
            // so the overlay slides right off the bars.
            animation.InsertKeyFrame(1, _visualizationRoot.Size.X, _compositor.CreateLinearEasingFunction());

            // Remaining time is the recording duration minus the activity duration. For example,
            // 5000 − 2000 = 3000 ms. At 1 ms or less the animation is not started.
            var playbackTime = ViewModel.RecordingDuration.TotalMilliseconds - ViewModel.ActivityDuration.TotalMilliseconds;
            if (playbackTime > 1)
            {
                animation.Duration = TimeSpan.FromMilliseconds(playbackTime);
                _playbackVisual.StartAnimation(nameof(SpriteVisual.Offset) + "." + nameof(Visual.Offset.X), animation);
            }
        }
        else if (_recordingState == RecordingState.Paused)
        {
            // StopAnimation leaves Offset.X at its current animated value, so the next Playing
            // state resumes the sweep from there.
            _playbackVisual?.StopAnimation(nameof(SpriteVisual.Offset) + "." + nameof(Visual.Offset.X));
        }
        else if ((_recordingState == RecordingState.Capturing || _recordingState == RecordingState.ReadyData) && _playbackVisual is not null)
        {
            // The overlay is detached from the tree before disposal, and a new one is created on
            // the next Playing state, so a replay sweeps again from the left.
            _playbackVisual.Parent?.Children.Remove(_playbackVisual);
            _playbackVisual.Dispose();
            _playbackVisual = null;
        }
    }

    private void UpdateVisibleVisualCapacity()
    {
        if (_visibleVisuals is not null)
        {
            // Maintain a queue of visuals we are using to visualize the data
            // So that we can remove the visualizations once they've gone off screen
            var capacity = 0;
            // A bar width of 0 gives a capacity of 0.
            if (_barWidth > 0)
            {
                capacity = (int)Math.Floor(_visualizationRoot.Size.X / _barWidth);
            }
            // Growth keeps the existing bars. An equal or smaller capacity replaces the list and
            // resets the index, even when only the height changed. The old visuals stay in the
            // tree.
            if (capacity > _visibleVisuals.Capacity)
            {
                // the visuals that were already visible should remain visible
                _visibleVisuals.Capacity = capacity;
            }
            else
            {
                // ditch the whole queue, it doesn't matter
                _visibleVisuals = new List<SpriteVisual>(capacity);
                _visualIdx = 0;
            }
        }
    }

    private async Task VisualizeAudioFileAsync()
    {
        _visualizationRoot.Children.RemoveAll();

        // A missing file or a zero duration leaves the cleared area empty.
        if (_audioFile is null || await _audioFile.GetDurationAsync() == TimeSpan.Zero)
        {
            // nothing to visualize
            return;
        }

        var barWidth = _visualizationRoot.Size.Y * BarWidthPercentOfHeight;
        // The gap is 40% of the bar width. For example, a 4 px bar gets a 1.6 px gap.
        var gapWidth = barWidth * BarSpacingPercent;
        var barRects = await AudioViewModelHelper.GetPlotRectsForRecordingAsync(_audioFile, _visualizationRoot.Size.ToBritezaSize(), barWidth, gapWidth, TopBottomInset);
        foreach (var followingRect in barRects)
        {
            var followingVisual = _compositor.CreateSpriteVisual();
            followingVisual.Brush = _compositor.CreateColorBrush(BarColor);
            followingVisual.Offset = new System.Numerics.Vector3(followingRect.Left, followingRect.Top, 0);
            followingVisual.Size = new System.Numerics.Vector2(followingRect.Width, followingRect.Height);

            // Each later rectangle is inserted above the earlier ones.
            _visualizationRoot.Children.InsertAtTop(followingVisual);
        }
    }

    private async Task VisualizeRecordedDataAsync()
    {
        _visualizationRoot.Children.RemoveAll();

        // Without sound data, the area is left empty after clearing.
        if (ViewModel.Sound is null || ViewModel.Sound.Data.Length == 0)
        {
            // nothing to visualize
            return;
        }

        var barWidth = _visualizationRoot.Size.Y * BarWidthPercentOfHeight;
        var gapWidth = barWidth * BarSpacingPercent;
        // The bars come from ViewModel.AudioFile, not from the _audioFile field.
        var barRects = await AudioViewModelHelper.GetPlotRectsForRecordingAsync(ViewModel.AudioFile, _visualizationRoot.Size.ToBritezaSize(), barWidth, gapWidth, TopBottomInset);
        // Cleared again after the await, so a resize that redrew meanwhile leaves no second bar set.
        _visualizationRoot.Children.RemoveAll();
        foreach (var followingRect in barRects)
        {
            var followingVisual = _compositor.CreateSpriteVisual();
            followingVisual.Brush = _compositor.CreateColorBrush(BarColor);
            followingVisual.Offset = new System.Numerics.Vector3(followingRect.Left, followingRect.Top, 0);
            followingVisual.Size = new System.Numerics.Vector2(followingRect.Width, followingRect.Height);

            _visualizationRoot.Children.InsertAtTop(followingVisual);
        }

        // The playback overlay was cleared with the bars; it goes back above them where it was.
        if (_playbackVisual is not null)
        {
            _visualizationRoot.Children.InsertAtTop(_playbackVisual);
        }
    }

    private void VisualizeSampleData()
    {
        // A capacity of 0 means no bar fits, so the tick returns before draining the buffer. The
        // list is non-null here because the timer is created only after it is set.
        if (_visibleVisuals!.Capacity == 0)
        {
            return;
        }

        // The drained maximum magnitude decides the new bar's height.
        var maxMagnitudeTmp = ViewModel.DrainRecordingBuffer();
        var visualRectangle = AudioViewModelHelper.GetPlotRectForNewSample(_visualizationRoot.Size.ToBritezaSize(), _barWidth, TopBottomInset, maxMagnitudeTmp);
        SpriteVisual visual;
        // New bars are created until the list is full, then the oldest bars are reused in turn.
        // With a capacity of 50, tick 51 reuses bar 0.
        if (_visibleVisuals.Count < _visibleVisuals.Capacity)
        {
            visual = _compositor.CreateSpriteVisual();
            visual.Brush = _compositor.CreateColorBrush(BarColor);
            _visualizationRoot.Children.InsertAtTop(visual);
            _visibleVisuals.Add(visual);
        }
        else
        {
            visual = _visibleVisuals[_visualIdx % _visibleVisuals.Count];
            _visualIdx++;
        }

        // The new position is set before the animation restarts, which makes a reused bar jump
        // back to the new sample's place.
        visual.Offset = new Vector3(visualRectangle.Left, visualRectangle.Top, 0);
        visual.Size = new Vector2(visualRectangle.Width, visualRectangle.Height);

        var barWidth = visualRectangle.Width;
        // Duration is ceil(width / barWidth) ticks. For example, ceil(200/4) × 100 = 5000 ms,
        // which matches the 50 ticks before bar 0 is reused.
        var totalDuration = (int)Math.Ceiling(_visualizationRoot.Size.X / barWidth) * MillisecondsToVisualize;
        var animation = _compositor.CreateScalarKeyFrameAnimation();
        // Ending at −width puts the bar fully past the root's left edge.
        animation.InsertKeyFrame(1, -visualRectangle.Width, _compositor.CreateLinearEasingFunction());
        animation.Duration = TimeSpan.FromMilliseconds(totalDuration);
        // Starting a new animation on the property replaces any running one on a reused bar.
        visual.StartAnimation(nameof(SpriteVisual.Offset) + "." + nameof(Visual.Offset.X), animation);
    }
    #endregion Private Methods

    static AudioRecordingView()
    {
        BindingDescription = new();
        // Each pair binds a view property to the view model property of the same name.
        BindingDescription.Add(v => v.AudioFile, vm => vm.AudioFile);
        BindingDescription.Add(v => v.RecordingState, vm => vm.RecordingState);

        BarColor = Microsoft.UI.Colors.Gray;
        BarSpacingPercent = 0.4f;
        BarWidthPercentOfHeight = 0.08f;
        LeftRightInset = 5.0f;
        MillisecondsToVisualize = 100;
        TopBottomInset = 2.0f;
    }
}
