/*
 * A group that appends its items to a model list supplied by the caller, with a grouped flag.
 */
using System.Collections.Generic;

namespace Briteza.Access
{
    public interface IAccessibilityGroup : IAccessibilityItem
    {
        void BuildAccessibilityModel(List<IAccessibilityItem> model, bool grouped);
    }
}
