/*
 * Reduces a flat token sequence bottom-up: productions replace fixed-length runs of adjacent
 * tokens with one tree token until none applies. The public methods either wrap raw tagged tokens
 * or accept tree tokens from an earlier pass, optionally passing caller data to each production,
 * and all funnel into DoParse. DoParse pads both ends, tries productions in list order and
 * restarts from the first after any reduction.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Briteza.LanguageModel.Core.Impl
{
  public class ScanningParser
  {
    // API
    public static IReadOnlyList<TreeToken> Parse(IEnumerable<ITaggedToken> tokens, IReadOnlyList<IProduction> productions,
                                                 Func<int, string> factoryPaddingTag = null,
                                                 Func<int, string> factoryPaddingText = null)
    {
      // Raw tokens become leaf TreeTokens, and productions get no extra data.
      return DoParse(tokens, productions, token => new TreeToken(token, null), (prod, toks) => prod.TryReduce(toks),
                     factoryPaddingTag, factoryPaddingText);
    }
    // API
    public static IReadOnlyList<TreeToken> Parse<T>(IEnumerable<ITaggedToken> tokens, IReadOnlyList<IProduction<T>> productions,
                                                    T userInfo, Func<int, string> factoryPaddingTag = null,
                                                    Func<int, string> factoryPaddingText = null)
    {
      // Like Parse, but userInfo is captured and passed to every TryReduce call.
      return DoParse(tokens, productions, token => new TreeToken(token, null), (prod, toks) => prod.TryReduce(toks, userInfo),
                     factoryPaddingTag, factoryPaddingText);
    }
    // API
    public static IReadOnlyList<TreeToken> ParseMore(IEnumerable<TreeToken> tokens, IReadOnlyList<IProduction> productions,
                                                     Func<int, string> factoryPaddingTag = null,
                                                     Func<int, string> factoryPaddingText = null)
    {
      // Tree tokens enter unchanged, so one pass's output can be reduced again with another
      // production list.
      return DoParse(tokens, productions, token => token, (prod, toks) => prod.TryReduce(toks), factoryPaddingTag, factoryPaddingText);
    }
    // API
    public static IReadOnlyList<TreeToken> ParseMore<T>(IEnumerable<TreeToken> tokens, IReadOnlyList<IProduction<T>> productions,
                                                        T userInfo, Func<int, string> factoryPaddingTag = null,
                                                        Func<int, string> factoryPaddingText = null)
    {
      return DoParse(tokens, productions, token => token, (prod, toks) => prod.TryReduce(toks, userInfo),
                     factoryPaddingTag, factoryPaddingText);
    }
    /// <summary>
    /// tryReduce hides which TryReduce overload is used, so one loop serves every entry point; an
    /// empty productions list makes Max throw InvalidOperationException.
    /// </summary>
    private static IReadOnlyList<TreeToken> DoParse<TToken, TProduction>(IEnumerable<TToken> tokens, IReadOnlyList<TProduction> productions,
                                                                         Func<TToken, TreeToken> factoryToken,
                                                                         Func<TProduction, IReadOnlyList<TreeToken>, TreeToken> tryReduce,
                                                                         Func<int, string> factoryPaddingTag = null,
                                                                         Func<int, string> factoryPaddingText = null)
      where TToken : ITaggedToken where TProduction : IProduction
    {
      // Find the maximum leading/trailing context length and create requested amount of padding
      var padLen = productions.Max(p => p.LeadingContextLen > p.TrailingContextLen ? p.LeadingContextLen : p.TrailingContextLen);
      if (factoryPaddingTag == null) factoryPaddingTag = i => $"-Tag[{i}]-";
      if (factoryPaddingText == null) factoryPaddingText = i => $"-Text[{i}]-";
      // Padding tags carry signed offsets: with padLen 2 the leading ones are -Tag[-2]- and
      // -Tag[-1]-, the trailing ones -Tag[1]- and -Tag[2]-.
      var buffer = Enumerable.Range(0, padLen).Select(x => new TreeToken(factoryPaddingTag(x-padLen), factoryPaddingText(x-padLen), null))
                             .Concat(tokens.Select(factoryToken))
                             .Concat(Enumerable.Range(0, padLen).Select(x => new TreeToken(factoryPaddingTag(x+1), factoryPaddingText(x+1), null)))
                             .ToList();
      // Recomputed on every call because each reduction changes the buffer length.
      Func<int> realCount = () => buffer.Count - 2 * padLen;
      // Iteration whether we can reduce any token sequence
      for (var i = 0; i < productions.Count; i++)
      {
        // The window read below starts LeadingContextLen tokens before the run and, since padLen
        // covers both context lengths, stays inside the buffer, using pad tokens at the edges;
        // with padLen 2, contexts of 1, ReduceLen 2 and index 0 it reads buffer[1..4].
        var prod = productions[i];
        // Last start that still fits ReduceLen real tokens: 5 real tokens with ReduceLen 2 gives
        // 3; if it is negative, neither scan direction visits any position.
        var lastIndex = realCount() - prod.ReduceLen;
        int startIndex = 0, step = 1;
        Func<int, bool> isTerminal = index => index > lastIndex;
        if (prod.ReverseScan)
        {
          // A reverse scan tries the rightmost position first.
          startIndex = lastIndex;  step = -1;
          isTerminal = index => index < 0;
        }
        // Iterating from the left to the right (right to left for a reverse scan)
        for (var index = startIndex; !isTerminal(index); index = index + step)
        {
          // Prepare the input 
          var toks = buffer.GetRange(index + padLen - prod.LeadingContextLen, prod.LeadingContextLen + prod.ReduceLen + prod.TrailingContextLen);
          // Ask the produtions to reduce
          var result = tryReduce(prod, toks);  // Production gets to decide here
          // Any reduction will be done in-place, and iteration restarted
          if (result == null) continue;
          // Only the middle ReduceLen tokens are replaced; the context tokens stay in place.
          buffer.RemoveRange(index + padLen, prod.ReduceLen);
          buffer.Insert(index + padLen, result);
          // Setting i to -1 makes the outer increment restart at production 0, so earlier
          // productions win and parsing ends only after a pass in which every production returns
          // null at every position.
          i = -1;  break;
        }
      }
      // Return results without padding
      return buffer.GetRange(padLen, realCount());
    }

    /// <summary>
    /// Production built from fixed lengths, a scan direction and a delegate that returns null for
    /// no match.
    /// </summary>
    public class InlineProduction : IProduction
    {
      private readonly Func<IReadOnlyList<TreeToken>, TreeToken> _tryReduce;

      public InlineProduction(int leadingContextLen, int reduceLen, int trailingContextLen, bool reverse, Func<IReadOnlyList<TreeToken>, TreeToken> tryReduce)
      {
        LeadingContextLen = leadingContextLen;
        ReduceLen = reduceLen;
        TrailingContextLen = trailingContextLen;
        ReverseScan = reverse;
        _tryReduce = tryReduce;
      }
      public int LeadingContextLen { get; }
      public int ReduceLen { get; }
      public int TrailingContextLen { get; }
      public bool ReverseScan { get; }
      public TreeToken TryReduce(IReadOnlyList<TreeToken> tokens) => _tryReduce(tokens);
    }
    /// <summary>
    /// The inherited non-generic TryReduce calls the delegate with default(T), so under Parse or
    /// ParseMore without userInfo it gets no caller data.
    /// </summary>
    public class InlineProduction<T> : InlineProduction, IProduction<T>
    {
      private readonly Func<IReadOnlyList<TreeToken>, T, TreeToken> _tryReduce;

      public InlineProduction(int leadingContextLen, int reduceLen, int trailingContextLen, bool reverse, Func<IReadOnlyList<TreeToken>, T, TreeToken> tryReduce)
        : base(leadingContextLen, reduceLen, trailingContextLen, reverse, tokens => tryReduce(tokens, default(T)))
      {
        _tryReduce = tryReduce;
      }
      public TreeToken TryReduce(IReadOnlyList<TreeToken> tokens, T userInfo) => _tryReduce(tokens, userInfo);
    }
    /// <summary>
    /// A production sees LeadingContextLen + ReduceLen + TrailingContextLen tokens and returns null
    /// or the token that replaces the middle ReduceLen.
    /// </summary>
    public interface IProduction
    {
      int LeadingContextLen { get; }
      int ReduceLen { get; }
      int TrailingContextLen { get; }
      bool ReverseScan { get; }
      TreeToken TryReduce(IReadOnlyList<TreeToken> tokens);
    }
    public interface IProduction<T> : IProduction
    {
      TreeToken TryReduce(IReadOnlyList<TreeToken> tokens, T userInfo);
    }
  }
}
