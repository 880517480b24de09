using System;
using System.Collections.Generic;
using System.Linq;
using SQLite.Net;
using Snap.Core.Common;

namespace Snap.Core.EntityModel
{
    /// <summary>
    /// The layout settings used for one of the generated pages.
    /// </summary>
    /// <remarks>
    /// Pages are coupled to: the number of columns and rows, and whether they're enabled for button navigation.
    /// Additionally, the language level is an attribute of the page that must be stored.
    /// </remarks>
    public struct PageLayoutSetting  : ISerializable<string>  , IEquatable<PageLayoutSetting>
    {
        #region Constructors and Destructors

        public PageLayoutSetting(GridDimension gridDimension, bool useButtonNavigation = false, int languageLevel = 0, object tag = null)
            : this()
        {
            GridDimension = gridDimension;
            UseButtonNavigation = useButtonNavigation;
            LanguageLevel = languageLevel;
            Tag = tag;
        }

        /// <summary>
        /// Parses the Serialize format "Columns,Rows,UseButtonNavigation,LanguageLevel", e.g.
        /// "4,3,True,2". Fewer than four fields or non-numeric values throw. Tag is never restored.
        /// </summary>
        public PageLayoutSetting(string data)
            : this()
        {
            // Ordering is important here
            var metadata = data.Split(',');
            GridDimension = new GridDimension(Convert.ToInt32(metadata[0]), Convert.ToInt32(metadata[1]));
            UseButtonNavigation = Convert.ToBoolean(metadata[2]);
            LanguageLevel = Convert.ToInt32(metadata[3]);
            Tag = null;
        }

        #endregion Constructors and Destructors

        #region Public Properties

        public GridDimension GridDimension { get; }
        public bool UseButtonNavigation { get; }
        public int LanguageLevel { get; }  // this is the value that corresponds to the platform language level

        /// <summary>
        /// Any reference type that can be used to link a <see cref="PageLayoutSetting"/> to other objects.
        /// </summary>
        public object Tag { get; set; }

        #endregion Public Properties

        #region Public Methods

        public PageLayoutSetting ClosestMatch(IEnumerable<PageLayoutSetting> candidates)
        {
            // Lambdas inside a struct cannot capture this, so the comparison target is copied into
            // a local.
            var target = this;
            // The nearest column count wins, and a tie goes to fewer columns: for a 4-column
            // target, 3 beats 5. Next come matching navigation, matching language level, nearest
            // row count, then fewer rows. Any remaining tie keeps input order.
            var ordered = candidates
                .OrderBy(pl => Math.Abs(pl.GridDimension.Columns - target.GridDimension.Columns))
                .ThenBy(pl => pl.GridDimension.Columns - target.GridDimension.Columns)
                .ThenByDescending(pl => pl.UseButtonNavigation == target.UseButtonNavigation)
                .ThenByDescending(pl => pl.LanguageLevel == target.LanguageLevel)
                .ThenBy(pl => Math.Abs(pl.GridDimension.Rows - target.GridDimension.Rows))
                .ThenBy(pl => pl.GridDimension.Rows - target.GridDimension.Rows);

            // Empty candidates yield default(PageLayoutSetting).
            return ordered.FirstOrDefault();
        }

        /// <summary>
        /// Tag takes no part in equality.
        /// </summary>
        public bool Equals(PageLayoutSetting other)
        {
            return GridDimension.Equals(other.GridDimension) && UseButtonNavigation == other.UseButtonNavigation && LanguageLevel == other.LanguageLevel;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is PageLayoutSetting))
            {
                return false;
            }

            var other = (PageLayoutSetting) obj;
            return GridDimension.Equals(other.GridDimension) && UseButtonNavigation == other.UseButtonNavigation && LanguageLevel == other.LanguageLevel;
        }

        // ReSharper disable once NonReadonlyMemberInGetHashCode
        public override int GetHashCode()
        {
            // Serialize uses the same fields Equals compares and leaves out Tag.
            return Serialize().GetHashCode();
        }
        public string Serialize()
        {
            return $@"{GridDimension.Columns},{GridDimension.Rows},{UseButtonNavigation},{LanguageLevel}";
        }

        #endregion Public Methods
    }
}
