/*
 * Declares an empty internal attribute whose only member is its constructor.
 */
namespace Microsoft.CodeAnalysis
{
	internal sealed class EmbeddedAttribute : System.Attribute
	{
		public EmbeddedAttribute() { }
	}
}
