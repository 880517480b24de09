using System.ComponentModel.Design;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Snap.Core.Common;

namespace Snap.Windows.WinUI.Common.Views.Common
{
    /// <summary>
    /// Picks BritezaImageTemplate for IBritezaImage content; anything else falls back to the base
    /// selection.
    /// </summary>
    public sealed class SnapButtonContentTemplateSelector : DataTemplateSelector
    {
        public DataTemplate BritezaImageTemplate { get; set; }

        protected override DataTemplate SelectTemplateCore(object item, DependencyObject container)
        {
            if (item is IBritezaImage)
            {
                return BritezaImageTemplate;
            }

            return base.SelectTemplateCore(item, container);
        }
    }
}
