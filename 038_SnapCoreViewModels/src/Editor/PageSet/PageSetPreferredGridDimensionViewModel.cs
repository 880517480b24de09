/*
 * Presents a page set's preferred grid sizes as an editable list. The editor is bound one way to
 * its page set, and the page set to its preferred-dimension collection. A second collection
 * mirrors that one item for item and ends with a default "ghost" entry, which the view can show as
 * an add button. Adding and deleting never edit the collection here. Each goes through a dialog
 * and, on confirmation, queues an operation from the page set on the editor's editing context.
 * Changes to the source collection reach the mirror through the CollectionChanged handler.
 */
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Common;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Input;
using PropertyChanged;

namespace Snap.Core.ViewModels.Editor.PageSet
{
    public class PageSetPreferredGridDimensionViewModel : SnapViewModelBase, IDisposable, IParentEditorViewModel
    {
        /// <summary>
        /// Maps the editor's PageSet onto this view model's PageSet, whose setter opens the second
        /// binding below. Together they chain editor to page set to preferred dimensions.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<PageSetPreferredGridDimensionViewModel, IPageSetEditor>
            EditorBindingDescription = new SimpleOneWayBindingDescription<
                PageSetPreferredGridDimensionViewModel, IPageSetEditor>
            {
                { vm => vm.PageSet, m => m.PageSet }
            };

        private static readonly SimpleOneWayBindingDescription<PageSetPreferredGridDimensionViewModel, IPageSet>
            PageSetBindingDescription = new SimpleOneWayBindingDescription<
                PageSetPreferredGridDimensionViewModel, IPageSet>
            {
                { vm => vm.PageSetPreferredGridDimensions, m => m.PreferredGridDimensions }
            };

        /// <summary>
        /// Page set captured at construction. Delete and add operations always target this one,
        /// even if the bound PageSet later changes.
        /// </summary>
        private readonly IPageSet _currentPageSet;        
        private readonly IDialogPresenter _dialogPresenter;
        private readonly string _parentTitleKey;
        private readonly string _titleKey;

        private IPageSetEditor _editor;
        private SimpleOneWayBindingContext<PageSetPreferredGridDimensionViewModel, IPageSetEditor> _editorBindingContext;

        private IPageSet _pageSet;
        private SimpleOneWayBindingContext<PageSetPreferredGridDimensionViewModel, IPageSet> _pageSetBindingContext;
        /// <summary>
        /// Dialog currently shown, or null. Each dialog callback closes it and clears this field.
        /// </summary>
        private ModalViewModel _popupViewModel;

        private string _addPreferredGridDimensionLabel;

        private string _parentTitle;
        private string _title;

        private ObservableCollection<GridDimensionInfo> _pageSetPreferredGridDimensions;
        /// <summary>
        /// Holds the same items as the source in the same order, plus a trailing ghost item, so
        /// every real item sits at the same index in both collections.
        /// </summary>
        private ObservableCollection<GridDimensionInfo> _pageSetPreferredGridDimensionsPlusGhost;

        private IMvxViewModel _subEditorViewModel;

        public PageSetPreferredGridDimensionViewModel(
            IPageSetEditor editor,
            [OptionalLocalizerKey(LocalizerType.Strings)]
            string titleKey = null,
            [OptionalLocalizerKey(LocalizerType.Strings)]
            string parentTitleKey = null)
        {
            // With no editor or page set, the constructor returns early and leaves the commands,
            // collections and dialog presenter null.
            if (editor?.PageSet == null)
            {
                return;
            }

            // Setting Editor opens the editor binding, which feeds PageSet and, through it,
            // PageSetPreferredGridDimensions. The null check below therefore tests whatever
            // collection the bindings have supplied by then.
            Editor = editor;
            _currentPageSet = Editor.PageSet;
            _titleKey = titleKey;
            _parentTitleKey = parentTitleKey;
            _dialogPresenter = CoreIoc.Provider.Resolve<IDialogPresenter>();

            DeleteCommand = new MvxCommand<GridDimensionInfo>(OnDeleteClicked);
            // The ghost command ignores its argument: a click on the ghost item always opens the
            // picker.
            AddPreferredGridDimensionCommand = new MvxCommand<GridDimensionInfo>(OnGhostGridDimClicked);

            if (PageSetPreferredGridDimensions == null)
            {
                // When no collection exists yet, one empty collection is created and assigned to
                // both the page set and this view model, so both hold the same instance.
                PageSetPreferredGridDimensions = editor.PageSet.PreferredGridDimensions =
                    new ObservableCollection<GridDimensionInfo>();
            }

            // Filled below with the same items in the same order, then the ghost; the change handler
            // keeps it in step by index.
            PageSetPreferredGridDimensionsPlusGhost = new ObservableCollection<GridDimensionInfo>();
            // The handler is attached before the mirror is filled, and Dispose removes it.
            PageSetPreferredGridDimensions.CollectionChanged += PreferredGridDimensionsOnCollectionChanged;
            AddSourceItemsAndGhost();

            Localize();
        }

        public string AddPreferredGridDimensionLabel
        {
            get => _addPreferredGridDimensionLabel;
            set
            {
                if (string.Equals(_addPreferredGridDimensionLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _addPreferredGridDimensionLabel = value;

                // The list is also announced as changed, so a view that draws the ghost item with
                // this label re-reads it.
                RaisePropertyChanged(() => PageSetPreferredGridDimensionsPlusGhost);
                RaisePropertyChanged(() => AddPreferredGridDimensionLabel);
            }
        }

        public ICommand DeleteCommand { get; }
        public ICommand AddPreferredGridDimensionCommand { get; }

        [DoNotNotify]
        [DisallowNull]
        public IPageSet PageSet
        {
            get => _pageSet;
            set
            {
                if (Equals(_pageSet, value))
                {
                    return;
                }

                // The old binding is disposed before the field changes, so a previous page set no
                // longer feeds this view model.
                _pageSetBindingContext?.Dispose();
                _pageSetBindingContext = null;

                _pageSet = value;
                RaisePropertyChanged(() => PageSet);

                if (_pageSet is null)
                {
                    return;
                }

                // The new binding targets the page set's PreferredGridDimensions. A null page set
                // leaves no binding in place.
                _pageSetBindingContext = new SimpleOneWayBindingContext<PageSetPreferredGridDimensionViewModel, IPageSet>(
                    this, _pageSet, PageSetBindingDescription);
            }
        }

        public string ParentTitle
        {
            get => _parentTitle;
            set
            {
                if (string.Equals(_parentTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _parentTitle = value;
                RaisePropertyChanged(() => ParentTitle);
            }
        }

        public string Title
        {
            get => _title;
            set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal))
                {
                    return;
                }

                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        [DoNotNotify]
        [DisallowNull]
        public ObservableCollection<GridDimensionInfo> PageSetPreferredGridDimensions
        {
            get => _pageSetPreferredGridDimensions;
            set
            {
                if (Equals(_pageSetPreferredGridDimensions, value))
                {
                    return;
                }

                _pageSetPreferredGridDimensions = value;

                RaisePropertyChanged(() => PageSetPreferredGridDimensions);
            }
        }

        public ObservableCollection<GridDimensionInfo> PageSetPreferredGridDimensionsPlusGhost
        {
            get => _pageSetPreferredGridDimensionsPlusGhost;
            set
            {
                if (Equals(_pageSetPreferredGridDimensionsPlusGhost, value))
                {
                    return;
                }

                _pageSetPreferredGridDimensionsPlusGhost = value;

                RaisePropertyChanged(() => PageSetPreferredGridDimensionsPlusGhost);
            }
        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        [DoNotNotify]
        [DisallowNull]
        public IMvxViewModel SubEditorViewModel
        {
            get => _subEditorViewModel;
            set
            {
                if (Equals(_subEditorViewModel, value))
                {
                    return;
                }

                _subEditorViewModel = value;
                RaisePropertyChanged(() => SubEditorViewModel);
            }
        }

        [DoNotNotify]
        [DisallowNull]
        public IPageSetEditor Editor
        {
            get => _editor;
            set
            {
                if (Equals(_editor, value))
                {
                    return;
                }

                // Replacing the editor first drops the old binding, so only the current editor
                // drives PageSet.
                _editorBindingContext?.Dispose();
                _editorBindingContext = null;

                _editor = value;
                RaisePropertyChanged(() => Editor);

                if (_editor is null)
                {
                    return;
                }

                _editorBindingContext =
                    new SimpleOneWayBindingContext<PageSetPreferredGridDimensionViewModel, IPageSetEditor>(
                        this, _editor, EditorBindingDescription);
            }
        }

        public void Localize()
        {
            // The add label is always reset. Titles are set only when a key was passed; otherwise
            // they keep their previous value, which starts as null.
            AddPreferredGridDimensionLabel = Strings.PageSetGridSizeAddNewLabel;

            if (!string.IsNullOrEmpty(_titleKey))
            {
                Title = Localizer.Instance.Localize(_titleKey, Strings.Culture);
            }

            if (!string.IsNullOrEmpty(_parentTitleKey))
            {
                ParentTitle = Localizer.Instance.Localize(_parentTitleKey, Strings.Culture);
            }
        }

        protected virtual void Dispose(bool dispose)
        {
            if (!dispose)
            {
                return;
            }

            // Releases both bindings so neither model keeps pushing values in, then detaches the
            // collection handler. Each step checks for null, so a second call does nothing
            // further.
            _editorBindingContext?.Dispose();
            _editorBindingContext = null;

            _pageSetBindingContext?.Dispose();
            _pageSetBindingContext = null;

            if (PageSetPreferredGridDimensions != null)
            {
                PageSetPreferredGridDimensions.CollectionChanged -= PreferredGridDimensionsOnCollectionChanged;
            }
        }

        private void OnDeleteClicked(GridDimensionInfo gridDimension)
        {
            // Asks for confirmation before deleting. The message names the grid size through the
            // nested localizer.
            _popupViewModel = new AlertDialogViewModel(
                new DefaultLocalizedTextProvider("DeleteGridSizeTitle"),
                new DeleteGridSizeConfirmationMessageLocalizer(gridDimension),
                "GenericDelete",
                "GenericCancel",
                result =>
                {
                    // Only Ok queues the page-set operation on the editing context; the collection
                    // itself is not edited here. Any result closes the dialog and clears the
                    // reference to it.
                    if (result == ModalResult.Ok)
                    {
                        var pageSetEditOp = _currentPageSet.FactoryAddRemovePreferredGridDimensionOperation(
                            gridDimension, Strings.PageSetGridSizeAddPreferredSizeOperationDescription);
                        Editor.EditingContext.AddOperation(pageSetEditOp, _currentPageSet);                        
                    }

                    _dialogPresenter.CloseDialog(_popupViewModel);
                    _popupViewModel = null;
                });

            _dialogPresenter.ShowDialog(new StandardDialogInfo(_popupViewModel));
        }

        private void OnGhostGridDimClicked(GridDimensionInfo gridDimension)
        {
            void CloseDialog(ModalResult result)
            {
                var cancel = result == ModalResult.Cancel;
                // The cast holds because _popupViewModel was set to the picker just before the
                // dialog was shown.
                var modal = (PageSetPreferredGridDimensionPickerViewModel)_popupViewModel;

                // A size is used only when the dialog was not cancelled and the picker reports
                // CanSave. Cols and Rows form the new dimension; for example, 4 columns and 3 rows
                // give GridDimension(4, 3).
                if (!cancel && modal.CanSave)
                {
                    var newGrid = new GridDimensionInfo(new GridDimension(
                        modal.Cols, modal.Rows));

                    // Contains uses the type's equality, so a size already in the list queues no
                    // operation.
                    if (!PageSetPreferredGridDimensions.Contains(newGrid))
                    {
                        var pageSetEditOp = _currentPageSet.FactoryAddRemovePreferredGridDimensionOperation(
                            newGrid, Strings.PageSetGridSizeAddPreferredSizeOperationDescription);
                        Editor.EditingContext.AddOperation(pageSetEditOp, _currentPageSet);
                    }
                }

                _dialogPresenter.CloseDialog(_popupViewModel);
                _popupViewModel = null;
            }

            _popupViewModel = new PageSetPreferredGridDimensionPickerViewModel(CloseDialog);
            _dialogPresenter.ShowDialog(new StandardDialogInfo(_popupViewModel));
        }

        private void PreferredGridDimensionsOnCollectionChanged(object sender,
            NotifyCollectionChangedEventArgs args)
        {
            // Mirrors changes by index, and because the ghost stays last, an Add at index n of the
            // source lands just before it. For example, with source [A, B] and mirror [A, B,
            // ghost], adding C at index 2 gives the mirror [A, B, C, ghost].
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    PageSetPreferredGridDimensionsPlusGhost.Insert(args.NewStartingIndex, args.NewItems[0] as GridDimensionInfo);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    // Removes the mirror entry at the same index. The ghost never sits at a source
                    // index, so it is never removed here.
                    PageSetPreferredGridDimensionsPlusGhost.RemoveAt(args.OldStartingIndex);
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // Reset rebuilds the whole mirror from the source, ghost included.
                    PageSetPreferredGridDimensionsPlusGhost.Clear();
                    AddSourceItemsAndGhost();
                    break;
            }
        }

        /// <summary>
        /// Appends the source items in order, then the ghost (the default item). Contains uses the
        /// type's equality, so if an equal item is already listed no ghost is appended.
        /// </summary>
        private void AddSourceItemsAndGhost()
        {
            foreach (var item in PageSetPreferredGridDimensions)
            {
                PageSetPreferredGridDimensionsPlusGhost.Add(item);
            }

            var ghostItem = new GridDimensionInfo();
            if (!PageSetPreferredGridDimensionsPlusGhost.Contains(ghostItem))
            {
                PageSetPreferredGridDimensionsPlusGhost.Add(ghostItem);
            }
        }

        /// <summary>
        /// Supplies the delete confirmation text. It formats the text on each request, so it
        /// follows whatever culture is passed at that time.
        /// </summary>
        private class DeleteGridSizeConfirmationMessageLocalizer : ILocalizedTextProvider
        {
            private readonly GridDimensionInfo _gdi;

            public DeleteGridSizeConfirmationMessageLocalizer(GridDimensionInfo gdi)
            {
                _gdi = gdi;
            }

            public string GetLocalizedText(CultureInfo culture = null)
            {
                // With no culture given, the current Strings culture is used.
                if (culture == null)
                {
                    culture = Strings.Culture;
                }

                // Inserts the grid size's Name into the localized format string.
                return string.Format(Localizer.Instance.Localize("DeleteGridSizeConfirmationMessageFormat", culture),
                    _gdi.Name);
            }
        }
    }
}
