using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Briteza.LanguageModel.Core.Impl
{
  /// <summary>
  /// A Trie implementation for core objects (used as nodes) in this DLL. The Trie comprises paths (keys) and values.
  /// For a path to be usable as a key to fetch a value from the Trie, the path must be static at the time the value is added to the Trie.
  /// Existing paths must never be changed nor removed.
  /// </summary>
  public class Trie<T> : IEnumerable<IReadOnlyList<T>>
  {
    private class Node
    {
      public Dictionary<T, Node> Edges = new Dictionary<T, Node>();
      public IReadOnlyList<T> Value;
      /// <summary>
      /// Only the node that ends an added path gets a Value, and the root never does, so an empty
      /// path is never contained.
      /// </summary>
      public bool IsTerminal => Value != null;
    }
    private readonly Node _rootNode = new Node();
    public IEnumerator<IReadOnlyList<T>> GetEnumerator() => Paths().GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    public void Add(IEnumerable<T> path)
    {
      var node = _rootNode;
      var pathList = path.ToList();
      Node nodeTmp = null;
      foreach (var kvp in pathList)
      {
        if (!node.Edges.TryGetValue(kvp, out nodeTmp))
        {
          nodeTmp = new Node();
          node.Edges[kvp] = nodeTmp;
        }
        node = nodeTmp;
      }
      // An empty path leaves nodeTmp null and adds nothing. Adding an existing path again replaces
      // its stored list.
      if (nodeTmp != null)
        nodeTmp.Value = pathList;
    }
    public bool Contains(IEnumerable<T> path)
    {
      var node = _rootNode;
      // Follow edges along a path looking for failures
      foreach (var kvp in path)
        if (!node.Edges.TryGetValue(kvp, out node))
          return false;
      return node.IsTerminal;
    }
    public IEnumerable<IReadOnlyList<T>> PathPrefixes(IEnumerable<T> path)
    {
      var node = _rootNode;
      var prefix = new List<T>();
      // Follow edges along a path looking for failures
      foreach (var kvp in path)
      {
        if (!node.Edges.TryGetValue(kvp, out node)) yield break;
        prefix.Add(kvp);
        if (node.IsTerminal)
          yield return prefix.ToList();
      }
    }
    /// <summary>
    /// Finds all prefixes of paths in trie which are nodes along a path in the sequence; each entry contain the
    /// index  at which the path prefix is located along with the prefix itself (a path).
    /// </summary>
    public IEnumerable<Tuple<int, IReadOnlyList<T>>> FindAll(IReadOnlyList<T> sequence, bool longestFirst)
    {
      for (var i = 0; i < sequence.Count; i++)
      {
        var path = PathPrefixes(sequence.Skip(i));
        // With paths [a] and [a, b], the sequence [a, b] yields (0, [a]) then (0, [a, b]), or the
        // reverse order when longestFirst is set.
        if (longestFirst) path = path.Reverse();
        foreach (var p in path)
          yield return new Tuple<int, IReadOnlyList<T>>(i, p);
      }
    }
    /// <summary>
    /// Depth-first, in dictionary enumeration order rather than insertion order. Calling Add while
    /// this is being enumerated changes an Edges dictionary that is being read, and throws.
    /// </summary>
    public IEnumerable<IReadOnlyList<T>> Paths()
    {
      var stack = new Stack<Node>();
      stack.Push(_rootNode);
      while (stack.Count > 0)
      {
        var node = stack.Pop();
        if (node.IsTerminal) yield return node.Value;
        foreach (var n in node.Edges.Values)
          stack.Push(n);
      }
    }
  }
}
