/*
 * Forwards key-down and left-button down and up input raised inside this decorator to the
 * drop-down window given at construction, with one window method for each kind of event. The
 * handlers do nothing when that window reference is null.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Effects;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;

internal class ComboDropDownInputDecorator : SizeTrackingDecorator
{
    private ComboDropDownWindow _window;

    public ComboDropDownInputDecorator(ComboDropDownWindow window)
    {
        this._window = window;
        // Registering with handledEventsToo set to true means the window still receives events
        // that child controls have already marked handled.
        base.AddHandler(UIElement.KeyDownEvent, new KeyEventHandler(this.HandleKeyDown), true);
        base.AddHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(this.HandleMouseLeftButtonDown), true);
        base.AddHandler(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler(this.HandleMouseLeftButtonUp), true);
    }

    internal ComboDropDownWindow ComboWindow => this._window;

    private void HandleKeyDown(object sender, KeyEventArgs e)
    {
        if (this._window != null)
        {
            this._window.m_det(e);
        }
    }

    private void HandleMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (this._window != null)
        {
            this._window.m_deu(e);
        }
    }

    private void HandleMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        if (this._window != null)
        {
            this._window.m_dev(e);
        }
    }
}
