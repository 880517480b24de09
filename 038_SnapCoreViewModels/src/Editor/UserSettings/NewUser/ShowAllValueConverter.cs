/*
 * Converts ShowAll enum values through the shared enum converter base.
 */
using Snap.Core.Models;
using Snap.Core.ViewModels.Converters;

namespace Snap.Core.ViewModels.Editor.UserSettings.NewUser;

public class ShowAllValueConverter : MvxEnumValueConverter<ShowAll>
{
}
