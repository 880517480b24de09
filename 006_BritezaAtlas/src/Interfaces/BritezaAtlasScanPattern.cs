/*
 * Scan orders RowColumn (0), ColumnRow and Linear, held by ScanningScanPattern in settings.
 */
namespace Briteza.Atlas.Interfaces
{
	public enum BritezaAtlasScanPattern
	{
		RowColumn = 0,
		ColumnRow,
		Linear
	}
}
