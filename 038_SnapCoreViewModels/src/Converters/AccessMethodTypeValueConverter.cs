namespace Snap.Core.ViewModels.Converters
{
	/// <summary>
	/// Converter for <see cref="Briteza.Access.AccessMethodType"/>.
	/// </summary>
	public class AccessMethodTypeValueConverter : MvxEnumValueConverter<Briteza.Access.AccessMethodType>
	{
	}
}
