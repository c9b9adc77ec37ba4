/*
 * Lets the user add a defined name, edit an existing one, or rename a table, then commits the
 * change when the host dialog calls Execute. The constructor picks a mode from objectName. An
 * IName fills every field for editing and locks the scope. An ITable shows its structured
 * reference and leaves only the name editable. Anything else starts a new name, with the refers-to
 * text taken from the given range. _oldName records the mode: null means add, otherwise edit.
 * Execute validates the name against existing names and tables, adds or updates the object, and
 * stores it in Value.
 */
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.Controls;
using GrapeCity.Wpf.SpreadSheet.Dialogs.NameManager;
using GrapeCity.Wpf.SpreadSheet.UI;
using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet;
using System.Collections.Generic;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    /// <summary>
    /// Interaction logic for DefineNameControl.xaml
    /// </summary>
    internal partial class DefineNameControl : UserControl, IDialogControl
    {
        /// <summary>
        /// Scope choices bound to cbScope: entry 0 is the workbook-wide label and the rest are
        /// worksheet names in workbook order, which is why Execute reads SelectedIndex 0 as
        /// workbook scope.
        /// </summary>
        private List<string> lsScopeItems = new List<string>();
        ModelessWindow _designerDialog;
        BelnoRex _spread;
        /// <summary>
        /// At most one of _definedName and _table is set by the constructor; Execute uses whichever
        /// is non-null to decide what to edit.
        /// </summary>
        IName _definedName;
        ITable _table;
        /// <summary>
        /// Null when adding a name; otherwise the name at open time, used to skip duplicate checks
        /// when the name is unchanged and to roll back a rename whose refers-to fails.
        /// </summary>
        string _oldName;
        /// <summary>
        /// Row and column used to resolve relative references when refers-to text is read from or
        /// written to a name.
        /// </summary>
        CellReference _contextCell;

        public DefineNameControl(BelnoRex spread, object objectName, CellReference contextCell, IRange range)
        {
            InitializeComponent();
            _spread = spread;
            _contextCell = contextCell;
            LocalizeComponent();
            // Must run before the mode branch, because the IName branch checks lsScopeItems to
            // select the name's sheet.
            initComboboxScope();
            // The calculation engine's reference style decides whether refers-to text is shown and
            // parsed as A1 or R1C1.
            ReferenceStyle refRstyle = spread.WorkbookInternal.WorkbookSet.CalculationEngine.ReferenceStyle;

            if (objectName is IName)
            {
                _definedName = objectName as IName;

                _oldName = _definedName.Name;

                // A workbook-scoped name has no Worksheet, so the combo keeps index 0, the
                // workbook entry, chosen by initComboboxScope.
                string selectItem = (_definedName.Worksheet != null) ? _definedName.Worksheet.Name : null;
                if (selectItem != null && lsScopeItems.Contains(selectItem))
                {
                    cbScope.SelectedItem = selectItem;
                }

                tbName.Text = _definedName.Name;
                tbName.SelectAll();

                tbComment.Text = _definedName.Comment;

                // R1C1 text is shown as stored, while A1 text is produced for the context cell's
                // row and column so relative references display relative to it.
                if (refRstyle == ReferenceStyle.R1C1)
                {
                    fsRefer.Text = "=" + _definedName.RefersToR1C1;
                }
                else
                {
                    fsRefer.Text = "=" + _definedName.GetRefersTo(contextCell.Row, contextCell.Column);
                }

                // The scope is locked on edit because Execute renames the existing object in place
                // and never moves it to another scope.
                pnlScopeLabelContainer.IsEnabled = pnlScopeComboContainer.IsEnabled = false;
            }
            else if (objectName is ITable)
            {
                ITable table = (ITable)objectName;
                tbName.Text = table.Name;
                _table = table;
                _oldName = table.Name;
                tbName.SelectAll();
                // A table's refers-to is derived from its range and cannot be changed here, so the
                // refers-to and comment fields are disabled.
                fsRefer.Text = "=" + NameManagerControl.UnParseTableRange(table, refRstyle);
                fsRefer.IsEnabled = false;
                tbComment.IsEnabled = false;
                pnlScopeLabelContainer.IsEnabled = pnlScopeComboContainer.IsEnabled = false;
            }
            else
            {
                _oldName = null;
                // Only a range whose start is not past its end (Row <= Row2 and Column <= Column2)
                // produces default refers-to text; otherwise the field starts empty.
                if (range != null && range.Row <= range.Row2 && range.Column <= range.Column2)
                {
                    var sheet = (Worksheet)range.Worksheet;
                    int row, column;
                    sheet.View.GetActiveCell(out row, out column);

                    // get table refer
                    var rangeAddressEntry = default(FormulaSelectionItem);
                    var tableRefer = default(string);

                    // A Row or Column of -1 is mapped to 0, so Tables.Find gets a non-negative
                    // cell to test.
                    var rowIndex = range.Row == -1 ? 0 : range.Row;
                    var colIndex = range.Column == -1 ? 0 : range.Column;
                    var table = sheet.Tables.Find(rowIndex, colIndex);

                    // When the range's first cell lies in a table, a structured table reference is
                    // tried first, built with the sheet's active cell. If that yields nothing, the
                    // code falls back to the range address in the current style relative to
                    // contextCell.
                    if (table != null)
                    {
                        var refer = new GrapeCity.CalcEngine.RangeReference(range.Row, range.Column, range.Row2, range.Column2);
                        rangeAddressEntry = FormulaEditorConnector.GetTableFormulaSelectionItem(refer, _spread, sheet, table, row, column, true);

                        if (rangeAddressEntry != null)
                        {
                            tableRefer = rangeAddressEntry.FormulaString;
                        }
                    }

                    fsRefer.Text = "=" + (tableRefer != null ? tableRefer : range.Address(true, true, refRstyle, true, contextCell, true));
                }
            }

            // Appending mode is turned on only when the field already holds prefilled text.
            if (!string.IsNullOrEmpty(fsRefer.Text))
            {
                fsRefer.IsAppendingMode = true;
            }
            fsRefer.IncludeStructureObjectReference = true;
        }

        private void LocalizeComponent()
        {
            lblName.Content = resourceManager.GetString("DefineNameControl.Label.Name");
            lblScope.Content = resourceManager.GetString("DefineNameControl.Label.Scope");
            lblComment.Content = resourceManager.GetString("DefineNameControl.Label.Comment");
            var referText = resourceManager.GetString("DefineNameControl.Label.Refer");
            lblRefer.Content = referText;
            // The underscore in label text marks a WPF access key; it is removed for the plain
            // title string.
            fsRefer.AlternatingTitle = referText.Replace("_", "");
        }

        private ResourceManager resourceManager => ResourceManagers.DefineNameControl;

        /// <summary>
        /// Rebuilds the scope list with the workbook entry first and every sheet after it, and
        /// selects index 0, so new names default to workbook scope.
        /// </summary>
        private void initComboboxScope()
        {
            lsScopeItems.Clear();
            lsScopeItems.Add(resourceManager.GetString("DefineNameControl.Workbook"));

            foreach (IWorksheet worksheet in _spread.Workbook.Worksheets)
            {
                lsScopeItems.Add(worksheet.Name);
            }
            cbScope.ItemsSource = lsScopeItems;
            cbScope.SelectedIndex = 0;

            fsRefer.FormulaAsRelative = false;
            fsRefer.IncludeReferenceSource = true;
        }

        #region IDialogControl

        /// <summary>
        /// 命令
        /// </summary>
        public ICommand Command { get; set; }

        public object Value { get; set; }

        /// <summary>
        /// The title depends on _oldName: null gives the new-name title, anything else the edit
        /// title. The window starts at and cannot shrink below 325 by 250, but can be resized.
        /// </summary>
        public void AttachToDialogWindow(DesignerDialogBase dialog)
        {
            _designerDialog = (ModelessWindow)dialog;
            dialog.Title = string.IsNullOrEmpty(_oldName) ? resourceManager.GetString("DefineNameControl.Title.NewName") : resourceManager.GetString("DefineNameControl.Title.EditName");
            dialog.Width = dialog.MinWidth = 325;
            dialog.Height = dialog.MinHeight = 250;
            dialog.SizeToContent = SizeToContent.Manual;
            dialog.ResizeMode = ResizeMode.CanResizeWithGrip;
        }

        /// <summary>
        /// Returns true once the change is committed. On any failure it shows a warning, focuses
        /// and selects the offending field, and returns false.
        /// </summary>
        public bool Execute()
        {
            GrapeCity.Spreadsheet.Workbook book = _spread.WorkbookInternal;
            // Index 0 gives a null sheet, meaning workbook scope; any other index looks up the
            // sheet by the selected name.
            ISheet sheet = cbScope.SelectedIndex == 0 ? null : book.Sheets[cbScope.SelectedValue.ToString()];

            string name = tbName.Text.Trim();

            ReferenceStyle referenceStyle = book.WorkbookSet.CalculationEngine.ReferenceStyle;
            // Validity is checked against the chosen scope and reference style before any
            // duplicate checks; an invalid name falls through to the final else.
            if (GrapeCity.Spreadsheet.Workbook.IsValidName(name, (IWorksheet)sheet, referenceStyle))
            {
                string oldName = _oldName;
                bool isEdit = !string.IsNullOrEmpty(oldName);

                // Duplicate checks run only when the trimmed text differs from the original. The
                // comparison is case-sensitive, so renaming "Sales" to "SALES" is still checked.
                if (name != oldName)
                {
                    // A table name must not match a name at workbook scope or in any sheet's
                    // scope.
                    if (_table != null)
                    {
                        if (book.Names[name, (IWorksheet)null] != null)
                        {
                            MessageBox.Show(resourceManager.GetString("DefineNameControl.Error.NameExisted"),
                                ResourceManagers.Constants.DefaultDialogTitle,
                                MessageBoxButton.OK, MessageBoxImage.Warning);
                            tbName.Focus();
                            tbName.SelectAll();
                            return false;
                        }
                        else
                        {
                            ISheets sheets = book.Sheets;
                            int sheetCount = sheets.Count;
                            for (int i = 0; i < sheetCount; i++)
                            {
                                if (book.Names[name, (IWorksheet)sheets[i]] != null)
                                {
                                    MessageBox.Show(resourceManager.GetString("DefineNameControl.Error.NameExisted"),
                                        ResourceManagers.Constants.DefaultDialogTitle,
                                        MessageBoxButton.OK, MessageBoxImage.Warning);
                                    tbName.Focus();
                                    tbName.SelectAll();
                                    return false;
                                }
                            }
                        }
                    }
                    else
                    {
                        // A defined name is checked only within its own scope, so the same name
                        // may exist at workbook scope and in a sheet.
                        IName existName = book.Names[name, (IWorksheet)sheet];
                        if (existName != null)
                        {
                            MessageBox.Show(resourceManager.GetString("DefineNameControl.Error.NameExisted"),
                                ResourceManagers.Constants.DefaultDialogTitle,
                                MessageBoxButton.OK, MessageBoxImage.Warning);
                            tbName.Focus();
                            tbName.SelectAll();
                            return false;
                        }
                    }

                    // In every mode the new name must also differ from all table names.
                    if (NameManagerControl.GetTableByName(book, name) != null)
                    {
                        MessageBox.Show(resourceManager.GetString("DefineNameControl.Error.NameExisted"),
                            ResourceManagers.Constants.DefaultDialogTitle,
                            MessageBoxButton.OK, MessageBoxImage.Warning);
                        tbName.Focus();
                        tbName.SelectAll();
                        return false;
                    }
                }

                if (!isEdit)
                {
                    IName addedName;
                    if (sheet == null)
                    {
                        // The refers-to text is added relative to the context cell; a null result
                        // is treated as rejected refers-to text, not as a bad name.
                        addedName = book.Names.Add(name, fsRefer.Text, tbComment.Text, _contextCell.Row, _contextCell.Column, null);
                    }
                    else
                    {
                        addedName = ((IWorksheet)sheet).Names.Add(name, fsRefer.Text, tbComment.Text, _contextCell.Row, _contextCell.Column, null);
                    }

                    if (addedName != null)
                    {
                        Value = addedName;
                        return true;
                    }
                    else
                    {

                        MessageBox.Show(ResourceManagers.NameManager.GetString("NameManager_InvalidRefersTo"), ResourceManagers.Constants.DefaultDialogTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                        fsRefer.Focus();
                        fsRefer.SelectAll();
                        return false;
                    }
                }
                else
                {
                    bool isNameChanged = false;
                    if (_definedName != null)
                    {
                        IName newName = _definedName;
                        // The setter's result is checked by reading the name back; if it differs,
                        // the rename counts as rejected.
                        newName.Name = name;
                        if (newName.Name != name)
                        {
                            MessageBox.Show(resourceManager.GetString("DefineNameControl.Error.NameInvalid"),
                                ResourceManagers.Constants.DefaultDialogTitle,
                                MessageBoxButton.OK, MessageBoxImage.Warning);
                            tbName.Focus();
                            tbName.SelectAll();
                            return false;
                        }

                        if (referenceStyle == ReferenceStyle.A1)
                        {
                            // If SetRefersTo fails, the name is set back to oldName, so a failed
                            // edit does not leave the rename applied.
                            if (newName.SetRefersTo(_contextCell.Row, _contextCell.Column, fsRefer.Text))
                            {
                                isNameChanged = true;
                            }
                            else
                            {
                                newName.Name = oldName;
                                MessageBox.Show(ResourceManagers.NameManager.GetString("NameManager_InvalidRefersTo"),
                                    ResourceManagers.Constants.DefaultDialogTitle,
                                    MessageBoxButton.OK, MessageBoxImage.Warning);
                                fsRefer.Focus();
                                fsRefer.SelectAll();
                                return false;
                            }
                        }
                        else
                        {
                            CalcEngine.FormulaEngine engine = book.FormulaEngine;
                            // In R1C1 mode the text is parsed in the scope sheet's context before
                            // anything is assigned. ExitContext runs on both the failure and
                            // success paths to keep the Enter/Exit calls paired.
                            engine.EnterContext((Worksheet)sheet, 0, 0, false);
                            CalcEngine.Expression expression;
                            if (!engine.Parse(fsRefer.Text, out expression, true))
                            {
                                engine.ExitContext();
                                newName.Name = oldName;
                                MessageBox.Show(ResourceManagers.NameManager.GetString("NameManager_InvalidRefersTo"),
                                    ResourceManagers.Constants.DefaultDialogTitle,
                                    MessageBoxButton.OK, MessageBoxImage.Warning);
                                fsRefer.Focus();
                                fsRefer.SelectAll();
                                return false;
                            }
                            engine.ExitContext();
                            // RefersToR1C1 is assigned only after Parse succeeded, and the rename
                            // is undone when parsing fails.
                            newName.RefersToR1C1 = fsRefer.Text;
                            isNameChanged = true;
                        }

                        newName.Comment = tbComment.Text;
                        Value = newName;
                    }
                    else if (_table != null)
                    {
                        ITable table = _table;
                        table.Name = name;
                        // The table rename is confirmed the same way, by reading Name back and
                        // comparing it with the requested text.
                        if (table.Name != name)
                        {
                            MessageBox.Show(resourceManager.GetString("DefineNameControl.Error.NameInvalid"),
                                ResourceManagers.Constants.DefaultDialogTitle,
                                MessageBoxButton.OK, MessageBoxImage.Warning);
                            tbName.Focus();
                            tbName.SelectAll();
                            return false;
                        }
                        else
                        {
                            Value = table;
                        }
                    }

                    // Only a defined-name edit sets isNameChanged, so the spread is invalidated
                    // after a refers-to update but not after a table rename.
                    if (isNameChanged)
                        _spread.Invalidate(false, false);
                    return true;
                }
            }
            else
            {
                MessageBox.Show(resourceManager.GetString("DefineNameControl.Error.NameInvalid"), ResourceManagers.Constants.DefaultDialogTitle,
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                tbName.Focus();
                tbName.SelectAll();
                return false;
            }
        }

        public void OnClosing()
        {
            //do nothing
        }

        public void OnShown()
        {
            tbName.Focus();
        }

        /// <summary>
        /// Always passes; every check runs inside Execute.
        /// </summary>
        public bool ValidateValue()
        {
            return true;
        }

        #endregion

    }
}
