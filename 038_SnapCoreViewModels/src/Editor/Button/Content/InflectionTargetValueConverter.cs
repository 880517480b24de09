/*
 * Converts InflectionTarget enum values, taking all behavior from MvxEnumValueConverter.
 */
using Snap.Core.Locale;
using Snap.Core.ViewModels.Converters;

namespace Snap.Core.ViewModels.Editor.Button.Content
{
    public class InflectionTargetValueConverter: MvxEnumValueConverter<InflectionTarget>
    {
    }
}
