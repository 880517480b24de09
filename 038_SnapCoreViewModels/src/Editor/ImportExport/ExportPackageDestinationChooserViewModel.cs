/*
 * A modal picker for where a page set, page bundle or user backup is exported, built on
 * ModalEnumPickerViewModel over the caller's ordered array of destinations. A nested converter
 * turns each destination into a label that depends on the export type. It throws for combinations
 * that the type does not support, so the caller's array must contain only valid ones. The
 * descriptor constructors chain to the type constructor and then store the page set or user so the
 * caller can read it back from the result.
 */
using System;
using System.Globalization;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Services;
using MvvmCross.Converters;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Editor.ImportExport
{
    public class ExportPackageDestinationChooserViewModel : ModalEnumPickerViewModel<ExportDestination>
    {
        /// <summary>
        /// One-way converter used by the base picker to label each enum value according to the
        /// export type captured at construction.
        /// </summary>
        private class ExportDestinationLabelConverter : IMvxValueConverter
        {
            private readonly ImportExportType _type;

            public ExportDestinationLabelConverter(ImportExportType type)
            {
                _type = type;
            }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // The value is cast directly, so anything other than an ExportDestination throws
                // an invalid cast.
                var destination = (ExportDestination)value;

                // Pages accept Local, Share and the remaining upload destination; ShareSync
                // throws, and unlisted values give null.
                if (_type == ImportExportType.Pages)
                {
                    return destination switch
                    {
                        ExportDestination.Local => Strings.ExportPagesLocal,
                        ExportDestination.MyTobiiPeltemex => Strings.ExportPagesMyTobiiPeltemex,
                        ExportDestination.Share => Strings.ExportPagesShare,
                        ExportDestination.ShareSync =>
                            throw new ArgumentException("Share sync is not valid for pages", nameof(destination)),
                        _ => null,
                    };
                }
                // Page sets support all four destinations, each with its own label.
                if (_type == ImportExportType.PageSet)
                {
                    return destination switch
                    {
                        ExportDestination.Local => Strings.ExportPageSetLocal,
                        ExportDestination.MyTobiiPeltemex => Strings.ExportPageSetMyTobiiPeltemex,
                        ExportDestination.Share => Strings.ExportPageSetSendCopy,
                        ExportDestination.ShareSync => Strings.ExportPageSetShareSync,
                        _ => null,
                    };
                }
                // User backups support Local and the upload destination only; both share
                // destinations throw.
                if (_type == ImportExportType.User)
                {
                    switch (destination)
                    {
                        case ExportDestination.Local:
                            return Strings.UserBackupDestination_Local;
                        case ExportDestination.MyTobiiPeltemex:
                            return Strings.UserBackupDestination_myTobiiPeltemex;
                        case ExportDestination.Share:
                        case ExportDestination.ShareSync:
                            // User backups can only go to Local or MyTobiiPeltemex.
                            throw new ArgumentException("Share is not valid for user backups", "destination");
                    }
                }

                // Reached for an unlisted export type or for a user destination not covered by the
                // switch.
                return null;
            }

            /// <summary>
            /// Labels are display-only, so converting back always yields null.
            /// </summary>
            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return null;
            }
        }


        #region FIELDS
        private ExportDestination _destination;
        private string _cancelLabel;
        #endregion FIELDS

        /// <summary>
        /// Uses the PageSet type for labels. PageSet is assigned only after the chained
        /// constructor, including Localize, has finished.
        /// </summary>
        public ExportPackageDestinationChooserViewModel(
            IPageSetDescriptor pageSetDescriptor,
            ExportDestination[] orderedDestinationOptions,
            Action<ModalResult> resultAction)
            : this(ImportExportType.PageSet, orderedDestinationOptions, resultAction)
        {
            PageSet = pageSetDescriptor;
        }

        /// <summary>
        /// Uses the User type for labels, so the destination array must not contain Share or
        /// ShareSync.
        /// </summary>
        public ExportPackageDestinationChooserViewModel(
            IUserDescriptor userDescriptor,
            ExportDestination[] orderedDestinationOptions,
            Action<ModalResult> resultAction)
            : this(ImportExportType.User, orderedDestinationOptions, resultAction)
        {
            User = userDescriptor;
        }

        public ExportPackageDestinationChooserViewModel(
            ImportExportType type,
            ExportDestination[] orderedDestinationOptions,
            Action<ModalResult> resultAction)
            : base(null, "Destination", resultAction, orderedDestinationOptions, new ExportDestinationLabelConverter(type))
        {
            // Localize runs once here to fill CancelLabel; callers re-run it when the language
            // changes.
            Localize();
        }

        public IUserDescriptor User { get; }
        
        public IPageSetDescriptor PageSet { get; }

        public ExportDestination Destination
        {
            get => _destination;
            set
            {
                if (_destination == value)
                {
                    return;
                }

                _destination = value;
                RaisePropertyChanged(nameof(Destination));
            }
        }

        public string CancelLabel
        {
            get => _cancelLabel;
            protected set
            {
                if (string.Equals(_cancelLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _cancelLabel = value;
                RaisePropertyChanged(nameof(CancelLabel));
            }
        }

        #region METHODS
        public override void Localize() 
        {
            base.Localize();
            // The cancel button label is refreshed together with the base picker's localized text.
            CancelLabel = Strings.GenericCancel;
        }
        #endregion METHODS
    }
}
