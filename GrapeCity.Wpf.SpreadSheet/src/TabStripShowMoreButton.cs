/*
 * A "..." button for the sheet tab strip that never takes focus or a tab stop; IsMoreOnLeft is a
 * plain flag with no behavior of its own here.
 */
using System.Windows;
using System.Windows.Controls;
using GrapeCity.Spreadsheet;
using System.Windows.Markup;
using System.Windows.Controls.Primitives;

namespace GrapeCity.Wpf.SpreadSheet
{
    internal class TabStripShowMoreButton : Button
    {
        public bool IsMoreOnLeft { get; set; }

        public TabStripShowMoreButton()
            : base()
        {
            this.IsTabStop = false;
            this.Focusable = false;
            this.Content = "...";
        }
    }
}
