/*
 * This is the Sheet tab of a page setup dialog. It copies the active sheet's page setup into form
 * controls and writes validated values back. The constructor builds the controls, tags the error
 * combo items and loads localized text, and it also adds the two page order items. On the first
 * Loaded event, Init fills the controls and GetFormula turns stored references into box text.
 * Execute first calls CheckValidateValue, which parses the three reference boxes into the three
 * reference fields, and only then copies those fields and the other controls into the page setup.
 * If parsing fails, HandleError warns the user and nothing is written.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using G = GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.Controls;
using GrapeCity.Wpf.SpreadSheet.Dialogs.Conditional;
using GrapeCity.Wpf.SpreadSheet.UI;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    /// <summary>
    /// PageSetup_Sheet.xaml の相互作用ロジック
    /// </summary>
    internal partial class PageSetup_Sheet : UserControl, IPageSetupTab
    {
        // reference for print area.
        private G.Reference _refPrintArea = G.Reference.Empty;
        // reference for rows to repeat.
        private G.Reference _refRowsToRepeat = G.Reference.Empty;
        // reference for columns to repeat.
        private G.Reference _refColumnsToRepeat = G.Reference.Empty;

        /// <summary>
        /// Source of ActiveSheet.PageSetup, read in Init and written in Execute; only the
        /// constructor that takes it assigns it.
        /// </summary>
        BelnoRex _spread;
        /// <summary>
        /// Becomes true after the first Loaded event, so Init and AttachEvents run once even if
        /// Loaded fires again. Execute also uses it to skip saving when the tab was never shown.
        /// </summary>
        bool _isLoaded;
        /// <summary>
        /// When true, Init disables the three reference boxes instead of setting them up for range
        /// entry.
        /// </summary>
        bool _isPrint;

        /// <summary>
        /// Evaluated on each access, so every lookup goes to the shared page setup resource set.
        /// </summary>
        private System.Resources.ResourceManager resourceManager => UI.ResourceManagers.PageSetup;

        #region Constructor

        public PageSetup_Sheet()
        {

        }

        /// <summary>
        /// InitializeComponent must run first, because every following step indexes into the
        /// controls it creates.
        /// </summary>
        public PageSetup_Sheet(BelnoRex spread, ModelessWindow modelessWindow, bool isPrint = false)
        {
            InitializeComponent();
            _spread = spread;
            _isPrint = isPrint;

            // Must set tag at code, because language behavior change.
            ((ComboBoxItem)cboCellErrorsAs.Items[0]).Tag = G.Printing.PrintErrors.Displayed;
            ((ComboBoxItem)cboCellErrorsAs.Items[1]).Tag = G.Printing.PrintErrors.Blank;
            ((ComboBoxItem)cboCellErrorsAs.Items[2]).Tag = G.Printing.PrintErrors.Dash;
            ((ComboBoxItem)cboCellErrorsAs.Items[3]).Tag = G.Printing.PrintErrors.NA;

            // A null window is allowed; the three boxes are then simply not hooked.
            if (modelessWindow != null)
            {
                modelessWindow.HookBoxEvents(tbPrintArea);
                modelessWindow.HookBoxEvents(tbRowsToRepeat);
                modelessWindow.HookBoxEvents(tbColumnsToRepeat);
            }
            // InitResource also adds the two PageOrderItems, so it has to run before Init, which
            // indexes PageOrders.Items[0] and [1].
            InitResource();
        }
        #endregion

        #region Events

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_isLoaded)
            {
                // Init fills the controls before AttachEvents registers the Checked handler.
                Init();
                AttachEvents();
                _isLoaded = true;
            }
        }

        private void AttachEvents()
        {
            // Registered on the whole control, this receives the bubbling Checked event from any
            // ToggleButton inside it, checkboxes included, so PageOrderChecked filters by source.
            this.AddHandler(System.Windows.Controls.Primitives.ToggleButton.CheckedEvent, new RoutedEventHandler(this.PageOrderChecked));
        }


        /// <summary>
        /// Scans the page order items for the checked one and loads the image path in its Data;
        /// checking the second item shows the OverDown picture.
        /// </summary>
        public void PageOrderChecked(object sender, RoutedEventArgs e)
        {
            // Get RadioButton from original event's source.
            RadioButton rb = e.OriginalSource as RadioButton;
            // Checked events from checkboxes such as chkGridlines also arrive here and are ignored
            // because their source is not a RadioButton.
            if (rb != null)
            {
                // Find Radiobutton that is checked. Now arrow it.
                foreach (PageOrderItem p in PageOrders.Items)
                {
                    if (p.IsChecked == true)
                    {
                        imgPageOrder.Source = new BitmapImage(new System.Uri(p.Data.ToString(), System.UriKind.Relative));
                        // Only the first checked item is used.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// When change source by using Radiobutton, set imgPageOrder's source.
        /// </summary>
        private void PageOrder_Checked(object sender, RoutedEventArgs e)
        {
            // Any sender that is not a RadioButton is ignored, leaving the image unchanged.
            RadioButton rb = sender as RadioButton;

            if (rb == null)
            {
                return;
            }
            // The button's Tag holds the relative pack path of the image to show.
            imgPageOrder.Source = new BitmapImage(new System.Uri(rb.Tag.ToString(), System.UriKind.Relative));
        }
        #endregion

        #region Private method

        /// <summary>
        /// Init control's value. Get setting from WorkSheet.PageSetting.
        /// </summary>
        private void Init()
        {
            // Without an active sheet, the controls keep their XAML defaults.
            if (_spread.ActiveSheet == null)
            {
                return;
            }
            if (_isPrint)
            {
                tbPrintArea.IsEnabled = false;
                tbRowsToRepeat.IsEnabled = false;
                tbColumnsToRepeat.IsEnabled = false;
            }
            else
            {
                // Set form setting.
                tbPrintArea.FormulaAsRelative = false;
                tbRowsToRepeat.FormulaAsRelative = false;
                // The rows box uses Row mode and the columns box Column mode, matching the
                // whole-row and whole-column references that CheckValidateValue builds from them.
                tbRowsToRepeat.SelectionMode = GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Adapters.SelectionAdapterMode.Row;
                tbColumnsToRepeat.FormulaAsRelative = false;
                tbColumnsToRepeat.SelectionMode = GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Adapters.SelectionAdapterMode.Column;
                tbPrintArea.IsAppendingMode = true;
                tbRowsToRepeat.IsAppendingMode = true;
                tbColumnsToRepeat.IsAppendingMode = true;
                // The leading "=" is switched off here, but CheckValidateValue strips it anyway,
                // so typed text parses with or without it.
                tbPrintArea.StartWithEqualSign = false;
                tbRowsToRepeat.StartWithEqualSign = false;
                tbColumnsToRepeat.StartWithEqualSign = false;
                tbPrintArea.CanChangeReferenceSource = false;
                tbRowsToRepeat.CanChangeReferenceSource = false;
                tbColumnsToRepeat.CanChangeReferenceSource = false;
                tbPrintArea.FocusToRange = true;
                tbRowsToRepeat.FocusToRange = true;
                tbColumnsToRepeat.FocusToRange = true;
            }

            G.Printing.IPageSetup pageSetup = _spread.ActiveSheet.PageSetup;

            // Init formula control.
            tbPrintArea.Text = GetFormula(_spread, pageSetup.PrintArea);
            // GetFormula rewrites references that span the whole sheet height or width into
            // row-only or column-only form before turning them into text.
            tbRowsToRepeat.Text = GetFormula(_spread, pageSetup.PrintTitleRows);
            tbColumnsToRepeat.Text = GetFormula(_spread, pageSetup.PrintTitleColumns);

            // Init other controls.
            chkGridlines.IsChecked = pageSetup.PrintGridlines;
            // Selects the combo item whose Tag equals the stored PrintErrors value. If none
            // matches, the selection is left as it was.
            for (int i = 0, size = cboCellErrorsAs.Items.Count; i < size; i++)
            {
                if ((G.Printing.PrintErrors)((ComboBoxItem)cboCellErrorsAs.Items[i]).Tag == pageSetup.PrintErrors)
                {
                    cboCellErrorsAs.SelectedIndex = i;
                    break;
                }
            }

            chkBlackAndWhite.IsChecked = pageSetup.BlackAndWhite;
            chkDraftQuality.IsChecked = pageSetup.Draft;
            chkRowAndColumnHeadings.IsChecked = pageSetup.PrintHeadings;

            // Index 0 is the DownThenOver item and index 1 the OverThenDown item, in the order
            // InitResource added them.
            int index = 0;
            if (pageSetup.Order == G.Printing.Order.OverThenDown)
                index = 1;
            ((PageOrderItem)PageOrders.Items[index]).IsChecked = true;
            // Checking will fire checke event for radiobutton. So, set image again to avoid wrong settings.
            imgPageOrder.Source = new BitmapImage(new System.Uri(((PageOrderItem)PageOrders.Items[index]).Data.ToString(), System.UriKind.Relative));
        }
        #endregion

        /// <summary>
        /// Init Text for Label and Checkboxes.
        /// </summary>
        private void InitResource()
        {
            // The labels are filled from the page setup resource set.
            lblPrintArea.Content = resourceManager.GetString("PrintArea");
            txtPrintTitles.Text = resourceManager.GetString("PrintTitles");
            lblRowsToRepeat.Content = resourceManager.GetString("RowsToRepeat");
            lblColumnsToRepeat.Content = resourceManager.GetString("ColumnsToRepeat");
            txtPrint.Text = resourceManager.GetString("PrintText");
            chkGridlines.Content = resourceManager.GetString("Gridlines");
            lblCommentsAndNotes.Content = resourceManager.GetString("CommentsAndNotes");
            chkBlackAndWhite.Content = resourceManager.GetString("BlackAndWhite");
            lblCellErrorsAs.Content = resourceManager.GetString("CellErrorsAs");
            chkDraftQuality.Content = resourceManager.GetString("DraftQuality");
            chkRowAndColumnHeadings.Content = resourceManager.GetString("RowAndColumnHeadings");
            txtPageOrder.Text = resourceManager.GetString("PageOrder");

            // Set value and image path into Page Order control.
            var downThenOverItem = new PageOrderItem(resourceManager.GetString("DownThenOver"), "/GrapeCity.Wpf.SpreadSheet;component/Res/Dialogs/PageSetup/Images/DownOver.png");
            var overThenDownItem = new PageOrderItem(resourceManager.GetString("OverThenDown"), "/GrapeCity.Wpf.SpreadSheet;component/Res/Dialogs/PageSetup/Images/OverDown.png");
            // The add order fixes the indices: 0 is DownThenOver and 1 is OverThenDown. Init and
            // Execute both depend on this.
            PageOrders.Items.Add(downThenOverItem);
            PageOrders.Items.Add(overThenDownItem);

            ((ComboBoxItem)cboCommentsAndNotes.Items[0]).Content = resourceManager.GetString("None2");
            ((ComboBoxItem)cboCommentsAndNotes.Items[1]).Content = resourceManager.GetString("AtEndOfSheet");
            ((ComboBoxItem)cboCommentsAndNotes.Items[2]).Content = resourceManager.GetString("AsDisplayedOnSheet");

            ((ComboBoxItem)cboCellErrorsAs.Items[0]).Content = resourceManager.GetString("Displayed");
            ((ComboBoxItem)cboCellErrorsAs.Items[1]).Content = resourceManager.GetString("Blank");
        }

        /// <summary>
        /// Uses -1 in Row/Row2 or Column/Column2 to mean a whole-column or whole-row reference, the
        /// same convention CheckValidateValue uses when it builds the repeat references.
        /// </summary>
        private string GetFormula(BelnoRex spread, G.Reference reference)
        {
            // An empty reference gives an empty box.
            if (reference.IsEmpty())
                return string.Empty;
            var sheet = spread.ActiveSheet;
            // convert the reference to abstract reference
            if (reference.Row == 0 && reference.Row2 >= sheet.RowCount - 1)
            {
                if (reference.Column == 0 && reference.Column2 >= sheet.ColumnCount - 1)
                {
                    // A reference covering the whole sheet becomes a whole-row reference when the
                    // sheet has rows; a sheet with no rows gets whole columns instead.
                    if (sheet.RowCount > 0)
                        reference.Column = reference.Column2 = -1;
                    else
                        reference.Row = reference.Row2 = -1;
                }
                else if (reference.Column != -1)
                {
                    // This runs only if the columns are not already marked whole. Setting rows to
                    // -1 marks whole columns.
                    reference.Row = reference.Row2 = -1;
                }
            }
            else if (reference.Column == 0 && reference.Column2 >= sheet.ColumnCount - 1 && reference.Row != -1)
            {
                // A reference over rows 4 to 9 and all columns becomes whole rows 4 to 9. A Row of
                // -1 is excluded so a reference that is already whole columns stays as it is.
                reference.Column = reference.Column2 = -1;
            }
            // Builds the text shown in the box from the adjusted reference, relative to the active
            // sheet.
            return ConditionalFormatInfoItem.GetApplyRange(new[] { reference }, spread.ActiveSheet, false);
        }

        #region Public method

        /// <summary>
        /// Save control's value into WorkSheet.PageSetting.
        /// </summary>
        public bool Execute()
        {
            // A tab that was never shown never had its controls filled, so it reports success
            // without touching the page setup.
            if (!_isLoaded)
            {
                return true;
            }

            // The reference fields assigned below are only current after this call has filled
            // them.
            if (CheckValidateValue())
            {
                G.Printing.IPageSetup pageSetup = _spread.ActiveSheet.PageSetup;

                pageSetup.PrintArea = _refPrintArea;
                pageSetup.PrintTitleRows = _refRowsToRepeat;
                pageSetup.PrintTitleColumns = _refColumnsToRepeat;
                pageSetup.PrintGridlines = (bool)chkGridlines.IsChecked;
                pageSetup.BlackAndWhite = (bool)chkBlackAndWhite.IsChecked;

                // With nothing selected, the existing PrintErrors value is kept.
                if (cboCellErrorsAs.SelectedIndex != -1)
                {
                    pageSetup.PrintErrors = (G.Printing.PrintErrors)((ComboBoxItem)cboCellErrorsAs.SelectedItem).Tag;
                }

                pageSetup.Draft = (bool)chkDraftQuality.IsChecked;
                pageSetup.PrintHeadings = (bool)chkRowAndColumnHeadings.IsChecked;

                // Item 0 is DownThenOver; any other state saves OverThenDown.
                if (((PageOrderItem)PageOrders.Items[0]).IsChecked)
                {
                    pageSetup.Order = G.Printing.Order.DownThenOver;
                }
                else
                {
                    pageSetup.Order = G.Printing.Order.OverThenDown;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Validating this way also refreshes the three reference fields as a side effect.
        /// </summary>
        bool IPageSetupTab.ValidateValue()
        {
            return CheckValidateValue();
        }
        private bool CheckValidateValue()
        {
            G.Workbook workbook = (G.Workbook)_spread.Workbook;
            string strValue = tbPrintArea.Text;
            G.Reference[] refs;
            // The prefix is lowercased just as each box's text is below, so "Sheet1!" is removed
            // whatever the case. A prefix naming another sheet stays in the text and goes to the
            // parser.
            string sheetName = workbook.ActiveSheet.Name.ToLowerInvariant() + "!";

            // check address of print area
            _refPrintArea = G.Reference.Empty;
            // Empty text leaves the field Empty, which Execute then stores.
            if (!string.IsNullOrEmpty(strValue))
            {
                strValue = strValue.ToLowerInvariant();
                if (strValue.StartsWith("="))
                {
                    strValue = strValue.Substring(1);
                }

                if (strValue.StartsWith(sheetName))
                {
                    strValue = strValue.Substring(sheetName.Length);
                }

                // The comma-separated text is parsed in A1 or R1C1 style, following the
                // calculation engine. Only refs[0] is used afterwards, so any further references
                // in the list are dropped.
                refs = GrapeCity.Spreadsheet.IO.OpenXml.OpenXmlHelper.ParseSequenceReferences(strValue, ',', workbook.WorkbookSet.CalculationEngine.ReferenceStyle == G.ReferenceStyle.A1, true);

                // this addres is error, you should enter the right address.
                if (refs == null || refs[0].Row > refs[0].Row2 || refs[0].Column > refs[0].Column2)
                {
                    // A failed parse or a start row or column past its end rejects the input.
                    return HandleError(tbPrintArea);
                }
                // Fields are reset before each check; an emptied box leaves the reference empty,
                // which clears it.
                _refPrintArea = refs[0];
            }

            // check address of row to repeat
            strValue = tbRowsToRepeat.Text;
            _refRowsToRepeat = G.Reference.Empty;
            if (!string.IsNullOrEmpty(strValue))
            {
                strValue = strValue.ToLowerInvariant();
                if (strValue.StartsWith("="))
                {
                    strValue = strValue.Substring(1);
                }

                if (strValue.StartsWith(sheetName))
                {
                    strValue = strValue.Substring(sheetName.Length);
                }

                refs = GrapeCity.Spreadsheet.IO.OpenXml.OpenXmlHelper.ParseSequenceReferences(strValue, ',', workbook.WorkbookSet.CalculationEngine.ReferenceStyle == G.ReferenceStyle.A1, true);
                // this addres is error, you should enter the right address.
                if (refs == null || refs[0].Row < 0 || refs[0].Row2 < 0)
                {
                    // A reference with a negative row, such as the whole-column form GetFormula
                    // writes, is rejected for rows to repeat.
                    return HandleError(tbRowsToRepeat);
                }

                // Columns are dropped and set to -1. "A2:C4" gives rows 1 to 3, stored as whole
                // rows 2 to 4.
                _refRowsToRepeat = new G.Reference(refs[0].Row, -1, refs[0].Row2, -1);
            }

            // check address of column to repeat
            strValue = tbColumnsToRepeat.Text;
            _refColumnsToRepeat = G.Reference.Empty;
            if (!string.IsNullOrEmpty(strValue))
            {
                strValue = strValue.ToLowerInvariant();
                if (strValue.StartsWith("="))
                {
                    strValue = strValue.Substring(1);
                }

                if (strValue.StartsWith(sheetName))
                {
                    strValue = strValue.Substring(sheetName.Length);
                }

                refs = GrapeCity.Spreadsheet.IO.OpenXml.OpenXmlHelper.ParseSequenceReferences(strValue, ',', workbook.WorkbookSet.CalculationEngine.ReferenceStyle == G.ReferenceStyle.A1, true);
                // this addres is error, you should enter the right address.
                if (refs == null || refs[0].Column < 0 || refs[0].Column2 < 0)
                {
                    // A negative column, as in whole-row form, is rejected for columns to repeat.
                    return HandleError(tbColumnsToRepeat);
                }

                // Rows are dropped here in the same way, so "B1:D9" keeps only columns 1 to 3 as
                // whole columns.
                _refColumnsToRepeat = new G.Reference(-1, refs[0].Column, -1, refs[0].Column2);
            }

            return true;
        }

        /// <summary>
        /// Shows a modal warning, then queues focus and selection for the bad box at ContextIdle,
        /// so they run after the message box has closed and pending work has been done. It returns
        /// false so that callers can return its result directly.
        /// </summary>
        private bool HandleError(FormulaSelection errorControl)
        {
            MessageBox.Show(
                ResourceManagers.ConditionalFormatting.GetString("ConditionalFormattingValue.EnterFormulaInvalid"),
                ResourceManagers.Constants.DefaultDialogTitle,
                MessageBoxButton.OK,
                MessageBoxImage.Warning);
            this.Dispatcher.BeginInvoke(
                new System.Action(() =>
                {
                    errorControl.Focus();
                    errorControl.SelectAll();
                }),
                DispatcherPriority.ContextIdle);

            return false;

        }
        #endregion
    }
}
