/*
 * Turns a column's header into a button-like control whose clicks raise a bubbling Click event and
 * run a bound command. Mouse handlers track the press and release according to ClickMode, then
 * move the header into a visual state of Normal, Disabled, Highlighted or Pressed. From that state
 * and the enclosing ColumnPresenter's selection state it chooses a theme foreground. When header
 * clicks select columns in Press mode, dragging past a small threshold captures the mouse and
 * reports the column under the pointer through SelectionExtended. The enclosing ColumnPresenter is
 * found in OnApplyTemplate; until then the foreground is not updated and drag selection is off.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Carries the column a column-level event concerns.
    /// </summary>
    public class ColumnEventArgs : EventArgs
    {
        public ColumnEventArgs(ColumnDefinition column)
        {
            Column = column;
        }

        public ColumnDefinition Column { get; private set; }
    }
    [DesignTimeVisible(false)]
    public class ColumnHeader : ContentControl
    {
        public delegate void SelectionExtendedEventHandler(object sender, SelectionExtendedEventArgs e);
        /// <summary>
        /// Describes a drag selection from the column where the press began to the column now under
        /// the pointer.
        /// </summary>
        public class SelectionExtendedEventArgs : EventArgs
        {
            public SelectionExtendedEventArgs(object sender, ColumnDefinition initiatedAt, ColumnDefinition extendedTo)
            {
                InitiatedAt = initiatedAt;
                ExtendedTo = extendedTo;
            }

            public ColumnDefinition InitiatedAt { get; private set; }
            public ColumnDefinition ExtendedTo { get; private set; }
        }
        public static readonly RoutedEvent ClickEvent;
        public static readonly DependencyProperty ClickModeProperty;
        public static readonly DependencyProperty CommandProperty;
        public static readonly DependencyProperty CommandParameterProperty;

        private Point _MouseDownPosition;
        private ColumnPresenter _ColumnPresenter;
        /// <summary>
        /// ClickMode, Command and CommandParameter reuse ButtonBase's property identifiers through
        /// AddOwner, so they keep ButtonBase's defaults and can be set the same way as on a button.
        /// The style key override lets a theme style keyed by this type apply.
        /// </summary>
        static ColumnHeader()
        {
            ClickEvent = EventManager.RegisterRoutedEvent("Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ColumnHeader));
            ClickModeProperty = ButtonBase.ClickModeProperty.AddOwner(typeof(ColumnHeader));
            CommandProperty = ButtonBase.CommandProperty.AddOwner(typeof(ColumnHeader));
            CommandParameterProperty = ButtonBase.CommandParameterProperty.AddOwner(typeof(ColumnHeader));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ColumnHeader), new FrameworkPropertyMetadata(typeof(ColumnHeader)));
        }
        public ColumnHeader()
        {
            DragDrop.SetCapturesMouseOk(this, true);
        }
        public event RoutedEventHandler Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        public event SelectionExtendedEventHandler SelectionExtended;
        /// <summary>
        /// The setters here and below use SetCurrentValue, so assigning from code leaves any
        /// binding on the property in place.
        /// </summary>
        public ClickMode ClickMode
        {
            get { return (ClickMode)GetValue(ClickModeProperty); }
            set { SetCurrentValue(ClickModeProperty, value); }
        }
        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetCurrentValue(CommandProperty, value); }
        }
        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetCurrentValue(CommandParameterProperty, value); }
        }
        /// <summary>
        /// The ancestor presenter is looked up only here; a header outside a ColumnPresenter keeps
        /// working as a clickable control but never changes its foreground.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _ColumnPresenter = this.GetVisualParent<ColumnPresenter>();
            if (_ColumnPresenter == null)
                return;

            UpdateForeground(GetCommonState(), _ColumnPresenter.GetSelectionState());
        }
        /// <summary>
        /// Click is raised before the command runs, and the command runs only when CanExecute
        /// accepts the current parameter.
        /// </summary>
        protected virtual void OnClick()
        {
            RaiseEvent(new RoutedEventArgs(ClickEvent, this));
            if (Command != null && Command.CanExecute(CommandParameter))
            {
                Command.Execute(CommandParameter);
            }
        }
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // The press position is kept as the origin for the drag threshold in
            // DoExtendedSelection.
            _MouseDownPosition = e.GetPosition(this);
            Focus();
            switch (ClickMode)
            {
                // Capturing in Release mode makes the matching button-up reach this header even if
                // the pointer has left it.
                case ClickMode.Release:
                    CaptureMouse();
                    e.Handled = true;
                    break;
                case ClickMode.Press:
                    e.Handled = true;
                    OnClick();
                    break;
            }

            // The visual state is updated before the early return, so the Pressed look appears
            // whichever branch ran; in Hover mode the event stays unhandled and the base class
            // still gets it.
            GoToCommonState();
            if (e.Handled)
                return;

            base.OnMouseLeftButtonDown(e);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // Releasing capture here also ends any capture taken for drag selection.
            ReleaseMouseCapture();
            if (ClickMode == ClickMode.Release)
            {
                e.Handled = true;
                OnClick();
            }

            GoToCommonState();
            if (e.Handled)
                return;

            base.OnMouseLeftButtonUp(e);
        }
        protected override void OnMouseMove(MouseEventArgs e)
        {
            // While a drag selection is running, the hover state is left alone and the base
            // handler is skipped.
            if (DoExtendedSelection(e))
                return;

            GoToCommonState();
            base.OnMouseMove(e);
        }
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            GoToCommonState();
            base.OnMouseLeave(e);
        }
        internal void GoToSelectionState(ColumnPresenter.SelectionState selectionState)
        {
            // The visual state name is the enum member's name, so SelectionState.ColumnSelected
            // moves the header to a state called "ColumnSelected".
            VisualStateManager.GoToState(this, Enum.GetName(typeof(ColumnPresenter.SelectionState), selectionState), true);
            UpdateForeground(GetCommonState(), selectionState);
        }
    
        /// <summary>
        /// The foreground is rebuilt from scratch on each call: it is cleared first, so Disabled,
        /// and any selection state not listed below, fall back to the style's foreground. With
        /// click behaviour Nothing the existing value is left as it was.
        /// </summary>
        private void UpdateForeground(string commonState, ColumnPresenter.SelectionState selectionState)
        {
            if (_ColumnPresenter == null)
                return;
            ColumnHeaderClickBehavior clickBehavior = _ColumnPresenter.ParentColumns.HeaderClickBehavior;
            if(clickBehavior == ColumnHeaderClickBehavior.Nothing)
                return;
            ClearValue(ForegroundProperty);
            // Click effect is applicable if control is clicked AND selecting column is allowed through clicks so highlight is shown the same whether selection
            // is affected through cell selection or clicking on column header.
            switch (commonState)
            {
                case "Pressed":
                    {
                        if (clickBehavior == ColumnHeaderClickBehavior.SelectColumn)
                        {
                            SetResourceReference(ForegroundProperty, ColumnPresenter.HeaderSelectHighlightForegroundKey);
                        }
                        else
                            SetResourceReference(ForegroundProperty, ColumnPresenter.HeaderPressedForegroundKey);
                        break;
                    }
                case "Highlighted":
                    {
                        if (clickBehavior == ColumnHeaderClickBehavior.SelectColumn)
                        {
                            SetResourceReference(ForegroundProperty, ColumnPresenter.HeaderSelectHighlightForegroundKey);
                            break;
                        }

                        SetResourceReference(ForegroundProperty, ColumnPresenter.HeaderHighlightForegroundKey);
                        break;
                    }
                // In the Normal state the selection state alone chooses the colour, so a selected
                // column stays marked while it is not hovered or pressed.
                case "Normal":
                {
                    switch (selectionState)
                    {
                        case ColumnPresenter.SelectionState.ColumnSelected:
                            SetResourceReference(ForegroundProperty, ColumnPresenter.ColumnSelectedHeaderForegroundKey);
                            break;
                        case ColumnPresenter.SelectionState.SelectedInactive:
                            SetResourceReference(ForegroundProperty, ColumnPresenter.SelectedInactiveHeaderForegroundKey);
                            break;
                        case ColumnPresenter.SelectionState.CellSelectedWithin:
                        SetResourceReference(ForegroundProperty, ColumnPresenter.CellSelectedHeaderForegroundKey);
                        break;
                    }
                    break;
                }
            }
        }
        /// <summary>
        /// The returned strings are visual state names; Pressed and Highlighted occur only when
        /// header clicks do something, so with behaviour None hovering shows Normal. A header
        /// without a ColumnPresenter has no behaviour setting, but its own Click and Command still
        /// act, so it shows them too.
        /// </summary>
        private string GetCommonState()
        {
            string s = "Normal";
            if (!IsEnabled)
                s = "Disabled";
            else if (IsMouseOver && (_ColumnPresenter == null || _ColumnPresenter.ParentColumns.HeaderClickBehavior != ColumnHeaderClickBehavior.Nothing))
            {
                // The global mouse state is read rather than event arguments, so this also works
                // when called from OnApplyTemplate or GoToSelectionState.
                if (Mouse.LeftButton == MouseButtonState.Pressed)
                    s = "Pressed";
                else
                {
                    s = "Highlighted";
                }
            }
            return s;
        }
        private void GoToCommonState()
        {
            var state = GetCommonState();
            VisualStateManager.GoToState(this, state, true);
            // A header with no presenter gets only the visual state change.
            if (_ColumnPresenter != null)
                UpdateForeground(state, _ColumnPresenter.GetSelectionState());
        }
        /// <summary>
        /// Returns true when the move was taken as a drag selection. The gate reads the column
        /// definition's own click behaviour, while the foreground code reads the parent's.
        /// </summary>
        private bool DoExtendedSelection(MouseEventArgs e)
        {
            if (_ColumnPresenter == null)
                return false;
            if (e.LeftButton != MouseButtonState.Pressed)
                return false;

            ColumnDefinition cd = _ColumnPresenter.ColumnDefinition;
            if (cd.HeaderClickBehavior != ColumnHeaderClickBehavior.SelectColumn || ClickMode != ClickMode.Press)
                return false;

            // Make sure mouse moved enough for us to do selection
            Point location = e.GetPosition(this);
            // The pointer must move more than 4 units on either axis: a press at (10,10) and a
            // move to (13,14) is still a click, while a move to (15,10) starts selecting.
            if (Math.Abs(location.X - _MouseDownPosition.X) <= 4d &&
                Math.Abs(location.Y - _MouseDownPosition.Y) <= 4d)
                return false;

            // Capture keeps move events arriving after the pointer crosses onto other headers.
            if (!IsMouseCaptured)
                CaptureMouse();

            // The point is converted to the parent's coordinates so hit testing can find the
            // presenter of whichever column lies under the pointer.
            location = e.GetPosition(_ColumnPresenter.ParentColumns);
            ColumnPresenter presenter = _ColumnPresenter.ParentColumns.HitTestForOne<ColumnPresenter>(location);
            if (presenter != null)
            {
                SelectionExtendedEventHandler eventHandler = SelectionExtended;
                if (eventHandler != null)
                    eventHandler(this, new SelectionExtendedEventArgs(this, _ColumnPresenter.ColumnDefinition, presenter.ColumnDefinition));
            }

            // True is returned even when no column was hit, so the drag keeps suppressing hover
            // state changes until the button is released.
            return true;
        }
    }
}
