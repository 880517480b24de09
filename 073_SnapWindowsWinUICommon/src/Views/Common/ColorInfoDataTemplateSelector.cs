/*
 * Picks which of four settable templates an items control uses for a color entry, by testing the
 * item's runtime type against each color kind in turn.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Snap.Core.ViewModels.Common;

namespace Snap.Windows.WinUI.Common.Views.Common
{
    public class ColorInfoDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate? NewColorDataTemplate { get; set; }

        public DataTemplate? NoColorDataTemplate { get; set; }

        public DataTemplate? ConcreteColorDataTemplate { get; set; }

        public DataTemplate? ImageColorDataTemplate { get; set; }

        protected override DataTemplate? SelectTemplateCore(
            object item,
            DependencyObject container)
        {
            // Checks run in this order and the first match returns its template, even when that
            // property was never set and is null.
            if (item is NewColor)
            {
                return NewColorDataTemplate;
            }
            if (item is NoColor)
            {
                return NoColorDataTemplate;
            }
            if (item is ConcreteColor)
            {
                return ConcreteColorDataTemplate;
            }
            if (item is ImageColor)
            {
                return ImageColorDataTemplate;
            }

            // Any other item, null included, is left to the base selector.
            return base.SelectTemplateCore(item, container);
        }
    }
}
