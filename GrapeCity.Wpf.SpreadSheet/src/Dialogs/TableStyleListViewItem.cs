/*
 * Represents one element of a table or pivot table style as an item in a WPF list view. Each item
 * wraps a TableStyleElement and exposes its differential formatting as a fresh StyleFormat.
 * Assigning ElementType sets the item's displayed Content to a localized label chosen by ToString.
 * The pivot-table flag is fixed by the constructor, so every later label lookup uses the same
 * table or pivot wording.
 */
using GrapeCity.Spreadsheet;
using System.ComponentModel;
using System.Windows;
using GrapeCity.Wpf.SpreadSheet.UI;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    /// <summary>
    /// Represents a ListViewItem for displaying a Table style element
    /// </summary>
    internal class TableStyleListViewItem : System.Windows.Controls.ListViewItem, INotifyPropertyChanged
    {
        /// <summary>
        /// Registered as a dependency property with default false, so bindings, styles and triggers
        /// can react to whether the element has been set.
        /// </summary>
        public static readonly DependencyProperty IsSetProperty = DependencyProperty.Register("IsSet", typeof(bool), typeof(TableStyleListViewItem), new PropertyMetadata(false));

        /// <summary>
        /// Must be assigned before Format is read, since Format dereferences it without a null
        /// check.
        /// </summary>
        private TableStyleElement _tableStyleElement;
        /// <summary>
        /// Only changes the labels for LastColumn and TotalRow; pivot-only element types get their
        /// pivot labels either way.
        /// </summary>
        private bool _isPivotTable;


        /// <summary>
        /// Reference to the associated TableStyleElement object
        /// </summary>
        public TableStyleElement TableStyleElement
        {
            get
            {
                return _tableStyleElement;
            }
            set
            {
                _tableStyleElement = value;
            }
        }

        /// <summary>
        /// Gets or sets whether the TableStyleElement has been set
        /// </summary>
        public bool IsSet
        {
            get { return (bool)GetValue(IsSetProperty); }
            set { SetValue(IsSetProperty, value); }
        }

        /// <summary>
        /// Gets the Differential formatting for the TableStyleElement
        /// </summary>
        public StyleFormat Format
        {
            get
            {
                // Builds a new StyleFormat on every read and copies only the font, fill and border
                // from the element's formatting.
                StyleFormat result = new StyleFormat();
                DifferentialFormat diff = _tableStyleElement.Formatting;

                result.Font = diff.Font;
                result.Fill = diff.Fill;
                result.Border = diff.Border;
                return result;
            }
        }

        /// <summary>
        /// Stores the flag before any ElementType assignment can happen, so the first Content
        /// update already uses the right wording.
        /// </summary>
        public TableStyleListViewItem(bool isPivotTable = false) : base()
        {
            _isPivotTable = isPivotTable;
        }

        #region INotifyPropertyChanged interface

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion


        /// <summary>
        /// Assigning this field directly skips the Content refresh that the ElementType setter
        /// performs.
        /// </summary>
        public TableStyleElementType _elementType;

        public TableStyleElementType ElementType
        {
            get { return _elementType; }
            set
            {
                _elementType = value;
                // Content is refreshed only here, so the label changes only when ElementType is
                // assigned.
                this.Content = this.ToString();
            }
        }

        string GetString(string key)
        {
            // Every label comes from the TableStyle resource manager, looked up by the given key.
            return ResourceManagers.TableStyle.GetString(key);
        }

        public override string ToString()
        {
            // Maps each element type to a resource key, and types not listed here return an empty
            // string. For example, TotalRow on an item built with isPivotTable true looks up
            // "PivotTableStyle.GrandTotalRow", and with false it looks up "TOTAL_ROW".
            switch (_elementType)
            {
                case TableStyleElementType.WholeTable:
                    return GetString("WHOLE_TABLE");
                case TableStyleElementType.FirstColumnStripe:
                    return GetString("FIRST_COLUMN_STRIPE");
                case TableStyleElementType.SecondColumnStripe:
                    return GetString("SECOND_COLUMN_STRIPE");
                case TableStyleElementType.FirstRowStripe:
                    return GetString("FIRST_ROW_STRIPE");
                case TableStyleElementType.SecondRowStripe:
                    return GetString("SECOND_ROW_STRIPE");
                case TableStyleElementType.LastColumn:
                    // In a pivot table the last column is labelled as the grand total column.
                    return _isPivotTable ? GetString("PivotTableStyle.GrandTotalColumn") : GetString("LAST_COLUMN");
                case TableStyleElementType.FirstColumn:
                    return GetString("FIRST_COLUMN");
                case TableStyleElementType.HeaderRow:
                    return GetString("HEADER_ROW");
                case TableStyleElementType.TotalRow:
                    // In a pivot table the total row is labelled as the grand total row.
                    return _isPivotTable ? GetString("PivotTableStyle.GrandTotalRow") : GetString("TOTAL_ROW");
                case TableStyleElementType.FirstHeaderCell:
                    return GetString("FIRST_HEADER_CELL");
                case TableStyleElementType.LastHeaderCell:
                    return GetString("LAST_HEADER_CELL");
                case TableStyleElementType.FirstTotalCell:
                    return GetString("FIRST_TOTAL_CELL");
                case TableStyleElementType.LastTotalCell:
                    return GetString("LAST_TOTAL_CELL");

                // From here on, each type belongs to pivot table styles, and the
                // "PivotTableStyle." keys are used whatever the pivot flag is.
                case TableStyleElementType.ReportFilterLabels:
                    return GetString("PivotTableStyle.ReportFilterLabels");
                case TableStyleElementType.ReportFilterValues:
                    return GetString("PivotTableStyle.ReportFilterValues");
                case TableStyleElementType.SubtotalCol1:
                    return GetString("PivotTableStyle.SubtotalColumn1");
                case TableStyleElementType.SubtotalCol2:
                    return GetString("PivotTableStyle.SubtotalColumn2");
                case TableStyleElementType.SubtotalCol3:
                    return GetString("PivotTableStyle.SubtotalColumn3");
                case TableStyleElementType.BlankRow:
                    return GetString("PivotTableStyle.BlankRow");
                case TableStyleElementType.SubtotalRow1:
                    return GetString("PivotTableStyle.SubtotalRow1");
                case TableStyleElementType.SubtotalRow2:
                    return GetString("PivotTableStyle.SubtotalRow2");
                case TableStyleElementType.SubtotalRow3:
                    return GetString("PivotTableStyle.SubtotalRow3");
                case TableStyleElementType.ColumnSubheading1:
                    return GetString("PivotTableStyle.ColumnSubheading1");
                case TableStyleElementType.ColumnSubheading2:
                    return GetString("PivotTableStyle.ColumnSubheading2");
                case TableStyleElementType.ColumnSubheading3:
                    return GetString("PivotTableStyle.ColumnSubheading3");
                case TableStyleElementType.RowSubheading1:
                    return GetString("PivotTableStyle.RowSubheading1");
                case TableStyleElementType.RowSubheading2:
                    return GetString("PivotTableStyle.RowSubheading2");
                case TableStyleElementType.RowSubheading3:
                    return GetString("PivotTableStyle.RowSubheading3");
                // Any other element type gets an empty label, which leaves the item's Content
                // blank.
                default:
                    return string.Empty;
            }
        }
    }
}
