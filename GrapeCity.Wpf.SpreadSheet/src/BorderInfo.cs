/*
 * Describes one border line, either detached (style and color held in local fields) or attached to
 * a spreadsheet IBorder and Workbook, in which case the setters write through to that border.
 * Attach moves the locally held values onto a border before binding to it. Setting or reading
 * Color while attached registers this object as the ColorInfo's container, so
 * IColorContainer.Update can later push the color onto the bound border.
 */
using System;

namespace GrapeCity.Wpf.SpreadSheet
{
    /// <summary>
    /// Defines the border properties.
    /// </summary>
    public sealed class BorderInfo : IColorContainer
    {
        /// <summary>
        /// Range object.
        /// </summary>
        internal GrapeCity.Spreadsheet.IRange _range;

        /// <summary>
        /// Border index.
        /// </summary>
        internal GrapeCity.Spreadsheet.BordersIndex _index;

        /// <summary>
        /// Stored color. The Color getter returns this field even when attached; it is never read
        /// back from the bound border.
        /// </summary>
        private ColorInfo _color;

        /// <summary>
        /// Line style used while detached. The setter keeps it in step with the border, so the last
        /// value set survives detaching.
        /// </summary>
        private GrapeCity.Spreadsheet.BorderLineStyle _lineStyle;

        /// <summary>
        /// Together with _workbook, being non-null makes IsAttached true, which switches the
        /// properties from local fields to the bound border.
        /// </summary>
        internal GrapeCity.Spreadsheet.IBorder _border;

        internal GrapeCity.Spreadsheet.Workbook _workbook;

        /// <summary>
        /// Initializes a new instance of the <see cref="BorderInfo"/> class.
        /// </summary>
        public BorderInfo()
        {
        }

        /// <summary>
        /// Attach with a null source only records the range and index, so nothing is copied. The
        /// constructor then binds to that range's border at the index and takes the workbook from
        /// the worksheet.
        /// </summary>
        internal BorderInfo(GrapeCity.Spreadsheet.IRange range, GrapeCity.Spreadsheet.BordersIndex index)
        {
            this.Attach(range, index, null);
            _border = range.Borders[index];
            _workbook = ((GrapeCity.Spreadsheet.Worksheet)range.Worksheet).Workbook;
        }

        internal BorderInfo(GrapeCity.Spreadsheet.IBorder border, GrapeCity.Spreadsheet.Workbook workbook)
        {
            _border = border;
            _workbook = workbook;
        }

        /// <summary>
        /// Converts the color and writes it straight to _border, so it expects the instance to be
        /// bound.
        /// </summary>
        void IColorContainer.Update(ColorInfo color, int propertyType)
        {
            _border.Color = color.ConvertTo();
        }

        private bool IsAttached { get { return _border != null && _workbook != null; } }

        /// <summary>
        /// The color of the border.
        /// </summary>
        public ColorInfo Color
        {
            get
            {
                if (IsAttached && _color != null)
                {
                    _color._container = this;
                }
                return _color;
            }
            set
            {
                if (IsAttached)
                {
                    // A null value clears the border's color to Color.Empty rather than leaving
                    // the old color in place.
                    if (value != null)
                    {
                        _border.Color = value.ConvertTo();
                        value._container = this;
                    }
                    else
                    {
                        _border.Color = GrapeCity.Spreadsheet.Color.Empty;
                    }
                }

                _color = value;
            }
        }

        /// <summary>
        /// The line style of the border line.
        /// </summary>
        public GrapeCity.Spreadsheet.BorderLineStyle LineStyle
        {
            get
            {
                // While attached, the live border's style is returned, which may differ from
                // _lineStyle if the border was changed elsewhere.
                if (IsAttached)
                {
                    return _border.LineStyle;
                }
                return _lineStyle;
            }
            set
            {
                if (IsAttached)
                {
                    _border.LineStyle = value;
                }
                _lineStyle = value;
            }
        }

        /// <summary>
        /// Records the range and index. When a source BorderInfo is given, it copies that source's
        /// style and converted color onto the range's border at the index, and makes the source its
        /// color's container.
        /// </summary>
        internal void Attach(GrapeCity.Spreadsheet.IRange columnObj, GrapeCity.Spreadsheet.BordersIndex index, BorderInfo borderInfo)
        {
            _range = columnObj;
            _index = index;

            if (borderInfo != null)
            {
                columnObj.Borders[_index].LineStyle = borderInfo.LineStyle;
                columnObj.Borders[_index].Color = borderInfo.Color.ConvertTo();
                borderInfo.Color._container = borderInfo;
            }
        }

        internal void Attach(GrapeCity.Spreadsheet.IBorder border, GrapeCity.Spreadsheet.Workbook workbook)
        {
            // LineStyle and Color are read before _border is replaced. They therefore return the
            // local fields if detached, or the previously bound border's style if attached
            // elsewhere, and that state is what gets copied onto the new border.
            border.LineStyle = this.LineStyle;
            if (this.Color != null)
            {
                border.Color = this.Color.ConvertTo();
                this.Color._container = this;
            }
            _border = border;
            _workbook = workbook;
        }
    }
}
