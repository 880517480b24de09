/*
 * Holds one Windows control mode as a list item, with its availability, a selection flag and
 * localized texts, and raises PropertyChanged only when a value actually changes. Type and
 * availability are set at construction, the owning list sets IsSelected, and Localize recomputes
 * the name, description and status text.
 */
using System.Runtime.CompilerServices;
using Snap.Core.Common;
using Snap.Core.ViewModels.Converters;
using Snap.Core.Locale;
using Snap.Core.Services;
using System.ComponentModel;

namespace Snap.Core.ViewModels.Editor.UserSettings.Access
{
    public class WindowsControlTypeInfo : ILocalizable, INotifyPropertyChanged
    {
        /// <summary>
        /// Null or empty for available modes, which gives an empty Status.
        /// </summary>
        private readonly string _statusKey;

        public WindowsControlTypeInfo(WindowsControlMode type, string statusKey, bool isAvailable, bool isSelected)
        {
            Type = type;
            IsAvailable = isAvailable;
            _statusKey = statusKey;
            IsSelected = isSelected;
            Localize();
        }

        public WindowsControlMode Type { get; }

        public bool IsAvailable { get; private set { if (field == value) return; field = value; RaisePropertyChanged(); } }

        public bool IsSelected { get; set { if (field == value) return; field = value; RaisePropertyChanged(); } }

        public string FriendlyName { get; private set { if (string.Equals(field, value, System.StringComparison.Ordinal)) return; field = value; RaisePropertyChanged(); } }

        public string Description { get; private set { if (string.Equals(field, value, System.StringComparison.Ordinal)) return; field = value; RaisePropertyChanged(); } }

        public string Status { get; private set { if (string.Equals(field, value, System.StringComparison.Ordinal)) return; field = value; RaisePropertyChanged(); } }

        public void Localize()
        {
            var converter = new WindowsControlModeValueConverter();
            // The same converter yields both texts; the Name or Description option picks which
            // one.
            FriendlyName = (string)converter.Convert(Type, null, ValueConverterOption.Name, null);
            Description = (string)converter.Convert(Type, null, ValueConverterOption.Description, null);
            Status = !string.IsNullOrEmpty(_statusKey) ? _statusKey.Localize() : "";
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
