/*
 * Provides two shared transient elements that mark scroll-up and scroll-down positions, told apart
 * only by IsScrollUp.
 */
using Snap.Core.EntityModel;

namespace Snap.Core.DataModel.Impl
{
    public class ScrollingButton : IElement
    {
        public static ScrollingButton ScrollUpButton = new ScrollingButton { IsScrollUp = true };
        public static ScrollingButton ScrollDownButton = new ScrollingButton { IsScrollUp = false };
        public ElementType ElementType { get; } = ElementType.Transient;
        public bool IsScrollUp { get; private set; }
        public bool IsScrollDown => !IsScrollUp;
    }
}
