#if WPF
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

using XmlReader = System.Xml.XmlReader;
using XmlWriter = System.Xml.XmlWriter;

using GrapeCity.Wpf.SpreadSheet.CellType.Editors;
using GrapeCity.Spreadsheet;
using Style = System.Windows.Style;


namespace GrapeCity.Wpf.SpreadSheet.CellType
{
    /// <summary>
    /// Represents a cell type consisting of a control to edit the cell.
    /// </summary>
    public abstract class EditBaseCellType : BuiltinCellTypeBase, ICellEditor
    {
        static EditBaseCellType()
        {
            s_selfDependencyPropertyMap.Add("TextTrimming", TextBlock.TextTrimmingProperty);

            s_ctrlDependencyPropertyMap.Add("EditMode", GrapeCity.Wpf.SpreadSheet.CellType.Editors.EditBase.EditModeProperty);
            // ReadOnly
            s_ctrlDependencyPropertyMap.Add("IsReadOnly", GrapeCity.Wpf.SpreadSheet.CellType.Editors.EditBase.IsReadOnlyProperty);
            s_ctrlDependencyPropertyMap.Add("SelectionBrush", GrapeCity.Wpf.SpreadSheet.CellType.Editors.EditBase.SelectionBrushProperty);
            s_ctrlDependencyPropertyMap.Add("SelectionOpacity", GrapeCity.Wpf.SpreadSheet.CellType.Editors.EditBase.SelectionOpacityProperty);
        }

        private static Dictionary<string, DependencyProperty> s_selfDependencyPropertyMap = new Dictionary<string, DependencyProperty>();
        private static Dictionary<string, DependencyProperty> s_ctrlDependencyPropertyMap = new Dictionary<string, DependencyProperty>();


        private protected EditBaseCellType(EditBaseCellType source)
            : base(source)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EditBaseCellType"/> class.
        /// </summary>
        public EditBaseCellType()
        {
        }

        #region Properties

        public Editors.EditMode EditMode
        {
            get { return (Editors.EditMode)GetValue("EditMode", Editors.EditMode.Insert); }
            set
            {
                PropertyValidator.ValidateValue(typeof(Editors.EditMode), value, "EditMode");
                SetValue("EditMode", value);
            }
        }

        #endregion

        #region Cell rendering

        internal static double ConvertPixelsToPoints(double pixels)
        {
            return pixels * 4 / 3;
        }

        internal static bool HasSetter(Style style, DependencyProperty property)
        {
            for (int index = 0; index < style.Setters.Count; index++)
            {
                Setter setter = style.Setters[index] as Setter;
                if (setter != null && setter.Property == property)
                {
                    return true;
                }
            }
            return false;
        }

        static Brush GetBackground(CellData cell, PaintingContext pc)
        {
            return pc.GetBrush(cell.CellFormat.Format.Fill)
                ?? pc.GetBrush(pc.GetNormalStyleFormat().Fill)
                ?? SystemColors.WindowBrush;
        }

        internal static void SetVerticalAlignment(Style elementStyle, Spreadsheet.Alignment alignment)
        {
            switch (alignment.VAlignment)
            {
                case Spreadsheet.VerticalAlignment.Top:
                    elementStyle.Setters.Add(new Setter(Control.VerticalContentAlignmentProperty, System.Windows.VerticalAlignment.Top));
                    elementStyle.Setters.Add(new Setter(FrameworkElement.VerticalAlignmentProperty, System.Windows.VerticalAlignment.Top));
                    break;
                case Spreadsheet.VerticalAlignment.Center:
                case Spreadsheet.VerticalAlignment.Justify:
                case Spreadsheet.VerticalAlignment.Distributed:
                    elementStyle.Setters.Add(new Setter(Control.VerticalContentAlignmentProperty, System.Windows.VerticalAlignment.Center));
                    elementStyle.Setters.Add(new Setter(FrameworkElement.VerticalAlignmentProperty, System.Windows.VerticalAlignment.Center));
                    break;
                case Spreadsheet.VerticalAlignment.Bottom:
                    elementStyle.Setters.Add(new Setter(Control.VerticalContentAlignmentProperty, System.Windows.VerticalAlignment.Bottom));
                    elementStyle.Setters.Add(new Setter(FrameworkElement.VerticalAlignmentProperty, System.Windows.VerticalAlignment.Bottom));
                    break;
            }
        }

        internal static void SetHorizontalAlignment(Style style, Spreadsheet.Alignment alignment, TextAlignment defaultTextAlignment)
        {
            switch (alignment.HAlignment)
            {
                case Spreadsheet.HorizontalAlignment.General:
                    SetGeneralTextAlignment(style, defaultTextAlignment);
                    break;
                case Spreadsheet.HorizontalAlignment.Left:
                case Spreadsheet.HorizontalAlignment.Fill:
                    style.Setters.Add(new Setter(Block.TextAlignmentProperty, TextAlignment.Left));
                    style.Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty, System.Windows.HorizontalAlignment.Left));
                    style.Setters.Add(new Setter(FrameworkElement.HorizontalAlignmentProperty, System.Windows.HorizontalAlignment.Left));
                    break;
                case Spreadsheet.HorizontalAlignment.Center:
                case Spreadsheet.HorizontalAlignment.Justify:
                case Spreadsheet.HorizontalAlignment.CenterAcrossSelection:
                case Spreadsheet.HorizontalAlignment.Distributed:
                    style.Setters.Add(new Setter(Block.TextAlignmentProperty, TextAlignment.Center));
                    style.Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty, System.Windows.HorizontalAlignment.Center));
                    style.Setters.Add(new Setter(FrameworkElement.HorizontalAlignmentProperty, System.Windows.HorizontalAlignment.Center));
                    break;
                case Spreadsheet.HorizontalAlignment.Right:
                    style.Setters.Add(new Setter(Block.TextAlignmentProperty, TextAlignment.Right));
                    style.Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty, System.Windows.HorizontalAlignment.Right));
                    style.Setters.Add(new Setter(FrameworkElement.HorizontalAlignmentProperty, System.Windows.HorizontalAlignment.Right));
                    break;
            }
        }

        private static void SetGeneralTextAlignment(Style style, TextAlignment textAlignment)
        {
            style.Setters.Add(new Setter(Block.TextAlignmentProperty, textAlignment));
            if (textAlignment == TextAlignment.Left)
            {
                style.Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty, System.Windows.HorizontalAlignment.Left));
                style.Setters.Add(new Setter(FrameworkElement.HorizontalAlignmentProperty, System.Windows.HorizontalAlignment.Left));
            }
            else if (textAlignment == TextAlignment.Right)
            {
                style.Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty, System.Windows.HorizontalAlignment.Right));
                style.Setters.Add(new Setter(FrameworkElement.HorizontalAlignmentProperty, System.Windows.HorizontalAlignment.Right));
            }
        }

        // Style的BasedOn为空，附加setter仅包含FontSize、FontFamily、Foreground、FontWeight、FontStyle、TextDecorations时，
        // 应用样式后不清楚TextBlock是继承了Style中的值还是Style中没有相应的Setter，从而继承了默认值。
        // 为了解决这个问题，当font与cell中的font不同时，将附加setter添加到编辑单元格用的Style中。
        // 另外，字体大小需要相对于默认字体大小进行比较，缩放时应考虑。
        internal static void ApplyFontSetters(Style style, Style baseStyle, Spreadsheet.Font font, Spreadsheet.Font normalFont, PaintingContext pc, double zoomScale)
        {
            if (baseStyle == null || font.Size != normalFont.Size * zoomScale || !HasSetter(baseStyle, TextBlock.FontSizeProperty))
            {
                style.Setters.Add(new Setter(TextBlock.FontSizeProperty, ConvertPixelsToPoints(font.Size)));
            }
            if (baseStyle == null || font.Name != normalFont.Name || !HasSetter(baseStyle, TextBlock.FontFamilyProperty))
            {
                style.Setters.Add(new Setter(TextBlock.FontFamilyProperty, new FontFamily(font.Name)));
            }
            if (baseStyle == null || !font.Color.Equals(normalFont.Color) || !HasSetter(baseStyle, TextBlock.ForegroundProperty))
            {
                style.Setters.Add(new Setter(TextBlock.ForegroundProperty, pc.GetBrush(font.Color)));
            }
            if (baseStyle == null || !font.Style.Equals(normalFont.Style) || !HasSetter(baseStyle, TextBlock.FontWeightProperty))
            {
                if ((font.Style & Spreadsheet.FontStyle.Bold) != 0)
                {
                    style.Setters.Add(new Setter(TextBlock.FontWeightProperty, System.Windows.FontWeights.Bold));
                }
            }
            if (baseStyle == null || !font.Style.Equals(normalFont.Style) || !HasSetter(baseStyle, TextBlock.FontStyleProperty))
            {
                if ((font.Style & Spreadsheet.FontStyle.Italic) != 0)
                {
                    style.Setters.Add(new Setter(TextBlock.FontStyleProperty, System.Windows.FontStyles.Italic));
                }
            }
            if (baseStyle == null || font.Style != normalFont.Style || !HasSetter(baseStyle, Inline.TextDecorationsProperty))
            {
                TextDecorationCollection textDecorations = new TextDecorationCollection();
                if ((font.Style & Spreadsheet.FontStyle.Strikethrough) != 0)
                {
                    textDecorations.Add(System.Windows.TextDecorations.Strikethrough);
                }
                switch (font.Underline)
                {
                    case UnderlineStyle.Single:
                    case UnderlineStyle.Double:
                    case UnderlineStyle.SingleAccounting:
                    case UnderlineStyle.DoubleAccounting:
                        textDecorations.Add(System.Windows.TextDecorations.Underline);
                        break;
                }
                if (textDecorations.Count > 0)
                {
                    style.Setters.Add(new Setter(Inline.TextDecorationsProperty, textDecorations));
                }
            }
        }

        public static bool ScaleFontSize(PaintingContext paintingContext, ref CfExecutedResult cellFormat)
        {
            ref var format = ref cellFormat.Format; // 编辑器大小都是跟随View缩放，此时需要考虑字体大小缩放。
            var font = format.Font;
            var zoomScale = paintingContext.ZoomScale;
            font.Size *= zoomScale;
            format.Font = font;
            return zoomScale != 1;
        }

        internal static ButtonVisibility ToButtonVisibility(CellButtonVisibility cellButtonVisibility, bool editorVisible = false)
        {
            switch (cellButtonVisibility)
            {
                case CellButtonVisibility.AlwaysShow: return ButtonVisibility.ShowAlways;
                case CellButtonVisibility.ShowInEditor: return editorVisible ? ButtonVisibility.ShowAlways : ButtonVisibility.NotShown;
            }
            return ButtonVisibility.NotShown;
        }


        internal static Style CreateCellStyle(bool editor, Style baseStyle, CellData cell, PaintingContext pc, TextAlignment textAlignment)
        {
            Style elementStyle = new Style();
            elementStyle.BasedOn = baseStyle;

            Workbook wb = pc.Workbook as Workbook;
            StyleFormat normalStyle = wb.Styles.NormalStyle;
            StyleFormat stylePreset = cell.CellFormat.Format;

            Fill fill = stylePreset.Fill;
            if (editor)
            {
                elementStyle.Setters.Add(new Setter(Control.BackgroundProperty, GetBackground(cell, pc)));
                elementStyle.Setters.Add(new Setter(TextElement.BackgroundProperty, pc.GetBrush(fill)));
                //TextElement의 Background를 Control의 Background로 지정하지 않으면 Editor에 입력하는 글자에만 바탕색이 적용됨
            }
            else if (baseStyle == null || !HasSetter(baseStyle, Control.BackgroundProperty) && !HasSetter(baseStyle, TextElement.BackgroundProperty))
            {
                elementStyle.Setters.Add(new Setter(Control.BackgroundProperty, System.Windows.Media.Brushes.Transparent));
                elementStyle.Setters.Add(new Setter(TextElement.BackgroundProperty, System.Windows.Media.Brushes.Transparent));
            }

            Spreadsheet.Alignment alignment = stylePreset.Alignment;
            if (!alignment.Equals(normalStyle.Alignment))
            {
                SetHorizontalAlignment(elementStyle, alignment, textAlignment);
                SetVerticalAlignment(elementStyle, alignment);
            }
            else if (baseStyle == null || !HasSetter(baseStyle, Control.HorizontalContentAlignmentProperty) && !HasSetter(baseStyle, FrameworkElement.HorizontalAlignmentProperty))
            {
                SetGeneralTextAlignment(elementStyle, textAlignment);
                SetVerticalAlignment(elementStyle, alignment);
            }

            Spreadsheet.Font font = stylePreset.Font;
            ApplyFontSetters(elementStyle, baseStyle, font, normalStyle.Font, pc, pc.ZoomScale);

            return elementStyle;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether text is clipped when it is too long to fit in the cell.
        /// </summary>
        public TextTrimming TextTrimming
        {
            get { return (TextTrimming)GetValue("TextTrimming", System.Windows.TextTrimming.None); }
            set { SetValue("TextTrimming", value); }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue("IsReadOnly", false); }
            set { SetValue("IsReadOnly", value); }
        }
        internal override bool? IsReadOnlyInternal => IsReadOnly;

        public Brush SelectionBrush
        {
            get { return (Brush)GetValue("SelectionBrush", new SolidColorBrush(SystemColors.HighlightColor)); }
            set { SetValue("SelectionBrush", value); }
        }

        public double SelectionOpacity
        {
            get { return (double)GetValue("SelectionOpacity", 0.4); }
            set { SetValue("SelectionOpacity", value); }
        }
        #endregion

        #region Text conversion

        /// <summary>
        /// Converts a cell value to a string using the cell type.
        /// </summary>
        /// <param name="value">Cell value.</param>
        /// <param name="editor">A value indicating whether the cell is being edited.</param>
        /// <param name="foreground">Color of the cell. This color is used to display the converted text.</param>
        /// <returns>Converted text.</returns>
        internal abstract string FormatValue(object value, bool editor, out Brush foreground);
        #endregion Text conversion

        /// <summary>
        /// 判断在编辑器中被按下的键是否可以输入。
        /// </summary>
        protected internal override bool IsEditKey(string keyStrokeText)
        {
            bool hasInvalidValue = false;
            for (int i = 0; i < keyStrokeText.Length; i++)
            {
                if (char.IsControl(keyStrokeText[i]))
                {
                    hasInvalidValue = true;
                    break;
                }
            }

            return !hasInvalidValue;
        }

        protected internal override string ValueToText(object value, out Brush foreground)
        {
            return FormatValue(value, editor: true, out foreground);
        }

        protected override FrameworkElement GenerateDisplayElement()
        {
            TextBlock displayElement = new TextBlock();
            displayElement.IsHitTestVisible = false;
            return displayElement;
        }

        internal override void ApplyDisplayStyle(FrameworkElement displayElement)
        {
            ApplyDependencyProperties(s_selfDependencyPropertyMap, displayElement);
            base.ApplyDisplayStyle(displayElement);
        }

        internal override void ApplyEditStyle(FrameworkElement editorElement)
        {
            ApplyDependencyProperties(s_ctrlDependencyPropertyMap, editorElement);
            base.ApplyEditStyle(editorElement);
        }

        internal override void SetEditTextAtCaret(FrameworkElement editorElement, string text, EditCaretPosition caretPosition)
        {
            EditBase editControl = editorElement as EditBase;
            try
            {
                int insertAt = 0;
                if (caretPosition == EditCaretPosition.SelectAll)
                {
                    editControl.SelectAll();
                }
                else
                {
                    insertAt = editControl.Text.Length;
                    editControl.Select(insertAt, 0);
                }
                editControl.Editor.DoNotValidateMaxMinValue = true;
                try
                {
                    editControl.SelectedText = text;
                }
                finally
                {
                    editControl.Editor.DoNotValidateMaxMinValue = false;
                }
                editControl.SelectionStart = Math.Min(insertAt + text.Length, editControl.Text.Length);
                (editControl as IEditElement).IsDirty = true;
            }
            catch
            {
            }
        }

        internal override void SelectEditorText(FrameworkElement editorElement, bool selectAll)
        {
            EditBase edit = editorElement as EditBase;
            if (edit != null)
            {
                if (selectAll)
                {
                    edit.SelectAll();
                }
                else
                {
                    edit.Select(edit.Text.Length, 0);
                }
            }

            base.SelectEditorText(editorElement, selectAll);
        }

        internal static void HandleEditExit(ControlBase editor, bool shouldSaveValue, CellEditContext e)
        {
            if (!shouldSaveValue)
            {
                e.IsCanceled = true;
                return;
            }

            var worksheet = VisualTreeFinder.FindAncestor<BelnoRex>(editor);
            if (worksheet != null)
            {
                switch (e.ExitKey)
                {
                    case ExitKey.Tab:
                    case ExitKey.NextControl:
                    case ExitKey.CharInput:
                        BuiltInCommands.MoveActiveCell.Execute(System.Windows.Controls.ExpandDirection.Right, worksheet);
                        break;
                    case ExitKey.ShiftTab:
                    case ExitKey.PreviousControl:
                        BuiltInCommands.MoveActiveCell.Execute(System.Windows.Controls.ExpandDirection.Left, worksheet);
                        break;
                }
            }
            e.IsCanceled = true;
        }

        bool ICellEditor.IsReadOnly()
        {
            return this.IsReadOnly;
        }

        private protected virtual void WriteXmlAttributes(XmlWriter writer)
        {
            if (this.HasValue("EditMode"))
            {
                writer.WriteAttributeString("editMode", ((int)this.EditMode).ToString(CultureInfo.InvariantCulture));
            }
            if (this.HasValue("IsReadOnly"))
            {
                writer.WriteAttributeString("isReadOnly", this.IsReadOnly ? "1" : "0");
            }
            if (this.HasValue("TextTrimming"))
            {
                writer.WriteAttributeString("textTrimming", ((int)this.TextTrimming).ToString(CultureInfo.InvariantCulture));
            }

            if (this.HasValue("SelectionOpacity"))
            {
                writer.WriteAttributeString("SelectionOpacity", this.SelectionOpacity.ToString(CultureInfo.InvariantCulture));
            }
            // SelectionBrush 미지원
        }

        private protected virtual void ReadXmlAttribute(XmlReader reader)
        {
            switch (reader.Name)
            {
                case "editMode":
                    this.EditMode = (Editors.EditMode)int.Parse(reader.Value);
                    break;
                case "isReadOnly":
                    this.IsReadOnly = Spreadsheet.IO.OpenXml.OpenXmlHelper.ReadAttributeAsBoolean(reader);
                    break;
                case "textTrimming":
                    this.TextTrimming = (System.Windows.TextTrimming)int.Parse(reader.Value);
                    break;

                case "SelectionOpacity":
                    this.SelectionOpacity = double.Parse(reader.Value, CultureInfo.InvariantCulture);
                    break;
            }
        }

        private protected virtual void WriteSelectionBrush(XmlWriter writer)
        {
            // 저장 대상이 없음
            this.HasValue("SelectionBrush");
        }

        private protected virtual void ReadXmlExtras(XmlReader reader)
        {
        }
    }
}
#endif
