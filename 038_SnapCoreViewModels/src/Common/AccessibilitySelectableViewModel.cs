/*
 * Holds the state of one item that accessibility scanning can highlight, announce and select, and
 * reports changes to bindings through PropertyChanged. A selection goes from AccessibilitySelect
 * through CanPerformAccessibilitySelect to PerformAccessibilitySelect. That step may set
 * Highlighted and raise DoAccessSelectionSharpen, then runs SingleTappedCommand, sometimes after a
 * short delay. The SingleTappedCommand setter hooks the command's CommandWillExecute event, so a
 * selection feedback sound can play just before the command runs. Highlight styling, sharpening
 * and the access method are all read from the user behind PageSet, so without a PageSet these fall
 * back to fixed defaults.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using MvvmCross.ViewModels;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.ProductManagement.Snap;
using Snap.Core.Services;
using Briteza.Access;
using Briteza.LanguageModel.Core;

namespace Snap.Core.ViewModels.Common;

public class AccessibilitySelectableViewModel : IAccessibilitySelectable, IAccessibilityItem, INotifyPropertyChanged
{
    /// <summary>
    /// Lazy postpones resolving the cue service until a cue or selection sound first plays, so
    /// constructing an item does not touch the container.
    /// </summary>
    protected readonly Lazy<IAccessibilityCueService> AccessibilityCueService;

    private string _audioCue;

    private BritezaCommand _singleTappedCommand;

    /// <summary>
    ///     The default action should be to play the selection sound effect, but individual views may change this.
    /// </summary>
    public virtual bool PlaySelectionFeedbackSound { get; set; } = true;

    public AccessibilitySelectableViewModel()
    {
        AccessibilityCueService =
            new(() => CoreIoc.Provider.Resolve<IAccessibilityCueService>());
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected void RaisePropertyChanged<T>(Expression<Func<T>> property)
    {
        // Takes the member name from a lambda such as () => Label. If the body is not a member
        // access, the event is raised with a null name.
        var propertyName = (property.Body as MemberExpression)?.Member.Name;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Without an argument, raises for the calling property.
    /// </summary>
    protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #region IAccessibilitySelectable Implementation

    public BritezaCommand SingleTappedCommand
    {
        get { return _singleTappedCommand; }
        set
        {
            // Reassigning the same command returns here, so its handler is never subscribed twice.
            if (Equals(_singleTappedCommand, value))
                return;

            // Unhooks the old command so it no longer triggers this item's feedback sound.
            if (_singleTappedCommand != null)
                _singleTappedCommand.CommandWillExecute -= SingleTappedCommandWillExecute;

            _singleTappedCommand = value;
            // AccessibilityState depends on the command, so it is announced as changed along with
            // it.
            RaisePropertyChanged(() => AccessibilityState);
            RaisePropertyChanged(() => SingleTappedCommand);
            if (_singleTappedCommand != null)
                _singleTappedCommand.CommandWillExecute += SingleTappedCommandWillExecute;
        }
    }

    private bool _highlighted;

    public bool Highlighted
    {
        get { return _highlighted; }
        private set
        {
            if (_highlighted == value)
                return;
            _highlighted = value;
            RaisePropertyChanged(() => Highlighted);
        }
    }

    private SnapHighlightInfo _accessHighlightInfo;

    [PropertyChanged.DoNotCheckEquality]
    public SnapHighlightInfo AccessHighlightInfo
    {
        get { return _accessHighlightInfo; }
        private set
        {
            // Don't do the equality check here since two items with equal properties are 99.99% the same item.
            _accessHighlightInfo = value;
            RaisePropertyChanged(() => AccessHighlightInfo);
        }
    }

    public bool DisableAccessibility { get; set; }

    public virtual bool WillChangeScreen { get; set; }

    public virtual string AudioCue
    {
        get
        {
            // The cue is chosen in order of priority. A non-blank AudioCueKey is localized in the
            // AudioCueLanguage culture, falling back to Strings.Culture if that gives null.
            // Otherwise a non-blank set value is used, otherwise Label. A value stored through the
            // setter is therefore hidden while AudioCueKey is non-blank.
            if (!string.IsNullOrWhiteSpace(AudioCueKey))
            {
                return Localizer.Instance.Localize(AudioCueKey, GetAudioCueCultureInfo(AudioCueLanguage)) ??
                       Localizer.Instance.Localize(AudioCueKey, Strings.Culture);
            }

            if (!string.IsNullOrWhiteSpace(_audioCue))
            {
                return _audioCue;
            }

            return Label;
        }
        set
        {
            if (string.Equals(_audioCue, value, StringComparison.Ordinal))
                return;
            _audioCue = value;
            RaisePropertyChanged(() => AudioCue);
        }
    }

    public string AudioCueKey { get; set; }

    private string _label;

    public virtual string Label
    {
        get { return _label; }
        set
        {
            if (string.Equals(_label, value, StringComparison.Ordinal))
                return;
            _label = value;
            // Label is the last fallback of AudioCue, so AudioCue is announced as changed too.
            RaisePropertyChanged(() => AudioCue);
            RaisePropertyChanged(() => Label);
        }
    }

    private string _message;

    public string Message
    {
        get { return _message; }
        set
        {
            if (string.Equals(_message, value, StringComparison.Ordinal))
                return;
            _message = value;
            RaisePropertyChanged(() => Message);
        }
    }

    private IBritezaImage _image;

    public IBritezaImage Image
    {
        get { return _image; }
        set
        {
            if (Equals(_image, value))
                return;
            _image = value;
            RaisePropertyChanged(() => Image);
        }
    }

    public virtual string AudioCueLanguage { get; set; }

    private IBritezaSound _audioCueRecording;

    public virtual IBritezaSound AudioCueRecording
    {
        get { return _audioCueRecording; }
        set
        {
            if (Equals(_audioCueRecording, value))
                return;
            _audioCueRecording = value;
            RaisePropertyChanged(() => AudioCueRecording);
        }
    }

    private IPageSet _pageSet;

    public virtual IPageSet PageSet
    {
        get { return _pageSet; }
        set
        {
            if (Equals(_pageSet, value))
                return;
            _pageSet = value;
            // PageSet supplies the access method and so feeds AccessibilityState; both are
            // announced before PageSet itself.
            RaisePropertyChanged(() => CurrentAccessMethod);
            RaisePropertyChanged(() => AccessibilityState);
            RaisePropertyChanged(() => PageSet);
        }
    }

    /// <summary>
    /// With no page set or user, the enum's zero value is what CanExecute and Execute receive.
    /// </summary>
    private AccessMethodType CurrentAccessMethod => PageSet?.User?.AccessMethodType ?? 0;

    private BritezaAccessRect _accessibilityBounds;

    public BritezaAccessRect AccessibilityBounds
    {
        get { return _accessibilityBounds; }
        set
        {
            if (EqualityComparer<BritezaAccessRect>.Default.Equals(_accessibilityBounds, value))
                return;
            _accessibilityBounds = value;
            RaisePropertyChanged(() => AccessibilityBounds);
        }
    }

    public bool CaregiverAccessible { get; set; }

    public virtual bool PauseAccessible => false;

    public virtual AccessibilityState AccessibilityState
    {
        get
        {
            // Caregiver access or disabling wins over any command.
            if (CaregiverAccessible || DisableAccessibility)
                return AccessibilityState.Inactive;
            // The state check passes the access method to CanExecute, whereas
            // CanPerformAccessibilitySelect calls CanExecute without a parameter.
            return SingleTappedCommand != null && SingleTappedCommand.CanExecute(CurrentAccessMethod)
                ? AccessibilityState.Active
                : AccessibilityState.Inactive;
        }
    }

    public event AccessSelectionSharpenEventHandler DoAccessSelectionSharpen;

    /// <summary>
    /// Subclasses can change the guard or the action separately by overriding the two virtual
    /// methods.
    /// </summary>
    public void AccessibilitySelect(bool animateSelection, Action postSelectionAction = null)
    {
        if (!CanPerformAccessibilitySelect())
            return;
        PerformAccessibilitySelect(animateSelection, postSelectionAction);
    }

    public virtual void AccessibilityHighlight(HighlightInfo highlightInfo)
    {
        // With no PageSet the highlight uses a null color, an outline, medium thickness, no
        // sharpening and no zoom.
        BritezaColor colorToUse = PageSet?.User.Settings.GetAdjustedHighlightColor(highlightInfo.State);
        var methodToUse = PageSet?.User.Settings.GetHighlightType() ?? AccessMethodHighlightType.Outline;
        var thickness = PageSet?.User.Settings.GetHighlightThickness() ?? AccessMethodHighlightThickness.Medium;

        // Get the sharpen type to use, which may be dependent on the access method
        var sharpenToUse = AccessMethodSharpen.Disabled;
        // Sharpening applies only to the Primary state with a timing value; otherwise it stays
        // Disabled.
        if (PageSet != null && highlightInfo.State == HighlightState.Primary && highlightInfo.Timing.HasValue)
        {
            sharpenToUse =
                PageSet.User.Settings.GetAccessMethodSharpen(highlightInfo.Timing.Value);
        }

        // A new instance is built on every call, and the setter raises its notification without an
        // equality check.
        AccessHighlightInfo = new SnapHighlightInfo(highlightInfo, methodToUse, colorToUse, thickness, sharpenToUse,
            PageSet?.User.Settings.GetAccessMethodZoom() ?? false);
    }

    public void PlayAccessibilityCue(AccessibilityCueOptions options, System.Action finished)
    {
        // WillChangeScreen is passed as a lambda, so the service reads its value when it needs it
        // rather than at call time.
        AccessibilityCueService.Value.PlayAccessibilityCue(options, () => WillChangeScreen, AudioCue, AudioCueRecording,
            AudioCueLanguage, finished);
    }

    #endregion

    private static CultureInfo GetAudioCueCultureInfo(string audioCueLanguage)
    {
        // A null language and a language that cannot be turned into a culture both fall back to
        // Strings.Culture.
        return audioCueLanguage == null
            ? Strings.Culture
            : LanguageUtilities.TryGetCultureInfo(audioCueLanguage) ?? Strings.Culture;
    }

    /// <summary>
    /// The view model is associated with a premium symbol which its image has been swapped with a standard one, this
    /// is a callback allowing the view model to update its image to show or hide the premium symbol based on the
    /// updated product status.
    /// </summary>
    /// <param name="associatedProduct">The associated premium product.</param>
    /// <param name="enabled">Flag indicating whether the premium product is enabled.</param>
    public virtual void RefreshPremiumSymbolStatus(SnapProduct associatedProduct, bool enabled)
    {
        // if the image is a premium symbol image, re-assign it to refresh its image.
        if (Image is IPremiumSymbolImage)
        {
            // The Image setter skips equal values, so the image is cleared and restored to force
            // two notifications and make views reload it.
            var image = Image;
            Image = null;
            Image = image;
        }
    }

    protected virtual bool CanPerformAccessibilitySelect()
    {
        return SingleTappedCommand != null && SingleTappedCommand.CanExecute();
    }

    protected virtual void PerformAccessibilitySelect(bool animateSelection, Action postSelectionAction = null)
    {
        // Example: animating without sharpening sets Highlighted, waits 100 ms, runs the command,
        // then clears Highlighted. With sharpening the wait is 350 ms whether or not it animates.
        // With neither, the command runs at once.
        var doHighlight = animateSelection;
        var sharpen = PageSet?.User?.Settings?.ShouldAccessSelectionSharpen() ?? false;

        var needsDelay = doHighlight | sharpen;

        // Highlighted is reset only when this call set it, after the command and the
        // post-selection action have run.
        void ExecuteAndReset()
        {
            SingleTappedCommand.Execute(CurrentAccessMethod);
            postSelectionAction?.Invoke();
            if (doHighlight)
            {
                Highlighted = false;
            }
        }

        if (doHighlight)
        {
            Highlighted = true;
        }

        var highlightTime = sharpen ? 350 : 100;
        if (sharpen)
        {
            var color = PageSet?.User?.Settings?.GetHighlightColor() ?? BritezaColors.Clear;
            DoAccessSelectionSharpen?.Invoke(this, new(color));
        }

        if (needsDelay)
        {
            // The continuation is scheduled on the caller's SynchronizationContext, so the command
            // runs back on that context. FromCurrentSynchronizationContext throws if the calling
            // thread has no context.
            System.Threading.Tasks.Task.Delay(highlightTime)
                .ContinueWith(t => { ExecuteAndReset(); },
                    System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
        }
        else
        {
            ExecuteAndReset();
        }
    }

    protected virtual void SingleTappedCommandWillExecute(AccessMethodType accessMethodType)
    {
        // The sound plays only if every condition holds: the user's feedback sound setting is on,
        // the page set's mode supports the access method, the user is in pointer or headtracker
        // state, and this item allows the sound.
        if (PageSet?.User?.Settings?.GetSelectionFeedbackSound() == true && PageSet.ModeSupportsAccessMethod() &&
            (PageSet?.User?.AccessMethodState == AccessMethodState.Pointer ||
             PageSet?.User?.AccessMethodState == AccessMethodState.Headtracker) && PlaySelectionFeedbackSound)
        {
            AccessibilityCueService.Value.PlayAccessibilitySelectionSound();
        }
    }

    /// <summary>
    /// This adapter has the signature of the CommandWillExecute event and forwards to the virtual
    /// overload that subclasses override.
    /// </summary>
    private void SingleTappedCommandWillExecute(BritezaCommand sender, object parameter)
    {
        // Any other parameter, including null, is treated as Touch.
        var accessType =
            (parameter is AccessMethodType type) ? type : AccessMethodType.Touch;
        SingleTappedCommandWillExecute(accessType);
    }
}
