/*
 * Supplies drag data for dragging out of an ItemsControl and removes that data from the control's
 * items when RemoveDataFromSource is called. Data is computed on first read. It is a snapshot
 * array of the selection when the source is a MultiSelector or ListBox with a selection, otherwise
 * the single item whose container holds OriginalDragSource. The cached value is cleared when the
 * drag completes, so the next drag computes it afresh.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Collections;

namespace DevComponents.WPF.Controls
{
    public class ItemsControlDragHandler : DragHandler
    {
        /// <summary>
        /// Cached drag payload; null means not computed yet, so the Data getter calls SetData again
        /// on each read until an item is found.
        /// </summary>
        private object _Data;

        public override object Data
        {
            get
            {
                if (_Data == null)
                    SetData();
                return _Data;
            }
        }

        /// <summary>
        /// Container of the dragged item; set only by the fallback in SetData, and left unchanged
        /// when the data comes from a selection.
        /// </summary>
        public UIElement DataContainer
        {
            get;
            private set;
        }

        protected override void OnDragComplete()
        {
            // Forget the data we were managing
            _Data = null;

            // Let the base do its thing
            base.OnDragComplete();
        }

        protected override void RemoveDataFromSource()
        {
            ItemsControl ic = (ItemsControl)DragSource;

            // A string is an IEnumerable of characters, so it is excluded here and removed as a
            // single item.
            if (Data is IEnumerable && !(Data is string))
            {
                // Remove each item in the new collection from the source
                foreach (object item in (IEnumerable)Data)
                    RemoveItemFromSource(ic, item);
            }
            else
            {
                // Remove only the individual item from the source
                RemoveItemFromSource(ic, Data);
            }
        }

        /// <summary>
        /// Removes from ItemsSource when that is an IList, otherwise from the control's Items; the
        /// Contains check makes an item that is no longer present a no-op.
        /// </summary>
        private static void RemoveItemFromSource(ItemsControl itemsControl, object data)
        {
            if (!(itemsControl.ItemsSource is IList listSource))
                listSource = itemsControl.Items;

            if (listSource.Contains(data))
                listSource.Remove(data);
        }

        /// <summary>
        /// Multiple selection is checked first for MultiSelector, then for ListBox, which derives
        /// from Selector rather than MultiSelector and so needs its own branch. The selection is
        /// copied into an array so that removing items, which can change the selection, does not
        /// alter the collection being removed.
        /// </summary>
        private void SetData()
        {
            // Initialize data to the default
            ItemsControl itemsControl = (ItemsControl)DragSource;

            // Ensure it's actually a MultiSelector that we're working with
            if (itemsControl is MultiSelector)
            {
                MultiSelector multiselector = (MultiSelector)itemsControl;
                
                if (multiselector.SelectedItems != null 
                    && multiselector.SelectedItems.Count > 0)
                {
                    object[] items = new object[multiselector.SelectedItems.Count];
                    multiselector.SelectedItems.CopyTo(items, 0);

                    // Begin managing the data
                    _Data = items;
                    return;
                }
            }

            // If it IS a ListBox
            if (itemsControl is ListBox)
            {
                ListBox listBox = (ListBox)itemsControl;

                if (listBox.SelectedItems != null
                    && listBox.SelectedItems.Count > 0)
                {
                    object[] items = new object[listBox.SelectedItems.Count];
                    listBox.SelectedItems.CopyTo(items, 0);

                    // Begin managing the data
                    _Data = items;
                    return;
                }
            }

            DataContainer = itemsControl.ContainerFromElement(OriginalDragSource) as UIElement;
            if (DataContainer == null)
                return;

            _Data = itemsControl.ItemContainerGenerator.ItemFromContainer(DataContainer);
        }
    }
}
