/*
 * Holds the alternating column and row style collections of one SheetInfo. Each collection is
 * created on first access with the owner and a columns flag, and the Sheet setter passes the owner
 * down to any that exist. Assigning a collection while the owner is attached applies it to the
 * worksheet at once; assigning null clears that kind of alternating style.
 */
namespace GrapeCity.Wpf.SpreadSheet
{
    public sealed class SheetStyles
    {
        /// <summary>
        /// Null for the public constructor until SheetInfo.AttachStyles sets Sheet.
        /// </summary>
        private SheetInfo _sheet;
        private AlternatingStyles _alternatingColumns;
        private AlternatingStyles _alternatingRows;

        public SheetStyles()
        {
        }

        internal SheetStyles(SheetInfo sheet)
        {
            _sheet = sheet;
        }

        internal SheetInfo Sheet
        {
            get
            {
                return _sheet;
            }
            // Only collections already created are updated; ones created later take the current
            // owner from the getters.
            set
            {
                _sheet = value;

                if (_alternatingColumns != null)
                {
                    _alternatingColumns.Sheet = value;
                }

                if (_alternatingRows != null)
                {
                    _alternatingRows.Sheet = value;
                }
            }
        }

        public AlternatingStyles AlternatingColumns
        {
            get
            {
                if (_alternatingColumns == null)
                {
                    // True marks the column collection and false the row collection, passed in the
                    // same argument position.
                    _alternatingColumns = new AlternatingStyles(_sheet, true);
                }

                return _alternatingColumns;
            }
            set
            {
                // The flag is set before Attach, which picks the worksheet collection from it.
                if (value != null)
                {
                    value.IsAlternatingColumns = true;
                }
                // Without an attached owning sheet the value is only stored; when attached, a null
                // value clears the live alternating columns.
                if (_sheet != null && _sheet.IsAttached)
                {
                    if (value == null)
                    {
                        ((GrapeCity.Spreadsheet.IWorksheet)_sheet.Worksheet).Styles.AlternatingColumns.Count = 0;
                    }
                    else
                    {
                        value.Attach(_sheet, _sheet.Worksheet);
                        value.Sheet = _sheet;
                    }
                }

                _alternatingColumns = value;
            }
        }

        public AlternatingStyles AlternatingRows
        {
            get
            {
                if (_alternatingRows == null)
                {
                    _alternatingRows = new AlternatingStyles(_sheet, false);
                }

                return _alternatingRows;
            }
            set
            {
                if (value != null)
                {
                    // Marks the collection as rows before Attach is called.
                    value.IsAlternatingColumns = false;
                }
                if (_sheet != null && _sheet.IsAttached)
                {
                    if (value == null)
                    {
                        ((GrapeCity.Spreadsheet.IWorksheet)_sheet.Worksheet).Styles.AlternatingRows.Count = 0;
                    }
                    else
                    {
                        value.Attach(_sheet, _sheet.Worksheet);
                        value.Sheet = _sheet;
                    }
                }

                _alternatingRows = value;
            }
        }
    }
}
