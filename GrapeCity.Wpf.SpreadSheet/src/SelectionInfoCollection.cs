/*
 * Holds SelectionInfo items and, while its sheet is attached, mirrors changes into the worksheet
 * view's selections. Inserting at an index inside the current selections rebuilds them with the
 * new one active; inserting past the end appends it. While attached, Count and the indexer reflect
 * the view, so the indexer makes linked wrappers for selections beyond the stored list. Removing
 * rebuilds the view without the removed index and renumbers the stored items.
 */
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.Xaml;
using System;

namespace GrapeCity.Wpf.SpreadSheet
{
    /// <summary>
    /// Represents the collection of SelectionInfo
    /// </summary>
    public sealed class SelectionInfoCollection : XamlCollection<SelectionInfo>
    {
        internal SheetInfo _sheet;
        private bool IsAttached => (_sheet != null && _sheet.IsAttached);

        internal SelectionInfoCollection(SheetInfo sheet)
        {
            _sheet = sheet;
        }

        private protected override SelectionInfo CreateInstance()
        {
            return new SelectionInfo();
        }

        // XamlCollection<TData>.InsertItem or Add.
        private protected override void OnAfterInsert(int index, SelectionInfo item)
        {
            // Index and type are set even while detached, so the indexer and removal can find this
            // item's selection later.
            item._selectionIndex = index;
            item._type = SelectionType.Sheet;
            if (IsAttached)
            {
                WorksheetView view = _sheet.Worksheet.View;
                Reference[] selections = view.GetSelections();
                // With two selections, inserting at 1 rebuilds them as old0, new, old1, with the
                // new one active; inserting at 2 or beyond just appends.
                if (index < selections.Length)
                {
                    System.Collections.Generic.List<Reference> l = new System.Collections.Generic.List<Reference>(selections);
                    // A new detached item supplies its bounds from local fields, because
                    // item._sheet is only set further down.
                    l.Insert(index, new Reference(item.Row, item.Column, item.Row2, item.Column2));
                    view.ClearSelections();
                    for (int i = 0; i < l.Count; i++)
                    {
                        view.AddSelection(l[i].Row, l[i].Column, l[i].Row2, l[i].Column2, (i == index? true: false));
                    } 
                }
                else
                {
                    view.AddSelection(item.Row, item.Column, item.Row2, item.Column2);
                }
                // Once linked, reads of the item come from the view selection at _selectionIndex.
                item._sheet = _sheet;
            }
        }

        /// <summary>
        /// Gets the number of elements actually contained in the SelectionInfoCollection.
        /// </summary>
        /// <value>return the number of elements actually contained in the SelectionInfoCollection</value>
        public override int Count
        {
            get
            {
                // While attached, the count is the number of view selections, which can differ
                // from the stored list.
                return IsAttached ? _sheet.Worksheet.View.GetSelections().Length : base.Count;
            }
        }

        // XamlCollection<TData>.RemoveItem or Remove.
        private protected override void OnAfterRemove(SelectionInfo item)
        {
            if (item._sheet != null && item._sheet.IsAttached)
            {
                WorksheetView view = item._sheet.Worksheet.View;
                Reference[] selections = view.GetSelections();
                if (selections != null)
                {
                    view.ClearSelections();
                    int index = 0;
                    for (int i = 0; i < selections.Length; i++)
                    {
                        // Removing index 1 of three selections re-adds selections 0 and 2, and the
                        // first two stored items get indices 0 and 1.
                        if (i != item._selectionIndex)
                        {
                            view.AddSelection(selections[i].Row, selections[i].Column, selections[i].Row2, selections[i].Column2, active: true);
                            if (index < _list.Count)
                            {
                                _list[index]._selectionIndex = index;
                            }
                            index++;
                        }
                    }
                }
            }
            item._sheet = null;
        }

        // XamlCollection<TData>.Clear
        private protected override void OnAfterClear()
        {
            if (IsAttached)
            {
                _sheet.Worksheet.View.ClearSelections();
            }
        }

        /// <summary>
        /// Gets or sets an instance of SelectionInfo.
        /// </summary>
        /// <param name="index">The zero-based index of the element to find.</param>
        /// <value>A instance of SelectionInfo</value>
        public override SelectionInfo this[int index]
        {
            get
            {
                // Checked against Count, which is the view count while attached.
                if (index < 0 || index >= Count)
                {
                    throw new ArgumentOutOfRangeException();
                }
                if (index < _list.Count)
                {
                    SelectionInfo selection = _list[index];
                    // Each read links or unlinks the stored item to match the current attachment
                    // and refreshes its index.
                    selection._sheet = IsAttached ? _sheet : null;
                    selection._selectionIndex = index;
                    return selection;
                }
                else
                {
                    // While attached, a selection beyond the stored list gets a new linked wrapper
                    // on every read.
                    return IsAttached ?
                        new SelectionInfo(_sheet, SelectionType.Sheet, index)
                        : base[index];
                }
            }
        }
    }
}
