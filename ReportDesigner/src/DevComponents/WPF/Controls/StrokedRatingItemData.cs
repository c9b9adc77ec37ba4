/*
 * Supplies the stroke and fill brushes a stroked rating item draws with, for the unrated, rated,
 * preview and average states. Each getter builds its default on the first read while its backing
 * field is null, then keeps returning that cached instance. A setter replaces the brush, and
 * assigning null makes the next read build a default again. The unrated stroke and fill use fixed
 * hex colors. Every other default is derived from BaseColor through HsvColor by changing hue,
 * saturation or value and converting back. Brushes already built are not rebuilt when BaseColor
 * changes later.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace DevComponents.WPF.Controls
{
    public abstract class StrokedRatingItemData : RatingItemData
    {
        /// <summary>
        /// These are backing caches for the brush properties below; null means the getter still has
        /// to build a default.
        /// </summary>
        private Brush _UnratedStrokeBrush = null;
        private Brush _UnratedFillBrush;
        private Brush _RatedStrokeBrush;
        private Brush _RatedFillBrush;
        private Brush _PreviewUnratedStrokeBrush;
        private Brush _PreviewUnratedFillBrush;
        private Brush _PreviewRatedStrokeBrush;
        private Brush _PreviewRatedFillBrush;
        private Brush _AverageRatedStrokeBrush;
        private Brush _AverageRatedFillBrush;

        public StrokedRatingItemData()
        {
            // Blue gives the derived brushes a base. Setting BaseColor to null makes those getters
            // return null unless a brush has been assigned.
            BaseColor = Colors.Blue;
        }

        public Color? BaseColor { get; set; }

        public Brush UnratedStrokeBrush
        {
            get
            {
                if (_UnratedStrokeBrush == null)
                {
                    _UnratedStrokeBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#C0C0C0"));
                }
                return _UnratedStrokeBrush;
            }
            set { _UnratedStrokeBrush = value; }
        }

        public Brush UnratedFillBrush
        {
            get
            {
                if (_UnratedFillBrush == null)
                {
                    // A vertical gradient in relative coordinates runs from the top centre to the
                    // bottom centre of the filled shape; every gradient default below uses the
                    // same layout.
                    var brush = new LinearGradientBrush()
                    {
                        StartPoint = new Point(0.5, 0),
                        EndPoint = new Point(0.5, 1)
                    };
                    brush.GradientStops.Add(new GradientStop()
                    {
                        Color = (Color)ColorConverter.ConvertFromString("#FBFBFB"),
                        Offset = 0
                    });
                    brush.GradientStops.Add(new GradientStop()
                    {
                        Color = (Color)ColorConverter.ConvertFromString("#E8E8E8"),
                        Offset = 1
                    });

                    _UnratedFillBrush = brush;
                }
                return _UnratedFillBrush;
            }
            set { _UnratedFillBrush = value; }
        }

        public Brush RatedStrokeBrush
        {
            get
            {
                if (_RatedStrokeBrush == null)
                {
                    if (BaseColor.HasValue)
                    {
                        var hsvColor = HsvColor.FromRgb(BaseColor.Value);
                        // Darkens the base by 0.5 of value, with a floor of 0.05. For example, V
                        // 1.0 becomes 0.5 and V 0.3 becomes 0.05.
                        hsvColor.V = Math.Max(hsvColor.V - 0.5, 0.05);
                        _RatedStrokeBrush = new SolidColorBrush(hsvColor.ToRgb());
                    }
                }
                return _RatedStrokeBrush;
            }
            set { _RatedStrokeBrush = value; }
        }

        public Brush RatedFillBrush
        {
            get
            {
                if (_RatedFillBrush == null)
                {
                    if (BaseColor.HasValue)
                    {
                        var brush = new LinearGradientBrush()
                        {
                            StartPoint = new Point(0.5, 0),
                            EndPoint = new Point(0.5, 1)
                        };
                        var hsvColor = HsvColor.FromRgb(BaseColor.Value);
                        // The top stop keeps hue and value but drops saturation to 0.06, a pale
                        // tint that fades to the full base color at the bottom.
                        hsvColor.S = 0.06;
                        brush.GradientStops.Add(new GradientStop()
                        {
                            Color = hsvColor.ToRgb(),
                            Offset = 0
                        });
                        brush.GradientStops.Add(new GradientStop()
                        {
                            Color = BaseColor.Value,
                            Offset = 1
                        });

                        _RatedFillBrush = brush;
                    }
                }
                return _RatedFillBrush;
            }
            set { _RatedFillBrush = value; }
        }

        public Brush PreviewUnratedStrokeBrush
        {
            get
            {
                if (_PreviewUnratedStrokeBrush == null)
                {
                    if (BaseColor.HasValue)
                    {
                        HsvColor hsvColor = HsvColor.FromRgb(BaseColor.Value);
                        // Saturation and value are fixed, so only the base hue carries over.
                        hsvColor.S = 0.2;
                        hsvColor.V = 0.8;
                        _PreviewUnratedStrokeBrush = new SolidColorBrush(hsvColor.ToRgb());
                    }
                }
                return _PreviewUnratedStrokeBrush;
            }
            set { _PreviewUnratedStrokeBrush = value; }
        }

        public Brush PreviewUnratedFillBrush
        {
            get
            {
                if (_PreviewUnratedFillBrush == null)
                {
                    if (BaseColor.HasValue)
                    {
                        var brush = new LinearGradientBrush()
                        {
                            StartPoint = new Point(0.5, 0),
                            EndPoint = new Point(0.5, 1)
                        };
                        var hsvColor = HsvColor.FromRgb(BaseColor.Value);
                        // The same HsvColor serves both stops. ToRgb copies out the top color at
                        // saturation 0.01 before saturation is raised to 0.05 for the bottom, so
                        // the order of these steps matters.
                        hsvColor.S = 0.01;
                        brush.GradientStops.Add(new GradientStop()
                        {
                            Color = hsvColor.ToRgb(),
                            Offset = 0
                        });
                        hsvColor.S = 0.05;
                        brush.GradientStops.Add(new GradientStop()
                        {
                            Color = hsvColor.ToRgb(),
                            Offset = 1
                        });

                        _PreviewUnratedFillBrush = brush;
                    }
                }
                return _PreviewUnratedFillBrush;
            }
            set { _PreviewUnratedFillBrush = value; }
        }

        public Brush PreviewRatedStrokeBrush
        {
            get
            {
                if (_PreviewRatedStrokeBrush == null)
                {
                    if (BaseColor.HasValue)
                    {
                        HsvColor hsvColor = HsvColor.FromRgb(BaseColor.Value);
                        // Darkens far more than the rated stroke: value drops by 0.8 with a floor
                        // of 0.025, so V 1.0 becomes about 0.2.
                        hsvColor.V = Math.Max(hsvColor.V - 0.8, 0.025);
                        _PreviewRatedStrokeBrush = new SolidColorBrush(hsvColor.ToRgb());
                    }
                }
                return _PreviewRatedStrokeBrush;
            }
            set { _PreviewRatedStrokeBrush = value; }
        }

        public Brush PreviewRatedFillBrush
        {
            get
            {
                if (_PreviewRatedFillBrush == null)
                {
                    if (BaseColor.HasValue)
                    {
                        var brush = new LinearGradientBrush()
                        {
                            StartPoint = new Point(0.5, 0),
                            EndPoint = new Point(0.5, 1)
                        };
                        HsvColor hsvColor = HsvColor.FromRgb(BaseColor.Value);
                        // Gives a stronger tint than RatedFillBrush, with saturation 0.3 at the
                        // top, and again ends at the base color.
                        hsvColor.S = 0.3;
                        brush.GradientStops.Add(new GradientStop()
                        {
                            Color = hsvColor.ToRgb(),
                            Offset = 0
                        });
                        brush.GradientStops.Add(new GradientStop()
                        {
                            Color = BaseColor.Value,
                            Offset = 1
                        });

                        _PreviewRatedFillBrush = brush;
                    }
                }
                return _PreviewRatedFillBrush;
            }
            set { _PreviewRatedFillBrush = value; }
        }

        public Brush AverageRatedStrokeBrush
        {
            get
            {
                if (_AverageRatedStrokeBrush == null)
                {
                    if (BaseColor.HasValue)
                    {
                        var hsvColor = HsvColor.FromRgb(BaseColor.Value);
                        // Turns the hue back 60 degrees and wraps it below zero. For example, H 30
                        // becomes -30 and then 330, while H 200 becomes 140 with no wrap.
                        hsvColor.H = hsvColor.H - 60;
                        if(hsvColor.H < 0)
                        {
                            hsvColor.H = 360 + hsvColor.H;
                        }
                        // Value drops by 0.5 with a floor of 0, unlike the 0.05 floor in
                        // RatedStrokeBrush, so a dark base can give black.
                        hsvColor.V = Math.Max(0, hsvColor.V - 0.5);
                        _AverageRatedStrokeBrush = new SolidColorBrush(hsvColor.ToRgb());
                    }
                }
                return _AverageRatedStrokeBrush;
            }
            set { _AverageRatedStrokeBrush = value; }
        }

        public Brush AverageRatedFillBrush
        {
            get
            {
                if (_AverageRatedFillBrush == null)
                {
                    if (BaseColor.HasValue)
                    {
                        var hsvColor = HsvColor.FromRgb(BaseColor.Value);
                        hsvColor.H = hsvColor.H - 60;
                        if (hsvColor.H < 0)
                        {
                            hsvColor.H = 360 + hsvColor.H;
                        }

                        var brush = new LinearGradientBrush()
                        {
                            StartPoint = new Point(0.5, 0),
                            EndPoint = new Point(0.5, 1)
                        };
                        // Saturation is saved because the top stop lowers it by 0.3, floored at 0.
                        // It is restored for the bottom stop, which lowers value by 0.3 instead.
                        // For example, S 0.8 and V 0.9 give a top of S 0.5, V 0.9 and a bottom of
                        // S 0.8, V 0.6.
                        var sat = hsvColor.S;
                        hsvColor.S = Math.Max(0, sat - 0.3);
                        brush.GradientStops.Add(new GradientStop()
                        {
                            Color = hsvColor.ToRgb(),
                            Offset = 0
                        });
                        hsvColor.S = sat;
                        hsvColor.V = Math.Max(0, hsvColor.V - 0.3);
                        brush.GradientStops.Add(new GradientStop()
                        {
                            Color = hsvColor.ToRgb(),
                            Offset = 1
                        });

                        _AverageRatedFillBrush = brush;
                    }
                }
                return _AverageRatedFillBrush;
            }
            set { _AverageRatedFillBrush = value; }
        }
    }
}
