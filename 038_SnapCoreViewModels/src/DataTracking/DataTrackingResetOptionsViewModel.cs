/*
 * Backs a page of usage-count reset options for a page set. It exposes localized texts, a back
 * command and four reset commands, and each reset asks for confirmation before any usages are
 * cleared. A reset command builds an alert dialog for its reset type, stores it in a field and
 * shows it through the dialog presenter resolved at construction. The dialog's result callback
 * runs the matching page set removal only on Ok, then closes the stored dialog and clears the
 * field. The message bar and toolbar options take their visibility directly from the page set's
 * current state.
 */
using System;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Logging;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.DataTracking
{
    /// <summary>
    /// Every text property uses the same setter pattern: an ordinal comparison, and no change
    /// notification when the value is unchanged. Calling Localize again therefore notifies only the
    /// texts whose translation differs.
    /// </summary>
    public class DataTrackingResetOptionsViewModel : SnapViewModelBase, ILocalizable
    {
        private string title;
        private string backText;
        private string resetUsageCountsText;
        private string resetPageDataText;
        private string resetMessageBarDataText;
        private string resetToolbarDataText;
        private string resetPageSetDataText;
        private string deleteUsageDataOnMyTobiiPeltemexText;

        private readonly IDialogPresenter dialogPresenter;
        private readonly IPageSet pageSet;
        private readonly string parentTitleKey;

        /// <summary>
        /// Holds the confirmation dialog that is currently shown, so the result callback can close
        /// that same instance. It is null when no confirmation is pending.
        /// </summary>
        private AlertDialogViewModel confirmResetUsageCountsDialogViewModel;
        
        /// <summary>
        /// goBack becomes the back command unchanged. When parentTitleKey is supplied, it names a
        /// localization key whose text replaces the generic back caption. Localize runs last, so
        /// every text is set before a view first reads it.
        /// </summary>
        public DataTrackingResetOptionsViewModel(IPageSet pageSet, Action goBack, string parentTitleKey = null)
        {
            this.pageSet = pageSet;
            this.dialogPresenter = CoreIoc.Provider.Resolve<IDialogPresenter>();

            this.parentTitleKey = parentTitleKey;

            this.GoBackCommand = new MvxCommand(goBack);

            // Each reset command only opens a confirmation dialog; nothing is removed until that
            // dialog ends with Ok.
            this.ResetPageDataCommand = new MvxCommand(() => this.ShowResetConfirmation(DataResetType.Page));
            this.ResetMessageBarDataCommand = new MvxCommand(() => this.ShowResetConfirmation(DataResetType.MessageBar));
            this.ResetToolbarDataCommand = new MvxCommand(() => this.ShowResetConfirmation(DataResetType.Toolbar));
            this.ResetPageSetDataCommand = new MvxCommand(() => this.ShowResetConfirmation(DataResetType.PageSet));

            this.Localize();
        }

        public string Title
        {
            get => this.title;
            private set
            {
                if (string.Equals(this.title, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.title = value;
                this.RaisePropertyChanged(() => this.Title);
            }
        }

        public string BackText
        {
            get => this.backText;
            private set
            {
                if (string.Equals(this.backText, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.backText = value;
                this.RaisePropertyChanged(() => this.BackText);
            }
        }

        public IMvxCommand GoBackCommand { get; }

        public string ResetUsageCountsText
        {
            get => this.resetUsageCountsText;
            private set
            {
                if (string.Equals(this.resetUsageCountsText, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.resetUsageCountsText = value;
                this.RaisePropertyChanged(() => this.ResetUsageCountsText);
            }
        }

        public string ResetPageDataText
        {
            get => this.resetPageDataText;
            private set
            {
                if (string.Equals(this.resetPageDataText, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.resetPageDataText = value;
                this.RaisePropertyChanged(() => this.ResetPageDataText);
            }
        }

        public IMvxCommand ResetPageDataCommand { get; }

        /// <summary>
        /// This value is read from the page set on every access, and no change notification for it
        /// is raised here. A view sees a new value only when it reads the property again.
        /// </summary>
        public bool ShowResetMessageBar => this.pageSet.ActiveMessageBarVisible;

        public string ResetMessageBarDataText
        {
            get => this.resetMessageBarDataText;
            private set
            {
                if (string.Equals(this.resetMessageBarDataText, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.resetMessageBarDataText = value;
                this.RaisePropertyChanged(() => this.ResetMessageBarDataText);
            }
        }

        public IMvxCommand ResetMessageBarDataCommand { get; }

        /// <summary>
        /// The toolbar option is offered for every location except Off.
        /// </summary>
        public bool ShowResetToolbar => this.pageSet.ActiveToolBarLocation != ToolbarLocation.Off;

        public string ResetToolbarDataText
        {
            get => this.resetToolbarDataText;
            private set
            {
                if (string.Equals(this.resetToolbarDataText, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.resetToolbarDataText = value;
                this.RaisePropertyChanged(() => this.ResetToolbarDataText);
            }
        }

        public IMvxCommand ResetToolbarDataCommand { get; }

        public string ResetPageSetDataText
        {
            get => this.resetPageSetDataText;
            private set
            {
                if (string.Equals(this.resetPageSetDataText, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.resetPageSetDataText = value;
                this.RaisePropertyChanged(() => this.ResetPageSetDataText);
            }
        }

        public IMvxCommand ResetPageSetDataCommand { get; }

        public string DeleteUsageDataOnMyTobiiPeltemexText
        {
            get => this.deleteUsageDataOnMyTobiiPeltemexText;
            private set
            {
                if (string.Equals(this.deleteUsageDataOnMyTobiiPeltemexText, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.deleteUsageDataOnMyTobiiPeltemexText = value;
                this.RaisePropertyChanged(() => this.DeleteUsageDataOnMyTobiiPeltemexText);
            }
        }

        public void Localize()
        {
            this.Title = Strings.ResetUsageCountsTitle;
            // A null parentTitleKey gives the generic back title. Otherwise the key is looked up
            // through Localizer using Strings.Culture, so the caption follows the current culture.
            this.BackText = this.parentTitleKey is null ? Strings.BackTitle : Localizer.Instance.Localize(this.parentTitleKey, Strings.Culture);
            
            this.ResetUsageCountsText = Strings.ResetUsageCountsHeader;
            this.ResetPageDataText = Strings.ResetPageUsageCounts;
            this.ResetMessageBarDataText = Strings.ResetMessageBarUsageCounts;
            this.ResetToolbarDataText = Strings.ResetToolbarUsageCounts;
            this.ResetPageSetDataText = Strings.ResetPageSetUsageCounts;
            this.DeleteUsageDataOnMyTobiiPeltemexText = Strings.DeleteUsageDataOnQuadaDorInfo2;
        }

        private void ShowResetConfirmation(DataResetType type)
        {
            // The message key depends on the reset type, while the title and button keys are
            // fixed. All four are localization keys rather than display text, and they are passed
            // to AlertDialogViewModel.
            string messageKey = GetResetConfirmationKey(type);

            // The callback captures type so the handler knows which scope to clear. For example,
            // choosing the toolbar option and then answering Ok ends in
            // RemoveButtonUsagesForToolbar.
            this.confirmResetUsageCountsDialogViewModel = new AlertDialogViewModel(
                "ResetUsageCountsTitle",
                messageKey,
                "Reset",
                "GenericCancel",
                result => this.OnClearConfirmationEnded(result, type));

            this.dialogPresenter.ShowDialog(new StandardDialogInfo(this.confirmResetUsageCountsDialogViewModel));
        }

        /// <summary>
        /// Runs for every dialog outcome. Ok performs the removal for the chosen scope, and any
        /// other result skips the removal.
        /// </summary>
        private void OnClearConfirmationEnded(ModalResult modalResult, DataResetType type)
        {
            if (modalResult == ModalResult.Ok)
            {
                switch (type)
                {
                    case DataResetType.Page:
                        this.pageSet.RemoveButtonUsagesForCurrentPage();
                        break;
                    case DataResetType.MessageBar:
                        this.pageSet.RemoveButtonUsagesForMessageBar();
                        break;
                    case DataResetType.Toolbar:
                        this.pageSet.RemoveButtonUsagesForToolbar();
                        break;
                    case DataResetType.PageSet:
                        this.pageSet.RemoveAllButtonUsages();
                        break;
                }
            }

            // Closing the dialog and clearing the field happen for every result, so the stored
            // dialog does not outlive its answer.
            this.dialogPresenter.CloseDialog(this.confirmResetUsageCountsDialogViewModel);
            this.confirmResetUsageCountsDialogViewModel = null;
        }

        /// <summary>
        /// Maps each reset scope to its confirmation message key. The default branch returns null
        /// and is not reached by the four declared values.
        /// </summary>
        private static string GetResetConfirmationKey(DataResetType type)
        {
            switch (type)
            {
                case DataResetType.Page:
                    return "ResetPageUsageCountsConfirmation";
                case DataResetType.MessageBar:
                    return "ResetMessageBarUsageCountsConfirmation";
                case DataResetType.Toolbar:
                    return "ResetToolbarUsageCountsConfirmation";
                case DataResetType.PageSet:
                    return "ResetPageSetUsageCountsConfirmation";
                default:
                    return null;
            }
        }

        /// <summary>
        /// The reset scopes range from the current page alone up to the whole page set.
        /// </summary>
        private enum DataResetType
        {
            Page,
            MessageBar,
            Toolbar,
            PageSet
        }
    }
}
