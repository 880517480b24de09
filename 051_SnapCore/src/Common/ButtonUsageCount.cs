using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Snap.Core.Common
{
    /// <summary>
    /// How often a button was pressed (and pressed while modeling) in a view mode and period. The
    /// counts grow as presses are tracked and raise PropertyChanged.
    /// </summary>
    public class ButtonUsageCount : INotifyPropertyChanged
    {
        private int _count;
        private int _modelingCount;

        /// <summary>
        /// The counts are set on the fields directly, so the starting values raise no
        /// PropertyChanged. The period bounds are not checked against each other.
        /// </summary>
        public ButtonUsageCount(ButtonUsageCountViewMode viewMode, DateTime periodStart, DateTime periodEnd, int count, int modelingCount)
        {
            ViewMode = viewMode;
            PeriodStart = periodStart;
            PeriodEnd = periodEnd;
            _count = count;
            _modelingCount = modelingCount;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ButtonUsageCountViewMode ViewMode { get; }

        public DateTime PeriodStart { get; }

        public DateTime PeriodEnd { get; }

        public int Count
        {
            get => _count;
            set
            {
                // Setting the same value returns early, so listeners see only real changes.
                if (_count == value) return;
                _count = value;
                OnPropertyChanged();
            }
        }

        public int ModelingCount
        {
            get => _modelingCount;
            set
            {
                if (_modelingCount == value) return;
                _modelingCount = value;
                OnPropertyChanged();
            }
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
