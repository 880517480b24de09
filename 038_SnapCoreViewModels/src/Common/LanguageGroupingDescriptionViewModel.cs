/*
 * A text popover that shows a language grouping's description text and exposes the grouping it was
 * built from.
 */
using System;
namespace Snap.Core.ViewModels.Common
{
    public class LanguageGroupingDescriptionViewModel : TextPopoverViewModel
    {
        public LanguageGroupingDescriptionViewModel(LanguageGrouping grouping, Action onClose) : base(grouping.DescriptionText, onClose)
        {
            this.Grouping = grouping;
        }

        public LanguageGrouping Grouping { get; }
    }
}
