using System.ComponentModel;
using System.Globalization;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.Xaml;

namespace GrapeCity.Wpf.SpreadSheet
{
    /// <summary>
    /// Represents the style object which contains all cell format.
    /// </summary>
    public abstract class StyleObjectInfo
    {
        internal IRange _range;
        protected BordersInfo _borders;
        protected InteriorInfo _interior;
        protected FontInfo _font;
        protected bool _wrapText;
        protected VerticalAlignment _verticalAlignment;
        protected bool _shrinkToFit;
        protected bool _locked;
        protected int _indentLevel;
        protected HorizontalAlignment _horizontalAlignment;
        protected string _styleName;
        protected BuiltInStyle _builtInStyle;
        protected int _orientation;
        protected string _numberFormat;
        protected ICellType _cellType;

        /// <summary>
        /// Instantiates a new instance of the StyleObject class.
        /// </summary>
        public StyleObjectInfo()
        {
            // New objects start locked. The default vertical alignment depends on the culture at
            // construction: Center when the LCID is 1041, otherwise Bottom.
            _locked = true;
            _verticalAlignment = (System.Globalization.CultureInfo.CurrentCulture.LCID == 1041 ? VerticalAlignment.Center : VerticalAlignment.Bottom);
        }

        /// <summary>
        /// Gets the attached state
        /// </summary>
        internal virtual bool IsAttached => _range != null;

        /// <summary>
        /// Gets or sets a value that indicates whether the Microsoft Excel wraps text 
        /// in the object.
        /// </summary>
        /// <returns>
        /// True if Microsoft Excel wraps text in the object. The default value is False and
        /// will be ignored in the XAML serialization when is user does not set it.
        /// </returns>
        public virtual bool WrapText
        {
            get
            {
                if (IsAttached)
                    return _range.WrapText;
                return _wrapText;
            }
            set
            {
                if (IsAttached)
                    _range.WrapText = value;
                _wrapText = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating the vertical alignment of objects within the defined area.
        /// </summary>
        /// <returns>A <see cref="VerticalAlignment"/>. The default value is 
        /// Bottom and that value will be ignored in the XAML serialization when is user does not set it.</returns>
        public virtual VerticalAlignment VerticalAlignment
        {
            get
            {
                if (!IsAttached)
                    return _verticalAlignment;
                return _range.VerticalAlignment;
            }
            set
            {
                if (IsAttached)
                    _range.VerticalAlignment = value;
                _verticalAlignment = value;
            }
        }

        /// <summary>
        /// Returns the name of the style. Cannot be bound.
        /// </summary>
        public virtual string StyleName
        {
            get
            {
                // Falls back to the local name when the range has no style object.
                if (IsAttached && (object)_range.Style != null)
                    return _range.Style.Name;
                return _styleName;
            }
            set
            {
                // Null or empty clears the range's style formatting; any other name is applied as
                // a named style. The local field keeps the value exactly as given, including
                // empty.
                if (IsAttached)
                {
                    if (string.IsNullOrEmpty(value))
                        _range.Clear(ManipulationOptions.Style);
                    else
                        _range.ApplyStyle(value);
                }
                _styleName = value;
            }
        }

        /// <summary>
        /// Gets or sets the built-in style. Cannot be bound
        /// </summary>
        [DefaultValue(BuiltInStyle.Normal)]
        public virtual BuiltInStyle Style
        {
            get
            {
                // Only a built-in style on the range maps to a value. A custom style, no style or
                // an unrecognised name returns the last local value.
                if (IsAttached)
                {
                    string strStyle = (object)_range.Style != null && _range.Style.BuiltIn ? _range.Style.Name : "";

                    if (!string.IsNullOrEmpty(strStyle) && _range.Worksheet.Workbook.Styles
                            .TryGetBuiltInStyle(strStyle, out BuiltInStyle style))
                        return style;
                }
                return _builtInStyle;
            }
            set
            {
                if (IsAttached)
                {
                    string strStyle = (object) _range.Style != null && _range.Style.BuiltIn? _range.Style.Name:"";
                    if (_range.Worksheet.Workbook.Styles
                        .TryGetBuiltInStyle(strStyle, out BuiltInStyle style))
                    {
                        // The style is reapplied only when it differs from the current built-in
                        // one, so setting the current style again leaves the range untouched. When
                        // the current style is not built-in, it is always applied.
                        if(value!=style)
                           _range.ApplyStyle(value);
                    }
                    else
                    {
                        _range.ApplyStyle(value);
                    }
                }
                _builtInStyle = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the font size 
        /// shrinks automatically to fit the area of the control.
        /// </summary>
        /// <returns>Returns <c>true</c> if the font size shrinks automatically to fit the area
        /// of the control; otherwise, false. The default value is False and that value will
        /// be ignored in the XAML serialization when is user does not set it.
        /// </returns>
        public virtual bool ShrinkToFit
        {
            get
            {
                if (!IsAttached)
                    return _shrinkToFit;
                return _range.ShrinkToFit;
            }
            set
            {
                if (IsAttached)
                    _range.ShrinkToFit = value;
                _shrinkToFit = value;
            }
        }

        /// <summary>
        /// Gets or sets the text orientation.
        /// </summary>
        /// <returns>The value of the text orientation. The default value is zero.</returns>
        public virtual int Orientation
        {
            get
            {
                if (!IsAttached)
                    return _orientation;
                return _range.Orientation;
            }
            set
            {
                if (IsAttached)
                    _range.Orientation = value;
                _orientation = value;
            }
        }

        /// <summary>
        /// Gets or sets the number format of a range of cells . 
        /// </summary>
        /// <returns>The number format. The default value is "General".
        /// The default value is General and that value will be ignored in the XAML
        /// serialization when is user does not set it.</returns>
        public virtual string NumberFormat
        {
            get
            {
                if (!IsAttached)
                    return _numberFormat;
                return _range.NumberFormat;
            }
            set
            {
                if (IsAttached)
                    _range.NumberFormat = value;
                _numberFormat = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the object is locked.
        /// </summary>
        /// <returns>Returns True if the object is locked. The default value is True.</returns>
        public virtual bool Locked
        {
            get
            {
                if (!IsAttached)
                    return _locked;
                return _range.Locked;
            }
            set
            {
                if (IsAttached)
                    _range.Locked = value;
                _locked = value;
            }
        }

        /// <summary>
        /// Gets or sets the interior of the object.
        /// </summary>
        /// <returns>The Interior object. The default value is null.</returns>
        public virtual InteriorInfo Interior
        {
            get
            {
                // The same InteriorInfo instance is kept and relinked to the current range on each
                // read. It is unlinked when detached. Reading while detached with nothing set
                // returns null.
                if (IsAttached)
                {
                    if (_interior == null)
                        _interior = new InteriorInfo(_range.Interior, _range.Worksheet.Workbook);
                    else
                    {
                        _interior._interior = _range.Interior;
                        _interior._workbook = _range.Worksheet.Workbook;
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
                // Null resets the range fill to empty. Otherwise the given object is attached to
                // the range's interior.
                if (IsAttached)
                {
                    if (value != null)
                        value.Attach(_range.Interior, _range.Worksheet.Workbook);
                    else
                        _range.Interior.ApplyInterior(Fill.Empty);
                }
                _interior = value;
            }
        }

        /// <summary>
        /// Gets or sets the borders. Cannot be bound. XAML properties of this object.
        /// </summary>
        /// <returns>The borders. The default value is null.</returns>
        public virtual BordersInfo Borders
        {
            get
            {
                // Like Interior: one instance is kept and relinked on each read, and it is created
                // on the first attached read.
                if (IsAttached)
                {
                    if (_borders != null)
                    {
                        _borders._borders = _range.Borders;
                        _borders._workbook = _range.Worksheet.Workbook;
                        _borders._supportInside = true;
                    }
                    else
                        _borders = new BordersInfo(_range.Borders, _range.Worksheet.Workbook, true);
                }
                else if (_borders != null)
                {
                    _borders._borders = null;
                    _borders._workbook = null;
                }
                return _borders;
            }

            set
            {
                // The inside flag is set even when detached, so a stored value matches what the
                // getter produces. When attached, null sets no line style and an empty color on
                // the range.
                if (value != null) value._supportInside = true;
                if (IsAttached)
                {
                    if (value != null)
                        value.Attach(_range.Borders, _range.Worksheet.Workbook);
                    else
                    {
                        _range.Borders.LineStyle = BorderLineStyle.None;
                        _range.Borders.Color = Color.Empty;
                    }
                }
                
                _borders = value;
            }
        }

        /// <summary>
        /// Gets or sets the font. Cannot be bound. XAML properties of this object.
        /// </summary>
        /// <returns>The Font object. The default value is null.</returns>
        public virtual FontInfo Font
        {
            // When detached with nothing set, no instance is created and null is returned.
            get
            {
                if (_font != null)
                {
                    _font._font = IsAttached ? _range.Font : null;
                    _font._workbook = IsAttached ? _range.Worksheet.Workbook : null;
                }
                else if (IsAttached)
                    _font = new FontInfo(_range.Font, _range.Worksheet.Workbook);
                return _font;
            }
            set
            {
                // Null applies an empty font to the range. Otherwise the given font is attached to
                // the range's font.
                if (IsAttached)
                {
                    if (value == null)
                        _range.Font.ApplyFont(GrapeCity.Spreadsheet.Font.Empty);
                    else
                        value.Attach(_range.Font);
                }
                _font = value;
            }
        }

        /// <summary>
        /// Gets or sets the indent level of the object.
        /// </summary>
        /// <returns>The indent level. The default value is zero.</returns>
        public virtual int IndentLevel
        {
            get
            {
                if (!IsAttached)
                    return _indentLevel;
                return _range.IndentLevel;
            }
            set
            {
                if (IsAttached)
                    _range.IndentLevel = value;
                _indentLevel = value;
            }
        }

        /// <summary>
        /// Gets or sets an enumerated value indicating the horizontal alignment of the object.
        /// </summary>
        /// <returns>A object of type <see cref="HorizontalAlignment"/>. The default value is General and 
        /// that value will be ignored in the XAML serialization when is user does not set it.</returns>
        public virtual HorizontalAlignment HorizontalAlignment
        {
            get
            {
                if (!IsAttached)
                    return _horizontalAlignment;
                return _range.HorizontalAlignment;
            }
            set
            {
                if (IsAttached)
                    _range.HorizontalAlignment = value;
                _horizontalAlignment = value;
            }
        }

        /// <summary>
        /// Gets or sets the type of a range. Cannot be bound.
        /// </summary>
        [Browsable(false)]
        public virtual ICellType CellType
        {
            get
            {
                if (IsAttached)
                    return _range.CellType;
                return _cellType;
            }
            set
            {
                if (IsAttached)
                    _range.CellType = value;
                _cellType = value;
            }
        }
    }
}
