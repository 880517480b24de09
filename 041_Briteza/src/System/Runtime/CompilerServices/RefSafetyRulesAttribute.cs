/*
 * Declares a single-use, non-inherited, module-level attribute that keeps its constructor's
 * integer in Version.
 */
using System;

namespace System.Runtime.CompilerServices
{
	[AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
	internal sealed class RefSafetyRulesAttribute : Attribute
	{
		public readonly int Version;

		public RefSafetyRulesAttribute( int i)
		{
			this.Version = i;
		}
	}
}
