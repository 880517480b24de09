/*
 * Builds the list of applications shown in a launch-application whitelist editor and keeps their
 * text in the current language. The constructor creates the list and resolves one checkmark image
 * from the resource service, then fills the list with twelve entries in a fixed order. Every entry
 * shares that one image. The list is exposed read-only. Localize refreshes the base view model and
 * then each entry, so a language change reaches every row.
 */
using System.Collections.Generic;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Common;
using Briteza.Device;

namespace Snap.Core.ViewModels.Editor.Common.Command
{
    /// <summary>
    /// A localizable property view model whose value type is WhitelistApplicationItem. The
    /// constructor passes null for the base constructor's last two arguments.
    /// </summary>
    public class LaunchApplicationWhitelistViewModel : LocalizablePropertyViewModel<WhitelistApplicationItem>
    {
        /// <summary>
        /// A single image instance shared by every item the factory creates. It must be set before
        /// the list is populated.
        /// </summary>
        private readonly IBritezaImage _checkmarkImage;
        /// <summary>
        /// The order of the Add calls is the order the applications appear in this list.
        /// </summary>
        private readonly List<WhitelistApplicationItem> _whitelistApplications;

        public LaunchApplicationWhitelistViewModel(object ownerInstance, string propertyName)
            : base(ownerInstance, propertyName, null, null)
        {
            // The list and the image must both exist before PopulateWhitelistApplications runs.
            // Otherwise Add would hit a null list, or the items would be built with a null
            // checkmark image.
            _whitelistApplications = new List<WhitelistApplicationItem>();
            _checkmarkImage = CoreIoc.Provider.Resolve<IResourceService>().GetImage("Selected_TwoColors.emf");
            PopulateWhitelistApplications();
        }

        /// <summary>
        /// Hands out the backing list itself, not a copy, typed so callers cannot add or remove
        /// through this property.
        /// </summary>
        public IReadOnlyList<WhitelistApplicationItem> WhitelistApplications => _whitelistApplications;

        /// <summary>
        /// Runs the base localization first and then re-localizes each item, because the items hold
        /// their own localized text.
        /// </summary>
        public override void Localize()
        {
            base.Localize();

            foreach (var whiteListAppLocalizer in _whitelistApplications)
            {
                whiteListAppLocalizer.Localize();
            }
        }

        /// <summary>
        /// Fills the list with the full application set through PopulateAllWhitelistApplications.
        /// The device is not checked.
        /// </summary>
        private void PopulateWhitelistApplications()
        {
            PopulateAllWhitelistApplications();
        }

        private void PopulateWindowsWhitelistApplications(DeviceInfo deviceInfo)
        {
            if (BritezaDeviceHelper.IsGibbonGazeDevice())
            {
                PopulateGibbonGazeWhitelistApplications();
                return;
            }

            PopulateGenericPcWhitelistApplications();
        }

        /// <summary>
        /// Adds twelve entries, Pictures first and Email last. Reordering these lines changes the
        /// display order.
        /// </summary>
        private void PopulateAllWhitelistApplications()
        {
            _whitelistApplications.Add(FactoryWhitelistApplicationItem(WhitelistApplication.Pictures));
            _whitelistApplications.Add(FactoryWhitelistApplicationItem(WhitelistApplication.InternetExplorer));
            _whitelistApplications.Add(FactoryWhitelistApplicationItem(WhitelistApplication.Music));
            _whitelistApplications.Add(FactoryWhitelistApplicationItem(WhitelistApplication.Store));
            _whitelistApplications.Add(FactoryWhitelistApplicationItem(WhitelistApplication.VideoCall));
            _whitelistApplications.Add(FactoryWhitelistApplicationItem(WhitelistApplication.VideoPlayer));
            _whitelistApplications.Add(FactoryWhitelistApplicationItem(WhitelistApplication.Videos));
            _whitelistApplications.Add(FactoryWhitelistApplicationItem(WhitelistApplication.Weather));
            _whitelistApplications.Add(FactoryWhitelistApplicationItem(WhitelistApplication.Calculator));
            _whitelistApplications.Add(FactoryWhitelistApplicationItem(WhitelistApplication.CalendarCxe));
            _whitelistApplications.Add(FactoryWhitelistApplicationItem(WhitelistApplication.Maps));
            _whitelistApplications.Add(FactoryWhitelistApplicationItem(WhitelistApplication.Email));
        }

        private void PopulateGibbonGazeWhitelistApplications()
        {
            _whitelistApplications.Add(FactoryWhitelistApplicationItem(WhitelistApplication.Pictures));
            _whitelistApplications.Add(FactoryWhitelistApplicationItem(WhitelistApplication.InternetExplorer));
            _whitelistApplications.Add(FactoryWhitelistApplicationItem(WhitelistApplication.Music));
            _whitelistApplications.Add(FactoryWhitelistApplicationItem(WhitelistApplication.Store));
            _whitelistApplications.Add(FactoryWhitelistApplicationItem(WhitelistApplication.VideoCall));
            _whitelistApplications.Add(FactoryWhitelistApplicationItem(WhitelistApplication.VideoPlayer));
            _whitelistApplications.Add(FactoryWhitelistApplicationItem(WhitelistApplication.Videos));
            _whitelistApplications.Add(FactoryWhitelistApplicationItem(WhitelistApplication.Weather));
            _whitelistApplications.Add(FactoryWhitelistApplicationItem(WhitelistApplication.Calculator));
            _whitelistApplications.Add(FactoryWhitelistApplicationItem(WhitelistApplication.CalendarCxe));
            _whitelistApplications.Add(FactoryWhitelistApplicationItem(WhitelistApplication.Maps));
            _whitelistApplications.Add(FactoryWhitelistApplicationItem(WhitelistApplication.Email));
        }

        private void PopulateGenericPcWhitelistApplications()
        {
            _whitelistApplications.Add(FactoryWhitelistApplicationItem(WhitelistApplication.InternetExplorer));
            _whitelistApplications.Add(FactoryWhitelistApplicationItem(WhitelistApplication.Music));
            _whitelistApplications.Add(FactoryWhitelistApplicationItem(WhitelistApplication.Pictures));
            _whitelistApplications.Add(FactoryWhitelistApplicationItem(WhitelistApplication.Email));
        }

        private void PopulateIosWhitelistApplications()
        {
            _whitelistApplications.Add(FactoryWhitelistApplicationItem(WhitelistApplication.Pictures));
            _whitelistApplications.Add(FactoryWhitelistApplicationItem(WhitelistApplication.Email));
        }

        /// <summary>
        /// Pairs the application value with the shared checkmark image, so every item points at the
        /// same image instance.
        /// </summary>
        private WhitelistApplicationItem FactoryWhitelistApplicationItem(WhitelistApplication application)
        {
            return new WhitelistApplicationItem(application, _checkmarkImage);
        }
    }
}
