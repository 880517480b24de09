/*
 * Presents a user's boolean preferences, taken from the page set editor's current user settings,
 * as bindable properties. Each getter reads the settings object or falls back to a default, and
 * each setter writes the value back, saves it and raises a change notice. Assigning Editor is the
 * one place the user can change. It re-announces every setting, hands the editor to an open
 * sub-editor, and rebuilds the binding context that ties this view model to the new settings
 * object through the shared BindingDescription. Localize fills the caption strings from Strings,
 * ShowSubEditor opens the reset-predictions child editor, and Dispose releases the binding
 * context.
 */
using System;
using System.Linq.Expressions;
using MvvmCross.ViewModels;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Editor.UserSettings
{
    /// <summary>
    /// Settings page view model that can show one child editor at a time through
    /// SubEditorViewModel. Every boolean setting here reads and writes CurrentUser.Settings
    /// directly and keeps no local copy of the value.
    /// </summary>
    public class UserSettingsPreferencesViewModel : SnapViewModelBase, IParentEditorViewModel
    {
        #region Static fields

        /// <summary>
        /// Static and read-only, so one table is shared by all instances. Each entry pairs a
        /// view-model property with the settings member it mirrors, and the table is handed to
        /// every binding context built in the Editor setter. Names need not match: SpeakOnInsert is
        /// paired with SpeakOnInsertToMessageWindow. It holds eleven pairs, and
        /// LightbulbEnabledInUseMode has no entry.
        /// </summary>
        static readonly SimpleOneWayBindingDescription<UserSettingsPreferencesViewModel, Snap.Core.EntityModel.UserSettings> BindingDescription =
            new SimpleOneWayBindingDescription<UserSettingsPreferencesViewModel, Snap.Core.EntityModel.UserSettings>
                {
                    { vm => vm.SpeakOnInsert,                             m => m.SpeakOnInsertToMessageWindow },
                    { vm => vm.SpeechInterruptsSpeech,                    m => m.SpeechInterruptsSpeech },
                    { vm => vm.ClearMessageWindowOnInsertAfterSpeaking,   m => m.ClearMessageWindowOnInsertAfterSpeaking },
                    { vm => vm.SpeakCharacters,                           m => m.SpeakCharacters },
                    { vm => vm.AutomaticallySpeakSentences,               m => m.AutomaticallySpeakSentences },
                    { vm => vm.SymbolateMessageWindow,                    m => m.SymbolateMessageWindow },
                    { vm => vm.AlwaysShowMessageWindowCaret,              m => m.AlwaysShowMessageWindowCaret },
                    { vm => vm.HighlightMessageWindow,                    m => m.HighlightMessageWindow },
                    { vm => vm.AutocapitalizeMessageWindow,               m => m.AutocapitalizeMessageWindow },
                    { vm => vm.SymbolatePredictorButtons,                 m => m.SymbolatePredictorButtons },
                    { vm => vm.SyncEnabledInUseMode,                      m => m.SyncEnabledInUseMode },
                };

        #endregion
        #region Fields

        /// <summary>
        /// Null until an editor with a current user is assigned. It is set back to null whenever
        /// the editor changes or the view model is disposed. The old context is disposed before a
        /// new one is stored, so at most one context is live at a time.
        /// </summary>
        SimpleOneWayBindingContext<UserSettingsPreferencesViewModel, Snap.Core.EntityModel.UserSettings> _bindingContext;

        /// <summary>
        /// Backing field for Editor. Write through the Editor property rather than this field, or
        /// the change notices, the sub-editor hand-off and the binding rebuild are all skipped.
        /// </summary>
        IPageSetEditor _editor;
        /// <summary>
        /// Caption backing fields. Each is written only through its private property setter, which
        /// is how Localize raises change notices for them.
        /// </summary>
        string titleLabel;
        string subEditorTitle;
        string speechSettingsTitle;
        string messageWindowSettingsTitle;
        string predictionSettingsTitle;
        string speakOnInsertTitle;
        string speechInterruptsSpeechTitle;
        string clearMessageWindowOnInsertAfterSpeakingTitle;
        string speakCharactersTitle;
        string automaticallySpeakSentencesTitle;
        string symbolateMessageWindowTitle;
        string alwaysShowMessageWindowCaretTitle;
        string highlightMessageWindowTitle;
        string autocapitalizeMessageWindowTitle;
        string symbolatePredictorButtonsTitle;
        string resetPredictorButtonsTitle;
        string syncSettingsTitle;
        string syncEnabledInUseModeTitle;
        string lightbulbSettingsTitle;
        string lightbulbEnabledInUseModeTitle;
        /// <summary>
        /// The child editor currently shown, or null. It is set by ShowSubEditor or from outside
        /// through the public setter.
        /// </summary>
        IMvxViewModel subEditorViewModel;

        #endregion
        #region Constructors

        /// <summary>
        /// Assigns through the Editor property so the binding context is built here as well. If
        /// editor is null, the setter returns early because it equals the initial null field, and
        /// no binding context exists. Localize runs afterwards, so captions are filled in either
        /// case.
        /// </summary>
        public UserSettingsPreferencesViewModel(IPageSetEditor editor)
        {
            Editor = editor;

            Localize();
        }

        #endregion
        #region Properties

        /// <summary>
        /// Null whenever the editor, its page set or the user is null. Every setting getter below
        /// falls back to its default in that case.
        /// </summary>
        public IUser CurrentUser => Editor?.PageSet?.User;

        public bool SpeakOnInsert
        {
            // With no user or no settings this returns the default constant, so the page still
            // shows a value before an editor with a user is assigned.
            get => CurrentUser?.Settings?.SpeakOnInsertToMessageWindow ?? Snap.Core.EntityModel.UserSettings.DefaultSpeakOnInsertToMessageWindow;
            set
            {
                // Compares against the getter, default included, so writing the default while no
                // settings exist changes nothing and raises no notice. Example: with no settings
                // and a default of false, setting false returns here, while setting true goes on.
                if (SpeakOnInsert == value)
                    return;

                // Without settings nothing is stored, but the notice below still fires. A bound
                // view that re-reads the getter then gets the default back: true is set, and false
                // is read again.
                if (CurrentUser?.Settings != null)
                {
                    // The value is written before Save, so the saved state includes it. Save runs
                    // once for each real change, meaning once per toggle that differs from the
                    // current value.
                    CurrentUser.Settings.SpeakOnInsertToMessageWindow = value;
                    CurrentUser.Settings.Save(true);
                }

                // Raised after the save, so a handler that reads the property sees the value that
                // was stored.
                RaisePropertyChanged(() => SpeakOnInsert);
            }
        }

        public bool SpeechInterruptsSpeech
        {
            // Follows the same read, compare, write, save and notify steps as SpeakOnInsert; only
            // the settings member and the default constant differ.
            get => CurrentUser?.Settings?.SpeechInterruptsSpeech ?? Snap.Core.EntityModel.UserSettings.DefaultSpeechInterruptsSpeech;
            set
            {
                if (SpeechInterruptsSpeech == value)
                    return;

                if (CurrentUser?.Settings != null)
                {
                    CurrentUser.Settings.SpeechInterruptsSpeech = value;
                    CurrentUser.Settings.Save(true);
                }

                RaisePropertyChanged(() => SpeechInterruptsSpeech);
            }
        }

        public bool ClearMessageWindowOnInsertAfterSpeaking
        {
            get => CurrentUser?.Settings?.ClearMessageWindowOnInsertAfterSpeaking ?? Snap.Core.EntityModel.UserSettings.DefaultClearMessageWindowOnNextInsertAfterSpeaking;
            set
            {
                if (ClearMessageWindowOnInsertAfterSpeaking == value)
                    return;

                if (CurrentUser?.Settings != null)
                {
                    CurrentUser.Settings.ClearMessageWindowOnInsertAfterSpeaking = value;
                    CurrentUser.Settings.Save(true);
                }

                RaisePropertyChanged(() => ClearMessageWindowOnInsertAfterSpeaking);
            }
        }

        public bool SpeakCharacters
        {
            // Same pattern again. The fallback applies only while there is no user or no settings
            // object.
            get => CurrentUser?.Settings?.SpeakCharacters ?? Snap.Core.EntityModel.UserSettings.DefaultSpeakCharacters;
            set
            {
                if (SpeakCharacters == value)
                    return;

                if (CurrentUser?.Settings != null)
                {
                    CurrentUser.Settings.SpeakCharacters = value;
                    CurrentUser.Settings.Save(true);
                }

                RaisePropertyChanged(() => SpeakCharacters);
            }
        }

        public bool AutomaticallySpeakSentences
        {
            get => CurrentUser?.Settings?.AutomaticallySpeakSentences ?? Snap.Core.EntityModel.UserSettings.DefaultAutomaticallySpeakSentences;
            set
            {
                if (AutomaticallySpeakSentences == value)
                    return;

                if (CurrentUser?.Settings != null)
                {
                    CurrentUser.Settings.AutomaticallySpeakSentences = value;
                    CurrentUser.Settings.Save(true);
                }

                RaisePropertyChanged(() => AutomaticallySpeakSentences);
            }
        }

        public bool SymbolateMessageWindow
        {
            // Same pattern. The setter compares against this getter, so a value equal to the
            // current one triggers no Save call.
            get => CurrentUser?.Settings?.SymbolateMessageWindow ?? Snap.Core.EntityModel.UserSettings.DefaultSymbolateMessageWindow;
            set
            {
                if (SymbolateMessageWindow == value)
                    return;

                if (CurrentUser?.Settings != null)
                {
                    CurrentUser.Settings.SymbolateMessageWindow = value;
                    CurrentUser.Settings.Save(true);
                }

                RaisePropertyChanged(() => SymbolateMessageWindow);
            }
        }

        public bool AlwaysShowMessageWindowCaret
        {
            // Same pattern; the caption for this property is read from a resource named
            // ShowCursorInMessageWindowTitle.
            get => CurrentUser?.Settings?.AlwaysShowMessageWindowCaret ?? Snap.Core.EntityModel.UserSettings.DefaultAlwaysShowMessageWindowCaret;
            set
            {
                if (AlwaysShowMessageWindowCaret == value)
                    return;

                if (CurrentUser?.Settings != null)
                {
                    CurrentUser.Settings.AlwaysShowMessageWindowCaret = value;
                    CurrentUser.Settings.Save(true);
                }

                RaisePropertyChanged(() => AlwaysShowMessageWindowCaret);
            }
        }

        public bool HighlightMessageWindow
        {
            get => CurrentUser?.Settings?.HighlightMessageWindow ?? Snap.Core.EntityModel.UserSettings.DefaultHighlightMessageWindow;
            set
            {
                if (HighlightMessageWindow == value)
                    return;

                if (CurrentUser?.Settings != null)
                {
                    CurrentUser.Settings.HighlightMessageWindow = value;
                    CurrentUser.Settings.Save(true);
                }

                RaisePropertyChanged(() => HighlightMessageWindow);
            }
        }

        public bool AutocapitalizeMessageWindow
        {
            get => CurrentUser?.Settings?.AutocapitalizeMessageWindow ?? Snap.Core.EntityModel.UserSettings.DefaultAutocapitalizeMessageWindow;
            set
            {
                if (AutocapitalizeMessageWindow == value)
                    return;

                if (CurrentUser?.Settings != null)
                {
                    CurrentUser.Settings.AutocapitalizeMessageWindow = value;
                    CurrentUser.Settings.Save(true);
                }

                RaisePropertyChanged(() => AutocapitalizeMessageWindow);
            }
        }

        public bool SymbolatePredictorButtons
        {
            // Same pattern, for the predictor-button setting listed under the prediction captions.
            get => CurrentUser?.Settings?.SymbolatePredictorButtons ?? Snap.Core.EntityModel.UserSettings.DefaultSymbolatePredictorButtons;
            set
            {
                if (SymbolatePredictorButtons == value)
                    return;

                if (CurrentUser?.Settings != null)
                {
                    CurrentUser.Settings.SymbolatePredictorButtons = value;
                    CurrentUser.Settings.Save(true);
                }

                RaisePropertyChanged(() => SymbolatePredictorButtons);
            }
        }

        public bool SyncEnabledInUseMode
        {
            // Unlike the settings above, the fallback here is the literal true rather than a
            // UserSettings default constant. With no user, the sync toggle therefore reads as on,
            // and setting true in that state returns early.
            get => CurrentUser?.Settings?.SyncEnabledInUseMode ?? true;
            set
            {
                if (SyncEnabledInUseMode == value)
                    return;

                if (CurrentUser?.Settings != null)
                {
                    CurrentUser.Settings.SyncEnabledInUseMode = value;
                    CurrentUser.Settings.Save(true);
                }

                RaisePropertyChanged(() => SyncEnabledInUseMode);
            }
        }

        public bool LightbulbEnabledInUseMode
        {
            // Also falls back to true. The view-model property reads and writes the settings
            // member LightbulbButtonEnabledInUseMode. Because it has no BindingDescription pair,
            // its notices come from this setter and from the Editor setter.
            get => CurrentUser?.Settings?.LightbulbButtonEnabledInUseMode ?? true;
            set
            {
                if (LightbulbEnabledInUseMode == value)
                    return;

                if (CurrentUser?.Settings != null)
                {
                    CurrentUser.Settings.LightbulbButtonEnabledInUseMode = value;
                    CurrentUser.Settings.Save(true);
                }

                RaisePropertyChanged(() => LightbulbEnabledInUseMode);
            }
        }

        public string TitleLabel
        {
            get => titleLabel;
            private set
            {
                // The ordinal comparison is case-sensitive and treats two nulls as equal. Repeated
                // Localize calls with unchanged text therefore raise no notice. Every caption
                // setter below follows the same rule.
                if (String.Equals(titleLabel, value, StringComparison.Ordinal))
                    return;

                titleLabel = value;
                RaisePropertyChanged(() => TitleLabel);
            }
        }

        public string SubEditorTitle
        {
            get => subEditorTitle;
            private set
            {
                if (String.Equals(subEditorTitle, value, StringComparison.Ordinal))
                    return;

                subEditorTitle = value;
                RaisePropertyChanged(() => SubEditorTitle);
            }
        }

        public string SpeechSettingsTitle
        {
            get => speechSettingsTitle;
            private set
            {
                if (String.Equals(speechSettingsTitle, value, StringComparison.Ordinal))
                    return;

                speechSettingsTitle = value;
                RaisePropertyChanged(() => SpeechSettingsTitle);
            }
        }

        public string MessageWindowSettingsTitle
        {
            get => messageWindowSettingsTitle;
            private set
            {
                if (String.Equals(messageWindowSettingsTitle, value, StringComparison.Ordinal))
                    return;

                messageWindowSettingsTitle = value;
                RaisePropertyChanged(() => MessageWindowSettingsTitle);
            }
        }

        public string PredictionSettingsTitle
        {
            get => predictionSettingsTitle;
            private set
            {
                if (String.Equals(predictionSettingsTitle, value, StringComparison.Ordinal))
                    return;

                predictionSettingsTitle = value;
                RaisePropertyChanged(() => PredictionSettingsTitle);
            }
        }

        public string SpeakOnInsertTitle
        {
            get => speakOnInsertTitle;
            private set
            {
                if (String.Equals(speakOnInsertTitle, value, StringComparison.Ordinal))
                    return;

                speakOnInsertTitle = value;
                RaisePropertyChanged(() => SpeakOnInsertTitle);
            }
        }

        public string SpeechInterruptsSpeechTitle
        {
            get => speechInterruptsSpeechTitle;
            private set
            {
                if (String.Equals(speechInterruptsSpeechTitle, value, StringComparison.Ordinal))
                    return;

                speechInterruptsSpeechTitle = value;
                RaisePropertyChanged(() => SpeechInterruptsSpeechTitle);
            }
        }

        public string ClearMessageWindowOnInsertAfterSpeakingTitle
        {
            get => clearMessageWindowOnInsertAfterSpeakingTitle;
            private set
            {
                if (String.Equals(clearMessageWindowOnInsertAfterSpeakingTitle, value, StringComparison.Ordinal))
                    return;

                clearMessageWindowOnInsertAfterSpeakingTitle = value;
                RaisePropertyChanged(() => ClearMessageWindowOnInsertAfterSpeakingTitle);
            }
        }

        public string SpeakCharactersTitle
        {
            get => speakCharactersTitle;
            private set
            {
                if (String.Equals(speakCharactersTitle, value, StringComparison.Ordinal))
                    return;

                speakCharactersTitle = value;
                RaisePropertyChanged(() => SpeakCharactersTitle);
            }
        }

        public string AutomaticallySpeakSentencesTitle
        {
            get => automaticallySpeakSentencesTitle;
            private set
            {
                if (String.Equals(automaticallySpeakSentencesTitle, value, StringComparison.Ordinal))
                    return;

                automaticallySpeakSentencesTitle = value;
                RaisePropertyChanged(() => AutomaticallySpeakSentencesTitle);
            }
        }

        public string SymbolateMessageWindowTitle
        {
            get => symbolateMessageWindowTitle;
            private set
            {
                if (String.Equals(symbolateMessageWindowTitle, value, StringComparison.Ordinal))
                    return;

                symbolateMessageWindowTitle = value;
                RaisePropertyChanged(() => SymbolateMessageWindowTitle);
            }
        }

        public string AlwaysShowMessageWindowCaretTitle
        {
            get => alwaysShowMessageWindowCaretTitle;
            private set
            {
                if (String.Equals(alwaysShowMessageWindowCaretTitle, value, StringComparison.Ordinal))
                    return;

                alwaysShowMessageWindowCaretTitle = value;
                RaisePropertyChanged(() => AlwaysShowMessageWindowCaretTitle);
            }
        }

        public string HighlightMessageWindowTitle
        {
            get => highlightMessageWindowTitle;
            private set
            {
                if (String.Equals(highlightMessageWindowTitle, value, StringComparison.Ordinal))
                    return;

                highlightMessageWindowTitle = value;
                RaisePropertyChanged(() => HighlightMessageWindowTitle);
            }
        }

        public string AutocapitalizeMessageWindowTitle
        {
            get => autocapitalizeMessageWindowTitle;
            private set
            {
                if (String.Equals(autocapitalizeMessageWindowTitle, value, StringComparison.Ordinal))
                    return;

                autocapitalizeMessageWindowTitle = value;
                RaisePropertyChanged(() => AutocapitalizeMessageWindowTitle);
            }
        }

        public string SymbolatePredictorButtonsTitle
        {
            get => symbolatePredictorButtonsTitle;
            private set
            {
                if (String.Equals(symbolatePredictorButtonsTitle, value, StringComparison.Ordinal))
                    return;

                symbolatePredictorButtonsTitle = value;
                RaisePropertyChanged(() => SymbolatePredictorButtonsTitle);
            }
        }

        public string ResetPredictorButtonsTitle
        {
            get => resetPredictorButtonsTitle;
            private set
            {
                if (String.Equals(resetPredictorButtonsTitle, value, StringComparison.Ordinal))
                    return;

                resetPredictorButtonsTitle = value;
                RaisePropertyChanged(() => ResetPredictorButtonsTitle);
            }
        }

        public string SyncSettingsTitle
        {
            get => syncSettingsTitle;
            private set
            {
                if (String.Equals(syncSettingsTitle, value, StringComparison.Ordinal))
                    return;

                syncSettingsTitle = value;
                RaisePropertyChanged(() => SyncSettingsTitle);
            }
        }

        public string SyncEnabledInUseModeTitle
        {
            get => syncEnabledInUseModeTitle;
            private set
            {
                if (String.Equals(syncEnabledInUseModeTitle, value, StringComparison.Ordinal))
                    return;

                syncEnabledInUseModeTitle = value;
                RaisePropertyChanged(() => SyncEnabledInUseModeTitle);
            }
        }

        public string LightbulbSettingsTitle
        {
            get => lightbulbSettingsTitle;
            private set
            {
                if (String.Equals(lightbulbSettingsTitle, value, StringComparison.Ordinal))
                    return;

                lightbulbSettingsTitle = value;
                RaisePropertyChanged(() => LightbulbSettingsTitle);
            }
        }

        public string LightbulbEnabledInUseModeTitle
        {
            get => lightbulbEnabledInUseModeTitle;
            private set
            {
                if (String.Equals(lightbulbEnabledInUseModeTitle, value, StringComparison.Ordinal))
                    return;

                lightbulbEnabledInUseModeTitle = value;
                RaisePropertyChanged(() => LightbulbEnabledInUseModeTitle);
            }
        }

        #endregion
        #region Public

        /// <summary>
        /// Releases the binding context and clears the field. A second call finds the field null,
        /// so the null-conditional call does nothing and only SuppressFinalize runs again.
        /// </summary>
        public void Dispose()
        {
            _bindingContext?.Dispose();
            _bindingContext = null;

            // Tells the runtime not to run a finalizer for this object, since its releasable state
            // was handled above.
            GC.SuppressFinalize(this);
        }

        #endregion
        #region IParentEditorViewModel implementation

        public IMvxViewModel SubEditorViewModel
        {
            get => subEditorViewModel;
            set
            {
                // The static object.Equals handles nulls and uses the child's own equality.
                // Assigning the same child again raises no notice.
                if (Equals(subEditorViewModel, value))
                    return;

                subEditorViewModel = value;
                RaisePropertyChanged(() => SubEditorViewModel);
            }
        }

        public IPageSetEditor Editor
        {
            get => _editor;
            set
            {
                // Assigning the same editor again returns here, so the binding is not rebuilt and
                // no notices fire.
                if (Equals(_editor, value))
                    return;

                _editor = value;

                // CurrentUser and every setting are computed from Editor, so each is announced
                // before Editor itself. A bound view then refreshes every toggle from the new
                // user's settings, or from the defaults when there is no user.
                RaisePropertyChanged(() => CurrentUser);

                RaisePropertyChanged(() => SpeakOnInsert);
                RaisePropertyChanged(() => SpeechInterruptsSpeech);
                RaisePropertyChanged(() => ClearMessageWindowOnInsertAfterSpeaking);
                RaisePropertyChanged(() => SpeakCharacters);
                RaisePropertyChanged(() => AutomaticallySpeakSentences);
                RaisePropertyChanged(() => SymbolateMessageWindow);
                RaisePropertyChanged(() => AlwaysShowMessageWindowCaret);
                RaisePropertyChanged(() => HighlightMessageWindow);
                RaisePropertyChanged(() => AutocapitalizeMessageWindow);
                RaisePropertyChanged(() => SymbolatePredictorButtons);
                RaisePropertyChanged(() => SyncEnabledInUseMode);
                RaisePropertyChanged(() => LightbulbEnabledInUseMode);
                RaisePropertyChanged(() => Editor);

                // Passes the new editor, which may be null, on to an open child editor so it works
                // against the same page set as this view model.
                SubEditorViewModel?.TrySetPageSetEditor(value);

                // The old context is disposed before a new one is made, so the previous user's
                // settings object no longer drives this view model.
                _bindingContext?.Dispose();
                _bindingContext = null;

                // No context is created when the new editor has no current user. Otherwise the
                // context is built over this view model, the user's Settings and the shared
                // description, with the trailing true passed through unchanged.
                if (CurrentUser != null)
                    _bindingContext = new SimpleOneWayBindingContext<UserSettingsPreferencesViewModel, Snap.Core.EntityModel.UserSettings>(this, CurrentUser.Settings, BindingDescription, true);
            }
        }

        /// <summary>
        /// Runs from the constructor and can be called again later. Each assignment goes through a
        /// setter that compares ordinally, so only captions whose text changed raise a notice.
        /// Several captions read resources with different names, e.g.
        /// LightbulbEnabledInUseModeTitle reads ShowLightbulbInTopBar2.
        /// </summary>
        public void Localize()
        {
            SpeechSettingsTitle = Strings.SpeechSettingsTitle;
            MessageWindowSettingsTitle = Strings.MessageWindowSettingsTitle;
            PredictionSettingsTitle = Strings.PredictionSettingsTitle;
            SyncSettingsTitle = Strings.SyncSettingsTitle;
            SpeakOnInsertTitle = Strings.SpeakOnInsertToMessageWindow;
            ClearMessageWindowOnInsertAfterSpeakingTitle = Strings.ClearMessageWindowOnInsertAfterSpeakingTitle;
            SpeechInterruptsSpeechTitle = Strings.SpeechInterruptsSpeechTitle;
            SpeakCharactersTitle = Strings.SpeakCharacters;
            AutomaticallySpeakSentencesTitle = Strings.AutomaticallySpeakSentencesTitle;
            SymbolateMessageWindowTitle = Strings.SymbolateMessageWindowTitle;
            AlwaysShowMessageWindowCaretTitle = Strings.ShowCursorInMessageWindowTitle;
            HighlightMessageWindowTitle = Strings.HighlightMessageWindowTitle;
            AutocapitalizeMessageWindowTitle = Strings.AutocapitalizeMessageWindowTitle;
            SymbolatePredictorButtonsTitle = Strings.SymbolatePredictorButtonsTitle;
            ResetPredictorButtonsTitle = Strings.ResetPredictorButtonsTitle;
            SyncEnabledInUseModeTitle = Strings.EnableSyncInUseMode;
            LightbulbSettingsTitle = Strings.LightbulbTitle;
            LightbulbEnabledInUseModeTitle = Strings.ShowLightbulbInTopBar2;
            TitleLabel = Strings.UserSettingsCategory_Preferences;

            // FontSizeInfo is refreshed in the same call, so its text is updated together with the
            // captions above.
            FontSizeInfo.Localize();
        }

        /// <summary>
        /// Only ResetLearnedPredictions is handled; any other value leaves SubEditorViewModel as it
        /// was.
        /// </summary>
        public void ShowSubEditor(UserSettingsPreferencesSubEditorType subEditor)
        {
            // Each call builds a fresh child that receives the current Editor and a fixed key
            // string. Assigning it goes through the SubEditorViewModel setter, which raises the
            // change notice.
            if (subEditor == UserSettingsPreferencesSubEditorType.ResetLearnedPredictions)
                SubEditorViewModel = new UserSettingsResetPredictionsViewModel(Editor, "UserSettingsCategory_Preferences");
        }

        #endregion
    }
}
