/*
 * Stores values under paths of token predicates and finds every stored value whose path matches
 * the start of a token sequence. Add walks or creates one child per predicate, reusing an edge
 * whose predicate is equal, and marks the final node terminal. Match explores breadth-first from
 * the root and follows every edge whose predicate accepts the current token, so one token can
 * branch into several paths. Enumeration lists all stored values, shorter paths first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Briteza.LanguageModel.Core.Impl
{
    public class PredicateTrie<TToken, TValue> : IEnumerable<TValue>
    {
        private class Node
        {
            public bool IsTerminal;
            public TValue Value;
            /// <summary>
            /// Edges keep insertion order. Several edges may accept the same token, because
            /// predicates are compared only by equality when adding.
            /// </summary>
            public List<KeyValuePair<Predicate<TToken>, Node>> Edges = new List<KeyValuePair<Predicate<TToken>, Node>>();
        }

        private readonly Node _rootNode = new Node();

        public IEnumerator<TValue> GetEnumerator()
        {
            return Enumerate().GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Add(IEnumerable<Predicate<TToken>> predicatePath, TValue value)
        {
            Node node = _rootNode;
            Node newNode = null;
            foreach (var predicate in predicatePath)
            {
                // When no edge matches, FirstOrDefault returns a default pair whose Value is null,
                // and a new child is created.
                newNode =
                    node.Edges.Where(kvp => kvp.Key.Equals(predicate)).FirstOrDefault().Value;
                if (newNode == null)
                {
                    newNode = new Node();
                    node.Edges.Add(new KeyValuePair<Predicate<TToken>, Node>(predicate, newNode));
                }
                node = newNode;
            }
            // An empty path leaves newNode null, so nothing is stored and no error is raised; the
            // root never becomes terminal.
            if (newNode != null)
            {
                // Storing the same path twice throws instead of replacing the value.
                if (newNode.IsTerminal)
                {
                    throw new ArgumentException("Duplicate terminal node");
                }
                newNode.IsTerminal = true;
                newNode.Value = value;
            }
        }

        public IEnumerable<TValue> Match(IEnumerable<TToken> tokenSequence)
        {
            var tokens = new OffsetList<TToken>(tokenSequence);
            if (tokens.Count == 0)
                yield break;

            var queue = new Queue<Tuple<Node, OffsetList<TToken>>>();
            queue.Enqueue(new Tuple<Node, OffsetList<TToken>>(_rootNode, tokens));

            while (queue.Count > 0)
            {
                Tuple<Node, OffsetList<TToken>> nodeAndTokens = queue.Dequeue();
                Node node = nodeAndTokens.Item1;
                // Each queue entry pairs a node with the tokens still to match; item 0 is the
                // token for this step.
                var token = nodeAndTokens.Item2[0];

                IEnumerable<Node> matchingNodes =
                    node.Edges.Where(kvp => kvp.Key(token))
                    .Select(kvp => kvp.Value);

                // On the last token only terminal children are reported, since no tokens remain.
                // Example: with paths [isA] for 1 and [isA, isB] for 2, tokens "a" and "b" yield 1
                // on the first step and 2 on this one.
                if (nodeAndTokens.Item2.Count == 1)
                {
                    foreach (Node matchingNode in matchingNodes.Where(matchingNode => matchingNode.IsTerminal))
                    {
                        yield return matchingNode.Value;
                    }
                }
                else
                {
                    // One view past the current token is built per entry and shared by every child
                    // enqueued from it; children without edges are not enqueued.
                    var remainingTokens = new OffsetList<TToken>(nodeAndTokens.Item2, 1);
                    foreach (Node matchingNode in matchingNodes)
                    {
                        if (matchingNode.IsTerminal)
                        {
                            yield return matchingNode.Value;
                        }
                        if (matchingNode.Edges.Count > 0)
                        {
                            queue.Enqueue(new Tuple<Node, OffsetList<TToken>>(matchingNode, remainingTokens));
                        }
                    }
                }
            }
        }

        private IEnumerable<TValue> Enumerate()
        {
            var queue = new Queue<Node>();
            queue.Enqueue(_rootNode);
            while (queue.Count > 0)
            {
                Node node = queue.Dequeue();
                foreach (var kvp in node.Edges)
                {
                    var childNode = kvp.Value;
                    if (childNode.IsTerminal)
                    {
                        yield return childNode.Value;
                    }
                    queue.Enqueue(childNode);
                }
            }
        }

        private class OffsetList<T> : IReadOnlyList<T>
        {
			private readonly int _actualOffset;
            private readonly IReadOnlyList<T> _backingList;

            public OffsetList(IEnumerable<T> items)
            {
                _backingList = items.ToList();
                _actualOffset = 0;
                Count = _backingList.Count;
            }

            public OffsetList(OffsetList<T> list, int offset)
            {
                // Offsets add up over nested views and may reach the end of the backing list,
                // giving an empty view. Only the first constructor copies the items into a new
                // list.
                int actualOffset = list._actualOffset + offset;
                if (actualOffset < 0 || actualOffset > list._backingList.Count)
                {
                    throw new ArgumentException($"Can't create {"OffsetList"} with offset {offset} from {"OffsetList"} with Count {list.Count}");
                }
                _backingList = list._backingList;
                _actualOffset = actualOffset;
                Count = _backingList.Count - _actualOffset;
            }

            public int Count { get; }

            /// <summary>
            /// Indexes are relative to the offset and are checked only by the backing list, not
            /// against Count.
            /// </summary>
            public T this[int index] => _backingList[_actualOffset + index];

            public IEnumerator<T> GetEnumerator()
            {
                return Enumerate().GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            private IEnumerable<T> Enumerate()
            {
                for (int i = _actualOffset; i < _backingList.Count; i++)
                {
                    yield return _backingList[i];
                }
            }
        }
    }
}
