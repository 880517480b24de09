/*
 * View model for a modal that lets the user pick an image from the camera or the picture library.
 * The commands set IsBusy and switch Source to the chosen origin. A non-null image assigned to
 * SelectedImage then resets Source, closes the modal with Ok and clears IsBusy. Cancel, or a
 * request to show the camera permission dialog, closes it with Cancel instead. Button labels are
 * localized with the culture fixed at construction.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;
using Snap.Core.Common;
using Snap.Core.Locale;
using Briteza.DataStructures;

namespace Snap.Core.ViewModels.Common
{
    public class ImageChooserViewModel : ModalViewModel, ILocalizable
    {
        protected readonly CultureInfo _localizationCulture;

        protected IBritezaImage _selectedImage;
        private string _pickCameraLabel;
        private string _pickLibraryLabel;
        private string _cancelLabel;
        private ImageChooserSource _source;
        private bool _isBusy;
        /// <summary>
        /// Starts at the minimum custom size, but the constructor immediately replaces it with the
        /// maxSize argument.
        /// </summary>
        private BritezaSize _desiredImageSize = CustomImageSizeHelper.MinCustomImageSize;

        public ImageChooserViewModel(Action<ModalResult> resultAction, BritezaSize maxSize, CultureInfo localizationCulture = null)
            : base(resultAction)
        {
            Source = ImageChooserSource.None;
            IsBusy = false;

            // The culture is captured once, so later Localize calls keep using it rather than
            // re-reading Strings.Culture.
            _localizationCulture = localizationCulture ?? Strings.Culture;

            DesiredImageSize = maxSize;

            // Localize is virtual and called from this constructor, so an override runs before a
            // derived class's constructor body and cannot rely on fields that body assigns.
            Localize();
        }

        public IBritezaImage SelectedImage
        {
            get => _selectedImage;
            set
            {
                // Equals short-circuits a repeated assignment, so the close sequence below runs
                // once per distinct image.
                if (Equals(_selectedImage, value))
                    return;
                _selectedImage = value;
                RaisePropertyChanged(() => SelectedImage);

                // Assigning null only raises the change notification; the modal stays open and
                // IsBusy is left as it is.
                if (_selectedImage != null)
                {
                    Source = ImageChooserSource.None;
                    // Source is reset to None before Close(Ok) is called, so listeners see the
                    // pick end before the result is delivered.
                    Close(ModalResult.Ok);
                    IsBusy = false;
                }
            }
        }

        public string PickCameraLabel
        {
            get => _pickCameraLabel;
            protected set
            {
                // Ordinal comparison means a notification is raised only when the label text
                // actually changes, for example when Localize yields a new string.
                if (string.Equals(_pickCameraLabel, value, StringComparison.Ordinal))
                    return;
                _pickCameraLabel = value;
                RaisePropertyChanged();
            }
        }

        public string PickLibraryLabel
        {
            get => _pickLibraryLabel;
            protected set
            {
                if (string.Equals(_pickLibraryLabel, value, StringComparison.Ordinal))
                    return;
                _pickLibraryLabel = value;
                RaisePropertyChanged();
            }
        }

        public string CancelLabel
        {
            get => _cancelLabel;
            protected set
            {
                if (string.Equals(_cancelLabel, value, StringComparison.Ordinal))
                    return;
                _cancelLabel = value;
                RaisePropertyChanged();
            }
        }

        public ImageChooserSource Source
        {
            get => _source;
            protected set
            {
                if (_source == value)
                    return;
                _source = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The desired size of the image (for custom objects)
        /// </summary>
        public BritezaSize DesiredImageSize
        {
            get => _desiredImageSize;
            protected set
            {
                if (_desiredImageSize.Equals(value))
                    return;

                _desiredImageSize = value;
                RaisePropertyChanged();
            }
        }

        public bool IsBusy
        {
            get => _isBusy;
            protected set
            {
                if (_isBusy == value)
                    return;
                _isBusy = value;
                RaisePropertyChanged();
            }
        }

        public bool ShowCameraPermissionDialog
        {
            get => _showCameraPermissionDialog;
            set
            {
                if (_showCameraPermissionDialog == value)
                    return;

                _showCameraPermissionDialog = value;
                RaisePropertyChanged();

                // Only the transition to true closes the modal, with Cancel; resetting it to false
                // does nothing further.
                if (_showCameraPermissionDialog)
                {
                    Close(ModalResult.Cancel);
                }
            }
        }

        public System.Windows.Input.ICommand OpenCameraCmd
        {
            get
            {
                return Commands.Get(
                    () =>
                    {
                        // IsBusy is set before Source, so it is already true when the Source
                        // change notification fires; SelectedImage clears it again.
                        IsBusy = true;
                        Source = ImageChooserSource.Camera;
                    }, nameof(OpenCameraCmd));
            }
        }

        public System.Windows.Input.ICommand OpenLibraryCmd
        {
            get
            {
                return Commands.Get(
                    () =>
                    {
                        IsBusy = true;
                        Source = ImageChooserSource.PictureLibrary;
                    }, nameof(OpenLibraryCmd));
            }
        }

        public System.Windows.Input.ICommand CancelCmd
        {
            get
            {
                return Commands.Get(
                () =>
                {
                    Close(ModalResult.Cancel);
                }, nameof(CancelCmd));
            }
        }

        private bool _showCameraPermissionDialog;

        private Action _actionAfterClose;

        public Action ActionAfterClose
        {
            get => _actionAfterClose;
            set
            {
                // Delegate equality compares target and method, so reassigning an equivalent
                // delegate raises no notification.
                if (Equals(_actionAfterClose, value))
                    return;
                _actionAfterClose = value;
                RaisePropertyChanged();
            }
        }

        public virtual void Localize()
        {
            PickCameraLabel = Localizer.Instance.Localize("SelectFromCameraLabel", _localizationCulture);
            PickLibraryLabel = Localizer.Instance.Localize("SelectFromLibraryLabel", _localizationCulture);
            CancelLabel = Localizer.Instance.Localize("GenericCancel", _localizationCulture);
        }
    }
}
