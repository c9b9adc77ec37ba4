/*
 * Records where a hit test landed on a cell: the row and column index, the column name, the cell X
 * and Y values and the spread area. The constructor sets each value once and the properties expose
 * them read-only. Equality and hashing are value-based, so two hit results can be compared.
 */
using System.Linq;
using System.Text;

namespace ReportDesign
{
    class CellHitTestInfo : HitTestInfo
    {
        private int _rowIndex;
        private int _columnIndex;
        private string _columnName;
        private double _cellX;
        private double _cellY;
        private SpreadArea _cellArea;

        internal CellHitTestInfo(int rowIndex, int columnIndex, string columnName, double cellX, double cellY, SpreadArea area)
        {
            this._rowIndex = rowIndex;
            this._columnIndex = columnIndex;
            this._columnName = columnName;
            this._cellX = cellX;
            this._cellY = cellY;
            this._cellArea = area;
        }

        public int RowIndex
        {
            get { return this._rowIndex; }
        }

        public int ColumnIndex
        {
            get { return this._columnIndex; }
        }

        public string ColumnName
        {
            get { return this._columnName; }
        }

        public double CellX
        {
            get { return this._cellX; }
        }

        public double CellY
        {
            get { return this._cellY; }
        }

        public SpreadArea Area
        {
            get { return this._cellArea; }
        }

        /// <summary>
        /// Builds a debug string such as {Cell CellArea:..., RowIndex:2, ColumnName:B,
        /// ColumnIndex:1, X:10.5, Y:4 }, with the numbers formatted in the current culture.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("{Cell CellArea:");
            sb.Append(this._cellArea.ToString());
            sb.Append(", RowIndex:");
            sb.Append(this._rowIndex.ToString());
            sb.Append(", ColumnName:");
            sb.Append(this._columnName);
            sb.Append(", ColumnIndex:");
            sb.Append(this._columnIndex.ToString());
            sb.Append(", X:");
            sb.Append(this._cellX.ToString());
            sb.Append(", Y:");
            sb.Append(this._cellY.ToString());
            sb.Append(" }");
            return sb.ToString();
        }

        /// <summary>
        /// Returns false for null or any other type. The column name is left out of the comparison,
        /// so two hits that differ only by name compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is CellHitTestInfo) == true)
            {
                return false;
            }
            CellHitTestInfo hti = obj as CellHitTestInfo;
            return _columnIndex == hti._columnIndex &&
                _cellX == hti._cellX &&
                _cellY == hti._cellY &&
                _rowIndex == hti._rowIndex &&
                _cellArea == hti._cellArea;
        }

        public override int GetHashCode()
        {
            // XOR-combines the same fields Equals uses, so equal objects get equal hashes. Because
            // XOR is symmetric, row 3 with column 5 hashes the same as row 5 with column 3.
            return this._columnIndex ^ this._cellX.GetHashCode() ^ this._cellY.GetHashCode() ^ this._rowIndex ^ this._cellArea.GetHashCode();
        }
    }
}
