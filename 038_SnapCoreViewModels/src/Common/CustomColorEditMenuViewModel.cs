/*
 * Modal menu for one custom color entry that offers Delete or Cancel. ConfirmDeleteCommand closes
 * with Ok and CancelCommand with Cancel. The owner receives the result through the callback given
 * to the constructor and reads CustomColorToEdit to learn which entry was acted on; the menu
 * itself deletes nothing.
 */
using System;

using MvvmCross.Commands;

using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;

namespace Snap.Core.ViewModels.Common
{
    public class CustomColorEditMenuViewModel : ModalViewModel, ILocalizable
    {
        private string _deleteColor;
        private string _cancel;

        public CustomColorEditMenuViewModel(IColorInfo customColorToEdit, Action<ModalResult> resultAction)
            : base(resultAction)
        {
            // Stored as given; the owner checks its type and value when the menu closes.
            CustomColorToEdit = customColorToEdit;
            IResourceService resourceService = CoreIoc.Provider.Resolve<IResourceService>();
            // The delete icon is loaded once per menu.
            DeleteImage = resourceService.GetImage("delete.emf");
            Localize();
        }

        public IColorInfo CustomColorToEdit { get; }

        public string DeleteColorLabel
        {
            get => _deleteColor;
            private set
            {
                if (string.Equals(_deleteColor, value, StringComparison.Ordinal))
                {
                    return;
                }

                _deleteColor = value;
                RaisePropertyChanged(nameof(DeleteColorLabel));
            }
        }

        public string CancelLabel
        {
            get => _cancel;
            private set
            {
                if (string.Equals(_cancel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _cancel = value;
                RaisePropertyChanged(nameof(CancelLabel));
            }
        }

        public IBritezaImage DeleteImage { get; }

        /// <summary>
        /// Ok is the owner's signal to delete the color.
        /// </summary>
        public IMvxCommand ConfirmDeleteCommand => Commands.Get(() => Close(ModalResult.Ok));
        
        /// <summary>
        /// Cancel leaves the color in place.
        /// </summary>
        public IMvxCommand CancelCommand => Commands.Get(() => Close(ModalResult.Cancel));

        /// <summary>
        /// Fills the button labels from Strings; call it again after a language change to refresh
        /// them.
        /// </summary>
        public void Localize()
        {
            DeleteColorLabel = Strings.GenericDelete;
            CancelLabel = Strings.GenericCancel;
        }
    }
}
