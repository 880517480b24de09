/*
 * Binds the AccessItModifier enum to the shared enum value converter base.
 */
using Snap.Core.ViewModels.Converters;
using Briteza.AccessIt;

namespace Snap.Core.ViewModels.Editor.Common.Command.AccessIt;

public class AccessItModifierValueConverter : MvxEnumValueConverter<AccessItModifier>
{
}
