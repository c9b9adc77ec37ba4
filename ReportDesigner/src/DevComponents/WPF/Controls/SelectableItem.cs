/*
 * A ListBoxItem that adds a highlight state, separate from selection, and configurable click
 * behaviour. Mouse movement, focus and selection set IsHighlighted. Each change after loading
 * moves the item to the Highlighted or Unhighlighted visual state and raises a bubbling
 * IsHighlightedChanged event. Every item registers a handler for that event on its parent
 * ItemsControl, so when one item becomes highlighted, the other highlighted items under that
 * parent clear their own highlight. Clicks and Enter or Space select the item through DoSelect,
 * which follows ClickMode and ToggleIsSelectedOnClick.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace DevComponents.WPF.Controls
{
    [DesignTimeVisible(false)]
    public class SelectableItem : ListBoxItem
    {
        /// <summary>
        /// Bubbling, so an item's event reaches the parent ItemsControl where its siblings listen.
        /// </summary>
        public static readonly RoutedEvent IsHighlightedChangedEvent =  EventManager.RegisterRoutedEvent("IsHighlightedChanged",
                                                                                                         RoutingStrategy.Bubble,
                                                                                                         typeof (RoutedEventHandler),
                                                                                                         typeof (SelectableItem));
        /// <summary>
        /// Release selects on button up and Press on button down; any other mode leaves selection
        /// to the base ListBoxItem.
        /// </summary>
        public static readonly DependencyProperty ClickModeProperty = DependencyProperty.Register("ClickMode",
                                                                                                  typeof (ClickMode),
                                                                                                  typeof (SelectableItem),
                                                                                                  new UIPropertyMetadata(ClickMode.Release));
        /// <summary>
        /// The change callback passes the new value to HandleIsHighlightedChanged, which ignores
        /// changes made before the item is loaded.
        /// </summary>
        public static readonly DependencyProperty IsHighlightedProperty =
                DependencyProperty.Register("IsHighlighted", typeof (bool), typeof (SelectableItem), new PropertyMetadata(false, (s, e) => ((SelectableItem)s).HandleIsHighlightedChanged((bool)e.NewValue)));
        public static readonly DependencyProperty ToggleIsSelectedOnClickProperty = DependencyProperty.Register("ToggleIsSelectedOnClick",
                                                                                                                 typeof(bool),
                                                                                                                 typeof(SelectableItem),
                                                                                                                 new UIPropertyMetadata(false));
        /// <summary>
        /// Holds the sibling handler. It is set in OnApplyTemplate and used by the Loaded and
        /// Unloaded handlers to add and remove that handler.
        /// </summary>
        private ItemsControl _ParentItemsControl;

        static SelectableItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof (SelectableItem),
                                                     new FrameworkPropertyMetadata(typeof (SelectableItem)));
        }

        public SelectableItem()
        {
            Loaded += HandleLoaded;
            Unloaded += HandleUnloaded;
        }

        public event RoutedEventHandler IsHighlightedChanged
        {
            add { AddHandler(IsHighlightedChangedEvent, value); }
            remove { RemoveHandler(IsHighlightedChangedEvent, value); }
        }

        public ClickMode ClickMode
        {
            get { return (ClickMode)GetValue(ClickModeProperty); }
            // These setters use SetCurrentValue, so a binding or style value on the property is
            // kept while the shown value changes.
            set { SetCurrentValue(ClickModeProperty, value); }
        }

        public bool IsHighlighted
        {
            get { return (bool)GetValue(IsHighlightedProperty); }
            set { SetCurrentValue(IsHighlightedProperty, value); }
        }

        public bool ToggleIsSelectedOnClick
        {
            get { return (bool)GetValue(ToggleIsSelectedOnClickProperty); }
            set { SetCurrentValue(ToggleIsSelectedOnClickProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // A template may be applied more than once, so the old registration is removed first
            // to keep one handler per item. A new delegate removes the old one because delegates
            // compare equal by target and method.
            if (_ParentItemsControl != null)
            {
                _ParentItemsControl.RemoveHandler(IsHighlightedChangedEvent, new RoutedEventHandler(HandleSiblingIsHighlightedChanged));
            }
            _ParentItemsControl = this.GetVisualParent<ItemsControl>();
            if (_ParentItemsControl == null)
            {
                return;
            }
            _ParentItemsControl.AddHandler(IsHighlightedChangedEvent, new RoutedEventHandler(HandleSiblingIsHighlightedChanged));
        }

        protected ItemsControl ParentItemsControl
        {
            get { return _ParentItemsControl; }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if(ClickMode == ClickMode.Release)
            {
                // In Release mode selection happens here. When DoSelect reports no change, the
                // event goes on to the base class.
                e.Handled = DoSelect();
            }

            if(!e.Handled)
            {
                base.OnMouseLeftButtonUp(e);
            }
            VisualStateManager.GoToState(this, "MouseOver", true);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if(ClickMode == ClickMode.Press)
            {
                e.Handled = DoSelect();    
            }
            else if(ClickMode == ClickMode.Release)
            {
                // In Release mode the press is marked handled, so the base ListBoxItem does not
                // select on button down and selection waits for OnMouseLeftButtonUp.
                e.Handled = true;
            }

            if(!e.Handled)
            {
                base.OnMouseLeftButtonDown(e);
            }
            VisualStateManager.GoToState(this, "MouseDown", true);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if(IsHighlighted == false)
            {
                // Hovering highlights this item, which in turn clears the highlight of any other
                // highlighted sibling.
                this.IsHighlighted = true;
            }

            if(e.LeftButton == MouseButtonState.Released)
            {
                VisualStateManager.GoToState(this, "MouseOver", true);
            }
            else
            {
                VisualStateManager.GoToState(this, "MouseDown", true);
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            this.IsHighlighted = false;
            VisualStateManager.GoToState(this, "Normal", true);
        }
        
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Only Enter (Key.Return is the same value) and Space act, and only on an unselected
            // item. So with ToggleIsSelectedOnClick the keyboard can select but never deselect.
            if(IsSelected || (e.Key !=  Key.Enter && e.Key != Key.Return && e.Key != Key.Space)) return;
            DoSelect();
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            this.IsHighlighted = true;
        }

        protected override void OnSelected(RoutedEventArgs e)
        {
            base.OnSelected(e);
            IsHighlighted = true;
            // Selecting also focuses the item, and OnGotFocus then keeps it highlighted.
            Focus();
        }

        protected override void OnUnselected(RoutedEventArgs e)
        {
            base.OnUnselected(e);
            IsHighlighted = false;
        }

        protected virtual void OnIsHighlightedChanged()
        {
            this.RaiseEvent(new RoutedEventArgs(IsHighlightedChangedEvent, this));
        }

        private void HandleIsHighlightedChanged(bool isHighlighted)
        {
            // Changes made before loading are neither shown nor announced. ApplyLoadedState later
            // shows the state for the current value, but no event is raised for those earlier
            // changes.
            if(this.IsLoaded == false)
            {
                return;
            }
            GoToIsHighlightedState(isHighlighted);
            OnIsHighlightedChanged();
        }

        private void GoToIsHighlightedState(bool isHighlighted)
        {
            VisualStateManager.GoToState(this, isHighlighted ? "Highlighted" : "Unhighlighted", true);
        }

        private void HandleSiblingIsHighlightedChanged(object sender, RoutedEventArgs e)
        {
            // The event is raised only by SelectableItem, so OriginalSource is the item that
            // changed. This item gives way only when both it and the sender are highlighted; for
            // example, if a selected, highlighted item A stays put while the mouse moves over item
            // B, B's highlight turns A's off.
            var item = (SelectableItem) e.OriginalSource;
            if(item == this || item.IsHighlighted == false || IsHighlighted == false)
            {
                return;
            }

            IsHighlighted = false;
        }

        /// <summary>
        /// Returns whether the click was consumed. A toggle always flips IsSelected and returns
        /// true; otherwise an already selected item returns false, so the caller lets the base
        /// class handle the click.
        /// </summary>
        private bool DoSelect()
        {
            if (ToggleIsSelectedOnClick)
            {
                IsSelected = !IsSelected;
                return true;
            }
            
            if (IsSelected)
            {
                return false;
            }

            IsSelected = true;
            return true;
        }

        private void HandleLoaded(
          object sender,
          RoutedEventArgs e)
        {
            // Re-registers only when a template was already applied. Removing first prevents a
            // second handler if OnApplyTemplate already registered one.
            if (_ParentItemsControl != null)
            {
                _ParentItemsControl.RemoveHandler(IsHighlightedChangedEvent, new RoutedEventHandler(HandleSiblingIsHighlightedChanged));
                _ParentItemsControl.AddHandler(IsHighlightedChangedEvent, new RoutedEventHandler(HandleSiblingIsHighlightedChanged));
            }
            // Deferred to Loaded priority, so focusing and the visual state run after the current
            // loading work.
            Dispatcher.BeginInvoke((System.Action)(() => ApplyLoadedState()), DispatcherPriority.Loaded);
        }

        private void HandleUnloaded(object sender, RoutedEventArgs e)
        {
            if (_ParentItemsControl != null)
            {
                _ParentItemsControl.RemoveHandler(IsHighlightedChangedEvent, new RoutedEventHandler(HandleSiblingIsHighlightedChanged));
            }
        }

        private void ApplyLoadedState()
        {
            // Restores focus to an item that is already selected when it loads, then shows the
            // highlight state that HandleIsHighlightedChanged skipped before loading.
            if (IsSelected)
                Focus();

            GoToIsHighlightedState(IsHighlighted);
        }
    }
}
