/*
 * Keeps sort fields declared in XAML and, once the owning SortInfo's sheet is attached, mirrors
 * inserts, removals and clears into the worksheet's Sort.SortFields. While attached, Count and the
 * indexer read the worksheet; otherwise they use the base list.
 */
using System;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.Xaml;

namespace GrapeCity.Wpf.SpreadSheet
{
    public sealed class SortFieldInfoCollection :XamlCollection<SortFieldInfo>
    {
        internal SortInfo _sortInfo;

        bool IsAttached => _sortInfo != null && _sortInfo._sheet != null && _sortInfo._sheet.IsAttached;
        /// <summary>
        /// Dereferences the sheet without a null check, so it is only used after IsAttached has
        /// succeeded.
        /// </summary>
        ISort sort => _sortInfo._sheet.Worksheet.Sort;
        
        public SortFieldInfoCollection(SortInfo sort)
        {
            _sortInfo = sort;
        }

        private protected override SortFieldInfo CreateInstance()
        {
            return new SortFieldInfo();
        }

        private protected override void OnAfterClear()
        {
            if (IsAttached && (object)sort != null)
            {
                sort.SortFields.Clear();
            }
        }

        public override int Count
        {
            get
            {
                if (!IsAttached)
                    return base.Count;
                return sort.SortFields.Count;
            }
        }

        /// <summary>
        /// The new worksheet field takes Key, SortOn, Order, DataOption and SortOnValue from the
        /// item, and its Priority is index + 1, so index 0 gets priority 1. Afterwards every local
        /// item is pointed at the worksheet and at its own position.
        /// </summary>
        private protected override void OnAfterInsert(int index, SortFieldInfo item)
        {
            if (IsAttached)
            {
                var sortField = sort.SortFields.Add(item.Key, item.SortOn, item.Order, item.DataOption);
                sortField.Priority = index + 1;                
                sortField.SortOnValue = SortFieldInfo.GetSortOnValue(item);                
                for (int i = 0, count = Count; i < count; i++)
                {
                    base[i]._index = i;
                    base[i]._worksheet = _sortInfo._sheet.Worksheet;
                }
            }
        }

        /// <summary>
        /// Only an item whose worksheet field resolves is deleted there, and then the remaining
        /// items are renumbered from 0. The removed item always loses its worksheet.
        /// </summary>
        private protected override void OnAfterRemove(SortFieldInfo item)
        {
            var sortField = item._sortField;
            if (sortField != null)
            {
                sortField.Delete();
                for (int i = 0, count = Count; i < count; i++)
                {
                    base[i]._index = i;
                }
            }
            item._worksheet = null;
        }

        /// <summary>
        /// When attached, each call returns a new object for that index, so two reads of the same
        /// index give different objects.
        /// </summary>
        public override SortFieldInfo this[int index]
        {
            get
            {
                if (index < 0 || index >= Count)
                    throw new ArgumentOutOfRangeException();

                if (!IsAttached)
                    return base[index];

                return new SortFieldInfo(_sortInfo._sheet.Worksheet, index);
            }
        }
    }

}
