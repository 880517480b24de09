/*
 * Holds the localized caption for the sidebar's edit-list label, together with the sidebar view
 * model it belongs to. The constructor localizes at once, and calling Localize again refreshes the
 * caption.
 */
using Snap.Core.Locale;
using System;

namespace Snap.Core.ViewModels.VocabPlanner
{
    public class VocabPlannerSideBarLabelsViewModel : SnapViewModelBase, ILocalizable
    {
        private string _editListText;

        public VocabPlannerSideBarLabelsViewModel(VocabPlannerSideBarViewModel vocabPlannerSideBarViewModel)
        {
            VocabPlannerSideBarViewModel = vocabPlannerSideBarViewModel;
            Localize();
        }

        public VocabPlannerSideBarViewModel VocabPlannerSideBarViewModel { get; }

        public string EditListText
        {
            get => _editListText;
            private set
            {
                // The ordinal check stops repeated localization with an unchanged string from
                // raising a notification.
                if (string.Equals(_editListText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _editListText = value;
                RaisePropertyChanged(() => EditListText);
            }
        }

        public void Localize()
        {
            EditListText = Strings.VocabFilterEditList;
        }
    }
}
