/*
 * An attribute allowed once per module and not inherited, which records its constructor integer as
 * Version.
 */
using System;

namespace System.Runtime.CompilerServices
{
	[AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
	sealed partial class RefSafetyRulesAttribute: Attribute
	{
		public RefSafetyRulesAttribute(int f)
		{
			this.Version = f;
		}
	}
}
