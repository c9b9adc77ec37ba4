/*
 * A ContextMenu that picks its font from the current culture and takes native Win32 focus for its
 * own window when opened. On every key press it tells each SearchMenuItem child whether the
 * focused item is the first one. It also swallows right-button presses and releases inside the
 * menu.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace GrapeCity.Wpf.SpreadSheet.Controls
{
  class FilterContextMenu : ContextMenu
  {
    static FilterContextMenu()
    {
      FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(FilterContextMenu),
          new FrameworkPropertyMetadata(typeof(FilterContextMenu)));
    }

    [DllImport("User32.dll", EntryPoint = "SetFocus")]
    private static extern IntPtr SetFocus(IntPtr hWnd);

    public FilterContextMenu()
    {
      // An LCID of 1041 selects Yu Gothic UI; every other culture gets Calibri.
      FontFamily = new FontFamily(CultureInfo.CurrentCulture.LCID == 1041 ? "Yu Gothic UI" : "Calibri");
    }

    protected override void OnOpened(RoutedEventArgs e)
    {
      base.OnOpened(e);

      if (PresentationSource.FromVisual(this) is HwndSource source)
      {
        // The hook is attached only around the SetFocus call. Win32 SetFocus sends WM_SETFOCUS
        // before it returns, so WndProc sees that one message and marks it handled, giving the
        // window native focus without WPF processing the message.
        source.AddHook(WndProc);

        SetFocus(source.Handle);
        source.RemoveHook(WndProc);
      }
    }

    private const int WM_SETFOCUS = 0x0007;

    private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
      if (msg == WM_SETFOCUS)
      {
        handled = true;
      }
      return IntPtr.Zero;
    }

    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
      base.OnPreviewKeyDown(e);

      var focusedItem = Keyboard.FocusedElement as MenuItem;
      if (focusedItem != null)
      {
        // IndexFromContainer gives -1 when the focused item is not a container of this menu, so
        // MoveFocusUp is true only when the first item has focus; SearchMenuItem reads the flag
        // the next time it gets focus.
        int index = this.ItemContainerGenerator.IndexFromContainer(focusedItem);
        foreach (var item in Items)
        {
          if (item is SearchMenuItem originalFocusUp)
          {
            originalFocusUp.MoveFocusUp = index == 0;
          }
        }
      }
    }

    protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e)
    {
      e.Handled = true;
    }

    protected override void OnPreviewMouseRightButtonUp(MouseButtonEventArgs e)
    {
      e.Handled = true;
    }
  }
}
