/*
 * Wraps one ActiveContentType value as a display-ready picker entry. The constructor stores the
 * type and the selection flag, then Localize fills FriendlyName from the converter's name form.
 * Both setters raise PropertyChanged only when the value really changes, so a bound list updates
 * only the entries that changed.
 */
using System;
using System.ComponentModel;
using Snap.Core.Common;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Converters;

namespace Snap.Core.ViewModels
{
    public class ActiveContentTypeInfo : ILocalizable, INotifyPropertyChanged
    {
        private string _friendlyName;
        private bool _isSelected;

        public ActiveContentTypeInfo(ActiveContentType type, bool isSelected)
        {
            Type = type;
            IsSelected = isSelected;
            Localize();
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        public string FriendlyName
        {
            get => _friendlyName;
            private set
            {
                // Ordinal comparison means a repeated Localize that yields the same text raises no
                // event.
                if (string.Equals(_friendlyName, value, StringComparison.Ordinal)) return;
                _friendlyName = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(FriendlyName)));
            }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value) return;
                _isSelected = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }

        public ActiveContentType Type { get; }

        public void Localize()
        {
            var converter = new ActiveContentTypeValueConverter();
            // Type never changes after construction, so calling this again, for example after a
            // language change, refreshes only the text.
            FriendlyName = (string) converter.Convert(Type, null!, ValueConverterOption.Name, null);
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
