/*
 * Tracks whether one page shows the message bar, as an optional per-page override of the page
 * set's default, and exposes that to a page-editor property sheet with localized labels and a
 * warning. The Editor setter subscribes to the page set's default value, its
 * ActiveMessageBarVisible flag and the navigator's current page, and the Page setter subscribes to
 * the page's own value. Incoming changes arrive through those handlers, refresh the derived
 * effective value and warning, and raise change notifications. User edits go out through
 * SetMessageBarVisible, which writes and saves the page. Dispose releases the four subscriptions.
 */
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Utilities;
using System;
using System.ComponentModel;

namespace Snap.Core.ViewModels.Editor.Page
{
    /// <summary>
    /// Page-editor property sheet section that controls message-bar visibility.
    /// </summary>
    public class PageEditorMessageBarViewModel : SnapViewModelBase, IEditorViewModel
    {
        private IDisposable _activeMessageBarVisibleSubscription;
        private IDisposable _currentPageSubscription;
        private bool _defaultMessageBarVisible;
        private IDisposable _defaultMessageBarVisibleSubscription;
        private IPageSetEditor _editor;
        /// <summary>
        /// Null means the page has no override and follows the page set's default.
        /// </summary>
        private bool? _messageBarVisible;
        private EntityModel.Page _page;
        private IDisposable _pageMessageBarVisibleSubscription;
        private string _title;
        private string _messageBarVisibleTitleLabel;
        private string _messageBarVisibleUsesDefaultLabel;
        private string _messageBarWarningLabel;

        /// <summary>
        /// Editor is assigned before Page so that the page set is available when the Page setter
        /// recomputes the warning label.
        /// </summary>
        public PageEditorMessageBarViewModel(IPageSetEditor editor, EntityModel.Page page)
        {
            Editor = editor;
            Page = page;
            Localize();
        }

        public string Title
        {
            get => _title;
            private set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal))
                {
                    return;
                }

                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        public string MessageBarVisibleTitleLabel
        {
            get => _messageBarVisibleTitleLabel;
            private set
            {
                if (string.Equals(_messageBarVisibleTitleLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _messageBarVisibleTitleLabel = value;
                RaisePropertyChanged(() => MessageBarVisibleTitleLabel);
            }
        }

        public EntityModel.Page Page
        {
            get => _page;
            private set
            {
                if (Equals(_page, value))
                {
                    return;
                }

                // The old page's subscription is dropped first so its change events no longer
                // update this view model after the switch.
                _pageMessageBarVisibleSubscription?.Dispose();
                _pageMessageBarVisibleSubscription = null;

                _page = value;

                RaisePropertyChanged(() => Page);

                if (value == null)
                {
                    // With no page there is no override, so the effective value falls back to the
                    // page set default.
                    MessageBarVisible = null;
                    return;
                }

                // The current value is read before subscribing, so later edits to the page arrive
                // through OnPageMessageBarVisibleChanged.
                MessageBarVisible = _page.MessageBarVisible;
                UpdateMessageBarWarningLabel();

                _pageMessageBarVisibleSubscription = _page.SafeWeakSubscribe<bool?>(nameof(Page.MessageBarVisible), OnPageMessageBarVisibleChanged);
            }
        }

        public bool DefaultMessageBarVisible
        {
            get => _defaultMessageBarVisible;
            private set
            {
                if (_defaultMessageBarVisible == value)
                {
                    return;
                }

                _defaultMessageBarVisible = value;
                // EffectiveMessageBarVisible is raised as well because it reads the default
                // whenever the page has no override.
                RaisePropertyChanged(() => EffectiveMessageBarVisible);
                RaisePropertyChanged(() => DefaultMessageBarVisible);
                UpdateDefaultMessageBarVisibleLabel();
                UpdateMessageBarWarningLabel();
            }
        }

        public bool? MessageBarVisible
        {
            get => _messageBarVisible;
            private set
            {
                if (_messageBarVisible == value)
                {
                    return;
                }

                _messageBarVisible = value;
                // MessageBarVisibleUsesDefault and EffectiveMessageBarVisible are both derived
                // from this value, so both are raised with it.
                RaisePropertyChanged(() => MessageBarVisibleUsesDefault);
                RaisePropertyChanged(() => EffectiveMessageBarVisible);
                RaisePropertyChanged(() => MessageBarVisible);
                UpdateMessageBarWarningLabel();
            }
        }

        public bool MessageBarVisibleUsesDefault
        {
            get => !MessageBarVisible.HasValue;
            set
            {
                if (MessageBarVisibleUsesDefault == value)
                {
                    return;
                }

                // Turning the default on writes null to the page. Turning it off copies the
                // current default as an explicit override, so visibility does not change at that
                // moment: with a default of true, the page gets true.
                SetMessageBarVisible(value ? (bool?)null : DefaultMessageBarVisible);
                // SetMessageBarVisible writes only to the page, and MessageBarVisible follows
                // through the page subscription. This raise makes a binding re-read the getter
                // even when nothing was written, for example when there is no page.
                RaisePropertyChanged(() => MessageBarVisibleUsesDefault);
            }
        }

        public string MessageBarVisibleUsesDefaultLabel
        {
            get => _messageBarVisibleUsesDefaultLabel;
            private set
            {
                if (string.Equals(_messageBarVisibleUsesDefaultLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _messageBarVisibleUsesDefaultLabel = value;
                RaisePropertyChanged(() => MessageBarVisibleUsesDefaultLabel);
            }
        }

        public bool EffectiveMessageBarVisible
        {
            // The override wins when present: null with a default of false gives false, while an
            // override of true gives true regardless of the default.
            get => MessageBarVisible ?? DefaultMessageBarVisible;
            set
            {
                // While the page follows the default, the checkbox cannot change anything. The
                // unconditional raise that follows makes a bound control return to the real value.
                if (!MessageBarVisibleUsesDefault && EffectiveMessageBarVisible != value)
                {
                    SetMessageBarVisible(value);
                }
                RaisePropertyChanged(() => EffectiveMessageBarVisible);
            }
        }

        public string MessageBarWarningLabel
        {
            get => _messageBarWarningLabel;
            private set
            {
                if (string.Equals(_messageBarWarningLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _messageBarWarningLabel = value;
                RaisePropertyChanged(() => MessageBarWarningLabel);
            }
        }

        public void Dispose()
        {
            _pageMessageBarVisibleSubscription?.Dispose();
            _pageMessageBarVisibleSubscription = null;
            _defaultMessageBarVisibleSubscription?.Dispose();
            _defaultMessageBarVisibleSubscription = null;
            _currentPageSubscription?.Dispose();
            _currentPageSubscription = null;
            _activeMessageBarVisibleSubscription?.Dispose();
            _activeMessageBarVisibleSubscription = null;
            GC.SuppressFinalize(this);
        }

        public IPageSetEditor Editor
        {
            get => _editor;
            set
            {
                if (Equals(_editor, value))
                {
                    return;
                }

                // Every page-set and navigator subscription is tied to the previous editor, so
                // each is released before the swap.
                _defaultMessageBarVisibleSubscription?.Dispose();
                _defaultMessageBarVisibleSubscription = null;
                _currentPageSubscription?.Dispose();
                _currentPageSubscription = null;
                _activeMessageBarVisibleSubscription?.Dispose();
                _activeMessageBarVisibleSubscription = null;
                _editor = value;
                RaisePropertyChanged(() => Editor);

                if (_editor == null)
                {
                    return;
                }

                // The default is read first, so the warning and the "match page set" label reflect
                // the new page set before any change event arrives.
                DefaultMessageBarVisible = Editor.PageSet.MessageBarVisible;
                UpdateMessageBarWarningLabel();
                _defaultMessageBarVisibleSubscription = Editor.PageSet.SafeWeakSubscribe<bool>(nameof(IPageSet.MessageBarVisible), OnDefaultMessageBarVisibilityChanged);
                // Navigating to another page replaces Page, which moves the page-level
                // subscription to the new page.
                _currentPageSubscription = Editor.PageSet.Navigator.SafeWeakSubscribe<EntityModel.Page>(nameof(IPageSetNavigator.CurrentPage), OnCurrentPageChanged);
                _activeMessageBarVisibleSubscription = Editor.PageSet.SafeWeakSubscribe<bool>(nameof(IPageSet.ActiveMessageBarVisible), OnActiveMessageBarVisibleChanged);
            }
        }

        public void Localize()
        {
            // This is called from the constructor and can be called again to refresh every
            // user-visible string in the current language.
            Title = Strings.PageMessageBarVisibleSectionHeader;
            MessageBarVisibleTitleLabel = Strings.PageMessageBarVisibleLabel;
            UpdateDefaultMessageBarVisibleLabel();
            UpdateMessageBarWarningLabel();
        }

        private void SetMessageBarVisible(bool? visible)
        {
            // Skipping equal values avoids a redundant save. Without a page there is nothing to write.
            if (_page == null || _page.MessageBarVisible == visible)
            {
                return;
            }

            _page.MessageBarVisible = visible;
            // Each accepted edit is saved at once.
            _page.Save(false);
            // The effective value may have changed, so the warning is recomputed right away
            // instead of waiting for the page's change event.
            UpdateMessageBarWarningLabel();
        }

        private void OnCurrentPageChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // A sender that is not a navigator yields null, which clears Page.
            Page = (sender as IPageSetNavigator)?.CurrentPage;
        }

        private void UpdateDefaultMessageBarVisibleLabel()
        {
            var state = _defaultMessageBarVisible ? Strings.GenericOn : Strings.GenericOff;
            // With a default of true, the format string is filled with Strings.GenericOn.
            MessageBarVisibleUsesDefaultLabel = string.Format(Strings.MatchPageSetFormatWithValue, state);
        }

        private void OnPageMessageBarVisibleChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // This picks up changes to the page's value made anywhere, including the save in
            // SetMessageBarVisible.
            MessageBarVisible = _page.MessageBarVisible;
        }

        private void OnDefaultMessageBarVisibilityChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            DefaultMessageBarVisible = Editor.PageSet.MessageBarVisible;
        }

        private void OnActiveMessageBarVisibleChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // The value is unchanged here, but the page set's display state moved, so the warning
            // conditions are checked again.
            UpdateMessageBarWarningLabel();
        }

        private void UpdateMessageBarWarningLabel()
        {
            // A warning only matters when the bar is meant to be shown. Insufficient grid size is
            // checked before the active page's support, so when both fail the grid-size message is
            // shown.
            if (EffectiveMessageBarVisible)
            {
                if (!_editor.PageSet.SufficientGridSizeToDisplayMessageBar)
                {
                    MessageBarWarningLabel = Strings.MessageBarNotShownWarning;
                    return;
                }

                if (!_editor.PageSet.ActivePageSupportsMessageBar)
                {
                    MessageBarWarningLabel = Strings.MessageBarNotShownPageMessageWindowWarning;
                    return;
                }

                MessageBarWarningLabel = String.Empty;
                return;
            }

            // A hidden bar needs no warning, so the label is cleared.
            MessageBarWarningLabel = String.Empty;
        }
    }
}
