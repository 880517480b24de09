/*
 * A scene page view model holding mode, access method, audio cue, page and layout as plain
 * properties that raise change notifications only when their values change. In accessibility it is
 * an active group that contributes no items, draws no highlight and completes any cue at once.
 */
using System;
using System.Collections.Generic;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.ViewModels.Common;
using Briteza.Access;

namespace Snap.Core.ViewModels.Content;

public class ScenePageViewModel : SnapViewModelBase, IPageViewModel, IAccessibilityGroup
{
    private PageSetMode _mode;
    private AccessMethodType _accessMethodType;
    private string _audioCue;
    private Page _page;
    private PageLayout _pageLayout;

    public ScenePageViewModel(Page page)
    {
    }

    public PageSetMode Mode
    {
        get => _mode;
        set
        {
            if (_mode == value)
            {
                return;
            }

            _mode = value;
            RaisePropertyChanged(() => Mode);
        }
    }

    public AccessMethodType AccessMethodType
    {
        get => _accessMethodType;
        set
        {
            if (_accessMethodType == value)
            {
                return;
            }

            _accessMethodType = value;
            RaisePropertyChanged(() => AccessMethodType);
        }
    }

    public string AudioCue
    {
        get => _audioCue;
        set
        {
            if (string.Equals(_audioCue, value))
            {
                return;
            }

            _audioCue = value;
            RaisePropertyChanged(() => AudioCue);
        }
    }

    /// <summary>
    /// Derived from Page, so it throws while Page is null.
    /// </summary>
    public string AudioCueLanguage => Page.Language;
    public IBritezaSound AudioCueRecording { get; }

    public Page Page
    {
        get => _page;
        set
        {
            if (Equals(_page, value))
            {
                return;
            }

            _page = value;
            // AudioCueLanguage is raised as well because its value comes from Page.
            RaisePropertyChanged(() => AudioCueLanguage);
            RaisePropertyChanged(() => Page);
        }
    }

    public PageLayout PageLayout
    {
        get => _pageLayout;
        set
        {
            if (Equals(_pageLayout, value))
            {
                return;
            }

            _pageLayout = value;
            RaisePropertyChanged(() => PageLayout);
        }
    }

    public void AccessibilityHighlight(HighlightInfo highlightInfo)
    {
    }

    public AccessibilityState AccessibilityState => AccessibilityState.Active;

    /// <summary>
    /// Adds nothing, so this group offers no items to accessibility.
    /// </summary>
    public void BuildAccessibilityModel(List<IAccessibilityItem> model, bool grouped)
    {
    }

    private BritezaAccessRect _accessibilityBounds;

    public BritezaAccessRect AccessibilityBounds
    {
        get => _accessibilityBounds;
        set
        {
            // Compared with the default comparer, so an equal value raises no notification.
            if (EqualityComparer<BritezaAccessRect>.Default.Equals(_accessibilityBounds, value))
            {
                return;
            }

            _accessibilityBounds = value;
            RaisePropertyChanged(() => AccessibilityBounds);
        }
    }

    public void PlayAccessibilityCue(AccessibilityCueOptions options, Action finished)
    {
        // Invoked at once so callers waiting on the cue continue.
        finished?.Invoke();
    }
}
