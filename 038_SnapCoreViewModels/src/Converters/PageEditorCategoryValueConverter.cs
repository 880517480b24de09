using Snap.Core.Common;
using Snap.Core.Locale;

namespace Snap.Core.ViewModels.Converters
{
	/// <summary>
	/// Converter for <see cref="PageEditorCategory"/>.
	/// </summary>
	public class PageEditorCategoryValueConverter : MvxEnumValueConverter<PageEditorCategory>
	{
	}
}
