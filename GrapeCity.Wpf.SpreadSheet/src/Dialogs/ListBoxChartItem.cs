/*
 * Holds one chart entry for a dialog list box: an icon, display text, a name, visibility and an
 * enabled flag.
 */
using System.Windows;
using System.Windows.Controls;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    internal class ListBoxChartItem
    {
        public ListBoxChartItem(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Leaves Name null, Visibility at Visible and Enabled false until set.
        /// </summary>
        public ListBoxChartItem()
        {
        }

        public Viewbox Icon { get; set; }
        public string Text { get; set; }
        public string Name { get; set; }
        public Visibility Visibility { get; set; }
        public bool Enabled { get; set; }
    }
}
