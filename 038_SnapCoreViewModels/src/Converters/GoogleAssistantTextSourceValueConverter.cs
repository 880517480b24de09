using Snap.Core.Common;

namespace Snap.Core.ViewModels.Converters
{
	/// <summary>
	/// Converter for <see cref="GoogleAssistantTextSource"/>.
	/// </summary>
	public class GoogleAssistantTextSourceValueConverter : MvxEnumValueConverter<GoogleAssistantTextSource>
	{
	}
}
