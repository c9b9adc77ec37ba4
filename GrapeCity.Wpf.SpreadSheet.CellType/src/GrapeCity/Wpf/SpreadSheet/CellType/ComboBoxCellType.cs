using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Commands;
using GrapeCity.Spreadsheet.IO.OpenXml;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;
using Style = System.Windows.Style;

namespace GrapeCity.Wpf.SpreadSheet.CellType
{
	/// <summary>
	/// IFormatter is implemented explicitly, and every Format overload goes through ValueToText,
	/// while the other formatter queries answer false, zero or null, so the host never treats combo
	/// content as numeric, date, percentage or currency formatted.
	/// </summary>
	public class ComboBoxCellType : BuiltinCellTypeBase, IFormatter 
	{
		/// <summary>
		/// Store keys whose values are pushed onto display-only elements, namely painted combos and
		/// the hidden text editor; every key here also appears in editProperties, so item lookups
		/// for text see the same paths and source as the editor.
		/// </summary>
		private static Dictionary<string, DependencyProperty> displayProperties;
		/// <summary>
		/// Store keys paired with the GcComboBox dependency property each one is copied to when a
		/// live editor is styled; each key string must match the name used by the matching
		/// property's GetValue/SetValue calls.
		/// </summary>
		private static Dictionary<string, DependencyProperty> editProperties;

		/// <summary>
		/// Factory and handle for the single element reused by every size measurement; a new
		/// element is initialized whenever the handle reports it is no longer initialized.
		/// </summary>
		private ElementFactory<ComboBoxButtonEditor> measureElementFactory;
		private ElementHandle<ComboBoxButtonEditor> measureElementHandle;

		/// <summary>
		/// True only while SetEditTextAtCaret runs the base text insertion; during that time
		/// ResolveValueType answers Text, so inserted text is handled as text whatever ValueType
		/// says.
		/// </summary>
		private bool forceTextValueType;

		/// <summary>
		/// Factory and handle for the hidden editor that ValueToText, TextToValue and the Format
		/// overloads use to map between values and item text.
		/// </summary>
		private ElementFactory<ComboBoxEditor> textEditorFactory;
		private ElementHandle<ComboBoxEditor> textEditorHandle;

		/// <summary>
		/// Both tables are filled once per process; each key must be unique, because Dictionary.Add
		/// throws on a duplicate key.
		/// </summary>
		static ComboBoxCellType()
		{
			displayProperties = new Dictionary<string, DependencyProperty>();
			editProperties = new Dictionary<string, DependencyProperty>();

			displayProperties.Add("ContentPath", GcComboBox.ContentPathProperty );
			displayProperties.Add("SelectedValuePath", GcComboBox.SelectedValuePathProperty );
			displayProperties.Add("ItemsSource", GcComboBox.ItemsSourceProperty );
			displayProperties.Add("DropDownButtonStyle", GcComboBox.DropDownButtonStyleProperty);

			editProperties.Add("AutoSelect", GcComboBox.AutoSelectProperty );
			editProperties.Add("IsAutoSelectCaseSensitive", GcComboBox.IsAutoSelectCaseSensitiveProperty );
			editProperties.Add("IsEditable", GcComboBox.IsEditableProperty );
			editProperties.Add("IsReadOnly", GcComboBox.IsReadOnlyProperty );
			editProperties.Add("IsSelectable", GcComboBox.IsSelectableProperty );
			editProperties.Add("AlternatingItemBackground", GcComboBox.AlternatingItemBackgroundProperty );
			editProperties.Add("AlternationCount", GcComboBox.AlternationCountProperty );
			editProperties.Add("ItemBackground", GcComboBox.ItemBackgroundProperty );
			editProperties.Add("DropDownWidth", GcComboBox.DropDownWidthProperty );
			editProperties.Add("DropDownButtonStyle", GcComboBox.DropDownButtonStyleProperty );
			editProperties.Add("AutoOpenDropDown", GcComboBox.AutoOpenDropDownProperty);
			editProperties.Add("DropDownControlStyle", GcComboBox.DropDownControlStyleProperty );
			editProperties.Add("DropDownWindowStyle", GcComboBox.DropDownWindowStyleProperty );
			editProperties.Add("FocusDropDownControlOnOpen", GcComboBox.FocusDropDownControlOnOpenProperty );
			editProperties.Add("StaysOpenOnEdit", GcComboBox.StaysOpenOnEditProperty );
			editProperties.Add("ContentPath", GcComboBox.ContentPathProperty );
			editProperties.Add("SelectedValuePath", GcComboBox.SelectedValuePathProperty );
			editProperties.Add("ItemsSource", GcComboBox.ItemsSourceProperty );
			editProperties.Add("MaxDropDownItems", GcComboBox.MaxDropDownItemsProperty );
			editProperties.Add("MaxDropDownHeight", GcComboBox.MaxDropDownHeightProperty );
			editProperties.Add("UseMultipleColumn", GcComboBox.UseMultipleColumnProperty );
			editProperties.Add("CanUserResizeColumns", GcComboBox.CanUserResizeColumnsProperty );
			editProperties.Add("CanUserSortColumns", GcComboBox.CanUserSortColumnsProperty );
			editProperties.Add("HorizontalGridLineStyle", GcComboBox.HorizontalGridLineStyleProperty );
			editProperties.Add("HorizontalGridLineBrush", GcComboBox.HorizontalGridLineBrushProperty );
			editProperties.Add("VerticalGridLineStyle", GcComboBox.VerticalGridLineStyleProperty );
			editProperties.Add("ItemContainerStyle", GcComboBox.ItemContainerStyleProperty );
			editProperties.Add("ItemTemplate", GcComboBox.ItemTemplateProperty );
			editProperties.Add("VerticalGridLineBrush", GcComboBox.VerticalGridLineBrushProperty );
		}

		/// <summary>
		/// Copy constructor used by Clone. Reading source.Items creates an empty list on the source
		/// if it had none, and it returns null only when the source has an ItemsSource, in which
		/// case no local list is copied. The copy gets its own ObservableCollection holding the
		/// same item references, so adding or removing items later on one cell type does not change
		/// the other.
		/// </summary>
		private protected ComboBoxCellType(ComboBoxCellType source)
			: base(source)
		{
			if ( source.Items != null)
			{
				// Replacing the list unhooks the change handler from the list stored before and
				// hooks the new one, so each Add below runs OnItemsCollectionChanged; the first
				// Add, at index 0, rebuilds generated columns from the copied first item.
				SetValue("Items", new ObservableCollection<object>());
				foreach ( object item in source.Items)
				{
					Items.Add(item);
				}
			}
		}

		public ComboBoxCellType()
		{
		}

		/// <summary>
		/// Creates the factory on first use and a fresh element whenever the previous handle has
		/// lost its element; callers should not keep the returned element across calls.
		/// </summary>
		private ComboBoxButtonEditor GetMeasureElement()
		{
			if (measureElementFactory == null)
			{
				measureElementFactory = ElementFactory2.Create<ComboBoxButtonEditor>();
			}
			
			if ( measureElementHandle == null || ! measureElementHandle.IsInitialized )
			{
				measureElementHandle = measureElementFactory.Initialize();
			}

			return measureElementHandle.Object;
		}

		/// <summary>
		/// Width is measured with unlimited width and the given height as constraint; the height
		/// measurement below mirrors this.
		/// </summary>
		protected override int GetPreferredWidth(PaintingContext paintingContext, object cellValue, ref CfExecutedResult cellFormat, double height)
		{
			return MeasurePreferredSize(true, paintingContext, cellValue, ref cellFormat, height );
		}

		protected override int GetPreferredHeight(PaintingContext paintingContext, object cellValue, ref CfExecutedResult cellFormat, double width)
		{
			return MeasurePreferredSize(false, paintingContext, cellValue, ref cellFormat, width);
		}

		/// <summary>
		/// Styles the measuring combo like a painted cell, puts the cell's display text into its
		/// edit box, and combines the desired sizes of the text box, the spin panel and the
		/// drop-down panel along the measured axis. For width the parts sit side by side, so their
		/// widths are summed; for height they overlap, so the tallest part wins. The result is
		/// rounded up to a whole number.
		/// </summary>
		private int MeasurePreferredSize(bool measureWidth, PaintingContext paintingContext, object value, ref CfExecutedResult cellFormat, double constraint)
		{
			ComboBoxButtonEditor comboBox = GetMeasureElement();
			// ScaleFontSize reports whether it changed the font for the zoom level; if so the
			// extent is divided by the zoom at the end, so the caller gets an unzoomed size, e.g.
			// 150 measured at zoom 1.5 gives 100.
			bool scaled = EditBaseCellType.ScaleFontSize(paintingContext, ref cellFormat);
			CellData cellData = CellData.Create(value, cellFormat);
			Style style = EditBaseCellType.CreateCellStyle(false, DisplayElementStyle, cellData, paintingContext, TextAlignment.Left );
			comboBox.Style = style;
			comboBox.IsEditable = true;
			comboBox.EditBoxStyle = style;
			// The parent border and the editable template are set up only for an element that has
			// no parent yet; later calls on the same element only restyle it and change its text.
			if ( comboBox.Parent == null )
			{
				CellBorder cellElement = new CellBorder(paintingContext.HoverCellBackground);
				cellElement.Child = comboBox;
				comboBox.Template = comboBox.EditableTemplate;
				comboBox.ApplyTemplate();
			}
			comboBox.DropDownButtonVisibility = EditBaseCellType.ToButtonVisibility(DropDownButtonVisibility, false);
			// Measured parts are added onto this starting value rather than onto zero.
			double extent = BuiltinCellTypeBase.FormatVersion;
			// Only the measured axis is unbounded; the other axis takes the given constraint, so
			// the text is measured against the cell's actual width or height.
			Size size 
				= measureWidth ? new Size(double.PositiveInfinity, constraint) : new Size(constraint, double.PositiveInfinity);
			// When the edit host is not a TextBox, the text adds nothing and only the button
			// panels are measured.
			TextBox textBox = comboBox.editHostControl as TextBox;
			if ( textBox != null )
			{
				// The text comes from ValueToText, so an index or value cell is measured by the
				// item text it displays, not by its raw value.
				string text 
					= ValueToText(cellData.Value, out _ );
				textBox.Text = text;
				textBox.Measure(size);
				// Each part is rounded up before it is added; e.g. a text width of 83.2 adds 84,
				// and a visible drop-down panel 17.5 wide then adds 18.
				extent += Math.Ceiling( measureWidth ? textBox.DesiredSize.Width : textBox.DesiredSize.Height );
			}
			if ( comboBox.spinButtonPanel != null && comboBox.spinButtonPanel.Visibility == Visibility.Visible )
			{
				comboBox.spinButtonPanel.Measure(size);
				if ( measureWidth )
				{
					extent += Math.Ceiling(comboBox.spinButtonPanel.DesiredSize.Width);
				}
				else
				{
					// For height only the larger value counts: if the extent so far is 20 and the
					// spin panel wants 22, the extent becomes 22, not 42.
					extent = Math.Max(extent, comboBox.spinButtonPanel.DesiredSize.Height);
				}
			}
			if ( comboBox.dropDownButtonPanel != null && comboBox.dropDownButtonPanel.Visibility == Visibility.Visible )
			{
				comboBox.dropDownButtonPanel.Measure(size);
				if ( measureWidth )
				{
					extent += Math.Ceiling(comboBox.dropDownButtonPanel.DesiredSize.Width);
				}
				else
				{
					extent = Math.Max(extent, comboBox.dropDownButtonPanel.DesiredSize.Height);
				}
			}
			if (scaled)
			{
				extent /= paintingContext.ZoomScale;
			}
			// Rounded up so that an extent of 101.2 reports 102 rather than cutting content off.
			return (int)Math.Ceiling(extent);
		}

		/// <summary>
		/// Keeps generated columns in step with the data. The old values of AutoGenerateColumns and
		/// ItemsSource are captured before the store changes, so a real change can be detected
		/// afterwards, and the handler on the old Items list is removed before a new list replaces
		/// it.
		/// </summary>
		internal override void SetValue(string propertyName, object value)
		{
			object oldValue = null;

			if (propertyName == "AutoGenerateColumns")
			{
				// The getter returns true when nothing is stored, so the first explicit false is
				// compared with true and removes the generated columns.
				oldValue = AutoGenerateColumns;
			}
			else if (propertyName == "ItemsSource")
			{
				oldValue = ItemsSource;
			}
			else if (propertyName == "Items")
			{
				// Read raw from the store rather than through Items, because that getter returns
				// null while an ItemsSource is set and would otherwise create a list.
				ObservableCollection<object> items = (ObservableCollection<object>)GetValue("Items", null);

				if (items != null)
				{
					items.CollectionChanged -= OnItemsCollectionChanged;
				}
			}

			base.SetValue(propertyName, value);

			if (propertyName == "AutoGenerateColumns")
			{
				// Both values are unboxed as bool. Columns change only on a real toggle: switching
				// on generates columns, switching off removes the generated ones and keeps
				// user-defined ones.
				if ( (bool)value != (bool)oldValue )
				{
					if ((bool)value)
					{
						GenerateAutoColumns();
					}
					else
					{
						RemoveAutoGeneratedColumns();
					}
				}
			}
			else if (propertyName == "ItemsSource")
			{
				// This is a reference comparison: assigning the same source object again leaves
				// the columns alone, while any different source, including null, discards the
				// generated columns and regenerates them from the new source when generation is
				// on.
				if (value != oldValue)
				{
					RemoveAutoGeneratedColumns();

					if (AutoGenerateColumns)
					{
						GenerateAutoColumns();
					}
				}
			}
			else if (propertyName == "Items")
			{
				// The new list is hooked so that later edits to it can regenerate columns; a null
				// list leaves nothing hooked.
				ObservableCollection<object> items = (ObservableCollection<object>)value;

				if (items != null)
				{
					items.CollectionChanged += OnItemsCollectionChanged;
				}

				RemoveAutoGeneratedColumns();

				if (AutoGenerateColumns)
				{
					GenerateAutoColumns();
				}
			}
			else if (propertyName == "Columns")
			{
				// Also reached when the Columns getter stores its lazily created collection;
				// base.SetValue has already stored it, so the Columns reads inside these calls
				// return that collection instead of creating another one.
				RemoveAutoGeneratedColumns();

				if (AutoGenerateColumns)
				{
					GenerateAutoColumns();
				}
			}
		}

		/// <summary>
		/// Runs on every change to the local Items list. Columns are generated from the first item
		/// only, so they are rebuilt only when a change touches index 0 or leaves the list empty;
		/// e.g. appending a third item (NewStartingIndex 2) keeps the existing columns, while Clear
		/// empties the list and triggers a rebuild. Changing the local list while an ItemsSource is
		/// set throws InvalidOperationException.
		/// </summary>
		private void OnItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (ItemsSource != null)
			{
				throw new InvalidOperationException();
			}

			if (e.NewStartingIndex == 0 || e.OldStartingIndex == 0 || Items.Count == 0)
			{
				RemoveAutoGeneratedColumns();

				if (AutoGenerateColumns)
				{
					GenerateAutoColumns();
				}
			}
		}

		public bool CanUserSortColumns
		{
			get
			{
				return (bool)GetValue("CanUserSortColumns", false);
			}
			set
			{
				SetValue("CanUserSortColumns", value);
			}
		}

		public bool CanUserResizeColumns
		{
			get
			{
				return (bool)GetValue("CanUserResizeColumns", true);
			}
			set
			{
				SetValue("CanUserResizeColumns", value);
			}
		}

		/// <summary>
		/// Defaults to true; the setter goes through SetValue, which adds or removes generated
		/// columns on a real toggle.
		/// </summary>
		public bool AutoGenerateColumns
		{
			get
			{
				return (bool)GetValue("AutoGenerateColumns", true);
			}
			set
			{
				SetValue("AutoGenerateColumns", value);
			}
		}

		/// <summary>
		/// Lets a temporary ListBoxEditElement generate columns for the data, then clones them into
		/// Columns marked as generated. With a local list, only its first item is given to the
		/// temporary element, so the columns reflect that item's shape; with no source and no items
		/// nothing is generated. Generated columns are appended after any existing ones, so the
		/// callers in this class remove the old generated columns first to avoid duplicates.
		/// </summary>
		private void GenerateAutoColumns()
		{
			if (ItemsSource == null)
			{
				if (Items == null || Items.Count == 0 )
				{
					return; //can't generate columns
				}
			}

			ListBoxEditElement listBoxEditElement = new ListBoxEditElement();

			if (ItemsSource != null)
			{
				listBoxEditElement.ItemsSource = ItemsSource;
			}
			else
			{
				listBoxEditElement.Items.Add(Items[0]);
			}

			listBoxEditElement.GenerateColumns();

			ListColumnCollection columns = Columns;

			for (int i = 0; i < listBoxEditElement.Columns.Count; i++)
			{
				// Cloned rather than moved, because the originals belong to the temporary
				// element's column collection.
				ListColumn newColumn = CloneColumn(listBoxEditElement.Columns[i]);
				newColumn.IsAutoGenerated = true;
				columns.Add(newColumn);
			}
		}

		/// <summary>
		/// Walks backwards, so removing at i does not shift indexes still to be visited; e.g. with
		/// generated columns at 1 and 2, column 2 is removed and then column 1, which leaves column
		/// 0.
		/// </summary>
		private void RemoveAutoGeneratedColumns()
		{
			for (int i = Columns.Count - 1; i >= 0; i--)
			{
				if (Columns[i].IsAutoGenerated)
				{
					Columns.RemoveAt(i);
				}
			}
		}

		/// <summary>
		/// Formatting always reports the current culture, an empty format code and no sections,
		/// because the text comes from item lookup rather than from a number format.
		/// </summary>
		CultureInfo IFormatter.Culture => CultureInfo.CurrentCulture;

		string IFormatter.FormatCode => "";

		int IFormatter.SectionCount => 0;

		/// <summary>
		/// An ItemsSource and the local Items list exclude each other: a non-null source cannot be
		/// set while the local list holds items, and once a source is set Items returns null.
		/// Setting null skips the check.
		/// </summary>
		public IEnumerable<object> ItemsSource
		{
			get
			{
				return (IEnumerable<object>)GetValue("ItemsSource", null);
			}
			set
			{
				if (value != null)
				{
					ObservableCollection<object> items = (ObservableCollection<object>)GetValue("Items", null);

					if (items != null && items.Count > 0)
					{
						throw new InvalidOperationException();
					}
				}

				SetValue("ItemsSource", value);
			}
		}

		/// <summary>
		/// Focus is judged by the editor's IsActive flag rather than by the given element; any
		/// editor that is not a ComboBoxEditor is reported as not holding focus.
		/// </summary>
		protected override bool ContainsFocus(FrameworkElement editor, IInputElement element)
		{
			ComboBoxEditor comboBoxEditor = editor as ComboBoxEditor;

			if (comboBoxEditor != null)
			{
				return comboBoxEditor.IsActive;
			}

			return false;
		}

		/// <summary>
		/// Applied to live editors by HandleEditorKey; painted elements get false regardless, in
		/// ApplyDisplayStyle.
		/// </summary>
		public bool AllowDropDownOpen
		{
			get
			{
				return (bool)GetValue("AllowDropDownOpen", true);
			}
			set
			{
				SetValue("AllowDropDownOpen", value);
			}
		}

		/// <summary>
		/// The setter rejects values outside the enum's defined members before storing.
		/// </summary>
		public CellButtonVisibility DropDownButtonVisibility
		{
			get
			{
				return (CellButtonVisibility)GetValue("DropDownButtonVisibility", CellButtonVisibility.AlwaysShow);
			}
			set
			{
				PropertyValidator.CheckEnumValue(typeof(CellButtonVisibility), value, "DropDownButtonVisibility");
				SetValue("DropDownButtonVisibility", value);
			}
		}

		public bool AutoOpenDropDown
		{
			get
			{
				return (bool)GetValue("AutoOpenDropDown", false);
			}
			set
			{
				SetValue("AutoOpenDropDown", value);
			}
		}

		/// <summary>
		/// Created and stored on first read, which also runs column generation through SetValue;
		/// the getter therefore never returns null.
		/// </summary>
		public ListColumnCollection Columns
		{
			get
			{
				ListColumnCollection columns = (ListColumnCollection)GetValue("Columns", null);

				if (columns == null)
				{
					SetValue("Columns", columns = new ListColumnCollection());
				}

				return columns;
			}
		}

		public Brush AlternatingItemBackground
		{
			get
			{
				return (Brush)GetValue("AlternatingItemBackground", null);
			}
			set
			{
				SetValue("AlternatingItemBackground", value);
			}
		}

		public Brush ItemBackground
		{
			get
			{
				return (Brush)GetValue("ItemBackground", null);
			}
			set
			{
				SetValue("ItemBackground", value);
			}
		}

		/// <summary>
		/// The validator rejects values below zero before storing.
		/// </summary>
		public int AlternationCount
		{
			get
			{
				return (int)GetValue("AlternationCount", 0);
			}
			set
			{
				PropertyValidator.CheckMinValue(value, 0, "AlternationCount");
				SetValue("AlternationCount", value);
			}
		}

		public bool UseMultipleColumn
		{
			get
			{
				return (bool)GetValue("UseMultipleColumn", false);
			}
			set
			{
				SetValue("UseMultipleColumn", value);
			}
		}

		/// <summary>
		/// Appends a clone of each source column; the target is not cleared, so callers clear it
		/// first when they replace the whole set.
		/// </summary>
		internal static void CopyColumns(IList<ListColumn> columns, IEnumerable<ListColumn> sourceColumns)
		{
			foreach (ListColumn column in sourceColumns)
			{
				columns.Add(CloneColumn(column));
			}
		}

		/// <summary>
		/// Creates a column of the same concrete type and copies only the shared properties that
		/// are locally set on the source, as reported by the Has checks, so unset properties in the
		/// copy keep their defaults. IsAutoGenerated is copied in every case. Any column type other
		/// than the five handled here throws NotSupportedException.
		/// </summary>
		private static ListColumn CloneColumn(ListColumn source)
		{
			ListColumn copy;

			if (source is ListTextColumn)
			{
				copy = CreateColumnCopy(source as ListTextColumn);
			}
			else if (source is ListCheckBoxColumn)
			{
				copy = CreateColumnCopy(source as ListCheckBoxColumn);
			}
			else if (source is ListImageColumn)
			{
				copy = CreateColumnCopy(source as ListImageColumn);
			}
			else if (source is ListSubItemColumn)
			{
				copy = CreateColumnCopy(source as ListSubItemColumn);
			}
			else if (source is ListTemplateColumn)
			{
				copy = CreateColumnCopy(source as ListTemplateColumn);
			}
			else
			{
				throw new NotSupportedException();
			}

			if (source.HasCanUserResize())
			{
				copy.CanUserResize = source.CanUserResize;
			}

			if (source.HasCanUserSort())
			{
				copy.CanUserSort = source.CanUserSort;
			}

			if (source.HasElementStyle())
			{
				copy.ElementStyle = source.ElementStyle;
			}

			if (source.HasHeaderContent())
			{
				copy.Header = source.Header;
			}

			if (source.HasHeaderStyle())
			{
				copy.HeaderStyle = source.HeaderStyle;
			}

			if (source.HasMemberPath())
			{
				copy.MemberPath = source.MemberPath;
			}

			if (source.HasSubItemStyle())
			{
				copy.SubItemStyle = source.SubItemStyle;
			}

			if (source.IsVisibilitySet())
			{
				copy.Visibility = source.Visibility;
			}

			if (source.HasWidthValue())
			{
				copy.Width = source.Width;
			}

			copy.IsAutoGenerated = source.IsAutoGenerated;

			return copy;
		}

		/// <summary>
		/// Only the sub-item template is specific to template columns, and it is copied only when
		/// set; shared settings are copied by CloneColumn.
		/// </summary>
		private static ListColumn CreateColumnCopy(ListTemplateColumn source)
		{
			var copy = new ListTemplateColumn();

			if (source.HasSubItemTemplate())
			{
				copy.SubItemTemplate = source.SubItemTemplate;
			}

			return copy;
		}

		/// <summary>
		/// Nothing type-specific is copied here; CloneColumn copies the shared settings.
		/// </summary>
		private static ListColumn CreateColumnCopy(ListSubItemColumn source)
		{
			var copy = new ListSubItemColumn();
			
			return copy;
		}

		/// <summary>
		/// The stretch mode is copied only when it is set on the source.
		/// </summary>
		private static ListColumn CreateColumnCopy(ListImageColumn source)
		{
			var copy = new ListImageColumn();

			if (source.HasStretch())
			{
				copy.Stretch = source.Stretch;
			}

			return copy;
		}


		/// <summary>
		/// Nothing type-specific is copied here; CloneColumn copies the shared settings.
		/// </summary>
		private static ListColumn CreateColumnCopy(ListCheckBoxColumn source)
		{
			var copy = new ListCheckBoxColumn();

			return copy;
		}

		/// <summary>
		/// The font family is copied through CopyDependencyValue, and each remaining text setting
		/// is copied only when the source has it set.
		/// </summary>
		private static ListColumn CreateColumnCopy(ListTextColumn source)
		{
			var copy = new ListTextColumn();

			CopyDependencyValue(source, copy, ListTextColumn.FontFamilyProperty);

			if (source.HasFontSize())
			{
				copy.FontSize = source.FontSize;
			}

			if (source.HasFontStyle())
			{
				copy.FontStyle = source.FontStyle;
			}

			if (source.HasFontWeight())
			{
				copy.FontWeight = source.FontWeight;
			}

			if (source.HasForeground())
			{
				copy.Foreground = source.Foreground;
			}

			if (source.HasTextTrimming())
			{
				copy.TextTrimming = source.TextTrimming;
			}

			if (source.HasTextWrapping())
			{
				copy.TextWrapping = source.TextWrapping;
			}

			return copy;
		}

		public bool StaysOpenOnEdit
		{
			get
			{
				return (bool)GetValue("StaysOpenOnEdit", false);
			}
			set
			{
				SetValue("StaysOpenOnEdit", value);
			}
		}

		/// <summary>
		/// After clearing the combo, the local items are added one by one in order; with an
		/// ItemsSource set this does nothing, since the source reaches the combo as the ItemsSource
		/// dependency property from the property tables instead.
		/// </summary>
		private void FillItems(GcComboBox combobox)
		{
			if ( ItemsSource == null)
			{
				combobox.Items.Clear();

				for (int i = 0; i < Items.Count; i++)
				{
					combobox.Items.Add(Items[i]);
				}
			}
		}

		/// <summary>
		/// The IME and input scope settings are only stored here; ApplyEditStyle attaches them to
		/// the editor through InputMethod.
		/// </summary>
		public InputMethodState ImeState
		{
			get
			{
				return (InputMethodState)GetValue("ImeState", InputMethodState.DoNotCare);
			}
			set
			{
				SetValue("ImeState", value);
			}
		}

		public InputScope InputScope
		{
			get
			{
				return (InputScope)GetValue("InputScope", null);
			}
			set
			{
				SetValue("InputScope", value);
			}
		}

		public bool IsInputMethodEnabled
		{
			get
			{
				return (bool)GetValue("IsInputMethodEnabled", true);
			}
			set
			{
				SetValue("IsInputMethodEnabled", value);
			}
		}

		public ImeConversionModeValues ImeConversionMode
		{
			get
			{
				return (ImeConversionModeValues)GetValue("ImeConversionMode", ImeConversionModeValues.DoNotCare);
			}
			set
			{
				SetValue("ImeConversionMode", value);
			}
		}

		public ImeSentenceModeValues ImeSentenceMode
		{
			get
			{
				return (ImeSentenceModeValues)GetValue("ImeSentenceMode", ImeSentenceModeValues.DoNotCare);
			}
			set
			{
				SetValue("ImeSentenceMode", value);
			}
		}

		/// <summary>
		/// Defaults to 8; the validator checks values against the range 1 to 100 before storing.
		/// </summary>
		public int MaxDropDownItems
		{
			get
			{
				return (int)GetValue("MaxDropDownItems", 8);
			}
			set
			{
				PropertyValidator.CheckRange(value, 1, 100, "MaxDropDownItems");
				SetValue("MaxDropDownItems", value);
			}
		}

		public Brush HorizontalGridLineBrush
		{
			get
			{
				return (Brush)GetValue("HorizontalGridLineBrush", null);
			}
			set
			{
				SetValue("HorizontalGridLineBrush", value);
			}
		}

		public bool IsReadOnly
		{
			get
			{
				return (bool)GetValue("IsReadOnly", false);
			}
			set
			{
				SetValue("IsReadOnly", value);
			}
		}


		/// <summary>
		/// NaN, the default, and any positive value are stored; zero throws
		/// ArgumentOutOfRangeException, and negative values are passed to ValidateNonNegative and
		/// are not stored.
		/// </summary>
		public double MaxDropDownHeight
		{
			get
			{
				return (double)GetValue("MaxDropDownHeight", double.NaN);
			}
			set
			{
				if (value > 0 || double.IsNaN(value))
				{
					SetValue("MaxDropDownHeight", value);
				}
				else if (value == 0)
				{
					throw new ArgumentOutOfRangeException("MaxDropDownHeight");
				}
				else
				{
					PropertyValidator.ValidateNonNegative(value, "MaxDropDownHeight");
				}
			}
		}

		/// <summary>
		/// Prepares a live editor. The edit properties are copied first, then the editor's columns
		/// are replaced with copies of this cell type's columns, the editor's own generation is
		/// turned off, and IsAutoGenerated is cleared on each copy, so the editor treats every
		/// column as fixed. After that the local items are filled in and the IME settings are
		/// attached.
		/// </summary>
		internal override void ApplyEditStyle(FrameworkElement element)
		{
			ApplyDependencyProperties(editProperties, element);
			base.ApplyEditStyle(element);

			var editor = element as ComboBoxEditor;

			editor.Columns.Clear();

			editor.AutoGenerateColumns = false;
			CopyColumns(editor.Columns, Columns);
			for (int i = 0; i < editor.Columns.Count; i++)
			{
				editor.Columns[i].IsAutoGenerated = false;
			}

			// Only false is pushed here; otherwise the editor keeps the value given by the
			// property copy above, or its own default.
			if (!UseMultipleColumn)
			{
				editor.UseMultipleColumn = UseMultipleColumn;
			}

			FillItems(editor);

			InputMethod.SetPreferredImeState(element, ImeState);
			InputMethod.SetInputScope(element, InputScope);
			InputMethod.SetIsInputMethodEnabled(element, IsInputMethodEnabled);
			InputMethod.SetPreferredImeConversionMode(element, ImeConversionMode);
			InputMethod.SetPreferredImeSentenceMode(element, ImeSentenceMode);
		}

		/// <summary>
		/// Returns null while an ItemsSource is set; otherwise an empty list is created and stored
		/// on first read, which hooks the change handler through SetValue.
		/// </summary>
		public ObservableCollection<object> Items
		{
			get
			{
				if ( ItemsSource != null )
				{
					return null;
				}

				ObservableCollection<object> items = (ObservableCollection<object>)GetValue("Items", null);

				if (items == null)
				{
					SetValue("Items", items = new ObservableCollection<object>());
				}

				return items;
			}
		}

		/// <summary>
		/// Uses the copy constructor, so the clone gets its own item list.
		/// </summary>
		protected override ICellType Clone()
		{
			return new ComboBoxCellType(this);
		}

		protected override FrameworkElement GenerateDisplayElement()
		{
			return new ComboBoxButtonEditor();
		}

		/// <summary>
		/// Uses the same ValueType rules as TextToValue, so a committed edit stores text, an index,
		/// a selected value or an item.
		/// </summary>
		public override EditingData GetEditingValue(Worksheet worksheet, int row, int column, FrameworkElement editor)
		{
			GcComboBox comboBox = (GcComboBox)editor;
			return EditingData.FromValue( GetEditorValue(comboBox) );
		}

		/// <summary>
		/// An untouched editor yields a no-op command, so ending an edit without changes writes
		/// nothing back to the cell; editors that do not implement IEditElement always get the base
		/// command.
		/// </summary>
		protected override Command GetEditingCommand(Worksheet worksheet, int row, int column, bool arrayFormula, CellData cellData, FrameworkElement editor)
		{
            var editElement = editor as IEditElement;
            if (editElement != null && !editElement.IsDirty)
            {
                return NoOpCommand.Instance;
            }

            return base.GetEditingCommand(worksheet, row, column, arrayFormula, cellData, editor);
        }
		protected override FrameworkElement GenerateEditElement()
		{
			var comboBoxEditor = new ComboBoxEditor();
			return comboBoxEditor;
		}

		public string SelectedValuePath
		{
			get
			{
				return (string)GetValue("SelectedValuePath", null);
			}
			set
			{
				SetValue("SelectedValuePath", value);
			}
		}

		public ComboBoxValueType ValueType
		{
			get
			{
				return (ComboBoxValueType)GetValue("ValueType", ComboBoxValueType.Default);
			}
			set
			{
				SetValue("ValueType", value);
			}
		}

		/// <summary>
		/// Elements that are not a ComboBoxEditor are ignored.
		/// </summary>
		protected internal override void SetEditValue(FrameworkElement editElement, object value)
		{
			if (editElement is ComboBoxEditor comboBoxEditor)
            {
                SetEditorValue(comboBoxEditor, value);
            }
		}

		/// <summary>
		/// Text is inserted only into editable combos; for any other editor the call does nothing.
		/// The flag set around the base call makes ResolveValueType answer Text while the base code
		/// runs.
		/// </summary>
		internal override void SetEditTextAtCaret(FrameworkElement element, string text, EditCaretPosition position)
		{
			ComboBoxEditor editor = element as ComboBoxEditor;

			if (editor == null)
			{
				return;
			}

			if (editor.IsEditable)
			{
				forceTextValueType = true;
				base.SetEditTextAtCaret(element, text, position);
				forceTextValueType = false;
			}
		}

		/// <summary>
		/// Default resolves to SelectedValue when a SelectedValuePath is set and to Text otherwise,
		/// and the other types pass through unchanged; e.g. Default with SelectedValuePath "Id"
		/// gives SelectedValue. Default itself is never returned.
		/// </summary>
		internal ComboBoxValueType ResolveValueType(ComboBoxValueType type)
		{
			if (forceTextValueType)
			{
				return ComboBoxValueType.Text;
			}

			if (type == ComboBoxValueType.Default)
			{
				if (string.IsNullOrEmpty(SelectedValuePath))
				{
					return ComboBoxValueType.Text;
				}
				else
				{
					return ComboBoxValueType.SelectedValue;
				}
			}

			return type;
		}

		/// <summary>
		/// Loads a value into the editor according to the resolved value type, then refreshes its
		/// edit state and marks it clean.
		/// </summary>
		private void SetEditorValue(ComboBoxEditor combo, object value)
		{
			try
			{
				switch (ResolveValueType(ValueType))
				{
					case ComboBoxValueType.Text:
						var valueString = value as string;

						// A null value gives empty text; otherwise ValueToText, which in Text mode
						// returns the value's ToString, supplies it, and CR and LF are removed, so
						// "a\r\nb" becomes "ab".
						var text = value == null ? "" : ValueToText(value, out _);
						if (!string.IsNullOrEmpty(text))
						{
							text = text.Replace("\r", string.Empty);
							text = text.Replace("\n", string.Empty);
						}

						combo.SetEditText(text);
						combo.Text = text;
						int itemIndex = -1;
						for (int i = 0; i < combo.Items.Count; i++)
						{
							var item = combo.Items[i];

							// For a non-empty string value, string items are checked for an exact,
							// case-sensitive match, and a string item that differs is skipped
							// without comparing its display text; non-string items, and every item
							// when the value is not a non-empty string, are compared by display
							// text. The first hit wins.
							if (!string.IsNullOrEmpty(valueString))
							{
								if (item is string str)
								{
									if (!string.Equals(valueString, str))
									{
										continue;
									}

									itemIndex = i;
									break;
								}
							}

							if (object.Equals(text, combo.GetItemText(combo.Items[i])))
							{
								itemIndex = i;
								break;
							}
						}

						if (itemIndex != -1)
						{
							// The selection is set in display order, so the position found in
							// Items is converted to the display index first.
							itemIndex = combo.GetItemDisplayIndex(itemIndex);
						}

						combo.SelectedIndex = itemIndex;

						// With no match the selection is cleared and the text is written again
						// after that.
						if (itemIndex == -1)
						{
							combo.Text = text;
						}
						break;

					// Value and item modes hand the value straight to the combo to resolve.
					case ComboBoxValueType.SelectedValue:
						combo.SelectedValue = value;
						break;

					// The value is converted by ToIndex; an index at or past the item count
					// becomes -1, e.g. 5 with 3 items, while 1 selects the display position of
					// item 1.
					case ComboBoxValueType.SelectedIndex:
						itemIndex = ToIndex(value);

						if (itemIndex >= combo.Items.Count)
						{
							itemIndex = -1;
						}

						if (itemIndex >= 0)
						{
							itemIndex = combo.GetItemDisplayIndex(itemIndex);
						}

						combo.SelectedIndex = itemIndex;
						break;

					case ComboBoxValueType.SelectedItem:
						combo.SelectedItem = value;
						break;
				}

				// Marking the editor clean means a value loaded by code is not taken for a user
				// edit by GetEditingCommand. An exception from any step above is caught and
				// dropped, and in that case the dirty flag is not reset.
				combo.RefreshEditState();
				((IEditElement)combo).IsDirty = false;
			}
			catch
			{
			}
		}

		/// <summary>
		/// An int passes through; other values are converted with the current culture, so the
		/// string "2" gives 2 and the double 2.6 rounds to 3. Null, or a value that cannot be
		/// converted, gives -1.
		/// </summary>
		private int ToIndex(object value)
		{
			if ( value is int )
			{
				return (int)value;
			}
			else
			{
				try
				{
					if ((value != null))
					{
						int x = (int)Convert.ChangeType(value, typeof(int), CultureInfo.CurrentCulture);
						return x;
					}
				}
				catch
				{
					return -1;
				}
				return -1;
			}
		}

		/// <summary>
		/// After the base handling, binds the spin keys and applies AllowDropDownOpen, opening the
		/// list at once when AutoOpenDropDown is also set, then acts on the trigger: a drop-down
		/// button click opens the list if opening is allowed, and a spin button click calls SpinUp
		/// or SpinDown.
		/// </summary>
		internal override void HandleEditorKey(FrameworkElement element, EditTriggerContext context)
		{

			base.HandleEditorKey(element, context);

			ComboBoxEditor editor = element as ComboBoxEditor;

			RegisterSpinKeys(editor, context.NavigationKeys);

			if (AllowDropDownOpen)
			{
				editor.AllowDropDownOpen = true;
				if (AutoOpenDropDown)
				{
					editor.OpenDropDown();
				}
			}
			else
			{
				editor.AllowDropDownOpen = false;
			}

			if (context.Action == CellButtonActions.DropDownButtonClick && AllowDropDownOpen )
			{
				editor.OpenDropDown();
			}

			if (context.Action == CellButtonActions.SpinButtonClick )
			{
				// The spin call and the IsDirty flag set after it act on the editor; the flag
				// makes GetEditingCommand commit the spun value rather than return a no-op.
				if (context.IsSpinUp)
				{
					((IAllowSpinElement)editor).SpinUp();
				}
				else
				{
					((IAllowSpinElement)editor).SpinDown();
				}

				((IEditElement)editor).IsDirty = true;
			}
		}

		/// <summary>
		/// When the editor handles navigation keys, Up and Down, alone or with Ctrl or Ctrl+Shift,
		/// run the spin commands; otherwise the same six gestures are bound to NotACommand, so a
		/// control that earlier got spin bindings loses them.
		/// </summary>
		internal static void RegisterSpinKeys(ControlBase control, ProcessNavigationKeys processNavigationKeys)
		{
			var spinUp = GcComboBox.SpinUpCommand;
			var spinDown = GcComboBox.SpinDownCommand;
			InputBindingCollection inputs = control.InputBindings;
			if ( processNavigationKeys == ProcessNavigationKeys.Editor)
			{
				inputs.AddOrUpdateBinding(new KeyGesture(Key.Up), spinUp);
				inputs.AddOrUpdateBinding(new KeyGesture(Key.Down), spinDown);
				inputs.AddOrUpdateBinding(new KeyGesture(Key.Up, ModifierKeys.Control), spinUp);
				inputs.AddOrUpdateBinding(new KeyGesture(Key.Down, ModifierKeys.Control), spinDown);
				inputs.AddOrUpdateBinding(new KeyGesture(Key.Up, ModifierKeys.Shift | ModifierKeys.Control), spinUp);
				inputs.AddOrUpdateBinding(new KeyGesture(Key.Down, ModifierKeys.Shift | ModifierKeys.Control), spinDown);
			}
			else
			{
				inputs.AddOrUpdateBinding(new KeyGesture(Key.Up), ApplicationCommands.NotACommand);
				inputs.AddOrUpdateBinding(new KeyGesture(Key.Down), ApplicationCommands.NotACommand);
				inputs.AddOrUpdateBinding(new KeyGesture(Key.Up, ModifierKeys.Control), ApplicationCommands.NotACommand);
				inputs.AddOrUpdateBinding(new KeyGesture(Key.Down, ModifierKeys.Control), ApplicationCommands.NotACommand);
				inputs.AddOrUpdateBinding(new KeyGesture(Key.Up, ModifierKeys.Shift | ModifierKeys.Control), ApplicationCommands.NotACommand);
				inputs.AddOrUpdateBinding(new KeyGesture(Key.Down, ModifierKeys.Shift | ModifierKeys.Control), ApplicationCommands.NotACommand);
			}
		}

		/// <summary>
		/// Decides whether the editor handles navigation keys: it does for drop-down and spin
		/// clicks and for the Other action; for any other action, such as a double click, only an
		/// F2 key press gives it the keys. The result then drives RegisterSpinKeys inside
		/// HandleEditorKey.
		/// </summary>
		private void ApplyEditTrigger(GcComboBox editor, EventArgs eventArgs)
		{
			EditTriggerContext triggerContext = CreateEditTrigger(eventArgs);

			bool useEditorKeys = true;
			if( triggerContext.Action != CellButtonActions.DropDownButtonClick 
			 && triggerContext.Action != CellButtonActions.SpinButtonClick 
			 && triggerContext.Action != CellButtonActions.Other )
			{
				var keyEventArgs = eventArgs as KeyEventArgs;
				useEditorKeys = keyEventArgs != null && keyEventArgs.Key == Key.F2;
			}

			if ( useEditorKeys )
			{
				triggerContext.NavigationKeys = ProcessNavigationKeys.Editor;
			}

			HandleEditorKey(editor, triggerContext);
		}

		/// <summary>
		/// A mouse event whose source sits inside a DropDownButton counts as a drop-down button
		/// click, and a mouse button event with two or more clicks counts as a double click;
		/// everything else, including keyboard and text input, gets the default context.
		/// </summary>
		private EditTriggerContext CreateEditTrigger(EventArgs eventArgs)
		{
			var mouseEventArgs = eventArgs as MouseEventArgs;
			if (mouseEventArgs != null)
			{
				FrameworkElement originalSource = mouseEventArgs.OriginalSource as FrameworkElement;

				DropDownButton dropDownButton
					= TreeHelper.FindVisualParrent<DropDownButton>(originalSource);
				if (dropDownButton != null)
				{
					return EditTriggerContext.FromDropDownButtonClick();
				}
				else
				{
					var mouseButtonEventArgs = eventArgs as MouseButtonEventArgs;
					if ( mouseButtonEventArgs != null )
					{
						if (mouseButtonEventArgs.ClickCount >= 2)
						{
							return EditTriggerContext.FromDoubleClick(mouseButtonEventArgs);
						}
					}
				}
			}
			return EditTriggerContext.CreateDefault();
		}

		/// <summary>
		/// Defaults to false; GetEditorValue uses it to decide whether typed text overrides the
		/// selection, and SetEditTextAtCaret inserts text only when it is true.
		/// </summary>
		public bool IsEditable
		{
			get
			{
				return (bool)GetValue("IsEditable", false);
			}
			set
			{
				SetValue("IsEditable", value);
			}
		}

		/// <summary>
		/// Builds a fresh editor for a new edit. The cell's value is loaded unless editing began
		/// with Backspace, or with typed text on an editable combo, in which case the editor starts
		/// empty, so the typed input replaces the content. The value is loaded before the trigger
		/// is applied; the cell style and button visibility are set last.
		/// </summary>
		public override FrameworkElement GetEditingElement(PaintingContext paintingContext, int row, int column, CellData paintingData, System.EventArgs eventArgs)
		{
			var editElement = CreateEditElement() as ComboBoxEditor;

			bool useValue = true;

			KeyEventArgs keyEventArgs = eventArgs as KeyEventArgs;
			if ( keyEventArgs != null )
			{
				if ( keyEventArgs.Key == Key.Back )
				{
					useValue = false;
				}
			}
			else if ( eventArgs is TextCompositionEventArgs )
			{
				if ( IsEditable )
				{
					useValue = false;
				}
			}

			if ( useValue )
			{
				SetEditValue(editElement, paintingData.Value);
			}
			else
			{
				// A null value empties the editor in every value type: empty text, index -1, or a
				// null value or item.
				SetEditValue(editElement, null);
			}

			ApplyEditTrigger(editElement, eventArgs);

			Style editElementStyle
				= EditBaseCellType.CreateCellStyle(true, EditElementStyle, paintingData, paintingContext, TextAlignment.Left);
			editElement.Style = editElementStyle;
			editElement.DropDownButtonVisibility
				= EditBaseCellType.ToButtonVisibility(DropDownButtonVisibility, true);

			return editElement;
		}

		/// <summary>
		/// Background painting is handed to the workbook's UniversalCellType.
		/// </summary>
		public override UIElement PaintBackground(PaintingContext paintingContext, int row, int column, CellData cellData)
		{
			var t = UniversalCellType.FromWorkbook(paintingContext.Workbook);
			return t.PaintBackground(paintingContext, row, column, cellData, true);
		}

		/// <summary>
		/// Reported as General; the actual text comes from ValueToText through this class's
		/// IFormatter.
		/// </summary>
		protected override NumberFormat ToNumberFormat()
		{
			return NumberFormat.General;
		}

		bool IFormatter.ContainsCurrencyFormat(int sectionIndex)
		{
			return false;
		}

		/// <summary>
		/// The cell type serves as its own formatter and ignores the culture argument.
		/// </summary>
		protected override IFormatter GetFormatter(CultureInfo culture)
		{
			return this;
		}

		bool IFormatter.IsFormattedAsText(double value)
		{
			return false;
		}

		bool IFormatter.IsFormattedAsText(object value)
		{
			return false;
		}

		public bool FocusDropDownControlOnOpen
		{
			get
			{
				return (bool)GetValue("FocusDropDownControlOnOpen", true);
			}
			set
			{
				SetValue("FocusDropDownControlOnOpen", value);
			}
		}

		/// <summary>
		/// Also changes key handling while the list is open; see ProcessReversedKey.
		/// </summary>
		public bool AutoSelect
		{
			get
			{
				return (bool)GetValue("AutoSelect", false);
			}
			set
			{
				SetValue("AutoSelect", value);
			}
		}

		public bool IsSelectable
		{
			get
			{
				return (bool)GetValue("IsSelectable", true);
			}
			set
			{
				SetValue("IsSelectable", value);
			}
		}

		public bool IsAutoSelectCaseSensitive
		{
			get
			{
				return (bool)GetValue("IsAutoSelectCaseSensitive", false);
			}
			set
			{
				SetValue("IsAutoSelectCaseSensitive", value);
			}
		}

		/// <summary>
		/// Maps a cell value to the text the combo shows, and always reports a null foreground. In
		/// Text mode the value's ToString is used with CR and LF removed, and null gives an empty
		/// string. In the other modes the value becomes an item: taken as is for SelectedItem, or
		/// looked up by index or by value in the hidden editor, and that item's display text is
		/// returned. A missing item gives an empty string; e.g. index 1 with items A, B, C gives
		/// B's text.
		/// </summary>
		protected internal override string ValueToText(object value, out Brush foreground)
		{
			foreground = null;

			ComboBoxValueType valueType = ResolveValueType(ValueType);

			if (valueType == ComboBoxValueType.Text)
			{
				var s = value == null ? "" : value.ToString();
				if ( ! string.IsNullOrEmpty(s))
				{
					s = s.Replace("\r", string.Empty);
					s = s.Replace("\n", string.Empty);
				}
				return s;
			}

			object item = null;

			if (valueType == ComboBoxValueType.SelectedItem)
			{
				item = value;
			}
			else
			{
				int index = -1;

				if (valueType == ComboBoxValueType.SelectedIndex)
				{
					index = ToIndex(value);
				}
				else if (valueType == ComboBoxValueType.SelectedValue)
				{
					// The hidden editor holds the same items, source and SelectedValuePath as
					// painted cells through the display properties.
					index = GetTextEditor().IndexOfValue(value);
				}

				ComboBoxEditor editor = GetTextEditor();
				// Indexes past the end, and negative ones such as -1 from a failed lookup, leave
				// the item null.
				if (index >= editor.Items.Count)
				{
					item = null;
				}
				else if (index >= 0)
				{
					item = GetTextEditor().Items[index];
				}
			}

			if (item != null)
			{
				return GetTextEditor().GetItemText(item);
			}
			else
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// A newly created element is filled with the display properties and items straight away;
		/// an existing one is refreshed only through RaiseValueChanged.
		/// </summary>
		private ComboBoxEditor GetTextEditor()
		{
			if (textEditorFactory == null)
			{
				textEditorFactory = ElementFactory2.Create<ComboBoxEditor>();
			}

			if (textEditorHandle == null || !textEditorHandle.IsInitialized)
			{
				textEditorHandle = textEditorFactory.Initialize();
				UpdateTextEditor();
			}

			return textEditorHandle.Object;
		}

		/// <summary>
		/// Does nothing before the hidden editor exists, so an update costs nothing until text
		/// conversion first needs the editor.
		/// </summary>
		private void UpdateTextEditor()
		{
			if (textEditorHandle != null && textEditorHandle.IsInitialized)
			{
				ComboBoxEditor editor = textEditorHandle.Object;
				ApplyDependencyProperties(displayProperties, editor);
				FillItems(editor);
			}
		}

		/// <summary>
		/// The hidden editor is refreshed before the base raises the change, so listeners that
		/// convert values already see the new items and paths.
		/// </summary>
		internal override void RaiseValueChanged(System.EventArgs e)
		{
			UpdateTextEditor();
			base.RaiseValueChanged(e);
		}

		/// <summary>
		/// Parses text through the hidden editor: CR and LF are removed, the text is placed in the
		/// editor, the selection is synced to it, and the value is read with GetEditorValue. The
		/// text is reported valid in every case, even when it matches no item. The editor's text is
		/// cleared afterwards even if reading throws, so the shared editor carries no text into the
		/// next call.
		/// </summary>
		protected internal override object TextToValue(string text, out bool textIsValid)
		{
			if (!string.IsNullOrEmpty(text))
			{
				text = text.Replace("\r", string.Empty);
				text = text.Replace("\n", string.Empty);
			}

			ComboBoxEditor editor = GetTextEditor();
			editor.Text = text;
			editor.SyncSelectionWithText();
			textIsValid = true;

			try
			{
				return GetEditorValue(editor);
			}
			finally
			{
				editor.Text = "";
			}
		}

		/// <summary>
		/// Returns the first item whose display text equals s exactly, or -1; null or empty text
		/// never matches, not even an item whose text is empty.
		/// </summary>
		private int FindItemIndexByText(GcComboBox combobox, string s)
		{
			if (!string.IsNullOrEmpty(s))
			{
				ObservableCollection<object> items = combobox.Items;

				for (int i = 0, count = items.Count; i < count; i++)
				{
					if (object.Equals(s, combobox.GetItemText(items[i])))
					{
						return i;
					}
				}
			}

			return -1;
		}

		/// <summary>
		/// Text mode returns the editor's text as is. Otherwise the selected display index is
		/// turned back into an item index; on an editable combo the selection counts only while its
		/// text still equals the typed text, else the first item with that text is used. E.g.
		/// typing "B" over a selected "A" yields the item whose text is "B".
		/// </summary>
		internal object GetEditorValue(GcComboBox comboBox )
		{
			ComboBoxValueType valueType = ResolveValueType(ValueType);

			if ( valueType == ComboBoxValueType.Text )
			{
				return comboBox.Text;
			}

			int index = comboBox.SelectedIndex;
			if ( index >= 0 )
			{
				index = comboBox.GetItemIndex(index);
			}

			if (IsEditable)
			{
				if (index >= 0)
				{
					string selectedItemString = comboBox.GetItemText(comboBox.Items[index]);
					if (selectedItemString != comboBox.Text)
					{
						index = -1;
					}
				}
				if (index < 0)
				{
					index = FindItemIndexByText(comboBox, comboBox.Text);
				}
			}

			// The index then gives the item's value through SelectedValuePath, the index itself
			// (possibly -1), or the item; Default, which ResolveValueType never returns, gets the
			// item.
			switch (valueType)
			{
				case ComboBoxValueType.SelectedValue:
					if ( index < 0 )
					{
						return null;
					}
					return GcComboBox.GetItemValue(comboBox.Items[index], SelectedValuePath);
				case ComboBoxValueType.SelectedIndex:
					return index;
				case ComboBoxValueType.SelectedItem:
				default:
					if ( index < 0 )
					{
						return null;
					}
					return comboBox.Items[index];
			}
		}


		public LineStyle HorizontalGridLineStyle
		{
			get
			{
				return (LineStyle)GetValue("HorizontalGridLineStyle", LineStyle.None);
			}
			set
			{
				PropertyValidator.CheckEnumValue(typeof(LineStyle), value, "HorizontalGridLineStyle");
				SetValue("HorizontalGridLineStyle", value);
			}
		}

		public LineStyle VerticalGridLineStyle
		{
			get
			{
				return (LineStyle)GetValue("VerticalGridLineStyle", LineStyle.None);
			}
			set
			{
				PropertyValidator.CheckEnumValue(typeof(LineStyle), value, "VerticalGridLineStyle");
				SetValue("VerticalGridLineStyle", value);
			}
		}

		public Brush VerticalGridLineBrush
		{
			get
			{
				return (Brush)GetValue("VerticalGridLineBrush", null);
			}
			set
			{
				SetValue("VerticalGridLineBrush", value);
			}
		}

		/// <summary>
		/// Styles a painted combo: the display properties are copied, and the button visibility is
		/// mapped so that ShowInEditor hides the button outside editing.
		/// </summary>
		internal override void ApplyDisplayStyle(FrameworkElement element)
		{
			var comboBox = element as GcComboBox;
			if (comboBox != null)
			{
				ApplyDependencyProperties(displayProperties, comboBox);
			}
			switch (DropDownButtonVisibility)
			{
				case CellButtonVisibility.AlwaysShow:
					comboBox.DropDownButtonVisibility = ButtonVisibility.ShowAlways;
					break;
				case CellButtonVisibility.NotShow:
					comboBox.DropDownButtonVisibility = ButtonVisibility.NotShown;
					break;
				case CellButtonVisibility.ShowInEditor:
					comboBox.DropDownButtonVisibility = ButtonVisibility.NotShown;
					break;
				default:
					break;
			}
			base.ApplyDisplayStyle(element);
			// Set after the base styling, so a painted element is left unable to open its list.
			comboBox.AllowDropDownOpen = false;
		}

		public double DropDownWidth
		{
			get
			{
				return (double)GetValue("DropDownWidth", double.NaN);
			}
			set
			{
				SetValue("DropDownWidth", value);
			}
		}

		/// <summary>
		/// ItemTemplate and ContentPath exclude each other: each setter throws while the other is
		/// set, so one must be cleared before switching to the other.
		/// </summary>
		public DataTemplate ItemTemplate
		{
			get
			{
				return (DataTemplate)GetValue("ItemTemplate", null);
			}
			set
			{
				if (!string.IsNullOrEmpty(ContentPath))
				{
					throw new InvalidOperationException("Cannot set both ContentPath and ItemTemplate.");
				}
				SetValue("ItemTemplate", value);
			}
		}

		public string ContentPath
		{
			get
			{
				return (string)GetValue("ContentPath", null);
			}
			set
			{
				// Only a non-null template blocks the path; for the reverse check an empty path
				// counts as unset.
				if (ItemTemplate != null)
				{
					throw new InvalidOperationException("Cannot set both ContentPath and ItemTemplate.");
				}
				SetValue("ContentPath", value);
			}
		}

		public Style DropDownControlStyle
		{
			get
			{
				return (Style)GetValue("DropDownControlStyle", null);
			}
			set
			{
				SetValue("DropDownControlStyle", value);
			}
		}

		public Style DropDownWindowStyle
		{
			get
			{
				return (Style)GetValue("DropDownWindowStyle", null);
			}
			set
			{
				SetValue("DropDownWindowStyle", value);
			}
		}

		public Style DropDownButtonStyle
		{
			get
			{
				return (Style)GetValue("DropDownButtonStyle", null);
			}
			set
			{
				SetValue("DropDownButtonStyle", value);
			}
		}

		/// <summary>
		/// Each paint builds a new display combo inside a CellBorder and shows the value's display
		/// text; a null value leaves the element's text untouched. The element is made editable and
		/// gets the cell style for its edit box, the same setup MeasurePreferredSize measures.
		/// </summary>
		public override UIElement PaintContent(PaintingContext paintingContext, int row, int column, CellData cellData)
		{

			CellBorder cellElement = new CellBorder(paintingContext.HoverCellBackground);

			ComboBoxButtonEditor comboBox = CreateDisplayElement() as ComboBoxButtonEditor;

			if ( cellData.Value != null )
			{
				comboBox.Text = ValueToText(cellData.Value, out _);
			}

			Style style = EditBaseCellType.CreateCellStyle(false, DisplayElementStyle, cellData, paintingContext, TextAlignment.Left);
			comboBox.Style = style;
			comboBox.IsEditable = true;
			comboBox.EditBoxStyle = style;

			cellElement.Child = comboBox;
			comboBox.DropDownButtonVisibility
				= EditBaseCellType.ToButtonVisibility(DropDownButtonVisibility, false);

			return cellElement;
		}

		bool IFormatter.IsExportCustomizable()
		{
			return false;
		}

		/// <summary>
		/// The typed Format overloads other than string and object go straight to ValueToText, so
		/// dates, times, numbers and booleans follow the same value-type rules as any other value.
		/// </summary>
		FormatResult IFormatter.Format(DateTime value, FormatOptions options)
		{
			return FormatResult.Create(ValueToText(value, out _));
		}

		bool IFormatter.IsGeneral()
		{
			return false;
		}

		bool IFormatter.IsFormattedWithDBNum()
		{
			return false;
		}

		bool IFormatter.IsDateGeneral()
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

		bool IFormatter.ContainsPercentage(int sectionIndex)
		{
			return false;
		}

		bool IFormatter.ContainsNumberFormat(int sectionIndex)
		{
			return false;
		}

		bool IFormatter.ContainsScientificFormat(int sectionIndex)
		{
			return false;
		}

		int IFormatter.GetDecimalPartLength(int sectionIndex)
		{
			return 0;
		}

		/// <summary>
		/// Parsing through the formatter is declined; text becomes a value through Parse and
		/// TextToValue instead.
		/// </summary>
		object IFormatter.ParseText(string text)
		{
			return null;
		}

		bool IFormatter.ContainsGroupSeparator(int sectionIndex)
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

		bool IFormatter.IsFormattedColorForNegativeValues()
		{
			return false;
		}

		bool IFormatter.IsFormattedAsNumeric(double value)
		{
			return false;
		}

		bool IFormatter.IsFormattedWithParenthesesForPositiveValues()
		{
			return false;
		}

		FormatResult IFormatter.Format(TimeSpan value, FormatOptions options)
		{
			return FormatResult.Create(ValueToText(value, out _));
		}

		FormatResult IFormatter.Format(double value, FormatOptions options)
		{
			return FormatResult.Create(ValueToText(value, out _));
		}

		/// <summary>
		/// When the caller may use the original value for editing and the cell is in Text mode, the
		/// string is returned unchanged, CR and LF included; otherwise it goes through ValueToText.
		/// </summary>
		FormatResult IFormatter.Format(string value, FormatOptions options)
		{
			if ((options & FormatOptions.MayUseOriginValueForEditing) != 0
			 && this.ResolveValueType(this.ValueType) == ComboBoxValueType.Text)
			{
				return FormatResult.Create(value);
			}
			else
			{
				return FormatResult.Create(this.ValueToText(value, out _));
			}
		}

		FormatResult IFormatter.Format(bool value, FormatOptions options)
		{
			return FormatResult.Create(ValueToText(value, out _));
		}

		/// <summary>
		/// Same shortcut as for strings in Text mode, plus a rule for other values: one that the
		/// hidden editor cannot find by value formats as empty text, e.g. 5 when no item has value
		/// 5, while a found value falls through to ValueToText.
		/// </summary>
		FormatResult IFormatter.Format(object value, FormatOptions options)
		{
			if ((options & FormatOptions.MayUseOriginValueForEditing) != 0
			 && ResolveValueType(ValueType) == ComboBoxValueType.Text)
			{
				var stringValue = value as string;
				if ( stringValue != null )
				{
					return FormatResult.Create(stringValue);
				}
				if ( GetTextEditor().IndexOfValue(value) == -1 )
				{
					return FormatResult.Create(string.Empty);
				}
			}

			return FormatResult.Create(ValueToText(value, out _));
		}

		/// <summary>
		/// Declines parsing, so the formatter never converts text.
		/// </summary>
		bool IFormatter.Parse(string s, NumberFormatConvertMode mode)
		{
			return false;
		}

		protected override Guid UniqueKey => BuiltinCellTypeBase.ComboBoxCellTypeId;

		/// <summary>
		/// Returns true; Export itself always writes the cbct element with a Columns child, even
		/// when no setting is stored.
		/// </summary>
		protected override bool IsRequiredExport()
		{
			return true;
		}

		/// <summary>
		/// Reads the element written by Export. Attributes come first, each assigned through its
		/// property setter, so the same validation and side effects apply as for code; unknown
		/// attributes are ignored. Child elements are then read until the closing tag: columns, the
		/// item source or local list, and the input scope.
		/// </summary>
		protected override void Import(XmlReader reader, ImportContext context)
		{
			// Read before moving to the attributes, because IsEmptyElement describes the element
			// node and answers false once the reader sits on an attribute.
			bool isEmptyElement = reader.IsEmptyElement;

			if (reader.MoveToFirstAttribute())
			{
				do
				{
					switch (reader.Name)
					{
						case "AllowDropDownOpen":
							AllowDropDownOpen = OpenXmlHelper.ReadAttributeAsBoolean(reader);
							break;
						case "AlternationCount":
							AlternationCount = int.Parse(reader.Value);
							break;
						case "AutoGenerateColumns":
							AutoGenerateColumns = OpenXmlHelper.ReadAttributeAsBoolean(reader);
							break;
						case "AutoOpenDropDown":
							AutoOpenDropDown = OpenXmlHelper.ReadAttributeAsBoolean(reader);
							break;
						case "AutoSelect":
							AutoSelect = OpenXmlHelper.ReadAttributeAsBoolean(reader);
							break;
						case "CanUserResizeColumns":
							CanUserResizeColumns = OpenXmlHelper.ReadAttributeAsBoolean(reader);
							break;
						case "CanUserSortColumns":
							CanUserSortColumns = OpenXmlHelper.ReadAttributeAsBoolean(reader);
							break;
						case "ContentPath":
							ContentPath = reader.Value;
							break;
						case "DropDownButtonVisibility":
							DropDownButtonVisibility = (CellButtonVisibility)int.Parse(reader.Value);
							break;
						case "DropDownWidth":
							DropDownWidth = double.Parse(reader.Value, CultureInfo.InvariantCulture);
							break;
						case "FocusDropDownControlOnOpen":
							FocusDropDownControlOnOpen = OpenXmlHelper.ReadAttributeAsBoolean(reader);
							break;
						case "ImeConversionMode":
							ImeConversionMode = (ImeConversionModeValues)int.Parse(reader.Value);
							break;
						case "ImeSentenceMode":
							ImeSentenceMode = (ImeSentenceModeValues)int.Parse(reader.Value);
							break;
						case "ImeState":
							ImeState = (InputMethodState)int.Parse(reader.Value);
							break;
						case "IsAutoSelectCaseSensitive":
							IsAutoSelectCaseSensitive = OpenXmlHelper.ReadAttributeAsBoolean(reader);
							break;
						case "IsEditable":
							IsEditable = OpenXmlHelper.ReadAttributeAsBoolean(reader);
							break;
						case "IsInputMethodEnabled":
							IsInputMethodEnabled = OpenXmlHelper.ReadAttributeAsBoolean(reader);
							break;
						case "IsReadOnly":
							IsReadOnly = OpenXmlHelper.ReadAttributeAsBoolean(reader);
							break;
						case "IsSelectable":
							IsSelectable = OpenXmlHelper.ReadAttributeAsBoolean(reader);
							break;
						case "MaxDropDownHeight":
							MaxDropDownHeight = double.Parse(reader.Value, CultureInfo.InvariantCulture);
							break;
						case "MaxDropDownItems":
							MaxDropDownItems = int.Parse(reader.Value);
							break;
						case "SelectedValuePath":
							SelectedValuePath = reader.Value;
							break;
						case "StaysOpenOnEdit":
							StaysOpenOnEdit = OpenXmlHelper.ReadAttributeAsBoolean(reader);
							break;
						case "UseMultipleColumn":
							UseMultipleColumn = OpenXmlHelper.ReadAttributeAsBoolean(reader);
							break;
						case "ValueType":
							ValueType = (ComboBoxValueType)int.Parse(reader.Value);
							break;
					}
				} while (reader.MoveToNextAttribute());
			}

			// Returns on the first end tag met at this level; each recognized child is consumed by
			// its own reader before the loop moves on.
			if (!isEmptyElement)
			{
				while (reader.Read())
				{
					switch (reader.NodeType)
					{
						case XmlNodeType.EndElement:
							return;
						case XmlNodeType.Element:
                            switch (reader.Name)
                            {
                                // Reads column elements up to the Columns end tag; known column
                                // types read their own content and are appended to Columns after
                                // any columns already there, while unknown elements are skipped
                                // whole.
                                case "Columns":
                                    if (reader.IsEmptyElement)
                                    {
                                        break;
                                    }
                                    ListColumn listColumn;
                                    bool columnsEnded = false;
                                    while (!columnsEnded && reader.Read())
                                    {
                                        switch (reader.NodeType)
                                        {
                                            case XmlNodeType.EndElement:
                                                columnsEnded = true;
                                                break;
                                            case XmlNodeType.Element:
                                                switch (reader.Name)
                                                {
                                                    case "ListCheckBoxColumn":
                                                        listColumn = new ListCheckBoxColumn();
                                                        break;
                                                    case "ListImageColumn":
                                                        listColumn = new ListImageColumn();
                                                        break;
                                                    case "ListSubItemColumn":
                                                        listColumn = new ListSubItemColumn();
                                                        break;
                                                    case "ListTemplateColumn":
                                                        listColumn = new ListTemplateColumn();
                                                        break;
                                                    case "ListTextColumn":
                                                        listColumn = new ListTextColumn();
                                                        break;
                                                    default:
                                                        listColumn = null;
                                                        break;
                                                }
                                                if (listColumn != null)
                                                {
                                                    listColumn.ReadContent(reader);
                                                    Columns.Add(listColumn);
                                                }
                                                else
                                                {
                                                    OpenXmlHelper.IgnoreReadingElement(reader);
                                                }
                                                break;
                                        }
                                    }
                                    break;
                                case "ItemsSource":
                                    // Set through the property, which throws if a local list
                                    // already holds items; a result that is not an
                                    // IEnumerable<object> becomes null.
                                    ItemsSource = CellContentSerializer.ReadObject(reader) as IEnumerable<object>;
                                    break;
                                case "Items":
                                    // Stored through SetValue, so the change handler is hooked and
                                    // generated columns are rebuilt; a null or wrongly typed
                                    // result keeps the current list.
                                    var items 
                                        = CellContentSerializer.ReadObject(reader) as ObservableCollection<object>;
                                    if ( items != null )
                                    {
                                        SetValue("Items", items);
                                    }
                                    break;
                                case "InputScope":
                                    InputScope = CellContentSerializer.ReadInputScope(reader);
                                    break;
                            }
                            break;
					}
				}
			}
		}

		/// <summary>
		/// Writes a cbct element whose attributes hold only settings stored on this cell type, as
		/// reported by HasValue, so unset settings keep their defaults on import. Booleans become 1
		/// or 0, enums their integer value, and numbers use the invariant culture. The Columns
		/// element is always written, skipping generated columns, which are rebuilt from the data
		/// when read back.
		/// </summary>
		protected override void Export(XmlWriter writer, ExportContext context)
		{
			writer.WriteStartElement("cbct");
			if (HasValue("AllowDropDownOpen"))
			{
				writer.WriteAttributeString("AllowDropDownOpen", AllowDropDownOpen ? "1" : "0");
			}
			if (HasValue("AlternationCount"))
			{
				writer.WriteAttributeString("AlternationCount", AlternationCount.ToString(CultureInfo.InvariantCulture));
			}
			if (HasValue("AutoGenerateColumns"))
			{
				writer.WriteAttributeString("AutoGenerateColumns", AutoGenerateColumns ? "1" : "0");
			}
			if (HasValue("AutoOpenDropDown"))
			{
				writer.WriteAttributeString("AutoOpenDropDown", AutoOpenDropDown ? "1" : "0");
			}
			if (HasValue("AutoSelect"))
			{
				writer.WriteAttributeString("AutoSelect", AutoSelect ? "1" : "0");
			}
			if (HasValue("CanUserResizeColumns"))
			{
				writer.WriteAttributeString("CanUserResizeColumns", CanUserResizeColumns ? "1" : "0");
			}
			if (HasValue("CanUserSortColumns"))
			{
				writer.WriteAttributeString("CanUserSortColumns", CanUserSortColumns ? "1" : "0");
			}
			if (HasValue("ContentPath"))
			{
				writer.WriteAttributeString("ContentPath", ContentPath);
			}
			if (HasValue("DropDownButtonVisibility"))
			{
				writer.WriteAttributeString("DropDownButtonVisibility", ((int)DropDownButtonVisibility).ToString(CultureInfo.InvariantCulture));
			}
			if (HasValue("DropDownWidth"))
			{
				writer.WriteAttributeString("DropDownWidth", DropDownWidth.ToString(CultureInfo.InvariantCulture));
			}
			if (HasValue("FocusDropDownControlOnOpen"))
			{
				writer.WriteAttributeString("FocusDropDownControlOnOpen", FocusDropDownControlOnOpen ? "1" : "0");
			}
			if (HasValue("ImeConversionMode"))
			{
				writer.WriteAttributeString("ImeConversionMode", ((int)ImeConversionMode).ToString(CultureInfo.InvariantCulture));
			}
			if (HasValue("ImeSentenceMode"))
			{
				writer.WriteAttributeString("ImeSentenceMode", ((int)ImeSentenceMode).ToString(CultureInfo.InvariantCulture));
			}
			if (HasValue("ImeState"))
			{
				writer.WriteAttributeString("ImeState", ((int)ImeState).ToString(CultureInfo.InvariantCulture));
			}
			if (HasValue("IsAutoSelectCaseSensitive"))
			{
				writer.WriteAttributeString("IsAutoSelectCaseSensitive", IsAutoSelectCaseSensitive ? "1" : "0");
			}
			if (HasValue("IsEditable"))
			{
				writer.WriteAttributeString("IsEditable", IsEditable ? "1" : "0");
			}
			if (HasValue("IsInputMethodEnabled"))
			{
				writer.WriteAttributeString("IsInputMethodEnabled", IsInputMethodEnabled ? "1" : "0");
			}
			if (HasValue("IsReadOnly"))
			{
				writer.WriteAttributeString("IsReadOnly", IsReadOnly ? "1" : "0");
			}
			if (HasValue("IsSelectable"))
			{
				writer.WriteAttributeString("IsSelectable", IsSelectable ? "1" : "0");
			}
			if (HasValue("MaxDropDownHeight"))
			{
				writer.WriteAttributeString("MaxDropDownHeight", MaxDropDownHeight.ToString(CultureInfo.InvariantCulture));
			}
			if (HasValue("MaxDropDownItems"))
			{
				writer.WriteAttributeString("MaxDropDownItems", MaxDropDownItems.ToString(CultureInfo.InvariantCulture));
			}
			if (HasValue("SelectedValuePath"))
			{
				writer.WriteAttributeString("SelectedValuePath", SelectedValuePath);
			}
			if (HasValue("StaysOpenOnEdit"))
			{
				writer.WriteAttributeString("StaysOpenOnEdit", StaysOpenOnEdit ? "1" : "0");
			}
			if (HasValue("UseMultipleColumn"))
			{
				writer.WriteAttributeString("UseMultipleColumn", UseMultipleColumn ? "1" : "0");
			}
			if (HasValue("ValueType"))
			{
				writer.WriteAttributeString("ValueType", ((int)ValueType).ToString(CultureInfo.InvariantCulture));
			}

			writer.WriteStartElement("Columns");

			foreach (ListColumn column in Columns)
			{
				if (!column.IsAutoGenerated)
				{
					column.WriteContent(writer);
				}
			}

			writer.WriteEndElement();

			// Only one of ItemsSource and Items is written; reading Items here creates an empty
			// local list when none existed, so without a source a local list is written, possibly
			// empty.
			if (ItemsSource != null)
			{
				CellContentSerializer.WriteObject(writer, ItemsSource, "ItemsSource");
			}
			else if ( Items != null )
			{
				CellContentSerializer.WriteObject(writer, Items, "Items");
			}

			if (HasValue("InputScope"))
			{
				CellContentSerializer.WriteInputScope(writer, InputScope, "InputScope");
			}

			writer.WriteEndElement();
		}

		/// <summary>
		/// With AutoSelect on and the list open, Escape, and Return on an editable combo, return
		/// null instead of the base result; every other key and state goes to the base handling.
		/// </summary>
		protected override ICellTypeCommand ProcessReversedKey(KeyEventArgs e, IInputElement inputElement)
		{
			if (AutoSelect)
			{
				IAllowDropDownElement dropDownElement = inputElement as IAllowDropDownElement;
				if (dropDownElement != null)
				{
					if (dropDownElement.IsDropDownOpened)
					{
						if (e.Key == Key.Escape || ((e.Key == Key.Return) && IsEditable))
						{
							return null;
						}
					}
				}
			}

			return base.ProcessReversedKey(e, inputElement);
		}

		/// <summary>
		/// Parses through TextToValue and discards its validity flag, which that method always sets
		/// to true.
		/// </summary>
		public override object Parse(string s)
		{
			bool isValid;
			return TextToValue(s, out isValid);
		}
	}
}
