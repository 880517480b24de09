using Snap.Core.Services.Impl;

namespace Snap.Core.ViewModels.Converters
{
	/// <summary>
	/// Converter for <see cref="PageSetCategory"/>.
	/// </summary>
	public class PageSetCategoryValueConverter : MvxEnumValueConverter<PageSetCategory>
	{
	}
}
