using Snap.Core.EntityModel;

namespace Snap.Core.ViewModels.Converters
{
	/// <summary>
	/// Provides a standard Snap way to convert the <see cref="CopyToActionsOption"/> enum into a resource string.
	/// </summary>
	public class CopyToActionsOptionValueConverter : MvxEnumValueConverter<CopyToActionsOption>
	{
	}
}
