/*
 * Cell type that shows each cell as a button running a configurable ICommand. Content,
 * ContentTemplate and Command are stored by name and copied onto button elements through the
 * static property map; a cell with no Content shows its own text instead. Painting creates a fresh
 * ButtonEditElement inside a ButtonCellBorder, while size measurement reuses one pooled Button, so
 * preferred width and height are computed without painting. Space or Return on a cell with a
 * Command yields a command object that passes the worksheet, cell position and
 * CustomCommandParameter to that Command. Content, CustomCommandParameter and ContentTemplate are
 * written to and read back from a btn XML element.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Commands;
using GrapeCity.Spreadsheet.IO.OpenXml;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;
using Border = System.Windows.Controls.Border;
using Style = System.Windows.Style;

namespace GrapeCity.Wpf.SpreadSheet.CellType
{
  public class ButtonCellType : BuiltinCellTypeBase
  {
    /// <summary>
    /// Maps the property names used with GetValue and SetValue to the WPF dependency properties
    /// that ApplyDependencyProperties sets. CustomCommandParameter is not in the map and is
    /// assigned separately.
    /// </summary>
    private static Dictionary<string, DependencyProperty> _propertyMap;
    /// <summary>
    /// Factory created on first use, and the handle to the measurement Button it supplies; see
    /// GetMeasureButton.
    /// </summary>
    private ElementFactory<Button> _buttonFactory;
    private ElementHandle<Button> _buttonHandle;

    static ButtonCellType()
    {
      _propertyMap = new Dictionary<string, DependencyProperty>();
      _propertyMap.Add(nameof (Content), ContentControl.ContentProperty);
      _propertyMap.Add(nameof (Command), ButtonBase.CommandProperty);
      _propertyMap.Add(nameof (ContentTemplate), ContentControl.ContentTemplateProperty);
    }

    /// <summary>
    /// Used by Clone to build a copy from source through the base constructor.
    /// </summary>
    private protected ButtonCellType(ButtonCellType source) : base(source)
    {
    }

    public ButtonCellType()
    {
    }

    public object Content
    {
      get => GetValue(nameof (Content), null);
      set => SetValue(nameof (Content), value);
    }

    public DataTemplate ContentTemplate
    {
      get => (DataTemplate) GetValue(nameof (ContentTemplate), null);
      set => SetValue(nameof (ContentTemplate), value);
    }

    public ICommand Command
    {
      get => (ICommand) GetValue(nameof (Command), null);
      set => SetValue(nameof (Command), value);
    }

    public object CustomCommandParameter
    {
      get => GetValue(nameof (CustomCommandParameter), null);
      set => SetValue(nameof (CustomCommandParameter), value);
    }

    protected override FrameworkElement GenerateDisplayElement()
    {
      var buttonEditElement = new ButtonEditElement();
      return buttonEditElement;
    }

    /// <summary>
    /// A button does not turn typed text into a value, so every text is reported invalid and yields
    /// null.
    /// </summary>
    protected internal override object TextToValue(string text, out bool textIsValid)
    {
      textIsValid = false;
      return null;
    }

    protected override ICellTypeCommand ProcessReversedKey(KeyEventArgs e, IInputElement inputElement)
    {
      ICellTypeCommand result;
      // Only Space and Return trigger the button, and only when a Command is set. Any other key,
      // or a missing Command, yields null.
      if (Command != null && (e.Key == Key.Space ||
                              e.Key == Key.Return))
      {
        result = new ButtonCellTypeCommand(this);
      }
      else
      {
        result = null;
      }

      return result;
    }

    protected override ICellType Clone()
    {
      return new ButtonCellType(this);
    }

    protected override bool ContainsFocus(FrameworkElement editor, IInputElement element)
    {
      return true;
    }

    /// <summary>
    /// No editing command, editing element or editing value is produced: button cells are not
    /// edited in place.
    /// </summary>
    protected override Command GetEditingCommand(Worksheet worksheet, int row, int column, bool arrayFormula,
      CellData cellData, FrameworkElement editor)
    {
      return null;
    }

    public override FrameworkElement GetEditingElement(PaintingContext paintingContext, int row, int column,
      CellData paintingData, EventArgs eventArgs)
    {
      return null;
    }

    public override EditingData GetEditingValue(Worksheet worksheet, int row, int column, FrameworkElement editor)
    {
      return EditingData.Empty;
    }

    /// <summary>
    /// No formatter is supplied; ToNumberFormat reports General instead.
    /// </summary>
    protected override IFormatter GetFormatter(CultureInfo culture)
    {
      return null;
    }

    /// <summary>
    /// Wraps the owner's Command. It builds a new CellCommandParameter from the target cell on
    /// every CanExecute and Execute call, so the Command sees the CustomCommandParameter that is
    /// current at the time of the call.
    /// </summary>
    private class ButtonCellTypeCommand : ICellTypeCommand
    {
      private ButtonCellType _owner;

      public ButtonCellTypeCommand(ButtonCellType owner)
      {
        _owner = owner;
      }

      public bool CanExecute(CellTypeCommandParameter cellTypeCommandParameters)
      {
        return _owner.Command.CanExecute(new CellCommandParameter(cellTypeCommandParameters.Worksheet,
          cellTypeCommandParameters.Cell.Row,
          cellTypeCommandParameters.Cell.Column, _owner.CustomCommandParameter));
      }

      public void Execute(CellTypeCommandParameter cellTypeCommandParameters)
      {
        _owner.Command.Execute(new CellCommandParameter(cellTypeCommandParameters.Worksheet,
          cellTypeCommandParameters.Cell.Row,
          cellTypeCommandParameters.Cell.Column, _owner.CustomCommandParameter));
      }
    }

    /// <summary>
    /// Places its child at the top-left at the child's desired size instead of stretching it across
    /// the cell, while still claiming the whole final size. Child must be set before arrange.
    /// </summary>
    private class ButtonCellBorder : Border
    {
      public ButtonCellBorder()
      {
        BorderThickness = new Thickness(0.0);
      }

      protected override Size ArrangeOverride(Size finalSize)
      {
        var child = Child;
        // Example: a child with a desired size of 40x20 in a 100x30 cell is arranged at
        // (0,0,40,20), and the border still returns 100x30.
        Rect finalRect = new Rect(0.0, 0.0, child.DesiredSize.Width, child.DesiredSize.Height);
        child.Arrange(finalRect);
        return finalSize;
      }
    }

    public override UIElement PaintContent(PaintingContext paintingContext, int row, int column, CellData cellData)
    {
      // A new element is generated for every paint.
      ButtonEditElement buttonEditElement = GenerateDisplayElement() as ButtonEditElement;
      if (buttonEditElement != null)
      {
        ApplyDependencyProperties(_propertyMap, buttonEditElement);
        // With no explicit Content, the button shows the cell's text as returned by GetText for
        // this workbook.
        if (GetValue(nameof (Content), null) == null)
        {
          buttonEditElement.SetValue(ContentControl.ContentProperty,
            cellData.GetText(paintingContext.Workbook));
        }

        buttonEditElement.CustomCommandParameter = CustomCommandParameter;
        // CommandParameter carries the worksheet and this cell's row and column, so the Command
        // receives the position of the painted cell.
        buttonEditElement.CommandParameter = new CellCommandParameter(paintingContext.Worksheet, row, column,
          CustomCommandParameter);
        base.ApplyDisplayStyle(buttonEditElement);
        // The style is based on DisplayElementStyle, so the setters added from the cell format's
        // alignment and font are layered over it. Center is passed as the horizontal fallback.
        Style style = new Style();
        style.BasedOn = DisplayElementStyle;
        Workbook workbook = paintingContext.Workbook as Workbook;
        StyleFormat normalStyle = workbook.Styles.NormalStyle;
        StyleFormat format = cellData.CellFormat.Format;
        EditBaseCellType.SetHorizontalAlignment(style, format.Alignment, TextAlignment.Center);
        EditBaseCellType.SetVerticalAlignment(style, format.Alignment);
        // The font setters receive the cell font, the normal-style font and the painting zoom
        // scale.
        EditBaseCellType.ApplyFontSetters(style, DisplayElementStyle, format.Font, normalStyle.Font, paintingContext,
          paintingContext.ZoomScale);
        buttonEditElement.Style = style;
        buttonEditElement.Padding = default(Thickness);
      }

      ButtonCellBorder border = new ButtonCellBorder();
      border.Child = buttonEditElement;
      border.Padding = default(Thickness);
      border.Margin = default(Thickness);
      return border;
    }

    private Button GetMeasureButton()
    {
      // The factory is created on first use. The Button is reacquired whenever the handle is
      // missing or no longer alive, so repeated measurements share one element.
      if (_buttonFactory == null)
      {
        _buttonFactory = ElementFactory2.CreateFactory<Button>();
      }

      if (_buttonHandle == null || !_buttonHandle.IsAlive)
      {
        _buttonHandle = _buttonFactory.Acquire();
      }

      return _buttonHandle.Element;
    }

    protected override int GetPreferredWidth(PaintingContext paintingContext, object cellValue, ref CfExecutedResult cellFormat,
      double height)
    {
      return MeasurePreferredSize(true, paintingContext, cellValue, ref cellFormat, height);
    }

    protected override int GetPreferredHeight(PaintingContext paintingContext, object cellValue, ref CfExecutedResult cellFormat,
      double width)
    {
      return MeasurePreferredSize(false, paintingContext, cellValue, ref cellFormat, width);
    }

    private int MeasurePreferredSize(bool measureWidth, PaintingContext paintingContext, object cellValue, ref CfExecutedResult cellFormat,
      double constraint)
    {
      double size;
      // There is nothing to display, so the preferred size is zero without any measuring.
      if (cellValue == null && Content == null)
      {
        size = 0.0;
      }
      else
      {
        var cellData = CellData.Create(cellValue, cellFormat);
        Button button = GetMeasureButton();
        Style style = new Style();
        style.BasedOn = DisplayElementStyle;
        Workbook workbook = paintingContext.Workbook as Workbook;
        StyleFormat normalStyle = workbook.Styles.NormalStyle;
        var format = cellData.CellFormat.Format;
        EditBaseCellType.SetHorizontalAlignment(style, format.Alignment, TextAlignment.Center);
        EditBaseCellType.SetVerticalAlignment(style, format.Alignment);
        var zoomScale = paintingContext.ZoomScale;
        var font = format.Font;
        // The font size is multiplied by the zoom here and ApplyFontSetters gets a scale of 1.0,
        // so the button is measured at its zoomed size. The result is divided back by the zoom
        // further down.
        font.Size *= zoomScale;
        EditBaseCellType.ApplyFontSetters(style, DisplayElementStyle, font, normalStyle.Font, paintingContext, 1.0);
        button.Style = style;
        if (button.Parent == null)
        {
          ButtonCellBorder border = new ButtonCellBorder();
          border.Child = button;
        }

        ApplyDependencyProperties(_propertyMap, button);
        if (GetValue(nameof (Content), null) == null)
        {
          button.SetValue(ContentControl.ContentProperty, cellData.GetText(paintingContext.Workbook));
        }

        ApplyDisplayStyle(button);
        // The measured axis is left infinite so the button reports its natural extent along it,
        // limited by constraint on the other axis.
        var availableSize = measureWidth ? new Size(double.PositiveInfinity, constraint) : new Size(constraint, double.PositiveInfinity);
        button.Measure(availableSize);
        var measured = measureWidth ? button.DesiredSize.Width : button.DesiredSize.Height;
        // Example: a desired width of 151 at zoom 1.5 gives ceil(100.67) = 101 unzoomed units.
        size = (int) Math.Ceiling(measured / zoomScale);
      }

      return (int) size;
    }

    protected override NumberFormat ToNumberFormat()
    {
      return NumberFormat.General;
    }

    protected override Guid UniqueKey => ButtonCellTypeId;

    /// <summary>
    /// Export is requested whichever properties are set, including when none are.
    /// </summary>
    protected override bool IsRequiredExport()
    {
      return true;
    }

    protected override void Import(System.Xml.XmlReader reader, ImportContext context)
    {
      // An empty element has no children to read.
      bool isEmptyElement = reader.IsEmptyElement;
      if (!isEmptyElement)
      {
        while (reader.Read())
        {
          System.Xml.XmlNodeType nodeType = reader.NodeType;
          // Reading stops at the first end element, which is taken as the close of this cell
          // type's element.
          if (nodeType == System.Xml.XmlNodeType.EndElement)
          {
            break;
          }

          if (nodeType == System.Xml.XmlNodeType.Element)
          {
            string name = reader.Name;
            if (name != null)
            {
              // Element names match those written by Export. Elements with other names are passed
              // over as the loop keeps reading.
              if (name == "content")
              {
                Content = CellContentSerializer.ReadContent(reader);
                continue;
              }

              if (name == "customcommandparameter")
              {
                CustomCommandParameter = CellContentSerializer.ReadContent(reader);
                continue;
              }

              // Import ContentTemplate (XAML DataTemplate stored as string)
              if (name == "contentTemplate")
              {
                // A null result leaves ContentTemplate unchanged.
                var dt = CellContentSerializer.ReadXamlObject<DataTemplate>(reader);
                if (dt != null) ContentTemplate = dt;
                continue;
              }
            }
          }
        }
      }

      return;
    }

    protected override void Export(System.Xml.XmlWriter writer, ExportContext context)
    {
      // Content and CustomCommandParameter are written only when non-null, each through
      // CellContentSerializer under the names Import looks for.
      writer.WriteStartElement("btn");
      if (Content != null)
      {
        CellContentSerializer.WriteContent(writer, Content, "content");
      }

      object customCommandParameter = CustomCommandParameter;
      if (customCommandParameter != null)
      {
        CellContentSerializer.WriteContent(writer, customCommandParameter, "customcommandparameter");
      }

      // Export ContentTemplate (if it's a DataTemplate)
      var contentTemplate = ContentTemplate;
      if (contentTemplate != null)
      {
        try
        {
          // The template is stored as its XAML text. If saving throws or produces empty text, no
          // contentTemplate element is written and the btn element is still closed.
          var xaml = System.Windows.Markup.XamlWriter.Save(contentTemplate);
          if (!string.IsNullOrEmpty(xaml))
          {
            writer.WriteElementString("contentTemplate", xaml);
          }
        }
        catch { }
      }
      writer.WriteEndElement();
    }
  }
}
