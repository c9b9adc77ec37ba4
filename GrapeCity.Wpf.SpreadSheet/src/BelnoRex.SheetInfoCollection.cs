/*
 * Keeps a List<SheetInfo> in step with the sheets of the BelnoRex workbook, so _list[i] belongs to
 * Sheets[i]. Add, the insert paths, Remove and RemoveAt change both at the same position.
 * RefreshCollection fills the list with wrappers for worksheets that already exist. The indexer
 * binds the stored SheetInfo to the worksheet at its position on every read. Clear leaves one
 * blank worksheet and an empty list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GrapeCity.Wpf.SpreadSheet.UI;

namespace GrapeCity.Wpf.SpreadSheet
{
    /// <summary>
    /// The sheet list of a BelnoRex. The first add or insert empties the workbook, and
    /// _workbook stays null until then, so most queries answer as if the list were empty.
    /// </summary>
    public sealed class SheetInfoCollection : IList<SheetInfo>, IList
    {
        private BelnoRex _spread;
        private WpfWorkbook _workbook;
        /// <summary>
        /// Its order must match WorkbookInternal.Sheets, because the indexer and RemoveAt use one
        /// index for both.
        /// </summary>
        private List<SheetInfo> _list;
        internal SheetInfoCollection(BelnoRex spread)
        {
            _list = new List<SheetInfo>();
            _spread = spread;
        }

        /// <summary>
        /// Appends one wrapper per worksheet in workbook order, without clearing the list first.
        /// </summary>
        internal void RefreshCollection()
        {
            for (int i = _spread.Workbook.Worksheets.Count, index = 0; index < i; index++)
            {
                _list.Add(new SheetInfo((Spreadsheet.Worksheet)_spread.Workbook.Worksheets[index]));
            }
        }

        public SheetInfo this[int index]
        {
            get
            {
                // Only the upper bound is checked here; a negative index reaches List<T>, which
                // also throws ArgumentOutOfRangeException.
                int count = this.Count;
                if (index >= count)
                {
                    throw new ArgumentOutOfRangeException("index");
                }

                SheetInfo sheetInfo = _list[index];
                // Worksheet is reassigned on every read, so the returned object follows whichever
                // worksheet sits at that position.
                sheetInfo.Worksheet = (Spreadsheet.Worksheet)_spread.Workbook.Worksheets[index];
                return sheetInfo;
            }
        }

        #region IList<SheetInfo> Members
        SheetInfo IList<SheetInfo>.this[int index]
        {
            get { return this[index]; }
            // Replacing an element is not supported; use Insert and RemoveAt instead.
            set { throw new NotSupportedException(); }
        }
        #endregion

        #region ICollection<SheetInfo> Members
        public int Count
        {
            get { return _list.Count; }
        }

        bool ICollection<SheetInfo>.IsReadOnly
        {
            get { return false; }
        }
        #endregion

        #region IList Members
        bool IList.IsReadOnly
        {
            get { return false; }
        }

        bool IList.IsFixedSize
        {
            get { return false; }
        }

        object ICollection.SyncRoot
        {
            get
            {
                return this;
            }
        }

        bool ICollection.IsSynchronized
        {
            get { return false; }
        }

        object IList.this[int index]
        {
            get { return this[index]; }
            set { throw new NotSupportedException(); }
        }
        #endregion

        #region ICollection<SheetInfo> Methods
        /// <summary>
        /// Returns the sheet count before the add, which is the new sheet's index. The new
        /// SheetInfo is fresh, so AttachTo writes its defaults, such as Behaviors All, onto the new
        /// worksheet.
        /// </summary>
        public int Add()
        {
            if (_workbook == null)
            {
                InternalClear();
            }

            var sheets = _spread.WorkbookInternal.Sheets as Spreadsheet.IWorksheets;
            var index = sheets.Count;
            var sheet = sheets.Add(null, -1);
            var sheetInfo = new SheetInfo();
            sheetInfo.AttachTo((Spreadsheet.Worksheet)sheet);
            _list.Add(sheetInfo);
            return index;
        }

        /// <summary>
        /// A SheetInfo whose worksheet already belongs to a workbook is rejected with
        /// ArgumentException; a detached one, with a null Worksheet, is accepted.
        /// </summary>
        private void OnInsertSheet(int index, SheetInfo sheet)
        {
            if (_workbook == null)
            {
                InternalClear();
            }

            var worksheet = sheet.Worksheet;
            if (worksheet?.Workbook != null)
            {
                throw new ArgumentException();
            }
            var worksheetBase = (Spreadsheet.Worksheet)((Spreadsheet.IWorksheets)_spread.WorkbookInternal.Sheets).Add(null, index);
            // The new worksheet starts at 0 rows and 0 columns, so only counts, columns or a data
            // source carried by the SheetInfo give it a size.
            worksheetBase.RowCount = worksheetBase.ColumnCount = 0;
            sheet.AttachTo(worksheetBase);
            _list.Insert(index, sheet);
        }

        void ICollection<SheetInfo>.Add(SheetInfo item)
        {
            OnInsertSheet(this.Count, item);
        }

        /// <summary>
        /// Deletes index 0 count times because each delete shifts the remaining sheets down. With
        /// updateWorkBook true, the collection is marked in use; with false, it is marked unused
        /// again and one blank worksheet is added so the workbook is not left empty.
        /// </summary>
        private void InternalClear(bool updateWorkBook = true)
        {
            if (_spread.DocumentUri != null)
            {
                _spread.DocumentUri = null;
            }

            _list.Clear();
            var sheets = _spread.WorkbookInternal.Sheets;
            int count = sheets.Count;
            for (int i = 0; i < count; i++)
            {
                sheets[0].Delete();
            }

            if (updateWorkBook)
            {
                _workbook = _spread.WorkbookInternal;
            }
            else
            {
                _workbook = null;
                ((Spreadsheet.IWorksheets)_spread.WorkbookInternal.Sheets).Add(null, -1);
            }
        }

        public void Clear()
        {
            InternalClear(updateWorkBook: false);
        }

        bool ICollection<SheetInfo>.Contains(SheetInfo item)
        {
            // Membership is judged by the item's workbook, not by _list.
            return _workbook != null && (object)item.Worksheet.Workbook == (object)_spread.WorkbookInternal;
        }

        /// <summary>
        /// Writes new wrappers for the workbook's worksheets, not the stored SheetInfo objects, and
        /// copies nothing while _workbook is null.
        /// </summary>
        void ICollection<SheetInfo>.CopyTo(SheetInfo[] array, int arrayIndex)
        {
            if (_workbook != null)
            {
                var sheets = _spread.WorkbookInternal.Sheets;
                var count = sheets.Count;
                for (int i = 0; i < count; i++)
                {
                    array[arrayIndex++] = new SheetInfo((Spreadsheet.Worksheet)sheets[i]);
                }
            }
        }
        #endregion

        #region IList<SheetInfo> Methods
        /// <summary>
        /// Enumeration yields the stored objects as they are, without the indexer's Worksheet
        /// rebinding.
        /// </summary>
        IEnumerator<SheetInfo> IEnumerable<SheetInfo>.GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        /// <summary>
        /// Uses the worksheet's own index; a detached item, or an unused collection, gives -1.
        /// </summary>
        public int IndexOf(SheetInfo item)
        {
            if (_workbook != null && item.Worksheet != null)
            {
                return item.Worksheet.Index;
            }

            return -1;
        }

        void IList<SheetInfo>.Insert(int index, SheetInfo item)
        {
            OnInsertSheet(index, item);
        }
        #endregion

        #region ICollection<SheetInfo> Remove
        bool ICollection<SheetInfo>.Remove(SheetInfo item)
        {
            if (_workbook != null)
            {
                // The worksheet's index locates the list entry; the list entry is removed before
                // the worksheet is deleted, and Remove returns the result of Delete.
                int index = item.Worksheet.Index;
                if (index >= 0)
                {
                    _list.RemoveAt(index);
                    return item.Worksheet.Delete(true);
                }
            }
            return false;
        }
        #endregion

        #region IList<SheetInfo> RemoveAt
        /// <summary>
        /// While _workbook is null this throws even if RefreshCollection filled the list.
        /// </summary>
        public void RemoveAt(int index)
        {
            if (_workbook == null)
            {
                throw new ArgumentOutOfRangeException("index");
            }

            var info = _list[index];
            _list.RemoveAt(index);
            _spread.WorkbookInternal.Sheets[index].Delete();
            // Clearing Worksheet makes the removed SheetInfo answer from its own fields, so Name
            // returns the last name it read.
            info.Worksheet = null;
        }
        #endregion
        #region IEnumerable Members
        IEnumerator IEnumerable.GetEnumerator()
        {
            return _list.GetEnumerator();
        }
        #endregion

        #region IList Methods
        int IList.Add(object value)
        {
            if (_workbook == null)
            {
                InternalClear();
            }

            SheetInfo item = (SheetInfo)value;
            // Returns the count before insertion, which is where OnInsertSheet places the item.
            int index = this.Count;
            OnInsertSheet(index, item);
            return index;
        }

        bool IList.Contains(object value)
        {
            return _workbook != null && ((ICollection<SheetInfo>)this).Contains((SheetInfo)value);
        }

        int IList.IndexOf(object value)
        {
            return IndexOf((SheetInfo)value);
        }

        void IList.Insert(int index, object value)
        {
            OnInsertSheet(index, (SheetInfo)value);
        }

        void IList.Remove(object value)
        {
            ((ICollection<SheetInfo>)this).Remove((SheetInfo)value);
        }
        #endregion

        #region ICollection Methods
        /// <summary>
        /// The array must be a SheetInfo[]; any other array type fails the cast.
        /// </summary>
        void ICollection.CopyTo(Array array, int index)
        {
            ((ICollection<SheetInfo>)this).CopyTo((SheetInfo[])array, index);
        }
        #endregion
    }
}
