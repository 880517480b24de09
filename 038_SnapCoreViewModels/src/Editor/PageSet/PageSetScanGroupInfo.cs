/*
 * Edits one scan group of a page set. Values from the EntityModel.PageSetScanGroup flow one way
 * into this view model's properties through a binding context. User changes flow back only as edit
 * operations added to the editor's EditingContext, which executes and persists them. The
 * binding-fed setters store the value and raise notices for dependent labels, while Mode,
 * ActualTextValue, Sound and StayInside compare against the entity first and add an operation only
 * when it differs. A TextOrSoundViewModel, given this object as its delegate, edits the audio cue,
 * and Dispose releases both the binding and that child view model.
 */
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Converters;
using System;
using MvvmCross.Commands;

namespace Snap.Core.ViewModels.Editor.PageSet;

public class PageSetScanGroupInfo : SnapViewModelBase, IContentEditorVMAudioHelperDelegate, IDisposable, ILocalizable
{
    /// <summary>
    /// Shared by every instance; it is built once in the static constructor and pairs each
    /// view-model property with the entity property it mirrors.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<PageSetScanGroupInfo, EntityModel.PageSetScanGroup> PageSetScanGroupBindingDescription;
    private readonly IBritezaImage _collapseImage;
    private readonly IPageSetEditor _editor;
    private readonly IBritezaImage _expandImage;
    private readonly IPageSet _pageSet;
    private TextOrSoundMode _mode;
    private SimpleOneWayBindingContext<PageSetScanGroupInfo, EntityModel.PageSetScanGroup> _pageSetScanGroupBinding;
    private PageSetScanGroupTypeValueConverter _pageSetScanGroupTypeValueConverter;
    private UseRecordingNullableBoolToTextOrSoundModeConverter _recordingStateConverter;
    private bool _stayInGroup;
    private bool? _useAudioCueRecording;
    private string _stayInGroupLabel;
    private TextOrSoundViewModel _audioCueViewModel;
    private PageSetScanGroupType _pageSetScanGroupType;
    private int _scanOrder;
    private string _audioCue;
    private IBritezaSound _audioCueRecording;
    private bool _expanded = true;

    /// <summary>
    /// Registers six property pairs, which the binding context created in each constructor uses to
    /// reach the matching setters below.
    /// </summary>
    static PageSetScanGroupInfo()
    {
        var description = new SimpleOneWayBindingDescription<PageSetScanGroupInfo, EntityModel.PageSetScanGroup>();
        description.Add(vm => vm.PageSetScanGroupType, m => m.PageSetScanGroupType);
        description.Add(vm => vm.ScanOrder, m => m.ScanOrder);
        description.Add(vm => vm.StayInside, m => m.StayInside);
        description.Add(vm => vm.AudioCue, m => m.AudioCue);
        description.Add(vm => vm.UseAudioCueRecording, m => m.UseAudioCueRecording);
        description.Add(vm => vm.AudioCueRecording, m => m.AudioCueRecording);
        PageSetScanGroupBindingDescription = description;
    }

        public PageSetScanGroupInfo(
           IPageSetEditor editor,
           EntityModel.PageSetScanGroup pageSetScanGroup)
    {
        _editor = editor;
        _pageSet = _editor.PageSet;
        PageSetScanGroup = pageSetScanGroup;
        IResourceService resource_service = CoreIoc.Provider.Resolve<IResourceService>();
        TextImage = resource_service.GetImage("audio_cue_mist.emf");
        // The arrow images swap with layout direction: left-to-right uses the left-pointing pair
        // to expand and the right-pointing pair to collapse, and right-to-left reverses both.
        _expandImage = SnapLayoutHelper.UserInterfaceLayoutDirection == UserInterfaceLayoutDirection.RightToLeft ? resource_service.GetImage("double_arrows_right.emf") : resource_service.GetImage("double_arrows_left.emf");
        _collapseImage = SnapLayoutHelper.UserInterfaceLayoutDirection == UserInterfaceLayoutDirection.RightToLeft ? resource_service.GetImage("double_arrows_left.emf") : resource_service.GetImage("double_arrows_right.emf");
        ExpandCollapseAudioCueCommand = new MvxCommand(() => AudioCueExpanded = !AudioCueExpanded, null);
        // PageSetScanGroup must already be assigned here because the binding context is built from
        // it; the audio cue view model is created afterwards, with this object as its delegate.
        _pageSetScanGroupBinding = new SimpleOneWayBindingContext<PageSetScanGroupInfo, EntityModel.PageSetScanGroup>(this, PageSetScanGroup, PageSetScanGroupBindingDescription, true);
        AudioCueViewModel = new TextOrSoundViewModel(this, true);
    }

    private UseRecordingNullableBoolToTextOrSoundModeConverter RecordingStateConverter => _recordingStateConverter ??= new UseRecordingNullableBoolToTextOrSoundModeConverter();

    private PageSetScanGroupTypeValueConverter PageSetScanGroupTypeValueConverter => _pageSetScanGroupTypeValueConverter ??= new PageSetScanGroupTypeValueConverter();

    public IBritezaImage TextImage { get; }

    public string TextTitle => null;

    public string FallbackTextValue => GetPageSetScanGroupTypeString();

    /// <summary>
    /// Returns a function rather than a value, so the user service and the current user's settings
    /// are resolved each time the id is requested, not once at construction.
    /// </summary>
    public Func<string> GetAudioPlaybackDeviceId
    {
        get
        {
            return () => CoreIoc.Provider.Resolve<IUserService>().CurrentUser.Settings.GetAudioFeedbackDeviceId();
        }
    }

    public bool AllowText => true;

    public TextOrSoundMode Mode
    {
        get => _mode;
        set
        {
            if (_mode == value)
                return;
            _mode = value;
            RaisePropertyChanged(() => Mode);
            // A mode set from UseAudioCueRecording converts back to the value the entity already
            // holds, so this comparison stops it from recording an edit; only a mode chosen by the
            // user differs and becomes an operation.
            bool? nullable1 = RecordingStateConverter.ConvertBack(_mode);
            bool? nullable2 = PageSetScanGroup.UseAudioCueRecording;
            if (Nullable.Equals(nullable2, nullable1))
                return;
            IEditOperation operation = _pageSet.FactoryUpdatePageSetScanGroupUseAudioCueRecordingOperation(PageSetScanGroup, nullable1, Strings.PageSetUpdatePageSetScanGroupAudioCueTextOperationDescription);
            _editor.EditingContext.AddOperation(operation, _pageSet, executeAndPersist: true);
        }
    }

    public string ActualTextValue
    {
        get => AudioCue;
        set
        {
            // An operation is added only when the text differs from the entity's AudioCue;
            // AudioCue itself is not set here, and the change notice below is raised on every
            // assignment.
            if (PageSetScanGroup.AudioCue != value)
            {
                IEditOperation operation = _pageSet.FactoryUpdatePageSetScanGroupAudioCueTextOperation(PageSetScanGroup, value, Strings.PageSetUpdatePageSetScanGroupAudioCueTextOperationDescription);
                _editor.EditingContext.AddOperation(operation, _pageSet, executeAndPersist: true);
            }
            RaisePropertyChanged(() => ActualTextValue);
        }
    }

    public IBritezaSound Sound
    {
        get => AudioCueRecording;
        set
        {
            if (Equals(Sound, value))
                return;
            // Two null recordings count as equal, otherwise the entity recording's Equals decides,
            // so an operation is added only when the entity would actually change.
            if (!(PageSetScanGroup.AudioCueRecording == null && value == null || PageSetScanGroup.AudioCueRecording != null && PageSetScanGroup.AudioCueRecording.Equals(value)))
            {
                IEditOperation operation = _pageSet.FactoryUpdatePageSetScanGroupAudioCueRecordingOperation(PageSetScanGroup, value, Strings.PageSetUpdatePageSetScanGroupAudioCueRecordingOperationDescription);
                _editor.EditingContext.AddOperation(operation, _pageSet, executeAndPersist: true);
            }
            RaisePropertyChanged(() => Sound);
        }
    }

    public EntityModel.PageSetScanGroup PageSetScanGroup { get; }

    /// <summary>
    /// Message bar groups show no audio cue; the PageSetScanGroupType setter raises this notice so
    /// the view can update.
    /// </summary>
    public bool ShowAudioCue => PageSetScanGroupType != PageSetScanGroupType.MessageBar;

    public bool AudioCueExpanded
    {
        get => _expanded;
        set
        {
            if (_expanded == value)
                return;
            _expanded = value;
            RaisePropertyChanged(() => ExpandCollapseAudioCueImage);
            RaisePropertyChanged(() => AudioCueExpanded);
        }
    }

    /// <summary>
    /// Starts as the collapse image because _expanded defaults to true.
    /// </summary>
    public IBritezaImage ExpandCollapseAudioCueImage => AudioCueExpanded ? _collapseImage : _expandImage;

    public IMvxCommand ExpandCollapseAudioCueCommand { get; }

    public string StayInGroupLabel
    {
        get => _stayInGroupLabel;
        private set
        {
            if (string.Equals(_stayInGroupLabel, value, StringComparison.Ordinal))
                return;
            _stayInGroupLabel = value;
            RaisePropertyChanged(() => StayInGroupLabel);
        }
    }

    public TextOrSoundViewModel AudioCueViewModel
    {
        get => _audioCueViewModel;
        private set
        {
            if (Equals(_audioCueViewModel, value))
                return;
            _audioCueViewModel = value;
            RaisePropertyChanged(() => AudioCueViewModel);
        }
    }

    public PageSetScanGroupType PageSetScanGroupType
    {
        get => _pageSetScanGroupType;
        set
        {
            if (_pageSetScanGroupType == value)
                return;
            _pageSetScanGroupType = value;
            RaisePropertyChanged(() => ShowAudioCue);
            RaisePropertyChanged(() => OrderAndTypeLabel);
            RaisePropertyChanged(() => FallbackTextValue);
            RaisePropertyChanged(() => PageSetScanGroupType);
        }
    }

    public int ScanOrder
    {
        get => _scanOrder;
        set
        {
            if (_scanOrder == value)
                return;
            _scanOrder = value;
            RaisePropertyChanged(() => OrderAndTypeLabel);
            RaisePropertyChanged(() => ScanOrder);
        }
    }

    /// <summary>
    /// For example, ScanOrder 3 gives "3. " followed by the group type's name in the page set's
    /// language.
    /// </summary>
    public string OrderAndTypeLabel => $"{ScanOrder}. " + GetPageSetScanGroupTypeString();

    public bool StayInside
    {
        get => _stayInGroup;
        set
        {
            if (_stayInGroup == value)
                return;
            _stayInGroup = value;
            RaisePropertyChanged(() => StayInside);
            // A value arriving from the binding already matches the entity, so no edit is added.
            // Otherwise the two bools differ, so !PageSetScanGroup.StayInside equals value and the
            // operation records the requested state.
            if (PageSetScanGroup.StayInside == value)
                return;
            IEditOperation operation = _pageSet.FactoryUpdatePageSetScanGroupStayInsideOperation(PageSetScanGroup, !PageSetScanGroup.StayInside, Strings.PageSetUpdatePageSetScanGroupStayInsideOperationDescription);
            _editor.EditingContext.AddOperation(operation, _pageSet, executeAndPersist: true);
        }
    }

    public string AudioCue
    {
        get => _audioCue;
        set
        {
            if (string.Equals(_audioCue, value, StringComparison.Ordinal))
                return;
            _audioCue = value;
            RaisePropertyChanged(() => ActualTextValue);
            RaisePropertyChanged(() => AudioCue);
        }
    }

    public bool? UseAudioCueRecording
    {
        get => _useAudioCueRecording;
        set
        {
            if (Nullable.Equals(_useAudioCueRecording, value))
                return;
            _useAudioCueRecording = value;
            RaisePropertyChanged(() => UseAudioCueRecording);
            // Keeps the text-or-sound mode in step with the entity; the Mode setter's own
            // comparison against the entity keeps this from becoming an edit.
            Mode = (TextOrSoundMode)RecordingStateConverter.Convert(value, null, null, null);
        }
    }

    public IBritezaSound AudioCueRecording
    {
        get => _audioCueRecording;
        set
        {
            if (Equals(_audioCueRecording, value))
                return;
            _audioCueRecording = value;
            // Sound returns AudioCueRecording, so both notices are raised together.
            RaisePropertyChanged(() => Sound);
            RaisePropertyChanged(() => AudioCueRecording);
        }
    }

    public void Dispose()
    {
        UnconventionalDispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// StayInGroupLabel stays null until this is called; the constructor does not call it.
    /// </summary>
    public void Localize() => StayInGroupLabel = Strings.StayInScanGroup;

    /// <summary>
    /// Only the disposing path does work. Releasing the binding first stops entity changes from
    /// reaching the setters before the child view model is disposed, and the null checks make a
    /// second Dispose a no-op.
    /// </summary>
    private void UnconventionalDispose(bool disposing)
    {
        if (!disposing)
            return;
        _pageSetScanGroupBinding?.Dispose();
        _pageSetScanGroupBinding = null;
        AudioCueViewModel?.UnconventionalDispose();
        AudioCueViewModel = null;
    }

    /// <summary>
    /// Formats the group type as its name in the page set's language culture; both
    /// FallbackTextValue and OrderAndTypeLabel use it.
    /// </summary>
    private string GetPageSetScanGroupTypeString() => (string)PageSetScanGroupTypeValueConverter.Convert(PageSetScanGroupType, null, ValueConverterOption.Name, _pageSet.LanguageModel.CultureInfo);
}
