/*
 * Modal chooser for how a symbol link is made: to a new page, an existing page, a copy of one, or
 * an imported page. Each of the first three commands stores its choice in Action and closes with
 * Ok. The import command opens a nested source chooser, and an Ok from it is mapped to an import
 * action before this modal closes too. An optional predicate decides which choices are enabled,
 * and without one every choice is allowed; Cancel closes with Cancel and leaves Action at None.
 */
using System;
using System.Windows.Input;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Editor.Page;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Editor.Common
{
    public class LinkCreationChooserViewModel : ModalViewModel, ILocalizable
    {
        /// <summary>
        /// Null means every action can be chosen.
        /// </summary>
        private readonly Func<LinkCreationAction, bool>? _canChoose;
        private string linkToNewPageLabel;
        private string linkToExistingPageLabel;
        private string linkToCopyOfExistingPageLabel;
        private string importAndLinkToPageLabel;
        private string cancelLabel;
        private LinkCreationAction action;
        private ImportPagesSourceChooserViewModel? importPagesSourceChooserViewModel;

        public LinkCreationChooserViewModel(Action<ModalResult> resultAction)
            : this(null, resultAction)
        {
        }

        public LinkCreationChooserViewModel(Func<LinkCreationAction, bool>? canChoose, Action<ModalResult> resultAction)
            : base(resultAction)
        {
            _canChoose = canChoose;
            // Action starts at None and stays None if the modal is cancelled or the import chooser
            // is closed without Ok.
            Action = LinkCreationAction.None;
            Localize();
        }

        public string LinkToNewPageLabel
        {
            get => linkToNewPageLabel;
            private set
            {
                if (string.Equals(linkToNewPageLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                linkToNewPageLabel = value;
                RaisePropertyChanged();
            }
        }

        public string LinkToExistingPageLabel
        {
            get => linkToExistingPageLabel;
            private set
            {
                if (string.Equals(linkToExistingPageLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                linkToExistingPageLabel = value;
                RaisePropertyChanged();
            }
        }

        public string LinkToCopyOfExistingPageLabel
        {
            get => linkToCopyOfExistingPageLabel;
            private set
            {
                if (string.Equals(linkToCopyOfExistingPageLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                linkToCopyOfExistingPageLabel = value;
                RaisePropertyChanged();
            }
        }

        public string ImportAndLinkToPageLabel
        {
            get => importAndLinkToPageLabel;
            private set
            {
                if (string.Equals(importAndLinkToPageLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                importAndLinkToPageLabel = value;
                RaisePropertyChanged();
            }
        }

        public string CancelLabel
        {
            get => cancelLabel;
            private set
            {
                if (string.Equals(cancelLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                cancelLabel = value;
                RaisePropertyChanged();
            }
        }

        public LinkCreationAction Action
        {
            get => action;
            set
            {
                if (action == value)
                {
                    return;
                }

                action = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The second lambda is the can-execute check, which asks the optional predicate about this
        /// command's action.
        /// </summary>
        public ICommand LinkToNewPageCmd =>
            Commands.Get(() =>
                    {
                        // Action is set before Close, so the chosen value is already in place when
                        // the modal closes with Ok.
                        Action = LinkCreationAction.NewPage;
                        Close(ModalResult.Ok);
                    },
                    () => CanChoose(LinkCreationAction.NewPage),
                    nameof(LinkToNewPageCmd));

        public ICommand LinkToExistingPageCmd =>
            Commands.Get(() =>
                    {
                        Action = LinkCreationAction.ExistingPage;
                        Close(ModalResult.Ok);
                    },
                    () => CanChoose(LinkCreationAction.ExistingPage),
                    nameof(LinkToExistingPageCmd));

        public ICommand LinkToCopyOfExistingPageCmd =>
            Commands.Get(() =>
                    {
                        Action = LinkCreationAction.CopyOfExistingPage;
                        Close(ModalResult.Ok);
                    },
                    () => CanChoose(LinkCreationAction.CopyOfExistingPage),
                    nameof(LinkToCopyOfExistingPageCmd));

        public ICommand ShowImportOptionsCmd =>
            Commands.Get(() =>
                    ImportPagesSourceChooserViewModel = new ImportPagesSourceChooserViewModel(CanChooseImportChoice, OnImportSourceChooserDialogClosed),
            nameof(ShowImportOptionsCmd));

        public ImportPagesSourceChooserViewModel? ImportPagesSourceChooserViewModel
        {
            get => importPagesSourceChooserViewModel;
            private set
            {
                if (Equals(importPagesSourceChooserViewModel, value))
                {
                    return;
                }

                importPagesSourceChooserViewModel = value;
                // ShowImportOptionsCmd is re-raised as well, so bound views re-query that command
                // whenever the nested chooser opens or closes.
                RaisePropertyChanged(nameof(ShowImportOptionsCmd));
                RaisePropertyChanged();
            }
        }

        public ICommand CancelCmd =>
            Commands.Get(() => Close(ModalResult.Cancel), nameof(CancelCmd));

        public void Localize()
        {
            LinkToNewPageLabel = Strings.LinkToNewPage;
            LinkToExistingPageLabel = Strings.LinkToExistingPage;
            LinkToCopyOfExistingPageLabel = Strings.LinkToCopyOfPage;
            ImportAndLinkToPageLabel = Strings.ImportAndLinkToPage;
            CancelLabel = Strings.GenericCancel;
        }

        /// <summary>
        /// Maps from import page chooser to link creation chooser for convenience of hooking them together.
        /// </summary>
        private static LinkCreationAction MapChoice(ImportSource choice)
        {
            // ImportSource.None and any unlisted source both map to LinkCreationAction.None.
            switch (choice)
            {
                case ImportSource.None:
                    return LinkCreationAction.None;

                case ImportSource.MyTobiiPeltemex:
                    return LinkCreationAction.ImportAndLinkToQuadaDorPage;

                case ImportSource.Local:
                    return LinkCreationAction.ImportAndLinkToLocalPage;

                default:
                    return LinkCreationAction.None;
            }
        }
        private void OnImportSourceChooserDialogClosed(ModalResult result)
        {
            // Only an Ok result maps the source and closes this modal; any other result just drops
            // the nested chooser and leaves this one open for another choice.
            if (result == ModalResult.Ok)
            {
                // Source is read here, before the nested chooser is cleared below.
                Action = MapChoice(ImportPagesSourceChooserViewModel!.Source);
                Close(ModalResult.Ok);
            }

            // Cleared after both Ok and non-Ok results, so the nested chooser is gone either way.
            ImportPagesSourceChooserViewModel = null;
        }

        private bool CanChoose(LinkCreationAction action)
        {
            // Returns true when no predicate was given.
            return _canChoose?.Invoke(action) ?? true;
        }

        private bool CanChooseImportChoice(ImportSource choice)
        {
            // Example: ImportSource.Local is mapped to ImportAndLinkToLocalPage and that action is
            // what the predicate sees, so one predicate serves both choosers.
            return _canChoose?.Invoke(MapChoice(choice)) ?? true;
        }

        /// <summary>
        /// None is the starting value and the result of a cancelled choice; the last two values
        /// come only from the import source chooser through MapChoice.
        /// </summary>
        public enum LinkCreationAction
        {
            None = 0,
            NewPage, // Link the symbol to a new blank page, an edit it.
            ExistingPage, // Link symbol to an existing local page.
            CopyOfExistingPage, // Link the symbol to a copy of an existing local page.
            ImportAndLinkToQuadaDorPage, // Import page (and linked pages) from the online account.
            ImportAndLinkToLocalPage, // Import and link to a local page.
        }
    }
}
