using Snap.Core.Common;

namespace Snap.Core.ViewModels.Converters
{
	/// <summary>
	/// Converter for <see cref="LinkIndicatorStyle"/>
	/// </summary>
	public class ButtonLinkIndicatorStyleValueConverter : MvxEnumValueConverter<LinkIndicatorStyle>
	{
		/// <summary>
		/// Gets a resource lookup key for a given enum value, taking into account <paramref name="option"/>.
		/// </summary>
		/// <param name="value">The <see cref="LinkIndicatorStyle"/> to get a resource lookup key for.</param>
		/// <param name="option">A <see cref="ValueConverterOption"/> that allows the caller to request a resource lookup key for other than the default implementation.</param>
		/// <returns></returns>
		protected override string GetKey(LinkIndicatorStyle value, ValueConverterOption option)
		{
			switch (value)
			{
				case LinkIndicatorStyle.None:
					return "ButtonLinkIndicatorStyle_None";
				// The key names don't follow the enum names: Folders uses "_Folder" and
				// Icons uses "_Icon". A rename on either side needs matching resource entries.
				case LinkIndicatorStyle.Folders:
					return "ButtonLinkIndicatorStyle_Folder";
				case LinkIndicatorStyle.CornerTab:
					return "ButtonLinkIndicatorStyle_CornerTab";
				case LinkIndicatorStyle.Icons:
					return "ButtonLinkIndicatorStyle_Icon";
			}
			// Unmapped values fall back to the default key.
			return base.GetKey(value, option);
		}
	}
}
