/*
 * Answers path queries over an XML element tree. Each entry of an attribute collection names a
 * child element and the attribute key/value pairs it must carry, and entries are matched one
 * nesting level at a time, starting from Contents. GetSubElements streams the results of the
 * recursive FindSubElements, and HasAttribute checks an attribute on Contents or on the first
 * element such a path reaches. The search is lazy, so nothing runs until the result is enumerated.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Snap.Core.ContentGeneration.Impl
{
    /// <summary>
    ///     Snap implementation of <see cref="IContentTree{TContent}" />.
    ///     Provides the implementation for navigating the contents of an XML file of Snap contents.
    /// </summary>
    public class SnapContentTree<TContent> : IContentTree<TContent>
        where TContent : XElement
    {
        /// <summary>
        /// At the final path level, children are sorted by their Label attribute only when their
        /// parent has Alpha set to True, compared ignoring case.
        /// </summary>
        private static readonly string _sortChildrenAttributeKey = "Alpha";
        private static readonly string _sortChildrenAttributeValue = "True";
        private static readonly string _sortChildrenByAttribute = "Label";

        /// <inheritdoc />
        public SnapContentTree(TContent contents)
        {
            Contents = contents;
        }

        /// <inheritdoc />
        public TContent Contents { get; set; }

        public IEnumerable<TContent> GetSubElements(IAttributeCollection searchAttribs)
        {
            foreach (TContent element in FindSubElements(Contents, searchAttribs))
            {
                yield return element;
            }
        }

        /// <inheritdoc />
        public bool HasAttribute(string key, string value = null, IAttributeCollection pathToElement = null)
        {
            // With a path, only the first match is checked; a path that matches nothing gives null
            // and so false.
            TContent element = pathToElement != null ? GetSubElements(pathToElement)?.FirstOrDefault() : this.Contents;
            if (element is null)
            {
                return false;
            }

            if (value != null)
            {
                // This value check ignores case, while the path filters in FindSubElements compare
                // attribute values exactly and case-sensitively.
                return element.Attribute(key)?.Value.Equals(value, System.StringComparison.OrdinalIgnoreCase) == true;
            }

            return element.Attribute(key) != null;
        }

        #region Helper

        /// <summary>
        ///     Recursive search method for finding an element in an xml structure given a parent element.
        ///     The recursive search is constrained around the order of specified element attributes supplied in
        ///     searchAttribs.
        /// </summary>
        private static IEnumerable<TContent> FindSubElements(TContent parent, IAttributeCollection searchAttribs)
        {
            var searchAttribList = searchAttribs.ToList();
            // An empty path yields no elements, not the parent itself.
            if (searchAttribList.Count == 0)
            {
                yield break;
            }

            string currXName = searchAttribList[0].RootName;
            // For a two-entry path, the first entry picks matching children of parent, and the
            // second, handled by recursion, picks matching children of each of those.
            if (searchAttribList.Count == 1)
            {
                var descendants = parent.Elements(currXName).ToList();
                if (!descendants.Any())
                {
                    yield break;
                }

                bool? sortChildren =
                    parent.Attribute(_sortChildrenAttributeKey)?.Value.Equals(_sortChildrenAttributeValue, System.StringComparison.OrdinalIgnoreCase);
                if (sortChildren == true)
                {
                    bool hasLabelAttrs = descendants.Any(elm => elm.Attribute(_sortChildrenByAttribute) != null);
                    if (hasLabelAttrs)
                    {
                        // Elements without Label sort ahead of labelled ones, and the filter below
                        // keeps this order.
                        descendants = descendants
                            .OrderBy(xElem => xElem.Attribute(_sortChildrenByAttribute)?.Value).ToList();
                    }
                }

                foreach (var item in searchAttribs.ElementAt(0))
                {
                    // Each key/value pair of the entry narrows the list, so a child must match
                    // every pair.
                    descendants = descendants.Where(element =>
                        element.Attribute(item.Key)?.Value?.Equals(item.Value) == true).ToList();
                }

                foreach (XElement elem in descendants)
                {
                    yield return elem as TContent;
                }
            }
            else
            {
                var xElements = parent.Elements(currXName);
                foreach (var item in searchAttribs.ElementAt(0))
                {
                    xElements = xElements.Where(element =>
                        element.Attribute(item.Key)?.Value?.Equals(item.Value) == true);
                }

                foreach (XElement elem in xElements)
                {
                    // The remaining entries are rewrapped and searched beneath each matching
                    // child, so results come out depth-first in document order.
                    IEnumerable<TContent> subNodes =
                        SnapContentTree<TContent>.FindSubElements(elem as TContent,
                            new SnapAttributeCollection(
                                searchAttribList.Skip(1)));

                    foreach (TContent subNode in subNodes)
                    {
                        yield return subNode;
                    }
                }
            }
        }

        #endregion
    }
}
