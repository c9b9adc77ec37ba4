/*
 * Shows the workbook's defined names and tables in a sortable, filterable list view and lets the
 * user create, edit and delete names, or change a selected name's reference in place. GetNames
 * turns workbook names and tables into NameInfoPackage rows held in _currentListNames.
 * UpdateNameList binds those rows and OrderBy sorts them into a fresh collection. A selection
 * change reloads the reference box through ExecuteResetDefinedName. Typing in the box sets
 * IsDirty, Enter or accept commits through UpdateDefinedName, and Escape or cancel discards;
 * actions that leave the row first resolve a pending edit in CheckDataChanged. Editing and
 * creating hide this dialog, open another one, and refresh the list in its Closed handler; many
 * handlers end by reactivating the sheet recorded at construction.
 */
using GrapeCity.CalcEngine;
using GrapeCity.Wpf.SpreadSheet;
using GrapeCity.Wpf.SpreadSheet.Controls;
using GrapeCity.Wpf.SpreadSheet.Dialogs;
using GrapeCity.Wpf.SpreadSheet.Dialogs.NameManager;
using GrapeCity.Wpf.SpreadSheet.UI;
using GrapeCity.Wpf.SpreadSheet.Utility;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using IRange = GrapeCity.Spreadsheet.IRange;
using ITable = GrapeCity.Spreadsheet.ITable;
using ITables = GrapeCity.Spreadsheet.ITables;
using IWorksheet = GrapeCity.Spreadsheet.IWorksheet;
using IWorksheets = GrapeCity.Spreadsheet.ISheets;
using IName = GrapeCity.Spreadsheet.IName;
using ReferenceStyle = GrapeCity.Spreadsheet.ReferenceStyle;
using FilterOptions = GrapeCity.Spreadsheet.FilterOptions;
using FilterScopes = GrapeCity.Spreadsheet.FilterScopes;
using Expression = GrapeCity.CalcEngine.Expression;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs.NameManager
{
	/// <summary>
	/// NameManagerControl.xaml の相互作用ロジック
	/// </summary>
	internal partial class NameManagerControl : UserControl, IDialogControl, INotifyPropertyChanged
	{
		#region fields
		/// <summary>
		/// Spreadsheet control whose workbook supplies every name and table shown; it is set only
		/// by the constructor that takes it.
		/// </summary>
		private BelnoRex _spread;
		/// <summary>
		/// Hosting dialog, set in AttachToDialogWindow; it must be set before reference editing,
		/// editing or creating names touch it.
		/// </summary>
		private ModelessWindow _modelessWindow;
		/// <summary>
		/// Rows bound to the list view. GetNames clears and refills this instance, while OrderBy
		/// swaps in a new sorted instance and rebinds it.
		/// </summary>
		private ObservableCollection<NameInfoPackage> _currentListNames;
		/// <summary>
		/// Name whose reference is shown in fsRefer for editing; ResetFormulaSelection sets it for
		/// a single selected defined name, and UpdateDefinedName throws when it is null.
		/// </summary>
		private IName _definedName;
		/// <summary>
		/// Chooses which kinds of rows GetNames includes: defined names only, tables only, or both.
		/// </summary>
		internal enum FilterType
		{
			Name,
			Table,
			All
		}

		/// <summary>
		/// One list row: a snapshot of a name or table with its display text; only Formula is
		/// recomputed later, by ReloadFormula.
		/// </summary>
		public class NameInfoPackage : IEquatable<NameInfoPackage>
		{
			public NameInfoPackage(string name, string formula, string scope, string comment, bool isWorkbookScrope, bool isDefinedName = true)
			{
				this.Name = name;
				this.Formula = formula;
				this.Scope = scope;
				this.Comment = comment;
				this.IsWorkbookScope = isWorkbookScrope;
				this.IsDefinedName = isDefinedName;
			}

			public string Name { get; private set; }
			public string Formula { get; private set; }
			public string Scope { get; private set; }
			public string Comment { get; private set; }

			public bool IsWorkbookScope { get; set; }

			public bool IsDefinedName { get; private set; }

			/// <summary>
			/// Picks the row icon by kind: defined names get one image, table rows the other.
			/// </summary>
			public BitmapImage Image
			{
				get
				{
					if (IsDefinedName)
						return NAMED_IMAGE;
					else
						return TABLE_IMAGE;
				}
			}

			/// <summary>
			/// Each read builds a new BitmapImage from the pack resource, so every access returns
			/// its own instance.
			/// </summary>
			static BitmapImage NAMED_IMAGE
			{
				get { return new BitmapImage(new Uri("pack://application:,,,/GrapeCity.Wpf.SpreadSheet;component/Res/Dialogs/NameManager/DefinedName.png", UriKind.Absolute)); }
			}
			static BitmapImage TABLE_IMAGE
			{
				get { return new BitmapImage(new Uri("pack://application:,,,/GrapeCity.Wpf.SpreadSheet;component/Res/Dialogs/NameManager/TableNameIcon.png", UriKind.Absolute)); }
			}

			/// <summary>
			/// Recomputes Formula for defined-name rows only; table rows keep the text they were
			/// created with. A workbook-scoped name is looked up by name alone, a sheet-scoped one
			/// in the scope of the workbook's active sheet; when the lookup finds nothing, Formula
			/// stays unchanged.
			/// </summary>
			internal void ReloadFormula(Spreadsheet.Workbook workbook, int contextRow, int contextCol)
			{
				if (this.IsDefinedName)
				{
					IName iname = null;
					if (this.IsWorkbookScope)
						iname = workbook.Names[this.Name];
					else
						iname = workbook.Names[this.Name, (IWorksheet)workbook.ActiveSheet];
					if (iname != null)
					{
						// R1C1 text does not depend on position, but A1 text is written relative
						// to contextRow and contextCol, so the same name can show different text
						// for different active cells.
						var refStyle = workbook.WorkbookSet.CalculationEngine.ReferenceStyle;
						if (refStyle == Spreadsheet.ReferenceStyle.R1C1)
							this.Formula = "=" + iname.RefersToR1C1;
						else
							this.Formula = "=" + iname.GetRefersTo(contextRow, contextCol);
					}
				}
			}

			/// <summary>
			/// Value equality over all six properties; null gives false. Because the class
			/// implements IEquatable, the collection methods Remove and IndexOf also use this
			/// comparison, so they match any row with equal values.
			/// </summary>
			public bool Equals(NameInfoPackage other)
			{
				if (other == null) return false;
				return this.Name == other.Name
					&& this.Formula == other.Formula
					&& this.Scope == other.Scope
					&& this.Comment == other.Comment
					&& this.IsWorkbookScope == other.IsWorkbookScope
					&& this.IsDefinedName == other.IsDefinedName;
			}
		}

		/// <summary>
		/// Stored in each filter menu item's Tag by InitResource and read back by MenuItem_Click to
		/// decide which options to uncheck; NoFilter clears them all.
		/// </summary>
		public enum NameFilterFlag
		{
			NoFilter = 0,
			FilterWithWorkbook,
			FilterWithWorksheet,
			FilterWithError,
			FilterWithoutError,
			FilterDefinedName,
			FilterTableName,
		}
		/// <summary>
		/// Column the list can be sorted by; None leaves the current order as it is.
		/// </summary>
		enum NameManagerOrderBy
		{
			None = 0,
			Name,
			RefersTo,
			Scope,
			Comment
		}

		enum NameManagerOrderDirection
		{
			ASC = 0,
			DESC,
		}

		/// <summary>
		/// Index of the row whose name is being edited, -1 before any edit; UpdateListViewNames
		/// overwrites this slot, so it must point at the row opened in EditName or edited in the
		/// reference box.
		/// </summary>
		int _editingNameIndex = -1;

		/// <summary>
		/// Scope text for workbook-scoped names and for every table row; InitResource replaces the
		/// default with the localized string.
		/// </summary>
		string WOOKBOOK_TEXT = "Workbook";

		/// <summary>
		/// Sort state kept between refreshes: header clicks change it and UpdateNameList reapplies
		/// it. The default is Name ascending, because ASC is the enum's zero value.
		/// </summary>
		NameManagerOrderBy _lastOrderColumn = NameManagerOrderBy.Name;
		NameManagerOrderDirection _lastOrderDirection;
		#endregion

		#region NameManagerControl
		/// <summary>
		/// Name manager control's constructor.
		/// </summary>
		public NameManagerControl(BelnoRex spread)
			: this()
		{
			// Remembers which sheet was active when the dialog opened; many handlers reactivate
			// this sheet after they run.
			this._spread = spread;
			this.activeSheetIndex = ((Spreadsheet.Workbook)_spread.Workbook).ActiveSheetIndex;
		}

		private int activeSheetIndex = 0;
		private bool _isDirty = false;

		/// <summary>
		/// True while fsRefer holds a reference edit that is not yet committed; the setter raises
		/// PropertyChanged so bindings can follow it.
		/// </summary>
		public bool IsDirty
		{
			get { return _isDirty; }
			set
			{
				_isDirty = value;
				this.NotifyChange("IsDirty");
			}
		}

		public NameManagerControl()
		{
			// The control is its own DataContext, so XAML bindings resolve against its properties.
			this.DataContext = this;
			InitializeComponent();
			InitResource();

			// The filter menu opens below the button; btnFilter_Click opens it in code, and
			// btnFilter_ContextMenuOpening stops the default right-click opening.
			btnFilter.ContextMenu.PlacementTarget = btnFilter;
			btnFilter.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;

			fsRefer.IsAppendingMode = true;
			fsRefer.FormulaAsRelative = false;
			fsRefer.IncludeReferenceSource = true;
			// This key handler catches Enter and Escape while an edit is pending.
			fsRefer.FormulaTextBox.PreviewKeyDown += FormulaTextBox_PreviewKeyDown;
			Loaded += this.NameManagerControl_Loaded;

			// Containers are created only after ItemsSource changes, so button states and
			// double-click handlers are updated when generation finishes.
			listViewNames.ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;
			listViewNames.SelectionChanged += ListViewNames_SelectionChanged;
			// Starts with an empty collection so GetNames can clear it before the first load.
			_currentListNames = new ObservableCollection<NameInfoPackage>();
			this.fsRefer.IncludeStructureObjectReference = true;
		}

		/// <summary>
		/// Acts only while an edit is pending. Enter commits: on success focus returns to the
		/// selected row, on failure the reference text is selected again. Escape stops reference
		/// selection on the spreadsheet and reloads the stored reference. Both keys are marked
		/// handled; after any key the original sheet is reactivated.
		/// </summary>
		private void FormulaTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (this.IsDirty)
			{
				switch (e.Key)
				{
					case Key.Return:
						if (ExecuteUpdateDefinedName())
						{
							RefocusSelectingName();
						}
						else
						{
							RefocusFormulaSelection();
						}

						e.Handled = true;
						break;

					case Key.Escape:
						this._modelessWindow.StopSelecting();
						ExecuteResetDefinedName();
						RefocusSelectingName();

						e.Handled = true;
						break;
				}
			}
			this._spread.Workbook.Worksheets[activeSheetIndex].Activate();
		}

		private void NameManagerControl_Loaded(object sender, RoutedEventArgs e)
		{
			// Loads all names with no filter; selecting the first row raises SelectionChanged,
			// which fills the reference box.
			UpdateNameList(FilterOptions.All, FilterScopes.Both, FilterType.All);
			if (this.listViewNames.Items.Count > 0)
			{
				this.listViewNames.SelectedIndex = 0;
				this.listViewNames.Focus();
			}
		}

		/// <summary>
		/// Null when no row is selected.
		/// </summary>
		private NameInfoPackage SelectedNameInfoPack
		{
			get
			{
				return this.listViewNames.SelectedItem as NameInfoPackage;
			}
		}
		#endregion


		#region resource & helper
		static System.Resources.ResourceManager ResourceNameManager
		{
			get { return UI.ResourceManagers.NameManager; }
		}

		/// <summary>
		/// These header strings are also the column header contents; listViewNames_Click compares
		/// header text against them to choose the sort column.
		/// </summary>
		public static string HeaderText_Name { get { return ResourceNameManager.GetString("DefineNameDialog_Name"); } }

		public static string HeaderText_RefersTo { get { return ResourceNameManager.GetString("DefineNameDialog_RefersTo"); } }

		public static string HeaderText_Scope { get { return ResourceNameManager.GetString("DefineNameDialog_Scope"); } }

		public static string HeaderText_Comment { get { return ResourceNameManager.GetString("DefineNameDialog_Comment"); } }

		#endregion

		#region Implement ICustomEditFormDialogControl
		public ICommand Command { get; set; }

		/// <summary>
		/// Tells the host whether any name was added, changed or deleted. The setter unboxes to
		/// bool, so assigning null throws NullReferenceException and any other type throws
		/// InvalidCastException.
		/// </summary>
		public object Value { get { return _isDataChanged; } set { _isDataChanged = (bool)value; } }

		/// <summary>
		/// Always succeeds: changes are written to the workbook as each action happens, not when
		/// the dialog is confirmed.
		/// </summary>
		public bool ValidateValue()
		{
			return true;
		}

		public bool Execute()
		{
			return true;
		}

		public void OnClosing()
		{
			this._spread.Workbook.Worksheets[activeSheetIndex].Activate();
		}

		public void OnShown()
		{

		}
		#endregion

		#region Implemetnt IDialogControl
		/// <summary>
		/// Expects a ModelessWindow: it hides OK, relabels Cancel as Close, hooks closing and text
		/// edits, and fixes a resizable 580 by 380 minimum size.
		/// </summary>
		public void AttachToDialogWindow(DesignerDialogBase dialog)
		{
			ModelessWindow modelessWindow = dialog as ModelessWindow;
			modelessWindow.buttonOk.Visibility = System.Windows.Visibility.Collapsed;
			modelessWindow.buttonCancel.Content = UI.ResourceManagers.ResourceStrings.GetString("Close_Content");
			modelessWindow.Closing += ContainingWindow_Closing;
			modelessWindow.TextModified += NameManagerControl_TextModified;
			this._modelessWindow = modelessWindow;
			dialog.Title = ResourceNameManager.GetString("NameManager_Form_Title");
			dialog.Width = dialog.MinWidth = 580;
			dialog.Height = dialog.MinHeight = 380;
			dialog.SizeToContent = SizeToContent.Manual;
			dialog.ResizeMode = ResizeMode.CanResizeWithGrip;
		}

		/// <summary>
		/// Cancels the close when a pending edit cannot be committed; nothing is checked if another
		/// handler has already cancelled.
		/// </summary>
		void ContainingWindow_Closing(object sender, CancelEventArgs e)
		{
			if (sender is ModelessWindow && !e.Cancel)
			{
				if (!CheckDataChanged())
				{
					e.Cancel = true;
				}
			}
		}

		/// <summary>
		/// Set when a name is added, deleted, or edited to a different value; exposed through Value
		/// and not reset anywhere in this file.
		/// </summary>
		bool _isDataChanged = false;
		/// <summary>
		/// Returns true when the caller may go on. With no pending edit it returns true at once.
		/// Otherwise it asks Yes/No: Yes commits, and a failed commit refocuses the reference and
		/// returns false; No discards the edit and returns true.
		/// </summary>
		bool CheckDataChanged()
		{
			if (this.IsDirty)
			{
				this._spread.Workbook.Worksheets[activeSheetIndex].Activate();
				var result = System.Windows.MessageBox.Show(ResourceNameManager.GetString("NameManager_Close_Confirm_Msg"),
					UI.ResourceManagers.Constants.DefaultDialogTitle,
					MessageBoxButton.YesNo,
					MessageBoxImage.Information);
				if (result == MessageBoxResult.Yes)
				{
					if (!ExecuteUpdateDefinedName())
					{
						RefocusFormulaSelection();
						return false;
					}
				}
				else
				{
					ExecuteResetDefinedName();
				}
			}
			return true;
		}

		private void RefocusFormulaSelection()
		{
			this.fsRefer.Focus();
			this.fsRefer.FormulaTextBox.SelectAll();
		}

		/// <summary>
		/// IsDirty stays true when the commit fails, so the edit remains pending and the next
		/// prompt will ask again.
		/// </summary>
		private bool ExecuteUpdateDefinedName()
		{
			IsDirty = !UpdateDefinedName();
			return !IsDirty;
		}

		/// <summary>
		/// The text is reloaded before the flag is cleared, so the reload itself leaves no pending
		/// edit.
		/// </summary>
		private void ExecuteResetDefinedName()
		{
			this.ResetFormulaSelection();
			IsDirty = false;
		}

		/// <summary>
		/// Writes fsRefer's text into _definedName and throws InvalidOperationException when no
		/// name is loaded. In A1 style, SetRefersTo both checks and stores the text relative to the
		/// active cell. In R1C1 style the text is first parsed against the active sheet, and the
		/// context is exited on both paths before the value is assigned. Success refreshes the row
		/// and repaints; failure shows a warning and selects the text.
		/// </summary>
		bool UpdateDefinedName()
		{
			var workbook = this._spread.WorkbookInternal;
			var refStyle = workbook.WorkbookSet.CalculationEngine.ReferenceStyle;
			var isCorrectFormula = false;

			if (this._definedName == null)
				throw new InvalidOperationException();
			else
			{
				if (refStyle == ReferenceStyle.A1)
				{
					if (this._definedName.SetRefersTo(this.ContextRow, this.ContextCol, this.fsRefer.Text))
					{
						isCorrectFormula = true;
					}
				}
				else
				{
					var engine = workbook.FormulaEngine;
					engine.EnterContext((IReferenceSource)workbook.ActiveSheet, 0, 0, false/*cannot resolve table in this context*/);
					Expression expression;
					if (engine.Parse(this.fsRefer.Text, out expression, true))
					{
						engine.ExitContext();
						this._definedName.RefersToR1C1 = this.fsRefer.Text;
						isCorrectFormula = true;
					}
					else
						engine.ExitContext();
				}
			}

			if (isCorrectFormula)
			{
				UpdateListViewNames(this._definedName);
				this._spread.Invalidate(false, false);
				return true;
			}

			MessageBox.Show(ResourceNameManager.GetString("NameManager_InvalidRefersTo"),
				UI.ResourceManagers.Constants.DefaultDialogTitle,
				MessageBoxButton.OK,
				MessageBoxImage.Warning);
			this.fsRefer.Focus();
			this.fsRefer.SelectAll();
			return false;
		}

		/// <summary>
		/// With exactly one row selected, Edit is enabled. A defined name is looked up by its
		/// scope, where Scope holds the sheet name; its reference is shown for editing, it becomes
		/// _definedName, and Delete is enabled. A table shows its stored formula read-only, with
		/// Delete disabled. Both return early. With zero or several rows, Edit is disabled, Delete
		/// follows whether anything is selected, and the box is cleared.
		/// </summary>
		private void ResetFormulaSelection()
		{
			if (listViewNames.SelectedItems.Count == 1)
			{
				this.btnEdit.IsEnabled = true;

				NameInfoPackage package = listViewNames.SelectedItems[0] as NameInfoPackage;

				if (package != null)
				{
					if (package.IsDefinedName)
					{
						IName iname;
						if (package.IsWorkbookScope)
							iname = _spread.WorkbookInternal.Names[package.Name];
						else
							iname = ((IWorksheet)_spread.WorkbookInternal.Sheets[package.Scope]).Names[package.Name];

						var refStyle = _spread.WorkbookInternal.WorkbookSet.CalculationEngine.ReferenceStyle;
						var cellRef = new Spreadsheet.CellReference(ContextRow, ContextCol);
						if (iname != null)
						{
							if (refStyle == ReferenceStyle.R1C1)
								this.fsRefer.Text = "=" + iname.RefersToR1C1;
							else
								this.fsRefer.Text = "=" + iname.GetRefersTo(cellRef.Row, cellRef.Column);

							this.fsRefer.IsEnabled = true;
							this.lblReferTo.IsEnabled = true;

							this._definedName = iname;

							this.btnDelete.IsEnabled = true;
						}
					}
					else
					{
						this.fsRefer.IsEnabled = false;
						this.lblReferTo.IsEnabled = false;
						this.fsRefer.Text = package.Formula;

						this.btnDelete.IsEnabled = false;
					}
					return;
				}
			}
			else
			{
				this.btnEdit.IsEnabled = false;
				this.btnDelete.IsEnabled = (this.listViewNames.SelectedItem != null);
			}

			this.fsRefer.Text = string.Empty;
			this.fsRefer.IsEnabled = false;
			this.lblReferTo.IsEnabled = false;
			this._definedName = null;
		}

		/// <summary>
		/// Marks an edit pending unless the window is ignoring text events, and records which row
		/// it belongs to.
		/// </summary>
		private void NameManagerControl_TextModified(object sender, EventArgs e)
		{
			var dialog = sender as ModelessWindow;
			if (dialog != null && !dialog.IsIgnoreTextModifiedEvents)
			{
				this.IsDirty = true;
				this._editingNameIndex = this.listViewNames.SelectedIndex;
			}
		}

		#endregion

		#region INotifyPropertyChanged

		private void NotifyChange(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		#endregion

		#region private methods

		/// <summary>
		/// Initial all resource.
		/// </summary>
		private void InitResource()
		{
			// Loads localized text and tags each filter item with the NameFilterFlag that
			// MenuItem_Click reads back.
			this.WOOKBOOK_TEXT = UI.ResourceManagers.NameManager.GetString("NameManager_Workbook_Text");
			this.btnNew.Content = UI.ResourceManagers.NameManager.GetString("NameManager_New");
			this.btnEdit.Content = UI.ResourceManagers.NameManager.GetString("NameManager_Edit");
			this.btnDelete.Content = UI.ResourceManagers.NameManager.GetString("NameManager_Delete");
			this.btnFilterAccessText.Text = UI.ResourceManagers.NameManager.GetString("NameManager_Filter");

			this.mnuClearFilter.Header = UI.ResourceManagers.NameManager.GetString("NameManager_ClearFilter");
			this.mnuToWorksheet.Header = UI.ResourceManagers.NameManager.GetString("NameManager_NameScopedToWorksheet");
			this.mnuToWorkbook.Header = UI.ResourceManagers.NameManager.GetString("NameManager_NameScopedToWorkbook");
			this.mnuWithErrors.Header = UI.ResourceManagers.NameManager.GetString("NameManager_NameWithErrors");
			this.mnuWithoutErrors.Header = UI.ResourceManagers.NameManager.GetString("NameManager_NameWithoutErrors");

			var cap = UI.ResourceManagers.DefineNameControl.GetString("DefineNameControl.Label.Refer");
			this.lblReferTo.Content = UI.ResourceManagers.DefineNameControl.GetString("DefineNameControl.Label.Refer");
			// Makes the label's access key move focus to the reference box.
			this.lblReferTo.Target = this.fsRefer;

			this.mnuDefinedNames.Header = UI.ResourceManagers.NameManager.GetString("NameManager_NameDefinedName");
			this.mnuTableNames.Header = UI.ResourceManagers.NameManager.GetString("NameManager_NameTableName");

			this.mnuDefinedNames.Tag = NameFilterFlag.FilterDefinedName;
			this.mnuTableNames.Tag = NameFilterFlag.FilterTableName;
			this.mnuClearFilter.Tag = NameFilterFlag.NoFilter;
			this.mnuToWorksheet.Tag = NameFilterFlag.FilterWithWorksheet;
			this.mnuToWorkbook.Tag = NameFilterFlag.FilterWithWorkbook;
			this.mnuWithErrors.Tag = NameFilterFlag.FilterWithError;
			this.mnuWithoutErrors.Tag = NameFilterFlag.FilterWithoutError;
		}

		/// <summary>
		/// True when any selected row is a defined name; tables cannot be deleted here, so the
		/// Delete key ignores selections made only of tables.
		/// </summary>
		private bool HasDefinedNameSelected()
		{
			int selectedOneCount = (this.listViewNames.SelectedItems != null) ? this.listViewNames.SelectedItems.Count : 0;
			for (int i = 0; i < selectedOneCount; i++)
			{
				var pack = (NameInfoPackage)this.listViewNames.SelectedItems[i];
				if (pack.IsDefinedName)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Click the delete button.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnDelete_Click(object sender, RoutedEventArgs e)
		{
			// Asks for confirmation; a single selection names the item, several get a general
			// message. Deletions run between BeginUpdate and EndUpdate on the workbook set. The
			// key handler also calls this method with null arguments.
			if (0 < this.listViewNames.SelectedItems.Count)
			{
				string message;
				if ((1 == this.listViewNames.SelectedItems.Count) && (null != this.SelectedNameInfoPack))
				{
					message = string.Format(UI.ResourceManagers.NameManager.GetString("NameManager_Delete_Confirm_Msg"), this.SelectedNameInfoPack.Name);
				}
				else
				{
					message = UI.ResourceManagers.NameManager.GetString("NameManager_DeleteMulti_Confirm_Msg");
				}
				var result = System.Windows.MessageBox.Show(message,
					UI.ResourceManagers.Constants.DefaultDialogTitle,
					MessageBoxButton.OKCancel,
					MessageBoxImage.Warning);
				if (result == MessageBoxResult.OK)
				{
					if (null != this._spread)
					{
						this._spread.WorkbookInternal.WorkbookSet.BeginUpdate();
					}
					
					// Selected rows are copied first, because DeleteName removes rows from the
					// bound list and that changes SelectedItems during the loop.
					var selectedCount = this.listViewNames.SelectedItems.Count;
					NameInfoPackage[] packages = new NameInfoPackage[selectedCount];
					for (int i = 0; i < selectedCount; ++i)
					{
						packages[i] = (NameInfoPackage)this.listViewNames.SelectedItems[i];
					}

					bool isDeleted = false;
					foreach (var package in packages)
					{
						if (package.IsDefinedName)
						{
							DeleteName(package);
							isDeleted = true;
						}
					}

					if (isDeleted)
					{
						// Rebuilds the list with the checked filters, only when at least one name
						// was deleted; table rows are skipped.
						UpdateNames();

						if (_currentListNames.Count > 0)
							this.listViewNames.Focus();

						this._spread?.Invalidate(false, false);
					} 
					if (null != this._spread)
					{
						this._spread.WorkbookInternal.WorkbookSet.EndUpdate();
					}
				}
			}
			this._spread.Workbook.Worksheets[activeSheetIndex].Activate();
		}

		/// <summary>
		/// Edit the clicked name.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnEdit_Click(object sender, RoutedEventArgs e)
		{
			// A pending reference edit is resolved first; if its commit fails, the editor is not
			// opened.
			if (CheckDataChanged())
				EditName();
			this._spread.Workbook.Worksheets[activeSheetIndex].Activate();
		}

		/// <summary>
		/// Double-click an item in the list view will cause the execution of edit.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Container_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// Only a plain left double-click opens the editor.
			if ((e.LeftButton == MouseButtonState.Pressed) && (e.RightButton == MouseButtonState.Released))
			{
				EditName();
			}
		}

		private void listViewNames_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			switch (e.Key)
			{
				// Enter edits only when exactly one row is selected; Delete deletes only when a
				// defined name is among the selected rows.
				case Key.Return:
					if (1 == this.listViewNames.SelectedItems.Count)
					{
						e.Handled = true;
						EditName();
					}
					break;
				case Key.Delete:
					if (HasDefinedNameSelected())
					{
						btnDelete_Click(null, null);
					}
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Row of the active cell, or 0 with no active sheet or cell; together with ContextCol it
		/// is the base for relative A1 text and for SetRefersTo.
		/// </summary>
		int ContextRow
		{
			get
			{
				if (_spread.WorkbookInternal.ActiveSheet == null || _spread.WorkbookInternal.ActiveSheet.ActiveCell == null)
					return 0;
				return _spread.WorkbookInternal.ActiveSheet.ActiveCell.Row;
			}
		}

		int ContextCol
		{
			get
			{
				if (_spread.WorkbookInternal.ActiveSheet == null || _spread.WorkbookInternal.ActiveSheet.ActiveCell == null)
					return 0;
				return _spread.WorkbookInternal.ActiveSheet.ActiveCell.Column;
			}
		}

		/// <summary>
		/// Records the row index for UpdateListViewNames, then resolves the workbook object: an
		/// IName by its scope, or a table through GetTableByName. It hides this dialog, clears
		/// formula-selection marks and opens the edit form with the row as its Value;
		/// EditName_OnClosed brings the manager back.
		/// </summary>
		private void EditName()
		{
			NameInfoPackage package = this.SelectedNameInfoPack;
			_editingNameIndex = this.listViewNames.SelectedIndex;

			if (package != null)
			{
				object name;
				if (package.IsDefinedName)
				{
					if (package.IsWorkbookScope)
						name = _spread.WorkbookInternal.Names[package.Name];
					else
						name = ((IWorksheet)_spread.WorkbookInternal.Sheets[package.Scope]).Names[package.Name];
				}
				else
				{
					name = GetTableByName(_spread.WorkbookInternal, package.Name);
				}

				_modelessWindow.RestoreWindowHitTest();
				HideParentDialog();
				this._spread.FormulaSelectionFeauture.ClearFormulaSelectionItems();
				var defineNameForm = BuiltInDialogs.DefinedNameForm(_spread, name, new Spreadsheet.CellReference(ContextRow, ContextCol), _spread.WorkbookInternal.ActiveSheet.Selection);
				if (defineNameForm != null)
				{
					defineNameForm.Value = package;
					((Window)defineNameForm).Closed += new EventHandler(EditName_OnClosed);
					defineNameForm.Show(double.NaN, double.NaN);
				}
			}
		}

		/// <summary>
		/// get named table
		/// </summary>
		/// <param name="workbook"></param>
		/// <param name="tableName"></param>
		/// <returns>table(or null)</returns>
		internal static Spreadsheet.ITable GetTableByName(Spreadsheet.Workbook workbook, string tableName)
		{
			var sheets = workbook.Sheets;
			{
				var count = sheets.Count;
				for (int i = 0; i < count; ++i)
				{
					Spreadsheet.ITable table;
					if (null != (table = ((IWorksheet)sheets[i]).Tables[tableName]))
					{
						return table;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Like EditName, but opens the new-name dialog with an empty cell reference;
		/// NewName_OnClosed brings the manager back.
		/// </summary>
		private void NewName()
		{
			_modelessWindow.RestoreWindowHitTest();
			HideParentDialog();
			var newDialog = BuiltInDialogs.DefinedName(_spread, null, Spreadsheet.CellReference.Empty, _spread.WorkbookInternal.ActiveSheet.Selection);
			if (newDialog != null)
			{
				((Window)newDialog).Closed += new EventHandler(NewName_OnClosed);
				newDialog.Show(double.NaN, double.NaN);
			}
		}

		/// <summary>
		/// On OK with a result, the edited row is replaced; the list is then re-sorted by the last
		/// column, the window is shown again and the selected row's container, if realized, gets
		/// focus.
		/// </summary>
		private void EditName_OnClosed(object sender, EventArgs e)
		{
			var dialog = sender as ModelessWindow;
			this._spread.Workbook.Worksheets[activeSheetIndex].Activate();
			if (dialog != null && dialog.IsOkay && dialog.DialogControl.Value != null)
			{
				UpdateListViewNames(dialog.DialogControl.Value);
			}
			this.listViewNames.Focus();
			this.OrderBy(NameManagerOrderBy.None, true);
			this._modelessWindow.CacheWindowHitTest();
			this.ShowParentDialog();
			int index = this.listViewNames.SelectedIndex;
			if (index >= 0)
			{
				var item = this.listViewNames.ItemContainerGenerator.ContainerFromIndex(index) as UIElement;
				if (item != null)
				{
					item.Focus();
				}
			}
		}

		/// <summary>
		/// Builds a fresh row from the returned IName, or from an ITable whose formula comes from
		/// UnParseTableRange. A result that differs from the selected row marks the data changed.
		/// The row at _editingNameIndex is overwritten, for example slot 2 after editing the third
		/// row; ReloadNames then recomputes all defined-name formulas, and the new row is selected.
		/// </summary>
		private void UpdateListViewNames(object objectName)
		{
			NameInfoPackage package = null;
			if (objectName is IName)
			{
				package = GetNameInfoPackage((IName)objectName);
			}
			else if (objectName is ITable)
			{
				var tableName = (ITable)objectName;
				string formulaText = "=" + UnParseTableRange(tableName, _spread.WorkbookInternal.WorkbookSet.CalculationEngine.ReferenceStyle);
				package = new NameInfoPackage(tableName.Name, formulaText, WOOKBOOK_TEXT, "", true, false);
			}

			if (!package.Equals(this.SelectedNameInfoPack))
				_isDataChanged = true;

			this.listViewNames.SelectedIndex = _editingNameIndex;
			_currentListNames[this.listViewNames.SelectedIndex] = package;
			ReloadNames();
			this.listViewNames.SelectedItem = package;
		}

		/// <summary>
		/// On OK with a result, the list is rebuilt with the checked filters and the new name's row
		/// is selected; the Closed handler is then removed.
		/// </summary>
		private void NewName_OnClosed(object sender, EventArgs e)
		{
			var dialog = sender as ModelessWindow;
			if (dialog != null && dialog.IsOkay && dialog.DialogControl.Value != null)
			{
				this.UpdateNames();
				this.listViewNames.SelectedItem = GetNameInfoPackage((IName)dialog.DialogControl.Value);
				this._isDataChanged = true;
			}

			((Window)sender).Closed -= new EventHandler(NewName_OnClosed);

			int index = this.listViewNames.SelectedIndex;
			_modelessWindow.CacheWindowHitTest();
			this._modelessWindow.Show();

			if (index >= 0)
			{
				var item = this.listViewNames.ItemContainerGenerator.ContainerFromIndex(index) as UIElement;
				if (item != null)
				{
					// Setting the index to -1 and back forces SelectionChanged, which would not
					// fire for the same index, so the reference box reloads for this row.
					this.listViewNames.SelectedIndex = -1;
					this.listViewNames.SelectedIndex = index;
					item.Focus();
				}
			}
		}

		/// <summary>
		/// Only defined names are removed from the workbook, then from the list; Remove drops the
		/// first row whose values are equal.
		/// </summary>
		private void DeleteName(NameInfoPackage selectedNameInfoPack)
		{
			if (selectedNameInfoPack.IsDefinedName)
			{
				RemoveName(selectedNameInfoPack);
				_currentListNames.Remove(selectedNameInfoPack);
			}
		}

		/// <summary>
		/// Looks up the name by its scope and deletes it; a name that is no longer found is ignored
		/// and does not mark the data changed.
		/// </summary>
		private void RemoveName(NameInfoPackage nameInfo)
		{
			if (nameInfo == null) return;
			IName iname = null;
			if (nameInfo.IsWorkbookScope)
				iname = _spread.WorkbookInternal.Names[nameInfo.Name];
			else
				iname = ((IWorksheet)_spread.WorkbookInternal.Sheets[nameInfo.Scope]).Names[nameInfo.Name];
			if (iname != null)
			{
				iname.Delete();
				this._isDataChanged = true;
			}
		}

		/// <summary>
		/// Returns null for a null name. The formula gets a leading "="; Scope is the owning
		/// sheet's name or WOOKBOOK_TEXT, and a name with no worksheet counts as workbook-scoped.
		/// </summary>
		private NameInfoPackage GetNameInfoPackage(IName iName, bool isDefinedName = true)
		{
			if (iName == null) return null;
			var refStyle = _spread.WorkbookInternal.WorkbookSet.CalculationEngine.ReferenceStyle;
			string formulaText;
			if (refStyle == ReferenceStyle.R1C1)
				formulaText = "=" + iName.RefersToR1C1;
			else
				formulaText = "=" + iName.GetRefersTo(ContextRow, ContextCol);

			return new NameInfoPackage(iName.Name,
				formulaText,
				iName.Worksheet != null ? iName.Worksheet.Name : this.WOOKBOOK_TEXT,
				iName.Comment,
				iName.Worksheet == null
				, isDefinedName);
		}

		/// <summary>
		/// Prefixes a selected range's formula text with the active sheet name. The name stays bare
		/// if it starts with a letter or underscore and continues with letters, digits or
		/// underscores; otherwise it is quoted and inner apostrophes are doubled. For example,
		/// "Sheet 1" gives 'Sheet 1'! and "Q1's" gives 'Q1''s'!. Each pass overwrites the result,
		/// so the last range wins, and an empty selection gives "".
		/// </summary>
		private string GenerateFormulaFromSelection()
		{
			string generatedFormula = "";
			if (_spread.Workbook.ActiveSheet.Selection != null && _spread.Workbook.ActiveSheet.Selection.Count > 0)
			{
				for (int i = 0; i < _spread.Workbook.ActiveSheet.Selection.Count; i++)
				{
					IRange range = _spread.Workbook.ActiveSheet.Selection[i];

					string regionName = ((Spreadsheet.ISheet)this._spread.Workbook.ActiveSheet).Name;
					bool isBadSheetName = !Char.IsLetter(regionName[0]) && regionName[0] != '_';
					for (int index = 1; isBadSheetName == false && index < regionName.Length; index++)
					{
						isBadSheetName = !char.IsLetterOrDigit(regionName[index]) && regionName[index] != '_';
					}
					if (isBadSheetName)
					{
						regionName = regionName.Replace("'", "''");
						regionName = "'" + regionName + "'";
					}

					generatedFormula = regionName + "!" + range.Formula;

				}
			}
			return generatedFormula;
		}

		private void HideParentDialog()
		{
			// Finds the nearest ModelessWindow among the visual ancestors; when there is none,
			// nothing happens.
			ModelessWindow control = SpreadsheetHelper.FindFirstVisualParent<ModelessWindow>(this, null);
			if (control != null)
			{
				control.Hide();
			}
		}

		private void ShowParentDialog()
		{
			ModelessWindow control = SpreadsheetHelper.FindFirstVisualParent<ModelessWindow>(this, null);
			if (control != null)
			{
				control.Show();
			}
		}


		private void btnNew_Click(object sender, RoutedEventArgs e)
		{
			if (CheckDataChanged())
				NewName();
			this._spread.Workbook.Worksheets[activeSheetIndex].Activate();
		}

		private void btnFilter_Click(object sender, RoutedEventArgs e)
		{
			// The menu opens only after a pending edit is resolved.
			if (CheckDataChanged())
				this.btnFilter.ContextMenu.IsOpen = true;
			this._spread.Workbook.Worksheets[activeSheetIndex].Activate();
		}

		private void btnFilter_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			// Stops right-click from opening the filter menu; only the button click opens it.
			e.Handled = true;
		}

		[Obfuscation(Exclude = true)]
		private void MenuItem_Click(object sender, RoutedEventArgs e)
		{
			// Toggles the clicked item and unchecks its partner, since workbook/worksheet,
			// with/without errors and names/tables are each exclusive pairs. For example, checking
			// workbook scope while worksheet scope is checked unchecks the latter. NoFilter, or an
			// item with no tag, unchecks all six; the list is then rebuilt and the previous
			// selection restored if found.
			MenuItem menuItem = (MenuItem)sender;
			if (menuItem != null)
			{
				var selectedname = this.listViewNames.SelectedItem;
				menuItem.IsChecked = !menuItem.IsChecked;

				var nameFlag = NameFilterFlag.NoFilter;
				if (menuItem.Tag != null)
					nameFlag = (NameFilterFlag)menuItem.Tag;
				switch (nameFlag)
				{
					case NameFilterFlag.FilterWithWorksheet:
						this.mnuToWorkbook.IsChecked = false;
						break;
					case NameFilterFlag.FilterWithWorkbook:
						this.mnuToWorksheet.IsChecked = false;
						break;
					case NameFilterFlag.FilterWithError:
						this.mnuWithoutErrors.IsChecked = false;
						break;
					case NameFilterFlag.FilterWithoutError:
						this.mnuWithErrors.IsChecked = false;
						break;
					case NameFilterFlag.FilterDefinedName:
						this.mnuTableNames.IsChecked = false;
						break;
					case NameFilterFlag.FilterTableName:
						this.mnuDefinedNames.IsChecked = false;
						break;
					default:
						this.mnuToWorkbook.IsChecked = false;
						this.mnuToWorksheet.IsChecked = false;
						this.mnuWithoutErrors.IsChecked = false;
						this.mnuWithErrors.IsChecked = false;
						this.mnuDefinedNames.IsChecked = false;
						this.mnuTableNames.IsChecked = false;
						break;
				}

				this.UpdateNames();

				if (selectedname != null)
				{
					listViewNames.SelectedItem = (NameInfoPackage)selectedname;
					_editingNameIndex = listViewNames.SelectedIndex;
					if (_editingNameIndex >= 0)
					{
						var item = this.listViewNames.ItemContainerGenerator.ContainerFromIndex(_editingNameIndex) as ListViewItem;
						if (item != null)
						{
							// Clearing the other selected rows leaves only the restored row
							// selected.
							this.listViewNames.SelectedItems.Clear();
							item.IsSelected = true;
						}
					}
				}
			}
		}

		/// <summary>
		/// Refresh the name list that is the showed items.
		/// </summary>
		private void UpdateNames()
		{
			// Turns the checked menu items into GetNames filters. Nothing checked gives Both, All
			// and All; workbook, without errors and defined names gives Workbook, NoError and
			// Name.
			FilterScopes filterScopes = FilterScopes.Both;
			FilterOptions filterOptions = FilterOptions.All;
			FilterType filterType = FilterType.All;
			if (this.mnuToWorkbook.IsChecked)
				filterScopes = FilterScopes.Workbook;
			else if (this.mnuToWorksheet.IsChecked)
				filterScopes = FilterScopes.Worksheet;

			if (this.mnuWithErrors.IsChecked)
				filterOptions = FilterOptions.Errors;
			else if (this.mnuWithoutErrors.IsChecked)
				filterOptions = FilterOptions.NoError;

			if (this.mnuDefinedNames.IsChecked)
				filterType = FilterType.Name;
			else if (this.mnuTableNames.IsChecked)
				filterType = FilterType.Table;

			this.UpdateNameList(filterOptions, filterScopes, filterType);
		}

		/// <summary>
		/// Runs once containers exist: Edit needs exactly one selected row, Delete needs the
		/// selected row to be a defined name. The selected container is marked, and each realized
		/// container gets one double-click handler, removed then added again so repeated
		/// generations do not stack duplicates.
		/// </summary>
		private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
		{
			if (this.listViewNames.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
			{
				this.btnEdit.IsEnabled = this.listViewNames.SelectedItems.Count == 1;
				NameInfoPackage package = this.listViewNames.SelectedItem as NameInfoPackage;
				if (package != null && package.IsDefinedName)
				{
					this.btnDelete.IsEnabled = package.IsDefinedName;
				}
				else
				{
					this.btnDelete.IsEnabled = false;
				}

				var item = this.listViewNames.ItemContainerGenerator.ContainerFromItem(this.listViewNames.SelectedItem) as ListViewItem;
				if (item != null)
				{
					item.IsSelected = true;
				}

				foreach (NameInfoPackage nameInfo in this.listViewNames.Items)
				{
					item = this.listViewNames.ItemContainerGenerator.ContainerFromItem(nameInfo) as ListViewItem;
					if (item != null)
					{
						item.MouseDoubleClick -= new MouseButtonEventHandler(Container_MouseDoubleClick);
						item.MouseDoubleClick += new MouseButtonEventHandler(Container_MouseDoubleClick);
					}
				}
			}
		}

		/// <summary>
		/// Any selection change discards a pending edit, so callers that must keep it ask
		/// CheckDataChanged before changing the selection.
		/// </summary>
		private void ListViewNames_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			this.ExecuteResetDefinedName();
		}

		/// <summary>
		/// Rebuilds the rows, binds them and reapplies the last sort column and direction.
		/// </summary>
		private void UpdateNameList(FilterOptions filterOptions = FilterOptions.All, FilterScopes filterScopes = FilterScopes.Both, FilterType filterNames = FilterType.All)
		{
			_currentListNames = GetNames(filterOptions, filterScopes, filterNames);
			this.listViewNames.ItemsSource = _currentListNames;
			this.OrderBy(NameManagerOrderBy.None, true);
		}

		/// <summary>
		/// Collects every table from every sheet in sheet order, growing the array by each sheet's
		/// count; sheets with 2, 0 and 3 tables give a size of 2, then 5, filled at 0 to 1 and 2 to
		/// 4.
		/// </summary>
		private ITable[] GetAllTables()
		{
			var result = GrapeCity.CalcEngine.EmptyArray<ITable>.Instance;
			var workbook = this._spread.WorkbookInternal;
			var worksheets = workbook.Sheets;
			for (int pos = 0, j = 0, n = worksheets.Count; pos < n; pos++)
			{
				var worksheet = worksheets[pos] as IWorksheet;
				var tables = worksheet.Tables;
				if (tables.Count > 0)
				{
					var posiNew = j;
					j += tables.Count;
					if (result.Length < j)
					{
						System.Array.Resize(ref result, j);
					}
					for (int i = 0, c = tables.Count; i < c; i++)
					{
						result[posiNew + i] = tables[i];
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Reload names.
		/// </summary>
		private void ReloadNames()
		{
			var workbook = (Spreadsheet.Workbook)_spread.Workbook;
			if (this._currentListNames != null && this._currentListNames.Count > 0)
			{
				for (int i = 0; i < this._currentListNames.Count; i++)
				{
					var package = this._currentListNames[i];
					package.ReloadFormula(workbook, ContextRow, ContextCol);
					this._currentListNames[i] = package;
				}
			}
		}

		private ObservableCollection<NameInfoPackage> GetNames(FilterOptions filterOptions = FilterOptions.All,
			FilterScopes filterScopes = FilterScopes.Both,
			FilterType filterNames = FilterType.All)
		{
			// Clears and refills the shared collection and returns that same instance.
			_currentListNames.Clear();
			var result = this._currentListNames;

			IName[] names = null;
			int nameCount = 0;
			if (filterNames == FilterType.All || filterNames == FilterType.Name)
			{
				names = this._spread.WorkbookInternal.Names.GetNames(filterOptions, filterScopes);
				nameCount = names.Length;
				for (int i = 0; i < nameCount; i++)
				{
					IName item = names[i];
					// Hidden names are not listed.
					if (item.Visible)
					{
						var package = GetNameInfoPackage(item);
						result.Add(package);
					}
				}
			}

			if (filterNames == FilterType.All || filterNames == FilterType.Table)
			{
				// Tables are treated as workbook-scoped and error-free: a worksheet-scope filter
				// or an errors-only filter leaves them out.
				if (filterScopes == FilterScopes.Both || filterScopes == FilterScopes.Workbook)
				{
					if (filterOptions != FilterOptions.Errors)
					{
						var tables = GetAllTables();
						var referenceStyle = this._spread.Workbook.WorkbookSet.CalculationEngine.ReferenceStyle;

						for (var i = 0; i < tables.Length; i++)
						{
							var tableName = tables[i];
							string formulaText = "=" + UnParseTableRange(tableName, referenceStyle);
							var package = new NameInfoPackage(tableName.Name, formulaText, WOOKBOOK_TEXT, "", true, false);
							result.Add(package);
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Formats the table's DataBodyRange as A1 or R1C1 text with the worksheet as reference
		/// source; callers add the leading "=".
		/// </summary>
		internal static string UnParseTableRange(ITable table, ReferenceStyle refStyle)
		{
			var range = table.DataBodyRange;
			var refEx = new RangeReference(range.Row, range.Column, range.Row2, range.Column2);
			StringBuilder stringBuilder = new StringBuilder();
			if (refStyle == ReferenceStyle.A1)
			{
				FormulaEngine.UnparseA1Reference(refEx, stringBuilder, (IReferenceSource)range.Worksheet, null);
			}
			else
			{
				FormulaEngine.UnparseR1C1Reference(refEx, stringBuilder, (IReferenceSource)range.Worksheet, null);
			}

			return stringBuilder.ToString();
		}
		#endregion

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;
		#endregion

		private void listViewNames_Click(object sender, RoutedEventArgs e)
		{
			// Only column header clicks count; a header whose text matches none of the localized
			// titles is ignored.
			var headerClicked = e.OriginalSource as GridViewColumnHeader;
			if (headerClicked != null && headerClicked.Content != null)
			{
				if (headerClicked.Content.ToString() == NameManagerControl.HeaderText_Name)
				{
					this.OrderBy(NameManagerOrderBy.Name);
				}
				else if (headerClicked.Content.ToString() == NameManagerControl.HeaderText_RefersTo)
				{
					this.OrderBy(NameManagerOrderBy.RefersTo);
				}
				else if (headerClicked.Content.ToString() == NameManagerControl.HeaderText_Scope)
				{
					this.OrderBy(NameManagerOrderBy.Scope);
				}
				else if (headerClicked.Content.ToString() == NameManagerControl.HeaderText_Comment)
				{
					this.OrderBy(NameManagerOrderBy.Comment);
				}
			}
		}

		/// <summary>
		/// With useLastValue false, clicking the current column reverses the direction and any
		/// other column sorts ascending; for example, Name ascending becomes descending, then a
		/// Scope click gives Scope ascending. With true, the stored column and direction are
		/// reused. Strings use the default comparer and the sort is stable. The result replaces the
		/// bound collection, and the selection is restored with no other rows selected.
		/// </summary>
		private void OrderBy(NameManagerOrderBy orderBy, bool useLastValue = false)
		{
			object selectedItem = this.listViewNames.SelectedItem;

			if (useLastValue == false)
			{
				if (orderBy == _lastOrderColumn)
				{
					if (_lastOrderDirection == NameManagerOrderDirection.ASC)
						_lastOrderDirection = NameManagerOrderDirection.DESC;
					else
						_lastOrderDirection = NameManagerOrderDirection.ASC;
				}
				else
				{
					_lastOrderColumn = orderBy;
					_lastOrderDirection = NameManagerOrderDirection.ASC;
				}
			}
			else
				orderBy = _lastOrderColumn;

			var list = new List<NameInfoPackage>(this._currentListNames);
			switch (orderBy)
			{
				case NameManagerOrderBy.Name:
					switch (_lastOrderDirection)
					{
						case NameManagerOrderDirection.ASC:
							list = list.OrderBy(m => m.Name).ToList();
							break;
						case NameManagerOrderDirection.DESC:
							list = list.OrderByDescending(m => m.Name).ToList();
							break;
					}
					break;
				case NameManagerOrderBy.RefersTo:
					switch (_lastOrderDirection)
					{
						case NameManagerOrderDirection.ASC:
							list = list.OrderBy(m => m.Formula).ToList();
							break;
						case NameManagerOrderDirection.DESC:
							list = list.OrderByDescending(m => m.Formula).ToList();
							break;
					}
					break;
				case NameManagerOrderBy.Scope:
					switch (_lastOrderDirection)
					{
						case NameManagerOrderDirection.ASC:
							list = list.OrderBy(m => m.Scope).ToList();
							break;
						case NameManagerOrderDirection.DESC:
							list = list.OrderByDescending(m => m.Scope).ToList();
							break;
					}
					break;
				case NameManagerOrderBy.Comment:
					switch (_lastOrderDirection)
					{
						case NameManagerOrderDirection.ASC:
							list = list.OrderBy(m => m.Comment).ToList();
							break;
						case NameManagerOrderDirection.DESC:
							list = list.OrderByDescending(m => m.Comment).ToList();
							break;
					}
					break;
				case NameManagerOrderBy.None:
					break;
				default:
					break;
			}

			this._currentListNames = new ObservableCollection<NameInfoPackage>(list);
			this.listViewNames.ItemsSource = this._currentListNames;
			if (selectedItem != null)
			{
				this.listViewNames.SelectedItem = (NameInfoPackage)selectedItem;
				_editingNameIndex = this.listViewNames.SelectedIndex;
				if (_editingNameIndex >= 0)
				{
					var item = this.listViewNames.ItemContainerGenerator.ContainerFromIndex(_editingNameIndex) as ListViewItem;
					if (item != null)
					{
						this.listViewNames.SelectedItems.Clear();
						item.IsSelected = true;
					}
				}
			}
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			// Discards the pending edit by reloading the stored reference, then returns focus to
			// the selected row.
			ExecuteResetDefinedName();
			RefocusSelectingName();

			this._spread.Workbook.Worksheets[activeSheetIndex].Activate();
		}

		private void RefocusSelectingName()
		{
			// Focuses the selected row only when its container exists.
			var listViewItem = this.listViewNames.ItemContainerGenerator.ContainerFromIndex(this.listViewNames.SelectedIndex) as ListViewItem;
			if (listViewItem != null)
				listViewItem.Focus();
		}

		private void btnAccept_Click(object sender, RoutedEventArgs e)
		{
			// The edit stays pending after a failed commit, and the reference text is selected
			// again for correction.
			if (ExecuteUpdateDefinedName())
			{
				RefocusSelectingName();
			}
			else
			{
				RefocusFormulaSelection();
			}
			this._spread.Workbook.Worksheets[activeSheetIndex].Activate();
		}

		/// <summary>
		/// Clicking a row that is not yet selected first resolves a pending edit; if the commit
		/// fails, the click is marked handled so the selection stays on the edited row. A
		/// Ctrl-click keeps the default multi-select. Otherwise the selection is cleared and the
		/// clicked row's container, found through value-equal IndexOf, is focused and selected.
		/// </summary>
		private void ListViewItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			ListViewItem item = sender as ListViewItem;
			if (item != null)
			{
				if (item.IsSelected == false)
				{
					if (CheckDataChanged())
					{
						if (Keyboard.Modifiers == ModifierKeys.Control)
						{
							return;
						}

						var package = item.DataContext as NameInfoPackage;
						if (package != null)
						{
							this.listViewNames.SelectedIndex = -1;

							var index = _currentListNames.IndexOf(package);

							if (index >= 0)
							{
								var listViewItem = this.listViewNames.ItemContainerGenerator.ContainerFromIndex(index) as ListViewItem;
								if (listViewItem != null)
								{
									listViewItem.Focus();
									listViewItem.IsSelected = true;
								}
							}
						}
					}
					else
					{
						e.Handled = true;
					}
				}
			}
		}
	}
}
