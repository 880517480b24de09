/*
 * An enum value converter for SmartSymLayout that takes all of its behaviour from its generic
 * base.
 */
using Snap.Core.Common;

namespace Snap.Core.ViewModels.Editor.Button
{
    public class SmartSymLayoutValueConverter: Converters.MvxEnumValueConverter<SmartSymLayout>
    {
    }
}
