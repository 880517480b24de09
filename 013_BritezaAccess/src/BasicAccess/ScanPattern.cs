/*
 * Three scan patterns, valued 0 to 2 in declaration order.
 */
namespace Briteza.Access.BasicAccess
{
    public enum ScanPattern
    {
        RowColumn,
        ColumnRow,
        Linear,
    }
}
