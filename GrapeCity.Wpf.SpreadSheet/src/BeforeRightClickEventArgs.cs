/*
 * Routed event data raised by BelnoRex before a context menu is shown. Handlers may replace
 * ContextMenu or set Cancel, and OnBeforeRightClick then returns either the menu or null.
 */
using System.Windows;
using System.Windows.Controls;

namespace GrapeCity.Wpf.SpreadSheet
{
    public sealed class BeforeRightClickEventArgs : RoutedEventArgs
    {
        internal BeforeRightClickEventArgs(BelnoRex spread, ContextMenu contextMenu)
            : base(BelnoRex.BeforeRightClickEvent, spread)
        {
            this.ContextMenu = contextMenu;
        }

        public ContextMenu ContextMenu { get; set; }

        public bool Cancel { get; set; }
    }
}
