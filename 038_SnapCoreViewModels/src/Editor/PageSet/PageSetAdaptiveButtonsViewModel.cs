/*
 * Backs the page set editor screen for the two adaptive volume buttons. It shows a one-line
 * preview of the commands on each button, turns the global adaptive-buttons setting on and off,
 * and opens a command sub-editor for either button. The preview strings come from the page set's
 * OffscreenButton1Commands and OffscreenButton2Commands collections, which are watched through
 * CollectionChanged handlers attached in the Editor setter. The enabled switch reads and writes
 * the global settings object directly, and a one-way binding context built in the constructor
 * links it back to that object. Dispose detaches both the binding context and the collection
 * handlers.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Snap.Core.Commands;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Services.Impl;
using Snap.Core.ViewModels.Editor.Common;
using Snap.Core.Utilities;

namespace Snap.Core.ViewModels.Editor.PageSet
{
    public class PageSetAdaptiveButtonsViewModel : SnapViewModelBase, IParentEditorViewModel
    {
        readonly ILogger _logger;
        /// <summary>
        /// Built once in the static constructor and shared by every instance. It maps the view
        /// model's enabled flag to the settings property of the same name.
        /// </summary>
        static readonly SimpleOneWayBindingDescription<PageSetAdaptiveButtonsViewModel, IGlobalSettings> GlobalSettingsBindingDescription;

        readonly IGlobalSettings _globalSettings;
        /// <summary>
        /// The same array instance is handed to every EditorCommandViewModel created in
        /// ShowSubEditor.
        /// </summary>
        readonly CommandScope[] _scopeFilter;

        IPageSetEditor _editor;
        SimpleOneWayBindingContext<PageSetAdaptiveButtonsViewModel, IGlobalSettings> _globalSettingsBindingContext;
        string _actionsLabel;
        string _adaptiveVolumeButtonsSectionTitle;
        string _adaptiveVolumeButtonsEnabledLabel;
        string _triangleButtonValue;
        string _squareButtonValue;
        string _externalSettingsLabel;
        string _setTouchActionsLabel;
        /// <summary>
        /// Holds the command editor opened by ShowSubEditor. Localize forwards to it so an open
        /// sub-editor follows language changes.
        /// </summary>
        IMvxViewModel _subEditorViewModel;

        /// <summary>
        /// Both buttons take system and page set commands only, since they belong to no button.
        /// The external settings command opens the hardware settings application.
        /// </summary>
        public PageSetAdaptiveButtonsViewModel(IPageSetEditor editor)
        {
            _logger = CoreIoc.Provider.Resolve<ILogger<PageSetAdaptiveButtonsViewModel>>();
            _globalSettings = CoreIoc.Provider.Resolve<IGlobalSettings>();
            _scopeFilter = new[] { CommandScope.System, CommandScope.PageSet };

            LaunchExternalSettingsCommand = new MvxAsyncCommand(() => new HardwareSettingsApplication().Launch());

            // Editor is assigned through its setter, so the collection handlers are attached and
            // the previews are built before Localize runs. Localize then rebuilds them once more
            // with the current culture's strings.
            Editor = editor;
            _globalSettingsBindingContext = new SimpleOneWayBindingContext<PageSetAdaptiveButtonsViewModel, IGlobalSettings>(
                this, _globalSettings, GlobalSettingsBindingDescription);

            Localize();
        }

        public bool AdaptiveVolumeButtonsEnabled
        {
            get => _globalSettings.AdaptiveVolumeButtonsEnabled;
            set
            {
                // Writes and saves only when the value differs from the stored setting, so
                // assigning the current value causes no save.
                if (value != _globalSettings.AdaptiveVolumeButtonsEnabled)
                {
                    _globalSettings.AdaptiveVolumeButtonsEnabled = value;
                    _globalSettings.Save(true);
                }

                // Raised even when nothing changed, so a bound toggle is re-synced to the stored
                // value after any assignment.
                RaisePropertyChanged(nameof(AdaptiveVolumeButtonsEnabled));
            }
        }

        public string ActionsLabel
        {
            get => _actionsLabel;
            private set
            {
                // Ordinal comparison skips the notification when the text is unchanged. The other
                // label setters below follow the same pattern.
                if (string.Equals(_actionsLabel, value, StringComparison.Ordinal))
                    return;
                _actionsLabel = value;
                RaisePropertyChanged(() => ActionsLabel);
            }
        }

        public string AdaptiveVolumeButtonsSectionTitle
        {
            get => _adaptiveVolumeButtonsSectionTitle;
            private set
            {
                if (string.Equals(_adaptiveVolumeButtonsSectionTitle, value, StringComparison.Ordinal))
                    return;
                _adaptiveVolumeButtonsSectionTitle = value;
                RaisePropertyChanged(() => AdaptiveVolumeButtonsSectionTitle);
            }
        }

        public string AdaptiveVolumeButtonsEnabledLabel
        {
            get => _adaptiveVolumeButtonsEnabledLabel;
            private set
            {
                if (string.Equals(_adaptiveVolumeButtonsEnabledLabel, value, StringComparison.Ordinal))
                    return;
                _adaptiveVolumeButtonsEnabledLabel = value;
                RaisePropertyChanged(() => AdaptiveVolumeButtonsEnabledLabel);
            }
        }

        public IBritezaImage TriangleImage { get; }

        public string TriangleButtonValue
        {
            get => _triangleButtonValue;
            private set
            {
                if (string.Equals(_triangleButtonValue, value, StringComparison.Ordinal))
                    return;
                _triangleButtonValue = value;
                RaisePropertyChanged(() => TriangleButtonValue);
            }
        }

        public IBritezaImage SquareImage { get; }

        public string SquareButtonValue
        {
            get => _squareButtonValue;
            private set
            {
                if (string.Equals(_squareButtonValue, value, StringComparison.Ordinal))
                    return;
                _squareButtonValue = value;
                RaisePropertyChanged(() => SquareButtonValue);
            }
        }

        public string ExternalSettingsLabel
        {
            get => _externalSettingsLabel;
            private set
            {
                if (string.Equals(_externalSettingsLabel, value, StringComparison.Ordinal))
                    return;
                _externalSettingsLabel = value;
                RaisePropertyChanged(() => ExternalSettingsLabel);
            }
        }

        public string SetTouchActionsLabel
        {
            get => _setTouchActionsLabel;
            private set
            {
                if (string.Equals(_setTouchActionsLabel, value, StringComparison.Ordinal))
                    return;
                _setTouchActionsLabel = value;
                RaisePropertyChanged(() => SetTouchActionsLabel);
            }
        }

        public IMvxCommand LaunchExternalSettingsCommand { get; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public IPageSetEditor Editor
        {
            get => _editor;
            set
            {
                // Re-assigning the same editor returns early, which keeps the handlers from being
                // attached twice to the same collections.
                if (Equals(_editor, value))
                    return;

                // Handlers are detached from the old page set's collections first, so those
                // collections no longer refresh this view model once it shows another editor.
                if (_editor?.PageSet != null)
                {
                    _editor.PageSet.OffscreenButton1Commands.CollectionChanged -= CommandsOnCollectionChanged;
                    _editor.PageSet.OffscreenButton2Commands.CollectionChanged -= CommandsOnCollectionChanged;
                }

                _editor = value;
                RaisePropertyChanged(() => Editor);

                // After attaching, the previews are rebuilt for the new page set. They are rebuilt
                // again on each collection change and each Localize call.
                if (_editor?.PageSet != null)
                {
                    _editor.PageSet.OffscreenButton1Commands.CollectionChanged += CommandsOnCollectionChanged;
                    _editor.PageSet.OffscreenButton2Commands.CollectionChanged += CommandsOnCollectionChanged;
                }

                // Runs even when the new editor has no page set. In that case
                // UpdateCommandPreviewStrings returns without touching the previous preview text.
                UpdateCommandPreviewStrings();
            }
        }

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

        public void Localize()
        {
            // Previews are rebuilt first because they contain localized command names and the
            // no-actions text.
            UpdateCommandPreviewStrings();
            ActionsLabel = Strings.ActionsForGazeInteractionTitle;
            AdaptiveVolumeButtonsSectionTitle = Strings.AdaptiveVolumeButtonsSectionTitle;
            AdaptiveVolumeButtonsEnabledLabel = Strings.AdaptiveVolumeButtonsEnabled;
            ExternalSettingsLabel = Strings.ExternalSettings;
            SetTouchActionsLabel = Strings.SetTouchAccessibleActions;
            SubEditorViewModel?.TryLocalize();
        }

        void Dispose(bool disposing)
        {
            // Only the explicit Dispose path does any work. With disposing false, nothing is
            // released.
            if (!disposing)
                return;

            // The context is nulled after disposal so a second Dispose call does not dispose it
            // again.
            _globalSettingsBindingContext?.Dispose();
            _globalSettingsBindingContext = null;

            // Mirrors the detach step in the Editor setter for the page set the current editor
            // exposes.
            if (_editor?.PageSet != null)
            {
                _editor.PageSet.OffscreenButton1Commands.CollectionChanged -= CommandsOnCollectionChanged;
                _editor.PageSet.OffscreenButton2Commands.CollectionChanged -= CommandsOnCollectionChanged;
            }
        }

        public void ShowSubEditor(PageSetAdaptiveButtonsSubEditorType subEditor)
        {
            // Without a page set there is no command collection to edit, so the current sub-editor
            // is left as it is.
            if (_editor?.PageSet == null)
                return;

            // Enum values other than the two button types leave SubEditorViewModel unchanged.
            switch (subEditor)
            {
                case PageSetAdaptiveButtonsSubEditorType.AccessibleTriangleButton:
                    // The sub-editor gets the live OffscreenButton1Commands collection. Any change
                    // made to that collection raises CollectionChanged and refreshes
                    // TriangleButtonValue through CommandsOnCollectionChanged.
                    SubEditorViewModel = new EditorCommandViewModel(
                        _editor,
                        _editor.PageSet.OffscreenButton1Commands,
                        "TriangleButtonActionsTitle",
                        "PageSetSettingsCategory_AdaptiveButtons",
                        _scopeFilter);
                    break;

                case PageSetAdaptiveButtonsSubEditorType.AccessibleSquareButton:
                    // Same as the triangle case, but for the square button and
                    // OffscreenButton2Commands.
                    SubEditorViewModel = new EditorCommandViewModel(
                        _editor,
                        _editor.PageSet.OffscreenButton2Commands,
                        "SquareButtonActionsTitle",
                        "PageSetSettingsCategory_AdaptiveButtons",
                        _scopeFilter);
                    break;
            }
        }

        void CommandsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            // Any change to either collection rebuilds both previews; the sender is not inspected.
            UpdateCommandPreviewStrings();
        }

        void UpdateCommandPreviewStrings()
        {
            // Without a page set both preview strings keep their previous values, which are null
            // before the first page set arrives.
            if (_editor?.PageSet == null)
                return;

            TriangleButtonValue = GetCommandsPreviewString(_editor.PageSet.OffscreenButton1Commands);
            SquareButtonValue = GetCommandsPreviewString(_editor.PageSet.OffscreenButton2Commands);
        }

        /// <summary>
        /// Produces the preview text in three cases. A null or empty list gives the no-actions
        /// string. One command gives its localized name. More than one gives the first name plus
        /// the count of the rest through AdditionalActionsFormat. For three commands whose first
        /// localizes to "Speak", the format receives "Speak" and 2.
        /// </summary>
        static string GetCommandsPreviewString(IReadOnlyList<CommandHandler> commands)
        {
            if (commands == null || commands.Count == 0)
                return Strings.NoActionsTitle;

            // Only the first command's name is localized; the others show up only in the count.
            var firstCommandName = Localizer.Instance.Localize(commands[0].NameKey, Strings.Culture);
            if (commands.Count > 1)
                return string.Format(Strings.AdditionalActionsFormat, firstCommandName, commands.Count - 1);

            return firstCommandName;
        }

        /// <summary>
        /// Runs before the first instance is built, so GlobalSettingsBindingDescription is ready
        /// when the constructor creates the binding context.
        /// </summary>
        static PageSetAdaptiveButtonsViewModel()
        {
            var globalSettingsDescription = new SimpleOneWayBindingDescription<PageSetAdaptiveButtonsViewModel, IGlobalSettings>();
            globalSettingsDescription.Add(vm => vm.AdaptiveVolumeButtonsEnabled, m => m.AdaptiveVolumeButtonsEnabled);
            GlobalSettingsBindingDescription = globalSettingsDescription;
        }
    }
}
