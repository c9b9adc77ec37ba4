/*
 * A WPF 3D model visual that carries the spreadsheet drawing Shape it renders, shown in the
 * debugger by that shape.
 */
using GrapeCity.Spreadsheet.Drawing;
using System.Windows;
using System.Windows.Media.Media3D;

namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Shapes
{
    [System.Diagnostics.DebuggerDisplay("{Shape}")]
    class ShapeVisual3D : ModelVisual3D
    {
        internal ShapeVisual3D(Shape shape)
        {
            Shape = shape;
        }

        internal Shape Shape { get; set; }
    }
}
