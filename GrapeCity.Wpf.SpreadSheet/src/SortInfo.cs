/*
 * Holds a worksheet sort definition: its range, orientation, case matching, header mode, sort
 * method and field list. Each scalar property reads and writes the worksheet's Sort when the sheet
 * is attached and otherwise uses a private field, which the setters always update. The field list
 * is created lazily and checks this object's sheet to decide whether it mirrors into the
 * worksheet.
 */
using System.ComponentModel;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.Xaml;

namespace GrapeCity.Wpf.SpreadSheet
{
    public sealed class SortInfo
    {
        internal SortFieldInfoCollection _sortFields;
        YesNoGuess _header;
        bool _matchCase;
        SortOrientation _orientation;
        SelectionInfo _range;
        SortMethod _sortMethod;
        internal SheetInfo _sheet;      

        /// <summary>
        /// Binds the sort to a sheet. The parameterless constructor leaves _sheet null, so every
        /// property stays local.
        /// </summary>
        internal SortInfo(SheetInfo sheet)
        {
            _sheet = sheet; 
        }

        public SortInfo() { }

        /// <summary>
        /// Internal only; it follows the same attached-or-local pattern as the public properties.
        /// </summary>
        internal SortMethod SortMethod
        {
            get
            {
                if (_sheet != null && _sheet.IsAttached)
                    return _sheet.Worksheet.Sort.SortMethod;
              
                return _sortMethod;
            }

            set
            {
                if (_sheet != null && _sheet.IsAttached)
                   _sheet.Worksheet.Sort.SortMethod = value;
                _sortMethod = value;
            }
        }

        [DefaultValue(null)]
        public SelectionInfo Range
        {
            // When a sheet is set and no range is stored, a read builds a Sort selection for that
            // sheet and stores it. Otherwise the stored value is returned.
            get
            {
                if(_sheet!=null && _range == null)
                    _range = new SelectionInfo(_sheet, SelectionType.Sort);
                return _range;
            }

            // When attached, null clears the whole worksheet sort, and any other selection becomes
            // the sort range built from its two corners and is bound to this sheet as a Sort
            // selection. When not attached, the value is only stored, and its own sheet and type
            // are left as they were.
            set
            {
                if (_sheet != null && _sheet.IsAttached)
                {
                    if (value == null)
                    {
                        _sheet.Worksheet.Sort.Clear();
                    }
                    else
                    {
                        _sheet.Worksheet.Sort.Range = new Reference(value.Row, value.Column, value.Row2, value.Column2);
                        value._sheet = _sheet;
                        value._type = SelectionType.Sort;
                    }
                }
                _range = value;

            }
        }

        [DefaultValue(Spreadsheet.SortOrientation.TopToBottom)]
        public SortOrientation Orientation
        {
            get
            {
                if (_sheet != null && _sheet != null && _sheet.IsAttached)
                    return _sheet.Worksheet.Sort.Orientation;
                return _orientation;
            }

            set
            {
                if (_sheet != null && _sheet.IsAttached)
                    _sheet.Worksheet.Sort.Orientation = value;
                _orientation = value;
            }
        }

        [DefaultValue(false)]
        public bool MatchCase
        {
            get
            {
                if (_sheet != null && _sheet.IsAttached)
                    return _sheet.Worksheet.Sort.MatchCase;
                return _matchCase;
            }

            set
            {
                if (_sheet != null && _sheet.IsAttached)
                    _sheet.Worksheet.Sort.MatchCase = value;
                _matchCase = value;
            }
        }

        [DefaultValue(YesNoGuess.Default)]
        public YesNoGuess Header
        {
            get
            {
                if (_sheet != null && _sheet.IsAttached)
                    return _sheet.Worksheet.Sort.Header;
                return _header;
            }

            set
            {
                if (_sheet != null && _sheet.IsAttached)
                    _sheet.Worksheet.Sort.Header = value;
                _header = value;
            }
        }

        /// <summary>
        /// Created on first read with this object as its owner, so the collection sees later
        /// changes to _sheet.
        /// </summary>
        public SortFieldInfoCollection SortFields
        {
            get
            {
                if (_sortFields == null)
                    _sortFields = new SortFieldInfoCollection(this);
                return _sortFields;
            }
        }

    }

}
