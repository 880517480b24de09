/*
 * Gives the localized resource string for each DwellFeedbackType value.
 */
using Snap.Core.Common;

namespace Snap.Core.ViewModels.Converters
{
    public class DwellFeedbackValueConverter : MvxEnumValueConverter<DwellFeedbackType>
    {
    }
}
