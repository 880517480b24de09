using System;
using Microsoft.UI.Xaml.Data;
using Snap.Core.Commands;
using Snap.Core.Locale;

namespace Snap.Windows.WinUI.Common.Converters
{
    /// <summary>
    /// Gives a behaviour support button's label. A button without a label shows the localized
    /// ConverterParameter instead ("First", "Next", "Then", "Last" or "ScriptLine", the same keys
    /// its button editor is titled with); that fallback is shown nowhere and is the plainest form.
    /// </summary>
    public class BehaviorSupportEditorButtonLabelConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            var label = (value as BehaviorSupportButtonData)?.Label;
            if (string.IsNullOrEmpty(label) && parameter is string key)
            {
                label = Localizer.Instance.Localize(key, Strings.Culture);
            }

            return label ?? string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotSupportedException();
        }
    }
}
