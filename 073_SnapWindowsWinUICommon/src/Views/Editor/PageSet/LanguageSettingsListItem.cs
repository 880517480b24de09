/*
 * Wraps a language settings view model with a flag that the template selector reads to show either
 * the form-contractions template or the automorph template for that row.
 */
using Snap.Core.ViewModels.Editor.PageSet;

namespace Snap.Windows.WinUI.Common.Views.Editor.PageSet
{
    public class LanguageSettingsListItem
    {
        public LanguageSettingsListItem(LanguageSettingsViewModel viewModel, bool isFormContractionsSetting)
        {
            ViewModel = viewModel;
            IsFormContractions = isFormContractionsSetting;
        }

        public LanguageSettingsViewModel ViewModel { get; }

        public bool IsFormContractions { get; }
    }
}
