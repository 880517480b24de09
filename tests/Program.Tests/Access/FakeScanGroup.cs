/*
 * Provides a group item whose children are handed to the access model in the order given. Its
 * bounds become the smallest rectangle that holds all of them.
 */
using System.Collections.Generic;
using Briteza.Access;
using Briteza.Access.BasicAccess;

namespace Program.Tests.Access
{
    /// <summary>
    /// A group of buttons (a page, or a scan group on it) that lists its children in order.
    /// </summary>
    internal sealed class FakeScanGroup : FakeAccessItem, IScanGroup
    {
        private readonly FakeAccessItem[] _children;

        public FakeScanGroup(string name, params FakeAccessItem[] children)
            : base(name)
        {
            _children = children;
            // With no children, the 90 by 90 square at the origin from the base constructor stays
            // as the bounds.
            if (children.Length > 0)
            {
                // The starting values let the first child set every edge. Example: a at (0,0) and
                // b at (100,0), both 90 wide, give left 0, right 190, top 0 and bottom 90, so a
                // box 190 by 90.
                float left = float.MaxValue, top = float.MaxValue, right = 0, bottom = 0;
                foreach (var child in children)
                {
                    var b = child.AccessibilityBounds;
                    left = System.Math.Min(left, b.Left);
                    top = System.Math.Min(top, b.Top);
                    right = System.Math.Max(right, b.Right);
                    bottom = System.Math.Max(bottom, b.Bottom);
                }
                AccessibilityBounds = new BritezaAccessRect(left, top, right - left, bottom - top);
            }
        }

        public bool StayInside { get; set; }
        public bool Passthrough { get; set; }

        /// <summary>
        /// The grouped flag is not read. Children are added as one flat list, and a nested group is
        /// added as a single item.
        /// </summary>
        public void BuildAccessibilityModel(List<IAccessibilityItem> model, bool grouped) => model.AddRange(_children);
    }
}
