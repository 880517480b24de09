/*
 * Converts TimeRangeShortcut enum values by inheriting MvxEnumValueConverter and adding nothing of
 * its own.
 */
using Snap.Core.ViewModels.Converters;

namespace Snap.Core.ViewModels.DataTracking
{
    public class TimeRangeShortcutValueConverter : MvxEnumValueConverter<TimeRangeShortcut>
    {
    }
}
