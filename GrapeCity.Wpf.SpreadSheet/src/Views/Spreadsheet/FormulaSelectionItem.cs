/*
 * Holds one reference found in a formula for highlighting: its range stored relative to a base
 * cell, the brush to draw it with, hover and flicker flags, and the worksheets it points into.
 * Range converts the stored range into the base cell's context on every read, and its setter
 * stores the reverse conversion. FormulaSelectionFrame reads Range, Color and IsMouseOvering,
 * while BelongTo decides whether the reference is shown on a given worksheet.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Worksheet = GrapeCity.Spreadsheet.Worksheet;
using Workbook = GrapeCity.Wpf.SpreadSheet.UI.WpfWorkbook;
using MouseActionType = GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.MouseInputHandler.MouseActionType;
using GrapeCity.CalcEngine;
using GrapeCity.Wpf.SpreadSheet.Commands;
using GrapeCity.Wpf.SpreadSheet.Input;
using GrapeCity.Wpf.SpreadSheet.Utility;
using Selection = GrapeCity.Wpf.SpreadSheet.Commands.Selection;

namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet
{
    class FormulaSelectionItem
    {
        private GrapeCity.CalcEngine.RangeReference _range;
        private System.Windows.Media.Brush _color;
        private bool _isMouseOvering;
        /// <summary>
        /// Starts true, since no constructor assigns it.
        /// </summary>
        private bool _isFlickering = true;
        private IReferenceSource _startSource, _endSource;
        private string _formulaString;
        /// <summary>
        /// -1 is the default; any negative value makes IsFixedRangeReference true.
        /// </summary>
        private int _offset = -1;
        private int _baseRow;
        private int _baseCol;

        /// <summary>
        /// Defaults to base cell (0,0), offset -1, a black brush and neither a defined name nor a
        /// structured reference, so IsFixedRangeReference is true.
        /// </summary>
        public FormulaSelectionItem(IReferenceSource startSource, IReferenceSource endSource, RangeReference rangeReference, string formulaString) : this(0, 0, -1, startSource, endSource, rangeReference, formulaString, Brushes.Black, false, false)
        {
        }

        public FormulaSelectionItem(int baseRow, int baseCol, int offset, IReferenceSource startSource, IReferenceSource endSource, RangeReference rangeReference, string formulaString, System.Windows.Media.Brush color, bool isDefineName, bool isStructureReference)
        {
            _baseRow = baseRow;
            _baseCol = baseCol;
            _offset = offset;
            _startSource = startSource;
            _endSource = endSource;
            _formulaString = formulaString;
            _range = rangeReference;
            _color = color;
            IsDefinedName = isDefineName;
            IsStructureReference = isStructureReference;
        }

        /// <summary>
        /// _offset keeps its initializer of -1 and _color stays null, so FormulaSelectionFrame adds
        /// no strips, corners or background for such an item.
        /// </summary>
        internal FormulaSelectionItem(BelnoRex spread, IReferenceSource source, string formulaString, int baseRow, int baseColumn, bool useR1C1)
        {
            _baseRow = baseRow;
            _baseCol = baseColumn;
            _startSource = source;
            _endSource = null;
            _formulaString = formulaString;
        }
        public string FormulaString => _formulaString;

        public int Offset => _offset;

        public bool IgnoreMouseEvent { get; set; }

        public bool IsFlickering
        {
            get => _isFlickering;
            set
            {
                if (_isFlickering != value)
                    _isFlickering = value;
            }
        }

        public bool IsMouseOvering
        {
            get
            {
                return _isMouseOvering;
            }
            set
            {
                if (_isMouseOvering != value)
                    _isMouseOvering = value;
            }
        }

        /// <summary>
        /// Converts Range to absolute form and reorders that value before returning it; _range
        /// itself is not changed.
        /// </summary>
        public GrapeCity.CalcEngine.RangeReference AbsoluteRange
        {
            get
            {
                var absolPos = Range.ToAbsolute();
                absolPos.ReorderAbsolute();
                return absolPos;
            }
        }

        public GrapeCity.CalcEngine.RangeReference Range
        {
            get
            {
                return _range.ToContextWithoutReorder(_baseRow, _baseCol);
            }
            // Equal values are ignored. Otherwise the value is stored after conversion with the
            // negated base row and column, the counterpart of the getter's conversion with the
            // positive base.
            set
            {
                if (!Range.Equals(value))
                    _range = value.ToContextWithoutReorder(-_baseRow, -_baseCol);
            }
        }

        public System.Windows.Media.Brush Color
        {
            get => _color;
            set
            {
                if (_color != value)
                    _color = value;
            }
        }

        public IReferenceSource StartSource => _startSource;

        public IReferenceSource EndSource => _endSource;

        public int BaseRow => _baseRow;

        public int BaseCol => _baseCol;
        /// <summary>
        /// Returns false for a null worksheet. With two sources the item spans a 3D range: the
        /// sheet indices are put in ascending order, and the worksheet belongs when its index lies
        /// between them inclusive, e.g. sources at 3 and 1 accept index 2 and reject 4. With one
        /// source, that source must be the same worksheet object. With no source, an empty range
        /// always belongs, and a non-empty one belongs unless a spread exists whose working
        /// worksheet is set and is not the active sheet.
        /// </summary>
        internal bool BelongTo(Worksheet worksheet)
        {
            if (worksheet == null)
                return false;
            if (_startSource != null)
            {
                if (_endSource != null)
                {

                    int n1 = _startSource.Get3DReferenceIndex(), n2 = _endSource.Get3DReferenceIndex();
                    if (n1 > n2)
                    {
                        var temp = n1;
                        n1 = n2;
                        n2 = temp;
                    }
                    int idx = (worksheet as IReferenceSource).Get3DReferenceIndex();
                    if (idx < n1 || idx > n2)
                        return false;
                }
                else if (_startSource != worksheet)
                    return false;
            }
            else if (!_range.IsEmpty())
            {

                var spread = ((Workbook)worksheet.Workbook).Spread;
                if(spread != null)
                     return spread.WorkingWorksheet == null || spread.ActiveSheet == spread.WorkingWorksheet;
            }
            return true;       
        }

        /// <summary>
        /// True when the reference has no non-negative offset in the formula, is a defined name or
        /// a structured reference, or has no formula text.
        /// </summary>
        public bool IsFixedRangeReference
        {
            get
            {
                return _offset < 0 || IsDefinedName || IsStructureReference || string.IsNullOrEmpty(_formulaString);
            }
        }

        public bool IsDefinedName { get; set; }

        public bool IsStructureReference { get; set; }
    }
}
