/*
 * Binds UiLearningStatus values through the inherited enum value converter.
 */
using Snap.Core.ViewModels.Converters;

namespace Snap.Core.ViewModels.Editor.Common.Command.IR
{
    public class RemoteLearningStatusValueConverter : MvxEnumValueConverter<UiLearningStatus>
    {
    }
}
