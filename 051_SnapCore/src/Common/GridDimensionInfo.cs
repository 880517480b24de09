using System;
using System.ComponentModel;
using System.Linq;
using Snap.Core.Locale;

namespace Snap.Core.Common
{
    /// <summary>
    /// A grid size paired with its display name, e.g. "3 x 2". An instance from the parameterless
    /// constructor has a null Name and counts as empty.
    /// </summary>
    public class GridDimensionInfo : IEquatable<GridDimensionInfo>, IComparable, INotifyPropertyChanged
    {
        // get the standard grid dimensions supported based on software/product constraints
        // we are limiting the Min rows/columns to 1 and the Max rows/columns to 15
        public static int MinGridDimension = 1;
        public static int MaxGridDimension = 15;
        public static readonly GridDimensionInfo[] GridDimensions = null;
        public static readonly GridDimensionInfo[] StandardGridDimensions =
        {
            new GridDimensionInfo(new GridDimension(1, 1)),
            new GridDimensionInfo(new GridDimension(2, 1)),
            new GridDimensionInfo(new GridDimension(2, 2)),
            new GridDimensionInfo(new GridDimension(3, 2)),
            new GridDimensionInfo(new GridDimension(3, 3)),
            new GridDimensionInfo(new GridDimension(4, 2)),
            new GridDimensionInfo(new GridDimension(4, 3)),
            new GridDimensionInfo(new GridDimension(4, 4)),
            new GridDimensionInfo(new GridDimension(5, 3)),
            new GridDimensionInfo(new GridDimension(5, 5)),
            new GridDimensionInfo(new GridDimension(6, 6)),
            new GridDimensionInfo(new GridDimension(7, 4)),
            new GridDimensionInfo(new GridDimension(7, 7)),
            new GridDimensionInfo(new GridDimension(8, 5)),
            new GridDimensionInfo(new GridDimension(9, 6)),
            new GridDimensionInfo(new GridDimension(9, 7)),
            new GridDimensionInfo(new GridDimension(10, 6)),
            new GridDimensionInfo(new GridDimension(10, 8)),
        };

        /// <summary>
        /// Static field initializers run before this body, so MinGridDimension and MaxGridDimension
        /// already hold 1 and 15 here, and the null given to GridDimensions is replaced.
        /// </summary>
        static GridDimensionInfo()
        {
            // populate the full grid dimensions
            int idx = 0;
            // 15 * 15 = 225 slots filled row by row: rows 3, columns 2 lands at index (3-1)*15 +
            // (2-1) = 31, and the last slot is 15 x 15.
            GridDimensions = new GridDimensionInfo[MaxGridDimension * MaxGridDimension];
            for (int row = MinGridDimension; row <= MaxGridDimension; ++row)
            {
                for (int col = MinGridDimension; col <= MaxGridDimension; ++col)
                {
                    GridDimensions[idx] = new GridDimensionInfo(new GridDimension(row, col));
                    ++idx;
                }
            }
        }

        /// <summary>
        /// Raised when a property value changes.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The grid dimension.
        /// </summary>
        public GridDimension GridDimension { get; }
        /// <summary>
        /// The name of the grid display string.
        /// </summary>
        public string Name
        {
            get { return _name; }
            private set
            {
                if (!string.Equals(_name, value, StringComparison.Ordinal))
                {
                    _name = value;
                    // IsEmpty is derived from Name, so listeners are told it may have changed as
                    // well.
                    OnPropertyChanged(nameof(IsEmpty));
                    OnPropertyChanged(nameof(Name));
                }
            }
        }
        /// <summary>
        /// Return true if the GridDimensionInfo is empty, false if not.
        /// </summary>
        public bool IsEmpty => string.IsNullOrEmpty(Name);
        private string _name;
        public GridDimensionInfo(GridDimension gridDimension)
        {
            GridDimension = gridDimension;
            Name = string.Format("{0} x {1}", GridDimension.Rows, GridDimension.Columns);
        }
        /// <summary>
        /// Create an empty GridDimensionInfo object
        /// </summary>
        public GridDimensionInfo()
        {
        }
        /// <summary>
        /// Anything that is not a GridDimensionInfo, null included, sorts before this instance.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (!(obj is GridDimensionInfo other))
            {
                return 1;
            }

            return GridDimension.CompareTo(other.GridDimension);
        }
        /// <summary>
        /// Return true if the passed in object has the same dimensions, false if not.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(GridDimensionInfo other)
        {
            if (other == null)
            {
                return false;
            }

            // Two empty instances are equal whatever their dimensions.
            if (IsEmpty)
            {
                return other.IsEmpty;
            }

            return GridDimension.Equals(other.GridDimension);
        }
        /// <summary>
        /// Find the grid dimension in our set from the passed in grid dimension, returning the largest one if not found.
        /// </summary>
        public static GridDimensionInfo FindGridDimensionInfo(GridDimension gridDimension)
        {
            foreach (var dimension in GridDimensions)
            {
                if (gridDimension.Equals(dimension.GridDimension))
                {
                    return dimension;
                }
            }
            // An unmatched size falls back to the last entry, 15 x 15, and never returns null.
            return GridDimensions[GridDimensions.Length - 1];
        }

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event for the specified property.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
