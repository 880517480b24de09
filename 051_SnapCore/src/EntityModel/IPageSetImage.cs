using Snap.Core.Common;

namespace Snap.Core.EntityModel
{
    /// <summary>
    /// An image stored in a page set's database.
    /// </summary>
    public interface IPageSetImage : IBritezaImage, IPageSetData
    {
    }
}
