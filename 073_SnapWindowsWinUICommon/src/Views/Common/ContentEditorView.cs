/*
 * A WinUI control for editing content that hosts a symbol picker, a message editor and an audio
 * cue editor, each built as a child view from a view model. When the data context changes,
 * HandleNewDataContext binds a ContentEditorViewModel, and that binding pushes values into the
 * view-model properties below, whose setters tear down the old child view and build a new one. The
 * audio-cue collapse state and the active-content flyout are kept in step between the control, its
 * buttons and the view model. Dispose and UnconventionalDispose both detach every handler and pass
 * the chosen disposal mode down to each child view and the data-context handler.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Snap.Core.Common;
using Snap.Core.ViewModels.Common;
using Snap.Windows.WinUI.Common.Views.Editor.Button;
using Snap.Core.ViewModels;

namespace Snap.Windows.WinUI.Common.Views.Common;

public sealed partial class ContentEditorView : UserControl, IUnconventionalDisposable, IDisposable, IDataContextHandlerOwner, IFocusHandler
{
    /// <summary>
    /// Backs IsSpellCheckEnabled, which reads and writes it through GetValue and SetValue.
    /// </summary>
    public static readonly DependencyProperty IsSpellCheckEnabledProperty = DependencyPropertyHelper.CreateDependencyProperty<ImageAndTextBoxListViewItem>(
        nameof(IsSpellCheckEnabled)
    );
    
    /// <summary>
    /// Each entry pairs a property of this view with a property of the view model. It is static and
    /// shared by all instances, and applied per instance by the binding context created in
    /// HandleNewDataContext.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<ContentEditorView, ContentEditorViewModel> ViewModelBindingDescription =
        new()
        {
            { v => v.SymbolPickerViewModel, vm => vm.SymbolPickerViewModel },
            { v => v.MessageViewModel, vm => vm.MessageViewModel },
            { v => v.AudioCueViewModel, vm => vm.AudioCueViewModel },
            { v => v.AudioCueCollapsed, vm => vm.AudioCueCollapsed },
            { v => v.ShowActiveContentPicker, vm => vm.ShowActiveContentPicker },
        };

    private bool _audioCueCollapsed;

    private TextOrSoundView? _audioCueView;

    private TextOrSoundView? _messageView;
    private bool _showActiveContentPicker;

    private SymbolPickerView? _symbolPickerView;

    private SimpleOneWayBindingContext<ContentEditorView, ContentEditorViewModel>? _viewModelBinding;

    /// <summary>
    /// Handlers are attached after InitializeComponent because the named controls exist only from
    /// then on. Dispose detaches each of them, so any handler added here must be removed there too.
    /// </summary>
    public ContentEditorView(ContentEditorViewModel viewModel)
    {
        InitializeComponent();
        Loaded += OnLoaded;
        ExpandAudioCueButton.Click += ExpandAudioCueButton_OnClick;
        CollapseAudioCueButton.Click += CollapseAudioCueButton_OnClick;
        ActiveContentFlyoutContent.ItemClick += ActiveContentFlyout_OnItemClick;
        ActiveContentFlyout.Opened += ActiveContentFlyout_Opened;
        ActiveContentFlyout.Closed += ActiveContentFlyout_Closed;
        
        DataContextHandler = new(this, viewModel);
    }

    public ContentEditorViewModel ViewModel => (ContentEditorViewModel)DataContext;

    public SymbolPickerViewModel? SymbolPickerViewModel
    {
        get => _symbolPickerView?.ViewModel;
        // Any existing child is removed from its container and disposed in the mode the view model
        // reports before a new one is built. Assigning the same view model again still rebuilds
        // the view, and null only clears it.
        set
        {
            if (_symbolPickerView != null)
            {
                SymbolPickerGridContainer.Children.Remove(_symbolPickerView);
                _symbolPickerView?.MaybeUnconventionalDispose(ViewModel.UnconventionalDisposing);
                _symbolPickerView = null;
            }

            if (value == null)
            {
                return;
            }
            _symbolPickerView = new(value);
            SymbolPickerGridContainer.Children.Add(_symbolPickerView);
            _symbolPickerView.TabIndex = 1004;
        }
    }

    public TextOrSoundViewModel? MessageViewModel
    {
        get => _messageView?.ViewModel;
        set
        {
            if (_messageView != null)
            {
                MessageControlContainer.Children.Remove(_messageView);
                _messageView?.MaybeUnconventionalDispose(ViewModel.UnconventionalDisposing);
                _messageView = null;
            }
            
            if (value == null)
            {
                return;
            }
            _messageView = new(value);
            MessageControlContainer.Children.Add(_messageView);
        }
    }

    public TextOrSoundViewModel? AudioCueViewModel
    {
        get => _audioCueView?.ViewModel;
        set
        {
            if (_audioCueView != null)
            {
                AudioCueControlContainer.Children.Remove(_audioCueView);
                _audioCueView?.MaybeUnconventionalDispose(ViewModel.UnconventionalDisposing);
                _audioCueView = null;
            }
            
            if (value == null)
            {
                return;
            }
            _audioCueView = new(value);
            AudioCueControlContainer.Children.Add(_audioCueView);
        }
    }

    public bool AudioCueCollapsed
    {
        get => _audioCueCollapsed;
        set
        {
            // The click handlers set this property, so button presses reach the view model through
            // this write-back.
            _audioCueCollapsed = value;

            // Avoid sync loop when the VM is the one responsible for setting the value
            if (ViewModel.AudioCueCollapsed != _audioCueCollapsed)
            {
                ViewModel.AudioCueCollapsed = _audioCueCollapsed;
            }
        }
    }
    
    public bool IsSpellCheckEnabled
    {
        get => (bool)GetValue(IsSpellCheckEnabledProperty);
        set => SetValue(IsSpellCheckEnabledProperty, value);
    }  

    public bool ShowActiveContentPicker
    {
        get => _showActiveContentPicker;
        // The early return stops a repeated value from calling ShowAt or Hide again. The Opened
        // and Closed handlers update the field directly, so a flyout the user opens or dismisses
        // stays in step without re-entering this setter.
        set
        {
            if (_showActiveContentPicker == value)
            {
                return;
            }

            _showActiveContentPicker = value;

            if (_showActiveContentPicker)
            {
                ActiveContentFlyout.ShowAt(ActiveContentButton);
            }
            else
            {
                ActiveContentFlyout.Hide();
            }
        }
    }

    public DataContextHandler DataContextHandler { get; }

    public void HandleNewDataContext()
    {
        // The old binding is disposed first so that a previous view model can no longer push
        // values into this view. A null data context leaves the view unbound.
        _viewModelBinding?.Dispose();
        _viewModelBinding = null;

        if (ViewModel == null)
        {
            return;
        }

        _viewModelBinding = new(this, ViewModel, ViewModelBindingDescription, true);
    }
    
    public void HandleFocus(FocusState focusState)
    {
        // Focus goes to the label item, and nothing happens if that element is absent.
        LabelListItem?.SafeFocus(focusState);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    public void UnconventionalDispose()
    {
        Dispose(true, true);
    }

    private void Dispose(bool disposing, bool unconventionalDispose = false)
    {
        // Only the disposing path does work; the finalizer-style call with false returns at once.
        if (!disposing)
        {
            return;
        }
        
        Loaded -= OnLoaded;
        ExpandAudioCueButton.Click -= ExpandAudioCueButton_OnClick;
        CollapseAudioCueButton.Click -= CollapseAudioCueButton_OnClick;
        ActiveContentFlyoutContent.ItemClick -= ActiveContentFlyout_OnItemClick;
        ActiveContentFlyout.Opened -= ActiveContentFlyout_Opened;
        ActiveContentFlyout.Closed -= ActiveContentFlyout_Closed;

        // The binding is disposed before the child views so that no view-model change can rebuild
        // a child during teardown. Unlike the property setters, this path does not remove the
        // children from their containers.
        _viewModelBinding?.Dispose();
        _viewModelBinding = null;
        _symbolPickerView?.MaybeUnconventionalDispose(unconventionalDispose);
        _symbolPickerView = null;
        _messageView?.MaybeUnconventionalDispose(unconventionalDispose);
        _messageView = null;
        _audioCueView?.MaybeUnconventionalDispose(unconventionalDispose);
        _audioCueView = null;
        DataContextHandler?.MaybeUnconventionalDispose(unconventionalDispose);
    }

    private void ExpandAudioCueButton_OnClick(object sender, RoutedEventArgs e)
    {
        AudioCueCollapsed = false;
    }

    private void CollapseAudioCueButton_OnClick(object sender, RoutedEventArgs e)
    {
        AudioCueCollapsed = true;
    }

    private void ActiveContentFlyout_Closed(object? sender, object e)
    {
        // Only the field is written, bypassing the setter, so closing the flyout does not call
        // Hide again.
        _showActiveContentPicker = false;
    }

    private void ActiveContentFlyout_Opened(object? sender, object e)
    {
        _showActiveContentPicker = true;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        this.OnFocusHandlerLoaded(XamlRoot);
    }
    
    private void ActiveContentFlyout_OnItemClick(object sender, ItemClickEventArgs e)
    {
        // Clicks on items that are not ActiveContentTypeInfo are ignored. Otherwise the chosen
        // type goes to the view model, and hiding the flyout raises Closed, which clears the
        // picker flag.
        if (e.ClickedItem is not ActiveContentTypeInfo info)
        {
            return;
        }
        
        ViewModel.ActiveContentType = info.Type;
        ActiveContentFlyout.Hide();
    }
}
