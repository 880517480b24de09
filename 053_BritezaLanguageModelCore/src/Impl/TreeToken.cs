/*
 * Builds tag trees whose nodes carry a tag and a text, and lists the leaves of a tree from left to
 * right.
 */
using System.Collections.Generic;
using System.Linq;

namespace Briteza.LanguageModel.Core.Impl
{
    public class TreeToken : ITaggedToken
    {
        private static readonly IReadOnlyList<TreeToken> EmptyChildren = new List<TreeToken>();

        public TreeToken(string tag, string text, IEnumerable<TreeToken> children = null)
        {
            Tag = tag;
            Text = text;
            var list = children == null ? null : children.ToList();
            // A null child list shares one static empty list, so a leaf has Children.Count of
            // zero.
            Children = list ?? EmptyChildren;
        }

        public TreeToken(ITaggedToken token, IEnumerable<TreeToken> children = null)
            : this(token.Tag, token.Text, children)
        {
        }

        /// <summary>
        /// A phrase node derives its text from its children: tags NP and VB with texts dog and runs
        /// give "(NP:dog, VB:runs)".
        /// </summary>
        public TreeToken(string tag, IEnumerable<TreeToken> children)
        {
            Tag = tag;
            Children = children.ToList();
            Text = "(" + string.Join(", ", Children.Select(c => c.Tag + ":" + c.Text)) + ")";
        }

        public IReadOnlyList<TreeToken> Children { get; }

        public string Tag { get; }

        public string Text { get; }

        /// <summary>
        /// A node with no children is its own only leaf.
        /// </summary>
        public IEnumerable<TreeToken> Leaves()
        {
            return IterateDepthFirst(this);
        }

        public override string ToString()
        {
            return $"[TreeToken: Tag={Tag}, Text={Text}, Children={Children.Count}]";
        }

        private static IEnumerable<TreeToken> IterateDepthFirst(TreeToken top)
        {
            var stack = new Stack<TreeToken>();
            stack.Push(top);
            while (stack.Count > 0)
            {
                TreeToken node = stack.Pop();
                if (node.Children.Count == 0)
                {
                    yield return node;
                }
                else
                {
                    // Children are pushed last-first so that the first child is popped next, which
                    // keeps the leaves in left-to-right order.
                    for (int i = node.Children.Count - 1; i >= 0; --i)
                    {
                        stack.Push(node.Children[i]);
                    }
                }
            }
        }
    }
}
