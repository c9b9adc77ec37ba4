/*
 * Builds the brushes, pens, colors and default header cell types used to draw the grid, headers,
 * selection, split bar and tooltips. The base constructor sets every value and freezes most
 * brushes and pens, which in WPF makes them immutable and shareable across threads.
 * PrintSpreadSkin runs the base constructor and then replaces the three area border pens with one
 * plain black pen of width 1, so printed borders have neither gradient nor grey. The setters are
 * private protected, so only derived skins in this assembly can replace a value after
 * construction.
 */
using System.Windows.Media;
using GrapeCity.Wpf.SpreadSheet.CellType;

namespace GrapeCity.Wpf.SpreadSheet
{
    class SpreadSkin
    {
        internal CellTypeBase DefaultColumnHeaderCellType;
        internal CellTypeBase DefaultRowHeaderCellType;

        /// <summary>
        /// Kept as a raw color as well; SelectionBorderBrush is built from it.
        /// </summary>
        internal Color DefaultSelectionBorderColor;

        internal Brush DefaultSelectionBackground;
        internal Brush DefaultSelectionHeaderBackgroundColor;
        internal Brush SplitBarBrush;

        internal SpreadSkin()
        {
            DefaultColumnHeaderCellType = new ColumnHeaderCellType();
            DefaultRowHeaderCellType = new HeaderCellType();
            Background = new SolidColorBrush(Color.FromRgb(230, 230, 230));
            Background.Freeze();
            DefaultSelectionBorderColor = Color.FromRgb(33, 115, 70);
            SelectionBorderBrush = new SolidColorBrush(DefaultSelectionBorderColor);
            SelectionBorderBrush.Freeze();
            // Alpha 50 of 255 gives a black overlay of about 20 percent opacity.
            DefaultSelectionBackground = new SolidColorBrush(Color.FromArgb(50, 0, 0, 0));
            DefaultSelectionBackground.Freeze();
            // Alpha 100 of 255 is about 39 percent opacity.
            DefaultSelectionHeaderBackgroundColor = new SolidColorBrush(Color.FromArgb(100, 202, 245, 225));
            DefaultSelectionHeaderBackgroundColor.Freeze();
            HeaderForegroundBrush = Brushes.Black;
            HeaderHighlightBackground = new SolidColorBrush(Color.FromRgb(159, 213, 183));
            HeaderHighlightBackground.Freeze();
            AreaBorderBrush = new SolidColorBrush(Color.FromRgb(153, 153, 153));
            AreaBorderBrush.Freeze();
            AreaBorderStroke = new Pen(AreaBorderBrush, 1);
            AreaBorderStroke.Freeze();
            // An angle of 90 runs the gradient from light grey at the top to the border grey at
            // the bottom; the next pen uses 0, left to right.
            AreaBorderVerticalGradientStroke = new Pen(new LinearGradientBrush(Color.FromRgb(210, 210, 210), Color.FromRgb(153, 153, 153), 90), 1);
            AreaBorderVerticalGradientStroke.Freeze();
            AreaBorderHorizontalGradientStroke = new Pen(new LinearGradientBrush(Color.FromRgb(210, 210, 210), Color.FromRgb(153, 153, 153), 0), 1);
            AreaBorderHorizontalGradientStroke.Freeze();
            SheetCornerStroke = new SolidColorBrush(Color.FromRgb(180, 180, 180));
            SheetCornerStroke.Freeze();
            SheetCornerHoverStroke = new SolidColorBrush(Color.FromRgb(158, 158, 158));
            SheetCornerHoverStroke.Freeze();
            ResizerBrush = new SolidColorBrush(Color.FromRgb(155, 155, 155));
            ResizerBrush.Freeze();
            DynamicArrayBrush = new SolidColorBrush(Color.FromRgb(47, 99, 187));
            DynamicArrayBrush.Freeze();
            // Dashes of 6 on and 3 off, scaled by pen thickness; this collection is left unfrozen.
            DynamicArrayDashArray = new DoubleCollection { 6, 3 };

            SplitBarBrush = new SolidColorBrush(Color.FromRgb(211, 211, 211));
            SplitBarBrush.Freeze();

            ToolTipBackground=new SolidColorBrush( Color.FromRgb(255, 255, 225));
            ToolTipBackground.Freeze();

            ToolTipForeground=new SolidColorBrush(Color.FromRgb(93,93,93));
            ToolTipForeground.Freeze();
        }

        public Brush HeaderForegroundBrush { get; private protected set; }

        public Brush HeaderHighlightBackground { get; private protected set; }
        public Brush AreaBorderBrush { get; private protected set; }
        public Pen AreaBorderStroke { get; private protected set; }
        public Pen AreaBorderVerticalGradientStroke { get; private protected set; }
        public Pen AreaBorderHorizontalGradientStroke { get; private protected set; }
        public Brush SheetCornerStroke { get; private protected set; }
        public Brush SheetCornerHoverStroke { get; private protected set; }
        public Brush ResizerBrush { get; private protected set; }
        public Brush DynamicArrayBrush { get; private protected set; }
        public DoubleCollection DynamicArrayDashArray { get; private protected set; }
        public Brush SelectionBorderBrush { get; private protected set; }
        public Brush Background { get; private protected set; }
        public Brush ToolTipBackground {get;private protected set;}
        public Brush ToolTipForeground {get;private protected set;}
    }

    sealed class PrintSpreadSkin : SpreadSkin
    {
        public PrintSpreadSkin() : base()
        {
            // A single pen instance is shared by all three border properties.
            var pen = new Pen(Brushes.Black, 1);
            AreaBorderVerticalGradientStroke = pen;
            AreaBorderHorizontalGradientStroke = pen;
            AreaBorderStroke = pen;
        }
    }
}
