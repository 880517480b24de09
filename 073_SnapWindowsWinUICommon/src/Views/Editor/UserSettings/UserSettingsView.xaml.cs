/*
 * Settings page view that mirrors speech rate, pitch, preview state and the active sub editor from
 * a UserSettingsViewModel, and sends user input back to it. A static one-way binding description
 * copies view model values into the view's properties, whose setters update the sliders and swap
 * the preview button icons. Slider drags write straight back to the view model. Picking a list
 * entry opens a sub editor or toggles an account login, then clears the selection.
 * InitializeBindings rebuilds the binding context, and Dispose unhooks every handler and releases
 * that context.
 */
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Snap.Core.Common;
using Snap.Core.Services;
using Snap.Core.ViewModels.Editor.UserSettings;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings;

public sealed partial class UserSettingsView : ParentEditorPage
{
    /// <summary>
    /// Each entry pairs a view property with the view model property it follows; data flows only
    /// from the view model to the view.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<UserSettingsView, UserSettingsViewModel>
        BindingDescription = new()
        {
            { v => v.SpeechVoiceRate, vm => vm.SpeakingVoiceRate },
            { v => v.RatePreviewState, vm => vm.RatePreviewState },
            { v => v.SpeechVoicePitch, vm => vm.SpeakingVoicePitch },
            { v => v.PitchPreviewState, vm => vm.PitchPreviewState },
            { v => v.SubEditorViewModel, vm => vm.SubEditorViewModel },
        };

    /// <summary>
    /// Each button gets its own icon instances because a WinUI element can have only one parent at
    /// a time.
    /// </summary>
    private readonly SymbolIcon _pitchPreviewIcon;
    private readonly SymbolIcon _pitchStopIcon;
    private readonly SymbolIcon _ratePreviewIcon;
    private readonly SymbolIcon _rateStopIcon;
    private SimpleOneWayBindingContext<UserSettingsView, UserSettingsViewModel>? _bindingContext;
    private VoicePreviewState _pitchPreviewState;
    private VoicePreviewState _ratePreviewState;
    private float _speechVoicePitch;
    private float _speechVoiceRate;

    public UserSettingsView()
    {
        InitializeComponent();
        ListView.SelectionChanged += ListViewSelectionChanged;
        RateSlider.ValueChanged += RateSliderValueChanged;
        PitchSlider.ValueChanged += PitchSliderValueChanged;

        _ratePreviewIcon = new SymbolIcon(Symbol.Volume);
        _rateStopIcon = new SymbolIcon(Symbol.Stop);

        _pitchPreviewIcon = new SymbolIcon(Symbol.Volume);
        _pitchStopIcon = new SymbolIcon(Symbol.Stop);
    }

    /// <summary>
    /// Throws an InvalidCastException if DataContext holds a different type, and yields null when
    /// DataContext is null.
    /// </summary>
    public UserSettingsViewModel ViewModel => (UserSettingsViewModel)DataContext;

    public float SpeechVoiceRate
    {
        get => _speechVoiceRate;
        set
        {
            _speechVoiceRate = value;
            // Setting Value raises ValueChanged when the value differs, which writes the same
            // number back to ViewModel.SpeakingVoiceRate.
            RateSlider.Value = _speechVoiceRate;
            RateSlider.IntermediateValue = _speechVoiceRate;
        }
    }

    public float SpeechVoicePitch
    {
        get => _speechVoicePitch;
        set
        {
            _speechVoicePitch = value;
            PitchSlider.Value = _speechVoicePitch;
            PitchSlider.IntermediateValue = _speechVoicePitch;
        }
    }

    public VoicePreviewState RatePreviewState
    {
        get => _ratePreviewState;
        set
        {
            _ratePreviewState = value;
            // Shows the stop icon only while playing; every other state shows the preview icon.
            RatePreviewButton.Content = value == VoicePreviewState.Playing ? _rateStopIcon : _ratePreviewIcon;
        }
    }

    public VoicePreviewState PitchPreviewState
    {
        get => _pitchPreviewState;
        set
        {
            _pitchPreviewState = value;
            PitchPreviewButton.Content = value == VoicePreviewState.Playing ? _pitchStopIcon : _pitchPreviewIcon;
        }
    }

    protected override void InitializeBindings()
    {
        // Disposing the previous context first keeps a repeated call from leaving two contexts
        // pushing into this view.
        _bindingContext?.Dispose();
        _bindingContext = null;

        // With updateImmediately set, current view model values are pushed into the view as soon
        // as the context is created.
        _bindingContext = new SimpleOneWayBindingContext<UserSettingsView, UserSettingsViewModel>(this, ViewModel,
            BindingDescription, updateImmediately: true);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            ListView.SelectionChanged -= ListViewSelectionChanged;
            RateSlider.ValueChanged -= RateSliderValueChanged;
            PitchSlider.ValueChanged -= PitchSliderValueChanged;

            _bindingContext?.Dispose();
            _bindingContext = null;
        }

        base.Dispose(disposing);
    }

    private void ListViewSelectionChanged(object sender,
        SelectionChangedEventArgs e)
    {
        // Ignores deselection events and items that are not ListViewItem.
        if (e.AddedItems?.FirstOrDefault() is not ListViewItem listViewItem)
        {
            return;
        }

        if (listViewItem.Tag is not null)
        {
            // Tag is expected to hold a UserSettingsSubEditorType; the cast throws if it holds
            // another type.
            ViewModel.ShowSubEditor((UserSettingsSubEditorType)listViewItem.Tag);
        }

        if (listViewItem == QuadaDorLoggedInStatus)
        {
            ViewModel.QuadaDorToggleLoginCommand.Execute();
        }

        if (listViewItem == GoogleLoggedInStatus)
        {
            ViewModel.GoogleAccountToggleLoginCommand.Execute();
        }

        //Set selection reset
        listViewItem.IsSelected = false;
    }

    /// <summary>
    /// Narrowing the slider's double to float can drop precision.
    /// </summary>
    private void RateSliderValueChanged(object sender, RangeBaseValueChangedEventArgs e)
    {
        ViewModel.SpeakingVoiceRate = (float)e.NewValue;
    }

    private void PitchSliderValueChanged(object sender, RangeBaseValueChangedEventArgs e)
    {
        ViewModel.SpeakingVoicePitch = (float)e.NewValue;
    }
}
