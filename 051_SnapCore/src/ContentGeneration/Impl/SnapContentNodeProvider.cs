using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Snap.Core.EntityModel;
using Snap.Core.Common;

namespace Snap.Core.ContentGeneration.Impl
{
    /// <summary>
    /// Enumerates the content nodes that one button's tag resolves to. The work runs lazily inside
    /// an iterator block, one step per MoveNext.
    /// </summary>
    public class SnapContentNodeProvider<TContent> : IEnumerator<IContentNode<TContent>> where TContent : System.Xml.Linq.XElement
    {
        public SnapContentNodeProvider(IContentNode<TContent> parentNode, Button buttonIn, IContentTagHelper tagHelper, IContentProvider<TContent> provider)
        {
            NodeEnumerator = FactoryNodeProvider(parentNode, buttonIn, tagHelper, provider);
        }

        private IEnumerator<IContentNode<TContent>> NodeEnumerator { get; set; }

        #region IEnumerator IIImplementation

        public bool MoveNext() { return NodeEnumerator?.MoveNext() ?? false; }
        /// <summary>
        /// The inner enumerator is an iterator block, and C# iterator blocks throw
        /// NotSupportedException on Reset.
        /// </summary>
        public void Reset() { NodeEnumerator?.Reset(); }

        public IContentNode<TContent> Current => NodeEnumerator?.Current;
        object IEnumerator.Current => Current;
        public void Dispose() { NodeEnumerator?.Dispose(); }
        #endregion

        /// <summary>
        /// IEnumerator that resolves the Content Page Tag string of a given button into one or more child content nodes.
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="parentNode"></param>
        /// <param name="buttonIn"></param>
        /// <param name="tagHelper"></param>
        /// <returns></returns>
        private static IEnumerator<IContentNode<TContent>> FactoryNodeProvider(IContentNode<TContent> parentNode, Button buttonIn, IContentTagHelper tagHelper, IContentProvider<TContent> provider)
        {
            IContentTag buttonTag = tagHelper.DeserializeContentTag(buttonIn.ContentTag);
            // An empty or null tag string gives no nodes.
            if (buttonTag == null)
                yield break;
            string cultureCode = parentNode.CultureCode;
            IContentTagAttribute cultureAttribute = buttonTag.TryGetAttribute(BtnAttribute.CultureCode);
            if (cultureAttribute != null)
            {
                // A CultureCode attribute with no parameter falls back to the provider's reference
                // culture, not the parent's.
                cultureCode = cultureAttribute.AttributeParams?.ElementAtOrDefault(0) ?? provider.CultureCode;
            }

            // Resolve the parent path first, so the steps below work on the node that path names.
            if (buttonTag.ParentPath != null)
                parentNode = FindIntendedNode(parentNode, buttonTag.ParentPath, cultureCode, provider);

            // A parent path that names no node gives no nodes.
            if (parentNode == null)
                yield break;

            if (buttonTag is SnapTagCurrentNode)
            {
                // Same culture: return the node unchanged. Otherwise requery its contents in the
                // target culture.
                if (cultureCode.Equals(parentNode.CultureCode))
                {
                    yield return parentNode;
                    yield break;
                }
                parentNode = provider.RequeryNodeContents<TContent>(parentNode, cultureCode);
                yield return parentNode;
                yield break;
            }

            if (buttonTag.HasAttribute(BtnAttribute.CollectionLink))
            {
                // mutable aggregate as we descend heirarchy, create new ContentNode copy with updated CultureCode
                IContentNode<System.Xml.Linq.XElement> convertedNode = new SnapContentNode<System.Xml.Linq.XElement>(
                    (IContentNode<System.Xml.Linq.XElement>)parentNode.ParentNode,
                    parentNode.ContentTag,
                    parentNode.Category ?? "",
                    parentNode.Label ?? "",
                    parentNode.SpeakText ?? "",
                    parentNode.DataSourceId,
                    (System.Xml.Linq.XElement)parentNode.NodeContents.Contents,
                    cultureCode,
                    parentNode.Image
                    );

                yield return convertedNode as IContentNode<TContent>;
                yield break;
            }

            if (buttonTag.TryGetAttribute(BtnAttribute.LclId) is IContentTagAttribute lclTagAttribute)
            {
                // A non-numeric id leaves lclId at 0. An attribute with no parameter throws in
                // ElementAt.
                int.TryParse(lclTagAttribute.AttributeParams.ElementAt(0), out int lclId);
                yield return provider.FactoryNodeFromId(buttonTag, lclId, cultureCode);
                yield break;
            }

            List<IContentNode<TContent>> children = provider.GetChildren(parentNode, buttonTag, cultureCode).ToList();

            // For a non-reference culture, the same children are fetched in the reference culture
            // so translated children can take over their order and symbols.
            if (!cultureCode.Equals(provider.CultureCode))
            {
                IContentNode<TContent> englishNode = provider.RequeryNodeContents<TContent>(parentNode, provider.CultureCode);
                List<IContentNode<TContent>> englishNodeChildren = provider.GetChildren(englishNode, buttonTag, provider.CultureCode).ToList();

                // DebugBool selects the variant that keeps translated order and only copies
                // images.
                children = provider.DebugBool
                    ? SyncRefChildrenWithNewChildrenDebug(englishNodeChildren, children, parentNode)
                    : SyncRefChildrenWithNewChildren(englishNodeChildren, children, parentNode);
            }

            // The Index attributes pick one child by position after syncing. They are checked from
            // 0 to 3 and the first present wins. A position past the end yields nothing.
            List<Enum> tagAttributes = SnapTagBase.GetContentAttributeEnums(buttonTag.TagAttributes).ToList();

            if (tagAttributes.Contains(BtnAttribute.Index0))
            {
                if (children.Count > 0)
                    yield return children[0];
                yield break;
            }

            if (tagAttributes.Contains(BtnAttribute.Index1))
            {
                if (children.Count > 1)
                    yield return children[1];
                yield break;
            }

            if (tagAttributes.Contains(BtnAttribute.Index2))
            {
                if (children.Count > 2)
                    yield return children[2];
                yield break;
            }

            if (tagAttributes.Contains(BtnAttribute.Index3))
            {
                if (children.Count > 3)
                    yield return children[3];
                yield break;
            }

            foreach (IContentNode<TContent> node in children) // default case, iterate on all children
                yield return node;
            yield break;
        }

        /// <summary>
        /// Syncs a list of child nodes performing comparative operations on reference nodes.
        ///
        /// <para>The SnapCore database currently allows side loading of data into buddylite with the same databaseID key but different node structure.
        /// Therefore nodes with valid db IDs can sometimes fail to align properly with the the same data in other languages.</para>
        /// <para>Additionally, if a button on a given page is configured to populate child nodes, this will be more brittle and has the potential to throw off
        /// the position of child nodes themselves. since an uneven number of child nodes may be inserted into the other language's page.</para>
        /// \note
        /// This is the current way to map translations to their actual IDs. This will fail if neither language node has a valid databaseID though,
        /// since we can't infer which node goes where anymore due to both being sideloadedable to BuddyLite and therefore having the same IDs yet not having matching data.
        /// </summary>
        /// <param name="refChildren"> Ordered list of child nodes defining the order nodes </param>
        /// <param name="newChildren"> 2nd language set of nodes that need to be synced w/ the reference set. 
        ///     ContentNodes w/ null hashes will not sync properly because it means there's no corresponding data in the previous language set. The ID is used as a key to map languages</param>
        /// <param name="parent"> Parent node of both child sets </param>
        /// <returns>
        /// The synced list of child nodes.
        /// </returns>
        private static List<IContentNode<TContent>> SyncRefChildrenWithNewChildren(List<IContentNode<TContent>> refChildren, List<IContentNode<TContent>> newChildren, IContentNode<TContent> parent)
        {
            // Starts as a copy of the reference list so that matched slots can be replaced by
            // index.
            List<IContentNode<TContent>> outList = new List<IContentNode<TContent>>(refChildren);

            // Parent contents with root attribute Alpha="False": keep translated order and only
            // copy images. Null NodeContents counts as absent.
            if (parent.NodeContents?.HasAttribute("Alpha", "False", SnapTagWordList.RootAttributes) ?? false)
            {
                // alphabetical list, don't need ordering, but clear reference list since we don't need it anymore.
                outList.Clear();
                foreach (IContentNode<TContent> newChild in newChildren)
                {
                    IContentNode<TContent> refChild = refChildren.Find(child => child.DataSourceId == newChild.DataSourceId);
                    // With no match, or a null reference image, the translated child keeps its own
                    // image.
                    newChild.Image = refChild?.Image ?? newChild.Image;
                    outList.Add(newChild);
                }
                return outList;
            }
            // all other content should maintain a set order that is defined in the child tag. Not all pages will have order set, default is "sort/position order", which will use IDs to order the data.

            // Find non-matching IDs and replace them with empty nodes. Since languages are unaligned and therefore not processed in correct order
            foreach (IContentNode<TContent> refChild in refChildren)
            {
                // Matches by DataSourceId, and the first match wins. The position comes from the
                // reference list.
                IContentNode<TContent> newChild = newChildren.Find(child => child.DataSourceId == refChild.DataSourceId);
                int idx = refChildren.IndexOf(refChild);

                if (newChild != null)
                {
                    // The symbol comes from the reference child, so the same item shows the same
                    // picture in every language.
                    newChild.Image = refChild.Image;
                    outList[idx] = newChild;
                }
                else
                {
                    // buddylite legacy caused language node colisions, requiring remapping and reordering.
                    outList[idx] = new SnapContentNode<TContent>(refChild.ParentNode, refChild.ContentTag, refChild.Category, string.Empty, string.Empty, refChild.DataSourceId, refChild.NodeContents.Contents, refChild.CultureCode);
                }
            }

            // Find and append any nodes that didn't have a corresponding id node to match on.
            IOrderedEnumerable<IContentNode<TContent>> newNodes = newChildren.Where(newNode => newNode != null && refChildren.Find(refNode => refNode.DataSourceId == newNode.DataSourceId) == null).OrderBy(node => node.Label);

            if (newNodes.Any())
                outList.AddRange(newNodes);

            return outList;
        }

        /// <summary>
        /// Keeps translated order and copies images from reference children with the same id.
        /// Reference children without a match are dropped.
        /// </summary>
        private static List<IContentNode<TContent>> SyncRefChildrenWithNewChildrenDebug(List<IContentNode<TContent>> refChildren, List<IContentNode<TContent>> newChildren, IContentNode<TContent> parent)
        {
            List<IContentNode<TContent>> outputList = new List<IContentNode<TContent>>(refChildren);

            outputList.Clear();
            foreach (IContentNode<TContent> newChild in newChildren)
            {
                IContentNode<TContent> refChild = refChildren.Find(child => child.DataSourceId == newChild.DataSourceId);
                newChild.Image = refChild?.Image ?? newChild.Image;
                outputList.Add(newChild);
            }
            return outputList;
        }

        /// <summary>
        /// Returns the Child Content Node of the Given content Tag.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="tag"></param>
        /// <param name="cultureCode"></param>
        /// <param name="provider"></param>
        /// <returns></returns>
        private static IContentNode<TContent> FindIntendedNode(IContentNode<TContent> node, IContentTag tag, string cultureCode,
                                                               IContentProvider<TContent> provider)
        {
            IContentNode<TContent> parentNode = node;
            if (tag.ParentPath != null)
                parentNode = FindIntendedNode(node, tag.ParentPath, cultureCode, provider);

            if (tag is SnapTagParent)
                return parentNode?.ParentNode;

            if (tag is SnapTagCurrentNode)
                return node;

            if (tag is SnapTagRoot)
            {
                // The root is requeried only for a culture other than the provider's.
                if (!cultureCode.Equals(provider.CultureCode))
                {
                    return provider.RequeryNodeContents<TContent>(provider.RootNode, cultureCode);
                }
                return provider.RootNode;
            }

            var tagAttributes = SnapTagBase.GetContentAttributes(tag.TagAttributes).ToList();

            if (tagAttributes.Any(attribute => attribute.Enum.Equals(BtnAttribute.LclId)))
            {
                // As in FactoryNodeProvider, an unparsable id becomes 0.
                int.TryParse(tagAttributes.Find(attribute => attribute.Enum.Equals(BtnAttribute.LclId)).AttributeParams.ElementAt(0), out int lclId);
                return provider.FactoryNodeFromId(tag, lclId, cultureCode);
            }
            return provider.GetChildren(parentNode, tag, cultureCode).FirstOrDefault();
        }
    }
}
