/*
 * Abstract base for voice picker entries: subclasses supply Type, and Localize and CompareTo
 * default to a no-op and 1.
 */
using Snap.Core.Locale;
using System.Globalization;
using MvvmCross.ViewModels;

namespace Snap.Core.ViewModels.Editor.UserSettings.VoiceDownload
{
    public abstract class VoicePickerItemInfoBase : MvxNotifyPropertyChanged, ILocalizable
    {
        public abstract VoicePickerItemType Type { get; }

        public virtual void Localize()
        {

        }

        /// <summary>
        /// Returns 1 for any other item and any culture unless a subclass overrides it.
        /// </summary>
        public virtual int CompareTo(VoicePickerItemInfoBase other, CultureInfo primaryCulture)
        {
            return 1;
        }
    }
}
