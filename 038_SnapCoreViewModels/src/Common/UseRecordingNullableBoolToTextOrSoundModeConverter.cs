/*
 * Converts between a nullable bool and TextOrSoundMode for bindings: true gives Sound, while false
 * and null both give NoSound.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;
using Snap.Core.Common;

namespace Snap.Core.ViewModels.Common
{
    public class UseRecordingNullableBoolToTextOrSoundModeConverter : MvxValueConverter<bool?, TextOrSoundMode>
    {
        public bool? ConvertBack(TextOrSoundMode value)
        {
            return ConvertBack(value, targetType: null, parameter: null, culture: null);
        }
        protected override TextOrSoundMode Convert(bool? value, Type targetType, Object parameter, CultureInfo culture)
        {
           if (value == null)
            {
                return TextOrSoundMode.NoSound;
            }

            return value == false
                    ? TextOrSoundMode.NoSound
                    : TextOrSoundMode.Sound;
        }

        protected override bool? ConvertBack(TextOrSoundMode value, Type targetType, object parameter, CultureInfo culture)
        {
            // The reverse is not symmetric. NoSound and EditingDisabled give null and every other
            // mode gives true, so false never comes back: false converts to NoSound, which
            // converts back to null.
            if (value == TextOrSoundMode.NoSound || value == TextOrSoundMode.EditingDisabled)
            {
                return null;
            }

            return true;
        }
    }
}
