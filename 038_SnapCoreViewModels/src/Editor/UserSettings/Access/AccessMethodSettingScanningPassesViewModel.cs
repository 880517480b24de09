/*
 * Exposes a user's scan-pass count and post-pass action as bindable settings for an editor screen,
 * with localized labels for each choice and for the screen titles. Both setting properties read
 * from the settings of Editor.PageSet.User, fall back to the UserSettings defaults when there is
 * no user, and write back with an immediate save. Assigning Editor re-announces the derived
 * properties and rebuilds the binding context over the new user's settings. Localize fills every
 * label property from Strings, and Dispose releases the binding context.
 */
using System;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Locale;
using Snap.Core.Services;
using Briteza.Access.BasicAccess;

namespace Snap.Core.ViewModels.Editor.UserSettings.Access
{
    public class AccessMethodSettingScanningPassesViewModel
        : SnapViewModelBase,
          IEditorViewModel,
          ILocalizable,
          IDisposable
    {
        /// <summary>
        /// Static table pairing the two view-model settings with their UserSettings counterparts.
        /// It is shared by all instances and given to each binding context created in the Editor
        /// setter.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<
            AccessMethodSettingScanningPassesViewModel,
            EntityModel.UserSettings
        > BindingDescription =
            new SimpleOneWayBindingDescription<
                AccessMethodSettingScanningPassesViewModel,
                EntityModel.UserSettings
            >()
            {
                { vm => vm.ScanPasses, m => m.ScanningScanPasses },
                { vm => vm.ScanPostPassAction, m => m.ScanningScanPostPassAction }
            };

        /// <summary>
        /// Exists only while the current editor has a user. It is disposed and replaced on every
        /// Editor change.
        /// </summary>
        private SimpleOneWayBindingContext<
            AccessMethodSettingScanningPassesViewModel,
            EntityModel.UserSettings
        > _bindingContext;
        private IPageSetEditor _editor;
        /// <summary>
        /// Display text for the pass-count choices (infinite, then one to four) and the post-pass
        /// actions (reset and stop). These fields are set only through Localize.
        /// </summary>
        private string _infiniteLabel;
        private string _oneLabel;
        private string _twoLabel;
        private string _threeLabel;
        private string _fourLabel;
        private string _resetLabel;
        private string _stopLabel;
        private string _title;
        private string _parentTitle;
        private string _passesLabel;
        private string _afterNPassesLabel;

        public AccessMethodSettingScanningPassesViewModel(IPageSetEditor editor)
        {
            // Uses the setter so that a non-null editor gets its binding context. A null editor
            // makes the setter return early, since Equals(null, null) is true, which leaves no
            // context. Localize fills the labels afterwards in either case.
            Editor = editor;
            Localize();
        }

        /// <summary>
        /// Null when any link from editor to page set to user is missing. Both settings and the
        /// binding setup check this value.
        /// </summary>
        public IUser CurrentUser => Editor?.PageSet?.User;

        public ScanPasses ScanPasses
        {
            // Returns DefaultScanPasses when the editor chain or the user's settings are missing.
            get =>
                CurrentUser?.Settings?.ScanningScanPasses ?? EntityModel.UserSettings.DefaultScanPasses;
            set
            {
                // Compared with the getter's value, so with no user, assigning the default does
                // nothing. Any other value only raises a notification, while the getter keeps
                // returning the default.
                if (ScanPasses == value)
                    return;
                if (CurrentUser != null)
                {
                    CurrentUser.Settings.ScanningScanPasses = value;
                    // Saved on every change, so the choice persists without a separate commit
                    // step.
                    CurrentUser.Settings.Save(true);
                }
                RaisePropertyChanged(() => ScanPasses);
            }
        }

        /// <summary>
        /// Mirrors the user's ScanningScanPostPassAction, with the same read, fallback, save and
        /// notify steps as ScanPasses.
        /// </summary>
        public ScanPostPassAction ScanPostPassAction
        {
            get =>
                CurrentUser?.Settings?.ScanningScanPostPassAction
                ?? EntityModel.UserSettings.DefaultScanPostPassAction;
            set
            {
                if (ScanPostPassAction == value)
                    return;
                if (CurrentUser != null)
                {
                    CurrentUser.Settings.ScanningScanPostPassAction = value;
                    CurrentUser.Settings.Save(true);
                }
                RaisePropertyChanged(() => ScanPostPassAction);
            }
        }

        public string InfiniteLabel
        {
            get => _infiniteLabel;
            private set
            {
                // Notifies only when the text really changes, so running Localize again touches
                // only the strings that differ. Every label and title setter below repeats this
                // rule.
                if (string.Equals(_infiniteLabel, value))
                    return;
                _infiniteLabel = value;
                RaisePropertyChanged(() => InfiniteLabel);
            }
        }

        public string OneLabel
        {
            get => _oneLabel;
            private set
            {
                if (string.Equals(_oneLabel, value))
                    return;
                _oneLabel = value;
                RaisePropertyChanged(() => OneLabel);
            }
        }

        public string TwoLabel
        {
            get => _twoLabel;
            private set
            {
                if (string.Equals(_twoLabel, value))
                    return;
                _twoLabel = value;
                RaisePropertyChanged(() => TwoLabel);
            }
        }

        public string ThreeLabel
        {
            get => _threeLabel;
            private set
            {
                if (string.Equals(_threeLabel, value))
                    return;
                _threeLabel = value;
                RaisePropertyChanged(() => ThreeLabel);
            }
        }

        public string FourLabel
        {
            get => _fourLabel;
            private set
            {
                if (string.Equals(_fourLabel, value))
                    return;
                _fourLabel = value;
                RaisePropertyChanged(() => FourLabel);
            }
        }

        public string ResetLabel
        {
            get => _resetLabel;
            private set
            {
                if (string.Equals(_resetLabel, value))
                    return;
                _resetLabel = value;
                RaisePropertyChanged(() => ResetLabel);
            }
        }

        public string StopLabel
        {
            get => _stopLabel;
            private set
            {
                if (string.Equals(_stopLabel, value))
                    return;
                _stopLabel = value;
                RaisePropertyChanged(() => StopLabel);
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

        public string PassesLabel
        {
            get => _passesLabel;
            private set
            {
                if (string.Equals(_passesLabel, value))
                    return;
                _passesLabel = value;
                RaisePropertyChanged(() => PassesLabel);
            }
        }

        public string AfterNPassesLabel
        {
            get => _afterNPassesLabel;
            private set
            {
                if (string.Equals(_afterNPassesLabel, value))
                    return;
                _afterNPassesLabel = value;
                RaisePropertyChanged(() => AfterNPassesLabel);
            }
        }

        /// <summary>
        /// Releases only the binding context. A second call finds the field null and does nothing
        /// further.
        /// </summary>
        public void Dispose()
        {
            _bindingContext?.Dispose();
            _bindingContext = null;
            GC.SuppressFinalize(this);
        }

        #region Editor Specific Implementation

        public IPageSetEditor Editor
        {
            get => _editor;
            set
            {
                if (Equals(_editor, value))
                    return;
                _editor = value;

                // CurrentUser and both settings depend on the editor, so bound views are told to
                // re-read them for the new user before Editor itself is announced.
                RaisePropertyChanged(() => CurrentUser);
                RaisePropertyChanged(() => ScanPasses);
                RaisePropertyChanged(() => ScanPostPassAction);
                RaisePropertyChanged(() => Editor);

                // Drops the context built over the previous user's settings before a new one is
                // made. When the new editor has no user, the field stays null.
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
        #endregion Editor Specific Implementation

        /// <summary>
        /// Sets all eleven label and title properties from Strings. The constructor calls it once,
        /// and these properties are not in the binding table, so this method is the only place
        /// their text changes.
        /// </summary>
        public void Localize()
        {
            InfiniteLabel = Strings.ScanPasses_Infinite;
            OneLabel = Strings.ScanPasses_One;
            TwoLabel = Strings.ScanPasses_Two;
            ThreeLabel = Strings.ScanPasses_Three;
            FourLabel = Strings.ScanPasses_Four;
            ResetLabel = Strings.ScanPostPassAction_Reset;
            StopLabel = Strings.ScanPostPassAction_Stop;

            PassesLabel = Strings.Passes;
            AfterNPassesLabel = Strings.AfterNPasses;
            Title = Strings.NumberOfPasses;
            ParentTitle = Strings.ScanPatternTitle2;
        }
    }
}
