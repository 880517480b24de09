/*
 * Exposes the secondary display settings for editing. Display mode and indicator style read and
 * write the global settings and save on change, while the enabled flag reads and writes the
 * secondary display controller directly. The constructor resolves the settings, sets the editor
 * and fills the labels through Localize before building two binding contexts from the static
 * descriptions. One context pairs mode and style with the settings, and the other pairs
 * SecondaryDisplayEnabled with the controller's Enabled. Dispose releases both contexts.
 */
using System;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;

namespace Snap.Core.ViewModels.Editor.SystemSettings
{
    /// <summary>
    /// View model for the partner window settings UI section. Allows users to manage the secondary display
    /// via the main settings UI.
    /// </summary>
    public class SystemSettingsSecondaryDisplayViewModel : SnapViewModelBase, IEditorViewModel
    {
        /// <summary>
        /// Shared by all instances; pairs both view model properties with the settings properties
        /// of the same names.
        /// </summary>
        private static readonly
            SimpleOneWayBindingDescription<SystemSettingsSecondaryDisplayViewModel, IGlobalSettings>
            GlobalSettingsBindingDescription =
                new SimpleOneWayBindingDescription<SystemSettingsSecondaryDisplayViewModel, IGlobalSettings>()
                    .Add(vm => vm.SecondaryDisplayMode, m => m.SecondaryDisplayMode)
                    .Add(vm => vm.SecondaryDisplayIndicatorStyle, m => m.SecondaryDisplayIndicatorStyle);

        /// <summary>
        /// Pairs SecondaryDisplayEnabled with the controller's Enabled.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<SystemSettingsSecondaryDisplayViewModel, ISecondaryDisplayController>
            SecondaryDisplayControllerBindingDescription = new SimpleOneWayBindingDescription<SystemSettingsSecondaryDisplayViewModel, ISecondaryDisplayController>()
                .Add(vm => vm.SecondaryDisplayEnabled, m => m.Enabled);

        /// <summary>
        /// Set once in the constructor; mode and style have no fields of their own and go through
        /// this object on every read and write.
        /// </summary>
        private readonly IGlobalSettings _globalSettings;
        private SimpleOneWayBindingContext<SystemSettingsSecondaryDisplayViewModel, IGlobalSettings>
            _globalSettingsBindingContext;

        private SimpleOneWayBindingContext<SystemSettingsSecondaryDisplayViewModel, ISecondaryDisplayController>
            _secondaryDisplayBindingContext;

        /// <summary>
        /// Cache behind the SecondaryDisplayController property; code should read the property,
        /// since this field may still be null.
        /// </summary>
        private ISecondaryDisplayController _secondaryDisplayController;

        public SystemSettingsSecondaryDisplayViewModel(IPageSetEditor editor)
        {
            _globalSettings = CoreIoc.Provider.Resolve<IGlobalSettings>();
            Editor = editor;

            // Labels are filled before either binding context is created.
            Localize();

            _globalSettingsBindingContext = new SimpleOneWayBindingContext<SystemSettingsSecondaryDisplayViewModel,
                IGlobalSettings>(this,
                _globalSettings,
                GlobalSettingsBindingDescription, true);

            // Passing the property rather than the field makes the controller resolve here, so the
            // lazy getter has cached it by the end of the constructor.
            _secondaryDisplayBindingContext = new SimpleOneWayBindingContext<SystemSettingsSecondaryDisplayViewModel,
                ISecondaryDisplayController>(this,
                SecondaryDisplayController,
                SecondaryDisplayControllerBindingDescription, true);
        }

        /// <summary>
        /// Property that resolves the secondary display controller.
        /// </summary>
        private ISecondaryDisplayController SecondaryDisplayController
        {
            // Resolves on first access and stores the result, and later reads return the cached
            // instance. If Resolve gives null, the field stays null and the next read tries again.
            get => _secondaryDisplayController ??
                   (_secondaryDisplayController = CoreIoc.Provider.Resolve<ISecondaryDisplayController>());
        }

        /// <summary>
        /// The text for the title of the Partner Window options.
        /// </summary>
        public string PartnerWindowOptionsTitleLabel
        {
            get => _partnerWindowOptionsTitleLabel;
            private set
            {
                if (string.Equals(_partnerWindowOptionsTitleLabel, value, StringComparison.Ordinal)) return;
                _partnerWindowOptionsTitleLabel = value;
                RaisePropertyChanged(() => PartnerWindowOptionsTitleLabel);
            }
        }

        /// <summary>
        /// The text for the Show message window toggle
        /// </summary>
        public string ShowMessageWindowTextLabel
        {
            get => _showMessageWindowTextLabel;
            private set
            {
                if (string.Equals(_showMessageWindowTextLabel, value, StringComparison.Ordinal)) return;
                _showMessageWindowTextLabel = value;
                RaisePropertyChanged(() => ShowMessageWindowTextLabel);
            }
        }

        /// <summary>
        /// The text for the 'show spoken text' toggle
        /// </summary>
        public string ShowSpokenTextLabel
        {
            get => _showSpokenTextLabel;
            private set
            {
                if (string.Equals(_showSpokenTextLabel, value, StringComparison.Ordinal)) return;
                _showSpokenTextLabel = value;
                RaisePropertyChanged(() => ShowSpokenTextLabel);
            }
        }

        /// <summary>
        /// The text for the partner window indicator style option
        /// </summary>
        public string PartnerWindowIndicatorStyleTitleLabel
        {
            get => _partnerWindowIndicatorStyleTitleLabel;
            private set
            {
                if (string.Equals(_partnerWindowIndicatorStyleTitleLabel, value, StringComparison.Ordinal)) return;
                _partnerWindowIndicatorStyleTitleLabel = value;
                RaisePropertyChanged(() => PartnerWindowIndicatorStyleTitleLabel);
            }
        }

        /// <summary>
        /// The text for the mirror indicator option
        /// </summary>
        public string PartnerWindowMirrorIndicatorTextLabel
        {
            get => _partnerWindowMirrorIndicatorTextLabel;
            private set
            {
                if (string.Equals(_partnerWindowMirrorIndicatorTextLabel, value, StringComparison.Ordinal)) return;
                _partnerWindowMirrorIndicatorTextLabel = value;
                RaisePropertyChanged(() => PartnerWindowMirrorIndicatorTextLabel);
            }
        }

        /// <summary>
        /// The text for the icon indicator option
        /// </summary>
        public string PartnerWindowIconIndicatorTextLabel
        {
            get => _partnerWindowIconIndicatorTextLabel;
            private set
            {
                if (string.Equals(_partnerWindowIconIndicatorTextLabel, value, StringComparison.Ordinal)) return;
                _partnerWindowIconIndicatorTextLabel = value;
                RaisePropertyChanged(() => PartnerWindowIconIndicatorTextLabel);
            }
        }

        /// <summary>
        /// The text for the 'Power and Window Behavior' option
        /// </summary>
        public string PartnerWindowPowerTitleLabel
        {
            get => _partnerWindowPowerTitleLabel;
            private set
            {
                if (string.Equals(_partnerWindowPowerTitleLabel, value, StringComparison.Ordinal)) return;
                _partnerWindowPowerTitleLabel = value;
                RaisePropertyChanged(() => PartnerWindowPowerTitleLabel);
            }
        }

        /// <summary>
        /// The text for the power toggle
        /// </summary>
        public string PartnerWindowTogglePowerTextLabel
        {
            get => _partnerWindowTogglePowerTextLabel;
            private set
            {
                if (string.Equals(_partnerWindowTogglePowerTextLabel, value, StringComparison.Ordinal)) return;
                _partnerWindowTogglePowerTextLabel = value;
                RaisePropertyChanged(() => PartnerWindowTogglePowerTextLabel);
            }
        }

        /// <summary>
        /// Property that manages the secondary display mode.
        /// </summary>
        public SecondaryDisplayMode SecondaryDisplayMode
        {
            get => _globalSettings.SecondaryDisplayMode;
            set
            {
                // Writes and saves only on an actual change, so assigning the current mode costs
                // no save.
                if (value != _globalSettings.SecondaryDisplayMode)
                {
                    _globalSettings.SecondaryDisplayMode = value;
                    _globalSettings.Save(true);
                }

                // Raised even when the value was unchanged, so every assignment notifies
                // listeners.
                RaisePropertyChanged(() => SecondaryDisplayMode);
            }
        }

        /// <summary>
        /// Property that manages the secondary display indicator style.
        /// </summary>
        public SecondaryDisplayIndicatorStyle SecondaryDisplayIndicatorStyle
        {
            get => _globalSettings.SecondaryDisplayIndicatorStyle;
            set
            {
                // Same pattern as SecondaryDisplayMode: it saves only on a change but always
                // notifies.
                if (value != _globalSettings.SecondaryDisplayIndicatorStyle)
                {
                    _globalSettings.SecondaryDisplayIndicatorStyle = value;
                    _globalSettings.Save(true);
                }

                RaisePropertyChanged(() => SecondaryDisplayIndicatorStyle);
            }
        }

        /// <summary>
        /// Property that manages if the secondary display is currently enabled.
        /// </summary>
        public bool SecondaryDisplayEnabled
        {
            // Keeps no local copy: each read asks the controller, so the value reflects the
            // controller's own state.
            get => SecondaryDisplayController.Enabled;
            set
            {
                // Compares against the controller's current value, so assigning what it already
                // holds neither writes nor notifies.
                if (SecondaryDisplayEnabled == value) return;

                SecondaryDisplayController.Enabled = value;
                RaisePropertyChanged(() => SecondaryDisplayEnabled);
            }
        }

        /// <summary>
        /// Backing fields for the label properties; they are null until Localize runs in the
        /// constructor.
        /// </summary>
        private string _partnerWindowOptionsTitleLabel;

        private string _showMessageWindowTextLabel;

        private string _showSpokenTextLabel;

        private string _partnerWindowIndicatorStyleTitleLabel;

        private string _partnerWindowMirrorIndicatorTextLabel;

        private string _partnerWindowIconIndicatorTextLabel;

        private string _partnerWindowPowerTitleLabel;

        private string _partnerWindowTogglePowerTextLabel;

        /// <summary>
        /// The IPageSetEditor that hosts this editor.
        /// </summary>
        public IPageSetEditor Editor
        {
            get => editor;
            set
            {
                // Assigning the editor it already holds raises no notification.
                if (Equals(editor, value)) return;
                editor = value;
                RaisePropertyChanged(() => Editor);
            }
        }

        private IPageSetEditor editor;

        /// <summary>
        /// Flags this editor to release any managed resources.
        /// </summary>
        public void Dispose()
        {
            // Runs the managed cleanup path, then tells the runtime that no finalizer needs to run
            // for this object.
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Re-evaluates the localizable properties.
        /// </summary>
        public void Localize()
        {
            // Each setter ignores an identical string, so calling Localize again without a locale
            // change raises no notifications.
            PartnerWindowOptionsTitleLabel = Strings.PartnerWindowOptions;
            ShowMessageWindowTextLabel = Strings.ShowMessageWindowText;
            ShowSpokenTextLabel = Strings.ShowSpokenText;
            PartnerWindowIndicatorStyleTitleLabel = Strings.PartnerWindowIndicatorStyle;
            PartnerWindowMirrorIndicatorTextLabel = Strings.PartnerWindowMirrorIndicator;
            PartnerWindowIconIndicatorTextLabel = Strings.PartnerWindowIconIndicator;
            PartnerWindowPowerTitleLabel = Strings.PartnerWindowPower;
            PartnerWindowTogglePowerTextLabel = Strings.PartnerWindowTogglePower;
        }

        /// <summary>
        /// Cleanup handler.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // With disposing false, nothing is released; Dispose() calls this with true.
            if (disposing)
            {
                // Each context is nulled after disposal, so on a repeated call the
                // null-conditional finds null and skips it.
                _globalSettingsBindingContext?.Dispose();
                _globalSettingsBindingContext = null;
                _secondaryDisplayBindingContext?.Dispose();
                _secondaryDisplayBindingContext = null;
            }
        }
    }
}
