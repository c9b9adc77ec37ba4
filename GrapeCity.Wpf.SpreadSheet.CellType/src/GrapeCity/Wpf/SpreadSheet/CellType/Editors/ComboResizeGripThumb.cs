/*
 * Overrides the default style key with this type's own, so WPF looks up a theme style for this
 * thumb instead of reusing the base ResizeGripThumb style.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    class ComboResizeGripThumb : ResizeGripThumb
    {
        static ComboResizeGripThumb()
        {
            Type key = typeof(ComboResizeGripThumb);
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(key, new FrameworkPropertyMetadata(key));
        }

        public ComboResizeGripThumb()
        {
        }
    }
}
