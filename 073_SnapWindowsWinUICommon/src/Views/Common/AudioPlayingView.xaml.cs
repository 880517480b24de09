/*
 * Draws an audio file as a row of gray bars in composition visuals under VisualizationContainer,
 * and slides a half-transparent overlay across them to show playback progress. PlayingState and
 * AudioFile arrive from the view model through a one-way binding that is rebuilt whenever the data
 * context changes. A PlayingState change updates the overlay at once, while an AudioFile change
 * only raises a flag that the next Playing state consumes by redrawing. Container resizes set the
 * root visual's size and clip and redraw asynchronously, and each completed redraw re-applies the
 * playback state.
 */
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
using System;
using System.Numerics;
using System.Threading.Tasks;
using Windows.UI;

namespace Snap.Windows.WinUI.Common.Views.Common
{
    /// <summary>
    /// View for visualizing the playback of an audio file.
    /// </summary>
    public sealed partial class AudioPlayingView : UserControl, IDataContextHandlerOwner, IUnconventionalDisposable
    {
        private static readonly global::Windows.UI.Color BarColor = Microsoft.UI.Colors.Gray;
        /// <summary>
        /// Spacing is a fraction of the bar width, so it scales with height: a 50-pixel-high root
        /// gives 4-pixel bars and 1.6-pixel gaps.
        /// </summary>
        private static readonly float BarSpacingPercent = 0.4f;
        private static readonly float BarWidthPercentOfHeight = 0.08f;
        /// <summary>
        /// Both insets set the clip on the root visual; TopBottomInset is also passed to the
        /// plot-rectangle helper.
        /// </summary>
        private static readonly float LeftRightInset = 5;
        private static readonly float TopBottomInset = 2;
        /// <summary>
        /// Built once in the static constructor and shared by every instance.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<AudioPlayingView, AudioPlayingViewModel> ViewModelBindingDescription;

        private readonly Compositor _compositor;
        private readonly ContainerVisual _visualizationRoot;
        private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<AudioPlayingView>>();
        private IAudioFile _audioFile;
        /// <summary>
        /// Set only when AudioFile changes, and cleared by BeginPlaybackAnimation.
        /// </summary>
        private bool _audioFileChanged;
        /// <summary>
        /// Null whenever no overlay exists; ClearVisualization and StopPlaybackAnimation both reset
        /// it.
        /// </summary>
        private SpriteVisual _playbackVisual;
        private PlayingState _playingState;
        private SimpleOneWayBindingContext<AudioPlayingView, AudioPlayingViewModel> _viewModelBinding;

        static AudioPlayingView()
        {
            var description = new SimpleOneWayBindingDescription<AudioPlayingView, AudioPlayingViewModel>();
            description.Add(v => v.PlayingState, vm => vm.PlayingState);
            description.Add(v => v.AudioFile, vm => vm.AudioFile);
            ViewModelBindingDescription = description;
        }

        /// <summary>
        /// Initializes a new <see cref="AudioPlayingView"/> instance with the given view model.
        /// </summary>
        public AudioPlayingView(AudioPlayingViewModel viewModel)
        {
            InitializeComponent();

            // Sizes are only known after layout, so drawing starts from this handler, not from the
            // constructor.
            VisualizationContainer.SizeChanged += OnVisualizationContainerSizeChanged;

            // Create a root visual to which all visuals are added as children (bars, playback tracker, etc.)
            Visual visualizationContainerVisual = ElementCompositionPreview.GetElementVisual(VisualizationContainer);
            _compositor = visualizationContainerVisual.Compositor;
            _visualizationRoot = _compositor.CreateContainerVisual();
            // Bars and overlay are added to this root, which renders as the container's child
            // visual.
            ElementCompositionPreview.SetElementChildVisual(VisualizationContainer, _visualizationRoot);

            DataContextHandler = new DataContextHandler(this, viewModel);
        }

        /// <summary>
        /// Gets or sets the <see cref="IAudioFile"/> to visualize.
        /// </summary>
        public IAudioFile AudioFile
        {
            get => _audioFile;
            set
            {
                if (_audioFile != value)
                {
                    _audioFile = value;
                    // Nothing is redrawn here; the new file is drawn on the next size change or
                    // Playing state.
                    _audioFileChanged = true;
                }
            }
        }

        /// <summary>
        /// Gets or sets the playing state.
        /// </summary>
        public PlayingState PlayingState
        {
            get => _playingState;
            set
            {
                if (_playingState != value)
                {
                    _playingState = value;
                    // Each real state change re-evaluates the overlay; assigning the same state
                    // does nothing.
                    UpdatePlaybackAnimation();
                }
            }
        }

        /// <summary>
        /// Casting a null DataContext yields null; any other type throws.
        /// </summary>
        public AudioPlayingViewModel ViewModel => (AudioPlayingViewModel)DataContext;

        /// <summary>
        /// Gets the size of the root visual.
        /// </summary>
        public Vector2 VisualizationRootSize => _visualizationRoot.Size;

        public DataContextHandler DataContextHandler { get; }

        public void HandleNewDataContext()
        {
            // The old binding is disposed first, so the previous view model stops pushing values
            // into this view.
            _viewModelBinding?.Dispose();
            _viewModelBinding = null;

            _viewModelBinding = new(this, ViewModel, ViewModelBindingDescription);
        }

        public void Dispose()
        {
            // Both dispose paths share Dispose(bool, bool); only this one suppresses finalization.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void UnconventionalDispose()
        {
            // Differs from Dispose only in the flag forwarded to DataContextHandler.
            Dispose(true, true);
        }

        private void ClearVisualization()
        {
            _visualizationRoot.Children.RemoveAll();
            // Nulling the overlay makes the next BeginPlaybackAnimation create a fresh one above
            // the new bars.
            _playbackVisual = null;
        }

        /// <summary>
        /// Visualizes the file for which to generate the sound (speech or acoustic).
        /// </summary>
        public async Task VisualizeAudioFileAsync()
        {
            // A missing or zero-length file leaves whatever is already drawn untouched.
            if (_audioFile is null || await _audioFile.GetDurationAsync() == TimeSpan.Zero)
            {
                return;
            }

            // The state is read after the duration await, so a switch to ReadyData during that
            // await cancels drawing.
            if (_playingState != PlayingState.Paused && _playingState != PlayingState.Playing)
            {
                // We may have changed playing state in the code inbetween loading the audio file and drawing it.
                return;
            }

            // Controls how wide the bars are.
            var barWidth = _visualizationRoot.Size.Y * BarWidthPercentOfHeight;

            // Controls the space in between bars - maintaining a proportional gap
            var barSpacing = barWidth * BarSpacingPercent;

            // For a 300x50 root, barWidth is 4 and barSpacing 1.6; old bars are cleared only after
            // these rectangles arrive, so they stay visible until replaced.
            var bars = await AudioViewModelHelper.GetPlotRectsForRecordingAsync(_audioFile, _visualizationRoot.Size.ToBritezaSize(), barWidth, barSpacing, TopBottomInset);

            // Clear potential previous content (when file has changed)
            ClearVisualization();

            foreach (var bar in bars)
            {
                var barVisual = _compositor.CreateSpriteVisual();
                barVisual.Brush = _compositor.CreateColorBrush(BarColor);
                barVisual.Offset = new(bar.Left, bar.Top, 0);
                barVisual.Size = new(bar.Width, bar.Height);
                // Each bar goes on top of the previous ones, and the overlay, inserted later the
                // same way, covers all bars.
                _visualizationRoot.Children.InsertAtTop(barVisual);
            }

            // Update after the GetPlotRectsForRecording call to avoid race conditions
            UpdatePlaybackAnimation();
        }

        private void Dispose(bool disposing, bool unconventionalDispose = false)
        {
            // A call with disposing false releases nothing.
            if (!disposing)
            {
                return;
            }

            VisualizationContainer.SizeChanged -= OnVisualizationContainerSizeChanged;

            _viewModelBinding?.Dispose();
            _viewModelBinding = null;

            DataContextHandler?.MaybeUnconventionalDispose(unconventionalDispose);
        }

        private void OnVisualizationContainerSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The root follows the container's actual size, and the clip trims the insets from
            // each edge.
            _visualizationRoot.Size = new((float)VisualizationContainer.ActualWidth, (float)VisualizationContainer.ActualHeight);
            _visualizationRoot.Clip = _compositor.CreateInsetClip(LeftRightInset, TopBottomInset, LeftRightInset, TopBottomInset);
            // Not awaited; the redraw runs in the background with the logger handed to
            // FireAndForget.
            VisualizeAudioFileAsync().FireAndForget(_logger);
        }

        /// <summary>
        /// Updates the animation that plots playback.
        /// </summary>
        private void UpdatePlaybackAnimation()
        {
            // States not listed here leave the overlay as it is.
            switch (_playingState)
            {
                case PlayingState.Playing:
                    BeginPlaybackAnimation();
                    break;
                case PlayingState.ReadyData:
                    StopPlaybackAnimation();
                    break;
                case PlayingState.Paused:
                    PausePlaybackAnimation();
                    break;
            }
        }

        private void BeginPlaybackAnimation()
        {
            if (_playbackVisual == null)
            {
                // The flag is dropped because the size-changed handler will draw the current file
                // once a width exists.
                if (_visualizationRoot.Size.X == 0)
                {
                    // We haven't gotten widths yet. Don't bother checking whether the playback visual
                    // has non-zero size.
                    _audioFileChanged = false;
                    return;
                }

                // The redraw replaces overlay creation here; it ends in UpdatePlaybackAnimation,
                // which returns to this method with the flag cleared and then builds the overlay.
                if (_audioFileChanged)
                {
                    _audioFileChanged = false;
                    VisualizeAudioFileAsync().FireAndForget(_logger);
                    return;
                }

                // The playback visual is a translucent overlay that plots playback progression.
                _playbackVisual = _compositor.CreateSpriteVisual();
                _playbackVisual.Size = _visualizationRoot.Size;
                var playbackBackgroundColor = VisualizationContainer.FindNonTransparentBackgroundColor();
                // Alpha 128 of 255 half-dims the bars in the background color; the overlay spans
                // the full width, so everything right of its offset is dimmed.
                _playbackVisual.Brush = _compositor.CreateColorBrush(global::Windows.UI.Color.FromArgb(128, playbackBackgroundColor.R, playbackBackgroundColor.G, playbackBackgroundColor.B));
                _visualizationRoot.Children.InsertAtTop(_playbackVisual);
            }

            // Remaining time in milliseconds: a 10000 ms sound with 4000 ms played gives 6000, and
            // on a 300-pixel root the overlay slides from 120 to 300 over six seconds.
            var timespan = ViewModel.SoundDuration.TotalMilliseconds - ViewModel.ActivityDuration.TotalMilliseconds;
            // With 1 ms or less left, no animation starts and the overlay stays at its current
            // offset.
            if (timespan > 1)
            {
                // The start offset is the already played share of the sound, scaled to the width of the visual.
                var animation = _compositor.CreateScalarKeyFrameAnimation();
                animation.InsertKeyFrame(0, _visualizationRoot.Size.X * (float)ViewModel.ActivityDuration.TotalMilliseconds / (float)ViewModel.SoundDuration.TotalMilliseconds);
                animation.InsertKeyFrame(1, _visualizationRoot.Size.X, _compositor.CreateLinearEasingFunction());
                animation.Duration = TimeSpan.FromMilliseconds(timespan);

                _playbackVisual.StartAnimation("Offset.X", animation);
            }
        }

        /// <summary>
        /// Stopping the animation leaves the overlay at the offset it had reached, so resuming
        /// recomputes the start from ActivityDuration.
        /// </summary>
        private void PausePlaybackAnimation() => _playbackVisual?.StopAnimation("Offset.X");

        private void StopPlaybackAnimation()
        {
            if (_playbackVisual != null)
            {
                // The overlay is detached from the root before disposal; the next Playing state
                // builds a new one.
                _playbackVisual.Parent?.Children.Remove(_playbackVisual);
                _playbackVisual.Dispose();
                _playbackVisual = null;
            }
        }
    }
}
