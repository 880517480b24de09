using System;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Briteza.LanguageModel.Core.Impl
{
  /// <summary>
  /// Object to compute attributes for strings, to hold an attribute value for a string
  /// and release attributes for those strings that are not referenced by callers.
  /// </summary>
  /// <typeparam name="T">The type of the attributes for a string computed by the specified compute function.</typeparam>
  public class StringAttributeCache<T>
  {
    private readonly IStringAttributeCache<T> _cache;
    /// <summary>
    /// ConditionalWeakTable accepts only reference-type values, and its constraints can't be met
    /// from an unconstrained T, so the implementation is built by reflection. The nested types also
    /// carry the outer T, which is why two type arguments are given.
    /// </summary>
    public StringAttributeCache(Func<string, T> computeAttribute)
    {
      Type t;
      if (typeof(T).GetTypeInfo().IsValueType)
        t = typeof(ValueStringAttributeCache<>).MakeGenericType(typeof(T), typeof(T));
      else
        t = typeof(ReferenceStringAttributeCache<>).MakeGenericType(typeof(T), typeof(T));
      _cache = (IStringAttributeCache<T>)Activator.CreateInstance(t, computeAttribute);
    }
    public T this[string str] => _cache[str];

    private interface IStringAttributeCache<TType> { TType this[string str] { get; } }

    /// <summary>
    /// This implementation takes advantage of specific behaviors of <see cref="ConditionalWeakTable{TKey, TValue}"/> that
    /// work with reference types.
    /// </summary>
    private class ReferenceStringAttributeCache<TRef> : IStringAttributeCache<TRef> where TRef : class
    {  // TValue is a reference type
      private readonly Func<string, TRef> _computeAtrribute;
      /// <summary>
      /// Keys match by reference, not by string equality: equal strings held as separate instances
      /// each get their own computed value. An entry lives only as long as its key string. A null
      /// str throws.
      /// </summary>
      private readonly ConditionalWeakTable<string, TRef> _cache = new ConditionalWeakTable<string, TRef>();
      public ReferenceStringAttributeCache(Func<string, TRef> computeAttribute) { _computeAtrribute = computeAttribute; }
      public TRef this[string str]
      {
        get
        {
          if (!_cache.TryGetValue(str, out var attributes))
          {
            attributes = _computeAtrribute(str);
            _cache.Add(str, attributes);
          }
          return attributes;
        }
      }
    }

    /// <summary>
    /// This implementation takes advantage of specific behaviors of <see cref="ConditionalWeakTable{TKey, TValue}"/> that
    /// work with value types.
    /// </summary>
    private class ValueStringAttributeCache<TVal> : IStringAttributeCache<TVal> where TVal : struct
    {  // TValue is a value-type so we have to wrap it in a reference type.
      /// <summary>
      /// Boxes the struct so it can be stored as a ConditionalWeakTable value.
      /// </summary>
      private class Wrapper
      {
        public Wrapper(TVal value) { Value = value; }
        public TVal Value { get; }
      }
      private readonly Func<string, TVal> _computeAtrribute;
      private readonly ConditionalWeakTable<string, Wrapper> _cache = new ConditionalWeakTable<string, Wrapper>();
      public ValueStringAttributeCache(Func<string, TVal> computeAttribute) { _computeAtrribute = computeAttribute; }
      public TVal this[string str]
      {
        get
        {
          if (!_cache.TryGetValue(str, out var attributes))
          {
            attributes = new Wrapper(_computeAtrribute(str));
            _cache.Add(str, attributes);
          }
          return attributes.Value;
        }
      }
    }
  }
}
