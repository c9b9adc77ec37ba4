/*
 * Records a selected cell without keeping its row or content alive. It holds the row item, or the
 * row control when there is no item, and the cell content through weak references, saving the
 * row's hash code alongside. Two records match on column definition and row hash. A record matches
 * a live cell by definition and row identity, falling back to the hash once the item is collected.
 */
using System.Collections.ObjectModel;

namespace DevComponents.WPF.Controls
{
    public class AdvCellSelectionData
    {
        private System.WeakReference _RowItemReference;
        private System.WeakReference _CellContentReference;
        /// <summary>
        /// Captured at construction so comparisons still work after the weakly held row has been
        /// collected.
        /// </summary>
        private int _RowItemHashCode;

        public AdvCellSelectionData(AdvCellControl cell)
        {
            this.Definition = cell.CellDefinition;
            _CellContentReference = new System.WeakReference(cell.Content);
            if (cell.ParentRow.Item != null)
            {
                _RowItemReference = new System.WeakReference(cell.ParentRow.Item);
                _RowItemHashCode = cell.ParentRow.Item.GetHashCode();
            }
            else
            {
                _RowItemReference = new System.WeakReference(cell.ParentRow);
                _RowItemHashCode = cell.ParentRow.GetHashCode();
            }
        }

        public object CellContent
        {
            get { return _CellContentReference.Target; }
        }

        public ColumnDefinition Definition { get; private set; }

        public object RowItem
        {
            get { return _RowItemReference.Target; }
        }

        public bool IsEqual(AdvCellSelectionData other)
        {
            return other != null && other.Definition == Definition &&
                other._RowItemHashCode == _RowItemHashCode;
        }

        public bool IsEqual(AdvCellControl cell)
        {
            bool isEqual = cell.CellDefinition == Definition;
            if (isEqual)
            {
                object row = RowItem;
                // A row with no item must be the stored row control itself; otherwise the stored
                // item is compared by reference, or by hash code once it has been collected.
                isEqual = cell.ParentRow.Item == null ? cell.ParentRow == row :
                    (row == null ? cell.ParentRow.Item.GetHashCode() == _RowItemHashCode : cell.ParentRow.Item == row);
            }

            return isEqual;
        }
    }

    public class AdvCellSelectionDataCollection : ObservableCollection<AdvCellSelectionData>
    {
        public bool Contains(AdvCellControl cell)
        {
            foreach (var d in this)
            {
                if (d.IsEqual(cell))
                    return true;
            }

            return false;
        }
    }
}
