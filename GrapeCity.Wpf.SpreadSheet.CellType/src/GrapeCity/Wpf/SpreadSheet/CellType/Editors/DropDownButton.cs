using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    /// <summary>
    /// Represents a ToggleButton adjusted to fit CalendarEditor and DropDownList.
    /// </summary>
    [DesignTimeVisible(false)]
    public class DropDownButton : ToggleButton
    {
        static DropDownButton()
        {
            Type forType = typeof(DropDownButton);
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(forType, new FrameworkPropertyMetadata(forType));
        }

        /// <summary>
        /// Called before the System.Windows.UIElement.MouseDown event occurs.
        /// </summary>
        /// <param name="e">
        /// The event data.
        /// </param>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            // Listeners get this routed event before the base class handles the mouse down, so
            // they can act before the toggle state changes.
            EditorEventRouter.m_bty(this, new RoutedEventArgs(EditBase._gpy, this));
            base.OnMouseDown(e);
        }

        /// <summary>
        /// Toggles the <see cref="P:System.Windows.Controls.Primitives.ToggleButton.IsChecked" /> property when a <see cref="T:System.Windows.Controls.Primitives.ToggleButton" /> is clicked.
        /// </summary>
        protected override void OnToggle()
        {
            // After the toggle, a bound IsChecked is read again from its source, so the button
            // shows the state the source keeps instead of the local toggle.
            base.OnToggle();
            var ship = BindingOperations.GetBindingExpression(this, ToggleButton.IsCheckedProperty);

            if (ship != null)
            {
              ship.UpdateTarget();
            }

        }


        /// <summary>
        /// Called before the System.Windows.UIElement.MouseUp event occurs.
        /// </summary>
        /// <param name="e">
        /// The event data.
        /// </param>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            // The mouse up is relayed after the base class has handled it, so the relay sees the
            // state after the click.
            EditorMouseRelay.RelayMouseUp(this, e);
        }

    }
}
