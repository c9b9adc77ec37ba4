using GrapeCity.Spreadsheet;

namespace GrapeCity.Wpf.SpreadSheet
{
    /// <summary>
    /// Interior defines the interior formatting of an object.
    /// </summary>
    public sealed class InteriorInfo : IColorContainer
    {
        /// <summary>
        /// As in FontInfo, these fields are the detached values; getters below refresh several of
        /// them from the workbook when attached.
        /// </summary>
        private double      _patternTintAndShade;
        private GradientInfo _gradient;
        private double      _tintAndShade;
        private PatternType _pattern;
        private ColorInfo    _patternColor;
        private ColorInfo _color;
        internal IInterior _interior;
        internal Workbook _workbook;

        private bool IsAttached => (_interior != null);

        /// <summary>
        /// Initializes a new instance of the InteriorInfo class.
        /// </summary>
        public InteriorInfo()
        {
        }

        internal InteriorInfo(IInterior interior, Workbook workbook)
        {
            _interior = interior;
            _workbook = workbook;
        }

        /// <summary>
        /// Returns or sets the foreground color of the specified object. color values are represented as hexadecimal RGB values (red-green-blue): 00 00 00 Black FF FF FF White FF 00 00 Red 00 FF 00 Green 00 00 FF Blue FF FF 00 Yellow FF 00 FF Magenta 00 FF FF Cyan.
        /// </summary>
        public ColorInfo Color 
        {
            get
            {
                // When no color has been set, one is built from the workbook interior and cached,
                // tagged as property type 1 so Update writes it back to Color.
                if (IsAttached)
                {
                    if (_color != null)
                    {
                        _color._container = this;
                    }
                    else
                    {
                        _color = ColorInforHelper.ToColorInfo(_interior.Color, _workbook, this, 1);
                    }
                }
                return _color;
            }
            set 
            {
                if (IsAttached)
                {
                    _interior.Color = value.ConvertTo();
                    value.Attach(this, 1);
                }
                _color = value;
            }
        }

        /// <summary>
        /// Returns or sets the background color of the specified object. Color values are represented as hexadecimal RGB values (red-green-blue): 00 00 00 Black FF FF FF White FF 00 00 Red 00 FF 00 Green 00 00 FF Blue FF FF 00 Yellow FF 00 FF Magenta 00 FF FF Cyan.
        /// </summary>
        public ColorInfo PatternColor 
        {
            get
            {
                if (IsAttached && _patternColor!=null)
                {
                    _patternColor._container = this;
                }
                return _patternColor;
            }
            set 
            {
                if (IsAttached)
                {
                    _interior.PatternColor = value.ConvertTo();
                    // Pattern color uses property type 0 and Color uses 1; Update relies on this
                    // split to pick which interior property to write.
                    value.Attach(this, 0);
                }
                _patternColor = value;
            }
        }

        /// <summary>
        /// Returns or sets a value that indicates the pattern for an object. PatternType enumeration contains the possible values of this property.
        /// </summary>
        public PatternType Pattern 
        {
            get 
            {
                if (IsAttached)
                {
                    // The getter caches the workbook value, so a later detach still returns the
                    // last value read.
                    _pattern = _interior.Pattern; 
                }
                return _pattern;
            }
            set
            {
                if (IsAttached)
                {
                    _interior.Pattern = value;
                }
                _pattern = value;
            }
        }
        
        /// <summary>
        /// Returns or sets a double indicating the amount of lightening / darkening in the cell background.
        /// </summary>
        public double TintAndShade 
        {
            get 
            {
                if (IsAttached)
                {
                    _tintAndShade = _interior.TintAndShade;
                }
                return _tintAndShade;
            }
            set
            {
                if (IsAttached)
                {
                    _interior.TintAndShade = value;
                }
                _tintAndShade = value;
            }
        }

        /// <summary>
        /// Get or set gradient
        /// </summary>
        public GradientInfo Gradient
        {
            get
            {
                if (IsAttached)
                {
                    if (_gradient != null)
                    {
                        // The gradient is bound to the interior only while the pattern is
                        // Gradient; otherwise it is unbound so edits to it stay local and do not
                        // reach the workbook.
                        if (Pattern == PatternType.Gradient)
                        {
                            _gradient._interior = _interior;
                            _gradient._workbook = _workbook;
                        }
                        else 
                        {
                            _gradient._interior = null;
                            _gradient._workbook = null;
                        }
                    }
                }
                else if (_gradient != null)
                {
                    _gradient._interior = null;
                    _gradient._workbook = null;
                }
                return _gradient;
            }
            set
            {
                if (IsAttached)
                {
                    if (value != null)
                    {
                        value.Attach(_interior, _workbook);
                    }
                    else if (_interior.Gradient != null)
                    {
                        // Clearing a gradient removes its color stops and falls back to a solid
                        // fill.
                        _interior.Gradient.ColorStops.Clear();

                        _interior.Pattern = PatternType.Solid;
                    }
                }
                _gradient = value;

            }
        }

        /// <summary>
        /// Returns or sets a double indicating the amount of lightening / darkening in the cell pattern color.
        /// </summary>
        public double PatternTintAndShade 
        {
            get 
            {
                if (IsAttached)
                {
                    _patternTintAndShade = _interior.PatternTintAndShade;
                }
                return _patternTintAndShade;
            }
            set
            {
                if (IsAttached)
                {
                    _interior.PatternTintAndShade = value;
                }
                _patternTintAndShade = value;
            }
        }

        /// <summary>
        /// A detached gradient takes precedence: when present, none of the pattern, color or tint
        /// values are copied, only the gradient.
        /// </summary>
        internal void Attach(IInterior interior, Workbook workbook)
        {
            if (_gradient != null)
            {
                _gradient.Attach(interior, workbook);
            }
            else
            {
                interior.Pattern = _pattern;
                // Color is read through the getter, which is still detached at this point and so
                // returns the local field.
                if (Color != null)
                {
                    interior.Color = Color.ConvertTo();
                }
                if (_patternColor != null)
                {
                    interior.PatternColor = _patternColor.ConvertTo();
                }
                interior.TintAndShade = _tintAndShade;
                interior.PatternTintAndShade = _patternTintAndShade;
            }
            // The interior is assigned last so the getters above still read local values.
            _interior = interior;
            _workbook = workbook;
        }

        /// <summary>
        /// Type 0 means pattern color; any other type means the main color.
        /// </summary>
        void IColorContainer.Update(ColorInfo color, int propertyType)
        {
            if (propertyType == 0)
            {
                _interior.PatternColor = color.ConvertTo();
            }
            else
            {
                _interior.Color = color.ConvertTo();
            }
        }
    }
}
