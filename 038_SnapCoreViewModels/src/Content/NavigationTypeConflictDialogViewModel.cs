/*
 * Backs a warning dialog for when a page set's preference for navigation buttons disagrees with
 * the user's touch navigation or access method. The constructor decides which options are visible
 * from the user's access method and the page set's preference. It also builds four commands: match
 * the user's navigation type to the page set, copy the user's setting onto the page set, switch
 * the user to touch access with swipe, or change nothing. Every command ends by calling the close
 * delegate passed in. Localize picks the prompt and button texts for one of three cases that
 * follow the same checks.
 */
namespace Snap.Core.ViewModels.Content
{
    using System;
    using MvvmCross.Commands;
    using Snap.Core.Common;
    using Snap.Core.EntityModel;
    using Snap.Core.Locale;
    using Snap.Core.ViewModels.Common;
    using Briteza.Access;

    // "Navigation type conflict" pertains to the touch navigation type <==> navigation buttons setting of the page set and the user.
    public class NavigationTypeConflictDialogViewModel : ModalViewModel, ILocalizable
    {
        /// <summary>
        /// Kept for Localize, which reads the page set's preference and user settings again each
        /// time it runs.
        /// </summary>
        private readonly PageSet _pageSet;

        private string _titleText;
        private string _promptText;
        private string _updateNavigationTypeText;
        private string _updatePageSetSettingText;
        private string _updateAccessMethodText;
        private string _ignoreText;

        /// <summary>
        /// The base receives a null result action; the commands close the dialog through the close
        /// delegate instead.
        /// </summary>
        public NavigationTypeConflictDialogViewModel(PageSet pageSet, Action close)
            : base(null)
        {
            _pageSet = pageSet;

            // The update-navigation option is offered only to touch users, and the access-method
            // option only when the page set does not prefer buttons and the user is not on touch.
            // For example, a non-touch user whose page set prefers buttons sees neither, leaving
            // only the page-set and ignore options.
            ShowUpdateNavigationType = pageSet.User.Settings.AccessMethodType == AccessMethodType.Touch;
            ShowUpdateAccessMethod = !pageSet.PreferNavigationButtons.Value && pageSet.User.Settings.AccessMethodType != AccessMethodType.Touch;

            UpdateNavigationTypeCommand = new MvxCommand(() =>
            {
                // Copies the page set's preference onto the user: buttons if the page set prefers
                // them, otherwise swipe with button navigation off. The settings are then saved
                // before the dialog closes.
                if (pageSet.PreferNavigationButtons.Value)
                {
                    pageSet.User.Settings.TouchNavigationType = NavigationType.NavigationButtons;
                    pageSet.User.Settings.UseButtonNavigation = true;
                }
                else
                {
                    pageSet.User.Settings.TouchNavigationType = NavigationType.Swipe; // User must not prefer buttons
                    pageSet.User.Settings.UseButtonNavigation = false;
                }

                pageSet.User.Settings.Save(true);
                close();
            });

            UpdatePageSetSettingCommand = new MvxCommand(() =>
            {
                // Works in the opposite direction: the page set takes the user's
                // UseButtonNavigation value, and no user settings are saved.
                pageSet.PreferNavigationButtons = pageSet.User.Settings.UseButtonNavigation;
                close();
            });

            UpdateAccessMethodCommand = new MvxCommand(() =>
            {
                // All three settings change together, so the user ends on touch access with swipe
                // navigation and no buttons, which matches a page set that does not prefer
                // buttons.
                pageSet.User.Settings.AccessMethodType = AccessMethodType.Touch; // Sets access method
                pageSet.User.Settings.TouchNavigationType = NavigationType.Swipe; // Sets access method + navigation method
                pageSet.User.Settings.UseButtonNavigation = false; // Sets access method + navigation method + navigation buttons
                pageSet.User.Settings.Save(true);
                close();
            });

            // Closes the dialog without changing any setting.
            IgnoreCommand = new MvxCommand(close);

            Localize();
        }

        #region Public Properties

        /// <summary>
        /// Gets the title text.
        /// </summary>
        public string TitleText
        {
            get => _titleText;

            private set
            {
                if (string.Equals(_titleText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _titleText = value;
                RaisePropertyChanged(nameof(TitleText));
            }
        }

        /// <summary>
        /// Gets the prompt text.
        /// </summary>
        public string PromptText
        {
            get => _promptText;

            private set
            {
                if (string.Equals(_promptText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _promptText = value;
                RaisePropertyChanged(nameof(PromptText));
            }
        }

        /// <summary>
        /// Fixed at construction and not recomputed if settings change while the dialog is open.
        /// </summary>
        public bool ShowUpdateNavigationType { get; }

        /// <summary>
        /// Gets the text for the update navigation type button.
        /// </summary>
        public string UpdateNavigationTypeText
        {
            get => _updateNavigationTypeText;

            private set
            {
                if (string.Equals(_updateNavigationTypeText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _updateNavigationTypeText = value;
                RaisePropertyChanged(nameof(UpdateNavigationTypeText));
            }
        }

        public IMvxCommand UpdateNavigationTypeCommand { get; }

        /// <summary>
        /// Gets the text for the update page set setting button.
        /// </summary>
        public string UpdatePageSetSettingText
        {
            get => _updatePageSetSettingText;

            private set
            {
                if (string.Equals(_updatePageSetSettingText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _updatePageSetSettingText = value;
                RaisePropertyChanged(nameof(UpdatePageSetSettingText));
            }
        }

        public IMvxCommand UpdatePageSetSettingCommand { get; }

        public bool ShowUpdateAccessMethod { get; }

        public string UpdateAccessMethodText
        {
            get => _updateAccessMethodText;

            private set
            {
                if (string.Equals(_updateAccessMethodText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _updateAccessMethodText = value;
                RaisePropertyChanged(nameof(UpdateAccessMethodText));
            }
        }
        public IMvxCommand UpdateAccessMethodCommand { get; }

        public bool ShowIgnore { get; }

        /// <summary>
        /// Gets the remind me later text.
        /// </summary>
        public string IgnoreText
        {
            get => _ignoreText;

            private set
            {
                if (string.Equals(_ignoreText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _ignoreText = value;
                RaisePropertyChanged(nameof(IgnoreText));
            }
        }

        public IMvxCommand IgnoreCommand { get; }

        #endregion
        #region Public Methods

        /// <summary>
        /// The branches are checked in order: the page set prefers buttons, then the user is on
        /// touch, then the remaining case of non-touch access with no button preference. That last
        /// case sets no update-navigation text, which fits that option being hidden there.
        /// </summary>
        public void Localize()
        {
            // The title and ignore texts are the same in all three cases.
            TitleText = Strings.GenericWarning;
            IgnoreText = Strings.RemindMeLater;

            if (_pageSet.PreferNavigationButtons.Value)
            {
                PromptText = Strings.NavigationTypeConflict_PageSetEnabledUserDisabled;
                UpdateNavigationTypeText = Strings.NavigationTypeConflict_YesEnableNavigationButtons;
                UpdatePageSetSettingText = Strings.NavigationTypeConflict_NoKeepDisabled;
            }
            else if (_pageSet.User.Settings.AccessMethodType == AccessMethodType.Touch)
            {
                PromptText = Strings.NavigationTypeConflict_PageSetDisabledUserEnabled;
                UpdateNavigationTypeText = Strings.NavigationTypeConflict_YesDisableNavigationButtons;
                UpdatePageSetSettingText = Strings.NavigationTypeConflict_NoKeepEnabled;
            }
            else
            {
                PromptText = Strings.NavigationTypeConflict_PageSetDisabledAccessMethodRequired;
                UpdatePageSetSettingText = Strings.NavigationTypeConflict_KeepAccessMethod;
                UpdateAccessMethodText = Strings.NavigationTypeConflict_ChangeToTouch;
            }
        }

        #endregion
    }
}
