/*
 * Draws a horizontal gradient bar that previews a color scale from two or three colors. All four
 * dependency properties are registered with AffectsMeasure, so changing a color or the mode
 * invalidates measure. MeasureOverride then builds a fresh LinearGradientBrush from the current
 * values and assigns it to previewRectangle. With no values set, the bar runs from red to green in
 * two-color mode.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    /// <summary>
    /// 色階條件式規則（ColorScale）用的色條預覽控制項。
    /// Preview control for ColorScale conditional formatting.
    /// </summary>
    internal partial class ColorScalePreviewControl : UserControl
    {
        /// <summary>
        /// AffectsMeasure on this and the other three properties is what makes MeasureOverride
        /// rebuild the brush after any change.
        /// </summary>
        public static readonly DependencyProperty MinValueColorProperty = DependencyProperty.Register(
            "MinValueColor",
            typeof(Color),
            typeof(ColorScalePreviewControl),
            new FrameworkPropertyMetadata(Colors.Red, FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// Read only when IsThreeColor is true; the yellow default is otherwise ignored.
        /// </summary>
        public static readonly DependencyProperty MiddleValueColorProperty = DependencyProperty.Register(
            "MiddleValueColor",
            typeof(Color),
            typeof(ColorScalePreviewControl),
            new FrameworkPropertyMetadata(Colors.Yellow, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public static readonly DependencyProperty MaxValueColorProperty = DependencyProperty.Register(
            "MaxValueColor",
            typeof(Color),
            typeof(ColorScalePreviewControl),
            new FrameworkPropertyMetadata(Colors.Green, FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// False (the default) gives two gradient stops, true gives three.
        /// </summary>
        public static readonly DependencyProperty IsThreeColorProperty = DependencyProperty.Register(
            "IsThreeColor",
            typeof(bool),
            typeof(ColorScalePreviewControl),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public ColorScalePreviewControl()
        {
            // Loads the markup that creates previewRectangle, which MeasureOverride fills.
            this.InitializeComponent();
        }

        public Color MinValueColor
        {
            get { return (Color)this.GetValue(MinValueColorProperty); }
            set { this.SetValue(MinValueColorProperty, value); }
        }

        public Color MiddleValueColor
        {
            get { return (Color)this.GetValue(MiddleValueColorProperty); }
            set { this.SetValue(MiddleValueColorProperty, value); }
        }

        public Color MaxValueColor
        {
            get { return (Color)this.GetValue(MaxValueColorProperty); }
            set { this.SetValue(MaxValueColorProperty, value); }
        }

        public bool IsThreeColor
        {
            get { return (bool)this.GetValue(IsThreeColorProperty); }
            set { this.SetValue(IsThreeColorProperty, value); }
        }

        /// <summary>
        /// Replaces the rectangle's fill on every measure pass but returns the base size, so the
        /// colors never change the layout size.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            this.previewRectangle.Fill = null;

            LinearGradientBrush lgb = new LinearGradientBrush();
            // In relative coordinates, (0,0) to (1,0) runs the gradient left to right across the
            // full width, whatever the rectangle's size.
            lgb.StartPoint = new Point(0, 0);
            lgb.EndPoint = new Point(1, 0);

            if (this.IsThreeColor)
            {
                lgb.GradientStops.Add(new GradientStop(this.MinValueColor, 0));
                // With the defaults, the left edge is red, the center (offset 0.5) yellow and the
                // right edge green.
                lgb.GradientStops.Add(new GradientStop(this.MiddleValueColor, 0.5));
                lgb.GradientStops.Add(new GradientStop(this.MaxValueColor, 1));
            }
            else
            {
                // MiddleValueColor is skipped here even if it has been set.
                lgb.GradientStops.Add(new GradientStop(this.MinValueColor, 0));
                lgb.GradientStops.Add(new GradientStop(this.MaxValueColor, 1));
            }

            this.previewRectangle.Fill = lgb;       

            return base.MeasureOverride(constraint);
        }
    }
}
