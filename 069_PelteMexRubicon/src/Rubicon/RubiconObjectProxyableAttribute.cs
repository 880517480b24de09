/*
 * Marker attribute carrying no data. It may be placed on classes and interfaces and is inherited
 * by derived classes.
 */
using System;

namespace PelteMex.Rubicon.Rubicon
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, Inherited = true)]
    public class RubiconObjectProxyableAttribute : Attribute
    {
        public RubiconObjectProxyableAttribute()
        {
        }
    }
}
