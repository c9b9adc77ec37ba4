/*
 * Shows a grid of color swatch buttons plus a "no color" button and keeps the chosen nullable
 * spreadsheet Color in the SelectedColor dependency property. Each swatch column holds theme-color
 * variants in every row but the last, and the last row holds a standard color. LoadData must
 * supply the spread first. After that, each render size change refills the swatches from the
 * workbook and marks the swatch that matches the selection. Setting SelectedColor unmarks the
 * previous swatch, stores the value, marks the matching swatch and refreshes the no-color button.
 * Auto and empty colors are shown by highlighting the no-color button, not a swatch.
 */
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.Core.Internal;
using GrapeCity.Wpf.SpreadSheet.UI;
using System;
using System.Collections.Generic;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Color = GrapeCity.Spreadsheet.Color;

#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
  internal partial class CustomColorPicker : UserControl
  {
    /// <summary>
    /// Defaults to Color.Auto. Each change of the value goes through OnSelectedColorChanged, which
    /// raises the bubbling SelectedColorChanged event.
    /// </summary>
    public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(nameof (SelectedColor), typeof (Color?), typeof (CustomColorPicker), (PropertyMetadata) new UIPropertyMetadata((object) Color.Auto, new PropertyChangedCallback(CustomColorPicker.OnSelectedColorChanged)));
    public static readonly RoutedEvent SelectedColorChangedEvent = EventManager.RegisterRoutedEvent(nameof (SelectedColorChanged), RoutingStrategy.Bubble, typeof (RoutedEventHandler), typeof (CustomColorPicker));
    /// <summary>
    /// Last swatch that UpdateSelected marked. It is null when the selection was cleared with a
    /// null color.
    /// </summary>
    private ColorButtonExtensions oldButtonActived;
    public BelnoRex _spread;
    private ResourceManager resourceManager => ResourceManagers.CustomColorPicker;

    public Color? SelectedColor
    {
      get => (Color?) this.GetValue(CustomColorPicker.SelectedColorProperty);
      set
      {
        // Unmarks the old swatch before the new value is stored, so UpdateSelected still sees the
        // old stored color at this point.
        if (this.oldButtonActived != null)
          this.UpdateSelected(new Color?(this.oldButtonActived.Fill), false);
        this.SetValue(CustomColorPicker.SelectedColorProperty, (object) value);
        this.UpdateSelected(value);
        this.UpdateButtonNoColor();
      }
    }

    protected override void OnGotFocus(RoutedEventArgs e)
    {
      base.OnGotFocus(e);
      Color? selectedColor = this.SelectedColor;
      // A null, empty or auto selection counts as "no color", so focus goes to the no-color button
      // instead of a swatch.
      if (!selectedColor.HasValue || selectedColor.HasValue && (selectedColor.Value.IsEmpty() || selectedColor.Value.IsAutoColor()))
      {
        this.noColor.Focus();
        this.UpdateButtonNoColor();
      }
      else
      {
        if (this.oldButtonActived == null)
          return;
        this.oldButtonActived.Focus();
      }
    }

    private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      // WPF calls this only when the stored value actually changes, so assigning the same color
      // again raises no event.
      if (!(d is CustomColorPicker customColorPicker) || CustomColorPicker.SelectedColorChangedEvent == null)
        return;
      ((UIElement) customColorPicker).RaiseEvent(new RoutedEventArgs(CustomColorPicker.SelectedColorChangedEvent, (object) customColorPicker));
    }

    public event RoutedEventHandler SelectedColorChanged
    {
      add => this.AddHandler(CustomColorPicker.SelectedColorChangedEvent, (Delegate) value);
      remove => this.RemoveHandler(CustomColorPicker.SelectedColorChangedEvent, (Delegate) value);
    }

    public CustomColorPicker()
    {
      // Makes XAML bindings resolve against this control's own properties.
      this.DataContext = (object) this;
      this.InitializeComponent();
      this.noColor.Content = (object) this.resourceManager.GetString("CustomColorPicker.NoColor");
      this.labelBackground.Content = (object) this.resourceManager.GetString("labelBackgroundColor.Text");
      this.noColor.GotFocus += new RoutedEventHandler(noColor_GotFocus);
      this.noColor.LostFocus += new RoutedEventHandler(noColor_LostFocus);
      // Goes through the setter rather than relying on the default value, so the no-color button
      // is highlighted from the start.
      this.SelectedColor = new Color?(Color.Auto);
    }

    private void noColor_LostFocus(object sender, RoutedEventArgs e) => this.UpdateButtonNoColor();

    private void noColor_GotFocus(object sender, RoutedEventArgs e) => this.UpdateButtonNoColor();

    /// <summary>
    /// Must run before swatches can be filled, because OnRenderSizeChanged returns early while
    /// _spread is null; the converter also needs the spread's shared objects.
    /// </summary>
    internal void LoadData(BelnoRex spread)
    {
      this._spread = spread;
      ((ButtonToColorConverter) this.Resources[(object) "ButtonToColorConverter"]).SharedObject = spread.SharedObjects;
    }

    private void UpdateButtonNoColor()
    {
      Color? selectedColor = this.SelectedColor;
      // The highlight shade is used when the selection is auto or empty, or while the button has
      // focus; otherwise the background is white, which includes a null selection.
      if (selectedColor.HasValue && (selectedColor.Value.IsAutoColor() || selectedColor.Value.IsEmpty()) || this.noColor.IsFocused)
        this.noColor.Background = (Brush) new SolidColorBrush(System.Windows.Media.Color.FromRgb(190, (byte) 230, (byte) 253));
      else
        this.noColor.Background = (Brush) new SolidColorBrush(Colors.White);
    }

    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
      base.OnRenderSizeChanged(sizeInfo);
      if (this._spread == null)
        return;
      // Recolors every swatch from the workbook, then marks the current selection again on the
      // recolored buttons.
      this.InitColor((Workbook) this._spread.Workbook);
      this.UpdateSelected(this.SelectedColor);
    }

    /// <summary>
    /// With a null color, unmarks and forgets the active swatch. If the stored selection is auto or
    /// empty and a swatch is active, it only unmarks that swatch. Otherwise it scans column by
    /// column through rows LineColors0.. and sets isActive on the first button whose Fill equals
    /// the color. If no button matches, oldButtonActived keeps its old value.
    /// </summary>
    private void UpdateSelected(Color? selectedColor, bool isActive = true)
    {
      if (!selectedColor.HasValue)
      {
        if (this.oldButtonActived != null)
          this.oldButtonActived.IsActive = false;
        this.oldButtonActived = (ColorButtonExtensions) null;
      }
      else
      {
        Color? storedColor = this.SelectedColor;
        // Tests the stored SelectedColor, not the argument: called from the setter with an old
        // auto value, this just deactivates the remembered swatch.
        if ((storedColor.HasValue ? (storedColor.GetValueOrDefault().IsAutoColor() ? 1 : (storedColor.GetValueOrDefault().IsEmpty() ? 1 : 0)) : 0) != 0 && this.oldButtonActived != null)
          this.oldButtonActived.IsActive = false;
        else
        {
          int colorColumnCount = ColorPickerDropdown.COLOR_COLUMN_COUNT;
          int colorRowCount = ColorPickerDropdown.COLOR_ROW_COUNT;
          for (int column = 0; column < colorColumnCount; ++column)
          {
            ColorButtonExtensions colorButton = (ColorButtonExtensions) null;
            for (int row = 0; row < colorRowCount; ++row)
            {
              RangeItems rangeItems = (RangeItems) this.FindName("LineColors" + row.ToString());
              // Returns without marking anything if a row's template has not yet produced its
              // StackPanel.
              if (!(((Control) rangeItems).Template.FindName("RangeItems", (FrameworkElement) rangeItems) is StackPanel stackPanel))
                return;
              colorButton = (ColorButtonExtensions) stackPanel.Children[column];
              if (colorButton.Fill.Equals((object) selectedColor))
              {
                colorButton.IsActive = isActive;
                this.oldButtonActived = colorButton;
                return;
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// For column c, row r below the last gets theme color c with adjustment
    /// themeAdjustColors[c][r]; for example, column 2, row 0 uses themeAdjustColors[2][0]. The last
    /// row takes standarColors[c].
    /// </summary>
    private void InitColor(Workbook workbook)
    {
      if (workbook == null)
        return;
      Dictionary<int, double[]> themeAdjustColors = ColorPickerDropdown.themeAdjustColors;
      System.Windows.Media.Color[] standarColors = ColorPickerDropdown.standarColors;
      int colorColumnCount = ColorPickerDropdown.COLOR_COLUMN_COUNT;
      int colorRowCount = ColorPickerDropdown.COLOR_ROW_COUNT;
      for (int column = 0; column < colorColumnCount; ++column)
      {
        Color[] colors = new Color[colorRowCount];
        for (int row = 0; row < colorRowCount; ++row)
        {
          if (row == colorRowCount - 1)
            colors[colorRowCount - 1] = Color.FromArgb((int) standarColors[column].R, (int) standarColors[column].G, (int) standarColors[column].B);
          else
            colors[row] = Color.FromThemeColor((GrapeCity.Core.ThemeColors) column, themeAdjustColors[column][row]);
          RangeItems rangeItems = (RangeItems) this.FindName("LineColors" + row.ToString());
          StackPanel stackPanel = (StackPanel) ((Control) rangeItems).Template.FindName("RangeItems", (FrameworkElement) rangeItems);
          ColorButtonExtensions colorButton = (ColorButtonExtensions) stackPanel.Children[column];
          colorButton.Fill = colors[row];
          // Converts through the workbook so theme-based Fill values become concrete brush colors.
          colorButton.Background = (Brush) new SolidColorBrush(SpreadsheetHelper.ToPlatformColor(colorButton.Fill, workbook));
        }
      }
    }

    [System.Reflection.Obfuscation(Exclude = true)]
    private void Button_Click(object sender, RoutedEventArgs e)
    {
      ColorButtonExtensions colorButtonExtensions = sender as ColorButtonExtensions;
      // Leaves the click unhandled so it keeps bubbling to parent handlers.
      e.Handled = false;
      this.SelectedColor = new Color?(colorButtonExtensions.Fill);
    }

    private void noColor_Click(object sender, RoutedEventArgs e)
    {
      Color? selectedColor = this.SelectedColor;
      // Selecting "no color" while already Auto would not change the property, so the event is
      // raised here by hand; otherwise listeners would never hear the repeated choice.
      if (selectedColor.HasValue && selectedColor.Value.IsAutoColor() && CustomColorPicker.SelectedColorChangedEvent != null)
        this.RaiseEvent(new RoutedEventArgs(CustomColorPicker.SelectedColorChangedEvent, (object) this));
      this.SelectedColor = new Color?(Color.Auto);
    }
  }
}
