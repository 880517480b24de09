/*
 * Backs the About section of the system settings editor. The constructor fills fixed values from
 * the application info, device and an optional accessory, builds three commands, starts a
 * background load of licensed options and update availability, and then calls Localize to set the
 * translatable titles. Services are resolved through CoreIoc, some lazily through cached
 * properties. Each dialog command keeps its dialog view model in a field so that the dialog's
 * close callback can close that same instance and then clear the field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.ProductManagement.Snap;
using Snap.Core.Services;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Editor.Common;
using Briteza.Device;

namespace Snap.Core.ViewModels.Editor.SystemSettings
{
    /// <summary>
    /// Labels are raised through SetProperty so bound views update. Values that come from the app
    /// or device are get-only and are set once in the constructor.
    /// </summary>
    public class SystemSettingsAboutViewModel : SnapViewModelBase, IEditorViewModel
    {
        /// <summary>
        /// The number of presses PowerUserPressedCommand needs before it toggles. The counter
        /// resets on each toggle, so the fifth press switches power-user mode and the tenth
        /// switches it back.
        /// </summary>
        private const int TogglePowerUserClicks = 5;

        private readonly Briteza.Device.OperatingSystem _operatingSystem = CoreIoc.Provider.Resolve<IDevice>().GetInfo().OperatingSystem;
        /// <summary>
        /// Handed to FireAndForget for the background update and licensing load started by the
        /// constructor.
        /// </summary>
        private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<SystemSettingsAboutViewModel>>();

        private IDialogPresenter _dialogPresenter;
        private string _titleLabel;
        private string _nameTitleLabel;
        private string _versionTitleLabel;
        private string _deviceNameTitleLabel;
        private string _accessoryTitleLabel;
        private string _eanTitleLabel;
        private string _updateTitleLabel;
        private bool _updateAvailable;
        private string _learnMoreUpdateLabel;
        private SystemSettingsFeedbackDialogViewModel _feedbackDialogViewModel;
        /// <summary>
        /// Counts presses since the last toggle. Presses made while there is no page set user are
        /// not counted.
        /// </summary>
        private int _powerUserClickCount;
        private SnapProductHelper _SnapProductHelper;
        private string _licensedOptionsTitleLabel;
        private string _licensedOptionsLabel;
        private string _attributionsTitleLabel;
        private string _danishAttributionLabel;
        private string _updateAvailableLabel;
        private SnapUpdateDialogViewModel _updateDialogViewModel;
        private string _feedbackTitle;
        private string _sendFeedbackLabel;
        private Services.IWebConnectionStatusService _webConnectionStatusService;
        private IPageSetEditor _editor;

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemSettingsAboutViewModel"/> class.
        /// </summary>
        /// <param name="editor">The editor.</param>
        public SystemSettingsAboutViewModel(IPageSetEditor editor)
        {
            Editor = editor;

            IApplicationInfo applicationInfo = CoreIoc.Provider.Resolve<IApplicationInfo>();

            NameLabel = applicationInfo.GetLocalizedApplicationName();
            VersionLabel = applicationInfo.GetVersion().ToString();
            DeviceName = CoreIoc.Provider.Resolve<IDevice>().GetInfo().Name;

            // In a pre-production build, the version text is inserted into
            // PreReleaseVersionFormat. Other release phases show the plain version string.
            if (CoreIoc.Provider.Resolve<IApplicationInfo>().GetAppBuildProperties().ReleasePhase == ReleasePhase.PreProduction)
            {
                VersionLabel = string.Format(Strings.PreReleaseVersionFormat, VersionLabel);
            }

            EanLabel = applicationInfo.GetEan();

            // Show Midas serial number and firmware version if available
            if (CoreIoc.Provider.TryResolve<IMidasHardwareAccessory>(out IMidasHardwareAccessory midasAccessory) && midasAccessory.HardwareAccessoryInfo != null)
            {
                // AccessoryInfo stays null when no accessory is registered or it has no
                // HardwareAccessoryInfo.
                string serialNumber = midasAccessory.HardwareAccessoryInfo.SerialNumber;
                string firmwareVersion = midasAccessory.FirmwareVersion;

                AccessoryInfo = string.Format(Strings.Midas_AccessoryInfoFormat, serialNumber, firmwareVersion);
            }

            // Each execution creates a new update dialog view model. Its result callback closes
            // the dialog through the field and then clears the field.
            LearnMoreUpdateCommand = new MvxCommand(() =>
            {
                _updateDialogViewModel = new SnapUpdateDialogViewModel(result =>
                {
                    DialogPresenter.CloseDialog(_updateDialogViewModel);
                    _updateDialogViewModel = null;
                });
                var dialogInfo = new StandardDialogInfo(_updateDialogViewModel);
                DialogPresenter.ShowDialog(dialogInfo);
            });

            SendFeedbackCommand = new MvxCommand(() =>
            {
                // When offline, a UI notification is queued and no dialog is created.
                if (!WebConnectionStatusService.IsWebConnectionAvailable())
                {
                    CoreIoc.Provider.Resolve<IUINotificationPublishingService>().QueueNotification(UINotification.Create(Strings.SendFeedbackErrorNoConnection));
                    return;
                }

                // Editor and its PageSet are dereferenced without a null check here, unlike in the
                // power-user command. They must be set before this command runs, or a
                // NullReferenceException is thrown.
                _feedbackDialogViewModel = new SystemSettingsFeedbackDialogViewModel(Editor.PageSet.ContentIdentifier, Editor.PageSet.SchemaVersion, result =>
                {
                    DialogPresenter.CloseDialog(_feedbackDialogViewModel);
                    _feedbackDialogViewModel = null;
                });
                var dialogInfo = new StandardDialogInfo(_feedbackDialogViewModel);
                DialogPresenter.ShowDialog(dialogInfo);
            });

            PowerUserPressedCommand = new MvxCommand(() =>
            {
                // With no editor, page set or user, the press returns before the counter is
                // incremented.
                if (Editor?.PageSet?.User == null)
                {
                    return;
                }

                _powerUserClickCount += 1;

                if (_powerUserClickCount < TogglePowerUserClicks)
                {
                    return;
                }

                // The counter is reset before the toggle, so the next cycle again needs the full
                // number of presses. The flag lives in the global settings, not in this view
                // model.
                _powerUserClickCount = 0;
                IGlobalSettings globalSettings = CoreIoc.Provider.Resolve<IGlobalSettings>();

                globalSettings.PowerUser.IsEnabled = !globalSettings.PowerUser.IsEnabled;
            });

            // Load asynchronously all the data that requires I/O operations
            InitializeUpdateUi().FireAndForget(_logger);

            // Localize is public and reads every title from Strings. Calling it again refreshes
            // the titles, but not the get-only values set above.
            Localize();
        }        

        private SnapProductHelper SnapProductHelper
        {
            // The helper is resolved on first use and cached in the backing field. DialogPresenter
            // and WebConnectionStatusService below follow the same pattern.
            get => _SnapProductHelper ?? (_SnapProductHelper = CoreIoc.Provider.Resolve<SnapProductHelper>());
        }

        private IDialogPresenter DialogPresenter
        {
            get => _dialogPresenter ?? (_dialogPresenter = CoreIoc.Provider.Resolve<IDialogPresenter>());
        }

        private IWebConnectionStatusService WebConnectionStatusService
        {
            get => _webConnectionStatusService ?? (_webConnectionStatusService = CoreIoc.Provider.Resolve<IWebConnectionStatusService>());
        }

        public string TitleLabel
        {
            get => _titleLabel;
            private set => this.SetProperty(ref _titleLabel, value, nameof(TitleLabel));
        }

        public string NameTitleLabel
        {
            get => _nameTitleLabel;
            private set => this.SetProperty(ref _nameTitleLabel, value, nameof(NameTitleLabel));
        }

        /// <summary>
        /// Set only in the constructor and raises no change notification. The same holds for
        /// EanLabel, VersionLabel, DeviceName and AccessoryInfo.
        /// </summary>
        public string NameLabel { get; }

        public string VersionTitleLabel
        {
            get => _versionTitleLabel;
            private set => this.SetProperty(ref _versionTitleLabel, value, nameof(VersionTitleLabel));
        }

        public string DeviceNameTitleLabel
        {
            get => _deviceNameTitleLabel;
            private set => this.SetProperty(ref _deviceNameTitleLabel, value, nameof(DeviceNameTitleLabel));
        }

        public string AccessoryTitleLabel
        {
            get => _accessoryTitleLabel;
            private set => this.SetProperty(ref _accessoryTitleLabel, value, nameof(AccessoryTitleLabel));
        }

        public string EanTitleLabel
        {
            get => _eanTitleLabel;
            private set => this.SetProperty(ref _eanTitleLabel, value, nameof(EanTitleLabel));
        }

        public string EanLabel { get; }

        public string VersionLabel { get; }
        public string DeviceName { get; }

        public string AccessoryInfo { get; }

        public string UpdateTitleLabel
        {
            get => _updateTitleLabel;
            private set => this.SetProperty(ref _updateTitleLabel, value, nameof(UpdateTitleLabel));
        }

        public string UpdateAvailableLabel
        {
            get => _updateAvailableLabel;
            private set => this.SetProperty(ref _updateAvailableLabel, value, nameof(UpdateAvailableLabel));
        }

        public string LearnMoreUpdateLabel
        {
            get => _learnMoreUpdateLabel;
            private set => this.SetProperty(ref _learnMoreUpdateLabel, value, nameof(LearnMoreUpdateLabel));
        }

        public bool UpdateAvailable
        {
            get => _updateAvailable;
            private set => this.SetProperty(ref _updateAvailable, value, nameof(UpdateAvailable));
        }

        public IMvxCommand LearnMoreUpdateCommand { get; }

        public string LicensedOptionsTitleLabel
        {
            get => _licensedOptionsTitleLabel;
            private set => this.SetProperty(ref _licensedOptionsTitleLabel, value, nameof(LicensedOptionsTitleLabel));
        }

        /// <summary>
        /// Not set by Localize. InitializeUpdateUi fills it asynchronously, so it is null until
        /// that load completes.
        /// </summary>
        public string LicensedOptionsLabel
        {
            get => _licensedOptionsLabel;
            private set => this.SetProperty(ref _licensedOptionsLabel, value, nameof(LicensedOptionsLabel));
        }

        public string AttributionsTitleLabel
        {
            get => _attributionsTitleLabel;
            private set => this.SetProperty(ref _attributionsTitleLabel, value, nameof(AttributionsTitleLabel));
        }

        public string DanishAttributionLabel
        {
            get => _danishAttributionLabel;
            private set => this.SetProperty(ref _danishAttributionLabel, value, nameof(DanishAttributionLabel));
        }

        public string FeedbackTitle
        {
            get => _feedbackTitle;
            private set => this.SetProperty(ref _feedbackTitle, value, nameof(FeedbackTitle));
        }

        public string SendFeedbackLabel
        {
            get => _sendFeedbackLabel;
            private set => this.SetProperty(ref _sendFeedbackLabel, value, nameof(SendFeedbackLabel));
        }

        public IMvxCommand SendFeedbackCommand { get; }

        public MvxCommand PowerUserPressedCommand { get; }

        /// <summary>
        /// Unlike the other properties, this one has a public setter. The commands read it when
        /// they execute, so a later change affects the dialogs they open.
        /// </summary>
        public IPageSetEditor Editor
        {
            get => _editor;
            set => this.SetProperty(ref _editor, value, nameof(Editor));
        }

        /// <inheritdoc />
        public void Localize()
        {
            TitleLabel = Strings.AboutTitle;
            NameTitleLabel = Strings.Name;
            VersionTitleLabel = Strings.VersionTitle;
            DeviceNameTitleLabel = Strings.DeviceHeaderLabel;
            AccessoryTitleLabel = Strings.Accessory;
            EanTitleLabel = Strings.EanTitle;
            UpdateTitleLabel = Strings.GenericUpdate;
            UpdateAvailableLabel = Strings.AppUpdateAvailable;
            LearnMoreUpdateLabel = Strings.LearnMore;
            LicensedOptionsTitleLabel = Strings.LicensedOptionsTitle;
            AttributionsTitleLabel = Strings.AttributionsTitle;
            DanishAttributionLabel = Strings.DanishAttribution;
            FeedbackTitle = Strings.AppFeedbackTitle;
            SendFeedbackLabel = Strings.SendFeedback;
        }

        #region Update functions

        /// <summary>
        /// The licensed options are loaded first and the update check second. If the licensing load
        /// throws, the update check never runs. If no IAppUpdateService is registered,
        /// UpdateAvailable keeps its default of false.
        /// </summary>
        private async Task InitializeUpdateUi()
        {
            LicensedOptionsLabel = await GetLicensedOptionsString();

            if (CoreIoc.Provider.TryResolve<IAppUpdateService>(out IAppUpdateService appUpdateService))
            {
                bool isUpdateAvailable = await appUpdateService.IsUpdateAvailableAsync();
                UpdateAvailable = isUpdateAvailable;
            }
        }

        /// <summary>
        /// Builds a comma-separated list of licensed product names. None and SPLink are skipped, as
        /// are products whose name is null or whitespace. For example, three products whose names
        /// map to "A", "" and "B" give "A, B". An empty product list gives an empty string.
        /// </summary>
        private async Task<string> GetLicensedOptionsString()
        {
            StringBuilder licensedOptionsString = new StringBuilder();
            List<SnapProduct> licensedOptionsProducts = await GetLicensedOptionsProducts();
            foreach (SnapProduct product in licensedOptionsProducts)
            {
                switch (product)
                {
                    case SnapProduct.None:
                    case SnapProduct.SPLink:
                        break;
                    default:
                        string productName = SnapProductHelper.SnapProductToProductName(product);
                        if (!string.IsNullOrWhiteSpace(productName))
                        {
                            // The separator is added only when something has already been written.
                            // This avoids a leading ", " even when earlier products were skipped.
                            if (licensedOptionsString.Length > 0)
                            {
                                licensedOptionsString.Append(", ");
                            }

                            licensedOptionsString.Append(productName);
                        }

                        break;
                }
            }

            return licensedOptionsString.ToString();
        }

        /// <summary>
        /// Queries every identifier from the device product source one after another, awaiting each
        /// lookup before starting the next. Only enabled products are kept, in the order of
        /// ProductIdentifiers. A failing lookup ends the whole load with that exception.
        /// </summary>
        private async Task<List<SnapProduct>> GetLicensedOptionsProducts()
        {
            List<SnapProduct> snapProducts = new List<SnapProduct>();

            SnapBritezaDeviceProductSource deviceProductSource = CoreIoc.Provider.Resolve<SnapBritezaDeviceProductSource>();

            foreach (string productId in deviceProductSource.ProductIdentifiers)
            {
                var productInfo = await deviceProductSource.GetProductInfoAsync(productId);

                if (productInfo.Enabled)
                {
                    // The identifier of the device product is mapped to a SnapProduct by the
                    // helper. GetLicensedOptionsString then filters out the mapped values it does
                    // not display.
                    snapProducts.Add(SnapProductHelper.BritezaProductIdToSnapProduct(productId));
                }
            }

            return snapProducts;
        }

        #endregion
    }
}
