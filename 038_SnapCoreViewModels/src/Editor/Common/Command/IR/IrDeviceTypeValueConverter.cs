/*
 * Exposes a value converter for IDeviceType enum values; every behaviour comes from
 * MvxEnumValueConverter, and it adds nothing of its own.
 */
using Snap.Core.Locale;
using Snap.Core.ViewModels.Converters;
using Briteza.IrAbstractionComponent.SignalLookup;

namespace Snap.Core.ViewModels.Editor.Common.Command.IR
{
    public class IrDeviceTypeValueConverter : MvxEnumValueConverter<IDeviceType>
    {
    }
}
