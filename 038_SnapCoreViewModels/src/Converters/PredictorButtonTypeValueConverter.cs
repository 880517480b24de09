using Snap.Core.Common;

namespace Snap.Core.ViewModels.Converters
{
	/// <summary>
	/// Converter for <see cref="PredictorButtonType"/>
	/// </summary>
	public class PredictorButtonTypeValueConverter : MvxEnumValueConverter<PredictorButtonType>
	{
	}
}
