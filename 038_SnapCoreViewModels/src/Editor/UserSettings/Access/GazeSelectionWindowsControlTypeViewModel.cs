/*
 * Lists the eye tracker's Windows control modes as selectable WindowsControlTypeInfo items and
 * keeps the chosen one in step with the tracker in both directions. The constructor builds one
 * item per mode and subscribes to the tracker's mode-change event. The WindowControlType setter
 * marks the selection on every item and writes the mode to the tracker. The event handler sends
 * tracker-side changes back through that same setter. Dispose must be called to remove the event
 * subscription.
 */
using System;
using System.Collections.Generic;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;

namespace Snap.Core.ViewModels.Editor.UserSettings.Access
{
    public class GazeSelectionWindowsControlTypeViewModel : SnapViewModelBase, ILocalizable, IDisposable
    {
        private readonly IEyeControlWrapper _eyeTracker;
        private readonly string _parentTitleKey;
        /// <summary>
        /// One item per WindowsControlMode value except Invalid, built once in the constructor;
        /// Localize only relabels the list and never rebuilds it.
        /// </summary>
        private readonly List<WindowsControlTypeInfo> _windowsControlTypes;
        /// <summary>
        /// The item whose Type matches the tracker's current mode; it stays null if the tracker
        /// reports a mode that has no item, such as Invalid.
        /// </summary>
        private WindowsControlTypeInfo _windowControlType;

        public GazeSelectionWindowsControlTypeViewModel(string parentTitleKey)
        {
            _eyeTracker = CoreIoc.Provider.Resolve<IEyeControlWrapper>();
            _eyeTracker.OnWindowsControlModeChanged += OnWindowsControlTypeChanged;

            _parentTitleKey = parentTitleKey;
            _windowsControlTypes = new List<WindowsControlTypeInfo>();
            foreach (WindowsControlMode type in Enum.GetValues(typeof(WindowsControlMode)))
            {
                if (type != WindowsControlMode.Invalid)
                {
                    var isTypeSupported = _eyeTracker.IsWindowsControlTypeSupported(type);
                    var isSelected = _eyeTracker.WindowsControlMode == type;
                    // Unsupported modes get a status key that the item localizes into its Status
                    // text; supported ones get null, which the item turns into an empty string.
                    var statusKey = !isTypeSupported ? "WindowsControlTypeNotAvailable" : null;
                    var info = new WindowsControlTypeInfo(type, statusKey, isTypeSupported, isSelected);
                    _windowsControlTypes.Add(info);
                    if (info.IsSelected)
                    {
                        _windowControlType = info;
                    }
                }
            }
            Localize();
        }

        public string ParentTitle { get; set { if (string.Equals(field, value, StringComparison.Ordinal)) return; field = value; RaisePropertyChanged(); } }

        public string Title { get; set { if (string.Equals(field, value, StringComparison.Ordinal)) return; field = value; RaisePropertyChanged(); } }

        public IEnumerable<WindowsControlTypeInfo> WindowControlTypes => _windowsControlTypes;

        public WindowsControlTypeInfo WindowControlType
        {
            get => _windowControlType;
            set
            {
                // This is a reference comparison, since WindowsControlTypeInfo does not override
                // Equals, so reassigning the current item does nothing.
                if (Equals(_windowControlType, value))
                {
                    return;
                }
                // Do not allow selecting unavailable window control type options
                if (value.IsAvailable)
                {
                    _windowControlType = value;
                    RaisePropertyChanged();
                    // Keeps IsSelected true only on the item whose Type matches the new selection,
                    // so list views show a single checked entry.
                    foreach (var info in _windowsControlTypes)
                    {
                        info.IsSelected = _windowControlType.Type == info.Type;
                    }
                    // The mode is written only when it differs, so when this setter is reached
                    // from the tracker's own change event the same mode is not written back.
                    if (_eyeTracker.WindowsControlMode != _windowControlType.Type)
                    {
                        _eyeTracker.WindowsControlMode = _windowControlType.Type;
                    }
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Localize()
        {
            foreach (var info in _windowsControlTypes)
            {
                info.Localize();
            }
            Title = Strings.WindowsControlType;
            if (!string.IsNullOrEmpty(_parentTitleKey))
            {
                ParentTitle = Localizer.Instance.Localize(_parentTitleKey, Strings.Culture);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _eyeTracker.OnWindowsControlModeChanged -= OnWindowsControlTypeChanged;
            }
        }

        /// <summary>
        /// Only a mode that has a matching item is applied, and an unknown mode leaves the
        /// selection unchanged; the setter also ignores an item that is not available.
        /// </summary>
        private void OnWindowsControlTypeChanged(object sender, WindowsControlMode type)
        {
            foreach (var info in _windowsControlTypes)
            {
                if (info.Type == type)
                {
                    WindowControlType = info;
                    break;
                }
            }
        }
    }
}
