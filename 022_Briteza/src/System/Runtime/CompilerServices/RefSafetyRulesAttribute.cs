/*
 * Module-level attribute holding one integer, taken through its primary constructor, as Version.
 */
using System;

namespace System.Runtime.CompilerServices;

[AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
internal sealed class RefSafetyRulesAttribute(int value) : Attribute
{
    public int Version { get; } = value;
}
