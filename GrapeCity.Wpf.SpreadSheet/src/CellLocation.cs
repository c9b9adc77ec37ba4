/*
 * Immutable row and column position tagged with a SpreadsheetAreas value. Empty uses
 * SpreadsheetAreas.Invalid with int.MinValue coordinates. IsEmpty tests only Area, so any location
 * whose area is Invalid counts as empty, whatever its row and column.
 */
using System;

namespace GrapeCity.Wpf.SpreadSheet
{
    public struct CellLocation
    {
        public CellLocation(SpreadsheetAreas area, int row, int column)
        {
            this.Area = area;
            this.Row = row;
            this.Column = column;
        }

        public static readonly CellLocation Empty = new CellLocation(SpreadsheetAreas.Invalid,
            Int32.MinValue, Int32.MinValue);

        public int Row { get; }

        public int Column { get; }

        public SpreadsheetAreas Area { get; }

        public bool IsEmpty()
        {
            return this.Area == SpreadsheetAreas.Invalid;
        }
    }
}
