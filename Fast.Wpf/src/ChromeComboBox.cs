/*
 * Builds and caches themed ControlTemplates for WPF ComboBox, one for read-only boxes and one for
 * editable boxes. Each comes from Build, which assembles the tree in code: a rounded face holding
 * the content area, a transparent toggle button and a drop-down arrow, plus a popup list below the
 * face. The face, text and arrow colours are bound to the ComboBox's own Background, BorderBrush
 * and Foreground, so theming comes from the properties set on each box. The toggle's IsChecked and
 * the popup's IsOpen are both bound to IsDropDownOpen, and that property links opening and closing
 * between them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;

namespace Fast.Wpf;

// Theme-aware ComboBox chrome. The editable and non-editable boxes each use their own
// template.
public static class ChromeComboBox
{
    /// <summary>
    /// Cache for the non-editable template. It is filled by the first Template() call and returned
    /// unchanged after that.
    /// </summary>
    private static ControlTemplate? _template;
    /// <summary>
    /// Cache for the editable template. It is kept apart because Build produces a different tree
    /// when editable is true.
    /// </summary>
    private static ControlTemplate? _editableTemplate;

    public static ControlTemplate Template()
    {
        if (_template != null)
        {
            return _template;
        }
        _template = Build(editable: false);
        return _template;
    }

    public static ControlTemplate EditableTemplate()
    {
        if (_editableTemplate != null)
        {
            return _editableTemplate;
        }
        _editableTemplate = Build(editable: true);
        return _editableTemplate;
    }

    /// <summary>
    /// The element names PART_EditableTextBox and PART_Popup are the template part names that WPF's
    /// ComboBox looks up. Renaming them would break text editing and drop-down handling.
    /// </summary>
    private static ControlTemplate Build(bool editable)
    {
        ControlTemplate template = new(typeof(System.Windows.Controls.ComboBox));
        FrameworkElementFactory grid = new(typeof(Grid));

        FrameworkElementFactory face = new(typeof(Border)) { Name = "Face" };
        face.SetValue(Border.CornerRadiusProperty, new CornerRadius(3));
        face.SetValue(UIElement.SnapsToDevicePixelsProperty, true);
        face.SetBinding(Border.BackgroundProperty, Templated("Background"));
        face.SetBinding(Border.BorderBrushProperty, Templated("BorderBrush"));
        face.SetBinding(Border.BorderThicknessProperty, Templated("BorderThickness"));

        // Two columns: the content stretches in the star column and the arrow takes a fixed 18px
        // column on the right.
        FrameworkElementFactory inner = new(typeof(Grid));
        FrameworkElementFactory contentColumn = new(typeof(ColumnDefinition));
        contentColumn.SetValue(ColumnDefinition.WidthProperty, new GridLength(1, GridUnitType.Star));
        FrameworkElementFactory arrowColumn = new(typeof(ColumnDefinition));
        arrowColumn.SetValue(ColumnDefinition.WidthProperty, new GridLength(18));
        inner.AppendChild(contentColumn);
        inner.AppendChild(arrowColumn);

        if (editable)
        {
            // The editable text box has no background, border or padding and takes the ComboBox's
            // padding as its margin, so it blends into the face. Its font and foreground follow
            // the ComboBox.
            FrameworkElementFactory editableText = new(typeof(System.Windows.Controls.TextBox)) { Name = "PART_EditableTextBox" };
            editableText.SetValue(Grid.ColumnProperty, 0);
            editableText.SetValue(Control.BackgroundProperty, Brushes.Transparent);
            editableText.SetValue(Control.BorderThicknessProperty, new Thickness(0));
            editableText.SetValue(Control.PaddingProperty, new Thickness(0));
            editableText.SetValue(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Left);
            editableText.SetValue(Control.VerticalContentAlignmentProperty, VerticalAlignment.Center);
            // Removing the focus visual style stops the text box from drawing its own focus
            // rectangle inside the face.
            editableText.SetValue(FrameworkElement.FocusVisualStyleProperty, null);
            editableText.SetBinding(FrameworkElement.MarginProperty, Templated("Padding"));
            editableText.SetBinding(Control.ForegroundProperty, Templated("Foreground"));
            editableText.SetBinding(Control.FontSizeProperty, Templated("FontSize"));
            editableText.SetBinding(Control.FontFamilyProperty, Templated("FontFamily"));
            editableText.SetBinding(Control.FontWeightProperty, Templated("FontWeight"));
            editableText.SetBinding(Control.FontStyleProperty, Templated("FontStyle"));
            editableText.SetBinding(TextElement.ForegroundProperty, Templated("Foreground"));
            inner.AppendChild(editableText);
        }
        else
        {
            // Shows the selected item through SelectionBoxItem and its template and string format.
            // Hit testing is off so clicks pass through to the toggle.
            FrameworkElementFactory content = new(typeof(ContentPresenter)) { Name = "ContentSite" };
            content.SetValue(Grid.ColumnProperty, 0);
            content.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Left);
            content.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            content.SetValue(UIElement.IsHitTestVisibleProperty, false);
            content.SetBinding(ContentPresenter.ContentProperty, Templated("SelectionBoxItem"));
            content.SetBinding(ContentPresenter.ContentTemplateProperty, Templated("SelectionBoxItemTemplate"));
            content.SetBinding(ContentPresenter.ContentStringFormatProperty,
                Templated("SelectionBoxItemStringFormat"));
            content.SetBinding(FrameworkElement.MarginProperty, Templated("Padding"));
            content.SetBinding(TextElement.ForegroundProperty, Templated("Foreground"));
            inner.AppendChild(content);
        }

        // The toggle button is transparent and catches clicks. In an editable box it covers only
        // the arrow column, leaving the text box free to take clicks. In a non-editable box it
        // spans both columns, so a click anywhere opens the list.
        FrameworkElementFactory toggle = new(typeof(ToggleButton)) { Name = "ToggleButton" };
        if (editable)
        {
            toggle.SetValue(Grid.ColumnProperty, 1);
        }
        else
        {
            toggle.SetValue(Grid.ColumnProperty, 0);
            toggle.SetValue(Grid.ColumnSpanProperty, 2);
        }
        toggle.SetValue(Control.BackgroundProperty, Brushes.Transparent);
        toggle.SetValue(Control.BorderThicknessProperty, new Thickness(0));
        toggle.SetValue(UIElement.FocusableProperty, false);
        // ClickMode.Press flips the toggle on mouse down, so the list opens on press instead of on
        // release.
        toggle.SetValue(ButtonBase.ClickModeProperty, ClickMode.Press);
        // A two-way binding lets a click on the toggle open or close the drop-down, and also
        // unchecks the toggle when the ComboBox closes the list itself.
        toggle.SetBinding(ToggleButton.IsCheckedProperty, Templated("IsDropDownOpen", BindingMode.TwoWay));
        toggle.SetValue(Control.TemplateProperty, ToggleTemplate());

        // The arrow is drawn in its own border on top of the toggle, with hit testing off so
        // clicks on it still reach the toggle.
        FrameworkElementFactory arrowBorder = new(typeof(Border));
        arrowBorder.SetValue(Grid.ColumnProperty, 1);
        arrowBorder.SetValue(UIElement.IsHitTestVisibleProperty, false);
        arrowBorder.SetValue(Border.BackgroundProperty, Brushes.Transparent);
        FrameworkElementFactory arrow = new(typeof(System.Windows.Shapes.Path));
        arrow.SetValue(FrameworkElement.WidthProperty, 8.0);
        arrow.SetValue(FrameworkElement.HeightProperty, 5.0);
        arrow.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
        arrow.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
        // A closed downward triangle, scaled uniformly into the 8x5 box and filled with the
        // ComboBox's Foreground.
        arrow.SetValue(System.Windows.Shapes.Path.DataProperty, Geometry.Parse("M 0,0 L 4,4 L 8,0 Z"));
        arrow.SetValue(System.Windows.Shapes.Shape.StretchProperty, Stretch.Uniform);
        arrow.SetBinding(System.Windows.Shapes.Shape.FillProperty, Templated("Foreground"));
        arrowBorder.AppendChild(arrow);

        // Children are added in this order so the toggle sits above the content and the arrow sits
        // above the toggle.
        inner.AppendChild(toggle);
        inner.AppendChild(arrowBorder);
        face.AppendChild(inner);
        grid.AppendChild(face);

        FrameworkElementFactory popup = new(typeof(Popup)) { Name = "PART_Popup" };
        popup.SetValue(Popup.PlacementProperty, PlacementMode.Bottom);
        popup.SetValue(Popup.AllowsTransparencyProperty, true);
        popup.SetValue(UIElement.FocusableProperty, false);
        popup.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 1, 0, 0));
        popup.SetBinding(Popup.IsOpenProperty, Templated("IsDropDownOpen"));
        // A binding with no path targets the ComboBox itself, so the popup is placed directly
        // below the whole control.
        popup.SetBinding(Popup.PlacementTargetProperty,
            new Binding { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent) });

        FrameworkElementFactory popupBorder = new(typeof(Border)) { Name = "DropDownBorder" };
        popupBorder.SetValue(Border.CornerRadiusProperty, new CornerRadius(3));
        popupBorder.SetValue(Border.PaddingProperty, new Thickness(1));
        popupBorder.SetValue(UIElement.SnapsToDevicePixelsProperty, true);
        // The list's minimum width follows the ComboBox's ActualWidth, so the list is never
        // narrower than the box.
        popupBorder.SetBinding(FrameworkElement.MinWidthProperty,
            new Binding("ActualWidth") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent) });
        // The popup uses the system window background and text colours as dynamic resources, not
        // the ComboBox's Background. It updates if those system brushes change.
        popupBorder.SetValue(Border.BackgroundProperty, new DynamicResourceExtension(SystemColors.WindowBrushKey));
        popupBorder.SetBinding(Border.BorderBrushProperty, Templated("BorderBrush"));
        popupBorder.SetValue(Border.BorderThicknessProperty, new Thickness(1));

        FrameworkElementFactory scroll = new(typeof(ScrollViewer));
        scroll.SetValue(ScrollViewer.CanContentScrollProperty, true);
        scroll.SetValue(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Disabled);
        // The list scrolls beyond 200px. Horizontal scrolling is disabled, so long items are
        // clipped instead of widening the list.
        scroll.SetValue(FrameworkElement.MaxHeightProperty, 200.0);
        scroll.SetValue(Control.ForegroundProperty, new DynamicResourceExtension(SystemColors.WindowTextBrushKey));
        FrameworkElementFactory itemsPresenter = new(typeof(ItemsPresenter));
        itemsPresenter.SetValue(FrameworkElement.MarginProperty, new Thickness(0));
        scroll.AppendChild(itemsPresenter);
        popupBorder.AppendChild(scroll);
        popup.AppendChild(popupBorder);

        grid.AppendChild(popup);
        template.VisualTree = grid;

        // This trigger has no TargetName, so disabling the ComboBox fades the whole control to
        // 0.55 opacity.
        Trigger disabled = new() { Property = UIElement.IsEnabledProperty, Value = false };
        disabled.Setters.Add(new Setter(UIElement.OpacityProperty, 0.55));
        template.Triggers.Add(disabled);

        return template;
    }

    /// <summary>
    /// Gives the toggle a plain Transparent border and no visible chrome. The transparent fill
    /// still lets the toggle take clicks across its whole area.
    /// </summary>
    private static ControlTemplate ToggleTemplate()
    {
        ControlTemplate template = new(typeof(ToggleButton));
        FrameworkElementFactory border = new(typeof(Border));
        border.SetValue(Border.BackgroundProperty, Brushes.Transparent);
        template.VisualTree = border;
        return template;
    }

    /// <summary>
    /// Defaults to OneWay. The IsDropDownOpen binding on the toggle is the one caller that passes
    /// TwoWay.
    /// </summary>
    private static Binding Templated(string path, BindingMode mode = BindingMode.OneWay) =>
        new(path)
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent),
            Mode = mode
        };
}
