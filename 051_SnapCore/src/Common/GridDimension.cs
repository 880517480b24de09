using System;
using SQLite.Net;

namespace Snap.Core.Common
{
  /// <summary>
  /// Column and row counts of a grid, serialised as "columns,rows".
  /// </summary>
  public struct GridDimension : ISerializable<string>, IComparable, IEquatable<GridDimension>
  {
    public int Columns { get; private set; }
    public int Rows { get; private set; }

    public GridDimension(int columns, int rows) : this()
    {
      this.Columns = columns;
      this.Rows = rows;
    }

    /// <summary>
    /// Expects the ToString format. Fewer than two parts, or parts that are not numbers, throw.
    /// </summary>
    public GridDimension(string data) : this()
    {
      var split = data.Split(',');
      this.Columns = Convert.ToInt32(split[0]);
      this.Rows = Convert.ToInt32(split[1]);
    }

    public override string ToString()
    {
      return $"{this.Columns},{this.Rows}";
    }

    /// <summary>
    /// Compare the current GridDimension spatially, if the total numbers are same, 
    /// the larger one will be the one with larger row number.
    /// </summary>
    public int CompareTo(object obj)
    {
      if (obj is GridDimension other)
      {
        // Orders by cell count, then by rows. 3×2 and 2×3 both have 6 cells, but 2 columns by 3
        // rows sorts higher.
        int thisAreaDim = Columns * Rows;
        int otherAreaDim = other.Columns * other.Rows;
        if (thisAreaDim > otherAreaDim)
        {
          return 1;
        }
        else if (thisAreaDim < otherAreaDim)
        {
          return -1;
        }
        else
        {
          // same product, the one with more rows is larger
          return Rows > other.Rows ? 1 : Rows == other.Rows ? 0 : -1;
        }
      }
      // Anything that is not a GridDimension, including null, sorts below this one.
      return 1;
    }
    public override bool Equals(object obj)
    {
      return obj is GridDimension other ? Equals(other) : false;
    }
    public bool Equals(GridDimension other)
    {
      return Columns == other.Columns
        && Rows == other.Rows;
    }
    public override int GetHashCode()
    {
      // Only the low 16 bits of each count are used, so counts 65536 apart share a hash. Equals
      // still tells them apart.
      return ((Columns & 0xFFFF) << 16) | (Rows & 0xFFFF);
    }
    public string Serialize()
    {
      return this.ToString();
    }
  }
}
