/*
 * Defines the element kinds, Button through Cello, and IElement, which reports one of them.
 */
using Snap.Core.DataModel;

namespace Snap.Core.EntityModel
{
    public enum ElementType
    {
        Button,
        MessageWindow,
        Transient,
        Undefined,
        Cello,
    }
    public interface IElement
    {
        ElementType ElementType { get; }
    }
}
