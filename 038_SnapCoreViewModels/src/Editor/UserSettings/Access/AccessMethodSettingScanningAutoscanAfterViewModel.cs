/*
 * Exposes a user's three autoscan-after settings (after selection, after page change and after
 * speaking) as bindable properties for a settings editor screen, along with localized labels and
 * titles. Each setting property reads and writes the settings of the user reached through
 * Editor.PageSet.User, saves on every change, and falls back to the UserSettings defaults when
 * there is no user. Assigning Editor re-announces the derived properties, forwards the editor to
 * any open sub-editor and rebuilds the binding context over the new user's settings. ShowSubEditor
 * opens an enum picker for the after-speaking choice, and Localize refreshes all label text,
 * including the sub-editor's.
 */
using System;
using MvvmCross.ViewModels;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;
using Briteza.Access.BasicAccess;

namespace Snap.Core.ViewModels.Editor.UserSettings.Access
{
    public class AccessMethodSettingScanningAutoscanAfterViewModel
        : SnapViewModelBase,
          IParentEditorViewModel,
          ILocalizable,
          IDisposable
    {
        /// <summary>
        /// Pairs each view-model setting property with the UserSettings property it mirrors. This
        /// single static table is shared by every instance and handed to the binding context built
        /// in the Editor setter.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<
            AccessMethodSettingScanningAutoscanAfterViewModel,
            EntityModel.UserSettings
        > BindingDescription =
            new SimpleOneWayBindingDescription<
                AccessMethodSettingScanningAutoscanAfterViewModel,
                EntityModel.UserSettings
            >()
            {
                { vm => vm.ScanAfterSelection, m => m.ScanningAutoscanAfterSelection },
                { vm => vm.ScanAfterPageChange, m => m.ScanningAutoscanAfterPageChange },
                { vm => vm.ScanAfterSpeaking, m => m.ScanningAutoscanAfterSpeaking }
            };

        /// <summary>
        /// Null whenever there is no current user. It is replaced, not reused, each time Editor
        /// changes, and released by Dispose.
        /// </summary>
        private SimpleOneWayBindingContext<
            AccessMethodSettingScanningAutoscanAfterViewModel,
            EntityModel.UserSettings
        > _bindingContext;
        private IPageSetEditor _editor;
        private string _scanAfterSelectionLabel;
        private string _scanAfterPageChangeLabel;
        private string _scanAfterSpeakingLabel;
        private string _title;
        private string _parentTitle;
        private IMvxViewModel _subEditorViewModel;

        public AccessMethodSettingScanningAutoscanAfterViewModel(IPageSetEditor editor)
        {
            // Goes through the Editor setter so the binding context gets built. With a null editor
            // the setter returns early, because Equals(null, null) is true, so no context exists
            // until a non-null editor is assigned. Localize runs afterwards, so the labels are
            // filled even then.
            Editor = editor;
            Localize();
        }

        /// <summary>
        /// Null if the editor, its page set or its user is missing. Every setting property and the
        /// binding setup depend on this value.
        /// </summary>
        public IUser CurrentUser => Editor?.PageSet?.User;

        public bool ScanAfterSelection
        {
            // With no user or no settings, the default constant is returned, so the view always
            // has a value to show.
            get => CurrentUser?.Settings?.ScanningAutoscanAfterSelection
                ?? EntityModel.UserSettings.DefaultAutoscanAfterSelection;
            set
            {
                // Compares against the getter, so with no user, assigning the shown default does
                // nothing. With no user, any other value is not stored anywhere: the notification
                // still fires, but the getter keeps returning the default.
                if (ScanAfterSelection == value)
                    return;
                if (CurrentUser != null)
                {
                    CurrentUser.Settings.ScanningAutoscanAfterSelection = value;
                    // Persists on every toggle rather than waiting for a separate commit step.
                    CurrentUser.Settings.Save(true);
                }
                RaisePropertyChanged(() => ScanAfterSelection);
            }
        }

        public bool ScanAfterPageChange
        {
            get => CurrentUser?.Settings?.ScanningAutoscanAfterPageChange
                ?? EntityModel.UserSettings.DefaultAutoscanAfterPageChange;
            set
            {
                if (ScanAfterPageChange == value)
                    return;
                if (CurrentUser != null)
                {
                    CurrentUser.Settings.ScanningAutoscanAfterPageChange = value;
                    CurrentUser.Settings.Save(true);
                }
                RaisePropertyChanged(() => ScanAfterPageChange);
            }
        }

        /// <summary>
        /// Uses the same read, fallback, save and notify steps as the two bool settings, but for
        /// the AutoScanAfterSpeaking enum, which ShowSubEditor edits through a picker.
        /// </summary>
        public AutoScanAfterSpeaking ScanAfterSpeaking
        {
            get => CurrentUser?.Settings?.ScanningAutoscanAfterSpeaking
                ?? EntityModel.UserSettings.DefaultAutoscanAfterSpeaking;
            set
            {
                if (ScanAfterSpeaking == value)
                    return;
                if (CurrentUser != null)
                {
                    CurrentUser.Settings.ScanningAutoscanAfterSpeaking = value;
                    CurrentUser.Settings.Save(true);
                }
                RaisePropertyChanged(() => ScanAfterSpeaking);
            }
        }

        public string ScanAfterSelectionLabel
        {
            get => _scanAfterSelectionLabel;
            private set
            {
                // Skips the notification when the text is unchanged, so a repeat Localize call
                // only notifies for strings that actually differ. The other label and title
                // setters follow the same rule.
                if (string.Equals(_scanAfterSelectionLabel, value))
                    return;
                _scanAfterSelectionLabel = value;
                RaisePropertyChanged(() => ScanAfterSelectionLabel);
            }
        }

        public string ScanAfterPageChangeLabel
        {
            get => _scanAfterPageChangeLabel;
            private set
            {
                if (string.Equals(_scanAfterPageChangeLabel, value))
                    return;
                _scanAfterPageChangeLabel = value;
                RaisePropertyChanged(() => ScanAfterPageChangeLabel);
            }
        }

        public string ScanAfterSpeakingLabel
        {
            get => _scanAfterSpeakingLabel;
            private set
            {
                if (string.Equals(_scanAfterSpeakingLabel, value))
                    return;
                _scanAfterSpeakingLabel = value;
                RaisePropertyChanged(() => ScanAfterSpeakingLabel);
            }
        }

        public string Title
        {
            get => _title;
            private set
            {
                if (string.Equals(_title, value))
                    return;
                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        public string ParentTitle
        {
            get => _parentTitle;
            private set
            {
                if (string.Equals(_parentTitle, value))
                    return;
                _parentTitle = value;
                RaisePropertyChanged(() => ParentTitle);
            }
        }

        /// <summary>
        /// Calling this twice is harmless, because the second call finds the context already null.
        /// </summary>
        public void Dispose()
        {
            _bindingContext?.Dispose();
            _bindingContext = null;
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Holds at most one nested editor, set by ShowSubEditor and kept in step with Editor
        /// changes and Localize calls.
        /// </summary>
        public IMvxViewModel SubEditorViewModel
        {
            get => _subEditorViewModel;
            set
            {
                if (Equals(_subEditorViewModel, value))
                    return;
                _subEditorViewModel = value;
                RaisePropertyChanged(() => SubEditorViewModel);
            }
        }

        public IPageSetEditor Editor
        {
            get => _editor;
            set
            {
                if (Equals(_editor, value))
                    return;
                _editor = value;

                // CurrentUser and the three settings are all derived from the editor, so they are
                // re-announced before Editor itself, and bound views re-read the new user's
                // values.
                RaisePropertyChanged(() => CurrentUser);
                RaisePropertyChanged(() => ScanAfterSelection);
                RaisePropertyChanged(() => ScanAfterPageChange);
                RaisePropertyChanged(() => ScanAfterSpeaking);
                RaisePropertyChanged(() => Editor);

                // Keeps an open sub-editor pointed at the same editor as this view model.
                SubEditorViewModel?.TrySetPageSetEditor(value);

                // The old context was built over the previous user's settings, so it is disposed
                // before any new one is created. If the new editor has no user, the field stays
                // null.
                _bindingContext?.Dispose();
                _bindingContext = null;

                if (CurrentUser != null)
                {
                    _bindingContext = new(
                        this,
                        CurrentUser.Settings,
                        BindingDescription,
                        updateImmediately: true
                    );
                }
            }
        }

        public void Localize()
        {
            Title = Strings.ScanAfterTitle;
            ParentTitle = Strings.ScanTypeTitle;

            ScanAfterSelectionLabel = Strings.ScanAfterSelection;
            ScanAfterPageChangeLabel = Strings.ScanAfterPageChange;
            ScanAfterSpeakingLabel = Strings.ScanAfterSpeakingBegins;

            // Passes localization on to whichever sub-editor is open, if any.
            SubEditorViewModel?.TryLocalize();
        }

        public void ShowSubEditor(AmsAutoscanAfterSubEditorType subEditor)
        {
            // Only the after-speaking value has a case here. Any other
            // AmsAutoscanAfterSubEditorType leaves SubEditorViewModel as it was.
            switch (subEditor)
            {
                case AmsAutoscanAfterSubEditorType.AutoScanAfterSpeaking:
                    // The first string matches the name of this class's ScanAfterSpeaking
                    // property. Each call creates a fresh picker that replaces any previous
                    // sub-editor.
                    SubEditorViewModel = new EnumPickerViewModel(
                        this,
                        "ScanAfterSpeaking",
                        "ScanAfterSpeakingBegins",
                        "ScanAfter"
                    );
                    break;
            }
        }
    }
}
