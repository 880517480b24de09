using Snap.Core.Common;

namespace Snap.Core.ViewModels.Converters
{
	/// <summary>
	/// Converter for <see cref="KeyType"/>.
	/// </summary>
	public class KeyTypeValueConverter : MvxEnumValueConverter<KeyType>
	{
	}
}
