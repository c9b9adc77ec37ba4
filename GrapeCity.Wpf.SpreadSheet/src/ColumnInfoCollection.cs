/*
 * Holds the ColumnInfo objects of a sheet. It acts as a plain XAML list until the SheetInfo has a
 * Worksheet, after which counting, clearing, inserting, removing and indexing go to that
 * worksheet. While attached, Count is the worksheet's column count, which can exceed the number of
 * stored items. The indexer then returns either a stored item refreshed with the current
 * worksheet, index and range, or a new ColumnInfo wrapping a column beyond the stored list.
 * Inserts add a worksheet column and then apply the item's stored settings through Attach.
 */
using System;
using System.Windows;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.Xaml;

namespace GrapeCity.Wpf.SpreadSheet
{
    public sealed class ColumnInfoCollection : XamlCollection<ColumnInfo>
    {
        SheetInfo _sheet;

        internal ColumnInfoCollection(SheetInfo sheet)
        {
            _sheet = sheet;
        }

        /// <summary>
        /// Counts only stored items, and is 0 when the list was never created, unlike Count, which
        /// follows the worksheet while attached.
        /// </summary>
        internal int ActualCount
        {
            get
            {
                if (_list == null)
                {
                    return 0;
                }
                return _list.Count;
            }
        }

        bool IsAttached
        {
            get
            {
                return _sheet.Worksheet != null;
            }
        }

        private protected override ColumnInfo CreateInstance()
        {
            return new ColumnInfo();
        }
        /// <summary>
        /// While attached, clearing sets the worksheet's column count to zero and returns without
        /// calling base.Clear.
        /// </summary>
        public override void Clear()
        {
            if (IsAttached)
            {
                _sheet.Worksheet.ColumnCount = 0;
                return;
            }
            base.Clear();
        }
        private protected override void OnAfterInsert(int index, ColumnInfo item)
        {
            // The index must be set before Attach, because Attach returns early for a negative
            // index.
            item.Index = index;
            if (IsAttached)
            {
                // The worksheet column is inserted first so that Attach applies the stored
                // settings to the new, empty column at that index.
                _sheet.Worksheet.InsertColumns(index, 1);
                item.Attach(_sheet.Worksheet);
                item._worksheet = _sheet.Worksheet;
                item._range = _sheet.Worksheet.Columns[index];
                return;
            }
            base.OnAfterInsert(index, item);
        }
        private protected override void OnAfterClear()
        {
            if (IsAttached)
            {
                _sheet.Worksheet.ColumnCount = 0;
            }
            base.OnAfterClear();
        }

        /// <summary>
        /// Removes the worksheet column, then for each later item decrements its Index and re-reads
        /// its _range, and finally detaches the removed item from the worksheet.
        /// </summary>
        private protected override void OnAfterRemove(ColumnInfo item)
        {
            if (IsAttached)
            {
                _sheet.Worksheet.RemoveColumns(item.Index, 1, true);
            }
            for (int i = item.Index + 1; i < this.Count; i++)
            {
                this[i].Index--;
                this[i]._range = _sheet.Worksheet.Columns[i];
            }
            item._worksheet = null;
            item._range = null;
        }
        public override int Count
        {
            get
            {
                if (!IsAttached)
                {
                    return base.Count;
                }
                return _sheet.Worksheet.ColumnCount;
            }
        }
        /// <summary>
        /// While attached, this removes the worksheet column directly and returns without calling
        /// base.RemoveAt.
        /// </summary>
        public override void RemoveAt(int index)
        {
            if (IsAttached)
            {
                _sheet.Worksheet.RemoveColumns(index, 1, true);
                return;
            }
            base.RemoveAt(index);
        }
        /// <summary>
        /// Bounds are checked against Count. For example, with 10 worksheet columns and 3 stored
        /// items, index 1 returns stored item 1 refreshed, index 7 returns a new wrapper on each
        /// call, and index 10 throws.
        /// </summary>
        public override ColumnInfo this[int index]
        {
            get
            {
                if (index < 0 || index >= Count)
                {
                    throw new ArgumentOutOfRangeException();
                }
                if (IsAttached && index < _list.Count)
                {
                    var item = _list[index];
                    item._worksheet = _sheet.Worksheet;
                    item.Index = index;
                    item._range = _sheet.Worksheet.Columns[index];
                    return item;
                }
                if (IsAttached)
                {
                    return new ColumnInfo(_sheet.Worksheet, index);
                }
                return base[index];
            }
        }
    }
}
