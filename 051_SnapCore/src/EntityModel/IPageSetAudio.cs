using Snap.Core.Common;

namespace Snap.Core.EntityModel
{
    /// <summary>
    /// A sound stored in a page set's database.
    /// </summary>
    public interface IPageSetAudio : IBritezaSound, IPageSetData
    {
    }
}
