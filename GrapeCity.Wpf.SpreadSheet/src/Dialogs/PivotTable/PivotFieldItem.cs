/*
 * Holds one pivot field's settings as an editable row in a pivot table dialog. The settings come
 * from an IPivotField or from explicit arguments. Check and filter changes raise PropertyChanged
 * so bound WPF controls refresh, and check changes also raise CheckedChanged. Orientation can be
 * edited, while OriginOrientation and OriginPosition keep the values captured at construction.
 * GetPivotDataField turns the item back into a PivotDataField, Clone copies the captured settings,
 * and CompareTo orders items by caption.
 */
using System;
using System.Windows;
using System.ComponentModel;
using GrapeCity.Spreadsheet.PivotTables;
using GrapeCity.CalcEngine;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs.PivotTable
{
    class PivotFieldItem : ICloneable<PivotFieldItem>, INotifyPropertyChanged, IComparable<PivotFieldItem>
    {
        private bool _isChecked;
        private bool _isFiltered;
        private string _caption;
        internal int FieldIndex;
        internal ConsolidationFunction Function;
        internal PivotFieldOrientation Orientation;
        internal PivotFieldOrientation OriginOrientation;
        internal bool IsCalculated;
        private Visibility _visibility;
        internal string NumberFormat;
        internal PivotFieldCalculation Calculation;
        internal int BaseItem;
        internal int BaseField;
        /// <summary>
        /// Position the source field had when it was checked, or -1 otherwise; GetPivotDataField
        /// passes it on as Position.
        /// </summary>
        internal int OriginPosition;
        public Visibility Visible
        {
            get
            {
                return _visibility;
            }
            set
            {
                _visibility = value;
            }
        }
        public string Caption
        {
            get
            {
                return _caption;
            }
            set
            {
                _caption = value;
            }
        }

        /// <summary>
        /// Used by Clone, which then sets the fields directly.
        /// </summary>
        private PivotFieldItem()
        {
        }

        public PivotFieldItem(IPivotField pvField)
        {
            _isFiltered = false;
            // A field counts as checked when it sits in any area, meaning its orientation is
            // anything but Hidden.
            _isChecked = pvField.Orientation != PivotFieldOrientation.Hidden;
            FieldIndex = pvField.Index;
            // Falls back to Name when Caption is null or empty, so the dialog always has a label
            // to show.
            Caption = string.IsNullOrEmpty(pvField.Caption) ? pvField.Name : pvField.Caption;
            Function = pvField.Function;
            // OriginOrientation keeps the starting orientation, while Orientation may be changed
            // later.
            OriginOrientation = Orientation = pvField.Orientation;
            IsCalculated = pvField.IsCalculated;
            NumberFormat = pvField.NumberFormat;
            Calculation = pvField.Calculation;

            // Base field and base item are read only for data fields; other orientations, or a
            // null base, leave them at 0.
            if (this.Orientation == PivotFieldOrientation.Data)
            {
                BaseField = pvField.BaseField != null ? pvField.BaseField.Index : 0;
                BaseItem = pvField.BaseItem != null ? pvField.BaseItem.Index : 0;
            }

            // Unchecked fields store -1; for example, a Hidden field at position 3 stores -1.
            OriginPosition = _isChecked ? pvField.Position : -1;
        }

        /// <summary>
        /// Builds an item without a source field. Function, NumberFormat, Calculation and the base
        /// values keep their defaults, and the item starts unchecked.
        /// </summary>
        public PivotFieldItem(int fieldIndex, PivotFieldOrientation orientation, string caption)
        {
            Caption = caption;
            FieldIndex = fieldIndex;
            OriginOrientation = Orientation = orientation;
            IsCalculated = false;
            OriginPosition = -1;
        }

        public event EventHandler CheckedChanged;
        protected void OnCheckedChanged(EventArgs e)
        {
            CheckedChanged?.Invoke(this, e);
        }
        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                // Assigning the current value does nothing. Otherwise CheckedChanged fires before
                // PropertyChanged.
                if (value != _isChecked)
                {
                    _isChecked = value;
                    OnCheckedChanged(EventArgs.Empty);
                    OnPropertyChanged(new PropertyChangedEventArgs("IsChecked"));
                }
            }
        }
        public bool IsFiltered
        {
            get
            {
                return _isFiltered;
            }
            set
            {
                if (value != _isFiltered)
                {
                    _isFiltered = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("IsFiltered"));
                }
            }
        }

        public bool IsValue
        {
            // A FieldIndex of -2 marks this item as the Values entry rather than a real source
            // field.
            get { return FieldIndex == -2; }
        }

        /// <summary>
        /// Maps the item to a new PivotDataField, using Caption as its name. Orientation,
        /// IsCalculated and NumberFormat are not carried over.
        /// </summary>
        internal PivotDataField GetPivotDataField()
        {
            var dataField = new PivotDataField(FieldIndex);
            dataField.Function = Function;
            dataField.Name = Caption;
            dataField.Calculation = Calculation;
            dataField.BaseField = BaseField;
            dataField.BaseItem = BaseItem;
            dataField.Position = OriginPosition;
            return dataField;
        }

        #region ICloneable<PivotFieldItem> 成员

        public PivotFieldItem Clone()
        {
            // The copy's backing fields are assigned directly, so no change events fire. The new
            // item starts with no event subscribers.
            PivotFieldItem item = new PivotFieldItem();
            item.Caption = Caption;
            item.FieldIndex = FieldIndex;
            item.Function = Function;
            item.IsCalculated = IsCalculated;
            item._isChecked = _isChecked;
            item._isFiltered = _isFiltered;
            item.Orientation = Orientation;
            item.OriginOrientation = OriginOrientation;
            item.NumberFormat = NumberFormat;
            item.Calculation = Calculation;
            item.BaseItem = BaseItem;
            item.BaseField = BaseField;
            item.OriginPosition = OriginPosition;
            return item;
        }

        #endregion

        #region INotifyPropertyChanged 成员

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }

        #endregion

        #region IComparable<PivotFieldItem> 成员

        public int CompareTo(PivotFieldItem other)
        {
            // A null other makes this item compare greater, so null entries sort first.
            if (other == null)
                return 1;
            // Ordering is by the string comparison of captions only, so two fields with the same
            // caption compare equal.
            return this.Caption.CompareTo(other.Caption);
        }

        #endregion
    }
}
