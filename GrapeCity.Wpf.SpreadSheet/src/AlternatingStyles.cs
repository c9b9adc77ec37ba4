/*
 * Keeps a XAML-declared list of alternating row or column styles and mirrors it into the
 * AlternatingRows or AlternatingColumns list of a worksheet once attached. Before attachment,
 * Enabled, IncludeHidden, Count and the items come from local fields and the base list. After
 * Attach stores the sheet, reads go to the worksheet and writes go to both. Inserts and removals
 * re-attach the shifted items so each wrapper points at the worksheet entry with its own index,
 * and each batch of worksheet changes sits between BeginUpdate and EndUpdate.
 */
using System;
using System.Linq;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.Xaml;

namespace GrapeCity.Wpf.SpreadSheet
{
    public sealed class AlternatingStyles : XamlCollection<AlternatingStyle>
    {
        SheetInfo _sheet;
        bool _enabled;
        bool _includeHidden;

        /// <summary>
        /// Both flags default to true. With no sheet set yet, these setters only store the local
        /// fields.
        /// </summary>
        public AlternatingStyles()
        {
            Enabled = true;
            IncludeHidden = true;
        }

        /// <summary>
        /// The chained constructor runs the defaults while _sheet is still null, so they land only
        /// in the local fields. IsAlternatingColumns then picks which worksheet list this
        /// collection maps to.
        /// </summary>
        public AlternatingStyles(SheetInfo sheet, bool isAlternatingColumns):this()
        {
            this._sheet = sheet;
            this.IsAlternatingColumns = isAlternatingColumns;
        }

        internal SheetInfo Sheet
        {
            get => _sheet;

            set => _sheet = value;
        }

        /// <summary>
        /// Attached only when a sheet is set and that sheet reports itself attached. A sheet that
        /// is set but not attached still uses local state.
        /// </summary>
        bool IsAttached => _sheet != null && _sheet.IsAttached;
        internal bool IsAlternatingColumns { get; set; }

        /// <summary>
        /// Picks the columns or rows list of the sheet's worksheet according to
        /// IsAlternatingColumns. Returns null only when no sheet is set.
        /// </summary>
        IAlternatingStyles AttachedAlternatingStyles
        {
            get
            {
                if (this._sheet != null)
                {
                    return IsAlternatingColumns
                        ? _sheet.Worksheet.Styles.AlternatingColumns
                        : _sheet.Worksheet.Styles.AlternatingRows;                   
                }

                return null;
            }
        }
        
        public bool Enabled
        {
            get
            {
                if (IsAttached)
                    return AttachedAlternatingStyles.Enabled;
                return _enabled;
            }

            // The local field is written even when attached, so the value is still there for a
            // later Attach.
            set
            {
                if (IsAttached)
                    AttachedAlternatingStyles.Enabled = value;
                _enabled = value;
            }
        }

        public bool IncludeHidden
        {
            get
            {
                if (IsAttached)
                    return AttachedAlternatingStyles.IncludeHidden;
                return _includeHidden;
            }

            set
            {
                if (IsAttached)
                    AttachedAlternatingStyles.IncludeHidden=value;
                _includeHidden = value;
            }
        }

        /// <summary>
        /// Copies the local flags and items into the chosen worksheet list and stores the sheet
        /// only after the copy. The target is emptied and then sized to Count, and item i is
        /// attached to worksheet entry i; for example, three items fill entries 0 to 2.
        /// </summary>
        internal void Attach(SheetInfo sheet, Worksheet worksheet)
        {
            worksheet.WorkbookSet.BeginUpdate();
            IAlternatingStyles spreadAlternatingStyles;
            if (IsAlternatingColumns)
            {
                worksheet.Styles.AlternatingColumns.Count = Count;
                spreadAlternatingStyles = worksheet.Styles.AlternatingColumns;
            }
            else
            {
                worksheet.Styles.AlternatingRows.Count = Count;
                spreadAlternatingStyles = worksheet.Styles.AlternatingRows;
            }
            spreadAlternatingStyles.Enabled = _enabled;
            spreadAlternatingStyles.IncludeHidden = _includeHidden;
            spreadAlternatingStyles.Count = 0;

            var count = Count;
            spreadAlternatingStyles.Count = count;
            for (var i = 0; i < count; i++)
            {
                var alternatingStyle = this[i];
                alternatingStyle.Attach(spreadAlternatingStyles[i], sheet, worksheet);
            }
            _sheet = sheet;
            worksheet.WorkbookSet.EndUpdate();
        }

        /// <summary>
        /// Once attached, the worksheet's count is authoritative and can differ from the number of
        /// locally held items. The indexer covers the positions beyond the local list.
        /// </summary>
        public override int Count
        {
            get
            {
                if (!IsAttached)
                    return base.Count;
                return AttachedAlternatingStyles.Count;
            }
        }

        private protected override AlternatingStyle CreateInstance()
        {
            return new AlternatingStyle();
        }

        private protected override void OnAfterClear()
        {
            if (IsAttached)
            {
                AttachedAlternatingStyles.Count = 0;
            }

            base.OnAfterClear();
        }

        /// <summary>
        /// Grows the worksheet list by one, then re-attaches every local item from 0 through the
        /// old count. Each item's links are cleared first, so every wrapper ends up on the
        /// worksheet entry that matches its position. Before attachment nothing is mirrored.
        /// </summary>
        private protected override void OnAfterInsert(int index, AlternatingStyle item)
        {
            if (IsAttached)
            {
                item.Index = index;

                var count = AttachedAlternatingStyles.Count;
                AttachedAlternatingStyles.Count ++;

                _sheet.Worksheet.WorkbookSet.BeginUpdate();
               
                   
                for (var i = 0; i < count + 1; i++)
                {
                   
                    base[i]._sheet = null;
                    base[i]._style = null;
                    base[i].Attach(AttachedAlternatingStyles[i], _sheet, _sheet.Worksheet);
                    base[i].Index = i;
                }
                _sheet.Worksheet.WorkbookSet.EndUpdate();
            }
        }

        /// <summary>
        /// The index is checked against Count, so when attached the valid range is the worksheet's.
        /// A position held locally returns the stored item, re-linked to the matching worksheet
        /// entry or unlinked when detached. A position beyond the local list returns a new wrapper
        /// on each call.
        /// </summary>
        public override AlternatingStyle this[int index]
        {
            get
            {
                if(index>=Count || index<0)
                    throw new ArgumentOutOfRangeException();
                if (index < _list.Count)
                {
                    var alternatingStyle = _list[index];
                    if (IsAttached)
                    {
                        alternatingStyle._sheet = _sheet;
                        alternatingStyle._style = AttachedAlternatingStyles[index];
                    }
                    else
                    {
                        alternatingStyle._sheet = null;
                        alternatingStyle._style = null;
                    }
                    return alternatingStyle;
                }

                if (!IsAttached)
                    return base[index];
                return new AlternatingStyle(AttachedAlternatingStyles[index], _sheet);
            }
        }

        /// <summary>
        /// Shrinks the worksheet list by one and re-attaches the items from the removed item's
        /// stored Index to the end of the local list, so each later item moves down one slot. The
        /// removed item is unlinked whether or not the collection is attached.
        /// </summary>
        private protected override void OnAfterRemove(AlternatingStyle item)
        {
            if (IsAttached)
            {
               var count=base.Count;
                AttachedAlternatingStyles.Count--;
                _sheet.Worksheet.WorkbookSet.BeginUpdate();
            
                for (var i = item.Index; i < count; i++)
                {
                    base[i].Attach(AttachedAlternatingStyles[i], _sheet, _sheet.Worksheet);
                    base[i].Index = i;
                }
                _sheet.Worksheet.WorkbookSet.EndUpdate();
            }

            item._style = null;
            item._sheet = null;
        }
    }
}
