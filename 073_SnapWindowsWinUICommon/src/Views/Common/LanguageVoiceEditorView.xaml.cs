/*
 * Shows the language voice settings editor. A shared one-way binding description copies the view
 * model's rate, pitch, preview states and sub editor into this view's properties, and their
 * setters update the sliders and the preview button icons. Slider changes go back the other way:
 * the value-changed handlers write the new value onto the view model. Tapping a list entry asks
 * the view model to open the sub editor stored in that entry's tag. InitializeBindings builds the
 * binding context from the current DataContext, and Dispose unhooks the list handler and releases
 * that context.
 */
using System.Linq;
using MvvmCross.Binding.BindingContext;
using Snap.Core.ViewModels.Common;
using Microsoft.UI;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.Graphics.Canvas.Text;
using Snap.Core.Common;
using Snap.Core.Services;
using Snap.Windows.Adapter.Contracts;
using Windows.Globalization.NumberFormatting;

namespace Snap.Windows.WinUI.Common.Views.Common;

// ReSharper disable once RedundantExtendsListEntry
public sealed partial class LanguageVoiceEditorView : ParentEditorPage
{
  /// <summary>
  /// Built once in the static constructor and shared by every instance; each instance wraps it in
  /// its own binding context.
  /// </summary>
  static Snap.Core.Common.SimpleOneWayBindingDescription<LanguageVoiceEditorView, LanguageVoiceEditorViewModel> BindingDescription;

  /// <summary>
  /// Each button gets its own icon instances because a XAML element can have only one parent, and
  /// the preview-state setters swap between them.
  /// </summary>
  readonly SymbolIcon _pitchPreviewIcon;
  readonly SymbolIcon _pitchStopIcon;
  readonly SymbolIcon _ratePreviewIcon;
  readonly SymbolIcon _rateStopIcon;

  SimpleOneWayBindingContext<LanguageVoiceEditorView, LanguageVoiceEditorViewModel> _bindingContext;
  VoicePreviewState _pitchPreviewState;
  VoicePreviewState _ratePreviewState;

  float _voicePitch;
  float _voiceRate;

  public LanguageVoiceEditorView()
  {
    InitializeComponent();

    ListView.SelectionChanged += ListViewSelectionChanged;

    _ratePreviewIcon = new SymbolIcon(Symbol.Volume);
    _rateStopIcon = new SymbolIcon(Symbol.Pause);
    _pitchPreviewIcon = new SymbolIcon(Symbol.Volume);
    _pitchStopIcon = new SymbolIcon(Symbol.Pause);
  }

  public LanguageVoiceEditorViewModel ViewModel => (LanguageVoiceEditorViewModel)DataContext;

  public float VoiceRate
  {
    get => _voiceRate;
    set
    {
      _voiceRate = value;
      // Sets IntermediateValue as well as Value so both agree with the bound rate.
      RateSlider.Value = _voiceRate;

      RateSlider.IntermediateValue = _voiceRate;
    }
  }

  public float VoicePitch
  {
    get => _voicePitch;
    set
    {
      _voicePitch = value;
      PitchSlider.Value = _voicePitch;

      PitchSlider.IntermediateValue = _voicePitch;
    }
  }

  public VoicePreviewState RatePreviewState
  {
    get => _ratePreviewState;
    set
    {
      _ratePreviewState = value;
      // While playing, the button shows the pause icon and acts as stop; any other state shows the
      // volume icon.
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
    // Disposing any earlier context first means repeated calls leave only one live binding, to the
    // current view model.
    _bindingContext?.Dispose();
    _bindingContext = null;

    _bindingContext = new SimpleOneWayBindingContext<LanguageVoiceEditorView, LanguageVoiceEditorViewModel>(this,
                                                                                                            ViewModel,
                                                                                                            BindingDescription,
                                                                                                            true);
  }

  protected override void Dispose(bool disposing)
  {
    if (disposing)
    {
      // Removes the handler added in the constructor.
      ListView.SelectionChanged -= ListViewSelectionChanged;
      _bindingContext?.Dispose();
      _bindingContext = null;
    }

    base.Dispose(disposing);
  }

  void ListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
  {
    // Returns early for events that add no ListViewItem, including the one raised by the deselect
    // at the end of this method.
    if (e.AddedItems?.FirstOrDefault() is not ListViewItem item)
    {
      return;
    }

    // If there is a sub editor type in the tag, then show it

    if (item.Tag != null)
    {
      // The tag must hold a LanguageVoiceEditorSubEditorType value; a non-null tag of any other
      // type throws on this cast.
      ViewModel.ShowSubEditor((LanguageVoiceEditorSubEditorType)item.Tag);
    }

    // Then deselect it
    item.IsSelected = false;
  }

  void RateSliderValueChanged(object sender, RangeBaseValueChangedEventArgs e)
  {
    // The slider reports a double and the view model stores a float, so the value is narrowed
    // here.
    ViewModel.VoiceRate = (float)e.NewValue;
  }

  void PitchSliderValueChanged(object sender, RangeBaseValueChangedEventArgs e)
  {
    ViewModel.VoicePitch = (float)e.NewValue;
  }

  static LanguageVoiceEditorView()
  {
    var bindingDescription = new SimpleOneWayBindingDescription<LanguageVoiceEditorView, LanguageVoiceEditorViewModel>();

    // Each pair maps a view model property onto the view property whose setter applies it to the
    // controls.
    bindingDescription.Add(v => v.VoiceRate, vm => vm.VoiceRate);
    bindingDescription.Add(v => v.VoicePitch, vm => vm.VoicePitch);

    bindingDescription.Add(v => v.RatePreviewState, vm => vm.RatePreviewState);
    bindingDescription.Add(v => v.PitchPreviewState, vm => vm.PitchPreviewState);

    bindingDescription.Add(v => v.SubEditorViewModel, vm => vm.SubEditorViewModel);




    BindingDescription = bindingDescription;
  }
}
