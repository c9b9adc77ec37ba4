/*
 * Provides a spreadsheet cell type that shows and edits a cell through DataTemplateEditElement
 * controls whose ContentTemplate comes from the DisplayElementTemplate or EditElementTemplate
 * setting. PaintContent and GetEditingElement follow the same path: build the element, apply the
 * template through a static property map, push the cell value into the element's p_cxs object,
 * then add the cell's alignment and font as setters in a new Style and scale the element by the
 * zoom. GetEditingValue reads the value back from p_cxs after editing. Both templates are stored
 * by name through GetValue and SetValue, and Export and Import carry them as XAML strings inside a
 * dataTemp element.
 */
namespace GrapeCity.Wpf.SpreadSheet.CellType {

    public sealed class DataTemplateCellType : BuiltinCellTypeBase {

        /// <summary>
        /// Filled once by the static constructor; maps the stored setting name to the dependency
        /// property that ApplyEditStyle sets on an edit element.
        /// </summary>
        private static System.Collections.Generic.Dictionary<string, System.Windows.DependencyProperty> EditElementProperties;
        private static System.Collections.Generic.Dictionary<string, System.Windows.DependencyProperty> DisplayElementProperties;

        /// <summary>
        /// Builds a fresh display element on every call, except for the active cell of the
        /// worksheet being edited, which gets only a bare CellBackground.
        /// </summary>
        public override System.Windows.UIElement PaintContent(GrapeCity.Wpf.SpreadSheet.PaintingContext paintingContext, int row, int column, GrapeCity.Wpf.SpreadSheet.CellData paintingData) {
            GrapeCity.Wpf.SpreadSheet.BelnoRex spread = paintingContext.Spread;
            GrapeCity.Wpf.SpreadSheet.CellType.Editors.DataTemplateEditElement displayElement;
            System.Windows.Style style;
            GrapeCity.Spreadsheet.Workbook workbook;
            GrapeCity.Spreadsheet.StyleFormat normalStyle, cellFormat;
            GrapeCity.Spreadsheet.Font font;
            double zoom;
            // A negative row is checked against the active new cell at this column instead of
            // against the active cell.
            if (object.ReferenceEquals(paintingContext.Worksheet, paintingContext.EditingWorksheet)) {
                if (row >= 0) {
                    GrapeCity.Spreadsheet.Worksheet worksheet = (GrapeCity.Spreadsheet.Worksheet)paintingContext.Worksheet;
                    int activeRow, activeColumn;
                    worksheet.View.GetActiveCell(out activeRow, out activeColumn);
                    if (activeRow == row && activeColumn == column) {
                        return new CellBackground();
                    }
                } else if (spread.IsActiveNewCell(column)) {
                    return new CellBackground();
                }
            }

            displayElement = (GrapeCity.Wpf.SpreadSheet.CellType.Editors.DataTemplateEditElement)GenerateDisplayElement();
            ApplyDisplayStyle(displayElement);
            // SetDisplayValue here uses only the value; it does not read the text or foreground
            // arguments.
            SetDisplayValue(displayElement, paintingData.Value, paintingData.Value?.ToString(), null);

            // The last argument is true only in PageLayout view mode; the edit path always passes
            // false.
            displayElement.p_cxs.m_cxy(paintingContext.Worksheet, row, column, paintingContext.ViewMode == GrapeCity.Wpf.SpreadSheet.ViewMode.PageLayout);

            style = new System.Windows.Style();
            // A new Style based on DisplayElementStyle lets this cell's alignment and font be
            // added as setters without altering the shared style.
            style.BasedOn = DisplayElementStyle;

            workbook = paintingContext.Workbook as GrapeCity.Spreadsheet.Workbook;
            normalStyle = workbook.Styles.NormalStyle;
            cellFormat = paintingData.CellFormat.Format;

            // Center is passed as the fallback text alignment.
            EditBaseCellType.SetHorizontalAlignment(style, cellFormat.Alignment, System.Windows.TextAlignment.Center);
            EditBaseCellType.SetVerticalAlignment(style, cellFormat.Alignment);
            font = cellFormat.Font;
            zoom = paintingContext.ZoomScale;
            // The size is divided by the zoom before the font setters are built, and the element
            // is then scaled by the same factor; at zoom 2 an 11-point size becomes 5.5 before the
            // ScaleTransform doubles the element.
            font.Size /= zoom;
            EditBaseCellType.ApplyFontSetters(style, DisplayElementStyle, font, normalStyle.Font, paintingContext, 1d);

            displayElement.Style = style;
            // At zoom 1 the scale would change nothing, so no LayoutTransform is set.
            if (zoom != 1d) {
                displayElement.LayoutTransform = new System.Windows.Media.ScaleTransform(zoom, zoom);
            }
            return displayElement;
        }

        /// <summary>
        /// A fixed identifier taken from the base class, the same for every instance of this cell
        /// type.
        /// </summary>
        protected override System.Guid UniqueKey {
            get {
                return BuiltinCellTypeBase.DataTemplateCellTypeId;
            }
        }

        /// <summary>
        /// Writes a dataTemp element with up to two child strings, each holding the XAML that m_cgl
        /// returns for a template. A null template or an empty string writes no child, so a cell
        /// type with no templates set writes an empty dataTemp.
        /// </summary>
        protected override void Export(System.Xml.XmlWriter writer, GrapeCity.Spreadsheet.IO.OpenXml.ExportContext context) {
            writer.WriteStartElement("dataTemp");

            System.Windows.DataTemplate displayTemplate = DisplayElementTemplate;
            System.Windows.DataTemplate editTemplate;
            if (displayTemplate != null) {
                string displayXaml = global::CellContentSerializer.m_cgl(displayTemplate);
                if (!string.IsNullOrEmpty(displayXaml)) {
                    writer.WriteElementString("DisplayElementTemplate", displayXaml);
                }
            }

            editTemplate = EditElementTemplate;
            if (editTemplate != null) {
                string editXaml = global::CellContentSerializer.m_cgl(editTemplate);
                if (!string.IsNullOrEmpty(editXaml)) {
                    writer.WriteElementString("EditElementTemplate", editXaml);
                }
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the children of the current element until the first end tag; an empty element is
        /// skipped at once. Unknown element names are ignored, and a template that m_cfr returns as
        /// null leaves the current setting unchanged.
        /// </summary>
        protected override void Import(System.Xml.XmlReader reader, GrapeCity.Spreadsheet.IO.OpenXml.ImportContext context) {
            bool isEmpty = reader.IsEmptyElement;
            if (!isEmpty) {
                while (reader.Read()) {
                    System.Xml.XmlNodeType nodeType = reader.NodeType;
                    switch (nodeType) {
                    case System.Xml.XmlNodeType.EndElement:
                        return;
                    case System.Xml.XmlNodeType.Element:
                        System.Windows.DataTemplate displayTemplate;
                        switch (reader.Name) {
                        case "DisplayElementTemplate":
                            displayTemplate = global::CellContentSerializer.m_cfr<System.Windows.DataTemplate>(reader);
                            if (displayTemplate == null) {
                                continue;
                            }

                            DisplayElementTemplate = displayTemplate;
                            continue;
                        case "EditElementTemplate":
                            // This break leaves only the inner switch, so the edit-template read
                            // below runs; the break after it leaves the outer switch, and the loop
                            // moves on to the next node.
                            break;
                        default:
                            continue;
                        }

                        System.Windows.DataTemplate editTemplate = global::CellContentSerializer.m_cfr<System.Windows.DataTemplate>(reader);
                        if (editTemplate != null) {
                            EditElementTemplate = editTemplate;
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// The copy holds its own settings, so changing a template on one copy leaves the other
        /// unchanged.
        /// </summary>
        protected override GrapeCity.Spreadsheet.ICellType Clone() {
            return new DataTemplateCellType(this);
        }

        /// <summary>
        /// Both settings map to ContentControl.ContentTemplateProperty, so the chosen template
        /// becomes the ContentTemplate of the display or the edit element.
        /// </summary>
        static DataTemplateCellType() {
            EditElementProperties = new System.Collections.Generic.Dictionary<string, System.Windows.DependencyProperty>();
            DisplayElementProperties = new System.Collections.Generic.Dictionary<string, System.Windows.DependencyProperty>();
            EditElementProperties.Add("EditElementTemplate", System.Windows.Controls.ContentControl.ContentTemplateProperty);
            DisplayElementProperties.Add("DisplayElementTemplate", System.Windows.Controls.ContentControl.ContentTemplateProperty);
        }

        /// <summary>
        /// Stored through the base GetValue and SetValue under the same key used in
        /// DisplayElementProperties; it reads as null when never set.
        /// </summary>
        public System.Windows.DataTemplate DisplayElementTemplate {
            get {
                return (System.Windows.DataTemplate)GetValue("DisplayElementTemplate", null);
            }
            set {
                SetValue("DisplayElementTemplate", value);
            }
        }

        public System.Windows.DataTemplate EditElementTemplate {
            get {
                return (System.Windows.DataTemplate)GetValue("EditElementTemplate", null);
            }
            set {
                SetValue("EditElementTemplate", value);
            }
        }

        /// <summary>
        /// The template mapping is applied before the base display style.
        /// </summary>
        internal override void ApplyDisplayStyle(System.Windows.FrameworkElement element) {
            ApplyDependencyProperties(DisplayElementProperties, element);
            base.ApplyDisplayStyle(element);
        }

        internal override void ApplyEditStyle(System.Windows.FrameworkElement element) {
            ApplyDependencyProperties(EditElementProperties, element);
            base.ApplyEditStyle(element);
        }

        /// <summary>
        /// Display and edit elements are the same control type; they differ only in the template
        /// and style applied to them afterwards.
        /// </summary>
        protected override System.Windows.FrameworkElement GenerateDisplayElement() {
            GrapeCity.Wpf.SpreadSheet.CellType.Editors.DataTemplateEditElement element = new GrapeCity.Wpf.SpreadSheet.CellType.Editors.DataTemplateEditElement();

            return element;

        }

        protected override System.Windows.FrameworkElement GenerateEditElement() {
            GrapeCity.Wpf.SpreadSheet.CellType.Editors.DataTemplateEditElement element = new GrapeCity.Wpf.SpreadSheet.CellType.Editors.DataTemplateEditElement();

            return element;

        }

        /// <summary>
        /// The value always goes to p_cxs. With no display template, Content is set to null and
        /// back to p_cxs, so a Content change is raised even when p_cxs was already the content.
        /// </summary>
        protected internal override void SetDisplayValue(System.Windows.FrameworkElement displayElement, object value, string text, System.Windows.Media.Brush specialForeground) {
            GrapeCity.Wpf.SpreadSheet.CellType.Editors.DataTemplateEditElement element = displayElement as GrapeCity.Wpf.SpreadSheet.CellType.Editors.DataTemplateEditElement;
            if (element != null) {
                element.p_cxs.Value = value;
            }

            if (DisplayElementTemplate == null) {
                element.Content = null;
                element.Content = element.p_cxs;
            }

        }

        protected internal override void SetEditValue(System.Windows.FrameworkElement editElement, object value) {
            GrapeCity.Wpf.SpreadSheet.CellType.Editors.DataTemplateEditElement element = editElement as GrapeCity.Wpf.SpreadSheet.CellType.Editors.DataTemplateEditElement;
            if (element != null) {
                element.p_cxs.Value = value;
            }

        }

        /// <summary>
        /// Calls m_cxr(false) on the editor before reading p_cxs.Value; a null value yields
        /// EditingData.Empty, and any other value is wrapped by EditingData.FromValue.
        /// </summary>
        public override EditingData GetEditingValue(GrapeCity.Spreadsheet.Worksheet worksheet, int row, int column, System.Windows.FrameworkElement editor) {
            GrapeCity.Wpf.SpreadSheet.CellType.Editors.DataTemplateEditElement element = editor as GrapeCity.Wpf.SpreadSheet.CellType.Editors.DataTemplateEditElement;

            element.m_cxr(false);

            GrapeCity.Wpf.SpreadSheet.CellType.Editors.ValueContext valueContext = element.p_cxs;
            if (valueContext.Value == null) {

                return EditingData.Empty;

            }

            return EditingData.FromValue(valueContext.Value);

        }

        /// <summary>
        /// Mirrors PaintContent but uses the edit template and EditElementStyle, passes false to
        /// m_cxy, and never returns a CellBackground.
        /// </summary>
        public override System.Windows.FrameworkElement GetEditingElement(GrapeCity.Wpf.SpreadSheet.PaintingContext paintingContext, int row, int column, GrapeCity.Wpf.SpreadSheet.CellData paintingData, System.EventArgs eventArgs) {
            GrapeCity.Wpf.SpreadSheet.CellType.Editors.DataTemplateEditElement editElement = (GrapeCity.Wpf.SpreadSheet.CellType.Editors.DataTemplateEditElement)GenerateEditElement();
            ApplyEditStyle(editElement);
            SetEditValue(editElement, paintingData.Value);

            editElement.p_cxs.m_cxy(paintingContext.Worksheet, row, column, false);
            System.Windows.Style style = new System.Windows.Style();
            style.BasedOn = EditElementStyle;

            GrapeCity.Spreadsheet.Workbook workbook = paintingContext.Workbook as GrapeCity.Spreadsheet.Workbook;
            GrapeCity.Spreadsheet.StyleFormat normalStyle = workbook.Styles.NormalStyle;
            GrapeCity.Spreadsheet.StyleFormat cellFormat = paintingData.CellFormat.Format;

            EditBaseCellType.SetHorizontalAlignment(style, cellFormat.Alignment, System.Windows.TextAlignment.Center);
            EditBaseCellType.SetVerticalAlignment(style, cellFormat.Alignment);
            GrapeCity.Spreadsheet.Font font = cellFormat.Font;
            double zoom = paintingContext.ZoomScale;
            font.Size /= zoom;
            EditBaseCellType.ApplyFontSetters(style, EditElementStyle, font, normalStyle.Font, paintingContext, 1d);

            editElement.Style = style;
            if (zoom != 1d) {
                editElement.LayoutTransform = new System.Windows.Media.ScaleTransform(zoom, zoom);
            }
            return editElement;
        }

        /// <summary>
        /// Returns no formatter for any culture.
        /// </summary>
        protected override GrapeCity.Spreadsheet.IFormatter GetFormatter(System.Globalization.CultureInfo culture) {
            return null;
        }

        /// <summary>
        /// The number format reported for this cell type is always General.
        /// </summary>
        protected override GrapeCity.Spreadsheet.NumberFormat ToNumberFormat() {
            return GrapeCity.Spreadsheet.NumberFormat.General;
        }

        /// <summary>
        /// Returns false for every editor and element passed in.
        /// </summary>
        protected override bool ContainsFocus(System.Windows.FrameworkElement editor, System.Windows.IInputElement element) {
            return false;
        }

        /// <summary>
        /// For a DataTemplateEditElement, m_cxq runs before the base key handling; any other editor
        /// goes straight to the base.
        /// </summary>
        internal override void HandleEditorKey(System.Windows.FrameworkElement editor, global::EditTriggerContext context) {
            GrapeCity.Wpf.SpreadSheet.CellType.Editors.DataTemplateEditElement element = editor as GrapeCity.Wpf.SpreadSheet.CellType.Editors.DataTemplateEditElement;

            if (element != null) {
                element.m_cxq();
            }

            base.HandleEditorKey(editor, context);
        }

        public DataTemplateCellType() {
        }

        /// <summary>
        /// Used only by Clone; the settings are copied by the base constructor.
        /// </summary>
        private DataTemplateCellType(DataTemplateCellType source) : base(source) {
        }
    }
}
