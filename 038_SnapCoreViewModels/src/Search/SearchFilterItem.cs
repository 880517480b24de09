/*
 * A checkbox-style filter entry whose checked state is read lazily through one delegate and
 * written back through another. The first read of IsChecked caches the stored value. Later writes
 * update the cache, push the value out and notify bindings.
 */
using System;
using MvvmCross.ViewModels;

namespace Snap.Core.ViewModels.Search
{
    public class SearchFilterSettingsUpdater
    {
        public Func<bool> GetValue { get; set; }
        public Action<bool> Update { get; set; }
    }
    
    public class SearchFilterItem : MvxNotifyPropertyChanged
    {
        private readonly SearchFilterSettingsUpdater _settingsUpdater;
        /// <summary>
        /// Stays null until IsChecked is first read or set; once filled, GetValue is not consulted
        /// again.
        /// </summary>
        private bool? _isChecked;

        public SearchFilterItem(string filterName, SearchFilterSettingsUpdater settingsUpdater)
        {
            FilterName = filterName;
            _settingsUpdater = settingsUpdater;
        }

        public string FilterName { get; }

        public bool IsChecked
        {
            get
            {
                if (_isChecked != null)
                {
                    return _isChecked.Value;
                }

                // With no updater the filter starts unchecked.
                _isChecked = _settingsUpdater?.GetValue() ?? false;

                return _isChecked.Value;
            }
            set
            {
                // Reading IsChecked here loads the stored value first, so setting true when
                // storage already holds true makes no Update call and raises no event.
                if (IsChecked == value)
                {
                    return;
                }

                _isChecked = value;
                _settingsUpdater?.Update(_isChecked.GetValueOrDefault());
                RaisePropertyChanged(() => IsChecked);
            }
        }

        public string Label => FilterName ?? string.Empty;

        public override string ToString()
        {
            return Label;
        }
    }
}
