/*
 * Plain mutable holder for a tooltip, its type, text and offsets, with internal fields and no
 * behavior.
 */
using System;
using System.Windows.Controls;

namespace GrapeCity.Wpf.SpreadSheet
{
    class TooltipEventArgs
    {
        internal ToolTip ToolTip;
        internal TooltipType Type;
        internal string Text;
        internal double HorizontalOffset;
        internal double VerticalOffset;
    }
}
