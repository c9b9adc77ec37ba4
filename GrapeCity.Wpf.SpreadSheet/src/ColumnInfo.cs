/*
 * Describes one worksheet column in two ways. It can be a detached object built from XAML that
 * keeps width, visibility, style, alignment, merge, page-break and data-binding settings in
 * fields, or a live view over a worksheet column. The public constructor makes a detached instance
 * with Index -1. Attach later pushes each non-default stored setting onto the worksheet column and
 * layout manager, and maps the column to a data column name when the worksheet has a data source.
 * Once the collection sets _worksheet and _range, properties such as Width, Hidden, MergePolicy,
 * Resizable, PageBreak and Name read and write the worksheet while still updating their local
 * fields. A data column name comes from Name or, failing that, from the DataField's property, path
 * or XPath, and is kept only if NameManager accepts it.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Data;
using GrapeCity.Wpf.SpreadSheet.Xaml;

namespace GrapeCity.Wpf.SpreadSheet
{
    public sealed class ColumnInfo : RangeInfo
    {
        /// <summary>
        /// The field stays unset until one is assigned; setting it while IsAttached may also fill
        /// Name.
        /// </summary>
        DataField _dataField;
        string _name;
        /// <summary>
        /// ColumnInfoCollection sets this on insert and whenever its indexer returns a stored item,
        /// and clears it on removal.
        /// </summary>
        internal Worksheet _worksheet;

        /// <summary>
        /// -1 means no width was given; Attach applies only widths of zero or more.
        /// </summary>
        int _width;
        bool _hidden;
        MergePolicy _mergePolicy;
        PageBreak _pageBreak;
        bool _resizable;
        /// <summary>
        /// Index -1 means the column is not yet placed, and Attach does nothing until the
        /// collection assigns an index. The default vertical alignment depends on the culture:
        /// Center when the current LCID is 1041, Bottom otherwise.
        /// </summary>
        public ColumnInfo()
        {
            Index = -1;
            _width = -1;
            Locked = true;
            if (CultureInfo.CurrentCulture.LCID == 1041)
            {
                _verticalAlignment = VerticalAlignment.Center;
            }
            else
            {
                _verticalAlignment = VerticalAlignment.Bottom;
            }
            _resizable = true;
        }
        /// <summary>
        /// Wraps an existing worksheet column. The local settings keep their defaults because the
        /// getters read the worksheet while attached.
        /// </summary>
        internal ColumnInfo(Worksheet worksheet, int index)
            : base(-1, index)
        {
            _worksheet = worksheet;
            _range = worksheet.Columns[index];
            Index = index;
            _resizable = true;
        }
        /// <summary>
        /// Writes only settings that differ from their defaults, so an untouched ColumnInfo leaves
        /// the worksheet column as it is. For example, Width -1 leaves the width alone, while Width
        /// 0 sets width 0 and also hides the column.
        /// </summary>
        internal void Attach(Worksheet worksheet)
        {
            var index = Index;
            if (index < 0)
            {
                return;
            }
            var width = _width;
            if (width >= 0)
            {
                worksheet.LayoutManager.SetColumnWidth(index, width);
                // A zero width is treated as hidden, so Hidden reads true afterwards even if it
                // was never set.
                if (width == 0)
                {
                    _hidden = true;
                }
            }
            if (_hidden)
            {
                worksheet.LayoutManager.SetColumnHidden(index, true);
            }
            var column = worksheet.Columns[index];
            // An explicit built-in Style wins over StyleName when both are set.
            if (Style != BuiltInStyle.None)
            {
                column.ApplyStyle(Style);
            }
            else if(!string.IsNullOrEmpty(StyleName))
            {
                column.ApplyStyle(StyleName);
            }
            _borders?.Attach(column.Borders, (Workbook)column.Worksheet.Workbook);
            _font?.Attach(column.Font);
            _interior?.Attach(column.Interior, (Workbook)column.Worksheet.Workbook);
            if (_cellType != null)
            {
                column.CellType = _cellType;
            }
            if (_orientation != 0)
            {
                column.Orientation = _orientation;
            }
            if (_horizontalAlignment != HorizontalAlignment.General)
            {
                column.HorizontalAlignment = _horizontalAlignment;
            }
            // The value is compared with the workbook's normal style, not a fixed default. For
            // example, a stored Bottom on a workbook whose normal alignment is Bottom writes
            // nothing.
            if (_verticalAlignment != worksheet.Workbook.Styles.NormalStyle.Alignment.VAlignment)
            {
                column.VerticalAlignment = _verticalAlignment;
            }
            if (_indentLevel != 0)
            {
                column.IndentLevel = _indentLevel;
            }
            // Locked defaults to true, so only false is written to the column.
            if (Locked != true)
            {
                column.Locked = Locked;
            }
            if (!string.IsNullOrEmpty(NumberFormat))
            {
                column.NumberFormat = NumberFormat;
            }
            if (ShrinkToFit)
            {
                column.ShrinkToFit = true;
            }
            if (WrapText)
            {
                column.WrapText = true;
            }
            if (_mergePolicy != MergePolicy.None)
            {
                column.MergePolicy = _mergePolicy;
            }
            if (_pageBreak != PageBreak.None)
            {
                column.PageBreak = _pageBreak;
            }
            if (_resizable != true)
            {
                column.Resizable = _resizable;
            }
            // Name mapping happens only when a data source exists. An explicit Name wins;
            // otherwise the name derived from DataField is passed on, and it may be null if it was
            // rejected as a name.
            if (worksheet.DataManager.DataSource != null)
            {
                var name = Name;
                if (!string.IsNullOrEmpty(name))
                {
                    worksheet.DataManager.SetModelDataColumn(index, name);
                }
                else if (DataField != null)
                {
                    name = GetColumnNameFromDataField(DataField);
                    worksheet.DataManager.SetModelDataColumn(index, name);
                }
            }
        }
        /// <summary>
        /// A single column has no inner vertical edges, so the setter marks the assigned
        /// BordersInfo as not supporting them. This changes the caller's instance.
        /// </summary>
        public override BordersInfo Borders
        {
            get
            {
                var value = base.Borders;
                return value;
            }
            set
            {
                if (value != null)
                {
                    value._supportInsideVertical = false;
                }
                base.Borders = value;
            }
        }
        [DefaultValue(true)]
        public override bool Locked
        {
            get => base.Locked;
            set => base.Locked = value;
        }
        /// <summary>
        /// Like Resizable, PageBreak, Width and Hidden, this reads the worksheet column when
        /// IsAttached and the local field otherwise. The setter always updates the field as well,
        /// so the two stay in step.
        /// </summary>
        public MergePolicy MergePolicy
        {
            get
            {
                if (!IsAttached)
                {
                    return _mergePolicy;
                }
                return _worksheet.Columns[Index].MergePolicy;
            }
            set
            {
                if (IsAttached)
                {
                    _worksheet.Columns[Index].MergePolicy = value;
                }
                _mergePolicy = value;
            }
        }
        [DefaultValue(true)]
        public bool Resizable
        {
            get
            {
                if (!IsAttached)
                {
                    return _resizable;
                }
                return _worksheet.Columns[Index].Resizable;
            }
            set
            {
                if (IsAttached)
                {
                    _worksheet.Columns[Index].Resizable = value;
                }
                _resizable = value;
            }
        }

        [DefaultValue(PageBreak.None)]
        public PageBreak PageBreak
        {
            get
            {
                if (!IsAttached)
                {
                    return _pageBreak;
                }
                return _worksheet.Columns[Index].PageBreak;
            }
            set
            {
                if (IsAttached)
                {
                    _worksheet.Columns[Index].PageBreak = value;
                }
                _pageBreak = value;
            }
        }

        /// <summary>
        /// A whole column spans no single row, so both row bounds report -1.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override int Row
        {
            get
            {
                return -1;
            }
        }
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override int Row2
        {
            get
            {
                return -1;
            }
        }
        /// <summary>
        /// A column is one column wide, so the end column equals the start.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override int Column2
        {
            get
            {
                return Column;
            }
        }
        /// <summary>
        /// Position in the worksheet, assigned by ColumnInfoCollection on insert and on indexer
        /// access, and decremented for later items when one is removed.
        /// </summary>
        [Browsable(false)]
        public int Index { get; internal set; }
        public int Width
        {
            get
            {
                if (!IsAttached)
                {
                    return _width;
                }
                return _worksheet.Columns[Index].ColumnWidth;
            }
            set
            {
                if (IsAttached)
                {
                    _worksheet.Columns[Index].ColumnWidth = value;
                }
                _width = value;
            }
        }
        [DefaultValue(false)]
        public bool Hidden
        {
            get
            {
                if (!IsAttached)
                {
                    return _hidden;
                }
                // This reads through _range rather than Columns[Index], so it depends on the
                // collection keeping _range current.
                return _range.Hidden;
            }
            set
            {
                if (IsAttached)
                {
                    _range.Hidden = value;
                }
                _hidden = value;
            }
        }
        [DefaultValue(null)]
        public string Name
        {
            get
            {
                // Needs a placed index as well as attachment; while attached, the name lives in
                // the worksheet's DataManager rather than in _name.
                if (Index >= 0 && IsAttached)
                {
                    return _worksheet.DataManager.GetDataColumnName(Index);
                }
                return _name;
            }
            set
            {
                if (Index >= 0 && IsAttached)
                {
                    _worksheet.DataManager.SetModelDataColumn(Index, value);
                }
                _name = value;
            }
        }
        [DefaultValue(null)]
        [Category("DataBinding")]
        public DataField DataField
        {
            get
            {
                return _dataField;
            }
            // While detached, the name is derived later by Attach; while attached,
            // UpdateBindingColumn derives it now.
            set
            {
                _dataField = value;
                if (IsAttached)
                {
                    UpdateBindingColumn(value);
                }
            }
        }
        /// <summary>
        /// Fills Name only when it is empty, so an explicit name is never overwritten. For example,
        /// a PropertyDataField with Property "Price" and no Name sets Name to "Price" if
        /// NameManager accepts it.
        /// </summary>
        void UpdateBindingColumn(DataField dataField)
        {
            if (dataField == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(Name))
            {
                var name = GetColumnNameFromDataField(dataField);
                if (!string.IsNullOrEmpty(name))
                {
                    Name = name;
                }
            }
        }

        /// <summary>
        /// PropertyDataField gives its Property. BindingDataField gives Binding.Path.Path, or XPath
        /// when Path is null. Any other DataField, or a missing binding, gives null.
        /// </summary>
        internal string GetColumnNameFromDataField(DataField value)
        {
            string propertyName = null;
            var propertyDataField = value as PropertyDataField;
            if (propertyDataField != null)
            {
                propertyName = propertyDataField.Property;
            }
            else
            {
                var bindingDataField = value as BindingDataField;
                if (bindingDataField != null && bindingDataField.Binding != null)
                {
                    if (bindingDataField.Binding.Path != null)
                    {
                        propertyName = bindingDataField.Binding.Path.Path;
                    }
                    else if (bindingDataField.Binding.XPath != null)
                    {
                        propertyName = bindingDataField.Binding.XPath;
                    }
                }
            }
            if (!string.IsNullOrEmpty(propertyName))
            {
                // A candidate that NameManager rejects becomes null, so callers get either an
                // accepted name, null or an empty string.
                bool isValide = NameManager.IsValideName(propertyName);
                if (!isValide)
                {
                    propertyName = null;
                }
            }
            return propertyName;
        }
    }
}
