/*
 * Converts ToolbarLocation enum values for bindings, entirely through the inherited enum
 * converter.
 */
using Snap.Core.Common;
using Snap.Core.ViewModels.Converters;

namespace Snap.Core.ViewModels.Editor.PageSet
{
    public class ToolbarLocationValueConverter : MvxEnumValueConverter<ToolbarLocation>
    {
    }
}
