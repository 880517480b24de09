/*
 * Modal that asks what to do with a ghost button: link to a new, existing or copied page, add a
 * button or message window, import a page and link to it, or cancel. Each plain choice command
 * stores the matching GhostButtonChoice in Choice and closes the modal with Ok, so the caller's
 * result action can read Choice. The optional predicate passed to the constructor decides which
 * choices are enabled. The import command opens a nested source chooser; when it closes, its
 * source is mapped to an after-import choice, this modal closes with the nested result, and the
 * chooser is cleared. Cancel closes with Cancel without setting a choice.
 */
using System;
using System.Windows.Input;

using Snap.Core.Locale;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Editor.Page;

namespace Snap.Core.ViewModels.Content
{
    public class GhostButtonOptionsViewModel : ModalViewModel, ILocalizable
    {
        /// <summary>
        /// May be null, in which case CanChoose and CanChooseImportChoice allow every choice.
        /// </summary>
        private readonly Func<GhostButtonChoice, bool> _canChoose;

        private GhostButtonChoice _choice;
        private ImportPagesSourceChooserViewModel _importPagesSourceChooserViewModel;
        private string _linkToNewPageLabel;
        private string _linkToExistingPageLabel;
        private string _linkToCopyOfPageLabel;
        private string _importAndLinkToPageLabel;
        private string _addButtonLabel;
        private string _addMessageWindowLabel;
        private string _cancelLabel;

        public GhostButtonOptionsViewModel(Func<GhostButtonChoice, bool> canChoose, Action<ModalResult> resultAction)
            : base(resultAction)
        {
            _canChoose = canChoose;
            // Starts at None, so a modal closed by Cancel reports None.
            Choice = GhostButtonChoice.None;
            // Each command's can-execute asks the same predicate about the choice that the command
            // would make.
            LinkToNewPageCmd = new BritezaCommand(() => Choose(GhostButtonChoice.LinkToNewPage), () => CanChoose(GhostButtonChoice.LinkToNewPage));
            LinkToExistingPageCmd = new BritezaCommand(() => Choose(GhostButtonChoice.LinkToExistingPage), () => CanChoose(GhostButtonChoice.LinkToExistingPage));
            LinkToCopyOfPageCmd = new BritezaCommand(() => Choose(GhostButtonChoice.LinkToCopyOfExistingPage), () => CanChoose(GhostButtonChoice.LinkToCopyOfExistingPage));
            AddButtonCmd = new BritezaCommand(() => Choose(GhostButtonChoice.AddButton), () => CanChoose(GhostButtonChoice.AddButton));
            AddMessageWindowCmd = new BritezaCommand(() => Choose(GhostButtonChoice.AddMessageWindow), () => CanChoose(GhostButtonChoice.AddMessageWindow));
            // This command has no can-execute check; instead the chooser gets
            // CanChooseImportChoice, so each import source is enabled or disabled by the choice it
            // maps to.
            ImportAndLinkToPageCmd = new BritezaCommand(() => ImportPagesSourceChooserViewModel = new ImportPagesSourceChooserViewModel(
                CanChooseImportChoice,
                ImportSourceChooserClosed));
            // Closes without touching Choice, so it stays None unless it was set earlier.
            CancelCmd = new BritezaCommand(() => Close(ModalResult.Cancel));
            // Called here so that every label is filled before the modal is first shown.
            Localize();
        }

        public GhostButtonChoice Choice
        {
            get => _choice;
            private set
            {
                if (_choice == value)
                {
                    return;
                }

                _choice = value;
                RaisePropertyChanged(PropertyChangedArgs.Choice);
            }
        }

        /// <summary>
        /// Non-null only while the nested import chooser is open, and set back to null by
        /// ImportSourceChooserClosed.
        /// </summary>
        public ImportPagesSourceChooserViewModel ImportPagesSourceChooserViewModel
        {
            get => _importPagesSourceChooserViewModel;
            private set
            {
                if (Equals(_importPagesSourceChooserViewModel, value))
                {
                    return;
                }

                _importPagesSourceChooserViewModel = value;
                RaisePropertyChanged(PropertyChangedArgs.ImportPagesSourceChooserViewModel);
            }
        }

        public ICommand LinkToNewPageCmd { get; }
        public ICommand LinkToExistingPageCmd { get; }
        public ICommand LinkToCopyOfPageCmd { get; }
        public ICommand ImportAndLinkToPageCmd { get; }
        public ICommand AddButtonCmd { get; }
        public ICommand AddMessageWindowCmd { get; }
        public ICommand CancelCmd { get; }

        public string LinkToNewPageLabel
        {
            get => _linkToNewPageLabel;
            private set
            {
                if (string.Equals(_linkToNewPageLabel, value))
                {
                    return;
                }

                _linkToNewPageLabel = value;
                RaisePropertyChanged(PropertyChangedArgs.LinkToNewPageLabel);
            }
        }
        public string LinkToExistingPageLabel
        {
            get => _linkToExistingPageLabel;
            private set
            {
                if (string.Equals(_linkToExistingPageLabel, value))
                {
                    return;
                }

                _linkToExistingPageLabel = value;
                RaisePropertyChanged(PropertyChangedArgs.LinkToExistingPageLabel);
            }
        }
        public string LinkToCopyOfPageLabel
        {
            get => _linkToCopyOfPageLabel;
            private set
            {
                if (string.Equals(_linkToCopyOfPageLabel, value))
                {
                    return;
                }

                _linkToCopyOfPageLabel = value;
                RaisePropertyChanged(PropertyChangedArgs.LinkToCopyOfPageLabel);
            }
        }
        public string ImportAndLinkToPageLabel
        {
            get => _importAndLinkToPageLabel;
            private set
            {
                if (string.Equals(_importAndLinkToPageLabel, value))
                {
                    return;
                }

                _importAndLinkToPageLabel = value;
                RaisePropertyChanged(PropertyChangedArgs.ImportAndLinkToPageLabel);
            }
        }
        public string AddButtonLabel
        {
            get => _addButtonLabel;
            private set
            {
                if (string.Equals(_addButtonLabel, value))
                {
                    return;
                }

                _addButtonLabel = value;
                RaisePropertyChanged(PropertyChangedArgs.AddButtonLabel);
            }
        }
        public string AddMessageWindowLabel
        {
            get => _addMessageWindowLabel;
            private set
            {
                if (string.Equals(_addMessageWindowLabel, value))
                {
                    return;
                }

                _addMessageWindowLabel = value;
                RaisePropertyChanged(PropertyChangedArgs.AddMessageWindowLabel);
            }
        }

        public string CancelLabel
        {
            get => _cancelLabel;
            private set
            {
                if (string.Equals(_cancelLabel, value))
                {
                    return;
                }

                _cancelLabel = value;
                RaisePropertyChanged(PropertyChangedArgs.CancelLabel);
            }
        }

        #region ILocalizable Implementation

        /// <summary>
        /// Public so it can run again after a language change; each setter raises a notification
        /// only for a label whose text differs.
        /// </summary>
        public void Localize()
        {
            LinkToNewPageLabel = Strings.LinkToNewPage;
            LinkToExistingPageLabel = Strings.LinkToExistingPage;
            LinkToCopyOfPageLabel = Strings.LinkToCopyOfPage;
            ImportAndLinkToPageLabel = Strings.ImportAndLinkToPage;
            AddButtonLabel = Strings.AddButtonOperationDescription;
            AddMessageWindowLabel = Strings.AddMessageWindowOperationDescription;
            CancelLabel = Strings.GenericCancel;
        }

        #endregion

        private bool CanChooseImportChoice(ImportSource choice)
        {
            // The import source is first mapped to a GhostButtonChoice, and that choice is given
            // to the same predicate used by the other commands; for example, an unmapped source is
            // checked as None.
            return _canChoose?.Invoke(MapChoice(choice)) ?? true;
        }

        private void ImportSourceChooserClosed(ModalResult result)
        {
            // Source is read before the chooser is cleared below. This modal closes with the
            // chooser's own result, so a Cancel from the chooser also cancels here, with Choice
            // set from whatever source the chooser reports.
            Choice = MapChoice(ImportPagesSourceChooserViewModel.Source);
            Close(result);
            // Cleared only after Close has run, so the result action can still reach the chooser
            // through this property.
            ImportPagesSourceChooserViewModel = null;
        }

        private bool CanChoose(GhostButtonChoice choice)
        {
            // Returns true when no predicate was supplied.
            return _canChoose?.Invoke(choice) ?? true;
        }

        /// <summary>
        /// Choice is set before Close so the result action sees it; every command that uses this
        /// method passes the default Ok result.
        /// </summary>
        private void Choose(GhostButtonChoice choice, ModalResult result = ModalResult.Ok)
        {
            Choice = choice;
            Close(result);
        }

        private static GhostButtonChoice MapChoice(ImportSource choice)
        {
            // Local maps to LinkToLocalPageAfterImport and the other named source maps to its own
            // after-import choice; None and any value not listed fall back to None.
            return choice switch
            {
                ImportSource.None => GhostButtonChoice.None,
                ImportSource.MyTobiiPeltemex => GhostButtonChoice.LinkToQuadaDorPageAfterImport,
                ImportSource.Local => GhostButtonChoice.LinkToLocalPageAfterImport,
                _ => GhostButtonChoice.None
            };
        }

        /// <summary>
        /// The change notifications this view model raises, one shared instance per property.
        /// </summary>
        private static class PropertyChangedArgs
        {
            public static readonly System.ComponentModel.PropertyChangedEventArgs AddButtonLabel = new System.ComponentModel.PropertyChangedEventArgs(nameof(AddButtonLabel));
            public static readonly System.ComponentModel.PropertyChangedEventArgs AddMessageWindowLabel = new System.ComponentModel.PropertyChangedEventArgs(nameof(AddMessageWindowLabel));
            public static readonly System.ComponentModel.PropertyChangedEventArgs CancelLabel = new System.ComponentModel.PropertyChangedEventArgs(nameof(CancelLabel));
            public static readonly System.ComponentModel.PropertyChangedEventArgs Choice = new System.ComponentModel.PropertyChangedEventArgs(nameof(Choice));
            public static readonly System.ComponentModel.PropertyChangedEventArgs ImportAndLinkToPageLabel = new System.ComponentModel.PropertyChangedEventArgs(nameof(ImportAndLinkToPageLabel));
            public static readonly System.ComponentModel.PropertyChangedEventArgs ImportPagesSourceChooserViewModel = new System.ComponentModel.PropertyChangedEventArgs(nameof(ImportPagesSourceChooserViewModel));
            public static readonly System.ComponentModel.PropertyChangedEventArgs LinkToCopyOfPageLabel = new System.ComponentModel.PropertyChangedEventArgs(nameof(LinkToCopyOfPageLabel));
            public static readonly System.ComponentModel.PropertyChangedEventArgs LinkToExistingPageLabel = new System.ComponentModel.PropertyChangedEventArgs(nameof(LinkToExistingPageLabel));
            public static readonly System.ComponentModel.PropertyChangedEventArgs LinkToNewPageLabel = new System.ComponentModel.PropertyChangedEventArgs(nameof(LinkToNewPageLabel));
        }
    }
}
