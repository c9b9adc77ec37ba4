/*
 * Shows a two-condition custom auto filter editor for one worksheet column and turns the user's
 * choices into a filter command. The constructor reads the column's filter data and builds the
 * operator and value lists. It then tries to show the column's active filter (custom, multi-value,
 * top-10 or dynamic) in the controls, and falls back to defaults chosen from the requested filter
 * type. Operator lists always start with a blank item, so indices 1 to 12 stand for fixed
 * comparison and wildcard forms, both when loading and when Execute builds criterion strings such
 * as "=abc*". Value items carry the original DateTime or string in Tag, and the text-change and
 * popup handlers keep the selected index in step with what is typed.
 */
namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
	using System;
	using System.Globalization;
	using System.Reflection;
	using System.Resources;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;
	using System.Windows.Input;
	using GrapeCity.Wpf.SpreadSheet.Controls;

	using CalcEngine;
	using Spreadsheet;
	using Spreadsheet.Commands;

	/// <summary>
	/// CustomAutoFilterDialog.xaml 的交互逻辑
	/// </summary>
	internal partial class CustomAutoFilterDialog : UserControl, IDialogControl
	{
		#region Some private members

		private Worksheet _worksheet;
		private AutoFilter _autoFilter;
		/// <summary>
		/// Column index inside the auto filter. It is used to read the active filter and passed
		/// unchanged to the filter command.
		/// </summary>
		private int _columnIndex;
		/// <summary>
		/// Set when the dialog is opened from the filter bar. In that mode Execute refuses an empty
		/// first value and shows no message.
		/// </summary>
		private bool _isFilterBar;
		/// <summary>
		/// Filter data of the edited column, read once in the constructor. Its Type decides
		/// date-style labels and calendar buttons, and its DateTimeFormatter decides whether
		/// numeric values are shown as dates.
		/// </summary>
		private FilterData _filterData;

		/// <summary>
		/// All labels, operator names and messages in this dialog come from this one resource set.
		/// </summary>
		private ResourceManager resourceManager
		{
			get { return UI.ResourceManagers.FilterContextMenu; }
		}

		/// <summary>
		/// Fetches the column's filter data from the auto filter. The constructor relies on it for
		/// the date check, the value lists and date formatting.
		/// </summary>
		private FilterData GetFilterColumnData(int index)
		{
			return _autoFilter[index].GetFilterData(false, Int32.MaxValue);
		}

		#endregion


		#region Ctor

		public CustomAutoFilterDialog(Worksheet worksheet, AutoFilter autoFilter, int columnIndex,
			CustomAutoFilterType userInputFilterType, string name, bool isFilterBar)
		{
			this.InitializeComponent();
			// The font depends only on the current culture: LCID 0x0411 gets one family and every
			// other culture gets the other.
			FontFamily = new FontFamily(CultureInfo.CurrentCulture.LCID == 0x0411 ? "Yu Gothic UI" : "Calibri");
			LocalizeGUIStrings();
			this._worksheet = worksheet;
			this._autoFilter = autoFilter;
			this._columnIndex = columnIndex;
			this._isFilterBar = isFilterBar;
			// Must be read before the lists are built, because both the operator labels and the
			// value items depend on it.
			this._filterData = GetFilterColumnData(columnIndex);

			// cell value is DateTime or not.
			var isDateTime = _filterData.Type == FilterDataType.DateTime;

			lblColumnName.Text = name;

			// init option for criterial 1
			InitDataCboOperator(cbofirstOperator, isDateTime);
			// init option for criterial 2
			InitDataCboOperator(cboSecondOperator, isDateTime);
			if (!_filterData.Equals(null))
			{
				InitDataCboValue(cboFirstValue, _filterData);
				InitDataCboValue(cboSecondValue, _filterData);
			}

			// show/hide calendar icon
			btnFirstCalendar.Visibility = isDateTime ? Visibility.Visible : Visibility.Collapsed;
			btnSecondCalendar.Visibility = isDateTime ? Visibility.Visible : Visibility.Collapsed;

			// 初始化自定义筛选控件中选框中的文本
			AutoFilterColumn afc = _autoFilter[_columnIndex];
			// Tries to show the active filter in the controls. Each branch returns as soon as the
			// rows are filled; anything not handled falls through to the defaults at the end.
			Filter filter = afc.ActiveFilter;
			CustomFilter cf = filter as CustomFilter;
			if (cf != null)
			{
				if (SetComboBoxItemText(cf, userInputFilterType, isDateTime))
					return;
			}
			else
			{
				MultiValuesFilter mvf = filter as MultiValuesFilter;
				if (mvf != null)
				{
					// A multi-value filter is converted for a general custom request. For an Equal
					// request it is converted only when it holds exactly one text item, no date
					// groups and no blank filter. In every other case cf stays null and the
					// defaults apply.
					cf = (userInputFilterType == CustomAutoFilterType.CustomFilter) ? mvf.ToCustomFilter() :
						(userInputFilterType == CustomAutoFilterType.Equal && mvf.TextItemCount == 1 && mvf.DateGroupItemCount == 0 && !mvf.FilterByBlank) ? mvf.ToCustomFilter() : null;
					if (cf != null)
					{
						if (SetComboBoxItemText(cf, userInputFilterType, isDateTime))
							return;
					}
				}
				else
				{
					Top10Filter top10Filter = filter as Top10Filter;
					if (top10Filter != null)
					{
						if (userInputFilterType == CustomAutoFilterType.CustomFilter)
						{
							// A top-10 filter is shown as one comparison row. Index 4 (>=, or
							// after-or-equal for dates) is used for a top order and index 6 (<=)
							// otherwise, with the threshold as the value.
							this.cbofirstOperator.SelectedIndex = top10Filter.TopOrder ? 4 : 6;
							if (isDateTime)
							{
								var dtFormatter = _filterData.DateTimeFormatter;
								if (dtFormatter != null)
								{
									// For date columns the threshold is shown through the column's
									// date formatter. If formatting fails, the raw value's
									// ToString is used below.
									FormatResult formatResult = dtFormatter.Format(top10Filter.FilterValue, _worksheet.Workbook.FormatOptions);
									if (formatResult.Success)
									{
										cboFirstValue.Text = formatResult.Text;
										return;// 获取数据时，数字格式化方式取值不正确
									}
								}
							}
							cboFirstValue.Text = top10Filter.FilterValue.ToString();
							return;
						}
					}
					else
					{
						DynamicFilter dynamicFilter = filter as DynamicFilter;
						if (dynamicFilter != null)
						{
							cf = dynamicFilter.ToCustomFilter();
							if (cf != null)
							{
								if (SetComboBoxItemText(cf, userInputFilterType, isDateTime))
									return;
							}
						}
					}
				}
			}

			// Defaults when no active filter was shown. Between is preset as >= AND <=. The inner
			// assignment evaluates to true, so rbAnd becomes checked and rbOr unchecked.
			if (userInputFilterType == CustomAutoFilterType.Between)
			{
				cbofirstOperator.SelectedIndex = 4;
				cboSecondOperator.SelectedIndex = 6;
				rbOr.IsChecked = !(rbAnd.IsChecked = true);
			}
			else
			{
				// A general custom request starts on Equal. Any other type is cast straight to an
				// operator index, so its numeric value is taken as its position in the operator
				// list.
				cbofirstOperator.SelectedIndex = userInputFilterType == CustomAutoFilterType.CustomFilter ? (int)CustomAutoFilterType.Equal : (int)userInputFilterType;
				cboSecondOperator.SelectedIndex = 0;
			}
		}

		/// <summary>
		/// Fills both rows from a custom filter and returns true. It returns false, touching
		/// nothing, when the requested type is neither the general custom request nor the type the
		/// criteria form. If the first criterion is empty the two are swapped, so row one always
		/// gets the active one.
		/// </summary>
		private bool SetComboBoxItemText(CustomFilter cf, CustomAutoFilterType userInputFilterType, bool isDateTime)
		{
			CustomFilterCriteria cf1, cf2;
			if (cf.Criteria1.Operator == CustomFilterOperator.None)
			{
				cf1 = cf.Criteria2;
				cf2 = cf.Criteria1;
			}
			else
			{
				cf1 = cf.Criteria1;
				cf2 = cf.Criteria2;
			}

			if (userInputFilterType == CustomAutoFilterType.CustomFilter ||
				userInputFilterType == GetCurrentFilterType(cf1, cf2))
			{
				// The order matters. A list item is matched first, then the operator is chosen,
				// and SetCboValueText writes free text only when no list item was matched.
				SetCboValueSelection(this.cboFirstValue, cf1.Value);
				SetCboOperatorSelection(this.cbofirstOperator, cf1);
				SetCboValueText(this.cboFirstValue, this.cbofirstOperator.SelectedIndex, cf1.Value, isDateTime);

				if (cf2.Operator != CustomFilterOperator.None)
				{
					SetCboValueSelection(this.cboSecondValue, cf2.Value);
					SetCboOperatorSelection(this.cboSecondOperator, cf2);
					SetCboValueText(this.cboSecondValue, this.cboSecondOperator.SelectedIndex, cf2.Value, isDateTime);

					// rbOr is checked only for an Or join of two criteria; otherwise the radio
					// state set by the XAML or defaults is kept.
					if (!cf.And)
						this.rbOr.IsChecked = true;
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Writes the value box's text only when no list item is selected. For text values on
		/// wildcard operators it strips the stored asterisks, for example "abc*" gives "abc" for
		/// begins-with, "*abc" gives "abc" for ends-with, and "*abc*" gives "abc" for contains.
		/// Numbers shown in a column with a date formatter are turned back into dates.
		/// </summary>
		private void SetCboValueText(ComboBox cbo, int selectedOperator, IPrimitiveValue value, bool isDateTime)
		{
			if (selectedOperator >= 0 && selectedOperator <= 13 && cbo.SelectedIndex == -1)
			{
				object valueItem = GetValueFromPrimitiveValue(value);
				double doubleValue = 0;
				bool isNumber = false;
				switch (value.ValueType)
				{
					case PrimitiveValueType.Text:
						var str = (string)valueItem;
						int strLength = str.Length;
						switch ((CustomAutoFilterType)selectedOperator)
						{
							case CustomAutoFilterType.Equal:
							case CustomAutoFilterType.NotEqual:
								break;
							case CustomAutoFilterType.BeginsWith:
							case CustomAutoFilterType.DoesNotBeginWith:
								if (strLength > 1) // value contains * so it must longer then 1
								{
									// Line breaks are removed so the single-line box shows the
									// same text as the list items built in InitDataCboValue.
									cbo.Text = str.Substring(0, strLength - 1).Replace("\r", string.Empty).Replace("\n", string.Empty);
									return;
								}
								break;
							case CustomAutoFilterType.EndsWith:
							case CustomAutoFilterType.DoesNotEndWith:
								if (strLength > 1) // value contains * so it must longer then 1
								{
									cbo.Text = str.Substring(1, strLength - 1).Replace("\r", string.Empty).Replace("\n", string.Empty);
									return;
								}
								break;
							case CustomAutoFilterType.Contains:
							case CustomAutoFilterType.DoesNotContain:
								if (strLength > 2) // value contains * so it must longer then 2
								{
									cbo.Text = str.Substring(1, strLength - 2).Replace("\r", string.Empty).Replace("\n", string.Empty);
									return;
								}
								break;
							case CustomAutoFilterType.CustomFilter:
							case CustomAutoFilterType.LessThan:
							case CustomAutoFilterType.LessThanOrEqual:
							case CustomAutoFilterType.GreaterThan:
							case CustomAutoFilterType.GreaterThanOrEqual:
								// Text on comparison operators counts as a number only if it
								// parses, so "12" can still be shown as a date below.
								isNumber = Double.TryParse(str, out doubleValue);
								break;
							default: return;
						}
						break;
					case PrimitiveValueType.Number:
						doubleValue = (double)valueItem;
						isNumber = true;
						break;
				}
				if (isNumber && _filterData.DateTimeFormatter != null)
				{
					Workbook book = _worksheet.Workbook;
					// Converts the serial number using the workbook's 1904 date setting and the
					// engine's date compatibility mode. For example, a whole number gives midnight
					// and is shown as a short date, while a fraction also shows the time.
					var dtCell = CalcHelper.ToDate(doubleValue, book.Date1904, ((WorkbookBase)book).WorkbookSet.CalculationEngine.EvaluationContext.ExcelDateTimeCompatible);
					if (dtCell.TimeOfDay == TimeSpan.Zero)
						cbo.Text = dtCell.ToShortDateString();
					else
						cbo.Text = dtCell.ToString();
					return;
				}
				// Fallback for Equal and NotEqual text, logical, error and other values. A null
				// value clears the text.
				cbo.Text = valueItem != null ? valueItem.ToString() : null;
			}
		}

		/// <summary>
		/// Works out which single dialog type a criteria pair forms. One criterion maps to its
		/// comparison, or for text Equal or NotEqual to a wildcard type. Two criteria form Between
		/// only as a &gt;= and &lt;= pair in either order. Anything else is reported as the general
		/// custom filter.
		/// </summary>
		private CustomAutoFilterType GetCurrentFilterType(CustomFilterCriteria c1, CustomFilterCriteria c2)
		{
			var operator2 = c2.Operator;

			switch (operator2)
			{
				case CustomFilterOperator.None:
					switch (c1.Operator)
					{
						case CustomFilterOperator.Equal:
							if (c1.Value.ValueType == PrimitiveValueType.Text)
								return GetWildcardType(c1.Value.GetText(null, true), true);
							else
								return CustomAutoFilterType.Equal;
						case CustomFilterOperator.GreaterThan:
							return CustomAutoFilterType.GreaterThan;
						case CustomFilterOperator.GreaterThanOrEqual:
							return CustomAutoFilterType.GreaterThanOrEqual;
						case CustomFilterOperator.LessThan:
							return CustomAutoFilterType.LessThan;
						case CustomFilterOperator.LessThanOrEqual:
							return CustomAutoFilterType.LessThanOrEqual;
						case CustomFilterOperator.NotEqual:
							if (c1.Value.ValueType == PrimitiveValueType.Text)
								return GetWildcardType(c1.Value.GetText(null, true), false);
							else
								return CustomAutoFilterType.NotEqual;
					}
					break;
				case CustomFilterOperator.GreaterThanOrEqual:
					if (c1.Operator == CustomFilterOperator.LessThanOrEqual)
						return CustomAutoFilterType.Between;
					break;
				case CustomFilterOperator.LessThanOrEqual:
					if (c1.Operator == CustomFilterOperator.GreaterThanOrEqual)
						return CustomAutoFilterType.Between;
					break;
			}

			return CustomAutoFilterType.CustomFilter;
		}

		/// <summary>
		/// Classifies a text pattern by its asterisks. "*abc*" gives Contains, "abc*" gives
		/// BeginsWith and "*abc" gives EndsWith, each negated when isEqual is false. A lone "*",
		/// "**", an empty text or a pattern with no edge asterisk gives plain Equal or NotEqual.
		/// </summary>
		private CustomAutoFilterType GetWildcardType(string filteringValue, bool isEqual)
		{
			// 首先将查询条件"**"的情况处理掉
			if (filteringValue == "**")
			{
				filteringValue = "*";
			}
			if (string.IsNullOrEmpty(filteringValue))
				return isEqual ? CustomAutoFilterType.Equal : CustomAutoFilterType.NotEqual;

			int strLength = filteringValue.Length;
			if (strLength > 1) // value contains * so it must longer then 1
			{
				var c1 = filteringValue[0] == '*';
				var c2 = filteringValue[strLength - 1] == '*';
				if (c2 && c1)
				{
					return isEqual ? CustomAutoFilterType.Contains : CustomAutoFilterType.DoesNotContain;
				}

				if (c2)
				{
					return isEqual ? CustomAutoFilterType.BeginsWith : CustomAutoFilterType.DoesNotBeginWith;
				}

				if (c1)
				{
					return isEqual ? CustomAutoFilterType.EndsWith : CustomAutoFilterType.DoesNotEndWith;
				}
			}

			return isEqual ? CustomAutoFilterType.Equal : CustomAutoFilterType.NotEqual;
		}

		/// <summary>
		/// Selects the first list item whose Tag equals the unwrapped value. Tags are DateTime or
		/// string, so only matching types compare equal. If nothing matches, the selection is left
		/// unchanged.
		/// </summary>
		private void SetCboValueSelection(ComboBox cbo, IPrimitiveValue value)
		{
			var valueItem = GetValueFromPrimitiveValue(value);
			if (valueItem != null)
			{
				int count = cbo.Items.Count;
				for (int i = 0; i < count; i++)
				{
					if (valueItem.Equals(((FrameworkElement)cbo.Items[i]).Tag))
					{
						cbo.SelectedIndex = i;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Unwraps a calc value into a plain object according to its value type. Unhandled types
		/// give null, which SetCboValueSelection skips and SetCboValueText turns into empty text.
		/// </summary>
		public object GetValueFromPrimitiveValue(GrapeCity.CalcEngine.IPrimitiveValue primitiveValue)
		{
			switch (primitiveValue.ValueType)
			{
				case PrimitiveValueType.Date: return primitiveValue.GetDate(null, true);
				case PrimitiveValueType.Error: return primitiveValue.GetError(null);
				case PrimitiveValueType.Logical: return primitiveValue.GetLogical(null, true);
				case PrimitiveValueType.Number: return primitiveValue.GetNumber(null, true);
				case PrimitiveValueType.Text: return primitiveValue.GetText(null, true);
				case PrimitiveValueType.Time: return primitiveValue.GetTime(null, true);
				default: return null;
			}
		}

		/// <summary>
		/// Chooses the operator row from a criterion. Text Equal and NotEqual go through
		/// GetWildcardType and are cast to an index, non-text ones use 1 and 2, and comparisons use
		/// 3 to 6. Other operators leave the selection unchanged.
		/// </summary>
		private void SetCboOperatorSelection(ComboBox cbo, CustomFilterCriteria criteria)
		{
			switch (criteria.Operator)
			{
				case CustomFilterOperator.Equal:
					if (criteria.Value.ValueType == PrimitiveValueType.Text)
					{
						string text = criteria.Value.GetText(null, true);
						CustomAutoFilterType type = GetWildcardType(text, true);
						cbo.SelectedIndex = (int)type;
					}
					else
						cbo.SelectedIndex = 1;
					break;
				case CustomFilterOperator.GreaterThan:
					cbo.SelectedIndex = 3;
					break;
				case CustomFilterOperator.GreaterThanOrEqual:
					cbo.SelectedIndex = 4;
					break;
				case CustomFilterOperator.LessThan:
					cbo.SelectedIndex = 5;
					break;
				case CustomFilterOperator.LessThanOrEqual:
					cbo.SelectedIndex = 6;
					break;
				case CustomFilterOperator.NotEqual:
					if (criteria.Value.ValueType == PrimitiveValueType.Text)
					{
						string text = criteria.Value.GetText(null, true);
						CustomAutoFilterType type = GetWildcardType(text, false);
						cbo.SelectedIndex = (int)type;
					}
					else
						cbo.SelectedIndex = 2;
					break;
				default: return;
			}
		}

		private void LocalizeGUIStrings()
		{
			lblShowRowsWhere.Text = resourceManager.GetString("Dialog.ShowRowWhere");
			rbAnd.Content = resourceManager.GetString("Dialog.And");
			rbOr.Content = resourceManager.GetString("Dialog.Or");
			lblUseQuestionChar.Text = resourceManager.GetString("Dialog.WildCardForSingleInfo");
			lblUseStarChar.Text = resourceManager.GetString("Dialog.WildCardForSeriesInfo");
		}

		/// <summary>
		/// Rebuilds the operator list. The blank item at index 0 means "no condition", and the
		/// twelve keys follow in the order that GetCustomFilterCriteria maps indices 1 to 12. Date
		/// columns only swap the comparison labels to after or before wording.
		/// </summary>
		private void InitDataCboOperator(ComboBox comboBox, bool isDateTime = true)
		{
			comboBox.Items.Clear();
			comboBox.Items.Add(new ComboBoxItem() { Content = string.Empty });

			string[] operatorKeys = isDateTime
				? new string[]
				{
					"DialogOperator.Equals",
					"DialogOperator.NotEqual",
					"DialogOperator.IsAfter",
					"DialogOperator.IsAfterOrEqualTo",
					"DialogOperator.IsBefore",
					"DialogOperator.IsBeforeOrEqualTo",
					"DialogOperator.BeginsWith",
					"DialogOperator.DoesNotBeginWith",
					"DialogOperator.EndsWith",
					"DialogOperator.DoesNotEndWith",
					"DialogOperator.Contains",
					"DialogOperator.DoesNotContain",
				}
				: new string[]
				{
					"DialogOperator.Equals",
					"DialogOperator.NotEqual",
					"DialogOperator.IsGreaterThan",
					"DialogOperator.IsGreaterThanOrEqualTo",
					"DialogOperator.IsLessThan",
					"DialogOperator.IsLessThanOrEqualTo",
					"DialogOperator.BeginsWith",
					"DialogOperator.DoesNotBeginWith",
					"DialogOperator.EndsWith",
					"DialogOperator.DoesNotEndWith",
					"DialogOperator.Contains",
					"DialogOperator.DoesNotContain",
				};

			foreach (string key in operatorKeys)
			{
				comboBox.Items.Add(new ComboBoxItem() { Content = resourceManager.GetString(key) });
			}
		}

		/// <summary>
		/// Fills the value list with date items first, then texts. A date item adds one entry for
		/// each formatter that succeeds, all tagged with the same DateTime. Text entries show the
		/// text without line breaks but keep the original in Tag.
		/// </summary>
		private void InitDataCboValue(ComboBox comboBox, FilterData filterData)
		{
			comboBox.Items.Clear();

			if (filterData.DateValues != null)
			{
				foreach (FilterData.DateTimeItem dateItem in filterData.DateValues)
				{
					foreach (IFormatter formatter in dateItem.GetFormatters())
					{
						FormatResult formatResult = formatter.Format(dateItem.Value, _worksheet.Workbook.FormatOptions);
						if (formatResult.Success)
						{
							comboBox.Items.Add(new ComboBoxItem() { Tag = dateItem.Value, Content = formatResult.Text });
						}
					}
				}
			}

			if (filterData.Texts != null)
			{
				foreach (string text in filterData.Texts)
				{
					comboBox.Items.Add(new ComboBoxItem() { Tag = text, Content = text.Replace("\r", string.Empty).Replace("\n", string.Empty) });
				}
			}
		}

		#endregion


		#region interface implementions

		ICommand IDialogControl.Command { get; set; }

		object IDialogControl.Value { get; set; }

		/// <summary>
		/// Sets up the hosting window as a fixed-size window titled from resources and sized to
		/// this content.
		/// </summary>
		void IDialogControl.AttachToDialogWindow(DesignerDialogBase dialog)
		{
			Window wnd = dialog;
			wnd.ResizeMode = ResizeMode.NoResize;
			wnd.Title = resourceManager.GetString("Dialog.CustomForm");
			wnd.SizeToContent = SizeToContent.WidthAndHeight;
		}

		/// <summary>
		/// Validates the rows and applies the filter. With no first operator it shows a message and
		/// stays open. In filter-bar mode an empty first value also blocks, but silently. The
		/// result is the success of the command run through the workbook set's command manager.
		/// </summary>
		bool IDialogControl.Execute()
		{
			if (cbofirstOperator.SelectedIndex < 1)
			{
				MessageBox.Show(resourceManager.GetString("DialogCustom.EmptyException"), UI.ResourceManagers.Constants.DefaultDialogTitle);
				return false;
			}

			if (string.IsNullOrEmpty(cboFirstValue.Text) && _isFilterBar)
			{
				return false;// 获取数据弹出右键菜单，第一个与或符为空时阻止操作
			}

			AutoFilterOperator operatorType = (rbOr.IsChecked == true) ? AutoFilterOperator.Or : AutoFilterOperator.And; ;

			var filterCriteria1 = GetCustomFilterCriteria(cbofirstOperator, cboFirstValue);
			// A blank second operator makes the second criterion null, so only one condition is
			// sent.
			var filterCriteria2 = GetCustomFilterCriteria(cboSecondOperator, cboSecondValue);

			var command = new FilterCommand(this._autoFilter, _columnIndex, AutoFilterActions.UpdateFilter,
				filterCriteria1, operatorType, filterCriteria2);
			var result = this._worksheet.WorkbookSet.CommandManager.Execute(command, this._worksheet.Workbook, true);
			return result.Success;
		}

		/// <summary>
		/// Builds one criterion string from an operator row. Typed text is used when nothing is
		/// selected. A selected date item contributes its displayed text and a selected text item
		/// its original Tag. Any other tag leaves the value empty.
		/// </summary>
		private string GetCustomFilterCriteria(ComboBox cboOperator, ComboBox cboValue)
		{
			string result = null;
			string strValue = string.Empty;
			if (cboValue.SelectedIndex < 0)
			{
				strValue = cboValue.Text;
			}
			else
			{
				var filterElement = (FrameworkElement)(ComboBoxItem)cboValue.SelectedValue;
				// Dates are passed as displayed text, so the filter compares them as text.
				if (filterElement.Tag is DateTime)// 根据MSO的处理，将筛选的时间类型数据，进行了强制文本处理
				{
					strValue = cboValue.Text;
				}
				else if (filterElement.Tag is string work)
				{
					strValue = work;
				}
			}

			// The operator index gives the prefix and any wildcards; for example index 7 with
			// "abc" gives "=abc*" and index 12 gives "<>*abc*". A blank index 0 returns null.
			switch (cboOperator.SelectedIndex)
			{
				case 1:
					result = string.Format("{0}{1}", "=", strValue); break;
				case 2:
					result = string.Format("{0}{1}", "<>", strValue); break;
				case 3:
					result = string.Format("{0}{1}", ">", strValue); break;
				case 4:
					result = string.Format("{0}{1}", ">=", strValue); break;
				case 5:
					result = string.Format("{0}{1}", "<", strValue); break;
				case 6:
					result = string.Format("{0}{1}", "<=", strValue); break;
				case 7:
					result = string.Format("{0}{1}*", "=", strValue); break;
				case 8:
					result = string.Format("{0}{1}*", "<>", strValue); break;
				case 9:
					result = string.Format("{0}*{1}", "=", strValue); break;
				case 10:
					result = string.Format("{0}*{1}", "<>", strValue); break;
				case 11:
					result = string.Format("{0}*{1}*", "=", strValue); break;
				case 12:
					result = string.Format("{0}*{1}*", "<>", strValue); break;
			}

			return result;
		}

		/// <summary>
		/// Always accepts; the real checks happen in Execute.
		/// </summary>
		bool IDialogControl.ValidateValue()
		{
			return true;
		}

		void IDialogControl.OnClosing()
		{
		}

		public void OnShown()
		{
		}

		#endregion


		#region Event handlers


		/// <summary>
		/// 当选中不同年月份的时候，赋值也相应改变
		/// </summary>
		[Obfuscation(Exclude = true)]
		private void btnDatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
		{
			// Copies the picked date into the value box next to the picker that raised the event.
			var picker = sender as DatePicker;
			if (picker != null)
			{
				ComboboxExt cbo;
				if (picker == btnFirstCalendar)
					cbo = cboFirstValue;
				else
					cbo = cboSecondValue;
				// Formats with the workbook's built-in number format 14, so the text matches the
				// dialog's date style.
				var builtInFormatter = BuiltInNumberFormats.GetBuiltInFormatter(_worksheet.Workbook, 14);
				cbo.Text = builtInFormatter.Format(picker.SelectedDate.Value, default(FormatOptions)).Text;
			}
		}

		/// <summary>
		/// 点击的时候将已填部分转换为date，再set到selectedDate，进而使面板选中对应年月
		/// </summary>
		[Obfuscation(Exclude = true)]
		private void btnDatePicker_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			var picker = sender as DatePicker;
			if (picker != null)
			{
				ComboboxExt cbo;
				if (picker == btnFirstCalendar)
					cbo = cboFirstValue;
				else
					cbo = cboSecondValue;
				DateTime dt;
				// Loads a parseable typed date into the picker so its calendar opens at that date.
				if (!string.IsNullOrEmpty(cbo.Text) && DateTime.TryParse(cbo.Text, out dt))
				{
					// The handler is detached while the date is set, so this change does not
					// reformat and overwrite the user's text.
					picker.SelectedDateChanged -= btnDatePicker_SelectedDateChanged;
					picker.SelectedDate = dt;
					picker.SelectedDateChanged += btnDatePicker_SelectedDateChanged;
				}
			}
		}

		/// <summary>
		/// 当用户删除最后一位字母的值来自动完成输入的时候，
		/// 将值修改为Null来禁止ComboBox的AutoCompelete自动完成机制
		/// </summary>
		/// <returns>whether the selected index changed</returns>
		private bool CorrectComboboxSelectedIndex(ComboBox cbb, bool matchWhole)
		{
			// Tries to select an item whose display text matches the typed text, either exactly or
			// by prefix. If none matches, it clears the selection while keeping the typed text and
			// caret. It returns whether the selected index changed.
			var ss = cbb.Text;
			int index = cbb.SelectedIndex;

			if (!string.IsNullOrEmpty(ss))
			{
				if (matchWhole)
				{
					// Exact matching runs only while the drop-down is open; otherwise the code
					// goes straight to clearing the selection.
					if (cbb.IsDropDownOpen)// by now, data context information has bee initialize and refresh
					{
						int count = cbb.Items.Count;
						for (int i = 0; i < count; i++)
						{
							var item = cbb.Items[i] as ComboBoxItem;
							if (item != null)
							{
								string content = item.Content as string;
								if (content != null && content.Equals(ss))
								{
									cbb.SelectedIndex = i;
									//同字段下列表数据发生变化 ,用于解决选中条件快速切换，产生的索引与值不对应问题
									return cbb.SelectedIndex != index;
								}
							}
						}
					}
				}
				else
				{
					int count = cbb.Items.Count;
					for (int i = 0; i < count; i++)
					{
						var item = cbb.Items[i] as ComboBoxItem;
						if (item != null)
						{
							string content = item.Content as string;
							if (content != null && content.StartsWith(ss))
							{
								cbb.SelectedIndex = i;
								//同字段下列表数据发生变化 ,用于解决选中条件快速切换，产生的索引与值不对应问题
								return cbb.SelectedIndex != index;
							}
						}
					}
				}
			}

			// Clearing the selection can replace the editable text, so the text and caret position
			// are saved and restored to keep the user's typing in place.
			TextBox text = ((ComboboxExt)cbb).EditableTextBox;
			int oldSelectionStart = text != null ? text.CaretIndex : -1;

			cbb.SelectedIndex = -1;
			cbb.Text = ss;

			if (text != null)
			{
				text.CaretIndex = oldSelectionStart;
			}
			//同字段下列表数据发生变化 ,用于解决选中条件快速切换，产生的索引与值不对应问题
			return cbb.SelectedIndex != index;
		}

		/// <summary>
		/// 当下拉选项开启的时候
		/// </summary>
		[Obfuscation(Exclude = true)]
		private void cboValue_OnPopupOpened(object sender, EventArgs e)
		{
			var cbo = sender as ComboBox;
			if (cbo != null)
			{
				//因为在IMPL-7976中为后面一个条件追加打开下拉计算匹配，出现重复筛选一个，
				//产生的问题是:4-5-6(3),思路:打开下拉根据输入的四填充均匹配的记录数，输行的5 选中了4->弹出下拉->匹配记录5->完成
				if (cbo.SelectedIndex < 0)
				{
					// With nothing selected, opening the list selects the first item that starts
					// with the typed text.
					CorrectComboboxSelectedIndex(cbo, false);
				}
			}
		}

		/// <summary>
		/// 当TextChanged事件异常触发的时候
		/// </summary>
		[Obfuscation(Exclude = true)]
		private void CboValueTextChanged(object sender, TextChangedEventArgs e)
		{
			var cbo = sender as ComboBox;
			// IsLoaded skips text changes raised while the control is still being built and
			// filled.
			if (cbo != null && cbo.IsLoaded)// 添加数据接入筛选条件源 isLoaded :防止 load 重新初始化数据—>同时还会触发textchange 的bug
			{
				// The event counts as handled only when the selection was actually moved to match
				// the text.
				e.Handled |= CorrectComboboxSelectedIndex(cbo, true);
			}
		}

		#endregion

	}
}
