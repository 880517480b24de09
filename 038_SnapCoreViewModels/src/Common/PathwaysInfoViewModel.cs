namespace Snap.Core.ViewModels.Common
{
    using System;

    using Microsoft.Extensions.Logging;
    using MvvmCross.Commands;
    using MvvmCross.ViewModels;

    using Snap.Core.Common;
    using Snap.Core.Ioc;
    using Snap.Core.Locale;
    using Snap.Core.Services;
    using Snap.Core.Utilities;

    /// <summary>
    /// View model providing the ability to provide a description of the option to install Pathways.
    /// </summary>
    public sealed class PathwaysInfoViewModel : MvxViewModel
    {
        /// <summary>
        /// Used only to report faults from the fire-and-forget launch task.
        /// </summary>
        private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<PathwaysInfoViewModel>>();

        private string _title;
        private IBritezaImage _pathwaysImage;
        private string _description;
        private string _downLoad;

        /// <summary>
        /// Initializes a new instance of the <see cref="PathwaysInfoViewModel"/> class.
        /// </summary>
        public PathwaysInfoViewModel()
        {
            var resourceService = CoreIoc.Provider.Resolve<IResourceService>();

            // Loaded once here. Localize does not reload it.
            PathwaysImage = resourceService.GetImage("PathwaysCoreFirstLogo.png");

            // The command returns at once because the launch task is not awaited. FireAndForget is
            // handed the logger for that task.
            DownloadCommand = new MvxCommand(() =>
                CoreIoc
                    .Provider
                    .Resolve<SnapApplication>()
                    .LaunchStaticUri(SnapStaticUri.GetPathways)
                    .FireAndForget(_logger));

            // Can be called again after a language change, since each setter raises a notification
            // when its text changes.
            Localize();
        }

        /// <summary>
        /// Gets the title text for the <see cref="PathwaysInfoViewModel"/>.
        /// </summary>
        public string TitleText
        {
            get => _title;
            private set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal))
                {
                    return;
                }

                _title = value;

                RaisePropertyChanged(() => TitleText);
            }
        }

        /// <summary>
        /// Gets the pathways image property.
        /// </summary>
        public IBritezaImage PathwaysImage
        {
            get => _pathwaysImage;
            private set
            {
                if (Equals(_pathwaysImage, value))
                {
                    return;
                }

                _pathwaysImage = value;

                RaisePropertyChanged(() => PathwaysImage);
            }
        }

        /// <summary>
        /// Gets the description text property for the information panel.
        /// </summary>
        public string DescriptionText
        {
            get => _description;
            private set
            {
                if (string.Equals(_description, value, StringComparison.Ordinal))
                {
                    return;
                }

                _description = value;

                RaisePropertyChanged(() => DescriptionText);
            }
        }

        /// <summary>
        /// Gets the download text.
        /// </summary>
        public string DownloadText
        {
            get => _downLoad;
            private set
            {
                if (string.Equals(_downLoad, value, StringComparison.Ordinal))
                {
                    return;
                }

                _downLoad = value;

                RaisePropertyChanged(() => DownloadText);
            }
        }

        /// <summary>
        /// Gets the download command.
        /// </summary>
        public IMvxCommand DownloadCommand { get; }

        /// <summary>
        /// Captures the localized strings.
        /// </summary>
        public void Localize()
        {
            TitleText = Strings.Pathways;
            DescriptionText = Strings.PathwaysDescription2;
            DownloadText = Strings.SnapUriType_GetPathways;
        }
    }
}
