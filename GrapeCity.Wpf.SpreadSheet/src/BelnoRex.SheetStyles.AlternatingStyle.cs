/*
 * Holds one entry of an alternating row or column style. While detached, values live in the
 * inherited fields; once attached, they go to a GrapeCity.Spreadsheet.IStyle. Each simple property
 * reads the style when attached and otherwise the field, and each setter updates the field in both
 * cases. Borders, Font and Interior wrappers are pointed at the live style parts on every get, or
 * cut loose while detached. Attach copies current values onto a style inside a
 * BeginUpdate/EndUpdate pair and only then records the style and sheet.
 */
using System;
using System.ComponentModel;

namespace GrapeCity.Wpf.SpreadSheet
{
    public sealed class AlternatingStyle : StyleObjectInfo
    {
        /// <summary>
        /// Being non-null is what makes IsAttached true.
        /// </summary>
        internal GrapeCity.Spreadsheet.IStyle _style;
        /// <summary>
        /// Supplies the workbook for the nested wrappers, so while attached, its Worksheet must be
        /// set for Borders, Font and Interior to be read.
        /// </summary>
        internal SheetInfo _sheet;

        internal override bool IsAttached
        {
            get { return _style != null; }
        }

        public AlternatingStyle()
        {
        }

        /// <summary>
        /// Attaches at once without copying any stored values onto the style.
        /// </summary>
        internal AlternatingStyle(GrapeCity.Spreadsheet.IStyle style, SheetInfo sheet)
        {
            _style = style;
            _sheet = sheet;
        }

        [Browsable(false)]
        internal int Index
        {
            get;
            set;
        }

        public override bool WrapText
        {
            get
            {
                return IsAttached ? _style.WrapText : _wrapText;
            }
            set
            {
                if (IsAttached)
                {
                    _style.WrapText = value;
                }
                // The field is always written, so the last value set survives if the style is
                // later detached.
                _wrapText = value;
            }
        }

        public override int Orientation
        {
            get
            {
                return IsAttached ? _style.Orientation : _orientation;
            }
            set
            {
                if (IsAttached)
                {
                    _style.Orientation = value;
                }
                _orientation = value;
            }
        }

        public override BordersInfo Borders
        {
            get
            {
                if (IsAttached)
                {
                    // An existing wrapper is reused and pointed at the live borders and workbook,
                    // so references already handed out keep working.
                    if (_borders != null)
                    {
                        _borders._borders = _style.Borders;
                        _borders._workbook = _sheet.Worksheet.Workbook;
                    }
                    else
                    {
                        _borders = new BordersInfo(_style.Borders, _sheet.Worksheet.Workbook, false);
                    }
                }
                else if (_borders != null)
                {
                    // While detached, the wrapper is cut loose from any style it was pointed at
                    // and keeps only its own values.
                    _borders._borders = null;
                    _borders._workbook = null;
                }
                return _borders;
            }
            set
            {
                if (IsAttached)
                {
                    var border = _style.Borders;
                    if (value != null)
                    {
                        value.Attach(border, _sheet.Worksheet.Workbook);
                    }
                    else
                    {
                        // Null clears the live borders by applying Border.Empty, and the field
                        // becomes null.
                        border.ApplyBorder(GrapeCity.Spreadsheet.Border.Empty);
                    }
                }
                _borders = value;
            }
        }

        public override FontInfo Font
        {
            get
            {
                if (IsAttached)
                {
                    if (_font != null)
                    {
                        _font._font = _style.Font;
                        _font._workbook = _sheet.Worksheet.Workbook;
                    }
                    else
                    {
                        _font = new FontInfo(_style.Font, _sheet.Worksheet.Workbook);
                    }
                }
                else if (_font != null)
                {
                    _font._font = null;
                    _font._workbook = null;
                }
                return _font;
            }
            set
            {
                if (IsAttached)
                {
                    if (value != null)
                    {
                        value.Attach(_style.Font);
                    }
                    else
                    {
                        // Null resets the live font to Font.Empty.
                        _style.Font.ApplyFont(GrapeCity.Spreadsheet.Font.Empty);
                    }
                }
                _font = value;
            }
        }

        public override InteriorInfo Interior
        {
            get
            {
                if (IsAttached)
                {
                    if (_interior == null)
                    {
                        _interior = new InteriorInfo(_style.Interior, _sheet.Worksheet.Workbook);
                    }
                    else
                    {
                        _interior._interior = _style.Interior;
                        _interior._workbook = _sheet.Worksheet.Workbook;
                    }
                }
                else if (_interior != null)
                {
                    _interior._interior = null;
                    _interior._workbook = null;
                }
                return _interior;
            }
            set
            {
                if (IsAttached)
                {
                    if (value != null)
                    {
                        value.Attach(_style.Interior, _sheet.Worksheet.Workbook);
                    }
                    else
                    {
                        // Null resets the live fill to Fill.Empty.
                        _style.Interior.ApplyInterior(GrapeCity.Spreadsheet.Fill.Empty);
                    }
                }

                _interior = value;
            }
        }

        public override string NumberFormat
        {
            get
            {
                return IsAttached ? _style.NumberFormat : _numberFormat;
            }
            set
            {
                if (IsAttached)
                {
                    _style.NumberFormat = value;
                }
                _numberFormat = value;
            }
        }

        public override GrapeCity.Spreadsheet.HorizontalAlignment HorizontalAlignment
        {
            get
            {
                return IsAttached ? _style.HorizontalAlignment : _horizontalAlignment;
            }
            set
            {
                if (IsAttached)
                {
                    _style.HorizontalAlignment = value;
                }
                _horizontalAlignment = value;
            }
        }

        public override GrapeCity.Spreadsheet.VerticalAlignment VerticalAlignment
        {
            get
            {
                return IsAttached ? _style.VerticalAlignment : _verticalAlignment;
            }
            set
            {
                if (IsAttached)
                {
                    _style.VerticalAlignment = value;
                }
                _verticalAlignment = value;
            }
        }

        public override int IndentLevel
        {
            get
            {
                return IsAttached ? _style.IndentLevel : _indentLevel;
            }
            set
            {
                if (IsAttached)
                {
                    _style.IndentLevel = value;
                }
                _indentLevel = value;
            }
        }

        public override bool Locked
        {
            get
            {
                return IsAttached ? _style.Locked : _locked;
            }
            set
            {
                if (IsAttached)
                {
                    _style.Locked = value;
                }
                _locked = value;
            }
        }

        public override bool ShrinkToFit
        {
            get
            {
                return IsAttached ? _style.ShrinkToFit : _shrinkToFit;
            }
            set
            {
                if (IsAttached)
                {
                    _style.ShrinkToFit = value;
                }
                _shrinkToFit = value;
            }
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override GrapeCity.Spreadsheet.ICellType CellType
        {
            // CellType, Style and StyleName are only stored; neither their setters nor Attach
            // write them to the style.
            get { return _cellType; }
            set { _cellType = value; }
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override GrapeCity.Spreadsheet.BuiltInStyle Style
        {
            get { return _builtInStyle; }
            set { _builtInStyle = value; }
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override string StyleName
        {
            get { return _styleName; }
            set { _styleName = value; }
        }

        /// <summary>
        /// Values are read through this object's getters, so a style that is already attached
        /// copies from its current style onto the new one. A detached style copies its stored
        /// fields.
        /// </summary>
        internal void Attach(GrapeCity.Spreadsheet.IStyle style, SheetInfo sheet, GrapeCity.Spreadsheet.Worksheet worksheet)
        {
            worksheet.WorkbookSet.BeginUpdate();
            style.Orientation = this.Orientation;
            style.IndentLevel = this.IndentLevel;
            style.NumberFormat = this.NumberFormat;
            style.ShrinkToFit = this.ShrinkToFit;
            style.Locked = this.Locked;
            style.HorizontalAlignment = this.HorizontalAlignment;
            style.VerticalAlignment = this.VerticalAlignment;
            style.IndentLevel = this.IndentLevel;
            style.WrapText = this.WrapText;

            // A null Borders, Font or Interior leaves that part of the target style as it is.
            if (this.Borders != null)
            {
                this.Borders.Attach(style.Borders, worksheet.Workbook);
            }

            if (this.Font != null)
            {
                this.Font.Attach(style.Font);
            }

            if (this.Interior != null)
            {
                this.Interior.Attach(style.Interior, worksheet.Workbook);
            }

            // Assigned only after copying, so the getters above never read from the target style
            // itself.
            _style = style;
            _sheet = sheet;
            worksheet.WorkbookSet.EndUpdate();
        }
    }
}
