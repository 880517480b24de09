/*
 * Defines a settable Selected flag that IPageSetEditor's selection methods work on.
 */
using Snap.Core.EntityModel;
using SQLiteNetExtensions.Attributes;

namespace Snap.Core.DataModel
{
    public interface ISelectable
    {
        bool Selected { get; set; }
    }
}
