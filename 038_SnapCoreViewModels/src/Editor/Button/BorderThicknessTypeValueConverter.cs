/*
 * Converts BorderThicknessType values using only the inherited enum converter.
 */
using Snap.Core.Common;
using Snap.Core.ViewModels.Converters;

namespace Snap.Core.ViewModels.Editor.Button
{
	public class BorderThicknessTypeValueConverter : MvxEnumValueConverter<BorderThicknessType>
	{
	}
}
