/*
 * Lets an element inside a ComboBox template drive the visual states of a ToggleButton. Setting
 * the attached property runs a callback that finds the enclosing ComboBox and hooks handlers onto
 * the element and the toggle. Keyboard focus within the element shows MouseOver. For combo boxes
 * that are not editable, hovering the element also shows MouseOver and clicking it flips the
 * toggle's IsChecked. The handlers are added again each time a new non-null toggle is set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DevComponents.WPF.Controls
{
  public static class ComboBoxBehavior
  {
    internal static ToggleButton GetToggleIsCheckedOnClickButton( FrameworkElement obj )
    {
      return (ToggleButton)obj.GetValue( ToggleIsCheckedOnClickButtonProperty );
    }

    /// <summary>
    /// SetCurrentValue changes the effective value without replacing any binding or local value
    /// already set on the property.
    /// </summary>
    internal static void SetToggleIsCheckedOnClickButton( FrameworkElement obj, ToggleButton value )
    {
      obj.SetCurrentValue( ToggleIsCheckedOnClickButtonProperty, value );
    }

    internal static readonly DependencyProperty ToggleIsCheckedOnClickButtonProperty =
        DependencyProperty.RegisterAttached(
            "ToggleIsCheckedOnClickButton", typeof( ToggleButton ), typeof( ComboBoxBehavior ),
            new PropertyMetadata( null, ( s, e ) =>
            {
              var fe = (FrameworkElement)s;
              var comboBox = fe.GetVisualParent<ComboBox>( null, true );
              // Nothing is wired when the element has no ComboBox ancestor. Nothing is wired
              // either when the new value is null.
              if ( comboBox == null )
              {
                return;
              }

              var toggle = (ToggleButton)e.NewValue;
              if ( toggle == null )
              {
                return;
              }

              // knows of a WPF bug where IsKeyboardFocusWithin not raised if the control wasn't newly focused but there is no elegant work-around, could use MouseOver but that is a tad aggressive
              fe.IsKeyboardFocusWithinChanged += ( sender, args ) =>
              {
                if ( fe.IsKeyboardFocusWithin )
                {
                  VisualStateManager.GoToState( toggle, "MouseOver", true );
                }
                else
                {
                  VisualStateManager.GoToState( toggle, "Normal", true );
                }
              };
              toggle.MouseLeave += ( sender, args ) => // toggle does this internally, so restore state if we still have focus
              {
                if ( !fe.IsKeyboardFocusWithin ) return;
                VisualStateManager.GoToState( toggle, "MouseOver", true );
              };

              // Editable combo boxes stop here, so only keyboard focus drives the toggle's state
              // and clicking the element does not toggle it.
              if ( comboBox.IsEditable )
                return;

              fe.MouseEnter += ( sender, args ) => VisualStateManager.GoToState( toggle, "MouseOver", true );
              fe.MouseMove += ( sender, args ) => VisualStateManager.GoToState( toggle, "MouseOver", true );
              fe.MouseLeave += ( sender, args ) =>
              {
                if ( fe.IsKeyboardFocusWithin ) return;
                VisualStateManager.GoToState( toggle, "Normal", true );
              };

              // The toggle's own ClickMode picks the mouse event: Press flips on button down and
              // Release flips on button up. Any other mode, such as Hover, gets no click handler.
              if ( toggle.ClickMode == ClickMode.Press )
              {
                fe.MouseLeftButtonDown += ( sender, args ) =>
                {
                  // IsChecked is nullable, so an indeterminate (null) value stays null after
                  // negation.
                  toggle.IsChecked = !toggle.IsChecked;
                  VisualStateManager.GoToState( toggle, "MouseOver", true );
                };
              }
              else if ( toggle.ClickMode == ClickMode.Release )
              {
                fe.MouseLeftButtonUp += ( sender, args ) =>
                {
                  toggle.IsChecked = !toggle.IsChecked;
                  VisualStateManager.GoToState( toggle, "MouseOver", true );
                };
              }
            } ) );
  }
}
