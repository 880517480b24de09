/*
 * Describes a button for reading only: its label, message, colors, font, symbol image, sounds,
 * command flags and usage count, plus the ElementType it inherits from IElement.
 */
using Snap.Core.Common;
using Snap.Core.DataModel.Impl;
using Snap.Core.EntityModel;

namespace Snap.Core.DataModel
{
    public interface IButton : IElement
    {
        string Label { get; }

        string CurrentLabel { get; }

        bool Disabled { get; }

        string Message { get; }

        string AudioCue { get; }

        BritezaColor LabelColor { get; }

        BritezaColor BackgroundColor { get; }

        BritezaColor CurrentBackgroundColor { get; }

        BritezaColor BorderColor { get; }

        float BorderThickness { get; }

        string FontFamily { get; }

        /// <summary>
        /// FontSize, FontStyle and SmartSymLayout are nullable, so readers must handle a missing
        /// value.
        /// </summary>
        float? FontSize { get; }

        BritezaFontStyle? FontStyle { get; }

        SmartSymLayout? SmartSymLayout { get; }

        ButtonCommandFlags CommandFlags { get; }

        IBritezaImage CurrentImage { get; }

        ButtonContentType ContentType { get; }

        IBritezaSound MessageRecording { get; }

        IBritezaSound AudioCueRecording { get; }

        /// <summary>
        /// Both Use...Recording flags are nullable, so a caller must handle null as well as true
        /// and false.
        /// </summary>
        bool? UseMessageRecording { get; }

        bool? UseAudioCueRecording { get; }

        ButtonUsageCount CachedUsageCount { get; }

        ActiveContentType ActiveContentType { get; }


    }
}
