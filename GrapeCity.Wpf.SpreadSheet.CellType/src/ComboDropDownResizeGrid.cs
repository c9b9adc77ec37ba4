/*
 * Lays out a drop-down window's content inside a border with 2-pixel rounded corners that holds a
 * three-row grid: an auto-height top row, a star row that takes the remaining height, and an
 * auto-height bottom row for the resize grip. The constructor only creates these elements.
 * AttachOwnerWindow then places the border in this grid, the window's content in the middle row
 * and the grip rectangle in the bottom row. After each size change the list box's height limits
 * are lifted so it can follow the new size.
 */
using System.Windows.Shapes;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;

internal class ComboDropDownResizeGrid : DropDownResizeGrid
{
    Rectangle _gripRectangle;
    Border _border;
    Grid _contentPanel;

    internal Border Border => _border;

    internal Grid ContentPanel => _contentPanel;

    internal Rectangle GripRectangle => _gripRectangle;

    public ComboDropDownResizeGrid(ComboDropDownWindow window) : base(window)
    {
        InitializeLayout();
    }

    private void InitializeLayout()
    {
        this._border = new Border();
        this._border.CornerRadius = new CornerRadius(2.0);
        this._contentPanel = new Grid();
        this._contentPanel.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        this._contentPanel.RowDefinitions.Add(new RowDefinition());
        this._contentPanel.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        this._gripRectangle = new Rectangle();
        this._gripRectangle.SnapsToDevicePixels = true;
        this._gripRectangle.SetValue(Grid.RowProperty, 2);
    }

    internal override void NotifySizeChanged()
    {
        base.NotifySizeChanged();
        ComboDropDownWindow window = this.OwnerWindow as ComboDropDownWindow;
        GcListBox listBox = window.p_t.p_dxr;
        if (listBox != null)
        {
            // Only a Grid parent has its MaxHeight cleared; a parent of any other type is left
            // unchanged.
            UIElement parent = VisualTreeHelper.GetParent(listBox) as Grid;
            if (parent != null)
            {
                parent.ClearValue(FrameworkElement.MaxHeightProperty);
            }
            listBox.p_erd = double.PositiveInfinity;
        }
    }

    /// <summary>
    /// Builds an 11-by-11 thumb that cannot shrink below that size and places it in the bottom row,
    /// alongside the grip rectangle.
    /// </summary>
    internal ResizeGripThumb CreateResizeGripThumb()
    {
        ComboResizeGripThumb thumb = new ComboResizeGripThumb();
        thumb.Width = 11.0;
        thumb.Height = 11.0;
        thumb.MinWidth = 11.0;
        thumb.MinHeight = 11.0;
        thumb.SetValue(Grid.RowProperty, 2);
        return thumb;
    }

    internal void AttachOwnerWindow(ComboDropDownWindow window)
    {
        this.Children.Add(this.Border);
        this.Border.Child = this.ContentPanel;
        this.OwnerWindow = window;
        if (window != null)
        {
            if (window.Child != null)
            {
                window.Child.SetValue(Grid.RowProperty, 1);
                this.ContentPanel.Children.Add(window.Child);
            }
            this.ContentPanel.Children.Add(this.OwnerWindow.p_dli);
            this.ContentPanel.Children.Add(this.GripRectangle);
            // A z-index close to int.MinValue draws the grip rectangle behind every other child of
            // the content panel.
            Panel.SetZIndex(this.GripRectangle, -0x7fffffff);
        }
    }
}
