/*
 * Integer grid value types: a cell position, a column/row span, and a rectangle made from the two.
 * GridRect turns negative spans into positive ones, lists the cells it covers column by column,
 * and tests containment with exclusive far edges. It also computes intersections, offsets, edge
 * moves, and the strips left after removing one cell. GridPosition and GridSpan write themselves
 * as "a,b" text and parse that text back. They sort by squared distance from the origin and by
 * area, so different values can compare as equal.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SQLite.Net;

namespace Snap.Core.Common
{
  public struct GridPosition : ISerializable<string>, IComparable
  {
    public int Column { get; private set; }
    public int Row { get; private set; }

    /// <summary>
    /// Newtonsoft uses this constructor when deserializing JSON, matching the column and row
    /// parameters to the properties, rather than the string-parsing constructor.
    /// </summary>
    [JsonConstructor]
    public GridPosition(int column, int row) : this()
    {
      this.Column = column;
      this.Row = row;
    }

    public double Distance(GridPosition other)
    {
      return Math.Sqrt(DistanceSquared(other));
    }

    /// <summary>
    /// Returns the integer sum of squared deltas as a double; for (3,4) against (0,0) this is 25,
    /// and Distance returns 5.
    /// </summary>
    public double DistanceSquared(GridPosition other)
    {
      int columnDoubleDelta = this.Column - other.Column;
      int rowDoubleDelta = this.Row - other.Row;
      return (columnDoubleDelta * columnDoubleDelta) + (rowDoubleDelta * rowDoubleDelta);
    }

    /// <summary>
    /// Yields an L-shaped path of cells from start to end, including both, with the corner cell
    /// emitted once. For example, start (0,0), end (2,1) and horizontalFirst give (0,0), (1,0),
    /// (2,0), (2,1).
    /// </summary>
    public static IEnumerable<GridPosition> LRange(GridPosition start, GridPosition end, bool horizontalFirst)
    {
      // Equal coordinates on an axis give a step of -1. This does no harm: the exclusive first leg
      // is skipped, and the inclusive second leg emits exactly one cell.
      int hAdv = start.Column < end.Column ? 1 : -1;
      int vAdv = start.Row < end.Row ? 1 : -1;

      if (horizontalFirst)
      {
        // The first leg stops before the end column. The second leg then starts at the corner and
        // runs one step past end.Row, so the corner and the end are each yielded once.
        for (int horzPosition = start.Column; horzPosition != end.Column; horzPosition += hAdv)
        {
          yield return new GridPosition(horzPosition, start.Row);
        }
        for (int vertPosition = start.Row; vertPosition != end.Row + vAdv; vertPosition += vAdv)
        {
          yield return new GridPosition(end.Column, vertPosition);
        }
      }
      else
      {
        for (int vertPosition = start.Row; vertPosition != end.Row; vertPosition += vAdv)
        {
          yield return new GridPosition(start.Column, vertPosition);
        }
        for (int horzPosition = start.Column; horzPosition != end.Column + hAdv; horzPosition += hAdv)
        {
          yield return new GridPosition(horzPosition, end.Row);
        }
      }
    }


    /// <summary>
    /// Parses the "column,row" text produced by ToString; text without a comma or with non-numeric
    /// parts throws.
    /// </summary>
    public GridPosition(string data) : this()
    {
      var split = data.Split(',');
      this.Column = Convert.ToInt32(split[0]);
      this.Row = Convert.ToInt32(split[1]);
    }

    public override string ToString()
    {
      return $"{this.Column},{this.Row}";
    }

    /// <summary>
    /// Compare the current GridPosition spatially. 
    /// return 1 if this is larger, -1 is this is smaller, 0 if they are equal
    /// </summary>
    public int CompareTo(object obj)
    {
      // A null argument sorts below this value. Any other type that is not a GridPosition makes
      // the unboxing cast throw InvalidCastException.
      if (obj == null)
      {
        return 1;
      }

      var dim = (GridPosition)obj;

      // Ranks by squared distance from the origin, so (3,4) and (5,0) both give 25 and compare as
      // 0 even though Equals is false.
      int diag = (Column * Column) + (Row * Row);
      int dimDiag = (dim.Column * dim.Column) + (dim.Row * dim.Row);

      if (diag > dimDiag)
      {
        return 1;
      }
      else if (diag < dimDiag)
      {
        return -1;
      }
      else
      {
        return 0;
      }
    }
    public override bool Equals(object obj)
    {
      if (obj is GridPosition gridPosition)
      {
        return (this.Column == gridPosition.Column) &&
               (this.Row == gridPosition.Row);
      }

      return false;
    }
    public override int GetHashCode()
    {
      // Packs the low 16 bits of Column into the upper half and those of Row into the lower half;
      // (1,2) gives 0x00010002.
      return ((Column & 0xFFFF) << 16) | (Row & 0xFFFF);
    }
    public string Serialize()
    {
      return this.ToString();
    }
  }

  /// <summary>
  /// Holds a width in columns and a height in rows; the text form is "columnSpan,rowSpan", matching
  /// the constructor argument order.
  /// </summary>
  public struct GridSpan : ISerializable<string>, IComparable
  {
    public int RowSpan { get; private set; }
    public int ColumnSpan { get; private set; }
    public static GridSpan Unit { get; } = new GridSpan(1, 1);
    public int Area => ColumnSpan * RowSpan;

    public GridSpan(int columnSpan, int rowSpan) : this()
    {
      this.ColumnSpan = columnSpan;
      this.RowSpan = rowSpan;
    }

    public GridSpan(string data) : this()
    {
      var split = data.Split(',');
      this.ColumnSpan = Convert.ToInt32(split[0]);
      this.RowSpan = Convert.ToInt32(split[1]);
    }

    public override string ToString()
    {
      return $"{this.ColumnSpan},{this.RowSpan}";
    }

    /// <summary>
    /// Compare the current GridSpan spatially.
    /// return 1 if this is larger, -1 is this is smaller, 0 if they are equal
    /// </summary>
    public int CompareTo(object obj)
    {
      if (obj == null)
      {
        return 1;
      }

      var oGrid = (GridSpan)obj;

      // Compares area only, so 2x3, 3x2 and 1x6 all compare as 0.
      var area = Area;
      var oArea = oGrid.Area;

      if (area > oArea)
      {
        return 1;
      }
      else if (area < oArea)
      {
        return -1;
      }
      else
      {
        return 0;
      }
    }
    public override bool Equals(object obj)
    {
      if (obj is GridSpan gridSpan)
      {
        return (this.ColumnSpan == gridSpan.ColumnSpan) &&
          (this.RowSpan == gridSpan.RowSpan);
      }

      return false;
    }
    public override int GetHashCode()
    {
      return ((ColumnSpan & 0xFFFF) << 16) | (RowSpan & 0xFFFF);
    }
    public string Serialize()
    {
      return this.ToString();
    }
  }

  /// <summary>
  /// An axis-aligned block of cells that can be enumerated as the GridPositions it covers; Count
  /// and the enumeration agree on the number of cells.
  /// </summary>
  public struct GridRect : IReadOnlyCollection<GridPosition>
  {
    /// <summary>
    /// The origin with zero span. IsEmpty is true for this and for any rect with a zero span on
    /// either axis, at any position.
    /// </summary>
    public static GridRect Empty { get; } = new GridRect(0, 0, 0, 0);

    public GridPosition GridPosition { get; }

    public GridSpan GridSpan { get; }

    public GridRect(int column, int row, int columnSpan, int rowSpan) : this()
    {
      // A negative span is flipped so the rect covers the same cells from its lower corner: column
      // 5 with span -2 becomes column 3 with span 2, covering columns 3 and 4. Stored spans are
      // therefore never negative.
      if (columnSpan < 0)
      {
        column += columnSpan;
        columnSpan *= -1;
      }
      if (rowSpan < 0)
      {
        row += rowSpan;
        rowSpan *= -1;
      }

      this.GridPosition = new GridPosition(column, row);
      this.GridSpan = new GridSpan(columnSpan, rowSpan);
    }

    /// <summary>
    /// Delegates to the four-int constructor so negative spans are normalized here too.
    /// </summary>
    public GridRect(GridPosition gridPosition, GridSpan gridSpan) : this(gridPosition.Column, gridPosition.Row, gridSpan.ColumnSpan, gridSpan.RowSpan)
    {
    }

    public override bool Equals(object obj)
    {
      if (obj is GridRect gridRect)
      {
        return this.GridPosition.Equals(gridRect.GridPosition)
          && this.GridSpan.Equals(gridRect.GridSpan);
      }
      return false;
    }

    public override int GetHashCode()
    {
      int spanHash = this.GridSpan.GetHashCode();
      // Rotates the span hash left by 8 bits before the XOR. Without this, a position and span
      // with the same values, such as (1,1) and (1,1), would cancel to 0.
      int hashShifted = (spanHash << 8) | ((spanHash >> (32 - 8)) & 0xFF);
      return this.GridPosition.GetHashCode() ^ hashShifted;
    }

    public override string ToString()
    {
      // Gives four comma-separated numbers: column, row, columnSpan, rowSpan.
      return $"{this.GridPosition},{this.GridSpan}";
    }

    public IEnumerator<GridPosition> GetEnumerator()
    {
      return IterateGridPositions(this).GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    public int Count => this.GridSpan.ColumnSpan * this.GridSpan.RowSpan;

    public bool IsEmpty => GridSpan.ColumnSpan == 0 || GridSpan.RowSpan == 0;

    /// <summary>
    /// Walks columns in the outer loop and rows in the inner loop: (0,0,2,2) yields (0,0), (0,1),
    /// (1,0), (1,1). An empty rect yields nothing.
    /// </summary>
    internal static IEnumerable<GridPosition> IterateGridPositions(GridRect gridRect)
    {
      GridPosition gridPosition = gridRect.GridPosition;
      int endColumn = gridPosition.Column + gridRect.GridSpan.ColumnSpan;
      int endRow = gridPosition.Row + gridRect.GridSpan.RowSpan;
      for (int column = gridPosition.Column; column < endColumn; column++)
      {
        for (int row = gridPosition.Row; row < endRow; row++)
        {
          yield return new GridPosition(column, row);
        }
      }
    }

    /// <summary>
    /// Returns true if the GridRect contains <paramref name="gridPosition"/>.
    /// </summary>
    public bool Contains(GridPosition gridPosition)
    {
      // Far edges are exclusive: rect (2,3,2,1) contains columns 2 and 3 of row 3 only.
      if ((gridPosition.Column >= this.GridPosition.Column) &&
        (gridPosition.Column < this.GridPosition.Column + this.GridSpan.ColumnSpan) &&
        (gridPosition.Row >= this.GridPosition.Row) &&
        (gridPosition.Row < this.GridPosition.Row + this.GridSpan.RowSpan))
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Returns true if the GridRect contains <paramref name="otherGridRect"/>.
    /// </summary>
    public bool Contains(GridRect otherGridRect)
    {
      // Compares far edges with <= so a rect sharing an edge still counts as contained. An empty
      // rect positioned inside the bounds also counts.
      if ((otherGridRect.GridPosition.Column >= this.GridPosition.Column) &&
        (otherGridRect.GridPosition.Column + otherGridRect.GridSpan.ColumnSpan <= this.GridPosition.Column + this.GridSpan.ColumnSpan) &&
        (otherGridRect.GridPosition.Row >= this.GridPosition.Row) &&
        (otherGridRect.GridPosition.Row + otherGridRect.GridSpan.RowSpan <= this.GridPosition.Row + this.GridSpan.RowSpan))
      {
        return true;
      }
      return false;
    }


    public static GridRect Offset(GridRect gridRect, int columnOffset, int rowOffset)
    {
      // Moves the rect and keeps its span; negative offsets move up or left.
      return new GridRect(gridRect.GridPosition.Column + columnOffset, gridRect.GridPosition.Row + rowOffset, gridRect.GridSpan.ColumnSpan, gridRect.GridSpan.RowSpan);
    }

    /// <summary>
    /// Overlaps each axis separately. For (0,0,3,3) and (2,1,3,3), the column is 2 with span
    /// min(3,5)-2=1 and the row is 1 with span min(3,4)-1=2, giving (2,1,1,2). Rects that only
    /// touch or are apart yield Empty.
    /// </summary>
    public static GridRect Intersection(GridRect r1, GridRect r2)
    {
      int column = Math.Max(r1.GridPosition.Column, r2.GridPosition.Column);
      int columnSpan = Math.Min(r1.GridPosition.Column + r1.GridSpan.ColumnSpan, r2.GridPosition.Column + r2.GridSpan.ColumnSpan) - column;
      if (columnSpan <= 0)
      {
        return GridRect.Empty;
      }

      int row = Math.Max(r1.GridPosition.Row, r2.GridPosition.Row);
      int rowSpan = Math.Min(r1.GridPosition.Row + r1.GridSpan.RowSpan, r2.GridPosition.Row + r2.GridSpan.RowSpan) - row;
      if (rowSpan <= 0)
      {
        return GridRect.Empty;
      }

      return new GridRect(column, row, columnSpan, rowSpan);
    }

    public static void ComputeEdgeOffsets(
      GridRect rect, GridRect newRect,
      out int deltaTopEdge, out int deltaLeftEdge, out int deltaBottomEdge, out int deltaRightEdge)
    {
      // Positive deltas mean that edge moved right or down. Rect (1,1,2,2) to (0,1,4,2) gives top
      // 0, left -1, bottom 0, right 1.
      deltaTopEdge = newRect.GridPosition.Row - rect.GridPosition.Row;
      deltaLeftEdge = newRect.GridPosition.Column - rect.GridPosition.Column;
      deltaBottomEdge = (newRect.GridPosition.Row + newRect.GridSpan.RowSpan) - (rect.GridPosition.Row + rect.GridSpan.RowSpan);
      deltaRightEdge = (newRect.GridPosition.Column + newRect.GridSpan.ColumnSpan) - (rect.GridPosition.Column + rect.GridSpan.ColumnSpan);
    }

    /// <summary>
    /// Divide the grid rect by the avoid grid position.
    /// </summary>
    public static IEnumerable<GridRect> Divide(GridRect gridRect, GridPosition avoidGridPosition)
    {
      // Throws ArgumentException when the cell to avoid is outside the rect; the iterator runs
      // this check only when enumeration starts.
      if (gridRect.Contains(avoidGridPosition) == false)
      {
        throw new ArgumentException($"The {nameof(GridRect)} ({gridRect.GridPosition.Column}, {gridRect.GridPosition.Row}, {gridRect.GridSpan.ColumnSpan}, {gridRect.GridSpan.RowSpan}) does not contain the {nameof(GridPosition)} {avoidGridPosition}");
      }

      int rectColumn = gridRect.GridPosition.Column;
      int rectRow = gridRect.GridPosition.Row;
      int avoidColumn = avoidGridPosition.Column;
      int avoidRow = avoidGridPosition.Row;

      int nextColumn = avoidColumn + 1;
      int nextRow = avoidRow + 1;
      int prevColumnSpan = avoidColumn - rectColumn;
      int prevRowSpan = avoidRow - rectRow;
      int nextColumnSpan = (gridRect.GridPosition.Column + gridRect.GridSpan.ColumnSpan) - (nextColumn);
      int nextRowSpan = (gridRect.GridPosition.Row + gridRect.GridSpan.RowSpan) - (nextRow);

      GridRect gridRectTmp;

      // Yields up to four strips: full width above the avoided row, full height right of the
      // avoided column, full width below, then full height left. For (0,0,3,3) around (1,1), this
      // gives (0,0,3,1), (2,0,1,3), (0,2,3,1) and (0,0,1,3). Together these cover every cell
      // except (1,1), and corner cells such as (2,0) appear in two strips.
      gridRectTmp = new GridRect(rectColumn, rectRow, gridRect.GridSpan.ColumnSpan, prevRowSpan);
      // A strip has zero span when the avoided cell lies on that edge, for example in the top row,
      // and is then skipped.
      if (gridRectTmp.IsEmpty == false)
      {
        yield return gridRectTmp;
      }

      gridRectTmp = new GridRect(nextColumn, rectRow, nextColumnSpan, gridRect.GridSpan.RowSpan);
      if (gridRectTmp.IsEmpty == false)
      {
        yield return gridRectTmp;
      }

      gridRectTmp = new GridRect(rectColumn, nextRow, gridRect.GridSpan.ColumnSpan, nextRowSpan);
      if (gridRectTmp.IsEmpty == false)
      {
        yield return gridRectTmp;
      }

      gridRectTmp = new GridRect(rectColumn, rectRow, prevColumnSpan, gridRect.GridSpan.RowSpan);
      if (gridRectTmp.IsEmpty == false)
      {
        yield return gridRectTmp;
      }
    }
  }
}
