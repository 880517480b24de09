/*
 * Two vertical placement enums: alignment offers Stretch where justification offers None.
 */
namespace PelteMex.Core
{
	public enum VerticalAlign
	{
		Top,
		Center,
		Bottom,
		Stretch
	}

	public enum VerticalJust
	{
		Top,
		Center,
		Bottom,
		None
	}
}
