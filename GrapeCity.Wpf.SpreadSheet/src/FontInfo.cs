using GrapeCity.Spreadsheet;
using System;

namespace GrapeCity.Wpf.SpreadSheet
{
    /// <summary>
    /// Font defines the font formatting of an object.
    /// </summary>
    public sealed class FontInfo : IColorContainer
    {
        /// <summary>
        /// Each backing field holds the value only while detached; once attached, reads come from
        /// the workbook font and these fields just shadow the last value written.
        /// </summary>
        private bool   _bold;
        private ColorInfo _color;
        private bool   _italic;
        private string _name;
        private double _size;
        private double _sizeInPixels;
        private bool   _strikethrough;
        private bool   _subscript;
        private bool   _superscript;
        private UnderlineStyle _underline;
        private ThemeFont      _themeFont;
        internal IFont     _font;
        internal Workbook  _workbook;

        /// <summary>
        /// Attachment depends only on the font; a FontInfo can hold a workbook but still act as
        /// detached when the font is null.
        /// </summary>
        private bool IsAttached => _font != null;

        /// <summary>
        /// Initializes a new instance of the FontInfo class.
        /// </summary>
        public FontInfo()
        {
        }

        /// <summary>
        /// Initializes a new instance of the FontInfo class.
        /// </summary>
        public FontInfo(IFont font, Workbook workbook)
        {
            _font = font;
            _workbook = workbook;
        }
 
        /// <summary>
        /// Returns or sets a value that represents bold text formatting. 
        /// true if font is bold; otherwise, false.
        /// </summary>
        public bool Bold 
        {
            get 
            {
                if (IsAttached)
                {
                    return _font.Bold;
                }
                return _bold;
            }
            set
            {
                if (IsAttached)
                {
                    // The local copy is written too, so the value survives if the workbook font is
                    // later dropped.
                    _font.Bold = value;
                }
                _bold = value;
            }
        }
        
        /// <summary>
        /// Returns or sets the color of the object. Color values are represented as hexadecimal RGB values (red-green-blue): 
        /// 00 00 00 Black 
        /// FF FF FF White 
        /// FF 00 00 Red 
        /// 00 FF 00 Green 
        /// 00 00 FF Blue 
        /// FF FF 00 Yellow 
        /// FF 00 FF Magenta 
        /// 00 FF FF Cyan.
        /// </summary>
        public ColorInfo Color 
        {
            get
            {
                // Only re-points the existing color at this container; unlike InteriorInfo.Color,
                // nothing is read back from the workbook, so a detached-then-attached font with no
                // color set returns null.
                if (IsAttached && _color!=null)
                {
                    _color._container = this;
                }
                return _color;
            }
            set 
            {
                if (IsAttached)
                {
                    // A null value throws here when attached; when detached a null is accepted and
                    // stored.
                    _font.Color = value.ConvertTo();
                    // Property type 0 is the only one Update handles for fonts, so later edits to
                    // the color flow back into the font color.
                    value.Attach(this, 0);
                }
                _color = value;
            }
        }

        /// <summary>
        /// Returns or sets a value indicating the italic value of the Font. 
        /// true if font is italic; otherwise, false.
        /// </summary>
        public bool Italic 
        {
            get 
            {
                if (IsAttached)
                {
                    return _font.Italic;
                }
                return _italic;
            }
            set
            {
                if (IsAttached)
                {
                    _font.Italic = value;
                }
                _italic = value;
            }

        }

        /// <summary>
        /// Returns or sets the font. 
        /// The value of this property can be:
        /// String - The name of the font. 
        /// Nothing - A String value cannot be retrieved for the font because the selection contains text that has more than one font name associated with it. 
        /// </summary>
        public string Name 
        {
            get 
            {
                if (IsAttached)
                {
                    return _font.Name;
                }
                return _name;
            }
            set
            {
                if (IsAttached)
                {
                    _font.Name = value;
                }
                _name = value;
            }
        }

        /// <summary>
        /// Returns or sets the point size of the font, in units of points.
        /// </summary>
        public double Size 
        {
            get 
            {
                if (IsAttached)
                {
                    return _font.Size;
                }
                return _size;
            }
            set
            {
                // Zero is allowed; Attach treats a size of zero as "not set" and falls back to
                // SizeInPixels.
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException();
                }
                if (IsAttached)
                {
                    _font.Size = value;
                }
                _size = value;
            }
        }

        /// <summary>
        /// Returns or sets a Double value that represents the size of the text in pixels.
        /// </summary>
        public double SizeInPixels 
        {
            get 
            {
                if (IsAttached)
                {
                    return _font.SizeInPixels;
                }
                return _sizeInPixels;
            }
            set
            {
                if (IsAttached)
                {
                    _font.SizeInPixels = value;
                }
                _sizeInPixels = value;
            }
        }

        /// <summary>
        /// Returns or sets a value indicating the strikethrough value of the Font. 
        /// true if font is strikethrough; otherwise, false.
        /// </summary>
        public bool Strikethrough 
        {
            get 
            {
                if (IsAttached)
                {
                    return _font.Strikethrough;
                }
                return _strikethrough;
            }
            set
            {
                if (IsAttached)
                {
                    _font.Strikethrough = value;
                }
                _strikethrough = value;
            }
        }

        /// <summary>
        /// Returns or sets a value indicating the subscript value of the Font. 
        /// true if font is subscript; otherwise, false.
        /// </summary>
        public bool Subscript 
        {
            get 
            {
                if (IsAttached)
                {
                    return _font.Subscript;
                }
                return _subscript;
            }
            set
            {
                if (IsAttached)
                {
                    _font.Subscript = value;
                }
                _subscript = value;
            }
        }

        /// <summary>
        /// Returns or sets a value indicating the superscript value of the Font. 
        /// true if font is superscript; otherwise, false.
        /// </summary>
        public bool Superscript 
        {
            get 
            {
                if (IsAttached)
                {
                    return _font.Superscript;
                }
                return _superscript;
            }
            set
            {
                if (IsAttached)
                {
                    _font.Superscript = value;
                }
                _superscript = value;
            }
        }

        /// <summary>
        /// Returns or sets a value that indicates the underline style for an object.
        /// </summary>
        public UnderlineStyle Underline 
        {
            get 
            {
                if (IsAttached)
                {
                    return _font.Underline;
                }
                return _underline;
            }
            set
            {
                if (IsAttached)
                {
                    _font.Underline = value;
                }
                _underline = value;
            }
        }

        /// <summary>
        /// Returns or sets a value that represents the index of the theme font. 
        /// </summary>
        public ThemeFont ThemeFont 
        {
            get
            {
                if (IsAttached)
                {
                    return _font.ThemeFont;
                }
                return _themeFont;
            }
            set
            {
                if (IsAttached)
                {
                    _font.ThemeFont = value;
                }
                _themeFont = value;
            }
        }

        /// <summary>
        /// Copies the detached values onto the workbook font, then switches this object to
        /// pass-through mode. The properties are read before _font is set, so they return the local
        /// fields.
        /// </summary>
        internal void Attach(IFont font)
        {
            font.Bold = Bold;
            // A null color or empty name is skipped so the workbook font keeps its own defaults.
            if (Color != null)
            {
                font.Color = Color.ConvertTo();
            }
            font.Italic = Italic;
            if (!string.IsNullOrEmpty(Name))
            {
                font.Name = Name;
            }
            // Point size wins over pixel size; for example Size 0 and SizeInPixels 16 applies only
            // the 16 pixels.
            if (Size > 0)
            {
                font.Size = Size;
            }
            else if (SizeInPixels > 0)
            {
                font.SizeInPixels = SizeInPixels;
            }
            font.Strikethrough = Strikethrough;
            // Superscript and subscript are applied as exclusive, with superscript preferred when
            // both are set.
            if (Superscript)
            {
                font.Superscript = Superscript;
            }
            else if (Subscript)
            {
                font.Subscript = Subscript;
            }
            font.Underline = Underline;
            font.ThemeFont = ThemeFont;
            _font = font;
        }

        /// <summary>
        /// Called by an attached ColorInfo when it changes; it assumes the font is attached, since
        /// _font is used without a null check.
        /// </summary>
        void IColorContainer.Update(ColorInfo color, int propertyType)
        {
            _font.Color = color.ConvertTo();
        }
    }
}
