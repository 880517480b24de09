using Snap.Core.Common;

namespace Snap.Core.ViewModels.Converters
{
	/// <summary>
	/// Converter for converting the StaticFeedbackType to values in the local Locale Manager
	/// </summary>
	public class StaticFeedbackValueConverter : MvxEnumValueConverter<StaticFeedbackType>
	{
	}
}
