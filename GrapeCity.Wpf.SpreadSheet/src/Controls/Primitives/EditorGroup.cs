/*
 * Lays out its child elements in one horizontal row and tracks which child editor has keyboard
 * focus. Measuring sums the rounded-up child widths plus spacing, and takes the tallest child as
 * the height. Arranging runs in three passes. Left, centred and non-FrameworkElement children flow
 * from the left edge. Right-aligned children are packed against the right edge. Stretch children
 * then split whatever width lies between those two runs. The Items collection is the single store
 * that layout, the visual and logical child overrides, and the focus helpers all read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace GrapeCity.Wpf.SpreadSheet.Controls.Primitives
{
    /// <summary>
    /// Child elements written inside the tag in XAML are added to Items.
    /// </summary>
    [ContentProperty("Items"), DesignTimeVisible(false)]
    internal class EditorGroup : EditorElement
    {
        /// <summary>
        /// Gap in device-independent units added after each child when measuring, and between
        /// children when arranging.
        /// </summary>
        public static readonly DependencyProperty HorizontalItemSpacingProperty;
        /// <summary>
        /// Only children that are not FrameworkElements are placed by this value. FrameworkElement
        /// children use their own VerticalAlignment, and Stretch children simply get the full
        /// height.
        /// </summary>
        public static readonly DependencyProperty VerticalContentAlignmentProperty;
        public static readonly DependencyProperty HorizonalContentAlignmentProperty;

        /// <summary>
        /// Created on first access through InternalItems; stays null until then.
        /// </summary>
        private UIElementCollection _Items;

        [DefaultValue(1), Bindable(true)]
        public double HorizontalItemSpacing
        {
            get { return (double)(base.GetValue(EditorGroup.HorizontalItemSpacingProperty)); }
            set { base.SetValue(EditorGroup.HorizontalItemSpacingProperty, value); }
        }

        [Category("Layout"), Bindable(true)]
        public VerticalAlignment VerticalContentAlignment
        {
            get { return (VerticalAlignment)(base.GetValue(EditorGroup.VerticalContentAlignmentProperty)); }
            set { base.SetValue(EditorGroup.VerticalContentAlignmentProperty, value); }
        }

        [Category("Layout"), Bindable(true)]
        public HorizontalAlignment HorizonalContentAlignment
        {
            get { return (HorizontalAlignment)(base.GetValue(EditorGroup.HorizonalContentAlignmentProperty)); }
            set { base.SetValue(EditorGroup.HorizonalContentAlignmentProperty, value); }
        }

        static EditorGroup()
        {
            // Spacing changes the desired width, so it needs a new measure; the alignments only
            // move children, so a new arrange is enough.
            FrameworkPropertyMetadataOptions metadataOptions = FrameworkPropertyMetadataOptions.AffectsMeasure;

            EditorGroup.HorizontalItemSpacingProperty = DependencyProperty.Register("HorizontalItemSpacing", typeof(double),
                typeof(EditorGroup), new FrameworkPropertyMetadata(1d, metadataOptions));

            EditorGroup.VerticalContentAlignmentProperty = DependencyProperty.Register("VerticalContentAlignment", typeof(VerticalAlignment),
                typeof(EditorGroup), new FrameworkPropertyMetadata(VerticalAlignment.Center, FrameworkPropertyMetadataOptions.AffectsArrange));

            EditorGroup.HorizonalContentAlignmentProperty = DependencyProperty.Register("HorizonalContentAlignment", typeof(HorizontalAlignment),
                typeof(EditorGroup), new FrameworkPropertyMetadata(HorizontalAlignment.Left, FrameworkPropertyMetadataOptions.AffectsArrange));
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public UIElementCollection Items
        {
            get
            {
                return InternalItems;
            }
        }

        /// <summary>
        /// Lazily builds the collection with this group as its logical parent, so Items, layout and
        /// the child overrides all share one instance.
        /// </summary>
        protected internal UIElementCollection InternalItems
        {
            get
            {
                if (null == this._Items)
                {
                    this._Items = this.CreateUIElementCollection(this);
                }

                return this._Items;
            }
        }

        /// <summary>
        /// The collection is constructed with this group as visual parent. Adding to it therefore
        /// attaches children to this element's visual tree, which VisualChildrenCount and
        /// GetVisualChild depend on.
        /// </summary>
        protected virtual UIElementCollection CreateUIElementCollection(FrameworkElement logicalParent)
        {
            return new UIElementCollection(this, logicalParent);
        }

        /// <summary>
        /// Example: children 10.2 and 20 wide with spacing 1 give a width of 11 + 1 + 20 + 1 = 33.
        /// Spacing follows every child, including the last, and the height is the largest
        /// rounded-up child height.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            Size size = new Size();

            UIElementCollection items = this.Items;
            double itemSpacing = this.HorizontalItemSpacing;

            foreach (UIElement item in items)
            {
                // Each child is offered the full available size, not the width left over by
                // earlier children.
                item.Measure(availableSize);
                size.Width += (Math.Ceiling(item.DesiredSize.Width) + itemSpacing);
                size.Height = Math.Max(size.Height, Math.Ceiling(item.DesiredSize.Height));
            }

            return size;
        }

        /// <summary>
        /// Example: width 100, spacing 1, a 20-wide Left child, a 30-wide Right child and one
        /// Stretch child. The Left child sits at 0 and itemStart becomes 21. The Right child sits
        /// at 70 and rightStart becomes 69. The Stretch child gets (69 - 21 - 1) / 1 = 47 and sits
        /// at 21.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            UIElementCollection items = this.Items;
            double itemSpacing = this.HorizontalItemSpacing;
            double itemStart = 0d;
            VerticalAlignment verticalAlignment = this.VerticalContentAlignment;
            List<FrameworkElement> ltrItems = new List<FrameworkElement>();
            List<FrameworkElement> fillItems = new List<FrameworkElement>();

            foreach (UIElement item in items)
            {
                // Collapsed children get no slot and add no spacing here.
                if (item.Visibility == Visibility.Collapsed)
                    continue;
                VerticalAlignment itemVerticalAlignment = verticalAlignment;
                Size itemSize = item.DesiredSize;
                double itemTop;

                if (item is FrameworkElement)
                {
                    FrameworkElement fe = item as FrameworkElement;
                    if (fe.VerticalAlignment == VerticalAlignment.Stretch)
                        itemSize.Height = finalSize.Height;
                    else
                        itemVerticalAlignment = fe.VerticalAlignment;

                    // Right and Stretch children are only collected in this pass and placed
                    // afterwards, so they never advance itemStart.
                    if (fe.HorizontalAlignment == HorizontalAlignment.Right)
                    {
                        ltrItems.Add(fe);
                        continue;
                    }
                    else if (fe.HorizontalAlignment == HorizontalAlignment.Stretch)
                    {
                        fillItems.Add(fe);
                        continue;
                    }
                }

                // Centred by default, then overridden below for Top, Bottom or Stretch.
                itemTop = (finalSize.Height - itemSize.Height) / 2;

                if (itemVerticalAlignment == VerticalAlignment.Top)
                    itemTop = 0;
                else if (itemVerticalAlignment == VerticalAlignment.Bottom)
                    itemTop = (finalSize.Height - itemSize.Height);
                else if (itemVerticalAlignment == VerticalAlignment.Stretch)
                {
                    itemTop = 0;
                    itemSize.Height = finalSize.Height;
                }

                // Widths are rounded up to match the Math.Ceiling used in MeasureOverride.
                Rect itemRect = new Rect(itemStart, itemTop, Math.Ceiling(itemSize.Width), itemSize.Height);
                item.Arrange(itemRect);

                itemStart += itemRect.Width + itemSpacing;
            }

            double rightStart = finalSize.Width;

            if (ltrItems.Count > 0)
            {
                // Walks backwards so the last Right child ends up rightmost, which keeps their
                // left-to-right order the same as in Items.
                int startIndex = ltrItems.Count - 1;

                for (int i = startIndex; i >= 0; i--)
                {
                    FrameworkElement ltrItem = ltrItems[i];
                    Size ltrSize = ltrItem.DesiredSize;
                    VerticalAlignment ltrVerticalAlignment = verticalAlignment;

                    if (ltrItem.VerticalAlignment == VerticalAlignment.Stretch)
                        ltrSize.Height = finalSize.Height;
                    else
                        ltrVerticalAlignment = ltrItem.VerticalAlignment;

                    double ltrTop = (finalSize.Height - ltrSize.Height) / 2;

                    if (ltrVerticalAlignment == VerticalAlignment.Top)
                        ltrTop = 0;
                    else if (ltrVerticalAlignment == VerticalAlignment.Bottom)
                        ltrTop = (finalSize.Height - ltrSize.Height);
                    else if (ltrVerticalAlignment == VerticalAlignment.Stretch)
                    {
                        ltrTop = 0;
                        ltrSize.Height = finalSize.Height;
                    }

                    // Moves the cursor left by the child's width before placing it, then by the
                    // spacing afterwards. rightStart ends just left of the leftmost Right child.
                    rightStart -= ltrSize.Width;
                    Rect ltrRect = new Rect(rightStart, ltrTop, Math.Ceiling(ltrSize.Width), ltrSize.Height);
                    ltrItem.Arrange(ltrRect);

                    rightStart -= itemSpacing;
                }
            }

            if (fillItems.Count > 0)
            {
                // The free span is divided equally, with a floor of 4 per child. If the left and
                // right runs already overlap, the Stretch children may extend past rightStart.
                double fillWidth = Math.Max(4, (rightStart - itemStart - fillItems.Count * itemSpacing) / fillItems.Count);

                foreach (FrameworkElement fillItem in fillItems)
                {
                    Size fillSize = fillItem.DesiredSize;
                    // Stretch children use only their own VerticalAlignment; the group's
                    // VerticalContentAlignment is not consulted.
                    double fillItemTop = (finalSize.Height - fillSize.Height) / 2;

                    if (fillItem.VerticalAlignment == VerticalAlignment.Top)
                        fillItemTop = 0;
                    else if (fillItem.VerticalAlignment == VerticalAlignment.Bottom)
                        fillItemTop = (finalSize.Height - fillSize.Height);
                    else if (fillItem.VerticalAlignment == VerticalAlignment.Stretch)
                    {
                        fillItemTop = 0;
                        fillSize.Height = finalSize.Height;
                    }

                    // Stretch children continue from where the left-aligned run ended, in Items
                    // order.
                    Rect fillRect = new Rect(itemStart, fillItemTop, Math.Ceiling(fillWidth), fillSize.Height);
                    fillItem.Arrange(fillRect);

                    itemStart += fillRect.Width + itemSpacing;
                }
            }

            // The group always claims the whole final size, whatever the children used.
            return finalSize;
        }

        /// <summary>
        /// Reports the focused element only when it is an EditorElement held directly in Items;
        /// focus deeper inside a child yields null. Setting null does nothing.
        /// </summary>
        public EditorElement FocusedItem
        {
            get
            {
                if (!(Keyboard.FocusedElement is EditorElement))
                    return null;

                EditorElement focusedItem = (Keyboard.FocusedElement as EditorElement);
                if (Items.Contains(focusedItem))
                    return focusedItem;

                return null;
            }
            set
            {
                if (null != value)
                    value.Focus();
            }
        }

        /// <summary>
        /// Lost-focus events bubbling up from a direct child editor report that child as the
        /// previous focus, before the base handling runs.
        /// </summary>
        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            if (e.Source != (object)this && e.Source is EditorElement && Items.Contains((EditorElement)e.Source))
            {
                OnFocusedItemChanged((EditorElement)e.Source);
            }
            base.OnLostKeyboardFocus(e);
        }

        protected virtual void OnFocusedItemChanged(EditorElement previousFocus)
        {

        }

        /// <summary>
        /// A candidate must be non-null, Visible and enabled, and either Focusable or an
        /// EditorInputGroup.
        /// </summary>
        protected virtual bool CanFocus(EditorElement v)
        {
            if (null != v && v.Visibility == Visibility.Visible)
            {
                if (v.Focusable || v is EditorInputGroup)
                    return v.IsEnabled;
            }

            return false;
        }

        /// <summary>
        /// Visual children are exactly the Items, in index order.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get { return this.Items.Count; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return Items[index];
        }

        /// <summary>
        /// The logical tree enumerates the same Items, matching the logical parent passed to the
        /// collection.
        /// </summary>
        protected override IEnumerator LogicalChildren
        {
            get
            {
                return Items.GetEnumerator();
            }
        }

        /// <summary>
        /// Focuses the first Visible child that is an EditorInputBase or FreeTextEntryBox and
        /// accepts focus. Children that refuse are skipped, and false means none took focus.
        /// </summary>
        public virtual bool FocusFirstInput()
        {
            foreach (UIElement item in Items)
            {
                if (item.Visibility == Visibility.Visible)
                {
                    if (item is EditorInputBase)
                    {
                        if (item.Focus())
                            return true;
                    }
                    else if (item is FreeTextEntryBox)
                    {
                        if (item.Visibility == Visibility.Visible && item.Focus())
                            return true;
                    }
                }
            }

            return false;
        }
    }
}
