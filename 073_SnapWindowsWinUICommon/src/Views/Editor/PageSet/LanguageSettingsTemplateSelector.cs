/*
 * Picks the data template for each language settings row by its form-contractions flag; both
 * templates are assigned from outside, and an unassigned one is returned as null.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Snap.Core.ViewModels.Editor.PageSet;

namespace Snap.Windows.WinUI.Common.Views.Editor.PageSet
{
    public class LanguageSettingsTemplateSelector : DataTemplateSelector
    {
        public DataTemplate AutomorphDataTemplate { get; set; }
        public DataTemplate FormContractionsDataTemplate { get; set; }

        protected override DataTemplate SelectTemplateCore(object item, DependencyObject container)
        {
            // Items that are not a LanguageSettingsListItem get the base selector's choice, not
            // either template.
            if (!(item is LanguageSettingsListItem containerItem))
            {
                return base.SelectTemplateCore(item, container);
            }

            if(containerItem.IsFormContractions == false)
            {
                return AutomorphDataTemplate;
            }

            return FormContractionsDataTemplate;
        }
    }
}
