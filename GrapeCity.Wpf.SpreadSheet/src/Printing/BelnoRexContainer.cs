/*
 * Wraps a BelnoRex in a WPF Border that draws a black frame when the thickness is nonzero. It
 * reserves that thickness around the child when measuring.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GrapeCity.Wpf.SpreadSheet.Printing
{
    internal class BelnoRexContainer : Border
    {
        BelnoRex _spread;
        double _borderThickness;

        public BelnoRexContainer(BelnoRex spread, double borderThickness)
        {
            _spread = spread;
            this.Child = spread;
            _borderThickness = borderThickness;
            if (_borderThickness != 0)
            {
                base.BorderThickness = new Thickness(_borderThickness);
                base.BorderBrush = System.Windows.Media.Brushes.Black;
            }
        }
        protected override Size MeasureOverride(Size constraint)
        {
            var child = this.Child as FrameworkElement;
            // Subtracts the thickness once per axis and clamps at zero. For example, a 100-wide
            // constraint with thickness 2 gives the child 98, and a 98-wide child reports 100.
            var childConstraint = new Size(Math.Max(0, constraint.Width - _borderThickness), Math.Max(0, constraint.Height - _borderThickness));
            child.Measure(childConstraint);
            var chilSize = child.DesiredSize;
            return new Size(chilSize.Width + _borderThickness, chilSize.Height + _borderThickness);
        }
    }
}
