using System.ComponentModel;
using Snap.Core.DataModel;
#pragma warning disable CSE0003

namespace Snap.Core.EntityModel
{
    /// <summary>
    /// Represents the layout of a page.
    /// </summary>
    public partial class PageLayout : IPersistable, INotifyPropertyChanged
    {
    }
}
