/*
 * Keeps the list from being left with nothing selected: a change that only removes items puts the
 * first removed item back instead of clearing it.
 */
using System.Windows.Controls;
using System.Windows;
using GrapeCity.Wpf.SpreadSheet.UI;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    class CustomListview : ListView
    {
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            if(e.AddedItems.Count > 0)
                base.OnSelectionChanged(e);
            else
            {
                this.SelectedItem = e.RemovedItems[0];
                e.Handled = true;
            }
        }
    }
}
