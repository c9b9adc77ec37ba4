/*
 * Provides a spreadsheet cell type for decimal numbers. Its settings live in a keyed value store
 * (GetValue, SetValue, HasValue) and are copied onto GcNumber-based elements through two
 * name-to-dependency-property maps: one map for display and formatting, one for editing. Text for
 * a value is produced by a pooled NumberEditElement: the value is assigned to it and its
 * DisplayText is read back. Preferred sizes come from measuring a separately pooled
 * NumberEditorWithHover. The type is also its own IFormatter, so every Format call goes through
 * FormatValue. Settings round-trip through an XML element whose attributes are written only for
 * explicitly stored values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.IO.OpenXml;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;
using Style = System.Windows.Style;

namespace GrapeCity.Wpf.SpreadSheet.CellType
{
	/// <summary>
	/// GetFormatter returns this instance for any culture, so the IFormatter members below are what
	/// the spreadsheet sees when it formats this cell type's values.
	/// </summary>
	public class NumberCellType : FieldsEditorBaseCellType, IFormatter
	{
		/// <summary>
		/// Maps setting names to GcNumber properties for the display and formatting elements;
		/// ApplyDependencyProperties copies them in UpdateEditElementFormat and ApplyDisplayStyle.
		/// </summary>
		static Dictionary<string, DependencyProperty> _dictionary1;

		/// <summary>
		/// Maps setting names to GcNumber properties for the editing element, used by
		/// ApplyEditStyle; it carries the spin, drop-down and recommended-value settings that the
		/// display map lacks.
		/// </summary>
		static Dictionary<string, DependencyProperty> _dictionary0;

		/// <summary>
		/// Created lazily on the first GetNumberEditElement call and kept for the life of the
		/// instance.
		/// </summary>
		ElementFactory<NumberEditElement> _editElementFactory;

		/// <summary>
		/// Reacquired from the factory whenever it is missing or no longer valid; each reacquire
		/// reapplies the current format settings to the new element.
		/// </summary>
		ElementHandle<NumberEditElement> _editElementHandle;

		/// <summary>
		/// Compared by reference in IsFieldSetChanged.
		/// </summary>
		NumberFieldSet _defaultFieldSet;

		/// <summary>
		/// Created lazily by GetMeasureElement; measuring uses its own pool so the styles and
		/// ValueTextBlock set during measuring never land on the formatting element.
		/// </summary>
		ElementFactory<NumberEditorWithHover> _measureElementFactory;

		/// <summary>
		/// Reacquired when invalid. Unlike the formatting handle, no settings are pushed on
		/// acquire, because MeasurePreferredSize applies the display style on every call.
		/// </summary>
		ElementHandle<NumberEditorWithHover> _measureElementHandle;

		/// <summary>
		/// Both maps are built once per type. Their keys are the same names used with GetValue and
		/// SetValue, and several properties appear in both maps.
		/// </summary>
		static NumberCellType()
		{
			_dictionary1 = new Dictionary<string, DependencyProperty>();
			_dictionary0 = new Dictionary<string, DependencyProperty>();
			_dictionary1.Add("PromptChar", GcNumber.RecommendedValueProperty);
			_dictionary1.Add("MaxValue", GcNumber.MaxValueProperty);
			_dictionary1.Add("MinValue", GcNumber.MinValueProperty);
			_dictionary1.Add("WatermarkDisplayZero", GcNumber.WatermarkDisplayZeroProperty);
			_dictionary1.Add("WatermarkZero", GcNumber.WatermarkZeroProperty);
			_dictionary1.Add("WatermarkDisplayZeroForeground", GcNumber.WatermarkDisplayZeroForegroundProperty);
			_dictionary1.Add("WatermarkZeroForeground", GcNumber.WatermarkZeroForegroundProperty);
			_dictionary1.Add("NegativeForeground", GcNumber.NegativeForegroundProperty);
			_dictionary1.Add("IsReadOnly", EditBase.IsReadOnlyProperty);
			_dictionary0.Add("RecommendedValue", GcNumber.RecommendedValueProperty);
			_dictionary0.Add("ShowRecommendedValue", GcNumber.ShowRecommendedValueProperty);
			_dictionary0.Add("AllowDeleteToNull", GcNumber.AllowDeleteToNullProperty);
			_dictionary0.Add("WatermarkZero", GcNumber.WatermarkZeroProperty);
			_dictionary0.Add("WatermarkZeroForeground", GcNumber.WatermarkZeroForegroundProperty);
			_dictionary0.Add("MaxValue", GcNumber.MaxValueProperty);
			_dictionary0.Add("MinValue", GcNumber.MinValueProperty);
			_dictionary0.Add("SpinIncrementValue", GcNumber.SpinIncrementValueProperty);
			_dictionary0.Add("SpinMode", GcNumber.SpinModeProperty);
			_dictionary0.Add("AllowDropDownOpen", GcNumber.AllowDropDownOpenProperty);
			_dictionary0.Add("AutoOpenDropDown", GcNumber.AutoOpenDropDownProperty);
			_dictionary0.Add("DropDownCalculatorStyle", GcNumber.DropDownCalculatorStyleProperty);
			_dictionary0.Add("DropDownWindowStyle", GcNumber.DropDownWindowStyleProperty);
			_dictionary0.Add("NegativeForeground", GcNumber.NegativeForegroundProperty);
			_dictionary0.Add("DropDownButtonStyle", GcNumber.DropDownButtonStyleProperty);
			_dictionary0.Add("SpinButtonStyle", GcNumber.SpinButtonStyleProperty);
		}

		/// <summary>
		/// Used by Clone; the base constructor copies the stored settings.
		/// </summary>
		private protected NumberCellType(NumberCellType other) : base(other)
		{
		}

		public NumberCellType() : base()
		{
		}

		/// <summary>
		/// Identifies this cell type among the built-in cell types.
		/// </summary>
		protected override Guid UniqueKey
		{
			get { return BuiltinCellTypeBase.NumberCellTypeId; }
		}

		/// <summary>
		/// Uses the current culture, the same culture ConvertToNullableDecimal parses with.
		/// </summary>
		CultureInfo IFormatter.Culture
		{
			get { return CultureInfo.CurrentCulture; }
		}

		/// <summary>
		/// Built from this instance's settings by FormatCodeBuilder; ToNumberFormat uses the same
		/// string.
		/// </summary>
		string IFormatter.FormatCode
		{
			get { return FormatCodeBuilder.NumberFormatString(this); }
		}

		bool IFormatter.IsDateGeneral()
		{
			return false;
		}

		bool IFormatter.IsExportCustomizable()
		{
			return false;
		}

		/// <summary>
		/// Every double counts as numeric. The neighbouring queries return fixed false or zero
		/// answers whatever the settings are; the actual text comes from the editor element through
		/// FormatToResult.
		/// </summary>
		bool IFormatter.IsFormattedAsNumeric(double value)
		{
			return true;
		}

		bool IFormatter.IsFormattedAsText(double value)
		{
			return false;
		}

		bool IFormatter.IsFormattedAsText(object value)
		{
			return false;
		}

		bool IFormatter.IsFormattedColorForNegativeValues()
		{
			return false;
		}

		bool IFormatter.IsFormattedWithParenthesesForPositiveValues()
		{
			return false;
		}

		bool IFormatter.IsGeneral()
		{
			return false;
		}

		int IFormatter.SectionCount
		{
			// Fixed at two sections regardless of the field set.
			get { return 2; }
		}

		Boolean IFormatter.IsFormattedWithDBNum()
		{
			return false;
		}

		/// <summary>
		/// Text parsing through the formatter always fails; text is turned into numbers by the
		/// public Parse override instead.
		/// </summary>
		bool IFormatter.Parse(string text, NumberFormatConvertMode mode = default(NumberFormatConvertMode))
		{
			return false;
		}

		bool IFormatter.ContainsNumberFormat(int section = -1)
		{
			return false;
		}

		bool IFormatter.ContainsScientificFormat(int section = -1)
		{
			return false;
		}

		int IFormatter.GetDecimalPartLength(int section = -1)
		{
			return 0;
		}

		/// <summary>
		/// Returns no value for any text.
		/// </summary>
		object IFormatter.ParseText(string text)
		{
			return null;
		}

		bool IFormatter.ContainsGroupSeparator(int section = -1)
		{
			return false;
		}

		bool IFormatter.ContainsCurrencyFormat(int section = -1)
		{
			return false;
		}

		bool IFormatter.ContainsDateFormat()
		{
			return false;
		}

		bool IFormatter.ContainsTimeFormat()
		{
			return false;
		}

		bool IFormatter.ContainsDateTimeFormat()
		{
			return false;
		}

		bool IFormatter.ContainsFraction()
		{
			return false;
		}

		bool IFormatter.ContainsPercentage(int section = -1)
		{
			return false;
		}

		/// <summary>
		/// Each Format overload boxes its value and forwards it to FormatToResult, which ignores
		/// options.
		/// </summary>
		FormatResult IFormatter.Format(DateTime value, FormatOptions options)
		{
			return FormatToResult(value, options);
		}

		FormatResult IFormatter.Format(TimeSpan value, FormatOptions options)
		{
			return FormatToResult(value, options);
		}

		FormatResult IFormatter.Format(double value, FormatOptions options)
		{
			return FormatToResult(value, options);
		}

		FormatResult IFormatter.Format(string value, FormatOptions options)
		{
			return FormatToResult(value, options);
		}

		FormatResult IFormatter.Format(bool value, FormatOptions options)
		{
			return FormatToResult(value, options);
		}

		FormatResult IFormatter.Format(object value, FormatOptions options)
		{
			return FormatToResult(value, options);
		}

		/// <summary>
		/// True only when a field set is explicitly stored, is non-null and is a different object
		/// from _defaultFieldSet. HasValue is tested first so that this check does not trigger the
		/// FieldSet getter's store of a default.
		/// </summary>
		internal bool IsFieldSetChanged
		{
			get { return HasValue("FieldSet") && FieldSet != null && FieldSet != _defaultFieldSet; }
		}

		/// <summary>
		/// The pooled formatting element is refreshed before listeners are notified, so anything
		/// that formats in response already sees the new settings.
		/// </summary>
		internal override void RaiseValueChanged(EventArgs e)
		{
			UpdateEditElementFormat();
			base.RaiseValueChanged(e);
		}

		/// <summary>
		/// Returns the shared formatting element, acquiring a fresh one when the handle is gone or
		/// invalid. A fresh element gets the current settings at once through
		/// UpdateEditElementFormat.
		/// </summary>
		NumberEditElement GetNumberEditElement()
		{
			if (_editElementFactory == null)
				_editElementFactory = ElementFactory2.Create<NumberEditElement>();
			if (_editElementHandle == null || !_editElementHandle.IsValid)
			{
				_editElementHandle = _editElementFactory.Acquire();
				UpdateEditElementFormat();
			}
			return _editElementHandle.Element;
		}

		/// <summary>
		/// Returns early when no valid element exists; GetNumberEditElement applies the settings
		/// once an element is acquired.
		/// </summary>
		void UpdateEditElementFormat()
		{
			if (_editElementHandle == null || !_editElementHandle.IsValid)
				return;
			var el = _editElementHandle.Element;
			// Testing HasValue avoids the FieldSet getter, which would create and store a default.
			// Cloning gives the element its own field objects, so the cell type's set is not
			// shared with it.
			if (HasValue("FieldSet"))
			{
				el.FieldSet = CloneFieldSet(FieldSet);
			}
			el.DisplayFieldSet = CloneDisplayFieldSet(DisplayFieldSet);
			ApplyDependencyProperties(_dictionary1, el);
			el.ValueSign = ValueSign;
			ClearWatermarkBindings(el);
		}

		/// <summary>
		/// Formats through the shared element: Text and Value are cleared, the converted value is
		/// assigned, and DisplayText is read back. A value that cannot be converted, such as "abc",
		/// becomes null. A custom foreground is returned only when formatted is true; otherwise the
		/// brush is null.
		/// </summary>
		internal override string FormatValue(object value, bool formatted, out Brush foregroundBrush)
		{
			var editor = GetNumberEditElement();
			// Clearing first keeps nothing from the previous value formatted with this shared
			// element.
			editor.Text = "";
			editor.Value = default(decimal?);
			editor.Value = ConvertToNullableDecimal(value);
			foregroundBrush = formatted ? GetCustomForeground(editor) : null;
			return editor.DisplayText;
		}

		public override UIElement PaintBackground(PaintingContext paintingContext, int row, int column, CellData cellData)
		{
			// Background painting is delegated to the workbook's UniversalCellType.
			return UniversalCellType.FromWorkbook(paintingContext.Workbook).PaintBackground(paintingContext, row, column, cellData, true);
		}

		/// <summary>
		/// Returns the pooled measuring element, acquiring a new one when needed. Callers configure
		/// it themselves.
		/// </summary>
		NumberEditorWithHover GetMeasureElement()
		{
			if (_measureElementFactory == null)
				_measureElementFactory = ElementFactory2.Create<NumberEditorWithHover>();
			if (_measureElementHandle == null || !_measureElementHandle.IsValid)
			{
				_measureElementHandle = _measureElementFactory.Acquire();
			}
			return _measureElementHandle.Element;
		}

		/// <summary>
		/// Measures with unbounded width at the given height.
		/// </summary>
		protected override int GetPreferredWidth(PaintingContext paintingContext, object cellValue, ref CfExecutedResult cellFormat, double height)
		{
			return MeasurePreferredSize(true, paintingContext, cellValue, ref cellFormat, height);
		}

		/// <summary>
		/// Measures with unbounded height at the given width.
		/// </summary>
		protected override int GetPreferredHeight(PaintingContext paintingContext, object cellValue, ref CfExecutedResult cellFormat, double width)
		{
			return MeasurePreferredSize(false, paintingContext, cellValue, ref cellFormat, width);
		}

		/// <summary>
		/// Applies display style and cell style to the measuring element, measures the editor
		/// presenter, then adds any always-shown buttons. For width, ceilings are summed; for
		/// example, a presenter of 57.2 and a spin panel of 16.4 add 58 + 17. For height, the
		/// larger value wins. The total is unzoomed when fonts are scaled.
		/// </summary>
		int MeasurePreferredSize(bool getWidth, PaintingContext paintingContext, object cellValue, ref CfExecutedResult cellFormat, double size)
		{
			var scaleFontSize = ScaleFontSize(paintingContext, ref cellFormat);
			var data = CellData.Create(cellValue, cellFormat);
			var number = GetMeasureElement();
			ApplyDisplayStyle(number);
			Style style = CreateCellStyle(false, DisplayElementStyle, data, paintingContext, TextAlignment.Right);
			number.Style = style;
			// The container, value text block and template are set up only the first time, while
			// the element has no parent. Later calls reuse them.
			if (number.Parent == null)
			{
				var container = new CellBorder(paintingContext.HoverCellBackground);
				container.Child = number;
				var textBlock = new TextBlock();
				textBlock.IsHitTestVisible = false;
				textBlock.Focusable = false;
				textBlock.Background = Brushes.Transparent;
				number.ValueTextBlock = textBlock;
				number.ApplyTemplate();
			}

			// Buttons are set to their display-mode visibility (false); the editor uses true.
			number.DropDownButtonVisibility = ToButtonVisibility(DropDownButtonVisibility, false);
			number.SpinButtonVisibility = ToButtonVisibility(SpinButtonVisibility, false);
			// The result starts from this constant, and every measured part is added to it.
			double result = BuiltinCellTypeBase.FormatVersion;
			// The dimension being measured is left unbounded and the other is fixed to the given
			// size.
			Size sz = getWidth ? new Size(double.PositiveInfinity, size) : new Size(size, double.PositiveInfinity);
			var valueTextBlock = number.ValueTextBlock;
			valueTextBlock.Style = style;

			Brush foreground;
			// Text comes from ValueToText, so the measured text matches what is displayed for the
			// value.
			valueTextBlock.Text = ValueToText(data.Value, out foreground);
			var input = number.EditorPresenter;
			input.Measure(sz);
			result += Math.Ceiling(getWidth ? input.DesiredSize.Width : input.DesiredSize.Height);
			// The spin panel is measured only when the spin button is set to AlwaysShow, and
			// the drop-down button only when the drop-down button is. A maintainer changing either
			// condition changes which button's size is counted.
			if (number.SpinButtonPanel != null && this.SpinButtonVisibility == CellButtonVisibility.AlwaysShow)
			{
				number.SpinButtonPanel.Visibility = Visibility.Visible;

				number.SpinButtonPanel.Measure(sz);
				if (getWidth)
				{
					result += Math.Ceiling(number.SpinButtonPanel.DesiredSize.Width);
				}
				else
				{
					// For height the buttons sit beside the text rather than stacking, so only the
					// maximum counts. The final ceiling is applied at the return.
					result = Math.Max(result, number.SpinButtonPanel.DesiredSize.Height);
				}
			}

			if (number.DropDownButton != null && DropDownButtonVisibility == CellButtonVisibility.AlwaysShow)
			{
				number.DropDownButton.Visibility = Visibility.Visible;

				number.DropDownButton.Measure(sz);
				if (getWidth)
				{
					result += Math.Ceiling(number.DropDownButton.DesiredSize.Width);
				}
				else
				{
					result = Math.Max(result, number.DropDownButton.DesiredSize.Height);
				}
			}

			// Dividing by the zoom scale gives an unzoomed size; for example, 150 measured at zoom
			// 1.5 returns 100.
			if (scaleFontSize)
			{
				result /= paintingContext.ZoomScale;
			}
			return (int)Math.Ceiling(result);
		}

		/// <summary>
		/// Builds a new container, display element and text block on every paint. The visible text
		/// is produced by FormatValue on the shared formatting element and shown through
		/// ValueTextBlock.
		/// </summary>
		public override UIElement PaintContent(PaintingContext paintingContext, int row, int column, CellData cellData)
		{
			// False only in page-layout view with black-and-white page setup. In that case both
			// foregrounds are forced to black and FormatValue is asked for no custom brush.
			var enterFocsed = paintingContext.ViewMode != ViewMode.PageLayout || !paintingContext.Worksheet.PageSetup.BlackAndWhite;
			var container = new CellBorder(paintingContext.HoverCellBackground);
			var number = CreateDisplayElement() as NumberEditorWithHover;
			if (!enterFocsed)
			{
				number.Foreground = Brushes.Black;
				number.NegativeForeground = Brushes.Black;
			}
			var textBlock = new TextBlock();
			textBlock.IsHitTestVisible = false;
			textBlock.Focusable = false;
			Brush foregroundBrush;
			textBlock.Text = FormatValue(cellData.Value, enterFocsed, out foregroundBrush);
			if (foregroundBrush != null)
			{
				textBlock.Foreground = foregroundBrush;
			}
			// The same cell style goes on the container, the editor and the text block, so
			// alignment and font agree across all three.
			textBlock.TextTrimming = TextTrimming;
			var cellStyle = CreateCellStyle(false, DisplayElementStyle, cellData, paintingContext, TextAlignment.Right);
			container.Style = cellStyle;
			number.Style = cellStyle;
			textBlock.Style = cellStyle;
			textBlock.Background = Brushes.Transparent;

			number.ValueTextBlock = textBlock;
			// The display element also receives the value itself, alongside the prepared text.
			number.Value = ConvertToNullableDecimal(cellData.Value);
			container.Child = number;
			return container;
		}

		/// <summary>
		/// Copies display settings onto a GcNumber: the field set only when one is stored, the sign
		/// control, the mapped properties, and the button visibilities and styles in display mode.
		/// </summary>
		internal override void ApplyDisplayStyle(FrameworkElement element)
		{
			var number = element as GcNumber;
			if (number != null)
			{
				if (HasValue("FieldSet"))
				{
					number.FieldSet = CloneFieldSet(FieldSet);
				}
				number.ValueSign = ValueSign;
				ApplyDependencyProperties(_dictionary1, number);
			}
			number.SpinButtonVisibility = ToButtonVisibility(SpinButtonVisibility, false);
			number.DropDownButtonVisibility = ToButtonVisibility(DropDownButtonVisibility, false);
			number.SpinButtonStyle = SpinButtonStyle;
			number.DropDownButtonStyle = DropDownButtonStyle;
			base.ApplyDisplayStyle(number);
		}

		public decimal RecommendedValue
		{
			get { return (decimal)GetValue("RecommendedValue", decimal.Zero); }
			set { SetValue("RecommendedValue", value); }
		}

		public bool ShowRecommendedValue
		{
			get { return (bool)GetValue("ShowRecommendedValue", false); }
			set { SetValue("ShowRecommendedValue", value); }
		}

		public decimal SpinIncrementValue
		{
			get { return (decimal)GetValue("SpinIncrementValue", decimal.Zero); }
			set { SetValue("SpinIncrementValue", value); }
		}

		public bool AllowDropDownOpen
		{
			get { return (bool)GetValue("AllowDropDownOpen", true); }
			set { SetValue("AllowDropDownOpen", value); }
		}

		public Style SpinButtonStyle
		{
			get { return (Style)GetValue("SpinButtonStyle", null); }
			set { SetValue("SpinButtonStyle", value); }
		}

		public Style DropDownButtonStyle
		{
			get { return (Style)GetValue("DropDownButtonStyle", null); }
			set { SetValue("DropDownButtonStyle", value); }
		}

		public Style DropDownCalculatorStyle
		{
			get { return (Style)GetValue("DropDownCalculatorStyle", null); }
			set { SetValue("DropDownCalculatorStyle", value); }
		}

		public Style DropDownWindowStyle
		{
			get { return (Style)GetValue("DropDownWindowStyle", null); }
			set { SetValue("DropDownWindowStyle", value); }
		}

		public Brush NegativeForeground
		{
			// When unset, each read returns a new red brush instead of a shared one.
			get { return (Brush)GetValue("NegativeForeground", new SolidColorBrush(Colors.Red)); }
			set { SetValue("NegativeForeground", value); }
		}

		/// <summary>
		/// Null gives null; otherwise each display field is deep-copied in order into a new set.
		/// </summary>
		internal static NumberDisplayFieldSet CloneDisplayFieldSet(NumberDisplayFieldSet fieldSet)
		{
			if (fieldSet == null)
			{
				return null;
			}
			var clone = new NumberDisplayFieldSet();
			for (int i = 0; i < fieldSet.DisplayFields.Count; i++)
			{
				clone.DisplayFields.Add(CloneDisplayField(fieldSet.DisplayFields[i]));
			}
			return clone;
		}

		/// <summary>
		/// Recreates a display field by its concrete kind and copies its properties. The first
		/// matching type check wins, and any kind not listed throws.
		/// </summary>
		internal static NumberDisplayField CloneDisplayField(NumberDisplayField field)
		{
			if (field is NumberSignDisplayField)
			{
				var sign = new NumberSignDisplayField();
				CopyDependencyValue(field, sign, NumberSignDisplayField.NegativePatternProperty);
				CopyDependencyValue(field, sign, NumberSignDisplayField.PositivePatternProperty);
				return sign;
			}
			if (field is NumberDecimalGeneralFormatDisplayField)
			{
				var generalFormat = new NumberDecimalGeneralFormatDisplayField();
				CopyDependencyValue(field, generalFormat, NumberDecimalGeneralFormatDisplayField.PatternProperty);
				return generalFormat;
			}
			if (field is NumberDecimalPartDisplayField)
			{
				var decimalPart = new NumberDecimalPartDisplayField();
				decimalPart.MaxDigits = (field as NumberDecimalPartDisplayField).MaxDigits;
				decimalPart.MinDigits = (field as NumberDecimalPartDisplayField).MinDigits;
				return decimalPart;
			}
			if (field is NumberDecimalSeparatorDisplayField)
			{
				var separator = new NumberDecimalSeparatorDisplayField();
				CopyDependencyValue(field, separator, NumberDecimalSeparatorDisplayField.DecimalSeparatorProperty);
				return separator;
			}
			if (field is NumberIntegerPartDisplayField)
			{
				var integerPart = new NumberIntegerPartDisplayField();
				CopyDependencyValue(field, integerPart, NumberIntegerPartDisplayField.GroupSeparatorProperty);
				CopyDependencyValue(field, integerPart, NumberIntegerPartDisplayField.MinDigitsProperty);
				// Group sizes are copied only when the source has its own list, so an unset value
				// stays at the new field's default.
				if ((field as NumberIntegerPartDisplayField).groupSizeItems != null)
				{
					integerPart.GroupSizes = (field as NumberIntegerPartDisplayField).GroupSizes;
				}
				integerPart.MinDigits = (field as NumberIntegerPartDisplayField).MinDigits;
				return integerPart;
			}
			if (field is NumberLiteralDisplayField)
			{
				var literal = new NumberLiteralDisplayField();
				CopyDependencyValue(field, literal, NumberLiteralDisplayField.TextProperty);
				return literal;
			}
			if (field is NumberMoneyPatternDisplayField)
			{
				var money = new NumberMoneyPatternDisplayField();
				CopyDependencyValue(field, money, NumberMoneyPatternDisplayField.DecimalSeparatorProperty);
				CopyDependencyValue(field, money, NumberMoneyPatternDisplayField.GroupSeparatorProperty);
				CopyDependencyValue(field, money, NumberMoneyPatternDisplayField.PatternProperty);
				return money;
			}
			throw new Exception();
		}

		public NumberDisplayFieldSet DisplayFieldSet
		{
			// Null when unset; CloneDisplayFieldSet and UpdateEditElementFormat pass null through.
			get { return (NumberDisplayFieldSet)GetValue("DisplayFieldSet", null); }
			set { SetValue("DisplayFieldSet", value); }
		}

		public decimal MaxValue
		{
			// Defaults to decimal's full range, so an unset MaxValue or MinValue imposes no limit
			// of its own.
			get { return (decimal)GetValue("MaxValue", decimal.MaxValue); }
			set { SetValue("MaxValue", value); }
		}

		public decimal MinValue
		{
			get { return (decimal)GetValue("MinValue", decimal.MinValue); }
			set { SetValue("MinValue", value); }
		}

		/// <summary>
		/// Never returns null. The first read of an unset value creates a default set and stores
		/// it, after which HasValue("FieldSet") is true and Export writes it.
		/// </summary>
		public NumberFieldSet FieldSet
		{
			get
			{
				var fieldSet = (NumberFieldSet)GetValue("FieldSet", null);
				if (fieldSet == null)
				{
					fieldSet = new NumberFieldSet(",,,-,");
					FieldSet = fieldSet;
				}
				return fieldSet;
			}
			set { SetValue("FieldSet", value); }
		}

		/// <summary>
		/// Returns an empty field of the same sign kind; CloneField copies the patterns onto it
		/// afterwards.
		/// </summary>
		internal static NumberSignField CreateSignField(NumberField field)
		{
			if (field is NumberSignPrefixField)
			{
				var prefix = new NumberSignPrefixField();
				return prefix;
			}
			if (field is NumberSignSuffixField)
			{
				var suffix = new NumberSignSuffixField();
				return suffix;
			}
			throw new Exception();
		}

		/// <summary>
		/// Recreates an editing field by kind and copies its spin increment, digit limits,
		/// separators and patterns. Kinds other than the four handled throw.
		/// </summary>
		internal static NumberField CloneField(NumberField field)
		{
			if (field is NumberDecimalPartField)
			{
				var decimalPart = new NumberDecimalPartField();
				CopyDependencyValue(field, decimalPart, NumberDecimalPartField.SpinIncrementProperty);
				decimalPart.MaxDigits = (field as NumberDecimalPartField).MaxDigits;
				decimalPart.MinDigits = (field as NumberDecimalPartField).MinDigits;
				return decimalPart;
			}
			if (field is NumberDecimalSeparatorField)
			{
				var separator = new NumberDecimalSeparatorField();
				CopyDependencyValue(field, separator, NumberDecimalSeparatorField.DecimalSeparatorProperty);
				return separator;
			}
			if (field is NumberIntegerPartField)
			{
				var integerPart = new NumberIntegerPartField();
				CopyDependencyValue(field, integerPart, NumberIntegerPartField.GroupSeparatorProperty);
				CopyDependencyValue(field, integerPart, NumberIntegerPartField.SpinIncrementProperty);
				integerPart.MaxDigits = (field as NumberIntegerPartField).MaxDigits;
				integerPart.MinDigits = (field as NumberIntegerPartField).MinDigits;
				if ((field as NumberIntegerPartField).groupSizesItems != null)
				{
					integerPart.GroupSizes = (field as NumberIntegerPartField).GroupSizes;
				}
				return integerPart;
			}
			if (field is NumberSignField)
			{
				var sign = CreateSignField(field);
				CopyDependencyValue(field, sign, NumberSignField.NegativePatternProperty);
				CopyDependencyValue(field, sign, NumberSignField.PositivePatternProperty);
				return sign;
			}
			throw new Exception();
		}

		/// <summary>
		/// Each of the five parts is cloned separately. A null part reaches CloneField, matches no
		/// kind and throws.
		/// </summary>
		internal static NumberFieldSet CloneFieldSet(NumberFieldSet fieldSet)
		{
			if (fieldSet == null)
			{
				return null;
			}
			var clone = new NumberFieldSet();
			clone.DecimalPart = (NumberDecimalPartField)CloneField(fieldSet.DecimalPart);
			clone.DecimalSeparator = (NumberDecimalSeparatorField)CloneField(fieldSet.DecimalSeparator);
			clone.IntegerPart = (NumberIntegerPartField)CloneField(fieldSet.IntegerPart);
			clone.SignPrefix = (NumberSignPrefixField)CloneField(fieldSet.SignPrefix);
			clone.SignSuffix = (NumberSignSuffixField)CloneField(fieldSet.SignSuffix);
			return clone;
		}

		/// <summary>
		/// Reads FieldSet unconditionally, so an unset field set is stored as the default here. It
		/// then applies the editing map, the delete-to-null flag and the sign control before the
		/// base style.
		/// </summary>
		internal override void ApplyEditStyle(FrameworkElement element)
		{
			var numberTextBox = element as GcNumber;
			numberTextBox.FieldSet = CloneFieldSet(FieldSet);
			ApplyDependencyProperties(_dictionary0, numberTextBox);
			numberTextBox.AllowDeleteToNull = AllowDeleteToNull;
			numberTextBox.ValueSign = ValueSign;
			base.ApplyEditStyle(element);
		}

		public ValueSignControl ValueSign
		{
			get { return (ValueSignControl)GetValue("ValueSign", ValueSignControl.NoControl); }
			set
			{
				// Values outside the enum are rejected before anything is stored.
				PropertyValidator.ValidateEnum(typeof(ValueSignControl), value, "ValueSign");
				SetValue("ValueSign", value);
			}
		}

		public CellButtonVisibility DropDownButtonVisibility
		{
			get { return (CellButtonVisibility)GetValue("DropDownButtonVisibility", CellButtonVisibility.NotShow); }
			set
			{
				PropertyValidator.ValidateEnum(typeof(CellButtonVisibility), value, "DropDownButtonVisibility");
				SetValue("DropDownButtonVisibility", value);
			}
		}

		protected override GrapeCity.Spreadsheet.ICellType Clone()
		{
			// The copy constructor hands the stored settings to the new instance.
			return new NumberCellType(this);
		}

		public bool AutoOpenDropDown
		{
			get { return (bool)GetValue("AutoOpenDropDown", false); }
			set { SetValue("AutoOpenDropDown", value); }
		}

		public NumberSpinMode SpinMode
		{
			get { return (NumberSpinMode)GetValue("SpinMode", NumberSpinMode.Field); }
			set
			{
				PropertyValidator.ValidateEnum(typeof(NumberSpinMode), value, "SpinMode");
				SetValue("SpinMode", value);
			}
		}

		public string WatermarkDisplayZero
		{
			get { return (string)GetValue("WatermarkDisplayZero", string.Empty); }
			set
			{
				var editor = new NumberEditElement();
				editor.FieldSet = CloneFieldSet(FieldSet);
				editor.DisplayFieldSet = CloneDisplayFieldSet(DisplayFieldSet);
				editor.WatermarkDisplayZero = value;
				SetValue("WatermarkDisplayZero", value);
			}
		}

		public Brush WatermarkDisplayZeroForeground
		{
			get { return (Brush)GetValue("WatermarkDisplayZeroForeground", null); }
			set { SetValue("WatermarkDisplayZeroForeground", value); }
		}

		public string WatermarkZero
		{
			get { return (string)GetValue("WatermarkZero", string.Empty); }
			set
			{
				var editor = new NumberEditElement();
				editor.FieldSet = CloneFieldSet(FieldSet);
				editor.DisplayFieldSet = CloneDisplayFieldSet(DisplayFieldSet);
				editor.WatermarkZero = value;
				SetValue("WatermarkZero", value);
			}
		}

		public Brush WatermarkZeroForeground
		{
			get { return (Brush)GetValue("WatermarkZeroForeground", null); }
			set { SetValue("WatermarkZeroForeground", value); }
		}

		internal int DefaultActiveFieldIndex
		{
			get { return (int)GetValue("DefaultActiveFieldIndex", -1); }
			set
			{
				// Accepts -1 or more; -1 is also the default.
				PropertyValidator.ValidateMinimum(value, -1, "DefaultActiveFieldIndex");
				SetValue("DefaultActiveFieldIndex", value);
			}
		}

		public CellButtonVisibility SpinButtonVisibility
		{
			// Defaults to AlwaysShow, so MeasurePreferredSize counts the spin panel unless this is
			// changed; the drop-down button defaults to NotShow.
			get { return (CellButtonVisibility)GetValue("SpinButtonVisibility", CellButtonVisibility.AlwaysShow); }
			set
			{
				PropertyValidator.ValidateEnum(typeof(CellButtonVisibility), value, "SpinButtonVisibility");
				SetValue("SpinButtonVisibility", value);
			}
		}

		public bool AllowDeleteToNull
		{
			// Defaults to true; ApplyEditStyle copies it to the editor both through the map and
			// directly.
			get { return (bool)GetValue("AllowDeleteToNull", true); }
			set { SetValue("AllowDeleteToNull", value); }
		}

		/// <summary>
		/// After the base handling, only a FormulaNumberEditor is configured. The buttons get
		/// editor-mode visibility and styles. The drop-down opens automatically only when both
		/// AllowDropDownOpen and AutoOpenDropDown are set, and opens on a drop-down click in any
		/// case. A spin trigger steps up or down according to IsIncrement.
		/// </summary>
		internal override void HandleEditorKey(FrameworkElement element, EditTriggerContext processEventArgs)
		{
			base.HandleEditorKey(element, processEventArgs);
			var numberTextBox = element as FormulaNumberEditor;
			if (numberTextBox != null)
			{
				numberTextBox.SpinButtonVisibility = ToButtonVisibility(this.SpinButtonVisibility, true);
				numberTextBox.DropDownButtonVisibility = ToButtonVisibility(this.DropDownButtonVisibility, true);
				numberTextBox.SpinButtonStyle = this.SpinButtonStyle;
				numberTextBox.DropDownButtonStyle = this.DropDownButtonStyle;

				if (this.AllowDropDownOpen)
				{
					numberTextBox.AllowDropDownOpen = true;
					if (this.AutoOpenDropDown)
					{
						numberTextBox.OpenDropDown();
					}
				}

				if (processEventArgs.InputKind == CellButtonActions.DropDownButtonClick)
				{
					numberTextBox.OpenDropDown();
				}

				if (processEventArgs.InputKind == CellButtonActions.Spin)
				{
					if (processEventArgs.IsIncrement)
						((IAllowSpinElement)numberTextBox).SpinUp();
					else
						((IAllowSpinElement)numberTextBox).SpinDown();
				}
			}
		}

		/// <summary>
		/// Turns the event that started editing into a trigger. A mouse event inside a spin button
		/// becomes a spin: row 0 of its grid means increment. A click inside a drop-down button
		/// opens it, and the spin button is tested first. Typed text is marked handled and passed
		/// on as text state; anything else gives the default trigger.
		/// </summary>
		EditTriggerContext CreateInputEventArg(EventArgs eventArgs)
		{
			var mouseEvent = eventArgs as MouseEventArgs;
			if (mouseEvent != null)
			{
				var clickSource = mouseEvent.OriginalSource as FrameworkElement;

				var spin = TreeHelper.FindVisualParrent<SpinButton>(clickSource);
				var ddb = TreeHelper.FindVisualParrent<Editors.DropDownButton>(clickSource);
				if (spin != null)
				{
					return EditTriggerContext.FromSpin((int)spin.GetValue(Grid.RowProperty) == 0);
				}
				else if (ddb != null)
				{
					return EditTriggerContext.FromDropDownButtonClick();
				}

				return EditTriggerContext.CreateDefault();
			}

			//If it is keyboard input.
			var keyEvent = eventArgs as TextCompositionEventArgs;
			if (keyEvent != null)
			{
				keyEvent.Handled = true;
				return EditTriggerContext.FromTextState(keyEvent.Text);
			}

			return EditTriggerContext.CreateDefault();
		}

		/// <summary>
		/// Clears Value before assigning the converted value, then UpdateText refreshes the editor
		/// text from it.
		/// </summary>
		protected internal override void SetEditValue(FrameworkElement editElement, object value)
		{
			var editor = editElement as GcNumber;
			if (editor != null)
			{
				editor.Value = default(decimal?);
				editor.Value = ConvertToNullableDecimal(value);
				editor.UpdateText();
			}
		}

		/// <summary>
		/// Returns a decimal unchanged and returns null for null. Strings use decimal.TryParse with
		/// NumberStyles.Number in the current culture, so "1,234.5" gives 1234.5 under en-US and
		/// "abc" gives null. Other IConvertible values go through Convert.ChangeType. Any
		/// exception, such as a double of 1e30 overflowing decimal, is caught and gives null.
		/// </summary>
		internal static decimal? ConvertToNullableDecimal(object value)
		{
			if (value is decimal)
			{
				return (decimal)value;
			}
			try
			{
				if (Equals(value, null))
				{
					return null;
				}
				if (value is string)
				{
					decimal result;
					if (decimal.TryParse((string)value, NumberStyles.Number, CultureInfo.CurrentCulture, out result))
					{
						return result;
					}
					return null;
				}
				if (value is IConvertible)
				{
					return (decimal)Convert.ChangeType(value, typeof(decimal), CultureInfo.CurrentCulture);
				}
				return null;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Decides whether the editor opens holding the cell's value. Backspace, or typed text
		/// other than "-", opens it empty unless the cell type is read-only; "-" and all other
		/// events keep the value. Trigger handling runs before the button-visibility override and
		/// the style.
		/// </summary>
		public override FrameworkElement GetEditingElement(PaintingContext paintingContext, int row, int column, CellData paintingData, EventArgs eventArgs)
		{
			var enterFocused = true;
			if (eventArgs is KeyEventArgs keyEvent)
			{
				if (keyEvent.Key == Key.Back)
				{
					enterFocused = false;
				}
			}
			else if (eventArgs is TextCompositionEventArgs textEvent)
			{
				if (textEvent.Text == "-")
				{
					enterFocused = true;
				}
				else
				{
					enterFocused = false;
				}
			}
			GcNumber number = CreateEditElement() as FormulaNumberEditor;
			if (IsReadOnly || enterFocused)
			{
				SetEditValue(number, paintingData.Value);
			}
			else
			{
				SetEditValue(number, null);
			}
			EditTriggerContext inputState = CreateInputEventArg(eventArgs);
			inputState.NavigationKeys = ProcessNavigationKeys.Editor;
			HandleEditorKey(number, inputState);

			// AlwaysShow or ShowInEditor forces the button visible in the editor, overriding what
			// HandleEditorKey set.
			if (DropDownButtonVisibility == CellButtonVisibility.AlwaysShow || DropDownButtonVisibility == CellButtonVisibility.ShowInEditor)
			{
				number.DropDownButtonVisibility = ButtonVisibility.ShowAlways;
			}
			if (SpinButtonVisibility == CellButtonVisibility.AlwaysShow || SpinButtonVisibility == CellButtonVisibility.ShowInEditor)
			{
				number.SpinButtonVisibility = ButtonVisibility.ShowAlways;
			}

			number.Style = CreateCellStyle(true, EditElementStyle, paintingData, paintingContext, TextAlignment.Right);

			return number;
		}

		protected override FrameworkElement GenerateDisplayElement()
		{
			return new NumberEditorWithHover();
		}

		protected override FrameworkElement GenerateEditElement()
		{
			GcNumber number = new FormulaNumberEditor();
			return number;
		}

		public override EditingData GetEditingValue(GrapeCity.Spreadsheet.Worksheet worksheet, int row, int column, FrameworkElement editor)
		{
			// A null editor value commits as EditingData.Empty; otherwise the decimal is
			// committed.
			var value = ((GcNumber)editor).Value;
			if (value.HasValue)
			{
				return EditingData.FromValue(value.Value);
			}
			return EditingData.Empty;
		}

		/// <summary>
		/// The culture argument is ignored.
		/// </summary>
		protected override IFormatter GetFormatter(CultureInfo culture)
		{
			return this;
		}

		/// <summary>
		/// An empty or null format code falls back to the General format.
		/// </summary>
		protected override NumberFormat ToNumberFormat()
		{
			var code = FormatCodeBuilder.NumberFormatString(this);
			if (String.IsNullOrEmpty(code))
				return NumberFormat.General;

			return new NumberFormat(code);
		}

		/// <summary>
		/// Options are ignored and no custom color or brush is carried into the result; the text is
		/// FormatValue's output with formatted set to false.
		/// </summary>
		FormatResult FormatToResult(object value, FormatOptions options)
		{
			string text;
			Brush foregroundBrush;
			text = FormatValue(value, false, out foregroundBrush);
			return GrapeCity.Spreadsheet.FormatResult.Create(text, DisplayValueStyle.Value, FormatColorEnum.Default);
		}

		/// <summary>
		/// Focus is judged only by the editor's IsActive; the element argument is not consulted.
		/// </summary>
		protected override bool ContainsFocus(FrameworkElement editor, IInputElement element)
		{
			var number = editor as GcNumber;
			if (number != null)
			{
				var result = number.IsActive;
				return result;
			}
			return false;
		}

		protected override bool IsRequiredExport()
		{
			// Reading FieldSet stores a default when none exists, and the getter never yields
			// null, so the first test alone decides the result.
			return FieldSet != null || DisplayFieldSet != null || GetValues() != null;
		}

		/// <summary>
		/// Reads this element's attributes first, then its child elements until the matching end
		/// element. Booleans use OpenXmlHelper, decimals use the invariant culture, and enums are
		/// read as integers. Unknown attributes go to the base reader; unknown child elements are
		/// skipped.
		/// </summary>
		protected override void Import(XmlReader reader, ImportContext context)
		{
			// Captured before moving to attributes, because IsEmptyElement describes the current
			// node and the reader then sits on an attribute.
			var empty = reader.IsEmptyElement;
			if (reader.MoveToFirstAttribute())
			{
				do
				{
					switch (reader.Name)
					{
						case "AllowDeleteToNull":
							AllowDeleteToNull = OpenXmlHelper.ReadAttributeAsBoolean(reader);
							break;
						case "AllowDropDownOpen":
							AllowDropDownOpen = OpenXmlHelper.ReadAttributeAsBoolean(reader);
							break;
						case "AutoOpenDropDown":
							AutoOpenDropDown = OpenXmlHelper.ReadAttributeAsBoolean(reader);
							break;
						case nameof(DefaultActiveFieldIndex):
							// Integers and enum values are parsed with the current culture here,
							// while Export writes them with the invariant culture.
							DefaultActiveFieldIndex = Int32.Parse(reader.Value);
							break;
						case nameof(DropDownButtonVisibility):
							DropDownButtonVisibility = (CellButtonVisibility)Int32.Parse(reader.Value);
							break;
						case nameof(MinValue):
							MinValue = Decimal.Parse(reader.Value, CultureInfo.InvariantCulture);
							break;
						case nameof(MaxValue):
							MaxValue = Decimal.Parse(reader.Value, CultureInfo.InvariantCulture);
							break;
						case nameof(ShowRecommendedValue):
							ShowRecommendedValue = OpenXmlHelper.ReadAttributeAsBoolean(reader);
							break;
						case nameof(RecommendedValue):
							RecommendedValue = Decimal.Parse(reader.Value, CultureInfo.InvariantCulture);
							break;
						case nameof(SpinButtonVisibility):
							SpinButtonVisibility = (CellButtonVisibility)Int32.Parse(reader.Value);
							break;
						case nameof(SpinIncrementValue):
							SpinIncrementValue = Decimal.Parse(reader.Value, CultureInfo.InvariantCulture);
							break;
						case nameof(SpinMode):
							SpinMode = (NumberSpinMode)Int32.Parse(reader.Value);
							break;
						case nameof(ValueSign):
							ValueSign = (ValueSignControl)Int32.Parse(reader.Value);
							break;
						case "WatermarkDisplayZero":
							WatermarkDisplayZero = reader.Value;
							break;
						case "WatermarkZero":
							WatermarkZero = reader.Value;
							break;
						default:
							{
								base.ReadXmlAttribute(reader);
								break;
							}
					}
				} while (reader.MoveToNextAttribute());
			}
			if (!empty)
			{
				while (reader.Read())
				{
					if (reader.NodeType == XmlNodeType.EndElement)
					{
						break;
					}
					if (reader.NodeType != XmlNodeType.Element)
					{
						continue;
					}
					switch (reader.Name)
					{
						case nameof(DisplayFieldSet):
							{
								var set = DisplayFieldSet;
								if (set == null)
								{
									DisplayFieldSet = set = new NumberDisplayFieldSet();
								}
								CellContentSerializer.ReadNumberDisplayFieldSet(reader, set);
								break;
							}
						case nameof(FieldSet):
							{
								var set = FieldSet;
								if (set == null)
								{
									FieldSet = set = new NumberFieldSet();
								}
								// The set is filled in place through the FieldSet property, which
								// holds the stored set.
								CellContentSerializer.ReadNumberFieldSet(reader, FieldSet);
								break;
							}
						default:
							OpenXmlHelper.IgnoreReadingElement(reader);
							break;
					}
				}
			}
		}

		/// <summary>
		/// Writes an "nct" element. The base attributes go first, then one attribute per explicitly
		/// stored setting, so defaults are omitted; booleans are written as "1" or "0", enums as
		/// integers and numbers with the invariant culture. Child elements for the field sets come
		/// last, because an XmlWriter accepts attributes only before content.
		/// </summary>
		protected override void Export(XmlWriter writer, ExportContext context)
		{
			writer.WriteStartElement("nct");

			base.WriteXmlAttributes(writer);
			if (HasValue("AllowDeleteToNull"))
				writer.WriteAttributeString("AllowDeleteToNull", AllowDeleteToNull ? "1" : "0");
			if (HasValue("AllowDropDownOpen"))
				writer.WriteAttributeString("AllowDropDownOpen", AllowDropDownOpen ? "1" : "0");
			if (HasValue("AutoOpenDropDown"))
				writer.WriteAttributeString("AutoOpenDropDown", AutoOpenDropDown ? "1" : "0");
			if (HasValue("DefaultActiveFieldIndex"))
				writer.WriteAttributeString("DefaultActiveFieldIndex", DefaultActiveFieldIndex.ToString(CultureInfo.InvariantCulture));
			if (HasValue(nameof(DropDownButtonVisibility)))
				writer.WriteAttributeString(nameof(DropDownButtonVisibility), ((Int32)(DropDownButtonVisibility)).ToString(CultureInfo.InvariantCulture));
			if (HasValue(nameof(MinValue)))
				writer.WriteAttributeString(nameof(MinValue), MinValue.ToString(CultureInfo.InvariantCulture));
			if (HasValue(nameof(MaxValue)))
				writer.WriteAttributeString(nameof(MaxValue), MaxValue.ToString(CultureInfo.InvariantCulture));
			if (HasValue(nameof(ShowRecommendedValue)))
				writer.WriteAttributeString(nameof(ShowRecommendedValue), ShowRecommendedValue ? "1" : "0");
			if (HasValue(nameof(RecommendedValue)))
				writer.WriteAttributeString(nameof(RecommendedValue), RecommendedValue.ToString(CultureInfo.InvariantCulture));
			if (HasValue(nameof(SpinButtonVisibility)))
				writer.WriteAttributeString(nameof(SpinButtonVisibility), ((Int32)(SpinButtonVisibility)).ToString(CultureInfo.InvariantCulture));
			if (HasValue(nameof(SpinIncrementValue)))
				writer.WriteAttributeString(nameof(SpinIncrementValue), SpinIncrementValue.ToString(CultureInfo.InvariantCulture));
			if (HasValue(nameof(SpinMode)))
				writer.WriteAttributeString(nameof(SpinMode), ((Int32)(SpinMode)).ToString(CultureInfo.InvariantCulture));
			if (HasValue(nameof(ValueSign)))
				writer.WriteAttributeString(nameof(ValueSign), ((Int32)(ValueSign)).ToString(CultureInfo.InvariantCulture));
			if (HasValue("WatermarkDisplayZero"))
				writer.WriteAttributeString("WatermarkDisplayZero", WatermarkDisplayZero);
			if (HasValue("WatermarkZero"))
				writer.WriteAttributeString("WatermarkZero", WatermarkZero);
			if (HasValue(nameof(DisplayFieldSet)))
			{
				// A stored set without a field collection writes no child element.
				if (DisplayFieldSet.HasFieldCollection)
				{
					CellContentSerializer.WriteNumberDisplayFieldSet(writer, DisplayFieldSet, nameof(DisplayFieldSet));
				}
			}
			if (HasValue(nameof(FieldSet)))
			{
				if (FieldSet.HasFieldCollection)
				{
					CellContentSerializer.WriteNumberFieldSet(writer, FieldSet, nameof(FieldSet));
				}
			}
			writer.WriteEndElement();
		}

		/// <summary>
		/// Ctrl+Enter on an editor showing its recommended value returns a no-op command, which
		/// keeps the base key handling from acting on it; every other key goes to the base.
		/// </summary>
		protected override ICellTypeCommand ProcessReversedKey(KeyEventArgs e, IInputElement inputElement)
		{
			var number = inputElement as GcNumber;
			if (number != null && number.ShowRecommendedValue && e.Key == Key.Enter && Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
			{
				return BuiltinCellTypeBase.NoOpCellTypeCommand.Instance;
			}
			return base.ProcessReversedKey(e, inputElement);
		}

		/// <summary>
		/// Text that converts to a decimal is returned as that decimal, for example "12.5" as 12.5
		/// in a culture using "." as the decimal separator; otherwise the base parser decides.
		/// </summary>
		public override object Parse(string s)
		{
			var d = ConvertToNullableDecimal(s);
			if (d.HasValue)
				return d.Value;
			return base.Parse(s);
		}
	}
}
