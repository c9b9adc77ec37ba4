/*
 * Shows a worksheet cell's value as a check box and converts between cell values and checked
 * states. PaintContent builds a fresh CheckBoxEditElement for display, and ApplyDisplayElement
 * sets it up from the stored properties, the cell value and the cell format. GetEditingElement
 * wraps a painted element for editing, and GetEditingValue reads its IsChecked back as the new
 * cell value. Pressing Space yields a CheckBoxCommand, which runs the user Command, toggles the
 * editing check box, or submits a cell edit through the workbook's command manager. Preferred
 * sizes are measured on one reusable element kept through a factory and handle, and Import and
 * Export read and write the settings as XML.
 */
using GrapeCity.Spreadsheet;
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Xml;
using GrapeCity.Spreadsheet.IO.OpenXml;
using Border = System.Windows.Controls.Border;
using Style = System.Windows.Style;

namespace GrapeCity.Wpf.SpreadSheet.CellType
{
    /// <summary>
    /// Provides the control to display a check box.
    /// </summary>
    public class CheckBoxCellType : BuiltinCellTypeBase
    {
        /// <summary>
        /// Static and shared by every instance. It pairs the stored property names that map
        /// straight onto WPF dependency properties with those properties, and is passed to
        /// ApplyDependencyProperties when painting and when measuring. The four content properties
        /// are not in it; ApplyDisplayStyle sets them instead.
        /// </summary>
        private static readonly Dictionary<string, DependencyProperty> _propertyMap;
        /// <summary>
        /// Created lazily by GetMeasureElement and kept for the life of this cell type, so
        /// measuring does not build a new element on each call.
        /// </summary>
        private ElementFactory<CheckBoxEditElement> _elementFactory;
        /// <summary>
        /// Handle to the element used for measuring. GetMeasureElement acquires a new one when this
        /// is null or no longer alive.
        /// </summary>
        private ElementHandle<CheckBoxEditElement> _elementHandle;
        /// <summary>
        /// Used by Clone. All copying of stored property values is left to the base constructor.
        /// </summary>
        private protected CheckBoxCellType(CheckBoxCellType source)
            : base(source)
        {
        }
        static CheckBoxCellType()
        {
            // Runs once, before first use, so the map is filled before any instance paints or
            // measures.
            _propertyMap = new Dictionary<string, DependencyProperty>();
            _propertyMap.Add("ContentTemplate", System.Windows.Controls.ContentControl.ContentTemplateProperty);
            _propertyMap.Add("IsThreeState", System.Windows.Controls.Primitives.ToggleButton.IsThreeStateProperty);
        }
        /// <inheritdoc/>
        public CheckBoxCellType()
        {
        }

        /// <summary>
        /// Gets or sets a value indicating whether the control supports three states or two.
        /// The default value is false.
        /// </summary>
        /// <see cref="System.Windows.Controls.Primitives.ToggleButton.IsThreeStateProperty"/>
        [DefaultValue(false)]
        [CellTypeProperty(CellTypePropertyAttribute.NS_SC_CONTROL, UsageHintEx.Common, DefaultCategoryEx.BehaviorCategory)]
        [Description("Indicates whether the control supports two or three states.")]
        public bool IsThreeState
        {
            // Read through the base store by name, with false as the default when the value was
            // never set. Export writes the attribute only when HasValue reports an explicit value,
            // so the default is not exported.
            get => (bool)GetValue("IsThreeState", false);
            set => SetValue("IsThreeState", value);
        }

        /// <inheritdoc cref="System.Windows.Controls.ContentControl.Content"/>
        [CellTypeProperty(CellTypePropertyAttribute.NS_SC_CONTROL, UsageHintEx.Common, DefaultCategoryEx.AppearanceCategory)]
        [Description("Gets or sets the content of a ContentControl.")]
        [Localizability(LocalizationCategory.NeverLocalize)]
        public object Content
        {
            // Null by default. Export skips null values, so an unset Content leaves no child
            // element.
            get => GetValue("Content", null);
            set => SetValue("Content", value);
        }

        /// <inheritdoc cref="System.Windows.Controls.ContentControl.ContentTemplate"/>
        [CellTypeProperty(CellTypePropertyAttribute.NS_SC_CONTROL, UsageHintEx.Common, DefaultCategoryEx.AppearanceCategory)]
        [Description("Gets or sets the data template used to display the content of a ContentControl.")]
        [Localizability(LocalizationCategory.NeverLocalize)]
        public DataTemplate ContentTemplate
        {
            get => (DataTemplate)GetValue("ContentTemplate", null);
            set => SetValue("ContentTemplate", value);
        }

        /// <inheritdoc/>
        [CellTypeProperty(CellTypePropertyAttribute.NS_SC_CONTROL, UsageHintEx.Common, DefaultCategoryEx.AppearanceCategory)]
        [Description("Gets or sets the content to display when a user checks the check box.")]
        [Localizability(LocalizationCategory.NeverLocalize)]
        public object TrueContent
        {
            // Handed to the check box by ApplyDisplayStyle together with the other content values.
            // UpdateContent then picks which one to show.
            get => GetValue("TrueContent", null);
            set => SetValue("TrueContent", value);
        }

        /// <inheritdoc/>
        [CellTypeProperty(CellTypePropertyAttribute.NS_SC_CONTROL, UsageHintEx.Common, DefaultCategoryEx.AppearanceCategory)]
        [Description("Gets or sets the content to display when a user clears the check box.")]
        [Localizability(LocalizationCategory.NeverLocalize)]
        public object FalseContent
        {
            get => GetValue("FalseContent", null);
            set => SetValue("FalseContent", value);
        }

        /// <inheritdoc/>
        [CellTypeProperty(CellTypePropertyAttribute.NS_SC_CONTROL, UsageHintEx.Common, DefaultCategoryEx.AppearanceCategory)]
        [Description("Gets or sets the content to display when a user's selection is indeterminate.")]
        [Localizability(LocalizationCategory.NeverLocalize)]
        public object IndeterminateContent
        {
            get => GetValue("IndeterminateContent", null);
            set => SetValue("IndeterminateContent", value);
        }

        /// <inheritdoc/>
        protected override bool IsFormulaEditorSupported()
        {
            // Returns false, so the formula editor is reported as unsupported for this cell type.
            return false;
        }
        /// <summary>
        /// Returns CheckBoxCellTypeId as the key that identifies this cell type.
        /// </summary>
        protected override Guid UniqueKey => CheckBoxCellTypeId;

        protected override bool IsRequiredExport()
        {
            // Returns true, so the settings of this cell type are always exported.
            return true;
        }

        /// <summary>
        /// Reads the attributes of the current element first, then its child elements. Only the
        /// IsThreeState attribute is recognized; any other attribute is ignored.
        /// </summary>
        protected override void Import(XmlReader reader, ImportContext context)
        {
            // Captured before moving to the attributes, because XmlReader reports IsEmptyElement
            // only while it sits on the element node itself.
            var isEmptyElement = reader.IsEmptyElement;
            if (reader.MoveToFirstAttribute())
            {
                do
                {
                    var n = reader.Name;
                    switch (n)
                    {
                        case "IsThreeState":
                            IsThreeState = OpenXmlHelper.ReadAttributeAsBoolean(reader);
                            break;

                    }
                } while (reader.MoveToNextAttribute());
            }

            // An empty element has no children, and reading on would consume nodes that belong
            // after it.
            if (!isEmptyElement)
            {
                var finished = false;
                // The first EndElement met ends the loop. Each recognized child must therefore be
                // consumed fully by CellContentSerializer.Read, or its own end tag would stop the
                // loop early.
                while (!finished && reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            switch (reader.Name)
                            {
                                // Child element names match the ones Export writes, so an exported
                                // cell type reads back with the same content values.
                                case "Content":
                                    Content = CellContentSerializer.Read(reader);
                                    break;
                                case "FalseContent":
                                    FalseContent = CellContentSerializer.Read(reader);
                                    break;
                                case "IndeterminateContent":
                                    IndeterminateContent = CellContentSerializer.Read(reader);
                                    break;
                                case "TrueContent":
                                    TrueContent = CellContentSerializer.Read(reader);
                                    break;
                            }
                            break;
                        case XmlNodeType.EndElement:
                            finished = true;
                            break;

                    }

                }
            }
        }
        /// <summary>
        /// Writes a single "ckb" element, with IsThreeState as "1" or "0". The attribute goes
        /// before the child elements because XmlWriter accepts attributes only before element
        /// content.
        /// </summary>
        protected override void Export(XmlWriter writer, ExportContext context)
        {
            writer.WriteStartElement("ckb");
            if (HasValue("IsThreeState"))
            {
                writer.WriteAttributeString("IsThreeState", IsThreeState ? "1" : "0");
            }
            if (Content != null)
            {
                CellContentSerializer.Write(writer, Content, "Content");
            }
            if (FalseContent != null)
            {
                CellContentSerializer.Write(writer, FalseContent, "FalseContent");
            }
            if (IndeterminateContent != null)
            {
                CellContentSerializer.Write(writer, IndeterminateContent, "IndeterminateContent");
            }
            if (TrueContent != null)
            {
                CellContentSerializer.Write(writer, TrueContent, "TrueContent");
            }
            
            writer.WriteEndElement();
        }

        
        /// <summary>
        /// Gets or sets a command of a <see cref="CheckBoxCellType"/>.
        /// </summary>
        /// <see cref="System.Windows.Controls.Primitives.ButtonBase.Command"/>
        [CellTypeProperty(CellTypePropertyAttribute.NS_SC_CONTROL, UsageHintEx.Common, DefaultCategoryEx.CommonCategory)]
        [Description("Gets or sets a command of a CheckBoxCellType")]
        [Localizability(LocalizationCategory.NeverLocalize)]
        public ICommand Command
        {
            // When set, Space runs this command instead of toggling the value. It is also copied
            // to the display element as CustomCommand.
            get => (ICommand)GetValue("Command", null);
            set => SetValue("Command", value);
        }

        /// <summary>
        /// Gets or sets a command parameter of a <see cref="CheckBoxCellType"/>.
        /// </summary>
        /// <see cref="System.Windows.Controls.Primitives.ButtonBase.CommandParameter"/>
        [CellTypeProperty(CellTypePropertyAttribute.NS_SC_CONTROL, UsageHintEx.Common, DefaultCategoryEx.CommonCategory)]
        [Description("Gets or sets a command parameter of a CheckBoxCellType")]
        [Localizability(LocalizationCategory.NeverLocalize)]
        public object CustomCommandParameter
        {
            // Wrapped with the sheet, row and column into a CellCommandParameter when
            // CheckBoxCommand runs the command. It is also copied onto the display element.
            get => GetValue("CustomCommandParameter", null);
            set => SetValue("CustomCommandParameter", value);
        }

        internal override bool IsCheckable => true;

        protected override FrameworkElement GenerateDisplayElement()
        {
            // Returns a new element on every call. PaintContent relies on this and casts the
            // result to CheckBoxEditElement.
            CheckBoxEditElement result = new CheckBoxEditElement();
            return result;
        }

        /// <summary>
        /// Converts typed text to a cell value. Null text gives null and counts as valid. "true" or
        /// "false", compared case-insensitively in the current culture, give the matching bool. Any
        /// other text gives null and marks the text invalid. For example, "TRUE" returns true, and
        /// "yes" returns null with textIsValid false.
        /// </summary>
        protected internal override object TextToValue(string text, out bool textIsValid)
        {
            textIsValid = true;
            if (text != null)
            {
                if (string.Equals(text, "true", StringComparison.CurrentCultureIgnoreCase))
                {
                    return true;
                }
                else if (string.Equals(text, "false", StringComparison.CurrentCultureIgnoreCase))
                {
                    return false;
                }
                else
                {
                    textIsValid = false;
                }
            }
            return null;
        }

        protected override ICellTypeCommand ProcessReversedKey(KeyEventArgs e, IInputElement inputElement)
        {
            // Space is taken here so it toggles the cell, and the focused input element is passed
            // on so the command can find a check box inside it. Other keys go to the base
            // handling.
            if(e.Key == System.Windows.Input.Key.Space)
            {
                return new CheckBoxCommand(this, inputElement);
            }
            return base.ProcessReversedKey(e, inputElement);
        }

        protected override ICellType Clone()
        {
            return new CheckBoxCellType(this);
        }

        protected override bool ContainsFocus(FrameworkElement editor, IInputElement element)
        {
            // Reports that the editor holds focus for any element passed in.
            return true;
        }
        /// <summary>
        /// Builds the editor by reusing PaintContent, so the editor and the display share the same
        /// setup, then wraps the check box in a CheckBoxEditWrapper.
        /// </summary>
        public override FrameworkElement GetEditingElement(PaintingContext paintingContext, int row, int column, CellData cellData, EventArgs eventArgs)
        {
            CheckBoxEditElement editElement = PaintContent(paintingContext, row, column, cellData) as CheckBoxEditElement;
            var grid = new CheckBoxEditWrapper(editElement);
            grid.MouseLeftButtonDown += OnEditorMouseLeftButtonDown;
            // A Transparent background, unlike a null one, makes the empty part of the wrapper
            // hit-testable, so clicks there also reach the handler.
            grid.Background = Brushes.Transparent;
            return grid;
        }

        private void OnEditorMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marks the left-button press as handled, so the event does not continue to routed
            // handlers above the editor.
            e.Handled = true;
        }

        internal override void ApplyCursor(FrameworkElement element, Cursor cursor)
        {
            // A non-null cursor is always replaced by Arrow. A null cursor clears the local value,
            // so a cursor from a style or an ancestor can apply again.
            if (element == null) return;
            if (cursor != null)
                element.Cursor = Cursors.Arrow;
            else
                element.ClearValue(FrameworkElement.CursorProperty);
        }

        /// <summary>
        /// Accepts three editor shapes: a Grid whose first child is the check box, a Border holding
        /// the check box, or the check box itself. A null IsChecked, whether the box is
        /// indeterminate or no check box was found, gives EditingData.Empty instead of a value.
        /// </summary>
        public override EditingData GetEditingValue(Worksheet worksheet, int row, int column, FrameworkElement editor)
        {
            bool? isChecked = null;
            var grid = editor as Grid;
            if (grid != null)
            {
                isChecked = (grid.Children[0] as CheckBoxEditElement).IsChecked;
            }
            else
            {
                CheckBoxEditElement checkBox = null;
                var border = editor as Border;
                if (border != null)
                {
                    checkBox = border.Child as CheckBoxEditElement;
                }
                if (checkBox == null)
                {
                    checkBox = editor as CheckBoxEditElement;
                }
                if (checkBox != null)
                {
                    isChecked = checkBox.IsChecked;
                }
            }

            if (!(isChecked == null))
            {
                return EditingData.FromValue(isChecked);
            }
            return EditingData.Empty;
        }

        /// <summary>
        /// Bools pass through unchanged. Any other non-null value goes through Convert.ChangeType
        /// with the current culture, and a failed conversion is swallowed and yields null. For
        /// example, "True" gives true, 0 gives false, 5 gives true, "abc" gives null, and null
        /// gives null.
        /// </summary>
        internal static bool? ToNullableBool(object value)
        {
            try
            {
                if (value != null && !(value is bool))
                {
                    value = Convert.ChangeType(value, typeof(bool), CultureInfo.CurrentCulture);
                }
            }
            catch
            {
            }
            if (value != null && value is bool)
            {
                return (bool)value;
            }
            return null;
        }
        public override UIElement PaintContent(PaintingContext paintingContext, int row, int column, CellData cellData)
        {
            var spread = paintingContext.Spread;
            // On the sheet being edited, the cell under edit, or the active new cell when row is
            // negative, is painted as a plain CellBackground rather than a check box.
            if (paintingContext.Worksheet == paintingContext.EditingWorksheet)
            {
                if (row >= 0 && row == spread.EditingRow && column == spread.EditingColumn)
                {
                    return new CellBackground();
                }
                else if (row < 0 && spread.IsActiveNewCell(column))
                {
                    return new CellBackground();
                }
            }

            var editor = GenerateDisplayElement() as CheckBoxEditElement;

            // Unless the protection mode is AllowUserToEditSelectedCells, a locked cell format
            // disables the check box. Without cell data, the Locked setting of the workbook's
            // normal style decides instead.
            if (paintingContext.Worksheet.ProtectionMode != ProtectionMode.AllowUserToEditSelectedCells)
            {
                if (cellData != null)
                {
                    CfExecutedResult cellFormat = cellData.CellFormat;
                    if (cellFormat.Format.Protection.Locked)
                    {
                        editor.IsEnabled = false;
                    }
                }
                else if (((Worksheet)paintingContext.Worksheet).Workbook.Styles.GetNormalStyleRef().Protection.Locked)
                {
                    editor.IsEnabled = false;
                }
            }
            ApplyDisplayElement(editor, paintingContext, cellData.Value, cellData.CellFormat.Format);
            return editor;
        }

        /// <summary>
        /// The map is applied before IsThreeState is read, so the check that follows sees this cell
        /// type's setting. In two-state mode a value that is not a bool becomes unchecked: a null
        /// value shows as false, while with IsThreeState set it shows as indeterminate.
        /// </summary>
        private void ApplyDisplayElement(UIElement editor, PaintingContext paintingContext, object value, StyleFormat format, bool reserved = false)
        {
            var checkBox = editor as CheckBoxEditElement;
            ApplyDependencyProperties(_propertyMap, checkBox);
            checkBox.CustomCommand = Command;
            checkBox.CustomCommandParameter = CustomCommandParameter;
            bool? nullable = ToNullableBool(value);
            if (!checkBox.IsThreeState && !nullable.HasValue)
            {
                nullable = false;
            }
            checkBox.SetValue(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, nullable);
            ApplyDisplayStyle(checkBox);
            // A new Style receives copies of the display style's setters, triggers, target type,
            // base style and resources. The alignment and font setters are then added to this
            // copy, not to DisplayElementStyle, which may already be sealed by WPF after use.
            Style style = new Style();
            if (DisplayElementStyle != null)
            {
                foreach (SetterBase setter in DisplayElementStyle.Setters)
                {
                    style.Setters.Add(setter);
                    Setter propertySetter = setter as Setter;
                    // When the display style sets a Cursor, the local cursor is cleared, because a
                    // local value would take precedence over the style's setter.
                    if (propertySetter != null && propertySetter.Property.PropertyType == typeof(Cursor))
                    {
                        ApplyCursor(checkBox, null);
                    }
                }
                foreach (TriggerBase trigger in DisplayElementStyle.Triggers)
                {
                    style.Triggers.Add(trigger);
                }
                style.TargetType = DisplayElementStyle.TargetType;
                style.BasedOn = DisplayElementStyle.BasedOn;
                style.Resources = DisplayElementStyle.Resources;
            }
            Workbook workbook = (Workbook)paintingContext.Workbook;
            EditBaseCellType.SetHorizontalAlignment(style, format.Alignment, System.Windows.TextAlignment.Left);
            EditBaseCellType.SetVerticalAlignment(style, format.Alignment);
            GrapeCity.Spreadsheet.Font font = format.Font;
            var zoomScale = paintingContext.ZoomScale;
            // The font size is divided by the zoom before the font setters are built, and the
            // whole check box is then scaled by a LayoutTransform of the same zoom. For example,
            // size 11 at zoom 1.25 is set as 8.8 before scaling.
            font.Size /= zoomScale;
            EditBaseCellType.ApplyFontSetters(style, DisplayElementStyle, font, workbook.Styles.NormalStyle.Font, paintingContext, 1.0);
            if (zoomScale != 1.0)
            {
                checkBox.LayoutTransform = new ScaleTransform(zoomScale, zoomScale);
            }
            checkBox.Style = style;
        }

        /// <summary>
        /// Runs the base styling first, then hands the four content values to the check box.
        /// UpdateContent then chooses which value to show for its current state.
        /// </summary>
        internal override void ApplyDisplayStyle(FrameworkElement element)
        {
            base.ApplyDisplayStyle(element);
            CheckBoxEditElement checkBox = element as CheckBoxEditElement;
            checkBox.DefaultContent = Content;
            checkBox.FalseContent = FalseContent;
            checkBox.TrueContent = TrueContent;
            checkBox.IndeterminateContent = IndeterminateContent;
            checkBox.UpdateContent();
        }

        /// <summary>
        /// Returns no formatter, because the cell shows a check box rather than formatted text.
        /// </summary>
        protected override IFormatter GetFormatter(CultureInfo culture)
        {
            return null;
        }

        protected override NumberFormat ToNumberFormat()
        {
            return NumberFormat.General;
        }

        /// <summary>
        /// Creates the factory on first use and acquires a new handle when the old one is missing
        /// or no longer alive. Repeated measurements therefore usually get the same element back.
        /// </summary>
        private CheckBoxEditElement GetMeasureElement()
        {
            if (this._elementFactory == null)
            {
                this._elementFactory = ElementFactory2.Create<CheckBoxEditElement>();
            }
            if (this._elementHandle == null || !this._elementHandle.IsAlive)
            {
                this._elementHandle = this._elementFactory.Acquire();
            }
            return this._elementHandle.Element;
        }
        protected override int GetPreferredHeight(PaintingContext paintingContext, object cellValue, ref CfExecutedResult cellFormat, double width)
        {
            // Measures the height with the width fixed to the given value.
            return MeasureExtent(false, paintingContext, cellValue, ref cellFormat, width);
        }

        protected override int GetPreferredWidth(PaintingContext paintingContext, object cellValue, ref CfExecutedResult cellFormat, double height)
        {
            // Measures the width with the height fixed to the given value.
            return MeasureExtent(true, paintingContext, cellValue, ref cellFormat, height);
        }

        private int MeasureExtent(bool horizontal, PaintingContext paintingContext, object value, ref CfExecutedResult cellFormat, double extent)
        {
            var editor = GetMeasureElement();
            // The first time, the element is placed in a CellBorder and its template is applied,
            // so template parts exist before Measure runs.
            if (editor.Parent == null)
            {
                var border = new CellBorder(paintingContext.HoverCellBackground);
                border.Child = editor;
                editor.ApplyTemplate();
            }

            var fmt = cellFormat.Format;
            // Repeats the setup from ApplyDisplayElement so the measured element matches the
            // painted one. Unlike that method, it applies no zoom font scaling and no layout
            // transform.
            ApplyDependencyProperties(_propertyMap, editor);
            bool? nullable = ToNullableBool(value);
            if (!editor.IsThreeState && !nullable.HasValue)
            {
                nullable = false;
            }
            editor.SetValue(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, nullable);
            ApplyDisplayStyle(editor);
            Style style = new Style();
            if (DisplayElementStyle != null)
            {
                foreach (SetterBase setter in DisplayElementStyle.Setters)
                {
                    style.Setters.Add(setter);
                    Setter propertySetter = setter as Setter;
                    if (propertySetter != null && propertySetter.Property.PropertyType == typeof(Cursor))
                    {
                        ApplyCursor(editor, null);
                    }
                }
                foreach (TriggerBase trigger in DisplayElementStyle.Triggers)
                {
                    style.Triggers.Add(trigger);
                }
                style.TargetType = DisplayElementStyle.TargetType;
                style.BasedOn = DisplayElementStyle.BasedOn;
                style.Resources = DisplayElementStyle.Resources;
            }
            Workbook workbook = (Workbook)paintingContext.Workbook;
            EditBaseCellType.SetHorizontalAlignment(style, fmt.Alignment, System.Windows.TextAlignment.Left);
            EditBaseCellType.SetVerticalAlignment(style, fmt.Alignment);
            EditBaseCellType.ApplyFontSetters(style, DisplayElementStyle, fmt.Font, workbook.Styles.NormalStyle.Font, paintingContext, 1.0);

            // The measured direction gets unlimited space and the other direction is fixed to
            // extent.
            var size = horizontal ? new Size(double.PositiveInfinity, extent) : new Size(extent, double.PositiveInfinity);
            editor.Style = style;
            editor.Measure(size);
            var margin = horizontal ? editor.Margin.Left + editor.Margin.Right : editor.Margin.Top + editor.Margin.Bottom;
            // The desired size plus the margins on that axis, rounded up. For example, a desired
            // width of 15.2 with left and right margins of 2 gives 19.2, returned as 20.
            return (int)Math.Ceiling((horizontal ? editor.DesiredSize.Width : editor.DesiredSize.Height) + margin);
        }

        /// <summary>
        /// Created for each Space press. It holds the cell type and, when the focused element is a
        /// Border around a check box, that check box.
        /// </summary>
        private class CheckBoxCommand : ICellTypeCommand
        {
            private CheckBoxCellType _cellType;
            private CheckBoxEditElement _checkBox;
            public CheckBoxCommand(CheckBoxCellType cellType, IInputElement inputElement)
            {
                _cellType = cellType;
                var border = inputElement as Border;
                if (border != null)
                {
                    var checkbox = border.Child as CheckBoxEditElement;
                    if (checkbox != null)
                    {
                        _checkBox = checkbox;
                    }
                }
            }
            public bool CanExecute(CellTypeCommandParameter parameter)
            {
                return true;
            }

            /// <summary>
            /// With a Command set, the command runs only when CanExecute returns true; otherwise
            /// nothing happens and the value is not toggled. Without a Command, a captured check
            /// box is toggled in place, and the value is read back later through GetEditingValue.
            /// With no check box, the next state is computed from the cell's current value and
            /// submitted as a cell edit.
            /// </summary>
            public void Execute(CellTypeCommandParameter parameter)
            {
                var row = parameter.Cell.Row;
                var column = parameter.Cell.Column;
                if (_cellType.Command != null)
                {
                    if (_cellType.Command.CanExecute(new CellCommandParameter(parameter.Worksheet, row, column, _cellType.CustomCommandParameter)))
                    {
                        _cellType.Command.Execute(new CellCommandParameter(parameter.Worksheet, row, column, _cellType.CustomCommandParameter));
                        return;
                    }
                }
                else
                {
                    bool? nullable = CheckBoxCellType.ToNullableBool(parameter.Value);
                    if (_checkBox != null)
                    {
                        nullable = CheckBoxEditElement.GetNextCheckState(_checkBox.IsChecked, _cellType.IsThreeState);
                        _checkBox.IsChecked = nullable;
                        return;
                    }
                    nullable = CheckBoxEditElement.GetNextCheckState(nullable, _cellType.IsThreeState);

                    var spread = parameter.Spread;
                    if (spread != null)
                    {
                        // A null next state is passed as a null object, so the edit clears the
                        // cell value.
                        var command = spread.CreateCellEditCommand(nullable.HasValue ? nullable.Value : (object)null, null);
                        if (command != null)
                        {
                            var workbook = parameter.Worksheet.Workbook;
                            // The edit is submitted through the workbook set's command manager
                            // rather than by setting the cell directly.
                            workbook.WorkbookSet.CommandManager.Execute(command, workbook, true);
                        }
                    }
                }
            }
        }
    }
}
