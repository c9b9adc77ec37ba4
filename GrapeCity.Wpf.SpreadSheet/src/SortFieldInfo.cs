using System.ComponentModel;
using GrapeCity.Spreadsheet;

namespace GrapeCity.Wpf.SpreadSheet
{
    /// <summary>
    /// Contains sort information.
    /// </summary>
    public sealed class SortFieldInfo
    {
        /// <summary>
        /// Looked up by index on every access, so _index must stay in step with the worksheet
        /// order. The collection renumbers items on insert and remove.
        /// </summary>
        internal ISortField _sortField => _worksheet?.Sort.SortFields[_index];
        SortDataOption _dataOption;
        int _key;
        SortOrder _order;
        int _priority;
        SortOn _sortOn;
        object _sortOnValue;
        internal int _index;
        internal IWorksheet _worksheet;
        public SortFieldInfo() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="SortFieldInfo"/> class.
        /// </summary>
        /// <param name="worksheet">Worksheet containing the sort.</param>
        /// <param name="index">The index.</param>
        public SortFieldInfo(IWorksheet worksheet, int index)
        {
            _index = index;
            _worksheet = worksheet;
        }

        bool IsAttached => _sortField != null;

        /// <summary>
        /// ColorInfo and CFIconInfo values are converted with ConvertTo. Any other value, including
        /// null, is returned unchanged.
        /// </summary>
        internal static object GetSortOnValue(SortFieldInfo sortField)
        {
            switch (sortField.SortOnValue)
            {
                case ColorInfo color:
                    return color.ConvertTo();
                case CFIconInfo cf:
                    return cf.ConvertTo();

            }
            return sortField.SortOnValue;
        }

        /// <summary>
        /// Gets or sets the SortOnValue. Cannot be bound.
        /// </summary>
        [Browsable(false)]
        public object SortOnValue
        {
            // When attached, the getter also stores the worksheet value locally, so the last value
            // read remains after unlinking.
            get
            {
                if (IsAttached)
                    _sortOnValue = _sortField.SortOnValue;
                return _sortOnValue;
            }
            set
            {
                if (IsAttached)
                    _sortField.SortOnValue = value;
                _sortOnValue = value;
            }
        }

        /// <summary>
        /// Gets or sets the SortOn of the field.
        /// </summary>
        public SortOn SortOn
        {
            // Same caching as SortOnValue: an attached read refreshes the local field.
            get
            {
                if (IsAttached)
                    _sortOn = _sortField.SortOn;
                return _sortOn;
            }
            set
            {
                if (IsAttached)
                    _sortField.SortOn = value;
                _sortOn = value;
            }
        }

        /// <summary>
        /// Gets or sets the sort order for a field ( or value depending on sort method ).
        /// </summary>
        public SortOrder Order
        {
            get
            {
                if (IsAttached)
                    return _sortField.Order;
                return _order;
            }
            set
            {
                if (IsAttached)
                    _sortField.Order = value;
                _order = value;
            }
        }

        /// <summary>
        /// Gets or sets the Key of the field being sorted. Is the offset of the column being sorted from the leftmost column if SortOrientation is LeftToRight otherwise it is the offset of the row being sorted from the top of the sort range.
        /// </summary>
        public int Key
        {
            get
            {
                if (IsAttached)
                    return _worksheet.Sort.Orientation == SortOrientation.TopToBottom ? _sortField.Key.Column - _worksheet.Sort.Range.Column : _sortField.Key.Row - _worksheet.Sort.Range.Row;
                return _key;
            }
            set
            {
                // Negative keys are rejected in both states. When attached, the key must be below
                // the column count for TopToBottom and below the row count otherwise. A 5-column
                // TopToBottom range accepts 0 to 4. The local field changes only after the checks
                // pass.
                if (value < 0)
                    throw new System.ArgumentException();

                if (IsAttached)
                {
                    if (value >= (_worksheet.Sort.Orientation == SortOrientation.TopToBottom ? _worksheet.Sort.Rng.ColumnCount : _worksheet.Sort.Rng.RowCount))
                        throw new System.ArgumentOutOfRangeException();

                    _sortField.ModifyKey(value);
                }

                _key = value;
            }
        }

        /// <summary>
        /// Gets or sets the Option that indicates how to sort Microsoft Excel sorts text that contains numbers ( e.g. text1, text11, text2  ).
        /// </summary>
        public SortDataOption DataOption
        {
            get
            {
                if (IsAttached)
                    return _sortField.DataOption;
                return _dataOption;
            }
            set
            {
                if (IsAttached)
                    _sortField.DataOption = value;
                _dataOption = value;
            }
        }
    }
}
