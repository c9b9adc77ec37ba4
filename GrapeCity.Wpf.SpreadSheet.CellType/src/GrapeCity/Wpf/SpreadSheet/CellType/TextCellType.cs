using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using GrapeCity.Spreadsheet.IO.OpenXml;
using HorizontalAlignment = System.Windows.HorizontalAlignment;

namespace GrapeCity.Wpf.SpreadSheet.CellType
{
    /// <summary>
	/// Represents a text cell type. 
    /// This cell type lets end-users enter a piece of text into a cell.
    /// Users can format the text in the cell content and then export it into Excel. 
    /// Users can use the MaxLength property to restrict how many characters can be entered into the control.
    /// This cell type also allows users to set text watermarking.
    /// </summary>
    /// <example>
    /// The following sample shows how to set the cell type of a cell to TextCellType.
    /// <code language="cs">      
    /// private void Window_Loaded(object sender, RoutedEventArgs e)
    /// {
    ///     SpreadsheetAddIns.Initialize();
    ///     var worksheet = xlsxInput.ActiveSheet;
    ///     var font = new Font("Tahoma", 14, FontStyle.Regular);
    ///     var cell = worksheet.GetCell(0, 0);
    ///     cell.CellType = new TextCellType();
    ///     worksheet.SetValue(0, 0, "You can edit this cell by TextCellType.");
    ///     worksheet.SetFont(0, 0, font);
    /// }
    /// </code>
    /// <code language="vb">      
    /// Private Sub Window_Loaded(sender As System.Object, e As System.Windows.RoutedEventArgs)
    ///     SpreadsheetAddIns.Initialize()
    ///     Dim worksheet = xlsxInput.ActiveSheet
    ///     Dim font = New Font("Tahoma", 14, FontStyle.Regular)
    ///     Dim cell = worksheet.GetCell(0, 0)
    ///     cell.CellType = New TextCellType()
    ///     worksheet.SetValue(0, 0, "You can edit this cell by TextCellType.")
    ///     worksheet.SetFont(0, 0, font)
    /// End Sub
    /// </code>
    /// </example>
    public class TextCellType : EditBaseCellType
    {
        /// <summary>
        /// Maps a persisted property name to the editor dependency property it drives;
        /// ApplyEditStyle pushes every entry onto the in-cell editor, so a name added here must
        /// also be a key that GetValue/SetValue uses on this cell type.
        /// </summary>
        static Dictionary<string, DependencyProperty> s_propertyDepPropMap = new Dictionary<string, DependencyProperty>();
        /// <summary>
        /// Smaller subset of the editor map holding only the properties that change how text is
        /// converted or shown (conversion, format, length limit, multiline). It is applied to the
        /// pooled measuring element and to display elements so they parse text the same way the
        /// editor does.
        /// </summary>
        static Dictionary<string, DependencyProperty> s_defaultPropertyDepPropMap = new Dictionary<string, DependencyProperty>();
        /// <summary>
        /// Nothing in this class adds to this map, so ApplyDisplayStyle applies no properties from
        /// it unless an entry is added here.
        /// </summary>
        static Dictionary<string, DependencyProperty> s_propertyDeProperty = new Dictionary<string, DependencyProperty>();

        /// <summary>
        /// Lazily created pool of TextBlocks used only for size measurement; see
        /// EnsureDisplayElementContainer.
        /// </summary>
        ElementFactory<TextBlock> m_displayElementContainer;
        ElementHandle<TextBlock> m_displayElementContent;
        /// <summary>
        /// Lazily created pool of TextEditElements used to normalise text outside of editing, for
        /// TextToValue and ConvertValueToText.
        /// </summary>
        ElementFactory<TextEditElement> m_editElementContainer;
        ElementHandle<TextEditElement> m_editElementContent;

        /// <summary>
        /// Fills the static property maps once per process. Dictionary.Add throws on a duplicate
        /// key, so each name may appear only once in each map.
        /// </summary>
        static TextCellType()
        {
            #region TextEditor

            s_defaultPropertyDepPropMap.Add("AutoConvert", GcTextBox.AutoConvertProperty);
            s_defaultPropertyDepPropMap.Add("Format", GcTextBox.FormatProperty);
            s_defaultPropertyDepPropMap.Add("MaxLengthUnit", GcTextBox.MaxLengthUnitProperty);
            s_defaultPropertyDepPropMap.Add("MaxLength", GcTextBox.MaxLengthProperty);
            s_defaultPropertyDepPropMap.Add("Multiline", GcTextBox.MultilineProperty);

            //EditorElement
            s_propertyDepPropMap.Add("AcceptsCrLf", GcTextBox.AcceptsCrLfProperty);
            s_propertyDepPropMap.Add("AutoConvert", GcTextBox.AutoConvertProperty);
            s_propertyDepPropMap.Add("Format", GcTextBox.FormatProperty);
            s_propertyDepPropMap.Add("MaxLengthUnit", GcTextBox.MaxLengthUnitProperty);
            s_propertyDepPropMap.Add("MaxLength", GcTextBox.MaxLengthProperty);
            s_propertyDepPropMap.Add("Multiline", GcTextBox.MultilineProperty);
            s_propertyDepPropMap.Add("AcceptsReturn", GcTextBox.AcceptsReturnProperty);
            s_propertyDepPropMap.Add("TextWrapping", GcTextBox.TextWrappingProperty);
            s_propertyDepPropMap.Add("WatermarkNull", GcTextBox.WatermarkNullProperty);
            s_propertyDepPropMap.Add("WatermarkNullForeground", GcTextBox.WatermarkNullForegroundProperty);
            
            s_propertyDepPropMap.Add("RecommendedValue", GcTextBox.RecommendedValueProperty);
            s_propertyDepPropMap.Add("ShowRecommendedValue", GcTextBox.ShowRecommendedValueProperty);
                       
            s_propertyDepPropMap.Add("ExitOnLastChar", GcTextBox.ExitOnLastCharProperty);
            s_propertyDepPropMap.Add("AutoWordSelection", GcTextBox.AutoWordSelectionProperty);
            #endregion
        }

        /// <summary>
        /// Copy constructor used by Clone; the base class copies the stored property values. The
        /// pooled element handles are not carried over, and the copy creates its own pools when it
        /// first needs them.
        /// </summary>
        private TextCellType(TextCellType x)
            : base(x)
        {
        }

		/// <summary>
        /// Initializes a new instance of the TextCellType class. 
		/// </summary>
        public TextCellType()
        {
        }

        /// <summary>
        /// Gets or sets the behavior of the text box when keys are pressed after reaching the text box's MaxLength.
        /// </summary>
        /// <value>Type: <see cref="GrapeCity.Wpf.SpreadSheet.CellType.Editors.CrLfMode"/> </value>
        public CrLfMode AcceptsCrLf
        {
            // Without a stored value the getter returns CrLfMode.Cut.
            get { return (CrLfMode)this.GetValue("AcceptsCrLf", CrLfMode.Cut); }
            set
            {
                // Rejects values that are not defined members of the enum, so a bad cast from
                // imported XML fails here and is not stored.
                PropertyValidator.CheckEnumValue(typeof(CrLfMode), value, "AcceptsCrLf");
                this.SetValue("AcceptsCrLf", value);
            }
        }

        /// <summary>
        /// Gets or sets whether to automatically convert the input value to an integer when the target cell is an integer cell, or to a decimal number when the target cell is a floating-point number cell.
        /// </summary>
        /// <value>Type: <see cref="Boolean"/> </value>
        /// <example>
        /// The following sample shows how to use AutoConvert property of TextCellType in code. 
        /// <code>
        /// private void TextCellTypeExample(GrapeCity.Wpf.SpreadSheet.BelnoRex ss)
        /// {
        ///     var textCellType = new TextCellType()
        ///     {
        ///         AutoConvert = true
        ///     };
        ///     var sheet = ss.Sheets[0];
        ///     sheet.SetCellType(0, 0, textCellType);
        /// }
        /// </code>
        /// <code language="vb">
        /// Private Sub TextCellTypeExample(ByVal ss As GrapeCity.Wpf.SpreadSheet.BelnoRex)
        ///     Dim textCellType = New TextCellType() With {
        ///         .AutoConvert = True
        ///     }
        ///     Dim sheet = ss.Sheets(0)
        ///     sheet.SetCellType(0, 0, textCellType)
        /// End Sub
        /// </code>
        /// </example>
        public bool AutoConvert
        {
            get { return (bool)this.GetValue("AutoConvert", true); }
            set { this.SetValue("AutoConvert", value); }
        }

        /// <summary>
        /// Gets a object implementing the IFormatter that represents a referenced formatter for the cell type.
        /// </summary>
        /// <param name="culture">Culture for the formatter</param>
        /// <returns><see cref="IFormatter"/> object</returns>
        protected override IFormatter GetFormatter(CultureInfo culture)
        {
            // Returns no formatter, so cell values are not number-formatted by this type; Format
            // is applied by the text editor itself.
            return null;
        }

        /// <summary>
        /// Creates a copy of this cell type.
        /// </summary>
        /// <returns>A copy of this cell type. </returns>
        protected override ICellType Clone()
        {
            return new TextCellType(this);
        }

        /// <summary>
        /// Gets the number format that represents the specified cell type.
        /// </summary>
        /// <returns>
        /// <see cref="NumberFormat"/> .<see cref="F:GrapeCity.Spreadsheet.NumberFormat.General"/>
        /// </returns>
        protected override NumberFormat ToNumberFormat()
        {
            // Exported as the General number format, because the text mask has no equivalent
            // number format.
            return Spreadsheet.NumberFormat.General;
        }

        /// <summary>
        /// Specific method internal.
        /// </summary>
        /// <param name="value">Source value.</param>
        /// <returns>Processed value.</returns>
        internal virtual string GetWatermarkText(object value)
        {
            // Without the brush. Returns null when the value is neither null nor an empty string,
            // or when no placeholder is set.
            string result = null;
            if (value == null || (object.Equals(value, string.Empty)))
            {
                // WatermarkDisplayNull takes priority; WatermarkNull is used only when
                // WatermarkDisplayNull is null or empty.
                if (!string.IsNullOrEmpty(this.WatermarkDisplayNull))
                {
                    result = this.WatermarkDisplayNull;
                }
                else if (!string.IsNullOrEmpty(this.WatermarkNull))
                {
                    result = this.WatermarkNull;
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the cell value of the cell that this cell type will edit.
        /// </summary>
        /// <param name="worksheet"><see cref="GrapeCity.Spreadsheet.Worksheet"/> where the cell is located. </param>
        /// <param name="row">The index of the row that contains the cell to get the editor for.</param>
        /// <param name="column">The index of the column that contains the cell to get the editor for.</param>
        /// <param name="editor">Editor instance. Value returned by GetEditingElement(<see cref="CellData"/>).</param>
        /// <returns>The cell value of the cell that this cell type will edit.</returns>
        public override EditingData GetEditingValue(GrapeCity.Spreadsheet.Worksheet worksheet, int row, int column, FrameworkElement editor)
        {
            var editorElement = (GcTextBox)editor;
            var value = editorElement.Text;
            // An empty editor is committed as EditingData.Empty, not as "", so the cell becomes
            // empty instead of holding an empty string.
            if (string.IsNullOrEmpty(value))
            {
                return EditingData.Empty;
            }
            return EditingData.FromValue(value);
        }


        /// <summary>
        /// Every call returns a default trigger context; the event argument is not read.
        /// </summary>
        EditTriggerContext GetEditorShortcuts(EventArgs e)
        {
            return EditTriggerContext.Create();
        }

        private void TransferShortcutsToEditor(GcTextBox editor, EventArgs e)
        {
            HandleEditorKey(editor, this.GetEditorShortcuts(e));
        }

        /// <summary>
        /// Gets a the editing UIElement.
        /// </summary>
        /// <param name="paintingContext"><see cref="PaintingContext"/> for rendering</param>
        /// <param name="row">Cell row number</param>
        /// <param name="column">Cell column number</param>
        /// <param name="paintingData">Stored cell value</param>
        /// <param name="eventArgs">Editing event</param>
        /// <returns><see cref="FrameworkElement"/> object</returns>
        public override FrameworkElement GetEditingElement(PaintingContext paintingContext, int row, int column,
			 CellData paintingData, EventArgs eventArgs)
        {
            // Decides whether the editor opens with the stored value or empty. When typing starts
            // the edit, the typed text itself becomes the content.
            bool setValue = true;

            KeyEventArgs keyEventArgs = eventArgs as KeyEventArgs;
            if (keyEventArgs != null)
            {
                switch (keyEventArgs.Key)
                {
                    // IME composition and Backspace start an edit that replaces the content, so
                    // the old value is not preloaded. Otherwise a composed character would be
                    // appended after the old text.
                    case Key.ImeProcessed:
                    case Key.Back:
                        setValue = false;
                        break;
                    default:
                        break;
                }
            }
            else if ((eventArgs is TextCompositionEventArgs))
            {
                setValue = false;
            }
            var textBox = this.CreateEditElement() as FormulaTextBox;
            if (setValue)
            {
                this.SetEditValue(textBox, (paintingData).Value);
            }
            else
            {
                // Passing null makes SetEditValue write "", which keeps the WatermarkNull
                // placeholder working.
                this.SetEditValue(textBox, null);
            }

            // Done after the value is set, so the key handling applies to the final content.
            TransferShortcutsToEditor(textBox, eventArgs);

            // The style is built last so that it wraps the style the editor already has. The final
            // argument gives left alignment as the default.
            textBox.Style = EditBaseCellType.CreateCellStyle(true, textBox.Style, paintingData, paintingContext, TextAlignment.Left);
            return textBox;
        }

        /// <summary>
        /// Gets the UIElement that displays the cell content when the cell is not in edit mode.
        /// </summary>
        /// <param name="paintingContext"><see cref="PaintingContext"/> for rendering</param>
        /// <param name="row">Cell row number</param>
        /// <param name="column">Cell column number</param>
        /// <param name="cellData">Cell value</param>
        /// <returns><see cref="FrameworkElement"/> object</returns>
        public override UIElement PaintContent(PaintingContext paintingContext, int row, int column,
			 CellData cellData)
        {
            // This element is used only as a source for its Style; the TextBlock is what gets
            // returned.
            var displayElement = this.CreateDisplayElement() as ReadOnlyTextBox;
			 TextBlock textBlock = new TextBlock();

            // The placeholder colour is dropped only when the view is in black-and-white mode and
            // the sheet's page setup also asks for black-and-white. In any other case it is kept.
            bool autoConvert = paintingContext.ViewMode != ViewMode.BlackAndWhite || (!((GrapeCity.Spreadsheet.Worksheet)paintingContext.Worksheet).PageSetup.BlackAndWhite);

            Brush watermarkBrush;
            // If the value is empty and a placeholder is set, the returned text is the placeholder
            // and watermarkBrush holds its colour. Otherwise it is the value converted through the
            // edit element.
            textBlock.Text = FormatValue(cellData.Value, autoConvert, out watermarkBrush);
            if (watermarkBrush != null)
            {
                // If watermarkBrush is not null, we will use this for TextBlock.Foreground.
                textBlock.Foreground = watermarkBrush;
            }
            
            // To support the Multiline property for TextCellType, because the default value for TextBlock.TextWrapping Property is TextWrapping.NoWrap.
            if (this.Multiline)
            {
                textBlock.TextWrapping = this.TextWrapping;
            }

            // Trimming is always applied, whatever the Multiline setting.
            textBlock.TextTrimming = this.TextTrimming;
			textBlock.Style = EditBaseCellType.CreateCellStyle(false, displayElement.Style, cellData, paintingContext, TextAlignment.Left);

            // ApplyPadding reads HorizontalAlignment, so it must run after the style that sets the
            // alignment.
            ApplyPadding(textBlock);
			// Display elements get the same IME settings as the editor, so the input-method state
			// is consistent when the cell gains focus.
			SetImeEditorDependencyProperty(textBlock);
            return textBlock;
        }

		/// <summary>
		/// Returns a pooled TextBlock for measuring. A new one is acquired only when there is none
		/// or the previous one has been released, so the same element is reused across calls.
		/// </summary>
		TextBlock EnsureDisplayElementContainer()
		{
			if (this.m_displayElementContainer == null)
			{
				m_displayElementContainer = ElementFactory2.Create<TextBlock>();
			}

			if (this.m_displayElementContent == null || (!this.m_displayElementContent.IsInUse))
			{
				this.m_displayElementContent = this.m_displayElementContainer.Acquire();
			}
			return this.m_displayElementContent.Element;
		}


        protected override int GetPreferredWidth(PaintingContext paintingContext, object cellValue, ref CfExecutedResult cellFormat, double height)
        {
            // Width is measured with unlimited width while the given height is held fixed.
            return this.TinyGetPreferredSize(true, paintingContext, cellValue, ref cellFormat, height);
        }

        protected override int GetPreferredHeight(PaintingContext paintingContext, object cellValue, ref CfExecutedResult cellFormat, double width)
        {
            return this.TinyGetPreferredSize(false, paintingContext, cellValue, ref cellFormat, width);
        }

        /// <summary>
        /// isWidth selects which dimension is measured. otherSize constrains the other one and
        /// stays fixed while the measured dimension is unbounded.
        /// </summary>
        private int TinyGetPreferredSize(bool isWidth, PaintingContext paintingContext,
             object cellValue, ref CfExecutedResult cfResult,
            double otherSize)
        {
            // A null value with no placeholder set has no content, so its preferred size is 0. An
            // empty string is still measured, because it may show a placeholder.
            if (cellValue == null && string.IsNullOrEmpty(WatermarkDisplayNull) && string.IsNullOrEmpty(WatermarkNull))
                return 0;

            // The font size may be scaled for the zoom level. If so, the measured size is divided
            // back by the zoom below, so the result is in unzoomed units.
            bool isFontSizeChanged = ScaleFontSize(paintingContext, ref cfResult);
            var cellData = CellData.Create(cellValue, cfResult);


            var tbElement = this.EnsureDisplayElementContainer();
            
            Brush watermarkBrush;
            // needMask is false, so the placeholder colour is never used when measuring, because
            // colour does not change size.
            tbElement.Text = FormatValue(cellData.Value, false, out watermarkBrush);

            // Without Multiline the TextBlock keeps whatever wrapping it already had, so sizing
            // matches PaintContent only in that TextBlock.
            if (this.Multiline)
            {
                tbElement.TextWrapping = this.TextWrapping;
            }

            tbElement.Style = EditBaseCellType.CreateCellStyle(false, this.DisplayElementStyle, cellData, paintingContext, TextAlignment.Left);
            // Padding is applied after the style, as in PaintContent, so the measured size
            // includes the same 2-pixel padding on one side.
            ApplyPadding(tbElement);

            Size availableSize = isWidth ? new Size(double.PositiveInfinity, otherSize) : new Size(otherSize, double.PositiveInfinity);
            tbElement.Measure(availableSize);
            double size = isWidth ? tbElement.DesiredSize.Width : tbElement.DesiredSize.Height;
            // Example: at zoom 2.0 with a scaled font, a measured width of 101 becomes 50.5, which
            // rounds up to 51.
            if (isFontSizeChanged)
                size /= paintingContext.ZoomScale;
            // Rounded up so the text is never clipped by a fractional pixel.
            return (int)Math.Ceiling(size);
        }
        /// <summary>
        /// Adds 2 pixels of padding on the side the text is aligned to, so the text does not touch
        /// the gridline. Centre and stretch alignment get no padding from this method.
        /// </summary>
        internal static void ApplyPadding(TextBlock textBlock)
        {
			switch (textBlock.HorizontalAlignment)
			{
				case HorizontalAlignment.Left:
					textBlock.Padding = new Thickness(2, 0, 0, 0);
					break;
				case HorizontalAlignment.Right:
					textBlock.Padding = new Thickness(0, 0, 2, 0);
					break;
			}
        }

        /// <summary>
        /// Processes the reversed key parameter.
        /// </summary>
        /// <param name="e"><see cref="KeyEventArgs"/></param>
        /// <param name="inputElement"><see cref="IInputElement"/> type</param>
        /// <returns>If the controlKey is Control, process this type and return the tracking ID.</returns>
        protected override ICellTypeCommand ProcessReversedKey(KeyEventArgs e, IInputElement inputElement)
        {
            FormulaTextBox editingTextBox = inputElement as FormulaTextBox;
            if (editingTextBox != null)
            {
                // Ctrl+Enter while suggestions are shown is consumed as a no-op. Without this
                // check it would fall to the base key handling instead of reaching the editor.
                if (editingTextBox.ShowRecommendedValue && e.Key == Key.Enter && Keyboard.Modifiers.HasFlag( ModifierKeys.Control))
                {
                    return BuiltinCellTypeBase.NoOpCellTypeCommand.Instance;
                }
            }
            return base.ProcessReversedKey(e, inputElement);
        }


        /// <summary>
        /// Gets or sets a string that represents the format.
        /// </summary>
        /// <value>Type: <see cref="String"/> </value>
        /// <remarks>
        /// for example: Input:"x"
        /// <list type="table">
        /// <listheader><term>No.</term><term>Format</term><term>Display</term><term>note</term></listheader>
        /// <item><term>1</term><term>"The book is $\x.\x\x "</term><term>The book is $x.xx</term><term> - Plus the text: what is "The book is" plus x</term></item>
        /// <item><term>2</term><term>"My name is \x"</term><term>My name is \x</term><term> - \x at the end.</term></item>
        /// <item><term>3</term><term>"\xu-")</term><term>\xu-</term><term> - Two special chars at the end, which are not "\". but you can't display too.</term></item>
        /// <item><term>4</term><term>"2005-xx-xx"</term><term>2005--</term><term> - The obvious result for this would be 2005-x-x</term></item>
        /// <item><term>5</term><term>"2005-xx-xx "</term><term>2005---</term><term></term></item>
        /// <item><term>6</term><term>"My name is \xxxx"</term><term>My name is xxxx</term><term> - Another different case.</term></item>
        /// </list>
        /// </remarks>
        public string Format
        {
            // The default is an empty string, so no format is applied.
            get { return (string)this.GetValue("Format", string.Empty); }
            set { this.SetValue("Format", value); }
        }

        /// <summary>
        /// Gets or sets the unit in which MaxLength is measured.
        /// </summary>
        /// <value>Type: <see cref="LengthUnit"/> </value>
        public LengthUnit MaxLengthUnit
        {
            get { return (LengthUnit)this.GetValue("MaxLengthUnit", LengthUnit.Char); }
            set
            {
                PropertyValidator.CheckEnumValue(typeof(LengthUnit), value, "MaxLengthUnit");
                this.SetValue("MaxLengthUnit", value);
            }
        }

        /// <summary>
        /// Gets or sets the maximum number of input characters that the text box can accept.
        /// </summary>
        /// <value>Type: <see cref="Int32"/> </value>
        public int MaxLength
        {
            // The default of 0 is passed to the editor as MaxLength. Negative values are rejected
            // by the setter.
            get { return (int)this.GetValue("MaxLength", 0); }
            set
            {
                // Throws for negative lengths, so imported XML with a negative MaxLength fails
                // here.
                PropertyValidator.CheckMinimum(value, 0, "MaxLength");
                this.SetValue("MaxLength", value);
            }
        }

        /// <summary>
        /// Gets or sets whether users can enter multiple lines of text into a text box.
        /// </summary>
        /// <value>Type: <see cref="Boolean"/> </value>
        public bool Multiline
        {
            get { return (bool)this.GetValue("Multiline", false); }
            set { this.SetValue("Multiline", value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the text in a text editing control wraps when reaching the control's bounds.
        /// </summary>
        /// <value>Type: <see cref="TextWrapping"/> </value>
        /// <example>
        /// <para>The following code sets the current TextCellType's TextWrapping property to WrapWithOverflow.</para>
        /// <code language="cs">
        /// TextCellType cellType = new TextCellType();
        /// TextCellInfo info = worksheet.GetTextCellInfo(0, 0, cellType, true);
        /// info.TextCellType.TextWrapping = TextWrapping.WrapWithOverflow;
        /// worksheet.Cells[0, 0].CellType = info.TextCellType;
        /// </code>
        /// <code language="vb">
        /// Dim cellType As New TextCellType()
        /// Dim info As TextCellInfo = worksheet.GetTextCellInfo(0, 0, cellType, True)
        /// info.TextCellType.TextWrapping = TextWrapping.WrapWithOverflow
        /// worksheet.Cells(0, 0).CellType = info.TextCellType
        /// </code>
        /// </example>
        public TextWrapping TextWrapping
        {
            get { return (TextWrapping)this.GetValue("TextWrapping", TextWrapping.NoWrap); }
            set
            {
                PropertyValidator.CheckEnumValue(typeof(TextWrapping), value, "TextWrapping");
                this.SetValue("TextWrapping", value);
            }
        }

        /// <summary>
        /// Gets or sets whether to display a watermark when the content of the target cell is null .
        /// </summary>
        /// <value>
        /// The String value. Display "(Null)", if WatermarkNull is not specified or BlackAndWhite is false.
        /// <para> </para>
        /// </value>
        /// <example>
        /// The following sample shows how to use the WatermarkNull property in code.
        /// <code>
        /// private void TextCellTypeExample(GrapeCity.Wpf.SpreadSheet.BelnoRex ss)
        /// {
        ///     var textCellType = new TextCellType()
        ///     {
        ///         WatermarkNull = "(Null)",
        ///         WatermarkNullForeground = Brushes.Beige
        ///     };
        ///     var sheet = ss.Sheets[0];
        ///     sheet.SetCellType(0, 0, textCellType);
        /// }
        /// </code>
        /// <code language="vb">
        /// Private Sub TextCellTypeExample(ByVal ss As GrapeCity.Wpf.SpreadSheet.BelnoRex)
        ///     Dim textCellType = New TextCellType() With {
        ///         .WatermarkNull = "(Null)",
        ///         .WatermarkNullForeground = Brushes.Beige
        ///     }
        ///     Dim sheet = ss.Sheets(0)
        ///     sheet.SetCellType(0, 0, textCellType)
        /// End Sub
        /// </code>
        /// </example>
        public string WatermarkNull
        {
            get { return (string)this.GetValue("WatermarkNull", string.Empty); }
            set
            {
                // Setting the value on a throwaway TextEditElement lets the editor's own
                // validation reject a bad value before it is stored.
                TextEditElement fake = new TextEditElement();
                fake.WatermarkNull = value;
                this.SetValue("WatermarkNull", value);
            }
        }
        
        /// <summary>
        /// Gets or sets the foreground used for the WatermarkNull text.
        /// </summary>
        /// <example>
        /// The following code sets the current TextCellType's WatermarkNullForeground property to BlueViolet.
        /// <code language="cs">
        /// TextCellType cellType = new TextCellType();
        /// 
        ///  // first, load the to (Null)
        ///  GrapeCity.Wpf.SpreadSheet.xlsx.XlsxReader xlsxReader = new GrapeCity.Wpf.SpreadSheet.xlsx.XlsxReader("FileName.xlsx"); 
        ///  GrapeCity.Wpf.SpreadSheet.BelnoRex xlsxInput = new GrapeCity.Wpf.SpreadSheet.BelnoRex();
        ///  xlsxReader.Read(xlsxInput.Workbook);
        ///  
        ///  // sets the WatermarkNullForeground property to BlueViolet
        ///  cellType.WatermarkNullForeground = new SolidColorBrush(Colors.BlueViolet);
        ///  
        ///  //set customer CellType to first cell.
        ///  xlsxInput.ActiveSheet.Cells[0, 0].CellType = cellType;
        /// </code>
        /// <code language="vb">
        /// Dim cellType As New TextCellType()
        ///
        ///' first, load the to(Null)
        /// Dim xlsxReader As New GrapeCity.Wpf.SpreadSheet.xlsx.XlsxReader("FileName.xlsx") 
        /// Dim xlsxInput As New GrapeCity.Wpf.SpreadSheet.BelnoRex()
        /// xlsxReader.Read(xlsxInput.Workbook)
        ///
        /// ' sets the WatermarkNullForeground property to BlueViolet
        /// cellType.WatermarkNullForeground = New SolidColorBrush(Colors.BlueViolet)
        ///
        ///'set customer CellType to first cell.
        /// xlsxInput.ActiveSheet.Cells(0, 0).CellType = cellType
        /// </code>
        /// </example>
        public Brush WatermarkNullForeground
        {
            // The default is null; GetWatermarkText then passes a null brush and the text keeps
            // its normal foreground.
            get { return (Brush)this.GetValue("WatermarkNullForeground", null); }
            set { this.SetValue("WatermarkNullForeground", value); }
        }

        /// <summary>
        /// Gets or sets whether to display a watermark when the content of the target cell is empty .
        /// </summary>
        /// <value>
        /// The string value. Display empty if WatermarkDisplayNull is not specified.
        /// </value>
        public string WatermarkDisplayNull
        {
            get { return (string)this.GetValue("WatermarkDisplayNull", string.Empty); }
            set
            {
                // Same validation step as WatermarkNull: an invalid value throws before SetValue
                // runs.
                TextEditElement fake = new TextEditElement {WatermarkDisplayNull = value};
                this.SetValue("WatermarkDisplayNull", value);
            }
        }

        /// <summary>
        /// Gets or sets whether to display a Foreground when the content of the target cell is empty .
        /// </summary>
        public Brush WatermarkDisplayNullForeground
        {
            get { return (Brush)this.GetValue("WatermarkDisplayNullForeground", null); }
            set { this.SetValue("WatermarkDisplayNullForeground", value); }
        }

        /// <summary>
        /// Gets or sets a string that represents the format.
        /// </summary>
        /// <value>Type: <see cref="String"/> </value>
        /// <remarks>
        /// <para>If you specify "Recommended value:" for the RecommendedValue property and "xx/xx/xx" for the Format property,</para>
        /// <para>then, the conditional editing for typing in your name will be as follows:</para>
        /// <para>Please type in your name in the date format following</para>
        /// <para>"Recommended value:xx/xx/xx":</para>
        /// <para>Watch the format changes as you type.</para>
        /// <para></para>
        /// <para>Notice that:</para>
        /// <para>(1) This sample uses a Format string of "xx/xx/xx" to display watermarking text. When you first switch into editing mode,</para>
        /// <para> the watermarking text "Recommended value:xx/xx/xx" is displayed.</para>
        /// <para>(2) As the end-users types in "Owen", the watermarking text becomes "onw:nexr d1 xx/xx/x" and so on.</para>
        /// <para>(3) Because the Format string dictates the input, input will increasingly be limited, until the watermarking</para>
        /// <para> text "Recommended value:xx/xx/xx" changes entirely to "Owen/1" and is accepted as complete input.</para>
        /// </remarks>
        /// <example>
        /// The following code sets the current TextCellType's RecommendedValue property to "CN:".
        /// <code language="cs">
        /// TextCellType cellType = new TextCellType();
        /// 
        /// // first, load the to (Null)
        /// GrapeCity.Wpf.SpreadSheet.xlsx.XlsxReader xlsxReader = new GrapeCity.Wpf.SpreadSheet.xlsx.XlsxReader("FileName.xlsx"); 
        /// GrapeCity.Wpf.SpreadSheet.BelnoRex xlsxInput = new GrapeCity.Wpf.SpreadSheet.BelnoRex();
        /// xlsxReader.Read(xlsxInput.Workbook);
        /// 
        /// // sets the RecommendedValue property to "CN:"
        /// cellType.Format = "CN:";
        /// 
        /// //set customer CellType to first cell.
        /// xlsxInput.ActiveSheet.Cells[0, 0].CellType = cellType;
        /// </code>
        /// <code language="vb">
        /// Dim cellType As New TextCellType()
        ///
        /// ' first, load the to (Null)
        /// Dim xlsxReader As New GrapeCity.Wpf.SpreadSheet.xlsx.XlsxReader("FileName.xlsx") 
        /// Dim xlsxInput As New GrapeCity.Wpf.SpreadSheet.BelnoRex()
        /// xlsxReader.Read(xlsxInput.Workbook)
        ///
        /// ' sets the RecommendedValue property to "CN:"
        /// cellType.Format = "CN:"
        ///
        /// 'set customer CellType to first cell.
        /// xlsxInput.ActiveSheet.Cells(0, 0).CellType = cellType
        /// </code>
        /// </example>
        public string RecommendedValue
        {
            get { return (string)this.GetValue("RecommendedValue", string.Empty); }
            set
            {
                TextEditElement fake;
                // Validated on a throwaway editor element before it is stored.
                fake = new TextEditElement { RecommendedValue = value };
                this.SetValue("RecommendedValue", value);
            }
        }

        /// <summary>
        /// Gets or sets whether to display the value of RecommendedValue.
        /// </summary>
        /// <value>If true, display the value of RecommendedValue; otherwise false.</value>
        public bool ShowRecommendedValue
        {
            get { return (bool)this.GetValue("ShowRecommendedValue", false); }
            set { this.SetValue("ShowRecommendedValue", value); }
        }

        /// <summary>
        /// Gets or sets a value indicates whether automatically switches to the next editing cell when editing the last character.
        /// </summary>
        public bool ExitOnLastChar
        {
            get
            {
                return (bool)this.GetValue("ExitOnLastChar", false);
            }
            // Stored through base.SetValue, unlike the other setters.
            set { base.SetValue("ExitOnLastChar", value); }
        }
        #region for IME

        /// <summary>
        /// Gets or sets the preferred state of the IME when a text-input control receives focus.
        /// </summary>
        /// <value>The enumeration values that specifies the preferred state of the IME when a text-input control receives focus. The default is <see cref="F:System.Windows.Input.InputMethodState.DoNotCare" />.</value>
        public InputMethodState ImeState
        {
            get { return (InputMethodState)GetValue("ImeState", InputMethodState.DoNotCare); }
            set { SetValue("ImeState", value); }
        }

        /// <summary>
        /// Gets or sets the preferred input method conversion mode of an <see cref="System.Windows.Input.ImeConversionModeValues" />.
        /// </summary>
        /// <value>The enumeration values that specifies the preferred input method conversion mode. The default is DoNotCare.</value>
        public ImeConversionModeValues ImeConversionMode
        {
            get { return (ImeConversionModeValues)GetValue("ImeConversionMode", ImeConversionModeValues.DoNotCare); }
            set { SetValue("ImeConversionMode", value); }
        }

        /// <summary>
        /// Gets or sets a value that enables or disables input methods for the element.
        /// </summary>
        /// <value><c>true</c> if [is input method enabled]; otherwise, <c>false</c>.</value>
        public bool IsInputMethodEnabled
        {
            get { return (bool)GetValue("IsInputMethodEnabled", true); }
            set { SetValue("IsInputMethodEnabled", value); }
        }

        /// <summary>
        /// Gets or sets the value of the attached <see cref="System.Windows.Input.InputScope" /> object.
        /// </summary>
        /// <returns>The value of the attached <see cref="F:System.Windows.Input.InputScopeAttribute.SourceProperty" /> object.</returns>
        /// <value><see cref="P:System.Windows.UIElement.InputScope" />.</value>
        public InputScope InputScope
        {
            get { return (InputScope)GetValue("InputScope", null); }
            set { SetValue("InputScope", value); }
        }

        /// <summary>
        /// Gets or sets the preferred input method sentence mode of an <see cref="System.Windows.Input.ImeSentenceModeValues" />.
        /// </summary>
        /// <value><see cref="P:System.Windows.Input.InputMethod.ImeSentenceMode" /></value>
        public ImeSentenceModeValues ImeSentenceMode
        {
            get { return (ImeSentenceModeValues)GetValue("ImeSentenceMode", ImeSentenceModeValues.DoNotCare); }
            set { SetValue("ImeSentenceMode", value); }
        }
        /// <summary>
        /// Gets or sets a value indicating whether automatic word selection is enabled.
        /// </summary>
        /// <returns>true if an automatic word selection is enabled; otherwise, false. The default value is false.</returns>
        /// <value><c>true</c> if [automatic word selection]; otherwise, <c>false</c>.</value>
        public bool AutoWordSelection
        {
            get { return (bool)GetValue("AutoWordSelection", false); }
            set { SetValue("AutoWordSelection", value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [accepts return].
        /// </summary>
        /// <returns>true if the text box responds to the ENTER key by starting a new line of text; false if the text box responds to the ENTER key by activating the default button for the form. The default value is true.</returns>
        /// <value><c>true</c> if [accepts return]; otherwise, <c>false</c>.</value>
        /// <example>
        /// The following code sets the current TextCellType's AcceptsReturn property to false.
        /// <code language="cs">
        /// TextCellType cellType = new TextCellType();
        /// TextCellInfo info = worksheet.GetTextCellInfo(1, 1, cellType, true);
        /// info.TextCellType.AcceptsReturn = false;
        /// info.TextCellType.Multiline = true;
        /// worksheet.Cells[1, 1].CellType = info.TextCellType;
        /// </code>
        /// <code language="vb">
        /// Dim cellType As New TextCellType()
        /// Dim info As TextCellInfo = worksheet.GetTextCellInfo(1, 1, cellType, True)
        /// info.TextCellType.AcceptsReturn = False
        /// info.TextCellType.Multiline = True
        /// worksheet.Cells(1, 1).CellType = info.TextCellType
        /// </code>
        /// </example>
        public bool AcceptsReturn
        {
            get { return (bool)GetValue("AcceptsReturn", true); }
            set { SetValue("AcceptsReturn", value); }
        }
        #endregion
        internal override bool HasCustomDisplay
        {
            get
            {
                // Any wrapping or ellipsis trimming mode makes this return false.
                if (TextTrimming == TextTrimming.WordEllipsis || TextWrapping == TextWrapping.Wrap)
                    return false;
                if (TextTrimming == TextTrimming.CharacterEllipsis || TextWrapping == TextWrapping.WrapWithOverflow)
                    return false;
                return true;
            }
        }
        internal override bool HasCustomEdit
        {
            get
            {
                // Only the wrapping mode decides this; trimming does not.
                if (TextWrapping == TextWrapping.Wrap)
                    return false;
                if (TextWrapping == TextWrapping.WrapWithOverflow)
                    return false;
                return true;
            }
        }
        internal override bool IsNavigationLocked
        {
            get
            {
                // Always true for this type.
                return true;
            }
        }

		/// <summary>
		/// Overrided <see cref="EditBaseCellType"/> internal method, generates the display element.
		/// </summary>
		/// <returns>Specified <see cref="FrameworkElement"/>.</returns>
		protected override FrameworkElement GenerateDisplayElement()
		{
            return new ReadOnlyTextBox();
        }

		/// <summary>
		/// Overrided <see cref="EditBaseCellType"/> internal method, generates the edit element.
		/// </summary>
		/// <returns>Specified <see cref="FrameworkElement"/>.</returns>
		protected override FrameworkElement GenerateEditElement()
        {
            // The editor is a FormulaTextBox; GetEditingElement, SetEditValue and
            // ProcessReversedKey all cast to this type.
            var e = new FormulaTextBox();
            return e;
        }

        /// <summary>
        /// Specific method internal.
        /// </summary>
        /// <param name="value">Source value.</param>
        /// <param name="targetBrush">The Brush object applied to the target placeholder.</param>
        /// <returns>Processed value.</returns>
        internal virtual string GetWatermarkText(object value, out Brush targetBrush)
        {
			 // targetBrush is null whenever no placeholder text is returned, so callers can test
			 // the brush alone.
			 targetBrush = null;
            string result = null;
            if (value == null || (object.Equals(value, string.Empty)))
            {
                if (!string.IsNullOrEmpty(this.WatermarkDisplayNull))
                {
                    result = this.WatermarkDisplayNull;
					 // Each placeholder uses its own brush. A null brush means the text keeps its
					 // default foreground.
					 targetBrush = WatermarkDisplayNullForeground;
                }
                else if (!string.IsNullOrEmpty(this.WatermarkNull))
                {
                    result = this.WatermarkNull;
					 targetBrush = WatermarkNullForeground;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the pooled edit element used for text conversion. The conversion properties are
        /// applied only when a fresh element is acquired, and RaiseValueChanged refreshes them when
        /// settings change.
        /// </summary>
        TextEditElement EnsureEditElementContainer()
        {
            if (m_editElementContainer == null)
            {
                m_editElementContainer = ElementFactory2.Create<TextEditElement>();
            }
            if (m_editElementContent == null || !m_editElementContent.IsInUse)
            {
                m_editElementContent = m_editElementContainer.Acquire();
                EstablishEditElementProps();
            }
            return m_editElementContent.Element;
        }


        /// <summary>
        /// This method is for expand to different text CellType.
        /// </summary>
        /// <param name="eventArgs">Parameter.</param>
        internal override void RaiseValueChanged(EventArgs eventArgs)
        {
            // Reapplied before the base raises the event, so listeners that convert text see the
            // new format or length settings.
            this.EstablishEditElementProps();
            base.RaiseValueChanged(eventArgs);
        }

        /// <summary>
        /// Specific method for sharing different cell type.
        /// </summary>
        /// <param name="text">Imported string.</param>
        /// <param name="textIsValid">Indicates that the import is valid.</param>
        /// <returns>Converted result.</returns>
        protected internal override object TextToValue(string text, out bool textIsValid)
        {
            // The edit element normalises the input with the current Format and MaxLength. The
            // value returned is whatever the element keeps after applying them.
            var textEditElement = this.EnsureEditElementContainer();
            try
            {
                // textEditElement has not a context, so use SelectAll setting text to SelectedText.
                textEditElement.SelectAll();
                // Setting SelectedText goes through the editor's input rules, where setting Text
                // directly would not.
                textEditElement.SelectedText = text;
                textIsValid = true;
                return textEditElement.Text;
            }
            catch
            {
                textIsValid = false;
                return null;
            }
            finally
            {
                // Release data.
                textEditElement.Text = "";
            }
        }

        void EstablishEditElementProps()
        {
            // Does nothing when no pooled element is in use; EnsureEditElementContainer calls this
            // again once it acquires one.
            if (m_editElementContent != null && m_editElementContent.IsInUse)
            {
                ApplyDependencyProperties(s_defaultPropertyDepPropMap, m_editElementContent.Element);
            }
        }

        /// <summary>
        /// A non-null value goes through ToString. The result is read back from the element, so any
        /// format or length limit has already been applied.
        /// </summary>
        internal string ConvertValueToText(object cellValue)
        {
            var element = this.EnsureEditElementContainer();
            if (cellValue != null)
            {
                element.Text = cellValue.ToString();
                // Use the element.Text to ensure consistency.
                return element.Text;
            }
            else
            {
                element.Text = null;
                // Use the element.Text to ensure consistency.
                return element.Text;
            }
        }

        internal override string FormatValue(object cellValue, bool needMask, out Brush watermarkBrush)
        {
            var displayString = GetWatermarkText(cellValue, out watermarkBrush);
            // When needMask is false the placeholder colour is dropped, while the placeholder text
            // is kept.
            if (!needMask)
                watermarkBrush = null;
            // Placeholder text wins only when it is non-empty; otherwise the value itself is
            // converted.
            if (!string.IsNullOrEmpty(displayString))
                return displayString;
            return ConvertValueToText(cellValue);
        }

        internal override void ApplyDisplayStyle(FrameworkElement element)
        {
            var editor = element as GcTextBox;
            if (editor != null)
            {
                // Only a GcTextBox display element gets the conversion properties; a TextBlock is
                // handled through the wrapping step below.
                ApplyDependencyProperties(s_defaultPropertyDepPropMap, editor);
            }
            ApplyDependencyProperties(s_propertyDeProperty, element);
            // TextWrapping - It's invalid if not set HorizontalAlign to Stretch. So here use DEP Property.
            if (Multiline)
            {
                // Wrapping is set through TextBlock's dependency property, so it applies to
                // whatever element type is passed in.
                element.SetValue(TextBlock.TextWrappingProperty, TextWrapping);
            }
            else
            {
                // A single-line cell never wraps, even if TextWrapping is set.
                element.SetValue(TextBlock.TextWrappingProperty, TextWrapping.NoWrap);
            }
            base.ApplyDisplayStyle(element);
        }

        internal override void ApplyEditStyle(FrameworkElement element)
        {
            // The full map, including placeholders and suggestion settings, goes to the editor;
            // display elements get only the subset.
            ApplyDependencyProperties(s_propertyDepPropMap, element);
            SetImeEditorDependencyProperty(element);
            base.ApplyEditStyle(element);
        }
        void SetImeEditorDependencyProperty(DependencyObject dependencyObject)
        {
            InputMethod.SetPreferredImeState(dependencyObject, this.ImeState);
            InputMethod.SetInputScope(dependencyObject, InputScope);
            InputMethod.SetIsInputMethodEnabled(dependencyObject, this.IsInputMethodEnabled);
            InputMethod.SetPreferredImeConversionMode(dependencyObject, ImeConversionMode);
            InputMethod.SetPreferredImeSentenceMode(dependencyObject, ImeSentenceMode);
        }

        /// <summary>
        /// Specific method internal.
        /// </summary>
        /// <param name="editElement">Adaptive element.</param>
        /// <param name="value">Processed value.</param>
        protected internal override void SetEditValue(FrameworkElement editElement, object value)
        {
            var element = editElement as FormulaTextBox;
            if (element != null)
            {
                // Cleared first so no earlier text or undo state from the reused editor carries
                // into the new value.
                element.Clear();
                // Only set cellvalue.
                if (value != null)
                {
                    element.Text = value.ToString();
                }
                else
                {
                    // TextBox.Text = null may cause the WatermarkNull invalid.
                    element.Text = "";
                }

            }
            // The base call runs after the text is set, so it sees the editor's new content.
            base.SetEditValue(editElement, value);
        }
        /// <summary>
        /// Overridable method internal.
        /// </summary>
        /// <param name="editor">Editor element.</param>
        /// <param name="element">Focused input element.</param>
        /// <returns>Always false.</returns>
        protected override bool ContainsFocus(FrameworkElement editor, IInputElement element)
        {           
            // Always reports that the editor does not contain focus.
            return false;
        }

        /// <summary>
        /// Gets a Guid value of the cell type that logically uniquely identifies it.
        /// </summary>
        /// <value><see cref="Guid"/></value>
        /// <remarks>
        /// This attribute is used for reflecting the row of the CellType that has arisen in BuiltinCellTypeBase export information processing.
        /// </remarks>
        protected override Guid UniqueKey
        {
            get { return BuiltinCellTypeBase.TextCellTypeId; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is required export.
        /// </summary>
        /// <returns>Always true.</returns>
        protected override bool IsRequiredExport()
        {
            return true;
        }

		protected override void Import(XmlReader reader, ImportContext context)
        {
            // Read before moving to the attributes, because IsEmptyElement is valid only while the
            // reader is on the element itself.
            var isEmptyElement = reader.IsEmptyElement;
            if (reader.MoveToFirstAttribute())
            {
                do
                {
                    switch (reader.Name)
                    {
                        case "AcceptsCrLf":
                            // Enum values are stored as integers. int.Parse throws on text that is
                            // not a number, and the property setter rejects numbers that are not
                            // defined for the enum.
                            this.AcceptsCrLf = (CrLfMode)int.Parse(reader.Value);
                            break;
                        case "AcceptsReturn":
                            this.AcceptsReturn = OpenXmlHelper.ReadAttributeAsBoolean(reader);
                            break;
                        case "AutoConvert":
                            this.AutoConvert = OpenXmlHelper.ReadAttributeAsBoolean(reader);
                            break;
                        case "AutoWordSelection":
                            this.AutoWordSelection = OpenXmlHelper.ReadAttributeAsBoolean(reader);
                            break;
                        case "ExitOnLastChar":
                            this.ExitOnLastChar = OpenXmlHelper.ReadAttributeAsBoolean(reader);
                            break;
                        case "Format":
                            this.Format = reader.Value;
                            break;
                        case "ImeConversionMode":
                            this.ImeConversionMode = (ImeConversionModeValues)int.Parse(reader.Value);
                            break;
                        case "ImeSentenceMode":
                            this.ImeSentenceMode = (ImeSentenceModeValues)int.Parse(reader.Value);
                            break;
                        case "ImeState":
                            this.ImeState = (InputMethodState)int.Parse(reader.Value);
                            break;
                        case "MaxLength":
                            this.MaxLength = int.Parse(reader.Value);
                            break;
                        case "MaxLengthUnit":
                            this.MaxLengthUnit = (LengthUnit)int.Parse(reader.Value);
                            break;
                        case "Multiline":
                            this.Multiline = OpenXmlHelper.ReadAttributeAsBoolean(reader);
                            break;
                        case "ShowRecommendedValue":
                            this.ShowRecommendedValue = OpenXmlHelper.ReadAttributeAsBoolean(reader);
                            break;
                        case "RecommendedValue":
                            this.RecommendedValue = reader.Value;
                            break;
                        case "TextWrapping":
                            this.TextWrapping = (TextWrapping)int.Parse(reader.Value);
                            break;
                        case "WatermarkNull":
                            this.WatermarkNull = reader.Value;
                            break;
                        case "WatermarkDisplayNull":
                            this.WatermarkDisplayNull = reader.Value;
                            break;
                        case "IsInputMethodEnabled":
                            this.IsInputMethodEnabled = OpenXmlHelper.ReadAttributeAsBoolean(reader);
                            break;

                        default:
                            // resolve base dependency properties
                            base.ReadXmlAttribute(reader);
                            break;
                    }
                } while (reader.MoveToNextAttribute());
            }

            // A self-closing element has no children; reading on would consume the following
            // sibling nodes.
            if (!isEmptyElement)
            {
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.EndElement:
                            // Stops at the first end tag, which is this element's own end, because
                            // nested elements are skipped whole.
                            return;
                        case XmlNodeType.Element:
                            switch (reader.Name)
                            {
                                case "InputScope":
                                    this.InputScope = CellContentSerializer.ReadInputScope(reader);
                                    break;
                                default:
                                    // Unknown child elements are skipped whole, so newer files
                                    // with more children still load.
                                    OpenXmlHelper.IgnoreReadingElement(reader);
                                    break;
                            }
                            break;
                    }
                }
            }
        }

		protected override void Export(XmlWriter writer, ExportContext context)
        {
            writer.WriteStartElement("tct");

            // Base attributes are written first; all attributes must come before InputScope, which
            // is written as a child element.
            base.WriteXmlAttributes(writer);

            // Only values that were set explicitly are written, so the defaults stay implicit and
            // a missing attribute means the default on import.
            if (this.HasValue("AcceptsCrLf"))
                writer.WriteAttributeString("AcceptsCrLf", ((int)this.AcceptsCrLf).ToString(CultureInfo.InvariantCulture));
            if (this.HasValue("AcceptsReturn"))
                writer.WriteAttributeString("AcceptsReturn", this.AcceptsReturn ? "1" : "0");
            if (this.HasValue("AutoConvert"))
                writer.WriteAttributeString("AutoConvert", this.AutoConvert ? "1" : "0");
            if (this.HasValue("AutoWordSelection"))
                writer.WriteAttributeString("AutoWordSelection", this.AutoWordSelection ? "1" : "0");
            if (this.HasValue("ExitOnLastChar"))
                writer.WriteAttributeString("ExitOnLastChar", this.ExitOnLastChar ? "1" : "0");
            if (this.HasValue("Format"))
                writer.WriteAttributeString("Format", this.Format);
            if (this.HasValue("ImeConversionMode"))
                writer.WriteAttributeString("ImeConversionMode", ((int)this.ImeConversionMode).ToString(CultureInfo.InvariantCulture));
            if (this.HasValue("ImeSentenceMode"))
                writer.WriteAttributeString("ImeSentenceMode", ((int)this.ImeSentenceMode).ToString(CultureInfo.InvariantCulture));
            if (this.HasValue("ImeState"))
                writer.WriteAttributeString("ImeState", ((int)this.ImeState).ToString(CultureInfo.InvariantCulture));
            if (this.HasValue("IsInputMethodEnabled"))
                writer.WriteAttributeString("IsInputMethodEnabled", (this.IsInputMethodEnabled) ? "1" : "0");
            if (this.HasValue("MaxLength"))
                writer.WriteAttributeString("MaxLength", this.MaxLength.ToString(CultureInfo.InvariantCulture));
            if (this.HasValue("MaxLengthUnit"))
                writer.WriteAttributeString("MaxLengthUnit", ((int)this.MaxLengthUnit).ToString(CultureInfo.InvariantCulture));
            if (this.HasValue("Multiline"))
                writer.WriteAttributeString("Multiline", (this.Multiline) ? "1" : "0");
            if (this.HasValue("ShowRecommendedValue"))
                writer.WriteAttributeString("ShowRecommendedValue", this.ShowRecommendedValue ? "1" : "0");
            if (this.HasValue("RecommendedValue"))
                writer.WriteAttributeString("RecommendedValue", this.RecommendedValue);
            if (this.HasValue("TextWrapping"))
                writer.WriteAttributeString("TextWrapping", ((int)this.TextWrapping).ToString(CultureInfo.InvariantCulture));
            if (this.HasValue("WatermarkDisplayNull"))
                writer.WriteAttributeString("WatermarkDisplayNull", this.WatermarkDisplayNull);
            if (this.HasValue("WatermarkNull"))
                writer.WriteAttributeString("WatermarkNull", this.WatermarkNull);
            // InputScope is the only setting stored as a child element, matching the element loop
            // in Import.
            if (this.HasValue("InputScope"))
                CellContentSerializer.WriteInputScope(writer, this.InputScope, "InputScope");
            writer.WriteEndElement();
        }
    }
}
