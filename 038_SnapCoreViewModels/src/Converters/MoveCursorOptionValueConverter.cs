using Snap.Core.Commands.MessageWindow;

namespace Snap.Core.ViewModels.Converters
{
	/// <summary>
	/// Provides a standard Snap way to convert the <see cref="MoveCursorOption"/> enum into a resource string.
	/// </summary>
	public class MoveCursorOptionValueConverter : MvxEnumValueConverter<MoveCursorOption>
	{
	}
}
