using Snap.Core.Common;

namespace Snap.Core.ViewModels.Converters
{
	/// <summary>
	/// Converter for <see cref="ButtonMessageAction"/>.
	/// </summary>
	public class ButtonMessageActionValueConverter : MvxEnumValueConverter<ButtonMessageAction>
	{
	}
}
