/*
 * Implements the WPF content of the pivot table value field settings dialog, which edits one data
 * field's name, summary function, "show values as" calculation, base field, base item and number
 * format. The host dialog first calls AttachToDialogWindow, then the Loaded handler fills the
 * controls and only afterwards wires the selection handlers, and OnShown picks the starting tab.
 * The base item list always starts with two fixed entries, "previous" and "next", followed by the
 * captions of the base field's items. LoadBaseItemList and Execute convert between list positions
 * and item indexes in opposite directions. Execute validates the input and then applies every
 * setting as one workbook command.
 */
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Commands;
using GrapeCity.Spreadsheet.Commands.PivotTables;
using GrapeCity.Spreadsheet.PivotTables;
using static GrapeCity.Wpf.SpreadSheet.UI.ResourceManagers;
using System;
using System.Collections.Generic;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VerticalAlignment = System.Windows.VerticalAlignment;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs.PivotTable
{
	internal partial class PivotValueFieldSettings : UserControl, IDialogControl
	{
		#region Fields

		/// <summary>
		/// Sentinel base item indexes for the "previous" and "next" entries. LoadBaseItemList maps
		/// them to list positions 0 and 1, and Execute maps those positions back to these values.
		/// </summary>
		private const int BaseItemPrevious = 1048828;
		private const int BaseItemNext = 1048829;

		/// <summary>
		/// Spreadsheet host, used for the active sheet, the active cell value and the workbook that
		/// runs the settings command.
		/// </summary>
		private BelnoRex _spread;
		private IPivotTable _pivotTable;
		/// <summary>
		/// Position of the edited field within DataFields. Each method fetches the field again
		/// through this position.
		/// </summary>
		private int _position;
		/// <summary>
		/// Index of the source field within PivotFields, used to build the default custom name when
		/// the summary function changes.
		/// </summary>
		private int _fieldIndex;
		private string _rsPreviousText;
		private string _rsNextText;
		/// <summary>
		/// Number format code picked through the number format button. It stays null until one is
		/// picked, and Execute then derives a format instead.
		/// </summary>
		private string _newNumberFormat;
		/// <summary>
		/// Set in AttachToDialogWindow, which must run before the Loaded handler, OnShown or
		/// ValidateValue use it.
		/// </summary>
		private DesignerDialog _designerDialog;
		/// <summary>
		/// True opens the summary tab, false opens the "show values as" tab.
		/// </summary>
		private bool _activeFirstTab;

		#endregion

		#region Contructors

		public PivotValueFieldSettings(BelnoRex spread, IPivotField field, bool activeFirstTab = true)
		{
			this.InitializeComponent();

			this._spread = spread;
			this._pivotTable = field.PivotTable;
			this._position = field.Position;
			this._fieldIndex = field.Index;
			this._activeFirstTab = activeFirstTab;
		}

		#endregion

		#region Events

		/// <summary>
		/// Builds the number format button and adds it to the host dialog, then loads text and
		/// data. Handlers are attached only after LoadData, so the initial selections do not
		/// trigger SummaryValue_SelectionChanged, which would overwrite the custom name. The
		/// dialog's current size then becomes its minimum size.
		/// </summary>
		private void PivotValueFieldSettings_Loaded(object sender, RoutedEventArgs e)
		{
			ResourceManager resources = new ResourceManager("GrapeCity.Wpf.SpreadSheet.Res.Dialogs.PivotTable.PivotValueFieldSettings", typeof(PivotValueFieldSettings).Assembly);
			Button numberFormatButton = new Button();
			numberFormatButton.Name = "btnNumberFormat";
			numberFormatButton.MinWidth = 80;
			numberFormatButton.VerticalAlignment = VerticalAlignment.Center;
			numberFormatButton.Margin = new Thickness(0, 0, 5, 0);
			numberFormatButton.Padding = new Thickness(6, 0, 6, 0);
			numberFormatButton.Content = resources.GetString("btnNumberFormat.Text");
			numberFormatButton.Click += NumberFormat_Click;
			this._designerDialog.AddOptionalButton(numberFormatButton);
			this.LoadResources(resources);
			this.LoadData();
			this.AddEvents();
			this._designerDialog.MinWidth = this._designerDialog.ActualWidth;
			this._designerDialog.MinHeight = this._designerDialog.ActualHeight;
		}

		private void LoadResources(ResourceManager resources)
		{
			this._designerDialog.Title = resources.GetString("this.Text");
			this.lblSourceName.Content = resources.GetString("lblSourceName.Text");
			this.lblCustomName.Content = resources.GetString("lblCustomName.Text");
			this.tabPageSummary.Header = resources.GetString("tabPageSummary.Text");
			this.lblSummaryValueFieldBy.Content = resources.GetString("lblSummaryValueFieldBy.Text");
			this.lblSummaryValueFieldByDesc1.Content = resources.GetString("lblSummaryValueFieldByDesc1.Text");
			this.lblSummaryValueFieldByDesc2.Content = resources.GetString("lblSummaryValueFieldByDesc2.Text");
			// The resource string is split on '#' into one label per function, in the order
			// GetFunctionDataSource consumes them.
			this.lstSummaryValue.ItemsSource = GetFunctionDataSource(resources.GetString("SummaryValueField.Items.Text").Split('#'));
			// Each list item is a Tuple: Item1 is the enum value bound to SelectedValue, and Item2
			// is the displayed text.
			this.lstSummaryValue.SelectedValuePath = "Item1";
			this.lstSummaryValue.DisplayMemberPath = "Item2";
			this.tabPageShowValuesAs.Header = resources.GetString("tabPageShowValue.Text");
			this.lblShowValuesAs.Content = resources.GetString("lblShowValuesAs.Text");
			this.cboShowValuesAs.ItemsSource = GetCalculationDataSource(resources.GetString("ShowValuesAs.Items.Text").Split('#'));
			this.cboShowValuesAs.SelectedValuePath = "Item1";
			this.cboShowValuesAs.DisplayMemberPath = "Item2";
			this.lblBaseField.Content = resources.GetString("lblBaseField.Text");
			this.lblBaseItem.Content = resources.GetString("lblBaseItem.Text");
			_rsPreviousText = resources.GetString("lblBaseItem.Previous.Text");
			_rsNextText = resources.GetString("lblBaseItem.Next.Text");
		}

		/// <summary>
		/// Pairs fifteen calculations with labels by fixed position, so the split resource text
		/// must have at least fifteen segments in this order.
		/// </summary>
		private static List<Tuple<PivotFieldCalculation, string>> GetCalculationDataSource(string[] texts)
		{
			List<Tuple<PivotFieldCalculation, string>> result = new List<Tuple<PivotFieldCalculation, string>>();
			result.Add(new Tuple<PivotFieldCalculation, string>(PivotFieldCalculation.NoAdditionalCalculation, texts[0]));
			result.Add(new Tuple<PivotFieldCalculation, string>(PivotFieldCalculation.PercentOfTotal, texts[1]));
			result.Add(new Tuple<PivotFieldCalculation, string>(PivotFieldCalculation.PercentOfColumn, texts[2]));
			result.Add(new Tuple<PivotFieldCalculation, string>(PivotFieldCalculation.PercentOfRow, texts[3]));
			result.Add(new Tuple<PivotFieldCalculation, string>(PivotFieldCalculation.PercentOf, texts[4]));
			result.Add(new Tuple<PivotFieldCalculation, string>(PivotFieldCalculation.PercentOfParentRow, texts[5]));
			result.Add(new Tuple<PivotFieldCalculation, string>(PivotFieldCalculation.PercentOfParentColumn, texts[6]));
			result.Add(new Tuple<PivotFieldCalculation, string>(PivotFieldCalculation.PercentOfParent, texts[7]));
			result.Add(new Tuple<PivotFieldCalculation, string>(PivotFieldCalculation.DifferenceFrom, texts[8]));
			result.Add(new Tuple<PivotFieldCalculation, string>(PivotFieldCalculation.PercentDifferenceFrom, texts[9]));
			result.Add(new Tuple<PivotFieldCalculation, string>(PivotFieldCalculation.RunningTotal, texts[10]));
			result.Add(new Tuple<PivotFieldCalculation, string>(PivotFieldCalculation.PercentRunningTotal, texts[11]));
			result.Add(new Tuple<PivotFieldCalculation, string>(PivotFieldCalculation.RankAscending, texts[12]));
			result.Add(new Tuple<PivotFieldCalculation, string>(PivotFieldCalculation.RankDescending, texts[13]));
			result.Add(new Tuple<PivotFieldCalculation, string>(PivotFieldCalculation.Index, texts[14]));
			return result;
		}

		/// <summary>
		/// Walks the ConsolidationFunction values in enum order and skips StdDevP and Unknown. Each
		/// remaining value takes the next label, so the labels must follow the same order.
		/// </summary>
		private static List<Tuple<ConsolidationFunction, string>> GetFunctionDataSource(string[] texts)
		{
			List<Tuple<ConsolidationFunction, string>> result = new List<Tuple<ConsolidationFunction, string>>();
			int index = 0;
			foreach (ConsolidationFunction function in Enum.GetValues<ConsolidationFunction>())
			{
				if (function == ConsolidationFunction.StdDevP || function == ConsolidationFunction.Unknown)
					continue;

				result.Add(new Tuple<ConsolidationFunction, string>(function, texts[index++]));
			}
			return result;
		}

		private void LoadData()
		{
			IPivotField dataField = this._pivotTable.DataFields[this._position];
			this.lblSourceNameValue.Content = dataField.SourceName;
			this.txtCustomName.Text = dataField.Name;
			ConsolidationFunction function = dataField.Function;
			// StdDevP has no list entry, so it is shown as StdDev.
			this.lstSummaryValue.SelectedValue = function == ConsolidationFunction.StdDevP ? ConsolidationFunction.StdDev : function;
			this.cboShowValuesAs.SelectedValue = dataField.Calculation;

			IPivotFields fields = this._pivotTable.PivotFields;
			// The base field list holds every pivot field in PivotFields order, so a list position
			// equals a field index.
			for (int i = 0, c = fields.Count; i < c; i++)
			{
				this.lstBaseField.Items.Add(fields[i].Name);
			}

			var BaseField = dataField.BaseField;
			// With no base field, the first field is preselected and the list is disabled.
			// UpdateBaseFieldState below then sets the final selection and enabled state.
			if (BaseField == null)
			{
				this.lstBaseField.SelectedIndex = 0;
				this.lstBaseField.IsEnabled = false;
			}
			else
            {

				this.lstBaseField.SelectedIndex = dataField.BaseField.Index;
			}
		   
			this.UpdateBaseFieldState();
		}
		 
		private void AddEvents()
		{
			this.lstSummaryValue.SelectionChanged += this.SummaryValue_SelectionChanged;
			this.cboShowValuesAs.SelectionChanged += this.ShowValuesAs_SelectionChanged;
			this.lstBaseField.SelectionChanged += this.BaseField_SelectionChanged;
		}

		/// <summary>
		/// Chooses the base field from the data field's own settings, or from PivotTableHelper when
		/// none are set. It enables the base field list only for the eight calculations named
		/// below. The base item list is enabled only for calculations whose enum values lie between
		/// DifferenceFrom and PercentDifferenceFrom inclusive. It then refreshes the base item
		/// list.
		/// </summary>
		private void UpdateBaseFieldState(bool reload = true)
		{
			PivotFieldCalculation calculation = (PivotFieldCalculation)this.cboShowValuesAs.SelectedValue;

			//如果有设置值字段计算方式，则获取设置的基本字段的索引和基本项索引
			bool hasBaseField = PivotValueAsSettings.HasBaseFieldSettings(this._pivotTable, this._position, out bool hasSetItem);

			IPivotField dataField = this._pivotTable.DataFields[this._position];
			// -1 and 0 are defaults that the helper call in the else branch overwrites.
			int baseFieldIndex = hasBaseField ? dataField.BaseField.Index : -1;
			int baseItemIndex = hasSetItem ? dataField.BaseItem.Index : 0;
			if (hasBaseField)
			{
				this.lstBaseField.SelectedIndex = dataField.BaseField.Index;
			}
			else
			{
				PivotTableHelper.GetBaseFieldItemIndexes(this._spread.ActiveSheet, this._pivotTable, out baseFieldIndex, out baseItemIndex);

				this.lstBaseField.SelectedIndex = baseFieldIndex;
			}
			

			if (calculation == PivotFieldCalculation.DifferenceFrom
				|| calculation == PivotFieldCalculation.PercentOf
				|| calculation == PivotFieldCalculation.PercentDifferenceFrom
				|| calculation == PivotFieldCalculation.RunningTotal
				|| calculation == PivotFieldCalculation.PercentOfParent
				|| calculation == PivotFieldCalculation.PercentRunningTotal
				|| calculation == PivotFieldCalculation.RankAscending
				|| calculation == PivotFieldCalculation.RankDescending
			)
			{
				bool currentEnbled = this.lstBaseItem.IsEnabled;
				this.lstBaseField.IsEnabled = true;
				this.lstBaseItem.IsEnabled = calculation >= PivotFieldCalculation.DifferenceFrom && calculation <= PivotFieldCalculation.PercentDifferenceFrom;
				// If the base item list was already enabled, stays enabled and is filled, its
				// entries are kept. Only the selection is reapplied from baseItemIndex.
				if (currentEnbled && this.lstBaseItem.IsEnabled && this.lstBaseItem.Items.Count > 0)
                {
					reload = false;
				}
			}
			else
			{
				this.lstBaseField.IsEnabled = false;
				this.lstBaseItem.IsEnabled = false;
			}
			this.LoadBaseItemList(reload, false, baseItemIndex);
		}

		/// <summary>
		/// With reload false, only the selection changes. A disabled list is emptied. A base field
		/// with no items leaves the list untouched.
		/// </summary>
		private void LoadBaseItemList(bool reload = true, bool resetSelect = false, int selectedIndex = 0)
		{
			if (!this.lstBaseItem.IsEnabled)
			{
				this.lstBaseItem.Items.Clear();
				return;
			}

			IPivotItems items = this._pivotTable.PivotFields[this.lstBaseField.SelectedIndex].PivotItems;
			int count = items.Count;
			if (count == 0)
			{
				return;
			}

			int prependCount = 2;
			//有上一个项和下一个项两项的情况
			if (this.lstBaseItem.Items.Count == 0)
			{
				this.lstBaseItem.Items.Add(_rsPreviousText);
				this.lstBaseItem.Items.Add(_rsNextText);
			}

			if (reload)
			{
				// Removes every item caption after the two fixed entries before the current base
				// field's captions are added.
				if (this.lstBaseItem.Items.Count > prependCount)
				{
					while (this.lstBaseItem.Items.Count > prependCount)
					{
						this.lstBaseItem.Items.RemoveAt(prependCount);
					}
				}

				for (int i = 0; i < count; i++)
				{
					this.lstBaseItem.Items.Add(items[i].Caption);
				}

				// Unless the caller asked for a reset, the data field's saved base item overrides
				// the selectedIndex argument.
				if (!resetSelect)
				{
					IPivotField dataField = this._pivotTable.DataFields[this._position];
					IPivotItem baseItem = dataField.BaseItem;
					if (baseItem != null)
					{
						selectedIndex = baseItem.Index;
					}
				}
			}

			// Converts an item index to a list position. The two sentinels map to 0 and 1, and any
			// other index is shifted past the fixed entries: item index 3 becomes position 5.
			switch (selectedIndex)
			{
				case BaseItemPrevious:
					selectedIndex = 0;
					break;
				case BaseItemNext:
					selectedIndex = 1;
					break;
				default:
					selectedIndex += prependCount;  //+ 前置增加的2个项
					break;
			}

			this.lstBaseItem.SelectedIndex = selectedIndex;
		}

		#endregion

		#region Event Handlers 

		private void BaseField_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// A new base field reloads its captions, and the reset together with the default
			// selectedIndex 0 selects list position 2, the new field's first item.
			this.LoadBaseItemList(true, true);
		}

		private void ShowValuesAs_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			this.UpdateBaseFieldState();
		}

		private void SummaryValue_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Replaces the custom name with the function's name pattern filled in with the source
			// field's name, discarding any name the user typed.
			IPivotField dataField = this._pivotTable.DataFields[this._position];
			ConsolidationFunction function = (ConsolidationFunction)this.lstSummaryValue.SelectedValue;
			this.txtCustomName.Text = string.Format(PivotTableHelper.GetFunctionName(function), this._pivotTable.PivotFields[this._fieldIndex].Name);
		}

		/// <summary>
		/// Opens a nested number format dialog seeded with the data field's current format and the
		/// active cell's value. The chosen code is only stored here and is applied later by
		/// Execute.
		/// </summary>
		private void NumberFormat_Click(object sender, RoutedEventArgs e)
		{
			StyleFormat styleFormat = StyleFormat.Empty;
			string nfDef = this._pivotTable.DataFields[this._position].NumberFormat;
			// A non-negative id means the stored code matches a built-in format, so the built-in
			// definition is used. Otherwise the code is wrapped as a custom format.
			int id = BuiltInNumberFormats.GetBuiltInId(nfDef);
			if (id >= 0)
			{
				styleFormat.NumberFormat = BuiltInNumberFormats.GetBuiltInNumberFormat(id, null);
			}
			else
			{
				styleFormat.NumberFormat = new NumberFormat(nfDef);
			}

			FormatCellsControl control = FormatCellsControl.NumberFormat(this._spread, styleFormat, this._spread.ActiveSheet.ActiveCell.Value);
			DesignerDialog dialog = new DesignerDialog(true);
			dialog.DialogControl = control;
			if (((IDialog)dialog).ShowDialog(double.NaN, double.NaN))
			{
				FormatCellsControl content = dialog.DialogControl as FormatCellsControl;
				StyleFormat format  = content.StyleFormat;
				// An empty result leaves any earlier choice, or the derived default, in place.
				if (!format.IsEmpty())
				{
					this._newNumberFormat = format.NumberFormatCode;
				}
			}
		}

		#endregion

		#region IDialogControl

		public ICommand Command { get; set; }

		public object Value { get; set; }

		/// <summary>
		/// Runs three checks in order and stops at the first failure, showing a message. A function
		/// the helper rejects also closes the whole dialog. An empty custom name, or a name already
		/// used by another pivot field, keeps the dialog open and focuses the name box.
		/// </summary>
		public bool ValidateValue()
		{
			if (!PivotTableHelper.CanChangeFieldFunction(this._pivotTable, (ConsolidationFunction)this.lstSummaryValue.SelectedValue))
			{ 
				ResourceManager resources = new ResourceManager("GrapeCity.Wpf.SpreadSheet.Res.Dialogs.PivotTable.PivotValueFieldSettings", typeof(PivotValueFieldSettings).Assembly);
				string text = resources.GetString("InvalidConsolidateFuncMessage");
				MessageBox.Show(text, Constants.DefaultDialogTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
				this._designerDialog.Close();
				return false;
			}

			string sourceName = this.txtCustomName.Text;
			if (string.IsNullOrEmpty(sourceName))
			{
				ResourceManager resources = new ResourceManager("GrapeCity.Wpf.SpreadSheet.Res.Dialogs.PivotTable.PivotValueFieldSettings", typeof(PivotValueFieldSettings).Assembly);
				string message = resources.GetString("FieldNameEmptyErrorMessage.Text");
				MessageBox.Show(message, Constants.DefaultDialogTitle, MessageBoxButton.OK, MessageBoxImage.Information);
				this.txtCustomName.Focus();
				return false;
			}

			IPivotField field = this._pivotTable.DataFields[this._position];
			// The uniqueness check is skipped when the name is unchanged from the field's current
			// caption.
			if (field.Caption != sourceName && this._pivotTable.PivotFields[sourceName] != null)
			{
				// This message text comes from the PivotFieldSettings resources, not from this
				// dialog's resources.
				ResourceManager resources = new ResourceManager("GrapeCity.Wpf.SpreadSheet.Res.Dialogs.PivotTable.PivotFieldSettings", typeof(PivotValueFieldSettings).Assembly);
				string message = resources.GetString("FieldNameExistErrorMessage");
				MessageBox.Show(message, Constants.DefaultDialogTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
				this.txtCustomName.Focus();
				return false;
			}

			return true;
		}

		/// <summary>
		/// Returns true when the command succeeds. Returns false when validation fails or the
		/// command reports failure.
		/// </summary>
		public bool Execute()
		{
			if (this.ValidateValue())
			{
				int? baseIndex = null;
				int? baseItemIndex = null;
				//基本字段可用
				if (this.lstBaseField.IsEnabled)
				{
					baseIndex = this.lstBaseField.SelectedIndex;

					//基本项列表可用
					if (this.lstBaseItem.IsEnabled)
					{
						switch (lstBaseItem.SelectedIndex)
						{
							case 0:     //上一个项
								baseItemIndex = BaseItemPrevious;
								break;
							case 1:     //下一个项
								baseItemIndex = BaseItemNext;
								break;
							default:
								// Reverses the mapping in LoadBaseItemList: list position 5
								// becomes item index 3.
								baseItemIndex = this.lstBaseItem.SelectedIndex - 2; // - 前置增加的2个项
								break;
						}
					}
				}

				IPivotField field = this._pivotTable.DataFields[this._position];
				PivotFieldCalculation calculation = (PivotFieldCalculation)this.cboShowValuesAs.SelectedValue;
				IPivotItems items = this._pivotTable.PivotFields[this.lstBaseField.SelectedIndex].PivotItems;

				//没有项，有此计算方式的，直接返回
				if (items.Count == 0 && calculation >= PivotFieldCalculation.DifferenceFrom && calculation <= PivotFieldCalculation.PercentDifferenceFrom)
				{
					return true;
				}

				ConsolidationFunction function = (ConsolidationFunction)this.lstSummaryValue.SelectedValue;
				Workbook workbook = (Workbook)this._spread.Workbook;
				// A format chosen through the number format button wins. Otherwise
				// PivotTableHelper derives one from the field, the calculation and the function.
				NumberFormat numberFormat = string.IsNullOrEmpty(this._newNumberFormat)
											? PivotTableHelper.GetUpdateNumberFormat(workbook, field, calculation, function)
											: new NumberFormat(this._newNumberFormat);
				  
				Command command = PivotTableCommand.CreateFieldSettings(this._pivotTable, field, this.txtCustomName.Text, function, calculation, numberFormat, baseIndex, baseItemIndex);
				// Runs the settings through the workbook's command manager as a single command.
				return workbook.WorkbookSet.CommandManager.Execute(command, workbook, true).Success;
			}

			return false;
		}

		public void OnClosing()
		{
		}

		/// <summary>
		/// When focus moves onto the list itself, it is sent to the selected item's container
		/// instead, so keyboard navigation starts at the selection. No container means focus is
		/// left alone. The two handlers below do the same for their lists.
		/// </summary>
		private void lstSummaryValue_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			ListBoxItem item = this.lstSummaryValue.ItemContainerGenerator.ContainerFromItem(this.lstSummaryValue.SelectedItem) as ListBoxItem;
			if (item != null && !item.IsFocused && e.NewFocus == this.lstSummaryValue)
			{
				item.Focus();
				e.Handled = true;
			}
		}

		private void lstBaseField_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			ListBoxItem item = this.lstBaseField.ItemContainerGenerator.ContainerFromItem(this.lstBaseField.SelectedItem) as ListBoxItem;
			if (item != null && !item.IsFocused && e.NewFocus == this.lstBaseField)
			{
				item.Focus();
				e.Handled = true;
			}
		}

		private void lstBaseItem_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			ListBoxItem item = this.lstBaseItem.ItemContainerGenerator.ContainerFromItem(this.lstBaseItem.SelectedItem) as ListBoxItem;
			if (item != null && !item.IsFocused && e.NewFocus == this.lstBaseItem)
			{
				item.Focus();
				e.Handled = true;
			}
		}

		public void OnShown()
		{
			// Selects the whole custom name so typing replaces it.
			this.txtCustomName.Focus();
			this.txtCustomName.SelectAll();

			this.tabControl.SelectedIndex = this._activeFirstTab ? 0 : 1;
			// Switches to manual sizing after the first layout, so the user can resize the dialog
			// down to the minimum size fixed in the Loaded handler.
			this._designerDialog.SizeToContent = SizeToContent.Manual;
		}

		#endregion

		#region IDialogControl

		/// <summary>
		/// Stores the host dialog and makes it size to its content, resizable and keyboard
		/// navigable. A null dialog is ignored, which leaves _designerDialog unset.
		/// </summary>
		void IDialogControl.AttachToDialogWindow(DesignerDialogBase dialog)
		{
			if (dialog != null)
			{
				this._designerDialog = (DesignerDialog)dialog;
				dialog.SizeToContent = SizeToContent.WidthAndHeight;
				dialog.ResizeMode = ResizeMode.CanResize;
				dialog.IsKeyboardNavigationDefault = true;
			}
		}

		#endregion
	}

}
