/*
 * A drop-down chart picker: seven list boxes group chart types (column, bar, line, area, pie, XY
 * scatter, radar), and each item is identified by its Name. The SelectedChart string is the single
 * selection across all of them. Setting it clears every list, selects the item whose name matches
 * ignoring case, and raises the bubbling SelectedChartChanged event. A selection made by the user
 * also raises ItemClicked. Mouse movement and arrow keys only move a hovered item name while the
 * committed selection is restored, so Enter is what commits the hovered item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Resources;
using System.Reflection;

namespace GrapeCity.Wpf.SpreadSheet.Controls
{
    /// <summary>
    /// Interaction logic for ComboChartInsertControl.xaml
    /// </summary>
    internal partial class ComboChartInsertControl : UserControl
    {
        /// <summary>
        /// Bubbling event raised by the SelectedChart setter whenever the value changes ignoring
        /// case, including the transient null set during arrow-key handling.
        /// </summary>
        public static readonly RoutedEvent SelectedChartChangedEvent = EventManager.RegisterRoutedEvent("ComboSelectedChartChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ComboChartInsertControl));

        /// <summary>
        /// Committed chart name; it is null until first set and is matched against ListBoxItem.Name
        /// ignoring case.
        /// </summary>
        private string _selectedChart;
        /// <summary>
        /// True while this control itself changes selection or focus, so ListBox_SelectionChanged
        /// ignores the events that result.
        /// </summary>
        private bool _selectionChanging;
        /// <summary>
        /// Name of the item last hovered by the mouse or reached with arrow keys. Enter commits it
        /// and any other non-arrow key clears it. When it is null or empty, keyboard navigation
        /// starts from SelectedChart.
        /// </summary>
        private string _mouseHoverItem;
        /// <summary>
        /// Supplies both the group labels and the tooltip text; tooltip text is looked up with the
        /// key "Charts." plus the item name.
        /// </summary>
        private ResourceManager resourceManager
        {
            get
            {
                return UI.ResourceManagers.InsertChart;
            }
        }

        public ComboChartInsertControl()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because the labels it fills are created there.
            LoadResource();
        }

        private void LoadResource()
        {
            lblColumn.Content = resourceManager.GetString("Column");
            lblBar.Content = resourceManager.GetString("Bar");
            lblLine.Content = resourceManager.GetString("Line");
            lblArea.Content = resourceManager.GetString("Area");
            lblPie.Content = resourceManager.GetString("Pie");
            lblScatter.Content = resourceManager.GetString("XYScatter");            
            lblRadar.Content = resourceManager.GetString("Radar");            
        }


        public void RaiseSelectedChartChanged()
        {
            this.RaiseEvent(new RoutedEventArgs(SelectedChartChangedEvent, this));
        }
        public event RoutedEventHandler SelectedChartChanged
        {
            add { this.AddHandler(SelectedChartChangedEvent, value); }
            remove { this.RemoveHandler(SelectedChartChangedEvent, value); }
        }


        /// <summary>
        /// Bubbling event that this control raises only for user commits: a selection the user
        /// makes in a list, or Enter on the hovered item. Assigning SelectedChart in code does not
        /// raise it.
        /// </summary>
        public static readonly RoutedEvent ItemClickedEvent = EventManager.RegisterRoutedEvent("ItemClicked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ComboChartInsertControl));

        public void RaiseItemClicked()
        {
            this.RaiseEvent(new RoutedEventArgs(ItemClickedEvent, this));
        }

        public event RoutedEventHandler ItemClicked
        {
            add { this.AddHandler(ItemClickedEvent, value); }
            remove { this.RemoveHandler(ItemClickedEvent, value); }
        }


        public string SelectedChart
        {
            get
            {
                return _selectedChart;
            }
            set
            {
                // Because case is ignored, assigning "pie" while "Pie" is stored does nothing, and
                // the stored casing is kept. Null compared with null counts as equal.
                if (string.Compare(_selectedChart, value, StringComparison.InvariantCultureIgnoreCase) != 0)
                {
                    // unselect all
                    lsbColumn.UnselectAll();
                    lsbBar.UnselectAll();
                    lsbLine.UnselectAll();
                    lsbArea.UnselectAll();
                    lsbPie.UnselectAll();
                    lsbXYScatter.UnselectAll();
                    lsbRadar.UnselectAll();
                    // Stored before the lookup, so a name that matches no item still becomes
                    // SelectedChart, with every list left unselected.
                    _selectedChart = value;

                    // select item
                    ListBox listBox = null;
                    ListBoxItem selectedItem = GetSelectedItem(value, out listBox);
                    // listBox stays null for a null or unknown name.
                    if (listBox != null)
                    {
                        listBox.SelectedItem = selectedItem;
                    }

                    RaiseSelectedChartChanged();
                }
            }
        }

        /// <summary>
        /// Tries the lists in the order area, bar, column, line, pie, radar, XY scatter and returns
        /// the first match. The out parameter receives the list that owns the match, or null.
        /// </summary>
        private ListBoxItem GetSelectedItem(string name, out ListBox listBox)
        {
            ListBoxItem item = null;
            listBox = null;

            if ((item = GetSelectedItem(lsbArea, name)) != null)
            {
                listBox = lsbArea;
            }
            else if ((item = GetSelectedItem(lsbBar, name)) != null)
            {
                listBox = lsbBar;
            }
            else if ((item = GetSelectedItem(lsbColumn, name)) != null)
            {
                listBox = lsbColumn;
            }
            else if ((item = GetSelectedItem(lsbLine, name)) != null)
            {
                listBox = lsbLine;
            }
            else if ((item = GetSelectedItem(lsbPie, name)) != null)
            {
                listBox = lsbPie;
            }
            else if ((item = GetSelectedItem(lsbRadar, name)) != null)
            {
                listBox = lsbRadar;
            }
            else if ((item = GetSelectedItem(lsbXYScatter, name)) != null)
            {
                listBox = lsbXYScatter;
            }
            return item;
        }

        /// <summary>
        /// Linear scan that compares each item's Name ignoring case and returns null when nothing
        /// matches or the list is empty. Every entry in Items is cast to ListBoxItem.
        /// </summary>
        private ListBoxItem GetSelectedItem(ListBox listBox, string chartName)
        {
            for (int i = 0, size = listBox.Items.Count; i < size; i++)
            {
                if (string.Compare(((ListBoxItem)listBox.Items[i]).Name, chartName, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    return ((ListBoxItem)listBox.Items[i]);
                }
            }

            return null;
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Deselections, such as those caused by UnselectAll in the setter, carry no added
            // items and are ignored. So are events raised while this control is moving selection
            // itself.
            if (e.AddedItems.Count <= 0 || _selectionChanging)
            {
                return;
            }

            _selectionChanging = true;
            ListBoxItem selectedItem = (ListBoxItem)e.AddedItems[0];
            // 避免触发点击两次
            if (string.Compare(SelectedChart, selectedItem.Name, StringComparison.InvariantCultureIgnoreCase) != 0)
            {
                // When the setter is called from outside, it sets listBox.SelectedItem and this
                // handler then runs with SelectedChart already equal, so no ItemClicked is raised.
                // Only a genuine user pick gets here.
                SelectedChart = selectedItem.Name;
                RaiseItemClicked();
            }

            _selectionChanging = false;
        }

        /// <summary>
        /// Hit-tests each generated container against the pointer. The first one whose bounds
        /// contain it gets a new tooltip and keyboard focus, and becomes the hover item. Items
        /// without a generated container are skipped. Pointing at empty space keeps the previous
        /// hover.
        /// </summary>
        private void ListBox_MouseMove(object sender, MouseEventArgs e)
        {
            ListBox listBox = (ListBox)sender;
            for (int i = 0; i < listBox.Items.Count; i++)
            {
                ListBoxItem listBoxItem = listBox.ItemContainerGenerator.ContainerFromIndex(i) as ListBoxItem;
                if (listBoxItem != null)
                {
                    if (System.Windows.Media.VisualTreeHelper.GetDescendantBounds(listBoxItem).Contains(e.GetPosition(listBoxItem)))
                    {
                        listBoxItem.ToolTip = new EnhancedToolTip()
                        {
                            Content = resourceManager.GetString("Charts." + listBoxItem.Name),
                        };
                        listBoxItem.Focus();
                        this._mouseHoverItem = listBoxItem.Name;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Runs before the child list boxes see the key, and e.Handled is set before the base call.
        /// Arrow keys marked handled here never reach the ListBox's own navigation.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            ProcessKeyDown(this, e);
            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// Public so the gallery can forward key presses received by its own element.
        /// </summary>
        [Obfuscation(Exclude = true)]
        public void ProcessKeyDown(object sender, KeyEventArgs e)
        {
            // keyboard interactions
            ListBox listBox;
            // Navigation starts from the hovered item if there is one, otherwise from the
            // committed selection. If neither names an item, listBox is null and arrow keys do
            // nothing.
            ListBoxItem selectedItem = GetSelectedItem(string.IsNullOrEmpty(_mouseHoverItem) ? SelectedChart : _mouseHoverItem, out listBox);

            string current = SelectedChart;
            switch (e.Key)
            {
                case Key.Up:
                case Key.Down: // up, down, should change the focus line.
                    // Fixed top-to-bottom order of the groups for Up/Down; this is not the search
                    // order used by GetSelectedItem.
                    List<ListBox> listBoxList = new List<ListBox>() { lsbColumn, lsbBar, lsbLine, lsbArea, lsbPie, lsbXYScatter, lsbRadar };
                    if (listBox == null)
                    {
                        break;
                    }
                    int index = listBoxList.IndexOf(listBox);
                    switch (e.Key)
                    {
                        case Key.Up:
                            // Up from the first group keeps the current item. Otherwise it lands
                            // on the last item of the previous group, e.g. from any bar item Up
                            // moves to the last column item.
                            if (index > 0)
                            {
                                listBox = listBoxList[index - 1];
                                selectedItem = (ListBoxItem)listBox.Items[listBox.Items.Count - 1];
                            }                            
                            break;
                        case Key.Down:
                            if (index >= 0 && index < listBoxList.Count - 1)
                            {
                                listBox = listBoxList[index + 1];
                                selectedItem = (ListBoxItem)listBox.Items[0];
                            }                            
                            break;
                    }
                    // Clearing and then restoring `current` removes any highlight that focusing
                    // might leave while keeping the committed chart unchanged. Listeners of
                    // SelectedChartChanged see null and then the restored value.
                    SelectedChart = null;
                    this._mouseHoverItem = selectedItem.Name;
                    // Any SelectionChanged raised by focusing the item is ignored, so moving with
                    // arrows never commits.
                    _selectionChanging = true;
                    selectedItem.Focus();
                    _selectionChanging = false;
                    e.Handled = true;
                    SelectedChart = current;
                    break;
                case Key.Left:
                case Key.Right: // left, right, should change the selected item.
                    if (listBox == null)
                    {
                        break;
                    }
                    // Left/Right stay inside the current group. Left at index 0 and Right at the
                    // last index keep the same item; there is no wrap to another group.
                    int listBoxIndex = listBox.Items.IndexOf(selectedItem);
                    switch (e.Key)
                    {
                        case Key.Left:
                            if (listBoxIndex > 0)
                            {
                                selectedItem = (ListBoxItem)listBox.Items[listBoxIndex - 1];
                            }
                            break;
                        case Key.Right:
                            if (listBoxIndex >= 0 && listBoxIndex < listBox.Items.Count - 1)
                            {
                                selectedItem = (ListBoxItem)listBox.Items[listBoxIndex + 1];
                            }
                            break;
                    }
                    SelectedChart = null;
                    this._mouseHoverItem = selectedItem.Name;
                    _selectionChanging = true;
                    selectedItem.Focus();
                    _selectionChanging = false;
                    e.Handled = true;
                    SelectedChart = current;
                    break;
                case Key.Enter:
                    // Without a hover item, Enter does nothing and is not marked handled.
                    if (!string.IsNullOrEmpty(_mouseHoverItem))
                    {
                        SelectedChart = _mouseHoverItem;
                        RaiseItemClicked();
                        this._mouseHoverItem = null;
                    }                    
                    break;
                default:
                    // Any other key drops the hover, so the next arrow key starts again from the
                    // committed selection.
                    this._mouseHoverItem = null;
                    break;
            }
        }
    }
}
