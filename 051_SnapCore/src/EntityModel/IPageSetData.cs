/*
 * Defines stored page set data by its integer Id alone.
 */
namespace Snap.Core.EntityModel
{
    public interface IPageSetData
    {
        int Id { get; }
    }
}
