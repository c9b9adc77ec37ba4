/*
 * Lays out a grid of clickable color buttons from a brush array so the user can pick a color to
 * sort by. A null entry in the array stands for "no cell color" and becomes a full-width button in
 * the first row. Initialize stores the spread and brushes, loads the XAML and builds the grid
 * once. A click records the button's brush index and brush and raises OnColorSelected. GetBrushes
 * turns filter data fills or font colors into brushes, depending on the SortOn value.
 */
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.Core;
using GrapeCity.Wpf.SpreadSheet.Res;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
  internal partial class CustomSortColorListerControl : UserControl
  {
    /// <summary>
    /// Index into _brushes of the clicked button; it stays -1 until a click.
    /// </summary>
    private int _selectedIndex = -1;
    /// <summary>
    /// Position of the first null brush, or -1 when there is none.
    /// </summary>
    private int _specialColorIndex = -1;
    private BelnoRex _spread;
    private Brush[] _brushes;
    private Brush _selectedBrush;

    internal event EventHandler<EventArgs> OnColorSelected;

    public Brush SelectedBrush => this._selectedBrush;

    public int SelectedIndex => this._selectedIndex;

    internal CustomSortColorListerControl()
    {
    }

    /// <summary>
    /// InitializeComponent must come before SetupChildrenControls, which reads GridCellColor from
    /// the loaded XAML.
    /// </summary>
    public void Initialize(BelnoRex spread, FilterData filterData, Brush[] brushes)
    {
      this._spread = spread;
      this._brushes = brushes;
      this.InitializeComponent();
      this.SetupChildrenControls();
    }

    /// <summary>
    /// Cell colors are turned into brushes through the shared objects, and font colors through the
    /// color converter. Any other SortOn value returns null.
    /// </summary>
    private Brush[] GetBrushes(FilterData data, SortOn sortOn)
    {
      switch (sortOn)
      {
        case SortOn.CellColor:
          Brush[] brushArray = new Brush[data.Fills.Length];
          SharedObjects sharedObjects = this._spread.SharedObjects;
          for (int index = 0; index < brushArray.Length; ++index)
            brushArray[index] = sharedObjects.GetBrush(ref data.Fills[index]);
          return brushArray;
        case SortOn.FontColor:
          Brush[] brushArray1 = new Brush[data.FontColors.Length];
          ConverterBase<System.Windows.Media.Color, GrapeCity.Spreadsheet.Color> colorConverter = this._spread.SharedObjects.ColorConverter;
          for (int index = 0; index < brushArray1.Length; ++index)
            brushArray1[index] = (Brush) new SolidColorBrush(colorConverter.ConvertCore(ref data.FontColors[index]));
          return brushArray1;
        default:
          return (Brush[]) null;
      }
    }

    private void SetupChildrenControls()
    {
      Grid gridCellColor = this.GridCellColor;
      // A grid that already has children is left as it is, so the layout is built only once.
      if (gridCellColor == null || gridCellColor.Children.Count != 0)
        return;
      bool hasNoColorButton = false;
      Brush[] brushes = this._brushes;
      if (brushes == null)
        return;
      hasNoColorButton = (this._specialColorIndex = Array.FindIndex<Brush>(brushes, (Predicate<Brush>) (x => x == null))) != -1;
      int length = brushes.Length;
      int maxColumns = 5;
      int minColumns = hasNoColorButton ? 3 : 1;
      // With 7 brushes including one null, there are max(3, min(5,7)) = 5 columns. With 2 brushes
      // including one null, there are max(3,2) = 3 columns, so the no-color button spans at least
      // 3 columns.
      int colCount = Math.Max(minColumns, Math.Min(maxColumns, brushes.Length));
      int buttonWidth = 26;
      int buttonHeight = 18;
      int noColorButtonHeight = 24;
      for (int index = 0; index < colCount; ++index)
        gridCellColor.ColumnDefinitions.Add(new ColumnDefinition()
        {
          Width = new GridLength(1.0, GridUnitType.Star)
        });
      // For 7 brushes with one null, this gives ceil(6/5)+1 = 3 rows: one for the no-color button
      // and two for swatches.
      int rowCount = (int) Math.Ceiling((double) (length - (hasNoColorButton ? 1 : 0)) / (double) colCount) + (hasNoColorButton ? 1 : 0);
      for (int index = 0; index < rowCount; ++index)
        gridCellColor.RowDefinitions.Add(new RowDefinition()
        {
          Height = new GridLength(1.0, GridUnitType.Star)
        });
      int row = 0;
      if (hasNoColorButton)
      {
        Button element = new Button()
        {
          Content = (object) SR<ResourceStrings>.GetString("Order_NoCellColor"),
          Width = (double) (colCount * buttonWidth),
          Height = (double) noColorButtonHeight,
          Background = (Brush) new SolidColorBrush(System.Windows.Media.Color.FromRgb(byte.MaxValue, byte.MaxValue, byte.MaxValue))
        };
        // The tag holds the null brush's index, so a click on it makes SelectedBrush null.
        element.Tag = (object) this._specialColorIndex;
        element.Click += new RoutedEventHandler(this.btnIconPicker_Click);
        Grid.SetRow((UIElement) element, 0);
        Grid.SetColumnSpan((UIElement) element, colCount);
        Grid.SetColumn((UIElement) element, 0);
        gridCellColor.Children.Add((UIElement) element);
        ++row;
      }
      for (int brushIndex = 0; brushIndex < length; ++brushIndex)
      {
        if (brushes[brushIndex] != null)
        {
          Button element = new Button()
          {
            Width = (double) buttonWidth,
            Height = (double) buttonHeight,
            Tag = (object) brushIndex,
            Content = (object) new System.Windows.Shapes.Rectangle()
            {
              Fill = brushes[brushIndex],
              Width = 20.0,
              Height = 12.0,
              Stroke = (Brush) Brushes.Gray,
              StrokeThickness = 1.0
            }
          };
          element.Click += new RoutedEventHandler(this.btnIconPicker_Click);
          // The column comes from the brush's index in the array. The row moves down after a
          // button lands in the last column; for example, with 5 columns, index 4 ends row 1.
          int column = brushIndex % colCount;
          Grid.SetRow((UIElement) element, row);
          Grid.SetColumn((UIElement) element, column);
          gridCellColor.Children.Add((UIElement) element);
          if (column == colCount - 1)
            ++row;
        }
      }
      // Forces measure and arrange now, so the new buttons are sized before the control is shown.
      gridCellColor.UpdateLayout();
    }

    private void btnIconPicker_Click(object sender, RoutedEventArgs e)
    {
      if (!(sender is Button button) || button == null)
        return;
      // The Tag is always an int set during setup, so the cast holds for both the swatch buttons
      // and the no-color button.
      this._selectedIndex = (int) button.Tag;
      this._selectedBrush = this._brushes[this._selectedIndex];
      this.OnColorSelected?.Invoke((object) this, new EventArgs());
    }
  }
}
