/*
 * Shows the page picker as a wizard step and enables Next only while at least one page is
 * selected. It does this by listening to the picker's SelectedPages collection. The step title key
 * is chosen from the export destination. Disposal unsubscribes from the collection, disposes the
 * picker and clears it, so SelectedPages then returns null.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Editor.Page
{
    public class ExportPagesPickerViewModel : WizardPageViewModelBase
    {
        private PagesPickerViewModel _pagesPickerViewModel;

        /// <summary>
        /// Passes a title key chosen from the destination to the main constructor; the license
        /// check stays at its default of false.
        /// </summary>
        public ExportPagesPickerViewModel(ExportDestination destination, IPageSetEditor editor, IEnumerable<Guid>? initialSelection = null) : this(
            GetTitleKey(destination), editor, initialSelection)
        {
        }

        public ExportPagesPickerViewModel(string? titleKey, IPageSetEditor editor, IEnumerable<Guid>? initialSelection = null, bool checkLicense = false) : base(titleKey, false)
        {
            // The subscription must exist before any selection changes, or NextEnabled would stop
            // following the selection.
            PagesPickerViewModel = new PagesPickerViewModel(editor, initialSelection, checkLicense);
            ((INotifyCollectionChanged)PagesPickerViewModel.SelectedPages).CollectionChanged += SelectedPagesOnCollectionChanged;

            // An initialSelection may already fill SelectedPages without raising CollectionChanged
            // here, so NextEnabled is set once by hand.
            NextEnabled = PagesPickerViewModel.SelectedPages.Count > 0;

            Localize();
        }

        public PagesPickerViewModel PagesPickerViewModel
        {
            get => _pagesPickerViewModel;

            private set
            {
                // ReSharper disable once ArrangeStaticMemberQualifier
                if (Equals(_pagesPickerViewModel, value))
                {
                    return;
                }

                _pagesPickerViewModel = value;
                // SelectedPages is read through the picker, so replacing the picker also changes
                // SelectedPages for bindings.
                RaisePropertyChanged(() => SelectedPages);
                RaisePropertyChanged(() => PagesPickerViewModel);
            }
        }

        public ReadOnlyObservableCollection<PageInfo>? SelectedPages => PagesPickerViewModel?.SelectedPages;

        public Task SelectPagesAsync(IEnumerable<Guid> selectedPages)
        {
            return PagesPickerViewModel.SelectPagesAsync(selectedPages);
        }

        /// <summary>
        /// The unsubscribe reads PagesPickerViewModel directly, so it has to run before the picker
        /// is set to null.
        /// </summary>
        protected override void UnconventionalDispose(bool disposing)
        {
            if (disposing)
            {
                ((INotifyCollectionChanged)PagesPickerViewModel.SelectedPages).CollectionChanged -= SelectedPagesOnCollectionChanged;
                PagesPickerViewModel?.UnconventionalDispose();
                PagesPickerViewModel = null;
            }

            base.UnconventionalDispose(disposing);
        }

        private void SelectedPagesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Example: removing the last selected page makes Count 0, which disables Next; adding
            // one enables it again.
            NextEnabled = PagesPickerViewModel.SelectedPages.Count > 0;
        }

        private static string GetTitleKey(ExportDestination destination)
        {
            switch (destination)
            {
                case ExportDestination.Local:
                    return "ExportPagesLocalTitle";
                case ExportDestination.MyTobiiPeltemex:
                    return "ExportPagesMyTobiiPeltemexTitle";
                case ExportDestination.Share:
                    return "SharePagesTitle";
            }

            // Any destination not listed above, such as ShareSync, gives a null title key.
            return null;
        }
    }
}
