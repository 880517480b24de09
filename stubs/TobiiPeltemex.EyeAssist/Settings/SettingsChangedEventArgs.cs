// Stand-in for the EyeAssist eye-tracker client SDK: the new value of a changed setting.
using System;

namespace TobiiPeltemex.EyeAssist.Client.Settings
{
    public class SettingsChangedEventArgs<T> : EventArgs
    {
        public SettingsChangedEventArgs(T newValue)
        {
            NewValue = newValue;
        }

        public T NewValue { get; }
    }
}
