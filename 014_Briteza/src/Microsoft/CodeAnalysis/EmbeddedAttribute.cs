/*
 * Declares an empty, sealed attribute in the Microsoft.CodeAnalysis namespace.
 */
using System;

namespace Microsoft.CodeAnalysis
{
	sealed class EmbeddedAttribute : Attribute
	{
	}
}
