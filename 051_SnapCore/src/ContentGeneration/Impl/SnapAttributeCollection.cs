using System.Collections;
using System.Collections.Generic;

namespace Snap.Core.ContentGeneration.Impl
{
    /// <summary>
    /// The data attributes of a content tree path, in order from the outermost level.
    /// </summary>
    public class SnapAttributeCollection : IAttributeCollection
    {
        private readonly List<IDataAttribute> _attributes;

        public SnapAttributeCollection(params IDataAttribute[] attributes)
        {
            _attributes = new List<IDataAttribute>(attributes);
        }

        public SnapAttributeCollection(IEnumerable<IDataAttribute> attributes)
        {
            _attributes = new List<IDataAttribute>(attributes);
        }

        /// <summary>
        /// Adds the next, deeper level of the path.
        /// </summary>
        public void Add(IDataAttribute attribute)
        {
            _attributes.Add(attribute);
        }

        public IEnumerator<IDataAttribute> GetEnumerator()
        {
            return _attributes.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
