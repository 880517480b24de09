using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

namespace Snap.Core.Common
{
    /// <summary>
    /// Stores a collection of one-way bindings between properties of the source and the `TTarget`.  If a Binding
    /// is added after it already has a context, the context is not "updated."  It must be recreated to reflect changes.
    /// </summary>
    /// <typeparam name="TTarget">The target type for this binding</typeparam>
    /// <typeparam name="TSource">The source type for this binding</typeparam>
    public class SimpleOneWayBindingDescription<TTarget, TSource> : IEnumerable
    {
        /// <summary>
        /// Keyed by source property name, so each source property feeds one target property. Adding
        /// another binding for the same source property replaces the earlier one.
        /// </summary>
        private readonly Dictionary<string, PropertyInfoPair> _bindingsDictionary = new Dictionary<string, PropertyInfoPair>();

        /// <summary>
        /// Implementing IEnumerable together with Add(target, source) allows collection-initializer
        /// syntax. Items are the private PropertyInfoPair objects.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return _bindingsDictionary.Values.GetEnumerator();
        }
        
        private static MemberExpression FindMemberExpression<T>(Expression<Func<T, object>> expression)
        {
            return SnapUtils.FindMemberExpression(expression.Body);
        }

        /// <summary>
        /// Add a new Source-Target binding through a pair of expressions (i.e. Func delegates) that identify the property on the Source-Target that is bound together.  For example:
        ///
        /// myBindingDescription.Add(target => target.Key, source => source.Key);
        /// </summary>
        /// <param name="targetPropertyExpression"></param>
        /// <param name="sourcePropertyExpression"></param>
        public SimpleOneWayBindingDescription<TTarget, TSource> Add(Expression<Func<TTarget, object>> targetPropertyExpression,
            Expression<Func<TSource, object>> sourcePropertyExpression)
        {
            // Only properties are accepted. A lambda naming a field makes this cast throw
            // InvalidCastException.
            var targetPropertyInfo = (PropertyInfo) FindMemberExpression(targetPropertyExpression).Member;
            var sourcePropertyInfo = (PropertyInfo)FindMemberExpression(sourcePropertyExpression).Member;
            var key = sourcePropertyInfo.Name; // we use the source property name as the key

            _bindingsDictionary[key] = new PropertyInfoPair(targetPropertyInfo, sourcePropertyInfo);
            return this;
        }

        /// <summary>
        /// Induces an update between the `source` and the `target` based upon a change to the `sourcePropertyName`
        /// </summary>
        /// <param name="target">The binding target</param>
        /// <param name="source">The binding source</param>
        /// <param name="sourcePropertyName">The name of the changed source property</param>
        public void UpdateProperty(TTarget target, TSource source, string sourcePropertyName)
        {
            if (sourcePropertyName == null)
            {
                UpdateAll(target, source);
                return;
            }

            // Does nothing when either object is null or the name has no binding. Lookup is
            // ordinal and case-sensitive.
            if (target != null && source != null &&
                _bindingsDictionary.TryGetValue(sourcePropertyName, out var propertyInfoPair))
            {
                var value = propertyInfoPair.SourcePropertyInfo.GetValue(source);
                // The value is set as returned. The source property type must be assignable to the
                // target's, or SetValue throws ArgumentException.
                propertyInfoPair.TargetPropertyInfo.SetValue(target, value);
            }
        }

        /// <summary>
        /// Pushes every binding description from the source to the target
        /// </summary>
        /// <param name="target">The binding target</param>
        /// <param name="source">The binding source</param>
        public void UpdateAll(TTarget target, TSource source)
        {
            if (target != null && source != null)
            {
                // Dictionary enumeration order is not guaranteed, so no binding may depend on
                // another being applied first.
                foreach (var propertyInfoPair in _bindingsDictionary.Values)
                {
                    propertyInfoPair.TargetPropertyInfo.SetValue(target, propertyInfoPair.SourcePropertyInfo.GetValue(source));
                }
            }
        }

        private class PropertyInfoPair
        {
            public PropertyInfoPair(PropertyInfo targetPropertyInfo, PropertyInfo sourcePropertyInfo)
            {
                TargetPropertyInfo = targetPropertyInfo;
                SourcePropertyInfo = sourcePropertyInfo;
            }

            // This is the Target property
            public PropertyInfo TargetPropertyInfo { get; private set; }

            // This is the Source properrty
            public PropertyInfo SourcePropertyInfo { get; private set; }
        }
    }
}
