/*
 * Holds what a cell-format dialog edits as two parallel StyleFormat values. _styleFormat is the
 * full format passed in, and every getter reads it; _cellStyleFormat starts empty and gathers only
 * the attributes that get changed. Each setter makes the same change in both: it reads a
 * sub-format such as Alignment, Font, Border or Protection, changes one attribute, and assigns it
 * back. For the nullable properties, null resets the attribute instead of storing false.
 * GetStyleFormat returns one of the two formats depending on _isCF, and the constructor records a
 * merged-cell flag that IsMergedCell reports only once it has changed.
 */
using GrapeCity.Spreadsheet;
using System.Collections.Generic;
using System.ComponentModel;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    /// <summary>
    /// Built from a range and the format to edit. Callers change it through the properties and read
    /// the result through GetStyleFormat, IsMergedCell, Value and the Is...Set checks.
    /// </summary>
    internal class FormatCellStyleInfo
    {
        /// <summary>
        /// Static, so one list is shared by every instance. AddedCustomFormatItems returns this
        /// same list, so entries added through it remain visible to instances created later in the
        /// process.
        /// </summary>
        private static List<string> CustomFormatString = new List<string>();
        /// <summary>
        /// The change set. It starts as StyleFormat.Empty and gains attributes only through the
        /// setters and the Clear/FontToNormal methods, so it holds just what was edited.
        /// </summary>
        internal GrapeCity.Spreadsheet.StyleFormat _cellStyleFormat;
        /// <summary>
        /// The full format shown by the getters and queried by the Is...Set methods. Setters update
        /// it alongside the change set so reads reflect edits at once.
        /// </summary>
        internal GrapeCity.Spreadsheet.StyleFormat _styleFormat;
        /// <summary>
        /// Chooses which of the two formats GetStyleFormat returns.
        /// </summary>
        internal bool _isCF;

        private BelnoRex _spreadSheet;
        private IRange _workingRange;
        internal GradientFillEffect _gradientFillEffect;
        /// <summary>
        /// Merge state as found by the constructor, never changed afterwards. True means the range
        /// is exactly one merged region, false means the range is not merged, and null means mixed
        /// or no range.
        /// </summary>
        private bool? _mergedCellInitValue;
        /// <summary>
        /// Current merge state, starting equal to _mergedCellInitValue and changed only through
        /// IsMergedCellInternal.
        /// </summary>
        private bool? _mergedCell;

        /// <summary>
        /// Optional value that takes precedence over the range's own value in the Value property.
        /// </summary>
        private object _cellValue;

        /// <summary>
        /// workingRange may be null. In that case both merge fields keep their default of null and
        /// Value falls back to cellValue alone.
        /// </summary>
        public FormatCellStyleInfo(BelnoRex spread, IRange workingRange, StyleFormat styleFormat, bool isCF, object cellValue = null)
        {
            // Empty so the change set initially records nothing, whatever styleFormat already
            // contains.
            _cellStyleFormat = StyleFormat.Empty;
            _styleFormat = styleFormat;
            _spreadSheet = spread;
            _workingRange = workingRange;
            _cellValue = cellValue;
            _isCF = isCF;

            // Only a range reporting MergeCells goes through the merged-region lookup. An unmerged
            // range is marked false below.
            if (workingRange != null && workingRange.MergeCells) 
            {
                var sheet = (Worksheet)workingRange.Worksheet;
                Reference result;
                // Checks only single-area ranges, looking up the merged region at the range's
                // first cell (Row, Column). A multi-area selection falls to the null branch
                // without a lookup.
                if (workingRange.Areas.Count == 1 &&  sheet.LayoutManager.FindMergedCell(workingRange.Row, workingRange.Column, out result))
                {
                    // All four bounds must match. For example, range A1:B2 with merged region
                    // A1:B2 gives true, but a selection A1:C3 that contains merged A1:B2 differs
                    // on Row2 and Column2 and gives null.
                    if (workingRange.Row != result.Row || workingRange.Row2 != result.Row2 || workingRange.Column != result.Column || workingRange.Column2 != result.Column2)
                        _mergedCellInitValue = _mergedCell = null;
                    else
                        _mergedCellInitValue = _mergedCell = true;
                }
                else
                {
                    // Either several areas or no merged region found at the first cell, so the
                    // state is indeterminate.
                    _mergedCellInitValue = _mergedCell = null;
                }
            }
            else
            {
                // A range that is not merged is definitely false; a null range leaves both fields
                // null.
                if (workingRange != null)
                    _mergedCellInitValue = _mergedCell = false;
            }
        }



        /// <summary>
        /// DefaultValue only attaches metadata for designers and serializers; it does not
        /// initialize the property. Setting null resets WrapText rather than storing false, so in
        /// the change set the attribute disappears. For example, true then null leaves no WrapText
        /// change recorded.
        /// </summary>
        [DefaultValue(false)]
        public bool? WordWrap
        {
            get
            {
                return _styleFormat.Alignment.WrapText;
            }
            set
            {
                if(value.HasValue)
                {
                    Alignment alignment = _styleFormat.Alignment;
                    alignment.WrapText = value.Value;
                    _styleFormat.Alignment = alignment;

                    Alignment cellAlignment = _cellStyleFormat.Alignment;
                    cellAlignment.WrapText = value.Value;
                    _cellStyleFormat.Alignment = cellAlignment;
                }
                else
                {
                    Alignment alignment = _styleFormat.Alignment;
                    alignment.Reset(AlignmentAttributes.WrapText);
                    _styleFormat.Alignment = alignment;

                    Alignment cellAlignment = _cellStyleFormat.Alignment;
                    cellAlignment.Reset(AlignmentAttributes.WrapText);
                    _cellStyleFormat.Alignment = cellAlignment;
                }
            }
        }

        /// <summary>
        /// Same read-change-assign and reset-on-null pattern as WordWrap, applied to ShrinkToFit.
        /// </summary>
        [DefaultValue(false)]
        public bool? ShrikToFit
        {
            get
            {
                return _styleFormat.Alignment.ShrinkToFit;
            }
            set
            {
                if (value.HasValue)
                {
                    Alignment alignment = _styleFormat.Alignment;
                    alignment.ShrinkToFit = value.Value;
                    _styleFormat.Alignment = alignment;

                    Alignment cellAlignment = _cellStyleFormat.Alignment;
                    cellAlignment.ShrinkToFit = value.Value;
                    _cellStyleFormat.Alignment = cellAlignment;
                }
                else
                {
                    Alignment alignment = _styleFormat.Alignment;
                    alignment.Reset(AlignmentAttributes.ShrinkToFit);
                    _styleFormat.Alignment = alignment;

                    Alignment cellAlignment = _cellStyleFormat.Alignment;
                    cellAlignment.Reset(AlignmentAttributes.ShrinkToFit);
                    _cellStyleFormat.Alignment = cellAlignment;
                }
            }
        }

        /// <summary>
        /// Null resets Locked in both formats, which makes IsLockedSet return false afterwards.
        /// </summary>
        [DefaultValue(true)]
        public bool? Locked
        {
            get
            {
                return _styleFormat.Protection.Locked;
            }
            set
            {
                if (value.HasValue)
                {
                    CellProtection protect = _styleFormat.Protection;
                    protect.Locked = value.Value;
                    _styleFormat.Protection = protect;

                    CellProtection cellProtect = _cellStyleFormat.Protection;
                    cellProtect.Locked = value.Value;
                    _cellStyleFormat.Protection = cellProtect;
                }
                else
                {
                    CellProtection protect = _styleFormat.Protection;
                    protect.Reset(CellProtectionAttributes.Locked);
                    _styleFormat.Protection = protect;

                    CellProtection cellProtect = _cellStyleFormat.Protection;
                    cellProtect.Reset(CellProtectionAttributes.Locked);
                    _cellStyleFormat.Protection = cellProtect;
                }
            }
        }

        /// <summary>
        /// Replaces the whole Fill in both formats instead of one attribute of it. IsBackgroundSet
        /// tests the full format's Fill for emptiness.
        /// </summary>
        [DefaultValue(null)]
        public Fill Background
        {
            get
            {
                return _styleFormat.Fill;
            }
            set
            {
                _styleFormat.Fill = value;
                _cellStyleFormat.Fill = value;
            }
        }

        /// <summary>
        /// Changes only the font colour and keeps the other font attributes of each format.
        /// IsForegroundSet tests this colour for emptiness.
        /// </summary>
        [DefaultValue(null)]
        public Color Foreground
        {
            get
            {
                return _styleFormat.Font.Color;
            }
            set
            {
                Font font = _styleFormat.Font;
                font.Color = value;
                _styleFormat.Font = font;

                Font cellFont = _cellStyleFormat.Font;
                cellFont.Color = value;
                _cellStyleFormat.Font = cellFont;
            }
        }

        /// <summary>
        /// Each edge property changes only its own line of the border and leaves the other edges
        /// and diagonal flags alone.
        /// </summary>
        [DefaultValue(null)]
        public BorderLine BorderTop
        {
            get
            {
                return _styleFormat.Border.Top;
            }
            set
            {
                Border border = _styleFormat.Border;
                border.Top = value;
                _styleFormat.Border = border;

                Border cellBorder = _cellStyleFormat.Border;
                cellBorder.Top = value;
                _cellStyleFormat.Border = cellBorder;
            }
        }

        [DefaultValue(null)]
        public BorderLine BorderBottom
        {
            get
            {
                return _styleFormat.Border.Bottom;
            }
            set
            {
                Border border = _styleFormat.Border;
                border.Bottom = value;
                _styleFormat.Border = border;

                Border cellBorder = _cellStyleFormat.Border;
                cellBorder.Bottom = value;
                _cellStyleFormat.Border = cellBorder;
            }
        }

        [DefaultValue(null)]
        public BorderLine BorderDiagonal
        {
            get
            {
                return _styleFormat.Border.Diagonal;
            }
            // The full format's DiagonalUp and DiagonalDown flags are copied into the change set
            // too. That way the recorded diagonal line carries the same direction flags as the
            // full format, not just the line.
            set
            {
                Border border = _styleFormat.Border;
                border.Diagonal = value;
                _styleFormat.Border = border;

                Border cellBorder = _cellStyleFormat.Border;
                cellBorder.Diagonal = value;
                cellBorder.DiagonalUp = border.DiagonalUp;
                cellBorder.DiagonalDown = border.DiagonalDown;
                _cellStyleFormat.Border = cellBorder;
            }
        }

        [DefaultValue(false)]
        public bool BorderDiagonalUp
        {
            get
            {
                return _styleFormat.Border.DiagonalUp;
            }
            // Besides setting DiagonalUp, it copies the full format's DiagonalDown into the change
            // set, so both direction flags are always recorded together.
            set
            {
                Border border = _styleFormat.Border;
                border.DiagonalUp = value;
                _styleFormat.Border = border;

                Border cellBorder = _cellStyleFormat.Border;
                cellBorder.DiagonalUp = value;
                cellBorder.DiagonalDown = border.DiagonalDown;
                _cellStyleFormat.Border = cellBorder;
            }
        }

        [DefaultValue(false)]
        public bool BorderDiagonalDown
        {
            get
            {
                return _styleFormat.Border.DiagonalDown;
            }
            // Mirror of BorderDiagonalUp: sets DiagonalDown and copies the full format's
            // DiagonalUp into the change set.
            set
            {
                Border border = _styleFormat.Border;
                border.DiagonalDown = value;
                _styleFormat.Border = border;

                Border cellBorder = _cellStyleFormat.Border;
                cellBorder.DiagonalDown = value;
                cellBorder.DiagonalUp = border.DiagonalUp;
                _cellStyleFormat.Border = cellBorder;
            }
        }

        [DefaultValue(null)]
        public BorderLine BorderLeft
        {
            get
            {
                return _styleFormat.Border.Left;
            }
            set
            {
                Border border = _styleFormat.Border;
                border.Left = value;
                _styleFormat.Border = border;

                Border cellBorder = _cellStyleFormat.Border;
                cellBorder.Left = value;
                _cellStyleFormat.Border = cellBorder;
            }
        }

        [DefaultValue(null)]
        public BorderLine BorderRight
        {
            get
            {
                return _styleFormat.Border.Right;
            }
            set
            {
                Border border = _styleFormat.Border;
                border.Right = value;
                _styleFormat.Border = border;

                Border cellBorder = _cellStyleFormat.Border;
                cellBorder.Right = value;
                _cellStyleFormat.Border = cellBorder;
            }
        }



        /// <summary>
        /// Sets only the font name. ThemeFont, size and style attributes stay as they were in each
        /// format.
        /// </summary>
        [DefaultValue(null)]
        public string FontName
        {
            get
            {
                return _styleFormat.Font.Name;
            }
            set
            {
                Font newFont = _styleFormat.Font;
                newFont.Name = value;
                _styleFormat.Font = newFont;

                Font cellFont = _cellStyleFormat.Font;
                cellFont.Name = value;
                _cellStyleFormat.Font = cellFont;
            }
        }

        /// <summary>
        /// Sets the font's ThemeFont in both formats, independently of FontName.
        /// </summary>
        [DefaultValue(ThemeFont.Minor)]
        public ThemeFont ThemeFont
        {
            get
            {
                return _styleFormat.Font.ThemeFont;
            }
            set
            {
                Font font = _styleFormat.Font;
                font.ThemeFont = value;
                _styleFormat.Font = font;

                Font cellFont = _cellStyleFormat.Font;
                cellFont.ThemeFont = value;
                _cellStyleFormat.Font = cellFont;
            }
        }

        /// <summary>
        /// The value is passed through to Font.Size as given. No range check is made here.
        /// </summary>
        [DefaultValue(-1)]
        public double FontSize
        {
            get
            {
                return _styleFormat.Font.Size;
            }
            set
            {
                Font font = _styleFormat.Font;
                font.Size = value;
                _styleFormat.Font = font;

                Font cellFont = _cellStyleFormat.Font;
                cellFont.Size = value;
                _cellStyleFormat.Font = cellFont;
            }
        }

        [DefaultValue(false)]
        public bool Bold
        {
            get
            {
                return _styleFormat.Font.Bold;
            }
            set
            {
                Font font = _styleFormat.Font;
                Font cellFont = _cellStyleFormat.Font;
                // The chained assignment stores value into font.Bold first and then the same value
                // into cellFont.Bold. Both fonts are then written back.
                cellFont.Bold = font.Bold = value;
                _styleFormat.Font = font;
                _cellStyleFormat.Font = cellFont;
            }
        }

        [DefaultValue(false)]
        public bool Itatlic
        {
            get
            {
                return _styleFormat.Font.Italic;
            }
            set
            {
                Font font = _styleFormat.Font;
                Font cellFont = _cellStyleFormat.Font;
                // Same chained assignment as Bold, for the Italic attribute.
                cellFont.Italic = font.Italic = value;
                _styleFormat.Font = font;
                _cellStyleFormat.Font = cellFont;
            }
        }

        /// <summary>
        /// Writes the horizontal alignment into both Alignment values; the vertical and indent
        /// settings are untouched.
        /// </summary>
        [DefaultValue(HorizontalAlignment.General)]
        public HorizontalAlignment HorizontalAlignment
        {
            get
            {
                return _styleFormat.Alignment.HAlignment;
            }
            set
            {
                Alignment alignment = _styleFormat.Alignment;
                alignment.HAlignment = value;
                _styleFormat.Alignment = alignment;

                Alignment cellAlignment = _cellStyleFormat.Alignment;
                cellAlignment.HAlignment = value;
                _cellStyleFormat.Alignment = cellAlignment;
            }
        }

        [DefaultValue(VerticalAlignment.Bottom)]
        public VerticalAlignment VerticalAlignment
        {
            get
            {
                return _styleFormat.Alignment.VAlignment;
            }
            set
            {
                Alignment alignment = _styleFormat.Alignment;
                alignment.VAlignment = value;
                _styleFormat.Alignment = alignment;

                Alignment cellAlignment = _cellStyleFormat.Alignment;
                cellAlignment.VAlignment = value;
                _cellStyleFormat.Alignment = cellAlignment;
            }
        }

        [DefaultValue(0)]
        public int TextIndent
        {
            get
            {
                return _styleFormat.Alignment.Indent;
            }
            set
            {
                Alignment alignment = _styleFormat.Alignment;
                alignment.Indent = value;
                _styleFormat.Alignment = alignment;

                Alignment cellAlignment = _cellStyleFormat.Alignment;
                cellAlignment.Indent = value;
                _cellStyleFormat.Alignment = cellAlignment;
            }
        }

        /// <summary>
        /// Stored as the alignment's TextRotation, passed through unchanged with no range check
        /// here.
        /// </summary>
        [DefaultValue(0)]
        public int TextAngle
        {
            get
            {
                return _styleFormat.Alignment.TextRotation;
            }
            set
            {                
                Alignment alignment = _styleFormat.Alignment;
                alignment.TextRotation = value;
                _styleFormat.Alignment = alignment;

                Alignment cellAlignment = _cellStyleFormat.Alignment;
                cellAlignment.TextRotation = value;
                _cellStyleFormat.Alignment = cellAlignment;
            }
        }

        /// <summary>
        /// Replaces the whole NumberFormat in both formats. IsFormatterSet checks whether the full
        /// format's number format yields a formatter.
        /// </summary>
        [DefaultValue(null)]
        public NumberFormat NumberFormat
        {
            get
            {
                return _styleFormat.NumberFormat;
            }
            set
            {
                _styleFormat.NumberFormat = value;
                _cellStyleFormat.NumberFormat = value;
            }
        }

        /// <summary>
        /// Maps to the border's Horizontal line, kept separate from Top and Bottom.
        /// </summary>
        [DefaultValue(null)]
        public BorderLine BorderInsideH
        {
            get
            {
                return _styleFormat.Border.Horizontal;
            }
            set
            {
                Border border = _styleFormat.Border;
                border.Horizontal = value;
                _styleFormat.Border = border;

                Border cellBorder = _cellStyleFormat.Border;
                cellBorder.Horizontal = value;
                _cellStyleFormat.Border = cellBorder;
            }
        }

        /// <summary>
        /// Maps to the border's Vertical line, kept separate from Left and Right.
        /// </summary>
        [DefaultValue(null)]
        public BorderLine BorderInsideV
        {
            get
            {
                return _styleFormat.Border.Vertical;
            }
            set
            {
                Border border = _styleFormat.Border;
                border.Vertical = value;
                _styleFormat.Border = border;

                Border cellBorder = _cellStyleFormat.Border;
                cellBorder.Vertical = value;
                _cellStyleFormat.Border = cellBorder;
            }
        }


        /// <summary>
        /// Reports the merge state only as a change. It returns null when the current state equals
        /// the starting one, and the current state otherwise.
        /// </summary>
        [DefaultValue(null)]
        public bool? IsMergedCell
        {
            get
            {
                // Example: starting true and set to false returns false, while starting true and
                // left true returns null. With a starting value of null, setting null also returns
                // null.
                if (_mergedCell == _mergedCellInitValue)
                    return null;

                return _mergedCell;
            }
        }



        /// <summary>
        /// Raw access to the current merge state without the change filter, used to edit it.
        /// Assigning the starting value again makes IsMergedCell return null.
        /// </summary>
        [DefaultValue(null)]
        internal bool? IsMergedCellInternal
        {
            get
            {
                return _mergedCell;
            }
            set
            {
                _mergedCell = value;
            }
        }



        /// <summary>
        /// Precedence: the cellValue passed to the constructor, then the working range's Value,
        /// then null when neither exists.
        /// </summary>
        [DefaultValue(null)]
        public object Value
        {
            get
            {
                if (this._cellValue != null)
                    return this._cellValue;
                if (this._workingRange != null)
                    return this._workingRange.Value;
                return null;
            }
        }

        /// <summary>
        /// Unlike the plain getters, this returns null when the full format has no Underline
        /// attribute set. The dialog can therefore tell "not set" from UnderlineStyle.None.
        /// </summary>
        [DefaultValue(UnderlineStyle.None)]
        public UnderlineStyle? Underline
        {
            get
            {
                Font font = _styleFormat.Font;
                if (!font.IsSet(FontAttributes.Underline))
                    return null;
                else
                    return font.Underline;
            }
            set
            {
                Font font = _styleFormat.Font;
                // A value sets the underline, and null resets the attribute. The same choice is
                // then repeated for the change set below.
                if (value.HasValue)
                    font.Underline = value.Value;
                else
                    font.Reset(FontAttributes.Underline);
                _styleFormat.Font = font;

                Font cellFont = _cellStyleFormat.Font;
                if (value.HasValue)
                    cellFont.Underline = value.Value;
                else
                    cellFont.Reset(FontAttributes.Underline);
                _cellStyleFormat.Font = cellFont;
            }
        }

        /// <summary>
        /// The getter returns null when Strikethrough is not set in the full format, so false means
        /// it was set explicitly to off.
        /// </summary>
        [DefaultValue(false)]
        public bool? Strikethrough
        {
            get
            {
                Font font = _styleFormat.Font;
                if (!font.IsSet(FontAttributes.Strikethrough))
                    return null;
                else
                    return font.Strikethrough;
            }
            set
            {
                Font font = _styleFormat.Font;
                if (value.HasValue)
                {
                    font.Strikethrough = value.Value;
                    _styleFormat.Font = font;
                }
                else
                {
                    font.Reset(FontAttributes.Strikethrough);
                    _styleFormat.Font = font;
                }

                Font cellFont = _cellStyleFormat.Font;
                if (value.HasValue)
                {
                    cellFont.Strikethrough = value.Value;
                    _cellStyleFormat.Font = cellFont;
                }
                else
                {
                    cellFont.Reset(FontAttributes.Strikethrough);
                    _cellStyleFormat.Font = cellFont;
                }
            }
        }

        /// <summary>
        /// The getter returns the font's VerticalAlign directly without an IsSet check. The setter
        /// resets the attribute in both formats when given null.
        /// </summary>
        [DefaultValue(VerticalTextAlignment.Baseline)]
        public VerticalTextAlignment? VerticalAlign
        {
            get
            {
                return _styleFormat.Font.VerticalAlign;
            }
            set
            {
                if (value.HasValue)
                {
                    Font newFont = _styleFormat.Font;
                    newFont.VerticalAlign = value.Value;
                    _styleFormat.Font = newFont;

                    Font cellFont = _cellStyleFormat.Font;
                    cellFont.VerticalAlign = value.Value;
                    _cellStyleFormat.Font = cellFont;
                }
                else
                {
                    Font newFont = _styleFormat.Font;
                    newFont.Reset(FontAttributes.VerticalAlign);
                    _styleFormat.Font = newFont;

                    Font cellFont = _cellStyleFormat.Font;
                    cellFont.Reset(FontAttributes.VerticalAlign);
                    _cellStyleFormat.Font = cellFont;
                }
            }
        }

        /// <summary>
        /// Exposes the shared static list itself, not a copy, so changes through it affect every
        /// instance.
        /// </summary>
        internal static List<string> AddedCustomFormatItems { get { return CustomFormatString; } }

        /// <summary>
        /// Requires _spreadSheet.Workbook to be a Workbook, otherwise the cast throws. It replaces
        /// the entire font of both formats with the workbook's Normal style font, so every font
        /// attribute becomes part of the change set.
        /// </summary>
        public void FontToNormal()
        {
            StyleFormat normalStyle = ((Workbook)_spreadSheet.Workbook).Styles.NormalStyle;
            _styleFormat.Font = _cellStyleFormat.Font = normalStyle.Font;
        }
        /// <summary>
        /// Empties the border in both formats, which also drops any border edits already recorded
        /// in the change set.
        /// </summary>
        public void ClearBorder()
        {
            _styleFormat.Border = _cellStyleFormat.Border = Border.Empty;
        }
        /// <summary>
        /// Empties the font in both formats, discarding earlier font edits from the change set as
        /// well.
        /// </summary>
        public void ClearFont()
        {
            _styleFormat.Font = _cellStyleFormat.Font = Font.Empty;
        }
        /// <summary>
        /// When _isCF is true it returns the full format; otherwise it returns only the accumulated
        /// changes, starting from StyleFormat.Empty.
        /// </summary>
        public GrapeCity.Spreadsheet.StyleFormat GetStyleFormat()
        {
            if (_isCF)
                return _styleFormat;
            else
                return _cellStyleFormat;
        }
        /// <summary>
        /// True only when Locked is explicitly set in the full format, whether to true or false.
        /// </summary>
        public bool IsLockedSet()
        {
            return _styleFormat.Protection.IsSet(CellProtectionAttributes.Locked);
        }
        /// <summary>
        /// True when the full format's Fill is not empty.
        /// </summary>
        public bool IsBackgroundSet()
        {
            return !_styleFormat.Fill.IsEmpty();
        }
        /// <summary>
        /// True when the full format's font colour is not empty.
        /// </summary>
        public bool IsForegroundSet()
        {
            return !_styleFormat.Font.Color.IsEmpty();
        }
        /// <summary>
        /// Resolves a formatter from the full format's number format, using the workbook and its
        /// WorkbookSet culture, and reports whether one was found.
        /// </summary>
        public bool IsFormatterSet()
        {
            return _styleFormat.NumberFormat.GetFormatter(_spreadSheet.Workbook, _spreadSheet.Workbook.WorkbookSet.Culture) != null;
        }
    }
}
