/*
 * A WPF user control that previews a spreadsheet data bar from five dependency properties: bar
 * colour, border colour, gradient, border visibility and direction. Every property is registered
 * with AffectsMeasure, so any change invalidates measure, and MeasureOverride then rebuilds the
 * column widths, fill brush and border brush from the current values. The bar always takes four
 * fifths of the width, on the left or on the right depending on the direction.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using GrapeCity.Spreadsheet;
using Color = System.Windows.Media.Color;
using GradientStop = System.Windows.Media.GradientStop;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    /// <summary>
    /// Interaction logic for DataBarPreviewControl.xaml
    /// </summary>
    internal partial class DataBarPreviewControl : UserControl
    {
        /// <summary>
        /// Defaults to red; the same colour fills the bar whether the fill is solid or a gradient.
        /// </summary>
        public static readonly DependencyProperty BarColorProperty =
            DependencyProperty.Register("BarColor", typeof(Color), typeof(DataBarPreviewControl), new FrameworkPropertyMetadata(Colors.Red, FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// Defaults to transparent and is only applied while ShowBorder is true.
        /// </summary>
        public static readonly DependencyProperty BorderColorProperty =
            DependencyProperty.Register("BorderColor", typeof(Color), typeof(DataBarPreviewControl), new FrameworkPropertyMetadata(Colors.Transparent, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public static readonly DependencyProperty IsGradientProperty =
            DependencyProperty.Register("IsGradient", typeof(bool), typeof(DataBarPreviewControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public static readonly DependencyProperty ShowBorderProperty =
            DependencyProperty.Register("ShowBorder", typeof(bool), typeof(DataBarPreviewControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// Context is not given a layout of its own: MeasureOverride treats it the same as
        /// LeftToRight.
        /// </summary>
        public static readonly DependencyProperty BarDirectionProperty =
            DependencyProperty.Register("BarDirection", typeof(DatabarDirection), typeof(DataBarPreviewControl), new FrameworkPropertyMetadata(DatabarDirection.LeftToRight, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public DataBarPreviewControl()
        {
            InitializeComponent();
        }

        public Color BarColor
        {
            get { return (Color)GetValue(BarColorProperty); }
            set { SetValue(BarColorProperty, value); }
        }

        public Color BorderColor
        {
            get { return (Color)GetValue(BorderColorProperty); }
            set { SetValue(BorderColorProperty, value); }
        }

        public bool IsGradient
        {
            get { return (bool)GetValue(IsGradientProperty); }
            set { SetValue(IsGradientProperty, value); }
        }

        public bool ShowBorder
        {
            get { return (bool)GetValue(ShowBorderProperty); }
            set { SetValue(ShowBorderProperty, value); }
        }

        public DatabarDirection BarDirection
        {
            get { return (DatabarDirection)GetValue(BarDirectionProperty); }
            set { SetValue(BarDirectionProperty, value); }
        }

        /// <summary>
        /// Applies all visual settings during measure, so the preview follows property changes
        /// without any change callbacks; the grid, rectangle and border named here are defined in
        /// the XAML.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            previewRectangle.Fill = null;
            // With RightToLeft, column1 is 1* and column2 is 4*, so the bar and its border sit in
            // column 1 and fill 4/5 of the width on the right; any other direction puts them in
            // column 0 with the widths swapped.
            if (BarDirection == DatabarDirection.RightToLeft)
            {
                column1.Width = new GridLength(1, GridUnitType.Star);
                column2.Width = new GridLength(4, GridUnitType.Star);
                Grid.SetColumn(previewRectangle, 1);
                Grid.SetColumn(border, 1);
            }
            else
            {
                column1.Width = new GridLength(4, GridUnitType.Star);
                column2.Width = new GridLength(1, GridUnitType.Star);
                Grid.SetColumn(previewRectangle, 0);
                Grid.SetColumn(border, 0);
            }
            if (IsGradient)
            {
                LinearGradientBrush brush = new LinearGradientBrush();
                // The gradient runs from BarColor at the bar's starting edge to white at the far
                // edge; for RightToLeft the start point is x=1, so the colour sits on the right.
                if ((BarDirection == DatabarDirection.LeftToRight) || (BarDirection == DatabarDirection.Context))
                {
                    brush.StartPoint = new Point(0, 0);
                    brush.EndPoint = new Point(1, 0);
                }
                else
                {
                    brush.StartPoint = new Point(1, 0);
                    brush.EndPoint = new Point(0, 0);
                }
                brush.GradientStops.Add(new GradientStop(BarColor, 0));
                brush.GradientStops.Add(new GradientStop(Colors.White, 1));
                previewRectangle.Fill = brush;
            }
            else
            {
                previewRectangle.Fill = new SolidColorBrush(BarColor);
            }
            // A hidden border is painted with a transparent brush rather than having its thickness
            // changed.
            if (ShowBorder)
            {
                border.BorderBrush = new SolidColorBrush(BorderColor);
            }
            else
            {
                border.BorderBrush = new SolidColorBrush(Colors.Transparent);
            }
            // The base measure then lays out the children using the column widths just set.
            return base.MeasureOverride(constraint);
        }
    }
}
