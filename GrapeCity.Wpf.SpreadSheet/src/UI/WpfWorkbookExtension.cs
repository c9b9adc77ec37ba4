/*
 * Persists the BelnoRex control's behavior settings with the workbook as an extension element.
 * Export reads current values from the control and writes each as an attribute only under its
 * condition, usually when it differs from a fixed value, followed by a nested focus cell color
 * element. Import only stores parsed values in nullable fields; nothing reaches the control until
 * Load is called with it, and Load copies every field that holds a value. IsRequiredExport decides
 * whether the extension is written at all, from the export options and the control's locally set
 * dependency properties.
 */
using GrapeCity.Core;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.IO.Exchangeable;
using GrapeCity.Spreadsheet.IO.OpenXml;
using System;
using System.Windows;
using System.Xml;

namespace GrapeCity.Wpf.SpreadSheet.UI
{
	internal sealed class WpfWorkbookExtension : IExtension<Workbook>
	{
		/// <summary>
		/// Returned by Key as this extension's fixed identity.
		/// </summary>
		private static readonly Guid KeyGuid = new Guid(163577119u, 38931, 19045, 171, 142, 179, 3, 200, 75, 92, 219);

		/// <summary>
		/// Element and attribute names shared by export and import; changing one means files
		/// written under the old name are no longer read back for that setting.
		/// </summary>
		private const string _elementName = "wpfWorkbook";
		private const string _mergedCellSelectionPolicyAttr = "mergedCellSelectionPolicy";
		private const string _verticalScrollModeAttr = "verticalScrollMode";
		private const string _verticalScrollBarSmallChangeAttr = "verticalScrollBarSmallChange";
		private const string _horizontalScrollModeAttr = "horizontalScrollMode";
		private const string _horizontalScrollBarSmallChangeAttr = "horizontalScrollBarSmallChange";
		private const string _selectionStyleAttr = "selectionStyle";
		private const string _dragDropModeAttr = "dragDropMode";
		private const string _autoFitModeAttr = "autoFitMode";
		private const string _allowUserZoomAttr = "allowUserZoom";
		private const string _focusCellModeAttr = "focusCellMode";
		private const string _allowCellOverflowAttr = "allowCellOverflow";
		private const string _tabstripEditableAttr = "tabstripEditable";
		private const string _allowDragFillAttr = "allowDragFill";
		private const string _focusCellColorAttr = "focusCellColor";

		private WpfWorkbook _workbook;

		/// <summary>
		/// Values gathered during import. Null means the attribute was absent, so Load leaves that
		/// control setting as it is.
		/// </summary>
		MergedCellSelectionPolicy? _mergedCellSelectionPolicy;
		DragDropMode? _dragDropMode;
		AutoFitMode? _autoFitMode;
		bool? _allowUserZoom;
		bool? _allowDragFill;
		VerticalScrollMode? _verticalScrollMode;
		HorizontalScrollMode? _horizontalScrollMode;
		int? _verticalScrollBarSmallChange;
		int? _horizontalScrollBarSmallChange;
		SelectionStyle? _selectionStyle;
		bool? _allowCellOverflow;
		bool? _tabstripEditable;
		FocusCellMode? _focusCellMode;
		SchemeColor? _focusCellColor;

		public WpfWorkbookExtension(WpfWorkbook workbook)
		{
			_workbook = workbook;
			// _autoFitMode starts as All, so Load applies AutoFitMode.All even when the imported
			// element lacks the attribute. Export omits the attribute exactly when the value is
			// All.
			_autoFitMode = AutoFitMode.All;
		}

		public Guid Key
		{
			get { return KeyGuid; }
		}

		/// <summary>
		/// Attach and Detach do nothing; the extension keeps the workbook it was given at
		/// construction.
		/// </summary>
		public void Attach(Workbook owner)
		{ }

		public void Detach(Workbook owner)
		{}

		public void ExportExtensionData(XmlWriter writer, ExportContext context, IExtensibleObject<Workbook> extensibleObject, Guid key)
		{
			var spread = _workbook.Spread;

			// Numbers are written with the invariant culture and enums as their integer values,
			// which is the form the int.Parse calls in import read back.
			var culture = System.Globalization.CultureInfo.InvariantCulture;
			writer.WriteStartElement(_elementName);
			var mcsp = spread._mergedCellSelectionPolicy;
			if (mcsp != MergedCellSelectionPolicy.Standard)
				writer.WriteAttributeString(_mergedCellSelectionPolicyAttr, ((int)mcsp).ToString(culture));
			var vsm = spread.VerticalScrollMode;
			if (vsm != VerticalScrollMode.GrowAndShrink)
				writer.WriteAttributeString(_verticalScrollModeAttr, ((int)vsm).ToString(culture));
			var svsbc = spread.VerticalScrollBarSmallChange;
			if (svsbc != BelnoRex.SCROLLBAR_OFFSET_SMALL_CHANGE)
				writer.WriteAttributeString(_verticalScrollBarSmallChangeAttr, svsbc.ToString(culture));
			var hsm = spread.HorizontalScrollMode;
			if (hsm != HorizontalScrollMode.GrowAndShrink)
				writer.WriteAttributeString(_horizontalScrollModeAttr, ((int)hsm).ToString(culture));
			var hsbc = spread.HorizontalScrollBarSmallChange;
			if (hsbc != BelnoRex.SCROLLBAR_OFFSET_SMALL_CHANGE)
				writer.WriteAttributeString(_horizontalScrollBarSmallChangeAttr, hsbc.ToString(culture));
			var ss = spread._selectionStyle;
			if (ss != SelectionStyle.ThemedDefault)
				writer.WriteAttributeString(_selectionStyleAttr, ((int)ss).ToString(culture));
			if (spread._dragDropMode != DragDropMode.Range)
				writer.WriteAttributeString(_dragDropModeAttr, ((int)spread._dragDropMode).ToString(culture));
			if (spread._autoFitMode != AutoFitMode.All)
				writer.WriteAttributeString(_autoFitModeAttr, ((int)spread._autoFitMode).ToString(culture));
			// AllowUserZoom is written only when true, while AllowCellOverflow and
			// TabStripEditable are written only when false.
			if (spread.AllowUserZoom)
				writer.WriteAttributeString(_allowUserZoomAttr, "1");
			// Focus cell mode is written whenever its dependency property has been set, even to
			// Standard, or when it differs from Standard. Allow drag fill is likewise written when
			// set or true, as "1" or "0".
			if (spread.IsPropertySet(BelnoRex.FocusCellMode_Property) || spread.FocusCellMode != FocusCellMode.Standard)
				writer.WriteAttributeString(_focusCellModeAttr, ((int)spread.FocusCellMode).ToString(culture));
			if (!spread.AllowCellOverflow)
				writer.WriteAttributeString(_allowCellOverflowAttr, "0");
			if (!spread.TabStripEditable)
				writer.WriteAttributeString(_tabstripEditableAttr, "0");
			if (spread.IsPropertySet(BelnoRex.AllowDragFill_Property) || spread.AllowDragFill)
				writer.WriteAttributeString(_allowDragFillAttr, spread.AllowDragFill ? "1" : "0");
			// The focus cell color is always written as a child element after all attributes,
			// since XmlWriter requires attributes before child content.
			writer.WriteStartElement(_focusCellColorAttr);
			spread.FocusCellColor.Export(writer, spread.Workbook, null);
			writer.WriteEndElement();
			writer.WriteEndElement();
		}

		/// <summary>
		/// XmlReaderからExtension固有の要素を読み込みます。
		/// </summary>
		public void ImportExtensionData(XmlReader reader, GrapeCity.IO.Packaging.PackagePart packagePart, ImportContext context, IExtensibleObject<Workbook> extensibleObject, Guid key)
		{
			// IsEmptyElement must be captured before moving to the attributes, because once
			// positioned on an attribute the reader no longer reports it for the element.
			var empty = reader.IsEmptyElement;
			if (reader.MoveToFirstAttribute())
			{
				do
				{
					// Unknown attributes are skipped. Numeric values go through int.Parse, so a
					// non-integer value throws FormatException, and the enum casts accept any
					// integer, including ones no member has.
					switch (reader.LocalName)
					{
						case _mergedCellSelectionPolicyAttr:
							_mergedCellSelectionPolicy = (MergedCellSelectionPolicy)int.Parse(reader.Value);
							break;
						case _verticalScrollModeAttr:
							_verticalScrollMode = (VerticalScrollMode)int.Parse(reader.Value);
							break;
						case _verticalScrollBarSmallChangeAttr:
							_verticalScrollBarSmallChange = int.Parse(reader.Value);
							break;
						case _horizontalScrollModeAttr:
							_horizontalScrollMode = (HorizontalScrollMode)int.Parse(reader.Value);
							break;
						case _horizontalScrollBarSmallChangeAttr:
							_horizontalScrollBarSmallChange = int.Parse(reader.Value);
							break;
						case _selectionStyleAttr:
							_selectionStyle = (SelectionStyle)int.Parse(reader.Value);
							break;
						case _dragDropModeAttr:
							_dragDropMode = (DragDropMode)int.Parse(reader.Value);
							break;
						case _autoFitModeAttr:
							_autoFitMode = (AutoFitMode)int.Parse(reader.Value);
							break;
						case _allowUserZoomAttr:
							_allowUserZoom = OpenXmlHelper.ReadAttributeAsBoolean(reader);
							break;
						case _allowCellOverflowAttr:
							_allowCellOverflow = OpenXmlHelper.ReadAttributeAsBoolean(reader);
							break;
						case _tabstripEditableAttr:
							_tabstripEditable = OpenXmlHelper.ReadAttributeAsBoolean(reader);
							break;
						case _focusCellModeAttr:
							_focusCellMode = (FocusCellMode)int.Parse(reader.Value);
							break;
						case _allowDragFillAttr:
							_allowDragFill = OpenXmlHelper.ReadAttributeAsBoolean(reader);
							break;
					}
				} while (reader.MoveToNextAttribute());
			}
			if (!empty)
			{
				// Child elements are read one after another, and the loop stops at the first node
				// that is not an element, such as the closing tag or whitespace.
				while (reader.Read() && reader.NodeType == XmlNodeType.Element)
				{
					var qname = reader.LocalName;
					if (qname == _focusCellColorAttr)
					{
						// For a non-empty focusCellColor, the reader moves once before
						// SchemeColor.Import and once after it. An empty element leaves
						// _focusCellColor null, so Load keeps the control's color.
						if (!reader.IsEmptyElement)
						{
							reader.Read();
							var sfc = new SchemeColor();
							sfc.Import(reader);
							_focusCellColor = sfc;
							reader.Read();
						}
					}
					else
						OpenXmlHelper.IgnoreReadingElement(reader);
				}
			}
		}

		/// <summary>
		/// Exportを行うかどうかを判定します。
		/// </summary>
		public bool IsRequiredExport(ExportContext context, Guid key)
		{
			// Returns false unless the export options include DesignerDefinedData. Otherwise it is
			// true when any listed property has a local value on the control. FocusCellMode,
			// AllowCellOverflow, TabStripEditable and FocusCellColor are not in the list, so
			// setting only those does not make this return true.
			if ((context.Options & ExportOptions.DesignerDefinedData) != 0)
			{
				var spread = _workbook.Spread;
				DependencyProperty[] properties = {
					BelnoRex.MergedCellSelectionPolicy_Property,
					BelnoRex.DragDropMode_Property,
					BelnoRex.AutoFitMode_Property,
					BelnoRex.HorizontalScrollMode_Property,
					BelnoRex.HorizontalScrollBarSmallChange_Property,
					BelnoRex.VerticalScrollMode_Property,
					BelnoRex.VerticalScrollBarSmallChange_Property,
					BelnoRex.SelectionStyle_Property,
					BelnoRex.AllowUserZoom_Property,
					BelnoRex.AllowDragFill_Property
				};
				foreach (var i in properties)
				{
					// ReadLocalValue yields UnsetValue when no local value exists, so a value
					// coming only from a default or a style does not count.
					if (spread.ReadLocalValue(i) != DependencyProperty.UnsetValue)
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Most values go through property setters. FocusCellMode and AllowDragFill use
		/// SetCurrentValue, which changes the effective value without changing its value source.
		/// </summary>
		internal void Load(BelnoRex spread)
		{
			if (_mergedCellSelectionPolicy != null)
				spread.MergedCellSelectionPolicy = _mergedCellSelectionPolicy.Value;
			if (_horizontalScrollMode != null)
				spread.HorizontalScrollMode = _horizontalScrollMode.Value;
			if (_horizontalScrollBarSmallChange != null)
				spread.HorizontalScrollBarSmallChange = _horizontalScrollBarSmallChange.Value;
			if (_verticalScrollMode != null)
				spread.VerticalScrollMode = _verticalScrollMode.Value;
			if (_verticalScrollBarSmallChange != null)
				spread.VerticalScrollBarSmallChange = _verticalScrollBarSmallChange.Value;
			if (_selectionStyle != null)
				spread.SelectionStyle = _selectionStyle.Value;
			if (_dragDropMode != null)
				spread.DragDropMode = _dragDropMode.Value;
			if (_autoFitMode != null)
				spread.AutoFitMode = _autoFitMode.Value;
			if (_allowUserZoom != null)
				spread.AllowUserZoom = _allowUserZoom.Value;
			if (_allowCellOverflow != null)
				spread.AllowCellOverflow = _allowCellOverflow.Value;
			if (_tabstripEditable != null)
				spread.TabStripEditable = _tabstripEditable.Value;
			if (_focusCellMode != null)
				spread.SetCurrentValue(BelnoRex.FocusCellMode_Property, _focusCellMode.Value);
			if (_focusCellColor != null)
				spread.FocusCellColor = _focusCellColor.Value;
			if (_allowDragFill != null)
				spread.SetCurrentValue(BelnoRex.AllowDragFill_Property, _allowDragFill.Value);
		}
	}
}
