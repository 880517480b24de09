using Snap.Core.Common;

namespace Snap.Core.ViewModels.Converters
{
	/// <summary>
	/// Converter for <see cref="ButtonEditorCategory"/>.
	/// </summary>
	public class ButtonEditorCategoryValueConverter : MvxEnumValueConverter<ButtonEditorCategory>
	{
	}
}
