/*
 * Backs a menu whose commands mask or show the current page, the current page with its linked
 * pages, or the whole page set, through the page set's vocab planner service. Every command calls
 * the caller's onDone callback after its own work, so the host can close the menu. The
 * linked-pages commands switch to the whole-set path when the current page is the active home
 * page, and whole-set actions first open a confirmation alert through the dialog presenter. A
 * single field holds the open alert so that its result callback can close it. Seven menu labels
 * are localized strings filled in by Localize.
 */
using System;
using MvvmCross.Commands;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.VocabPlanner
{
    /// <summary>
    /// Exposes its commands and label texts for binding, and implements ILocalizable so its labels
    /// can be refreshed through Localize.
    /// </summary>
    public class VocabPlannerMaskShowMenuViewModel :
        SnapViewModelBase,
        ILocalizable
    {
        private readonly IDialogPresenter _dialogPresenter;
        private readonly PageSet _pageSet;
        /// <summary>
        /// Taken from the page set passed to the constructor, so every action applies to that page
        /// set and not to one resolved globally.
        /// </summary>
        private readonly IVocabPlannerService _vocabPlannerService;

        /// <summary>
        /// Holds the alert that is open, so the alert's own result callback can close that exact
        /// instance through the dialog presenter; it is set to null once the alert closes. The mask
        /// and show warnings share it.
        /// </summary>
        private AlertDialogViewModel _maskShowAllAlertDialogViewModel;

        /// <summary>
        /// Takes the page set to act on, a menu type that is only stored for the view, and an
        /// onDone callback that every command, including cancel, invokes.
        /// </summary>
        public VocabPlannerMaskShowMenuViewModel(PageSet pageSet, VocabPlannerMaskShowMenuType menuType, Action onDone)
        {
            this._pageSet = pageSet;
            this._vocabPlannerService = this._pageSet.VocabPlannerService;

            this.MenuType = menuType;

            this._dialogPresenter = CoreIoc.Provider.Resolve<IDialogPresenter>();
            this.MaskThisPageCommand = new MvxCommand(() =>
            {
                this._vocabPlannerService.MaskCurrentPage();
                onDone();
            });
            this.MaskThisAndLinkedPagesCommand = new MvxCommand(() =>
            {
                // The home page check decides the path: on the active home page this command opens
                // the whole-set mask warning instead of masking only linked pages; on any other
                // page it masks at once with no confirmation.
                if (this._pageSet.Navigator.CurrentPage == this._pageSet.ActiveHomePage)
                {
                    this.WarnMaskAll();
                }
                else
                {
                    this._vocabPlannerService.MaskCurrentAndLinkedPages();
                }

                // This runs right after the warning is shown and does not wait for the user's
                // answer, so the menu can close while the alert stays open.
                onDone();
            });
            this.MaskPageSetCommand = new MvxCommand(() =>
            {
                // Masking the whole set always goes through the confirmation alert; the service is
                // called only if the alert returns Ok.
                this.WarnMaskAll();
                onDone();
            });
            this.ShowThisPageCommand = new MvxCommand(() =>
            {
                this._vocabPlannerService.ShowCurrentPage();
                onDone();
            });
            this.ShowThisAndLinkedPagesCommand = new MvxCommand(() =>
            {
                // Mirrors the mask variant: on the active home page the linked-pages show turns
                // into the confirmed whole-set show.
                if (this._pageSet.Navigator.CurrentPage == this._pageSet.ActiveHomePage)
                {
                    this.WarnShowAll();
                }
                else
                {
                    this._vocabPlannerService.ShowCurrentAndLinkedPages();
                }

                onDone();
            });
            this.ShowPageSetCommand = new MvxCommand(() =>
            {
                this.WarnShowAll();
                onDone();
            });
            this.CancelCommand = new MvxCommand(() => onDone());

            // Labels are filled during construction so bound views see text right away, without
            // having to call Localize themselves.
            this.Localize();
        }

        /// <summary>
        /// Passed in by the caller and never read by this class's own logic; it is exposed for the
        /// view.
        /// </summary>
        public VocabPlannerMaskShowMenuType MenuType { get; }

        public IMvxCommand MaskThisPageCommand { get; }
        public IMvxCommand MaskThisAndLinkedPagesCommand { get; }
        public IMvxCommand MaskPageSetCommand { get; }

        public IMvxCommand ShowThisPageCommand { get; }
        public IMvxCommand ShowThisAndLinkedPagesCommand { get; }
        public IMvxCommand ShowPageSetCommand { get; }

        public IMvxCommand CancelCommand { get; }

        private string _addAllFromPageText;
        public string AddAllFromPageText
        {
            get => this._addAllFromPageText;
            private set
            {
                // An ordinal comparison skips assignments that do not change the text, so a
                // repeated Localize call raises change notifications only for strings that really
                // changed. Every label property below uses the same pattern.
                if (string.Equals(this._addAllFromPageText, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._addAllFromPageText = value;
                this.RaisePropertyChanged(() => this.AddAllFromPageText);
            }
        }

        private string _addAllFromPageRecursiveText;
        public string AddAllFromPageRecursiveText
        {
            get => this._addAllFromPageRecursiveText;
            private set
            {
                if (string.Equals(this._addAllFromPageRecursiveText, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._addAllFromPageRecursiveText = value;
                this.RaisePropertyChanged(() => this.AddAllFromPageRecursiveText);
            }
        }

        private string _addAllText;
        public string AddAllText
        {
            get => this._addAllText;
            private set
            {
                if (string.Equals(this._addAllText, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._addAllText = value;
                this.RaisePropertyChanged(() => this.AddAllText);
            }
        }

        private string _maskAllFromPageText;
        public string MaskAllFromPageText
        {
            get => this._maskAllFromPageText;
            private set
            {
                if (string.Equals(this._maskAllFromPageText, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._maskAllFromPageText = value;
                this.RaisePropertyChanged(() => this.MaskAllFromPageText);
            }
        }

        private string _maskAllFromPageRecursiveText;
        public string MaskAllFromPageRecursiveText
        {
            get => this._maskAllFromPageRecursiveText;
            private set
            {
                if (string.Equals(this._maskAllFromPageRecursiveText, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._maskAllFromPageRecursiveText = value;
                this.RaisePropertyChanged(() => this.MaskAllFromPageRecursiveText);
            }
        }

        private string _maskAllText;
        public string MaskAllText
        {
            get => this._maskAllText;
            private set
            {
                if (string.Equals(this._maskAllText, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._maskAllText = value;
                this.RaisePropertyChanged(() => this.MaskAllText);
            }
        }

        private string _cancelText;
        public string CancelText
        {
            get => this._cancelText;
            private set
            {
                if (string.Equals(this._cancelText, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._cancelText = value;
                this.RaisePropertyChanged(() => this.CancelText);
            }
        }

        /// <summary>
        /// Copies the current localized strings into the seven label properties. The AddAll labels
        /// come from the filter "add all" strings and the MaskAll labels from the "mask all"
        /// strings, at three scopes: page, pages, and page set.
        /// </summary>
        public void Localize()
        {
            this.AddAllFromPageText = Strings.VocabFilterAddAllFromPage;
            this.AddAllFromPageRecursiveText = Strings.VocabFilterAddAllFromPages;
            this.AddAllText = Strings.VocabFilterAddAllFromPageSet;
            this.MaskAllFromPageText = Strings.VocabFilterMaskAllFromPage;
            this.MaskAllFromPageRecursiveText = Strings.VocabFilterMaskAllFromPages;
            this.MaskAllText = Strings.VocabFilterMaskAllFromPageSet;
            this.CancelText = Strings.GenericCancel;
        }

        private void WarnMaskAll()
        {
            // The four string arguments are passed as they stand, and the result callback receives
            // a ModalResult.
            this._maskShowAllAlertDialogViewModel = new AlertDialogViewModel(
                "GenericWarning",
                "VocabFilterMaskAllWarning",
                "VocabFilterMaskAll",
                "GenericCancel",
                result =>
                {
                    // Only an Ok result masks the whole page set; any other result just closes the
                    // alert and changes nothing.
                    if (result == ModalResult.Ok)
                    {
                        this._vocabPlannerService.MaskPageSet();
                    }

                    this._dialogPresenter.CloseDialog(this._maskShowAllAlertDialogViewModel);
                    // Clearing the field after closing means it is null whenever no alert is open.
                    this._maskShowAllAlertDialogViewModel = null;
                });
            this._dialogPresenter.ShowDialog(new StandardDialogInfo(this._maskShowAllAlertDialogViewModel));
        }

        /// <summary>
        /// Same flow as WarnMaskAll, but an Ok result calls ShowPageSet.
        /// </summary>
        private void WarnShowAll()
        {
            this._maskShowAllAlertDialogViewModel = new AlertDialogViewModel(
                "GenericWarning",
                "VocabFilterShowAllWarning",
                "VocabFilterShowAll",
                "GenericCancel",
                result =>
                {
                    if (result == ModalResult.Ok)
                    {
                        this._vocabPlannerService.ShowPageSet();
                    }

                    this._dialogPresenter.CloseDialog(this._maskShowAllAlertDialogViewModel);
                    this._maskShowAllAlertDialogViewModel = null;
                });
            this._dialogPresenter.ShowDialog(new StandardDialogInfo(this._maskShowAllAlertDialogViewModel));
        }
    }
}
