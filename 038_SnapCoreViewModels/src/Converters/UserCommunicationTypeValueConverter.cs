using Snap.Core.Services.Impl;

namespace Snap.Core.ViewModels.Converters
{
	/// <summary>
	/// Converter for <see cref="UserCommunicationType"/>
	/// </summary>
	public class UserCommunicationTypeValueConverter : MvxEnumValueConverter<UserCommunicationType>
	{
	}
}
