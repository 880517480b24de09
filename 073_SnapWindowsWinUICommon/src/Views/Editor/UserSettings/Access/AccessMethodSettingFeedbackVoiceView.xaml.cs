/*
 * Shows an access method's feedback voice settings: view-model values are pushed into sliders,
 * preview buttons and list-item visibility, and slider moves and list taps are sent back to the
 * view model. A static description pairs each view property with the view-model property it
 * mirrors, and InitializeBindings builds a binding context from it. Each property setter then
 * updates its own controls. Slider ValueChanged handlers write new values to the view model, and
 * Dispose detaches the handlers that the constructor attached.
 */
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Markup;
using Snap.Core.Common;
using Snap.Core.Services;
using Snap.Core.ViewModels.Editor.UserSettings.Access;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access;

public sealed partial class AccessMethodSettingFeedbackVoiceView
{
    /// <summary>
    /// Each pair names a view property and the view-model property it is fed from, and the setters
    /// below are the targets.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<AccessMethodSettingFeedbackVoiceView,
            AccessMethodSettingFeedbackVoiceViewModel>
        BindingDescription = new()
        {
            { v => v.UseFeedbackVoice, vm => vm.UseFeedbackVoice },
            { v => v.FeedbackVoiceRate, vm => vm.FeedbackVoiceRate },
            { v => v.FeedbackVoicePitch, vm => vm.FeedbackVoicePitch },
            { v => v.FeedbackVolumeValue, vm => vm.FeedbackVolumeValue },
            { v => v.RatePreviewState, vm => vm.RatePreviewState },
            { v => v.PitchPreviewState, vm => vm.PitchPreviewState },
            { v => v.VolumePreviewState, vm => vm.VolumePreviewState },
            { v => v.SubEditorViewModel, vm => vm.SubEditorViewModel }
        };

    /// <summary>
    /// Each button gets its own icon instances because a XAML element can have only one parent.
    /// Building them once lets the preview setters swap Content between existing elements.
    /// </summary>
    private readonly Microsoft.UI.Xaml.Controls.SymbolIcon _pitchPreviewIcon;
    private readonly Microsoft.UI.Xaml.Controls.SymbolIcon _pitchStopIcon;
    private readonly Microsoft.UI.Xaml.Controls.SymbolIcon _ratePreviewIcon;
    private readonly Microsoft.UI.Xaml.Controls.SymbolIcon _rateStopIcon;
    private readonly Microsoft.UI.Xaml.Controls.SymbolIcon _volumePreviewIcon;
    private readonly Microsoft.UI.Xaml.Controls.SymbolIcon _volumeStopIcon;
    private SimpleOneWayBindingContext<AccessMethodSettingFeedbackVoiceView,
        AccessMethodSettingFeedbackVoiceViewModel> _bindingContext;
    /// <summary>
    /// Backing fields hold the last value pushed in, which the getters return.
    /// </summary>
    private float _feedbackVoicePitch;

    private float _feedbackVoiceRate;
    private int _feedbackVolumeValue;
    private VoicePreviewState _pitchPreviewState;
    private VoicePreviewState _ratePreviewState;
    private bool _useFeedbackVoice;

    private VoicePreviewState _volumePreviewState;

    public AccessMethodSettingFeedbackVoiceView()
    {
        // Must run first so the named controls exist before handlers are attached to them.
        InitializeComponent();
        ListView.SelectionChanged += ListViewSelectionChanged;
        RateSlider.ValueChanged += RateSliderValueChanged;
        PitchSlider.ValueChanged += PitchSliderValueChanged;
        VolumeSlider.ValueChanged += VolumeSliderValueChanged;
        _ratePreviewIcon = new SymbolIcon(Symbol.Volume);
        _pitchPreviewIcon = new SymbolIcon(Symbol.Volume);
        _volumePreviewIcon = new SymbolIcon(Symbol.Volume);

        _rateStopIcon = new SymbolIcon(Symbol.Pause);
        _pitchStopIcon = new SymbolIcon(Symbol.Pause);
        _volumeStopIcon = new SymbolIcon(Symbol.Pause);
    }

    /// <summary>
    /// A hard cast, so a DataContext of another type throws InvalidCastException when this is read.
    /// </summary>
    public AccessMethodSettingFeedbackVoiceViewModel ViewModel =>
        (AccessMethodSettingFeedbackVoiceViewModel) DataContext;

    /// <summary>
    /// One flag shows or collapses all eight dependent list items together. A new item that depends
    /// on the voice setting needs a line here.
    /// </summary>
    public bool UseFeedbackVoice
    {
        get => _useFeedbackVoice;
        set
        {
            _useFeedbackVoice = value;
            FeedbackVoiceListItem.Visibility =
                _useFeedbackVoice ? Visibility.Visible : Visibility.Collapsed;
            FeedbackVoiceRateListItem.Visibility =
                _useFeedbackVoice ? Visibility.Visible : Visibility.Collapsed;
            FeedbackVoicePitchListItem.Visibility =
                _useFeedbackVoice ? Visibility.Visible : Visibility.Collapsed;
            MixFeedbackListItem.Visibility =
                _useFeedbackVoice ? Visibility.Visible : Visibility.Collapsed;
            PronunciationExceptionsListItem.Visibility =
                _useFeedbackVoice ? Visibility.Visible : Visibility.Collapsed;
            AudioFeedbackOutputDeviceListItem.Visibility =
                _useFeedbackVoice ? Visibility.Visible : Visibility.Collapsed;
            AudioFeedbackLanguageVoicesListItem.Visibility =
                _useFeedbackVoice ? Visibility.Visible : Visibility.Collapsed;
            FeedbackVolumeListItem.Visibility =
                _useFeedbackVoice ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    public float FeedbackVoiceRate
    {
        get => _feedbackVoiceRate;
        set
        {
            _feedbackVoiceRate = value;
            // Setting Value raises ValueChanged when it differs, so RateSliderValueChanged writes
            // the number back to the view model. RangeBase clamps to Minimum and Maximum, so a
            // slider capped at 2 that receives 3 would write 2 back.
            RateSlider.Value = _feedbackVoiceRate;
            // Kept equal to Value so the slider's drag-time value starts from the pushed value.
            RateSlider.IntermediateValue = _feedbackVoiceRate;
        }
    }

    public float FeedbackVoicePitch
    {
        get => _feedbackVoicePitch;
        set
        {
            _feedbackVoicePitch = value;
            PitchSlider.Value = _feedbackVoicePitch;
            PitchSlider.IntermediateValue = _feedbackVoicePitch;
        }
    }

    public int FeedbackVolumeValue
    {
        get => _feedbackVolumeValue;
        set
        {
            _feedbackVolumeValue = value;
            // The int widens to double here. VolumeSliderValueChanged casts back with (int), which
            // truncates, so 42.7 becomes 42.
            VolumeSlider.Value = _feedbackVolumeValue;
            VolumeSlider.IntermediateValue = _feedbackVolumeValue;
        }
    }

    public VoicePreviewState RatePreviewState
    {
        get => _ratePreviewState;
        set
        {
            _ratePreviewState = value;
            // Only Playing shows the pause icon; every other state shows the speaker icon.
            RatePreviewButton.Content = value == VoicePreviewState.Playing
                ? _rateStopIcon
                : _ratePreviewIcon;
        }
    }

    public VoicePreviewState PitchPreviewState
    {
        get => _pitchPreviewState;
        set
        {
            _pitchPreviewState = value;
            PitchPreviewButton.Content = value == VoicePreviewState.Playing
                ? _pitchStopIcon
                : _pitchPreviewIcon;
        }
    }

    public VoicePreviewState VolumePreviewState
    {
        get => _volumePreviewState;
        set
        {
            _volumePreviewState = value;
            VolumePreviewButton.Content = value == VoicePreviewState.Playing
                ? _volumeStopIcon
                : _volumePreviewIcon;
        }
    }

    protected override void InitializeBindings()
    {
        // The previous context is disposed before a new one is built, so a replaced view model
        // stops feeding this view.
        _bindingContext?.Dispose();
        _bindingContext = null;
        _bindingContext = new SimpleOneWayBindingContext<AccessMethodSettingFeedbackVoiceView,
            AccessMethodSettingFeedbackVoiceViewModel>(this, ViewModel, BindingDescription, true);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Mirrors the constructor's subscriptions one for one.
            ListView.SelectionChanged -= ListViewSelectionChanged;
            RateSlider.ValueChanged -= RateSliderValueChanged;
            PitchSlider.ValueChanged -= PitchSliderValueChanged;
            VolumeSlider.ValueChanged -= VolumeSliderValueChanged;
            _bindingContext?.Dispose();
            _bindingContext = null;
        }

        base.Dispose(disposing);
    }

    private void ListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // AddedItems may be null or empty. Only ListViewItem containers go on; plain data items
        // are ignored.
        if (e.AddedItems?.FirstOrDefault() is not ListViewItem selection)
        {
            return;
        }

        // Untagged items open nothing. Tag is unboxed to FeedbackVoiceSubEditorType, so tagged
        // items must carry that enum.
        if (selection.Tag != null)
        {
            ViewModel.ShowSubEditor(
                (Core.ViewModels.Editor.UserSettings.Access.FeedbackVoiceSubEditorType)selection
                    .Tag);
        }

        // Clearing the selection lets the same item be tapped again. The resulting
        // SelectionChanged has no added item, so the guard above returns.
        selection.IsSelected = false;
    }

    private void RateSliderValueChanged(object sender, RangeBaseValueChangedEventArgs e)
    {
        // The double from the slider narrows to float for the view model.
        ViewModel.FeedbackVoiceRate = (float)e.NewValue;
    }

    private void PitchSliderValueChanged(object sender, RangeBaseValueChangedEventArgs e)
    {
        ViewModel.FeedbackVoicePitch = (float)e.NewValue;
    }

    private void VolumeSliderValueChanged(object sender, RangeBaseValueChangedEventArgs e)
    {
        ViewModel.FeedbackVolumeValue = (int)e.NewValue;
    }
}
