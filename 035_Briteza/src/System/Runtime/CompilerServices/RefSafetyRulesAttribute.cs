/*
 * Declares an internal module-level attribute that stores one integer Version, is allowed once per
 * module and is not inherited.
 */
using System;

namespace System.Runtime.CompilerServices
{
	[AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
	internal sealed class RefSafetyRulesAttribute : Attribute
	{
		public readonly int Version;

		public RefSafetyRulesAttribute(int c) { this.Version = c; }
	}
}
