/*
 * Value converter for RestorePackageFilter values; all its behaviour comes from
 * MvxEnumValueConverter.
 */
namespace Snap.Core.ViewModels.Editor.UserSettings.NewUser
{
    using Converters;

    public class RestorePackageFilterValueConverter : MvxEnumValueConverter<RestorePackageFilter>
    {
    }
}
