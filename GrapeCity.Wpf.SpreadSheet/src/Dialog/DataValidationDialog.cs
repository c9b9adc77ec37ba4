/*
 * Provides the content of a dialog that edits built-in data validation for the current selection
 * of a BelnoRex sheet. On Loaded it fills its combo boxes with localized text. It then looks for
 * one built-in validation in the selection and copies its settings into the controls, or shows
 * defaults. Each edit handler only sets _isModified. The work happens when the host window calls
 * IDialogControl.Execute: it skips an unmodified form, runs CheckValidFormula to turn parser
 * results into localized warnings, and then Execute builds DataValidationCommand objects that it
 * runs against the workbook. AttachToDialogWindow must run before Loaded, because Loaded adds a
 * button to that window and sets its title.
 */
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Conditional;
using GrapeCity.Spreadsheet.Commands;
using GrapeCity.Wpf.SpreadSheet.Dialogs;
using GrapeCity.Wpf.SpreadSheet.UI;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using GrapeCity.Wpf.SpreadSheet.Controls;

namespace GrapeCity.Wpf.SpreadSheet.Dialog
{
    /// <summary>
    ///     DataValidationDialog.xaml 的交互逻辑
    /// </summary>
    internal partial class DataValidationDialog : UserControl, IDialogControl
    {
        /// <summary>
        /// Host control. Its ActiveSheet is read once in the constructor, and
        /// IDialogControl.Execute focuses it and calls InvalidateArrange after applying.
        /// </summary>
        private BelnoRex _spread;
        /// <summary>
        /// Sheet captured in the constructor. Loading, parsing and every command use this sheet,
        /// even if the host's active sheet changes while the dialog is open.
        /// </summary>
        private Worksheet _activeSheet;
        /// <summary>
        /// When true, a validation that overlaps the selection is loaded into the form. When false,
        /// LoadSelectionDataValidation shows blank defaults instead.
        /// </summary>
        private bool _autoYes;
        /// <summary>
        /// The single built-in validation found in the selection, or null when there are none or
        /// several. When ckbApply is checked, Execute targets this rule's ranges instead of the
        /// current selection.
        /// </summary>
        private DataValidation refDataValidation;
        internal bool shouldShowForm;
        /// <summary>
        /// Lazily built cache mapping IME mode keys to localized text. It stays null for cultures
        /// that IsSupportImeMode rejects.
        /// </summary>
        private Dictionary<int, string> imeModeList;
        /// <summary>
        /// Created in the Loaded handler and added to the host window's optional buttons, so it is
        /// null until Loaded has run.
        /// </summary>
        private Button btnClearAll;

        /// <summary>
        /// Row and column of the context cell. They are passed to GetFormula when loading, to
        /// ParseInput when validating, and to the adding command.
        /// </summary>
        private int _contextRow;
        private int _contextColumn;
        /// <summary>
        /// Set by every change handler and cleared at the end of LoadDataValidation. While it is
        /// false, IDialogControl.Execute returns true without touching the sheet.
        /// </summary>
        private bool _isModified;
        /// <summary>
        /// Host window received by AttachToDialogWindow. The Loaded handler and LocalizeGUIStrings
        /// both dereference it, so it must be set before the control loads.
        /// </summary>
        private ModelessWindow _designerDialog;

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="spread">BelnoRex instance</param>
        /// <param name="contextRow">Specify context row index</param>
        /// <param name="contextColumn">Specify context column index</param>
        /// <param name="autoYes">Determine whether to open the first valid cell.</param>
        public DataValidationDialog(BelnoRex spread, int contextRow, int contextColumn, bool autoYes = true)
        {
            // ReSharper disable once VirtualMemberCallInConstructor
            InitializeComponent();
            _spread = spread;
            _contextRow = contextRow;
            _contextColumn = contextColumn;
            _activeSheet = _spread.ActiveSheet;
            _autoYes = autoYes;
            // Init runs before any handler is attached, so nothing it changes can reach the
            // modification handlers.
            Init();
            // Filling the controls waits for Loaded, because that step needs the host window set
            // by AttachToDialogWindow.
            Loaded += DataValidationDialog_Loaded;
            // Handlers are attached before Loaded fills the form, so the programmatic changes made
            // while loading do set _isModified. LoadDataValidation clears the flag afterwards.
            AttachEvent();
        }

        void Init()
        {
            tbValue1.IsAppendingMode = true;
            tbValue2.IsAppendingMode = true;
        }

        /// <summary>
        /// Wires every input to one of the small handlers below, which only set _isModified. It
        /// also adds Tab handling between the two formula boxes. Layout updates for type, operator
        /// and error style are done by the separate *_SelectionChanged methods further down.
        /// </summary>
        void AttachEvent()
        {
            cbDatavalidationType.SelectionChanged += cbo_SelectionChanged;
            cbDatavalidationOperator.SelectionChanged += cbo_SelectionChanged;
            ((IFormulaEditor)tbValue1.formulaTextBox).TextChanged += DataValidationDialog_TextChanged;
            ((IFormulaEditor)tbValue2.formulaTextBox).TextChanged += DataValidationDialog_TextChanged;
            ckbShowMessage.Checked += chk_Checked;
            ckbShowMessage.Unchecked += chk_Checked;
            ckbShowError.Checked += chk_Checked;
            ckbShowError.Unchecked += chk_Checked;
            ckbApply.Checked += chk_Checked;
            ckbApply.Unchecked += chk_Checked;
            tbPromptTitle.TextChanged += OnTextChanged;
            tbPromptMessage.TextChanged += OnTextChanged;
            tbErrorTitle.TextChanged += OnTextChanged;
            tbErrorMessage.TextChanged += OnTextChanged;
            cbErrorStyle.SelectionChanged += cbo_SelectionChanged;
            ((IFormulaEditor)tbValue1.FormulaTextBox).FormulaChanged += DataValidationDialog_FormulaChanged;
            ((IFormulaEditor)tbValue2.FormulaTextBox).FormulaChanged += DataValidationDialog_FormulaChanged;
            tbValue1.FormulaTextBox.KeyDown += FormulaTextBox_KeyDown;
            tbValue2.FormulaTextBox.KeyDown += FormulaTextBox_KeyDown;
        }

        /// <summary>
        /// Keeps Tab navigation inside the pair of formula boxes. A plain Tab in the first box
        /// moves to the second. Shift+Tab from any other sender, which here is the second box,
        /// moves back to the first. Every other key, including Shift+Tab in the first box, is left
        /// unhandled for default processing.
        /// </summary>
        private void FormulaTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (sender == tbValue1.FormulaTextBox)
            {
                if (e.Key == Key.Tab && Keyboard.Modifiers == ModifierKeys.None)
                {
                    // Marking the event handled stops default Tab processing before FocusControl
                    // moves focus and selects the target's text.
                    e.Handled = true;
                    FocusControl(tbValue2.FormulaTextBox);
                    return;
                }
            }
            else
            {
                if (e.Key == Key.Tab && Keyboard.Modifiers == ModifierKeys.Shift)
                {
                    e.Handled = true;
                    FocusControl(tbValue1.FormulaTextBox);
                    return;
                }
            }
        }

        /// <summary>
        /// This handler and the three below it all do the same thing for the other event
        /// signatures: any edit marks the form as modified.
        /// </summary>
        private void DataValidationDialog_FormulaChanged(object sender, EventArgs e)
        {
            _isModified = true;
        }

        private void DataValidationDialog_TextChanged(object sender, EventArgs e)
        {
            _isModified = true;
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            _isModified = true;
        }

        private void chk_Checked(object sender, RoutedEventArgs e)
        {
            _isModified = true;
        }

        private void cbo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _isModified = true;
        }

        /// <summary>
        /// Every caption and message in the dialog is read from the DataValidation resource set
        /// through this property.
        /// </summary>
        private ResourceManager resourceManager => ResourceManagers.DataValidation;

        /// <summary>
        /// True only when the current culture's two-letter language is ja, ko or zh. IME options
        /// are read and written only in that case.
        /// </summary>
        private bool IsSupportImeMode()
        {
            if (CultureInfo.CurrentCulture.TwoLetterISOLanguageName == "ja" ||
                CultureInfo.CurrentCulture.TwoLetterISOLanguageName == "ko" ||
                CultureInfo.CurrentCulture.TwoLetterISOLanguageName == "zh")
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Builds the list once and caches it in imeModeList; unsupported cultures get null.
        /// Japanese gets keys 0 through 8. Korean gets 0, 7, 8, 9 and 10. The zh culture falls to
        /// the else branch and gets 0, 1 and 2. Execute casts the selected entry's key straight to
        /// ImeMode, so these keys are the numeric ImeMode values that get stored.
        /// </summary>
        private Dictionary<int, string> GetImeModeList()
        {
            if (imeModeList == null && IsSupportImeMode())
            {
                imeModeList = new Dictionary<int, string>();
                var cultureName = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
                if (cultureName.Equals("ja"))
                {
                    imeModeList.Add(0, resourceManager.GetString("tab_ime_NoControl_mode"));
                    imeModeList.Add(1, resourceManager.GetString("tab_ime_On_mode"));
                    imeModeList.Add(2, resourceManager.GetString("tab_ime_Off_mode"));
                    imeModeList.Add(3, resourceManager.GetString("tab_ime_Disable_mode"));
                    imeModeList.Add(4, resourceManager.GetString("tab_ime_Hiragana_mode"));
                    imeModeList.Add(5, resourceManager.GetString("tab_ime_KatakanaFull_mode"));
                    imeModeList.Add(6, resourceManager.GetString("tab_ime_KatakanaHalf_mode"));
                    imeModeList.Add(7, resourceManager.GetString("tab_ime_AlphaFull_mode"));
                    imeModeList.Add(8, resourceManager.GetString("tab_ime_AlphaHalf_mode"));
                }
                else if (cultureName.Equals("ko"))
                {
                    imeModeList.Add(0, resourceManager.GetString("tab_ime_NoControl_mode"));
                    imeModeList.Add(7, resourceManager.GetString("tab_ime_AlphaFull_mode"));
                    imeModeList.Add(8, resourceManager.GetString("tab_ime_AlphaHalf_mode"));
                    imeModeList.Add(9, resourceManager.GetString("tabl_ime_HangulFull_mode"));
                    imeModeList.Add(10, resourceManager.GetString("tabl_ime_HangulHalf_mode"));
                }
                else
                {
                    imeModeList.Add(0, resourceManager.GetString("tab_ime_NoControl_mode"));
                    imeModeList.Add(1, resourceManager.GetString("tab_ime_On_mode"));
                    imeModeList.Add(2, resourceManager.GetString("tab_ime_Off_mode"));
                }
            }

            return imeModeList;
        }

        /// <summary>
        /// Read by IDialogControl.Execute. Replacing it does not change _activeSheet, which keeps
        /// the sheet captured at construction.
        /// </summary>
        internal BelnoRex Spread
        {
            get
            {
                return _spread;
            }
            set
            {
                _spread = value;
            }
        }

        public Window DialogWindow { get; set; }

        /// <summary>
        /// Applies the form to the sheet; it is called only after CheckValidFormula has passed. It
        /// reads type, operator and error style, chooses the target ranges, and either writes the
        /// full rule or, when every field is at its default, runs only the range-only
        /// DataValidationCommand.
        /// </summary>
        private bool Execute()
        {
            var dataValidationType = GetDataValidationType();
            var dataValidationOperator = GetDataValidationOperator();
            var errorStyle = GetToErrorStyle();

            // Both stay null for type None, so no formula text is sent for an empty rule, whatever
            // the boxes still contain.
            string formula1 = null;
            string formula2 = null;


            if (dataValidationType != DataValidationType.None)
            {
                formula1 = tbValue1.Text;
                // List takes only the source text. formula2 is read only for the two range
                // operators. For example, WholeNumber with Between reads both boxes, while
                // WholeNumber with GreaterThan leaves formula2 null even if the hidden second box
                // still holds text.
                if (dataValidationType != DataValidationType.List)
                {
                    if (dataValidationOperator == DataValidationOperator.Between ||
                        dataValidationOperator == DataValidationOperator.NotBetween)
                    {
                        formula2 = tbValue2.Text;
                    }
                }
            }

            // hasInvalidCell is passed to every command below. It is false when no UI data is
            // available for the sheet.
            var sheetData = WorksheetUIData.Get(_spread, _activeSheet, true);
            var hasInvalidCell = sheetData != null && sheetData.HasInvalideCells;
            // NoControl is kept for cultures without IME support and when nothing is selected in
            // cbImeMode.
            var imeMode = ImeMode.NoControl;
            if (IsSupportImeMode() && cbImeMode.SelectedItem != null)
            {
                // Items in cbImeMode must be KeyValuePair<int,string> entries like those in
                // imeModeList. Any other item type makes this unboxing cast throw
                // InvalidCastException.
                imeMode = (ImeMode)((KeyValuePair<int, string>)cbImeMode.SelectedItem).Key;
            }

            // With ckbApply checked, the rule goes to every range of refDataValidation, which can
            // include cells outside the current selection. Otherwise only the current selection
            // rectangles are targeted.
            var rangeRefs = ckbApply.IsChecked.Value ? GetDvReferences(refDataValidation) : GetSelections(_activeSheet);
            // Any field that differs from its default means a rule must be written. An all-default
            // form takes the else branch instead.
            if (ShouldCreateBuiltInDataValidation(dataValidationType, dataValidationOperator, errorStyle, formula1, formula2,
                chkIgnoreBlank.IsChecked.Value,
                chkInCellDropdown.IsChecked.Value,
                ckbShowMessage.IsChecked.Value, tbPromptTitle.Text, tbPromptMessage.Text,
                ckbShowError.IsChecked.Value, tbErrorTitle.Text, tbErrorMessage.Text, imeMode))

            {
                // When not applying to the existing rule's ranges, the range-only command runs on
                // the selection first, and then the new rule is added.
                if (!ckbApply.IsChecked.Value)
                {
                    DataValidationCommand command = new DataValidationCommand(_activeSheet, rangeRefs, hasInvalidCell);
                    command?.Execute(_activeSheet.Workbook);
                }

                // Carries every setting plus the context cell, so adding the rule to the sheet is
                // done by the command rather than by this dialog.
                DataValidationCommand addDvCommand = new DataValidationCommand(_activeSheet, _contextRow, _contextColumn,
                    rangeRefs, dataValidationType, errorStyle,
                    dataValidationOperator, formula1, formula2,
                    chkIgnoreBlank.IsChecked.Value, chkInCellDropdown.IsChecked.Value,
                    ckbShowMessage.IsChecked.Value, tbPromptTitle.Text, tbPromptMessage.Text,
                    ckbShowError.IsChecked.Value, tbErrorTitle.Text, tbErrorMessage.Text, imeMode, hasInvalidCell);
                addDvCommand?.Execute(_activeSheet.Workbook);
            }
            else
            {
                // All-default form: only the range-only command runs, and no new rule is added.
                DataValidationCommand command = new DataValidationCommand(_activeSheet, rangeRefs, hasInvalidCell);
                command?.Execute(_activeSheet.Workbook);
            }
            // Every path that finishes returns true.
            return true;
        }

        /// <summary>
        /// Order matters here. The button must exist before LocalizeGUIStrings sets its caption.
        /// The combo items that LocalizeGUIStrings adds must exist before
        /// LoadSelectionDataValidation sets SelectedIndex values. _designerDialog must already have
        /// been set by AttachToDialogWindow.
        /// </summary>
        private void DataValidationDialog_Loaded(object sender, RoutedEventArgs e)
        {
            btnClearAll = new Button();
            btnClearAll.TabIndex = 0;
            btnClearAll.Width = 85;
            btnClearAll.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            btnClearAll.Margin = new Thickness(0, 0, 5, 0);
            btnClearAll.Click += btnClearAll_Click;
            _designerDialog.AddOptionalButton(btnClearAll);

            LocalizeGUIStrings();

            // Selections are read from the workbook's current active sheet, while the validations
            // come from _activeSheet as captured in the constructor.
            var selections = GetSelections(_spread.WorkbookInternal.ActiveSheet);
            var dvs = _activeSheet.DataValidations;

            // Both boxes start in relative mode before a rule is loaded.
            // OnDataValidationTypeChanged later turns the first box's relative mode off for List.
            tbValue1.FormulaAsRelative = true;
            tbValue2.FormulaAsRelative = true;
            LoadSelectionDataValidation(selections, dvs);

            tbValue1.Text = tbValue1.Text;
        }

        /// <summary>
        /// Decides what the form shows. It scans the conditions of each selected rectangle. A
        /// second built-in match blanks the form at once. Exactly one match is loaded, subject to
        /// _autoYes when its ranges overlap the selection. No match gives defaults. Example: if
        /// A1:B2 is selected and one built-in rule covers A1, the rule is loaded when _autoYes is
        /// true and defaults are shown when it is false.
        /// </summary>
        private void LoadSelectionDataValidation(Reference[] selections, DataValidations dvs)
        {
            var dvCount = 0;
            foreach (var reference in selections)
            {
                // Each condition found in the rectangle is classified by its Container.
                var conditions = dvs.DumpConditions(reference.Row, reference.Column, reference.Row2, reference.Column2);
                foreach (var condition in conditions)
                {
                    var datavalidation = condition.Container;
                    // Only built-in validations count; conditions from other containers are
                    // ignored.
                    if (datavalidation is BuiltInDataValidation builtInDv)
                    {
                        // A second matching condition clears refDataValidation, and the form shows
                        // defaults without scanning further.
                        if (dvCount > 0)
                        {
                            refDataValidation = null;
                            LoadDataValidation(null);
                            return;
                        }
                        refDataValidation = builtInDv;
                        dvCount++;
                    }
                }
            }

            if (dvCount == 1)
            {
                // Compares each range of the found rule with each selection. The first non-empty
                // intersection decides the outcome.
                var refranges = GetDvReferences(refDataValidation);
                foreach (var reference in refranges)
                {
                    foreach (var reference2 in selections)
                    {
                        Reference rr2 = reference2;
                        // IntersectWith takes its argument by ref, and a foreach iteration
                        // variable cannot be passed by ref, hence the local copy rr2.
                        if (!reference.IntersectWith(ref rr2).Equals(Reference.Empty))
                        {
                            if (_autoYes)
                            {
                                LoadDataValidation((BuiltInDataValidation)refDataValidation);
                                return;
                            }

                            // With _autoYes false, an overlapping rule is not loaded and the form
                            // starts blank.
                            LoadDataValidation(null);
                            return;
                        }
                    }
                }

                // Reached only when no range of the rule intersects any selection. In that case
                // the rule is loaded regardless of _autoYes.
                LoadDataValidation((BuiltInDataValidation)refDataValidation);
            }
            else
            {
                // No built-in rule was found in the selection.
                LoadDataValidation(null);
            }
        }

        /// <summary>
        /// Copies a rule into the controls, or resets them to defaults when given null. Setting
        /// SelectedIndex, IsChecked and Text fires the modification handlers, so _isModified is
        /// cleared at the end. A freshly opened dialog therefore reports itself as unmodified.
        /// </summary>
        private void LoadDataValidation(BuiltInDataValidation builtInDataValidation)
        {
            if (builtInDataValidation != null)
            {
                var type = builtInDataValidation.Type;
                var @operator = builtInDataValidation.Operator;
                // The enum values are used directly as combo indices. This round trip works only
                // while their numeric values follow the order that GetDataValidationType and
                // GetDataValidationOperator decode.
                cbDatavalidationType.SelectedIndex = (int)type;
                cbDatavalidationOperator.SelectedIndex = (int)@operator;

                if (type != DataValidationType.None)
                {
                    // The true flag is used for the first box and false for the second box below,
                    // both relative to the context cell.
                    var formula1 = builtInDataValidation.GetFormula(true, _contextRow, _contextColumn);
                    tbValue1.Text = formula1;
                }

                // Only the five comparison types read a second formula, and only for Between or
                // NotBetween. For example, a Date rule with LessThan fills just tbValue1.
                if (type == DataValidationType.WholeNumber || type == DataValidationType.Decimal ||
                    type == DataValidationType.Date || type == DataValidationType.Time ||
                    type == DataValidationType.TextLength)
                {
                    if (@operator == DataValidationOperator.Between ||
                        @operator == DataValidationOperator.NotBetween)
                    {
                        var formula2 = builtInDataValidation.GetFormula(false, _contextRow, _contextColumn);
                        tbValue2.Text = formula2;
                    }
                }

                chkIgnoreBlank.IsChecked = builtInDataValidation.IgnoreBlank;
                chkInCellDropdown.IsChecked = builtInDataValidation.InCellDropdown;
                ckbShowMessage.IsChecked = builtInDataValidation.ShowInput;
                tbPromptTitle.Text = builtInDataValidation.InputTitle;
                tbPromptMessage.Text = builtInDataValidation.InputMessage;
                ckbShowError.IsChecked = builtInDataValidation.ShowError;
                cbErrorStyle.SelectedIndex = (int)builtInDataValidation.AlertStyle;
                tbErrorTitle.Text = builtInDataValidation.ErrorTitle;
                tbErrorMessage.Text = builtInDataValidation.ErrorMessage;
                // ckbApply is enabled only here, when a rule has been loaded. The null branch
                // leaves its enabled state unchanged.
                ckbApply.IsEnabled = true;
                if (IsSupportImeMode())
                {
                    cbImeMode.SelectedIndex = (int)builtInDataValidation.IMEMode;
                }
            }
            else
            {
                // Defaults are type None, operator Between, both message toggles on and Stop
                // style. The two layout methods are called explicitly so the panels match type
                // None.
                cbDatavalidationType.SelectedIndex = 0;
                cbDatavalidationOperator.SelectedIndex = 0;
                ckbShowMessage.IsChecked = true;
                ckbShowError.IsChecked = true;
                cbErrorStyle.SelectedIndex = 0;
                OnDataValidationTypeChanged();
                OnDataValidationOperatorChanged();
            }

            // Calls both toggle handlers directly so the enabled states and icons match the values
            // just set, whichever branch ran.
            ckbShowError_Checked(null, null);
            ckbShowMessage_Checked(null, null);
            _isModified = false;
        }

        /// <summary>
        /// Adds a rule directly to _activeSheet.DataValidations and copies each remaining setting
        /// onto it, without going through DataValidationCommand.
        /// </summary>
        private void CreateBuiltinDataValidation(Reference[] rangeRefs, DataValidationType type,
            DataValidationErrorStyle errorStyle, DataValidationOperator @operator,
            string formula1, string formula2,
            bool ignoreBlank, bool inCellDropdown, bool showMessage, string promptTitle, string promptMessage,
            bool showError, string errorTitle, string errorMessage, ImeMode imeMode)
        {
            var dataValidation = _activeSheet.DataValidations.Add(rangeRefs, type, errorStyle,
                @operator,
                formula1, formula2);
            dataValidation.IgnoreBlank = ignoreBlank;
            dataValidation.InCellDropdown = inCellDropdown;
            dataValidation.ShowInput = showMessage;
            dataValidation.InputTitle = promptTitle;
            dataValidation.InputMessage = promptMessage;
            dataValidation.ShowError = showError;
            dataValidation.ErrorTitle = errorTitle;
            dataValidation.ErrorMessage = errorMessage;
            dataValidation.IMEMode = imeMode;
        }

        /// <summary>
        /// Returns false only when every field equals the dialog's defaults: type None, operator
        /// Between, style Stop, empty formulas and texts, all four flags true, and IME NoControl.
        /// Example: a form that differs only by the prompt title "Hint" returns true, so a rule
        /// with no criteria but with a prompt is still written.
        /// </summary>
        private bool ShouldCreateBuiltInDataValidation(DataValidationType type,
            DataValidationOperator @operator,
            DataValidationErrorStyle errorStyle, string formula1, string formula2,
            bool ignoreBlank, bool inCellDropDown, bool showInput, string promptTitle, string promptMessage,
            bool showError, string errorTitle, string errorMessage, ImeMode imeMode)
        {
            return type != DataValidationType.None ||
                   @operator != DataValidationOperator.Between ||
                   errorStyle != DataValidationErrorStyle.Stop ||
                   !string.IsNullOrEmpty(formula1) ||
                   !string.IsNullOrEmpty(formula2) ||
                   ignoreBlank != true ||
                   inCellDropDown != true ||
                   showInput != true ||
                   !string.IsNullOrEmpty(promptTitle) ||
                   !string.IsNullOrEmpty(promptMessage) ||
                   showError != true ||
                   !string.IsNullOrEmpty(errorTitle) ||
                   !string.IsNullOrEmpty(errorMessage) ||
                   imeMode != ImeMode.NoControl;
        }

        /// <summary>
        /// Adjusts the settings panel for the selected type. Comparison types show both value
        /// panels and then call OnDataValidationOperatorChanged, which relabels them and hides the
        /// second panel for single-value operators. List and Custom use only the first box,
        /// labelled as source or formula, and disable the operator combo. Type None hides both
        /// panels.
        /// </summary>
        private void OnDataValidationTypeChanged()
        {
            var type = GetDataValidationType();
            switch (type)
            {
                case DataValidationType.None:
                    chkIgnoreBlank.IsEnabled = false;
                    // Hidden, unlike Collapsed, keeps the space the dropdown option takes in the
                    // layout.
                    chkInCellDropdown.Visibility = Visibility.Hidden;
                    lblDataSettings.IsEnabled = false;
                    cbDatavalidationOperator.IsEnabled = false;
                    value1Panel.Visibility = value2Panel.Visibility = Visibility.Collapsed;
                    break;
                case DataValidationType.WholeNumber:
                case DataValidationType.Decimal:
                case DataValidationType.Date:
                case DataValidationType.Time:
                case DataValidationType.TextLength:
                    lblDataSettings.IsEnabled = true;
                    cbDatavalidationOperator.IsEnabled = true;
                    value1Panel.Visibility = value2Panel.Visibility = Visibility.Visible;
                    chkIgnoreBlank.IsEnabled = true;
                    chkInCellDropdown.Visibility = Visibility.Hidden;
                    // Comparison types and Custom use relative mode for the first box; only List
                    // turns it off.
                    tbValue1.FormulaAsRelative = true;
                    lblMaximum.Visibility = Visibility.Visible;
                    tbValue2.Visibility = Visibility.Visible;
                    OnDataValidationOperatorChanged();
                    break;
                case DataValidationType.List:
                    lblDataSettings.IsEnabled = false;
                    chkIgnoreBlank.IsEnabled = true;
                    // Selecting List ticks the in-cell dropdown option each time.
                    chkInCellDropdown.IsChecked = true;
                    chkInCellDropdown.Visibility = Visibility.Visible;
                    cbDatavalidationOperator.IsEnabled = false;
                    value1Panel.Visibility = value2Panel.Visibility = Visibility.Visible;
                    lblMinimum.Content = resourceManager.GetString("lb_source");
                    tbValue1.Visibility = Visibility.Visible;
                    tbValue1.IsEnabled = true;
                    lblMaximum.Visibility = Visibility.Hidden;
                    tbValue2.Visibility = Visibility.Hidden;
                    tbValue1.FormulaAsRelative = false;
                    break;
                case DataValidationType.Custom:
                    lblDataSettings.IsEnabled = false;
                    chkIgnoreBlank.IsEnabled = true;
                    chkInCellDropdown.Visibility = Visibility.Hidden;
                    cbDatavalidationOperator.IsEnabled = false;
                    value1Panel.Visibility = value2Panel.Visibility = Visibility.Visible;
                    lblMinimum.Content = resourceManager.GetString("lb_formula");
                    tbValue1.Visibility = Visibility.Visible;
                    lblMaximum.Visibility = Visibility.Hidden;
                    tbValue2.Visibility = Visibility.Hidden;
                    tbValue1.FormulaAsRelative = true;
                    break;
            }
        }

        /// <summary>
        /// Relabels the value boxes for the current operator and type, and shows or hides the
        /// second panel. Only the five comparison types match an inner case, so for None, List and
        /// Custom nothing changes. Example: Date with GreaterThan gives the first box the
        /// lb_startDate label and hides the second. Date with LessThan puts lb_endDate on that same
        /// first box.
        /// </summary>
        private void OnDataValidationOperatorChanged()
        {
            var op = GetDataValidationOperator();
            var type = GetDataValidationType();
            switch (op)
            {
                case DataValidationOperator.Between:
                case DataValidationOperator.NotBetween:
                    switch (type)
                    {
                        case DataValidationType.WholeNumber:
                        case DataValidationType.Decimal:
                        case DataValidationType.TextLength:
                            lblMinimum.Content = resourceManager.GetString("lb_minimum");
                            lblMaximum.Content = resourceManager.GetString("lb_maximum");
                            value1Panel.Visibility = Visibility.Visible;
                            value2Panel.Visibility = Visibility.Visible;
                            break;
                        case DataValidationType.Date:
                            lblMinimum.Content = resourceManager.GetString("lb_startDate");
                            lblMaximum.Content = resourceManager.GetString("lb_endDate");
                            value1Panel.Visibility = Visibility.Visible;
                            value2Panel.Visibility = Visibility.Visible;
                            break;
                        case DataValidationType.Time:
                            lblMinimum.Content = resourceManager.GetString("lb_startTime");
                            lblMaximum.Content = resourceManager.GetString("lb_endTime");
                            value1Panel.Visibility = Visibility.Visible;
                            value2Panel.Visibility = Visibility.Visible;
                            break;
                    }

                    break;
                case DataValidationOperator.EqualTo:
                case DataValidationOperator.NotEqualTo:
                    switch (type)
                    {
                        case DataValidationType.WholeNumber:
                        case DataValidationType.Decimal:
                            lblMinimum.Content = resourceManager.GetString("lb_value");
                            value1Panel.Visibility = Visibility.Visible;
                            value2Panel.Visibility = Visibility.Hidden;
                            break;
                        case DataValidationType.Date:
                            lblMinimum.Content = resourceManager.GetString("lb_date");
                            value1Panel.Visibility = Visibility.Visible;
                            value2Panel.Visibility = Visibility.Hidden;
                            break;
                        case DataValidationType.Time:
                            lblMinimum.Content = resourceManager.GetString("lb_time");
                            value1Panel.Visibility = Visibility.Visible;
                            value2Panel.Visibility = Visibility.Hidden;
                            break;
                        case DataValidationType.TextLength:
                            lblMinimum.Content = resourceManager.GetString("lb_length");
                            value1Panel.Visibility = Visibility.Visible;
                            value2Panel.Visibility = Visibility.Hidden;
                            break;
                    }

                    break;
                case DataValidationOperator.GreaterThan:
                case DataValidationOperator.GreaterThanOrEqualTo:
                    switch (type)
                    {
                        case DataValidationType.WholeNumber:
                        case DataValidationType.Decimal:
                        case DataValidationType.TextLength:
                            lblMinimum.Content = resourceManager.GetString("lb_minimum");
                            value1Panel.Visibility = Visibility.Visible;
                            value2Panel.Visibility = Visibility.Hidden;
                            break;
                        case DataValidationType.Date:
                            lblMinimum.Content = resourceManager.GetString("lb_startDate");
                            value1Panel.Visibility = Visibility.Visible;
                            value2Panel.Visibility = Visibility.Hidden;
                            break;
                        case DataValidationType.Time:
                            lblMinimum.Content = resourceManager.GetString("lb_startTime");
                            value1Panel.Visibility = Visibility.Visible;
                            value2Panel.Visibility = Visibility.Hidden;
                            break;
                    }

                    break;
                case DataValidationOperator.LessThan:
                case DataValidationOperator.LessThanOrEqualTo:
                    switch (type)
                    {
                        case DataValidationType.WholeNumber:
                        case DataValidationType.Decimal:
                        case DataValidationType.TextLength:
                            // For upper-bound operators the single first box carries the maximum
                            // label, and the second box stays hidden.
                            lblMinimum.Content = resourceManager.GetString("lb_maximum");
                            value1Panel.Visibility = Visibility.Visible;
                            value2Panel.Visibility = Visibility.Hidden;
                            break;
                        case DataValidationType.Date:
                            lblMinimum.Content = resourceManager.GetString("lb_endDate");
                            value1Panel.Visibility = Visibility.Visible;
                            value2Panel.Visibility = Visibility.Hidden;
                            break;
                        case DataValidationType.Time:
                            lblMinimum.Content = resourceManager.GetString("lb_endTime");
                            value1Panel.Visibility = Visibility.Visible;
                            value2Panel.Visibility = Visibility.Hidden;
                            break;
                    }

                    break;
            }
        }

        /// <summary>
        /// Decodes the type combo's index. This order must match the item order added in
        /// LocalizeGUIStrings. An index of -1 or above 7 gives None.
        /// </summary>
        private DataValidationType GetDataValidationType()
        {
            switch (cbDatavalidationType.SelectedIndex)
            {
                case 0:
                    return DataValidationType.None;
                case 1:
                    return DataValidationType.WholeNumber;
                case 2:
                    return DataValidationType.Decimal;
                case 3:
                    return DataValidationType.List;
                case 4:
                    return DataValidationType.Date;
                case 5:
                    return DataValidationType.Time;
                case 6:
                    return DataValidationType.TextLength;
                case 7:
                    return DataValidationType.Custom;
                default: return DataValidationType.None;
            }
        }

        /// <summary>
        /// Decodes the operator combo's index. Index 5 is LessThan and 6 is GreaterThanOrEqualTo,
        /// the same order as the items added in LocalizeGUIStrings. Any other index gives Between.
        /// </summary>
        private DataValidationOperator GetDataValidationOperator()
        {
            switch (cbDatavalidationOperator.SelectedIndex)
            {
                case 0:
                    return DataValidationOperator.Between;
                case 1:
                    return DataValidationOperator.NotBetween;
                case 2:
                    return DataValidationOperator.EqualTo;
                case 3:
                    return DataValidationOperator.NotEqualTo;
                case 4:
                    return DataValidationOperator.GreaterThan;
                case 5:
                    return DataValidationOperator.LessThan;
                case 6:
                    return DataValidationOperator.GreaterThanOrEqualTo;
                case 7:
                    return DataValidationOperator.LessThanOrEqualTo;
                default:
                    return DataValidationOperator.Between;
            }
        }

        /// <summary>
        /// Decodes the error style combo's index. An index of -1 or any unknown value gives Stop.
        /// </summary>
        private DataValidationErrorStyle GetToErrorStyle()
        {
            switch (cbErrorStyle.SelectedIndex)
            {
                case 0:
                    return DataValidationErrorStyle.Stop;
                case 1:
                    return DataValidationErrorStyle.Warning;
                case 2:
                    return DataValidationErrorStyle.Information;
                default:
                    return DataValidationErrorStyle.Stop;
            }
        }

        /// <summary>
        /// Copies each selection rectangle of the sheet's view, in order, into a new array.
        /// </summary>
        private Reference[] GetSelections(Worksheet worksheet)
        {
            var count = worksheet.View.SelectionCount;
            if (count == 0)
            {
                int row, column;
                worksheet.View.GetActiveCell(out row, out column);
                return new[] { new Reference(0, 0, 1, 1) };
            }

            var references = new Reference[count];
            for (int i = 0; i < count; i++)
            {
                var reference = references[i] = worksheet.View.GetSelection(i);
            }

            return references;
        }

        /// <summary>
        /// Returns the rule's ranges in order. A rule with no ranges yields a one-element array
        /// holding Reference.Empty, not an empty array.
        /// </summary>
        private Reference[] GetDvReferences(DataValidation dataValidation)
        {
            var refsCount = dataValidation.ReferenceCount;
            if (refsCount == 0)
            {
                return new Reference[] { Reference.Empty };
            }

            Reference[] refs = new Reference[refsCount];
            for (int i = 0; i < refsCount; i++)
            {
                refs[i] = dataValidation.GetReference(i);
            }

            return refs;
        }

        /// <summary>
        /// Sets every caption and fills the three combo boxes. Items are appended to whatever the
        /// combos already hold. The order in which they are added fixes the index mapping the
        /// decoding methods rely on.
        /// </summary>
        private void LocalizeGUIStrings()
        {

            _designerDialog.Title = resourceManager.GetString("frm_datavalidation_title");
            tabSettings.Header = resourceManager.GetString("tab_settings");
            tabInputMsg.Header = resourceManager.GetString("tab_message");
            tabErrorAlert.Header = resourceManager.GetString("tab_error");
            tabImeMode.Header = resourceManager.GetString("tab_ime");
            btnClearAll.Content = resourceManager.GetString("bt_clear_all");

            var cbDatavalidation_type_none = resourceManager.GetString("cb_datavalidation_type_none");
            var cbDatavalidation_type_wholenumber =
                resourceManager.GetString("cb_datavalidation_type_wholenumber");
            var cbDatavalidation_type_decimal = resourceManager.GetString("cb_datavalidation_type_decimal");
            var cbDatavalidation_type_list = resourceManager.GetString("cb_datavalidation_type_list");
            var cbDatavalidation_type_date = resourceManager.GetString("cb_datavalidation_type_date");
            var cbDatavalidation_type_time = resourceManager.GetString("cb_datavalidation_type_time");
            var cbDatavalidation_type_textlength =
                resourceManager.GetString("cb_datvalidation_type_textlength");
            var cbDatavalidation_type_custom = resourceManager.GetString("cb_datavalidation_type_custom");

            var cbDatavalidation_operator_between =
                resourceManager.GetString("cb_datavalidation_operator_between");
            var cbDatavalidation_operator_notbetween =
                resourceManager.GetString("cb_datavalidation_operator_notbetween");
            var cbDatavalidation_operator_equalto = resourceManager.GetString("cb_datavalidation_operator_equalto");
            var cbDatavalidation_operator_notequalto =
                resourceManager.GetString("cb_datavalidation_operator_notequalto");
            var cbDatavalidation_operator_greatthan =
                resourceManager.GetString("cb_datavalidation_operator_greatthan");
            var cbDatavalidation_operator_lessthan =
                resourceManager.GetString("cb_datavalidation_operator_lessthan");
            var cbDatavalidation_operator_greatthan_or_equalto =
                resourceManager.GetString("cb_datavalidation_operator_greatthan_or_equalto");
            var cbDatavalidation_operator_lessthan_or_equalto =
                resourceManager.GetString("cb_datavalidation_operator_lessthan_or_equalto");

            var cbErrorStyle_stop = resourceManager.GetString("cb_error_style_stop");
            var cbErrorStyle_warning = resourceManager.GetString("cb_error_style_warning");
            var cbErrorStyle_information = resourceManager.GetString("cb_error_style_information");

            //Setting
            txtBlockCriteria.Text = resourceManager.GetString("group_criteria");
            lblAllow.Content = resourceManager.GetString("lb_allow");
            chkIgnoreBlank.Content = resourceManager.GetString("ckb_ignore_blank_enable");
            chkInCellDropdown.Content = resourceManager.GetString("ckb_incell_dropdown");


            lblDataSettings.Content = resourceManager.GetString("lb_data_enable");
            lblMinimum.Content = resourceManager.GetString("lb_minimum");
            lblMaximum.Content = resourceManager.GetString("lb_maximum");
            ckbApply.Content = resourceManager.GetString("ckb_apply");

            // Item order is the index order that GetDataValidationType decodes. Reordering these
            // lines changes which type is stored without any error.
            cbDatavalidationType.Items.Add(new ComboBoxItem {Content = cbDatavalidation_type_none});
            cbDatavalidationType.Items.Add(new ComboBoxItem {Content = cbDatavalidation_type_wholenumber});
            cbDatavalidationType.Items.Add(new ComboBoxItem {Content = cbDatavalidation_type_decimal});
            cbDatavalidationType.Items.Add(new ComboBoxItem {Content = cbDatavalidation_type_list});
            cbDatavalidationType.Items.Add(new ComboBoxItem {Content = cbDatavalidation_type_date});
            cbDatavalidationType.Items.Add(new ComboBoxItem {Content = cbDatavalidation_type_time});
            cbDatavalidationType.Items.Add(new ComboBoxItem {Content = cbDatavalidation_type_textlength});
            cbDatavalidationType.Items.Add(new ComboBoxItem {Content = cbDatavalidation_type_custom});

            // Order must match GetDataValidationOperator: between, not between, equal, not equal,
            // greater, less, greater or equal, less or equal.
            cbDatavalidationOperator.Items.Add(new ComboBoxItem {Content = cbDatavalidation_operator_between});
            cbDatavalidationOperator.Items.Add(new ComboBoxItem
                {Content = cbDatavalidation_operator_notbetween});
            cbDatavalidationOperator.Items.Add(new ComboBoxItem {Content = cbDatavalidation_operator_equalto});
            cbDatavalidationOperator.Items.Add(new ComboBoxItem
                {Content = cbDatavalidation_operator_notequalto});
            cbDatavalidationOperator.Items.Add(new ComboBoxItem {Content = cbDatavalidation_operator_greatthan});
            cbDatavalidationOperator.Items.Add(new ComboBoxItem {Content = cbDatavalidation_operator_lessthan});
            cbDatavalidationOperator.Items.Add(new ComboBoxItem
                {Content = cbDatavalidation_operator_greatthan_or_equalto});
            cbDatavalidationOperator.Items.Add(new ComboBoxItem
                {Content = cbDatavalidation_operator_lessthan_or_equalto});

            // Order matches GetToErrorStyle and the icon switch in ckbShowError_Checked: Stop,
            // Warning, Information.
            cbErrorStyle.Items.Add(new ComboBoxItem {Content = cbErrorStyle_stop});
            cbErrorStyle.Items.Add(new ComboBoxItem {Content = cbErrorStyle_warning});
            cbErrorStyle.Items.Add(new ComboBoxItem {Content = cbErrorStyle_information});

            //InputMessage
            ckbShowMessage.Content = resourceManager.GetString("ckb_show_input_message");
            txtBlockInputMessage.Text = resourceManager.GetString("group_prompt_message");
            lbPromptTitle.Content = resourceManager.GetString("lb_prompt_title_enable");
            lbPromptMessage.Content = resourceManager.GetString("lb_prompt_message_enable");


            //ErrorAlert
            ckbShowError.Content = resourceManager.GetString("ckb_show_error");
            txtBlockErrorAlert.Text = resourceManager.GetString("group_error_alert");
            lbErrorStyle.Content = resourceManager.GetString("lb_error_style_disable");
            lbErrorTitle.Content = resourceManager.GetString("lb_error_title_disable");
            lbErrorMessage.Content = resourceManager.GetString("lb_error_message_enable");

            //ImeMode
            txtBlockIME.Text = resourceManager.GetString("tab_ime_group_title");
            lblChooseImeMode.Content = resourceManager.GetString("tab_ime");

        }

        /// <summary>
        /// Picks the message for an empty required box, keyed by type and operator. TextLength
        /// reuses the Number keys except for EqualTo and NotEqualTo. List, None, and any type and
        /// operator pair without an inner match fall through to the list-source message.
        /// </summary>
        private string GetDataValidationEmptyMessage(DataValidationType type, DataValidationOperator op)
        {
            switch (type)
            {
                case DataValidationType.Custom:
                    return resourceManager.GetString("DataValidation.Custom.IsEmpty");
                case DataValidationType.WholeNumber:
                case DataValidationType.Decimal:
                    switch (op)
                    {
                        case DataValidationOperator.Between:
                        case DataValidationOperator.NotBetween:
                            return resourceManager.GetString("DataValidation.Number.Between.IsEmpty");
                        case DataValidationOperator.EqualTo:
                        case DataValidationOperator.NotEqualTo:
                            return resourceManager.GetString("DataValidation.Number.Equal.IsEmpty");
                        case DataValidationOperator.GreaterThan:
                        case DataValidationOperator.GreaterThanOrEqualTo:
                            return resourceManager.GetString("DataValidation.Number.GreaterThan.IsEmpty");
                        case DataValidationOperator.LessThan:
                        case DataValidationOperator.LessThanOrEqualTo:
                            return resourceManager.GetString("DataValidation.Number.LessThan.IsEmpty");
                    }

                    break;
                case DataValidationType.Date:
                    switch (op)
                    {
                        case DataValidationOperator.Between:
                        case DataValidationOperator.NotBetween:
                            return resourceManager.GetString("DataValidation.Date.Between.IsEmpty");
                        case DataValidationOperator.EqualTo:
                        case DataValidationOperator.NotEqualTo:
                            return resourceManager.GetString("DataValidation.Date.Equal.IsEmpty");
                        case DataValidationOperator.GreaterThan:
                        case DataValidationOperator.GreaterThanOrEqualTo:
                            return resourceManager.GetString("DataValidation.Date.GreaterThan.IsEmpty");
                        case DataValidationOperator.LessThan:
                        case DataValidationOperator.LessThanOrEqualTo:
                            return resourceManager.GetString("DataValidation.Date.LessThan.IsEmpty");
                    }

                    break;
                case DataValidationType.Time:
                    switch (op)
                    {
                        case DataValidationOperator.Between:
                        case DataValidationOperator.NotBetween:
                            return resourceManager.GetString("DataValidation.Time.Between.IsEmpty");
                        case DataValidationOperator.EqualTo:
                        case DataValidationOperator.NotEqualTo:
                            return resourceManager.GetString("DataValidation.Time.Equal.IsEmpty");
                        case DataValidationOperator.GreaterThan:
                        case DataValidationOperator.GreaterThanOrEqualTo:
                            return resourceManager.GetString("DataValidation.Time.GreaterThan.IsEmpty");
                        case DataValidationOperator.LessThan:
                        case DataValidationOperator.LessThanOrEqualTo:
                            return resourceManager.GetString("DataValidation.Time.LessThan.IsEmpty");
                    }

                    break;
                case DataValidationType.TextLength:
                    switch (op)
                    {
                        case DataValidationOperator.Between:
                        case DataValidationOperator.NotBetween:
                            return resourceManager.GetString("DataValidation.Number.Between.IsEmpty");
                        case DataValidationOperator.EqualTo:
                        case DataValidationOperator.NotEqualTo:
                            return resourceManager.GetString("DataValidation.TextLength.Equal.IsEmpty");
                        case DataValidationOperator.GreaterThan:
                        case DataValidationOperator.GreaterThanOrEqualTo:
                            return resourceManager.GetString("DataValidation.Number.GreaterThan.IsEmpty");
                        case DataValidationOperator.LessThan:
                        case DataValidationOperator.LessThanOrEqualTo:
                            return resourceManager.GetString("DataValidation.Number.LessThan.IsEmpty");
                    }

                    break;
            }

            return resourceManager.GetString("DataValidation.ListSource.IsEmpty");
        }

        /// <summary>
        /// Message for the InvalidDate restriction. Every type other than Date and Time gets the
        /// number wording.
        /// </summary>
        private string GetDataValidationMaxMinString(DataValidationType type)
        {
            switch (type)
            {
                case DataValidationType.Date:
                    return resourceManager.GetString("DataValidation.Date.MaxMin");
                case DataValidationType.Time:
                    return resourceManager.GetString("DataValidation.Time.MaxMin");
                default:
                    return resourceManager.GetString("DataValidation.Number.MaxMin");
            }
        }

        /// <summary>
        /// Message for a non-numeric bound. Between and NotBetween pick the minimum or maximum text
        /// using isFirstValue. Greater-than operators always report the minimum. The default
        /// branch, LessThan and LessThanOrEqualTo, always reports the maximum.
        /// </summary>
        private string GetDataValidationNumericValue(DataValidationType type, DataValidationOperator op,
            bool isFirstValue)
        {
            switch (op)
            {
                case DataValidationOperator.Between:
                case DataValidationOperator.NotBetween:
                    return isFirstValue
                        ? resourceManager.GetString("DataValidation.Number.NumericOnly.MinValue")
                        : resourceManager.GetString("DataValidation.Number.NumericOnly.MaxValue");
                case DataValidationOperator.EqualTo:
                case DataValidationOperator.NotEqualTo:
                    if (type == DataValidationType.TextLength)
                    {
                        return resourceManager.GetString("DataValidation.TextLength.NumericOnly.Value");
                    }

                    return resourceManager.GetString("DataValidation.Number.NumericOnly.Value");
                case DataValidationOperator.GreaterThan:
                case DataValidationOperator.GreaterThanOrEqualTo:
                    return resourceManager.GetString("DataValidation.Number.NumericOnly.MinValue");
                default:
                    return resourceManager.GetString("DataValidation.Number.NumericOnly.MaxValue");
            }
        }

        /// <summary>
        /// Same shape for date and time bounds. Date gets the date keys, and every other type gets
        /// the time keys.
        /// </summary>
        private string GetDataValidationInvalidValue(DataValidationType type, DataValidationOperator op,
            bool isFirstValue)
        {
            switch (op)
            {
                case DataValidationOperator.Between:
                case DataValidationOperator.NotBetween:
                    if (type == DataValidationType.Date)
                    {
                        return isFirstValue
                            ? resourceManager.GetString("DataValidation.Date.InValid.MinValue")
                            : resourceManager.GetString("DataValidation.Date.InValid.MaxValue");
                    }

                    return isFirstValue
                        ? resourceManager.GetString("DataValidation.Time.InValid.MinValue")
                        : resourceManager.GetString("DataValidation.Time.InValid.MaxValue");
                case DataValidationOperator.EqualTo:
                case DataValidationOperator.NotEqualTo:
                    if (type == DataValidationType.Date)
                    {
                        return resourceManager.GetString("DataValidation.Date.InValid.Value");
                    }

                    return resourceManager.GetString("DataValidation.Time.InValid.Value");
                case DataValidationOperator.GreaterThan:
                case DataValidationOperator.GreaterThanOrEqualTo:
                    if (type == DataValidationType.Date)
                    {
                        return resourceManager.GetString("DataValidation.Date.InValid.MinValue");
                    }

                    return resourceManager.GetString("DataValidation.Time.InValid.MinValue");
                default:
                    if (type == DataValidationType.Date)
                    {
                        return resourceManager.GetString("DataValidation.Date.InValid.MaxValue");
                    }

                    return resourceManager.GetString("DataValidation.Time.InValid.MaxValue");
            }
        }

        /// <summary>
        /// Validates the two boxes and throws ArgumentException with a localized message on the
        /// first problem found. It sets invalidInput to the editor that should receive focus. It
        /// returns normally for type None or when ParseInput reports no restriction. Callers catch
        /// the exception, show its message, and focus invalidInput.
        /// </summary>
        private void CheckValidFormula(ref RichTextEditor invalidInput)
        {
            invalidInput = null;
            var type = GetDataValidationType();
            var op = GetDataValidationOperator();

            if (type != DataValidationType.None)
            {
                var value1 = tbValue1.Text;
                var value2 = tbValue2.Text;
                // An empty first box fails before any parsing. For List this shows the list-source
                // message from GetDataValidationEmptyMessage.
                if (string.IsNullOrEmpty(value1))
                {
                    invalidInput = tbValue1.FormulaTextBox;
                    throw new ArgumentException(GetDataValidationEmptyMessage(type, op));
                }

                // The second value matters only for comparison types with Between or NotBetween.
                // Otherwise an empty string is passed to ParseInput, so leftover text in the
                // hidden second box is ignored.
                bool hasCheckValue = type != DataValidationType.List && type != DataValidationType.Custom &&
                                     (op == DataValidationOperator.Between || op == DataValidationOperator.NotBetween);
                try
                {
                    var restrictedDueToContent = GrapeCity.Spreadsheet.BuiltInDataValidation.ParseInput(_activeSheet,
                        value1,
                        hasCheckValue ? value2 : "",
                        _contextRow,
                        _contextColumn, type, op,
                        out var first, out var first1, out var second, out var second1);

                    // True when ParseInput produced neither first output. It decides whether a
                    // numeric or date error is attributed to the first box or the second.
                    var isFirstValue = (first == null && first1 == null);
                    // Even with no restriction and a parsed first value, an empty second box under
                    // a range operator is still reported as an error.
                    if (restrictedDueToContent == DataRestrictions.None && !isFirstValue)
                    {
                        if (hasCheckValue && string.IsNullOrEmpty(value2))
                        {
                            invalidInput = tbValue2.FormulaTextBox;
                            throw new ArgumentException(GetDataValidationEmptyMessage(type, op));
                        }
                    }

                    // Each restriction maps to one resource message. Only InvalidNumericValue and
                    // InvalidDateTimeValue use isFirstValue to choose the box.
                    switch (restrictedDueToContent)
                    {
                        case DataRestrictions.InvalidDate:
                            invalidInput = tbValue1.FormulaTextBox;
                            throw new ArgumentException(GetDataValidationMaxMinString(type));
                        case DataRestrictions.ExternalReference:
                            invalidInput = tbValue1.FormulaTextBox;
                            throw new ArgumentException(resourceManager.GetString("DataValidation.ExternalReference"));
                        case DataRestrictions.RanagesOrArrays:
                            invalidInput = tbValue1.FormulaTextBox;
                            throw new ArgumentException(
                                resourceManager.GetString("DataValidation.ReferenceOperatorsOrArrayConstants"));
                        case DataRestrictions.MultiSheet:
                            invalidInput = tbValue1.FormulaTextBox;
                            throw new ArgumentException(
                                resourceManager.GetString("DataValidation.InvalidMultiReference"));
                        case DataRestrictions.InvalidReference:
                            invalidInput = tbValue1.FormulaTextBox;
                            throw new ArgumentException(resourceManager.GetString("DataValidation.InvalidReference"));
                        case DataRestrictions.NameNotFound:
                            invalidInput = tbValue1.FormulaTextBox;
                            throw new ArgumentException(resourceManager.GetString("DataValidation.NotFoundNamedRange"));
                        case DataRestrictions.ListStringTooLong:
                            invalidInput = tbValue1.FormulaTextBox;
                            throw new ArgumentException(resourceManager.GetString("DataValidation.ListSource"));
                        case DataRestrictions.InvalidNumericValue:
                            if (isFirstValue)
                            {
                                invalidInput = tbValue1.FormulaTextBox;
                            }
                            else
                            {
                                invalidInput = tbValue2.FormulaTextBox;
                            }

                            throw new ArgumentException(GetDataValidationNumericValue(type, op, isFirstValue));
                        // This case throws without setting invalidInput, so it stays null and the
                        // caller's FocusControl call does nothing.
                        case DataRestrictions.NotIntegerNumber:
                            if (type == DataValidationType.TextLength)
                            {
                                throw new ArgumentException(
                                    resourceManager.GetString("DataValidation.TextLength.IntegerOnly"));
                            }

                            throw new ArgumentException(
                                resourceManager.GetString("DataValidation.WholeNumber.IntegerOnly"));
                        case DataRestrictions.InvalidDateTimeValue:
                            if (isFirstValue)
                            {
                                invalidInput = tbValue1.FormulaTextBox;
                            }
                            else
                            {
                                invalidInput = tbValue2.FormulaTextBox;
                            }

                            throw new ArgumentException(GetDataValidationInvalidValue(type, op, isFirstValue));
                        case DataRestrictions.NumberSmallZero:
                            invalidInput = tbValue1.FormulaTextBox;
                            throw new ArgumentException(resourceManager.GetString("DataValidation.NegativeValue"));
                        // Points at whichever box is blank or whitespace, checking the first box
                        // first. If neither is blank, invalidInput stays null.
                        case DataRestrictions.ValueEmpty:
                            if (string.IsNullOrWhiteSpace(value1))
                            {
                                invalidInput = tbValue1.FormulaTextBox;
                            }
                            else if (string.IsNullOrWhiteSpace(value2))
                            {
                                invalidInput = tbValue2.FormulaTextBox;
                            }

                            throw new ArgumentException(resourceManager.GetString("DataValidation.MissingBetween"));
                        // Any other restriction is reported as an invalid formula on the first
                        // box.
                        default:
                            invalidInput = tbValue1.FormulaTextBox;
                            throw new ArgumentException(resourceManager.GetString("DataValidation.InvalidFormula"));
                        // Only the None restriction lets validation pass.
                        case DataRestrictions.None:
                            return;
                    }
                }
                catch
                {
                    throw;
                }

            }
        }

        /// <summary>
        /// Focuses the control and, by default, selects all its text with MoveToDocumentStart
        /// followed by SelectToDocumentEnd. A null control is ignored, which matters because
        /// invalidInput can be null.
        /// </summary>
        private void FocusControl(Control control, bool selectAll = true)
        {
            if (control != null)
            {
                control.Focus();
                if (selectAll)
                {
                    if (control is IInputElement executer)
                    {
                        // Both editing commands use the control itself as their target, so the
                        // selection spans that control's whole document.
                        EditingCommands.MoveToDocumentStart.Execute(null, executer);
                        EditingCommands.SelectToDocumentEnd.Execute(null, executer);
                    }
                }
            }
        }

        /// <summary>
        /// Resets the controls to the defaults that ShouldCreateBuiltInDataValidation checks for,
        /// except that the IME mode becomes whichever item sits at index 0. _isModified is set
        /// explicitly, so Execute applies the reset even if no control actually changed.
        /// </summary>
        private void btnClearAll_Click(object sender, RoutedEventArgs e)
        {
            cbDatavalidationType.SelectedIndex = 0;
            cbDatavalidationOperator.SelectedIndex = 0;
            chkIgnoreBlank.IsChecked = true;
            tbValue1.FormulaTextBox.Text = "";
            tbValue2.FormulaTextBox.Text = "";
            chkInCellDropdown.IsChecked = true;
            chkInCellDropdown.Visibility = Visibility.Hidden;
            cbImeMode.SelectedIndex = 0;

            ckbShowMessage.IsChecked = true;
            tbPromptTitle.Clear();
            tbPromptMessage.Clear();

            ckbShowError.IsChecked = true;
            cbErrorStyle.SelectedIndex = 0;
            tbErrorTitle.Clear();
            tbErrorMessage.Clear();
            _isModified = true;
        }

        /// <summary>
        /// Leaving the settings tab validates the formulas first, and on failure warns and sends
        /// the user back. Both dispatcher calls run after this handler returns. The tab switch runs
        /// at normal priority. The focus call waits until ContextIdle, after layout and rendering,
        /// so the restored tab's editor exists when it is focused.
        /// </summary>
        private void TabControl_TabSelected(object sender, RoutedEventArgs e)
        {
            // The IsLoaded check skips validation until the Loaded handler has filled the form.
            if (e.Source is TabItem && IsLoaded)
            {
                var tabItem = (TabItem)sender;
                if (tabItem != tabSettings)
                {
                    RichTextEditor invalidInput = null;
                    try
                    {
                        CheckValidFormula(ref invalidInput);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, ResourceManagers.Constants.DefaultDialogTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            tabControl.SelectedIndex = 0;
                        }));
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            FocusControl(invalidInput);
                        }), System.Windows.Threading.DispatcherPriority.ContextIdle);
                    }
                }
            }
        }

        /// <summary>
        /// Selects all the text whenever one of the plain text boxes gains focus.
        /// </summary>
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            ((TextBox)sender).SelectAll();
        }

        private void cbDatavalidationType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            OnDataValidationTypeChanged();
        }

        private void cbDatavalidationOperator_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            OnDataValidationOperatorChanged();
        }

        /// <summary>
        /// The prompt title, the prompt message and their labels are enabled only while
        /// ckbShowMessage is checked.
        /// </summary>
        private void ckbShowMessage_Checked(object sender, RoutedEventArgs e)
        {
            if (ckbShowMessage.IsChecked.Value)
            {
                lbPromptTitle.IsEnabled = true;
                lbPromptMessage.IsEnabled = true;
                tbPromptMessage.IsEnabled = true;
                tbPromptTitle.IsEnabled = true;
            }
            else
            {
                lbPromptTitle.IsEnabled = false;
                lbPromptMessage.IsEnabled = false;
                tbPromptMessage.IsEnabled = false;
                tbPromptTitle.IsEnabled = false;
            }
        }

        /// <summary>
        /// When checked, enables the error panel and shows exactly one icon for the current style.
        /// When unchecked, disables the panel and hides all three icons. A null IsChecked leaves
        /// everything unchanged. A SelectedIndex of -1 falls to the default branch and shows the
        /// Stop icon.
        /// </summary>
        private void ckbShowError_Checked(object sender, RoutedEventArgs e)
        {
            if (ckbShowError.IsChecked == null)
            {
                return;
            }

            if (ckbShowError.IsChecked.Value)
            {
                errorMsgPanel.IsEnabled = true;
                switch (cbErrorStyle.SelectedIndex)
                {
                    case 1:
                        errorStyleWarningIcon.Visibility = Visibility.Visible;
                        errorStyleStopIcon.Visibility = Visibility.Collapsed;
                        errorStyleInfoIcon.Visibility = Visibility.Collapsed;
                        break;
                    case 2:
                        errorStyleInfoIcon.Visibility = Visibility.Visible;
                        errorStyleStopIcon.Visibility = Visibility.Collapsed;
                        errorStyleWarningIcon.Visibility = Visibility.Collapsed;
                        break;
                    default:
                        errorStyleStopIcon.Visibility = Visibility.Visible;
                        errorStyleWarningIcon.Visibility = Visibility.Collapsed;
                        errorStyleInfoIcon.Visibility = Visibility.Collapsed;
                        break;
                }
            }
            else
            {
                errorMsgPanel.IsEnabled = false;
                errorStyleStopIcon.Visibility = Visibility.Collapsed;
                errorStyleWarningIcon.Visibility = Visibility.Collapsed;
                errorStyleInfoIcon.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Shows the icon for the chosen style. A negative index, which occurs while the combo has
        /// no selection, is ignored.
        /// </summary>
        private void cbErrorStyle_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbErrorStyle.SelectedIndex < 0)
            {
                return;
            }

            var test = GetToErrorStyle();
            switch (test)
            {
                case DataValidationErrorStyle.Stop:
                    errorStyleStopIcon.Visibility = Visibility.Visible;
                    errorStyleWarningIcon.Visibility = Visibility.Collapsed;
                    errorStyleInfoIcon.Visibility = Visibility.Collapsed;
                    break;
                case DataValidationErrorStyle.Warning:
                    errorStyleStopIcon.Visibility = Visibility.Collapsed;
                    errorStyleWarningIcon.Visibility = Visibility.Visible;
                    errorStyleInfoIcon.Visibility = Visibility.Collapsed;
                    break;
                case DataValidationErrorStyle.Information:
                    errorStyleStopIcon.Visibility = Visibility.Collapsed;
                    errorStyleWarningIcon.Visibility = Visibility.Collapsed;
                    errorStyleInfoIcon.Visibility = Visibility.Visible;
                    break;
            }
        }

        public void OnClosing()
        {

        }

        public void OnShown()
        {

        }

        /// <summary>
        /// Always returns true; the real validation happens inside IDialogControl.Execute.
        /// </summary>
        public bool ValidateValue()
        {
            return true;
        }
        /// <summary>
        /// Entry point through which the host window applies the dialog. It returns true without
        /// doing anything for an unmodified form, and false after showing a warning when validation
        /// fails. Otherwise it returns Execute's result, after refocusing the host control and
        /// requesting a new arrange pass.
        /// </summary>
        bool IDialogControl.Execute()
        {
            if (!_isModified)
            {
                return true;
            }

            RichTextEditor invalidInput = null;
            bool result;
            try
            {
                CheckValidFormula(ref invalidInput);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, ResourceManagers.Constants.DefaultDialogTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                // MessageBox.Show blocks until the message is closed, so these deferred calls
                // switch back to the settings tab and focus the bad box afterwards. The focus call
                // runs at ContextIdle, after the tab switch has been laid out.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    tabControl.SelectedIndex = 0;
                }));
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    FocusControl(invalidInput);
                }), System.Windows.Threading.DispatcherPriority.ContextIdle);
                return false;
            }

            // Reached only after CheckValidFormula has passed.
            result = Execute();
            if (Spread != null)
            {
                Spread.Focus();
                var workbook = Spread.WorkbookInternal;
                Spread.InvalidateArrange();
            }

            return result;
        }

        /// <summary>
        /// Must be called before the control loads. The cast throws InvalidCastException for a
        /// DesignerDialogBase that is not a ModelessWindow.
        /// </summary>
        public void AttachToDialogWindow(DesignerDialogBase dialog)
        {
            _designerDialog = (ModelessWindow)dialog;
            // The window sizes itself to the dialog content and cannot be resized by the user.
            dialog.SizeToContent = SizeToContent.WidthAndHeight;
            dialog.ResizeMode = ResizeMode.NoResize;
        }
        public System.Windows.Input.ICommand Command { get; set; }

        public object Value { get; set; }
    }
}
