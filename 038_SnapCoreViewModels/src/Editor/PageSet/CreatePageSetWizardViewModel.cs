/*
 * Runs a wizard for creating a page set, with a picker page followed by a naming page. When the
 * user moves on from the picker, FactoryNextPage turns the choice into SelectedPageSet, either by
 * validating a local file or by taking the picker's selected item. It then seeds the name page
 * with that page set's friendly name. NewPageRequired compares the picker's current state with
 * SelectedPageSet, so changing the choice after going back rebuilds the name page. NewPageSetName
 * and PageSetIsTempFile expose the results.
 */
using System;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Editor.ImportExport;
using Snap.Core.ViewModels.Editor.PageSet;
using Snap.Core.Services;

namespace Snap.Core.ViewModels.Editor.PageSet
{
    public class CreatePageSetWizardViewModel : WizardViewModelBase
    {
        // View models
        private readonly CreatePageSetPickerViewModel _pickerViewModel;
        private NewPageSetNameViewModel _nameViewModel;
        /// <summary>
        /// Set only when leaving the picker; it is null before that and again after a rejected
        /// file.
        /// </summary>
        private IPageSetDescriptor _selectedPageSet;
        private bool _pageSetIsTempFile;

        public CreatePageSetWizardViewModel(IPageSetEditor editor,
            Action<ModalResult> resultAction) : base(editor, resultAction)
        {
            _pickerViewModel = new CreatePageSetPickerViewModel();

            Initialize(_pickerViewModel);
            
            Localize();
        }

        //
        // Properties
        //

        public IPageSetDescriptor SelectedPageSet
        {
            get => _selectedPageSet;
            private set
            {
                if (Equals(_selectedPageSet, value))
                {
                    return;
                }

                _selectedPageSet = value;
                RaisePropertyChanged(() => SelectedPageSet);
            }
        }

        /// <summary>
        /// Null until the name page has been created.
        /// </summary>
        public string NewPageSetName => _nameViewModel?.Name;

        public bool PageSetIsTempFile
        {
            get => _pageSetIsTempFile;
            private set
            {
                if (_pageSetIsTempFile == value)
                {
                    return;
                }

                _pageSetIsTempFile = value;
                RaisePropertyChanged(() => PageSetIsTempFile);
            }
        }

        /// <summary>
        /// Returns true only when a page set was chosen earlier, the picker is current, and one of
        /// two things holds: a non-file source now points at a different item, or the picker's
        /// local file path differs, ignoring case, from the chosen page set's path. Because
        /// &amp;&amp; binds tighter than ||, the path comparison applies for every source.
        /// </summary>
        protected override bool NewPageRequired()
        {
            // If already moved forward, and going back to the picker, and the picker source is not a file OR not the same file, we need
            // to create a new page to start fresh.
            if (SelectedPageSet != null && CurrentPage.ViewModel == _pickerViewModel && (_pickerViewModel.Source != CreatePageSetPickerViewModel.PageSetSource.File && !SelectedPageSet.Equals(_pickerViewModel.SelectedPageSet) || !string.Equals(_pickerViewModel.LocalFilePath, SelectedPageSet.FilePath, StringComparison.OrdinalIgnoreCase)))
            {
                return true;
            }

            return base.NewPageRequired();
        }

        protected override WizardPageViewModelBase FactoryNextPage()
        {
            WizardPageViewModelBase viewModel = null;
            if (CurrentPage.ViewModel == _pickerViewModel)
            {
                string pageSetName = null;
                if (_pickerViewModel.Source == CreatePageSetPickerViewModel.PageSetSource.File)
                {
                    // Reads the file's page set version; a valid file yields a descriptor, which
                    // is then marked as a temp file.
                    var validationResult = PageSetUtilities.ValidatePageSetVersion(_pickerViewModel.LocalFileStreamProvider, out var descriptor);
                    switch(validationResult)
                    {
                        case PageSetUtilities.PageSetVersionValidationResult.Valid:
                          SelectedPageSet = descriptor;
                          pageSetName = SelectedPageSet.FriendlyName;
                          PageSetIsTempFile = true;
                          break;
                        // A newer or invalid file clears the selection, shows the error on the
                        // picker and returns null, so no name page is built.
                        case PageSetUtilities.PageSetVersionValidationResult.NewerVersion:
                        case PageSetUtilities.PageSetVersionValidationResult.Invalid:
                          SelectedPageSet = null;
                          _pickerViewModel.SetFileError(validationResult);
                          return null;
                    }
                }
                else
                {
                    // Null-conditional, so with nothing selected the name page is created with a
                    // null name.
                    SelectedPageSet = _pickerViewModel?.SelectedPageSet?.Descriptor;
                    pageSetName = SelectedPageSet?.FriendlyName;
                    PageSetIsTempFile = false;
                }

                viewModel = _nameViewModel = new NewPageSetNameViewModel(pageSetName, nameof(Strings.Create));
            }

            return viewModel;
        }
    }
}
