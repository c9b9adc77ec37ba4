/*
 * Exposes a worksheet's view settings as a plain object usable from XAML: zeros, headings,
 * gridlines, outline, tab selection, freeze panes, zoom and split positions. Each property reads
 * from the worksheet's View when a worksheet is reachable through the sheet, and from a private
 * field otherwise. Setters write to the worksheet when present and also update the field, so
 * values set before a worksheet exists are kept locally. The test is only whether a Worksheet is
 * reachable, not whether the sheet reports itself attached.
 */
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.Xaml;

namespace GrapeCity.Wpf.SpreadSheet
{
    public sealed class SheetView
    {
        /// <summary>
        /// Set only through the internal constructor. A null sheet, or a sheet without a worksheet,
        /// keeps every property on its local field.
        /// </summary>
        internal SheetInfo _sheet;
        bool _displayZeros;
        bool _displayHeadings;
        bool _defaultGridlineColor;
        bool _displayGridlines;
        bool _displayOutline;
        bool _tabSelected;
        int _gridlineColorIndex;
        bool _freezePanes;
        int _zoomScale;
        bool _split;
        int _splitRow;
        int _splitColumn;
        double _splitHorizontal;
        double _splitVertical;

        /// <summary>
        /// Defaults used before any worksheet is reachable: the display flags and default gridline
        /// color are on, the gridline color index is 64 and the zoom is 100. Tab selection, freeze
        /// panes and the split values start as false or zero.
        /// </summary>
        public SheetView()
        {
            this._defaultGridlineColor = true;
            this._displayGridlines = true;
            this._displayHeadings = true;
            this._displayOutline = true;
            this._displayZeros = true;
            this._gridlineColorIndex = 64;
            this._zoomScale = 100;
        }

        /// <summary>
        /// This constructor does not apply the defaults of the parameterless one. While the sheet
        /// has no worksheet, the display flags read false, the gridline color index reads 0 and the
        /// zoom reads 0.
        /// </summary>
        internal SheetView(SheetInfo sheet)
        {
            this._sheet = sheet;
        }

        /// <summary>
        /// Null when no sheet is set or the sheet has no worksheet. It is re-evaluated on each
        /// access, so the properties follow the sheet's current worksheet.
        /// </summary>
        Worksheet _worksheet => _sheet?.Worksheet;

        public bool DisplayZeros
        {
            get
            {
                if (_worksheet != null)
                    return this._worksheet.View.DisplayZeros;
                return this._displayZeros;
            }

            // The field is written after the worksheet so that it also holds the last value for
            // reads made while no worksheet is reachable.
            set
            {
                if (this._worksheet != null)
                    this._worksheet.View.DisplayZeros = value;
                this._displayZeros = value;
            }
        }

        public bool DisplayHeadings
        {
            get
            {
                if (this._worksheet != null)
                    return this._worksheet.View.DisplayHeadings;
                return this._displayHeadings;
            }

            set
            {
                if (this._worksheet != null)
                    this._worksheet.View.DisplayHeadings = value;
                this._displayHeadings = value;
            }
        }

        public bool DefaultGridlineColor
        {
            get
            {
                if (this._worksheet != null)
                    return this._worksheet.View.DefaultGridlineColor;
                return this._defaultGridlineColor;
            }

            set
            {
                if (this._worksheet != null)
                    this._worksheet.View.DefaultGridlineColor = value;
                this._defaultGridlineColor = value;
            }
        }

        public bool DisplayGridlines
        {
            get
            {
                if (this._worksheet != null)
                    return this._worksheet.View.DisplayGridlines;
                return this._displayGridlines;
            }

            set
            {
                if (this._worksheet != null)
                    this._worksheet.View.DisplayGridlines = value;
                this._displayGridlines = value;
            }
        }

        public bool DisplayOutline
        {
            get
            {
                if (this._worksheet != null)
                    return this._worksheet.View.DisplayOutline;
                return this._displayOutline;
            }

            set
            {
                if (this._worksheet != null)
                    this._worksheet.View.DisplayOutline = value;
                this._displayOutline = value;
            }
        }

        public bool TabSelected
        {
            get
            {
                if (this._worksheet != null)
                    return this._worksheet.View.TabSelected;
                return this._tabSelected;
            }

            set
            {
                if (this._worksheet != null)
                    this._worksheet.View.TabSelected = value;
                this._tabSelected = value;
            }
        }

        /// <summary>
        /// The index is passed to the worksheet view as given; there is no range check here.
        /// </summary>
        public int GridlineColorIndex
        {
            get
            {
                if (this._worksheet != null)
                    return this._worksheet.View.GridlineColorIndex;
                return this._gridlineColorIndex;
            }

            set
            {
                if (this._worksheet != null)
                    this._worksheet.View.GridlineColorIndex = value;
                this._gridlineColorIndex = value;
            }
        }

        public bool FreezePanes
        {
            get
            {
                if (this._worksheet != null)
                    return this._worksheet.View.FreezePanes;
                return this._freezePanes;
            }

            set
            {
                if (this._worksheet != null)
                    this._worksheet.View.FreezePanes = value;
                this._freezePanes = value;
            }
        }

        public int ZoomScale
        {
            get
            {
                if (this._worksheet != null)
                    return this._worksheet.View.ZoomScale;
                return this._zoomScale;
            }

            // Values outside 10 to 400 are ignored without an exception. Setting 5 or 500 leaves
            // both the worksheet and the field unchanged, while 250 is applied to both.
            set
            {
                if (10 <= value && value <= 400)
                {
                    if (this._worksheet != null)
                        this._worksheet.View.ZoomScale = value;
                    this._zoomScale = value;
                }
            }
        }

        /// <summary>
        /// Split, SplitRow, SplitColumn, SplitHorizontal and SplitVertical are stored separately.
        /// This class sets each one on its own and does not keep them consistent with one another.
        /// </summary>
        public bool Split
        {
            get
            {
                if (this._worksheet != null)
                    return this._worksheet.View.Split;
                return this._split;
            }

            set
            {
                if (this._worksheet != null)
                    this._worksheet.View.Split = value;
                this._split = value;
            }
        }

        public int SplitRow
        {
            get
            {
                if (this._worksheet != null)
                    return this._worksheet.View.SplitRow;
                return this._splitRow;
            }

            set
            {
                if (this._worksheet != null)
                    this._worksheet.View.SplitRow = value;
                this._splitRow = value;
            }
        }

        public int SplitColumn
        {
            get
            {
                if (this._worksheet != null)
                    return this._worksheet.View.SplitColumn;
                return this._splitColumn;
            }

            set
            {
                if (this._worksheet != null)
                    this._worksheet.View.SplitColumn = value;
                this._splitColumn = value;
            }
        }

        /// <summary>
        /// Stored as a double and passed through unchanged, in whatever unit the worksheet view
        /// uses.
        /// </summary>
        public double SplitHorizontal
        {
            get
            {
                if (this._worksheet != null)
                    return this._worksheet.View.SplitHorizontal;
                return this._splitHorizontal;
            }

            set
            {
                if (this._worksheet != null)
                    this._worksheet.View.SplitHorizontal = value;
                this._splitHorizontal = value;
            }
        }

        public double SplitVertical
        {
            get
            {
                if (this._worksheet != null)
                    return this._worksheet.View.SplitVertical;
                return this._splitVertical;
            }

            set
            {
                if (this._worksheet != null)
                    this._worksheet.View.SplitVertical = value;
                this._splitVertical = value;
            }
        }
    }
}
