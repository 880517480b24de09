using Snap.Core.Common;

namespace Snap.Core.ViewModels.Converters
{
	/// <summary>
	/// Converter for <see cref="ScanGroupVisualizationType"/>.
	/// </summary>
	public class ScanGroupVisualizationTypeValueConverter : MvxEnumValueConverter<ScanGroupVisualizationType>
	{
	}
}
