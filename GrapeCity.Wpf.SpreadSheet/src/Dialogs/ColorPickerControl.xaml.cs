/*
 * Builds a grid of selectable swatches in a ListView and tracks which one is chosen; a swatch is a
 * color, fill, icon or custom value. Initialize must run first. It picks a brush converter from
 * the type of the first source element and wraps each element in a WrapperDataBinding. It can move
 * one element to the front as a wide text item, then binds the collection to the list. Selection
 * lives in three places that the members keep in step by hand: each wrapper's IsSelected flag, the
 * ListView's SelectedIndex and the stored color source.
 */
using GrapeCity.Spreadsheet;
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Markup;
using System.Windows.Data;
using System.ComponentModel;
using System.Windows;
using Color = GrapeCity.Spreadsheet.Color;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public partial class ColorPickerControl : UserControl
    {
        /// <summary>
        /// The stored chosen color. The SelectedIndex setter, the SelectedColorSource setter and
        /// the click handler set it; ResetSelection clears it.
        /// </summary>
        private object _selectedColorSource;

        /// <summary>
        /// Raised after every ColorItem click, even when no enclosing ListViewItem is found and the
        /// selection is left unchanged.
        /// </summary>
        public event EventHandler<EventArgs> OnItemClick;

        public ColorPickerControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Initialize uses this as the brush converter only when the first source element is not a
        /// Color, indexed Color tuple, Fill or CfIcon, so it must be set before Initialize.
        /// </summary>
        public IValueConverter CustomConverter
        {
            get;
            set;
        }

        /// <summary>
        /// Created by Initialize. Most members index it without a null check, so they need
        /// Initialize to have run; ResetSelection is the exception.
        /// </summary>
        internal ObservableCollection<WrapperDataBinding> WrapperDataBindingCollection
        {
            get;
            set;
        }

        public ListView ListItem
        {
            get { return this.listView; }
        }

        public bool SpecialItemBorder
        {
            get;
            set;
        }

        public int SelectedIndex
        {
            get { return this.listView.SelectedIndex; }
            internal set
            {
                // The previous index is read before the list changes so that its wrapper can be
                // unmarked afterwards.
                int currentSelect = this.listView.SelectedIndex;
                this.listView.SelectedIndex = value;
                // An out-of-range value still reaches the ListView, but no wrapper is marked and
                // the stored color keeps its old value.
                if (value >=0 && value< WrapperDataBindingCollection.Count)
                {
                    WrapperDataBindingCollection[value].IsSelected = true;
                    _selectedColorSource = WrapperDataBindingCollection[value].ColorSource;
                }

                // The new item is marked before the old one is cleared, and the clear happens only
                // when the indices differ, so setting the current index again leaves it marked.
                if(currentSelect != value)
                {
                    if (currentSelect >= 0 && currentSelect < WrapperDataBindingCollection.Count)
                        WrapperDataBindingCollection[currentSelect].IsSelected = false;
                }

            }
        }

        /// <summary>
        /// Returns the first marked item whose color differs from the stored color. For example, if
        /// items 2 and 5 are marked and the stored color equals item 2's, it returns 5. If no such
        /// item exists, it returns -1 when isAndSelection is false and SelectedIndex otherwise.
        /// </summary>
        public int GetFirstSelected(bool isAndSelection = true)
        {
            int count = WrapperDataBindingCollection.Count;
            for (int i = 0; i < count; i++)
            {
                if (WrapperDataBindingCollection[i].IsSelected)
                {
                    if(this.SelectedColorSource != null && IsEquals(WrapperDataBindingCollection[i].ColorSource, this.SelectedColorSource))
                        continue;
                    return i;
                }
            }
            if (!isAndSelection)
                return -1;
            return this.SelectedIndex;
        }

        /// <summary>
        /// For an indexed-tuple source this yields the unwrapped Color, not the tuple; an
        /// out-of-range index gives null.
        /// </summary>
        public object GetSelected(int index)
        {

            if (index >= 0 && index < WrapperDataBindingCollection.Count)
            {
                return WrapperDataBindingCollection[index].ColorSource;
            }

            return null;
        }

        /// <summary>
        /// Only the wrapper flag changes; the ListView selection and the stored color are left as
        /// they are.
        /// </summary>
        public void Selected(int value)
        {
            if (value >= 0 && value < WrapperDataBindingCollection.Count)
            {
                WrapperDataBindingCollection[value].IsSelected = true;
            }
        }

        public void UnSelected(int value)
        {
            if (value >= 0 && value < WrapperDataBindingCollection.Count)
            {
                WrapperDataBindingCollection[value].IsSelected = false;
            }
        }

        public void UnSelected()
        {
            int count = WrapperDataBindingCollection.Count;
            for (int i = 0; i < count; i++)
            {
                WrapperDataBindingCollection[i].IsSelected = false;
            }
        }

        /// <summary>
        /// A null color never matches. The first match by IsEquals wins, and index stays -1 when
        /// nothing matches.
        /// </summary>
        public bool IsExist(object color , out int index)
        {
            index = -1;
            int count = WrapperDataBindingCollection.Count;
            for (int i = 0; i < count; i++)
            {
                if (color != null && IsEquals(WrapperDataBindingCollection[i].ColorSource, color))
                {
                    index = i;
                    return true;
                }
            }
            return false;
        }

        public Brush SelectedBrush
        {
            get;
            internal set;
        }

        public object SelectedColorSource
        {
            get { return _selectedColorSource; }
            set
            {
                // The setter makes one pass. The first match is marked, selected in the list and
                // stored with its ColorIndex. Every other item, including later duplicates, is
                // unmarked.
                bool bContains = false;
                int count = WrapperDataBindingCollection.Count;
                for (int i = 0; i < count; i++)
                {
                    if (value != null && !bContains && IsEquals(WrapperDataBindingCollection[i].ColorSource, value))
                    {
                        WrapperDataBindingCollection[i].IsSelected = true;
                        // The collection's own instance is stored rather than the passed value.
                        // For a solid Fill these can differ in fields that IsEquals ignores.
                        _selectedColorSource = WrapperDataBindingCollection[i].ColorSource;
                        this.listView.SelectedIndex = i;
                        SelectedColorIndex = WrapperDataBindingCollection[i].ColorIndex;
                        bContains = true;
                    }
                    else
                    {
                        WrapperDataBindingCollection[i].IsSelected = false;
                    }
                }

                // A null or unmatched value clears the stored color, the list selection and the
                // color index.
                if(!bContains)
                {
                    _selectedColorSource = null;
                    this.listView.SelectedIndex = -1;
                    SelectedColorIndex = -1;
                }


            }
        }

        /// <summary>
        /// Holds the palette number from an indexed-tuple source. It is 0 for items built from
        /// other source types and -1 after an unmatched SelectedColorSource.
        /// </summary>
        public int SelectedColorIndex
        {
            get;
            set;
        }

        /// <summary>
        /// Two solid fills match on PatternColor alone. A solid fill never matches a non-solid one,
        /// other fill pairs use Fill.Equals, and a Fill never matches a non-Fill. Any other value
        /// uses obj1.Equals(obj2).
        /// </summary>
        private bool IsEquals(object obj1, object obj2)
        {
            if(obj1 is Fill)
            {
                Fill fill1 = (Fill)obj1;
                if (obj2 is Fill)
                {
                    Fill fill2 = (Fill)obj2;
                    if(fill1.PatternType == PatternType.Solid)
                    {
                        if (fill2.PatternType == PatternType.Solid)
                            return fill1.PatternColor.Equals(fill2.PatternColor);
                        return false;
                    }
                    return fill1.Equals(ref fill2);
                }
                else
                    return false;
            }

            return obj1.Equals(obj2);
        }

        public void Initialize<T>(BelnoRex spread, T[] colorSource, bool isVerticalDirection = false, int itemPerGroup = 10, double itemWidth = 26.0, double itemHeight = 18.0, double horizontalPadding = 3.0, double verticalPadding = 3.0, 
                double rowGap = 0.0, double columnGap = 0.0, int specialItemIndex = -1, double specialItemWidth = 0, double specialItemHeight = 0, string specialItem = "", int selectedIndex = -1, bool specialItemBorder = false, 
                bool itemBorder = false, bool mergeBorderUpdown = false, bool contentBorder = false,  IValueConverter textTipConver = null)
        {
            ContentDataType contentDataType = ContentDataType.Undefined;
            SpecialItemBorder = specialItemBorder;

            // The converter is chosen from the first element alone, so the array is expected to
            // hold one element type; an empty array leaves both converters unchanged.
            if (colorSource.Length > 0)
            {
                T compareObj = colorSource[0];
                if (compareObj is Tuple<Int32, Color> || compareObj is Color)
                {
                    contentDataType = ContentDataType.Color;
                    ((WrapConverter)base.Resources["ConverterToBrush"]).Converter = spread.SharedObjects.BrushConverter;
                }
                else if (compareObj is Fill)
                {
                    contentDataType = ContentDataType.Color;
                    ((WrapConverter)base.Resources["ConverterToBrush"]).Converter = spread.SharedObjects.FillConverter;
                }
                else if (compareObj is CfIcon)
                {
                    contentDataType = ContentDataType.CFIcon;
                    CFIconConverter iconConver = new CFIconConverter();
                    iconConver.SharedObject = spread.SharedObjects;
                    // Casting each value to int before the sum truncates it. With an item height
                    // of 18 and a vertical padding of 3, icons are 12 high.
                    iconConver.ItemHeigth = (int)itemHeight - 2 * (int)verticalPadding;
                    ((WrapConverter)base.Resources["ConverterToBrush"]).Converter = iconConver;
                }
                else
                {
                    contentDataType = ContentDataType.Color;
                    ((WrapConverter)base.Resources["ConverterToBrush"]).Converter = CustomConverter;
                }

                if(textTipConver != null)
                    ((WrapConverter)base.Resources["TextTipConver"]).Converter = textTipConver;
            }


            WrapperDataBindingCollection = new ObservableCollection<WrapperDataBinding>();
            for (int i = 0; i < colorSource.Length; i++)
            {
                // The special element is left out here and inserted at position 0 later. Elements
                // after it then keep their source index, while elements before it move up by one.
                if(specialItemIndex == i) continue;
                // The group test uses the source index. With 10 per group, elements 9, 19 and so
                // on get no right gap. rowGap becomes each item's right margin and columnGap its
                // bottom margin.
                WrapperDataBindingCollection.Add(new WrapperDataBinding(colorSource[i], mergeBorderUpdown,
                    new Size(itemWidth, itemHeight), spread, horizontalPadding, verticalPadding, i % itemPerGroup == (itemPerGroup - 1) ? 0.0 : rowGap, 
                    columnGap, contentBorder, itemBorder, (i == selectedIndex), contentDataType));
            }

            // The first itemPerGroup items get an open bottom and the last itemPerGroup items an
            // open top. The rows between keep the constructor's side-only border, so each column
            // draws as one box. With 50 items and 10 per group, items 0–9 and 40–49 change. If
            // there are fewer items than a group, both loops cover every item and the open-top
            // border set last wins.
            if(mergeBorderUpdown)
            {
                int cntW = System.Math.Min(itemPerGroup, WrapperDataBindingCollection.Count);
                for (int i = 0; i < cntW; i++)
                {
                    WrapperDataBindingCollection[i].Border = new Thickness(1, 1, 1, 0);
                }

                int minW = WrapperDataBindingCollection.Count - itemPerGroup - 1;
                for (int i = WrapperDataBindingCollection.Count - 1; i > minW; i--)
                {
                    WrapperDataBindingCollection[i].Border = new Thickness(1, 0, 1, 1);
                }
            }
           

            // The special item is added after the border pass, so that pass never reshapes it. It
            // always has no content border and shows the specialItem text.
            if(specialItemIndex != -1)
            {
                this.Width = specialItemWidth + 2;
                WrapperDataBindingCollection.Insert(0, new WrapperDataBinding(colorSource[specialItemIndex], mergeBorderUpdown,
                  new Size(specialItemWidth, specialItemHeight), spread, horizontalPadding, verticalPadding, rowGap, columnGap, false, itemBorder, (specialItemIndex == selectedIndex),
                  ContentDataType.Text, specialItem));
            }
            else
            {
                // The width is the items plus their right gaps: 10 × 26 + 10 × 0 = 260 with the
                // defaults.
                this.Width = itemPerGroup * itemWidth + itemPerGroup * rowGap;
            }

            // Each call replaces the collection, which drops any earlier selection flags.
            this.listView.ItemsSource = WrapperDataBindingCollection;
            // Bindings in the control's markup then resolve against this instance.
            this.DataContext = this;
        }

        /// <summary>
        /// SelectedColorIndex is left unchanged here.
        /// </summary>
        public void ResetSelection()
        {
            if (WrapperDataBindingCollection != null)
            {
                int count = WrapperDataBindingCollection.Count;
                for (int i = 0; i < count; i++)
                {
                    WrapperDataBindingCollection[i].IsSelected = false;
                }
            }
            this.listView.SelectedIndex = -1;
            this._selectedColorSource = null;
        }

        /// <summary>
        /// The enclosing row's wrapper is found through the visual tree. After the reset, only the
        /// wrapper flag, the stored color and SelectedColorIndex are set, so the ListView's own
        /// SelectedIndex stays -1.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private void colorItemClick(object sender, RoutedEventArgs e)
        {
            ColorItem item = sender as ColorItem;
            ListViewItem listViewItem = GetAncestorOfType(item);
            if (listViewItem != null)
            {
                ResetSelection();
                WrapperDataBinding Wrapper = listViewItem.Content as WrapperDataBinding;
                Wrapper.IsSelected = true;
                _selectedColorSource = Wrapper.ColorSource;
                SelectedColorIndex = Wrapper.ColorIndex;
            }
            if (OnItemClick != null)
                OnItemClick(this, new EventArgs());
        }

        /// <summary>
        /// Walks up parents recursively and returns the first ListViewItem, or null once the root
        /// is passed.
        /// </summary>
        private ListViewItem GetAncestorOfType(System.Windows.FrameworkElement child)
        {
            var parent = VisualTreeHelper.GetParent(child);

            if (parent != null && !(parent is ListViewItem))
                return GetAncestorOfType((System.Windows.FrameworkElement)parent);

            return (ListViewItem)parent;
        }
    }

    /// <summary>
    /// View model for one swatch, holding its source value, sizes, border, margin, converter and
    /// selection flag.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    internal class WrapperDataBinding:INotifyPropertyChanged
    {
        public object ColorSource
        {
            get;
            set;
        }

        public Thickness Border
        {
            get;
            set;
        }
        public double ItemWidth
        {
            get;
            set;
        }
        public double ItemHeight
        {
            get;
            set;
        }
        public object ColorConverter
        {
            get;
            set;
        }

        public Thickness Margin
        {
            get;
            set;
        }

        private ContentDataType _contentDataType;
        public int ColorIndex
        {
            get;
            set;
        }
        public double ContentItemWidth
        {
            get;
            set;
        }
        public double ContentItemHeight
        { 
            get;
            set;
        }

        public double ContentBorderThickness { get; set; }

        /// <summary>
        /// Exposes the enum as an int.
        /// </summary>
        public int ContentDataType
        {
            get { return (int)_contentDataType; }
        }

        public string SpecialItemContent
        {
            get;
            set;
        }

        /// <summary>
        /// Setting this always notifies with a null property name, which WPF treats as a change of
        /// every property, even when the value is unchanged.
        /// </summary>
        private bool _isSelected;
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(null));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private WrapperDataBinding()
        { }

        public WrapperDataBinding(object colorSource, bool mergeBorderUpdown, Size itemSize, BelnoRex spread, double hPadding, double vPadding,
            double rowGap, double columnGap, bool contentHasBorder, bool itemBorder, bool isSelected, ContentDataType contentDataType, string specialItemContent = "")
        {
            ContentBorderThickness = contentHasBorder ? 1 : 0;
            this._contentDataType = contentDataType;
            // An indexed tuple is unwrapped: Item1 goes to ColorIndex and Item2 to ColorSource.
            // Any other source leaves ColorIndex at 0.
            Tuple<Int32, Color> indexedColor = colorSource as Tuple<Int32, Color>;
            if (indexedColor != null)
            {
                ColorIndex = indexedColor.Item1;
                ColorSource = indexedColor.Item2;
            }
            else
            {
                ColorSource = colorSource;
            }

            if (itemBorder)
            {
                // When borders are merged, only the sides are drawn here; Initialize then adds the
                // top and bottom edges to the first and last rows.
                if (mergeBorderUpdown)
                {
                    Border = new Thickness(1, 0, 1, 0);
                }
                else
                {
                    Border = new Thickness(1, 1, 1, 1);
                }
            }
            else
            {
                Border = new Thickness(0, 0, 0, 0);
            }

            ItemWidth = itemSize.Width;
            ItemHeight = itemSize.Height;
            // The content area is the item size minus padding on both sides, so 26 × 18 with a
            // padding of 3 gives 20 × 12.
            ContentItemWidth = (itemSize.Width - hPadding * 2);
            ContentItemHeight = (itemSize.Height - vPadding * 2);
            SpecialItemContent = specialItemContent;
            IsSelected = isSelected;

            // This also holds for an unwrapped tuple, because ColorSource is then its Color.
            // Fills, icons and custom values get no color converter.
            if (ColorSource is Color)
            {
                this.ColorConverter = spread.SharedObjects.ColorConverter;
            }
            else
            {
                this.ColorConverter = null;
            }

            Margin = new Thickness(0, 0, rowGap, columnGap);
        }
    }

}
