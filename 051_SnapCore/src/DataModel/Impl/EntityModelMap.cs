namespace Snap.Core.DataModel.Impl
{
    /// <summary>
    /// Maps the entities of an inserted button's text to the entity model; passed along with an insertion.
    /// </summary>
    internal sealed class EntityModelMap
    {
    }
}
