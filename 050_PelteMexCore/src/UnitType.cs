/*
 * Five measurement units: three physical lengths, plus pixels and printer units.
 */
namespace PelteMex.Core
{
	public enum UnitType
	{
		Inches,
		Centimeters,
		Millimeters,
		Pixels,
		Printer
	}
}
