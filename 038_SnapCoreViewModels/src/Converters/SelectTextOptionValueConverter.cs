using Snap.Core.Commands.MessageWindow;

namespace Snap.Core.ViewModels.Converters
{
	/// <summary>
	/// Provides a standard Snap way to convert the <see cref="SelectTextOption"/> enum into a resource string.
	/// </summary>
	public class SelectTextOptionValueConverter : MvxEnumValueConverter<SelectTextOption>
	{
	}
}
