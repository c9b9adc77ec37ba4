/*
 * Builds the page tab of the page setup dialog and moves values between its controls and the
 * active sheet's PageSetup. The constructor fills the controls from the sheet and, when a print
 * queue is given, from that printer's page sizes. The first Loaded event then sets the orientation
 * and scaling radio buttons. Keyboard handlers make each pair of radio buttons switch with the
 * arrow keys. Execute validates the first-page-number text, then writes orientation, zoom, fit-to
 * pages, paper size and first page number back to the sheet. A failed check writes nothing.
 */
using System;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GrapeCity.Spreadsheet.Printing;
using GrapeCity.Wpf.SpreadSheet.Controls;
using GrapeCity.Wpf.SpreadSheet.UI;
using PageOrientation = GrapeCity.Spreadsheet.Printing.PageOrientation;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    /// <summary>
    /// PageSetup_Page.xaml 的互動邏輯
    /// </summary>
    internal partial class PageSetup_Page : UserControl, IPageSetupTab
    {
        BelnoRex _spread;
        /// <summary>
        /// May be null; in that case the paper-size list stays empty and orientation falls back to
        /// the sheet value only.
        /// </summary>
        PrintQueue _printQueue;
        /// <summary>
        /// Upper bound on the first page number that CheckValidateValue accepts.
        /// </summary>
        const int MAX_FIRST_PAGE_NUM = 32767;
        const int DEFAULT_ZOOM_PERCENT = 100;        

        /// <summary>
        /// Localized text shown in place of the sentinel -4105, and accepted as input meaning that
        /// same sentinel.
        /// </summary>
        private static string _autoText
        {
            get
            {
                return resourceManager.GetString("Automatic");
            }
        }
        /// <summary>
        /// Guards the Loaded handler so the radio state is set only on the first load, not every
        /// time the tab is loaded again.
        /// </summary>
        bool _isFirstLoaded;

        private static System.Resources.ResourceManager resourceManager
        {
            get
            {
                return ResourceManagers.PageSetup;
            }
        }

        public bool IsLandscape
        {
            get { return rdoLandscape.IsChecked.Value; }
        }

        /// <summary>
        /// Reads the Tag stored on the selected item in Init; with nothing selected it returns
        /// PaperA4.
        /// </summary>
        public PaperSize PaperSize
        {
            get
            {
                if (cboPaperSize.SelectedIndex != -1)
                {
                    var comboBoxItem = (ComboBoxItem)cboPaperSize.SelectedItem;
                    return (PaperSize)comboBoxItem.Tag;
                }
                return PaperSize.PaperA4; //default
            }
        }

        public PageSetup_Page()
        {
        }

        /// <summary>
        /// The order of calls matters: InitializeComponent must create the controls before
        /// InitResource and Init fill them, and the handlers are attached after Init so that
        /// setting values there fires none of them.
        /// </summary>
        public PageSetup_Page(BelnoRex spread, PrintQueue printQueue)
        {
            InitializeComponent();

            _spread = spread;
            _printQueue = printQueue;

            this.InitResource();
            this.Init();

            this.AttachEvents();

            this.Loaded += PageSetup_Page_Loaded;
        }

        /// <summary>
        /// Orientation and the scaling enable state are set here on load rather than in the
        /// constructor.
        /// </summary>
        private void PageSetup_Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_isFirstLoaded)
            {
                CorrectScaleItemState();
                _isFirstLoaded = true;
            }
        }

        /// <summary>
        /// Focusing a radio button checks it, using the RadioButton that raised the event as its
        /// original source.
        /// </summary>
        public void PageOrderFocused(object sender, RoutedEventArgs e)
        {
            RadioButton rdoButton = e.OriginalSource as RadioButton;
            if (rdoButton != null)
            {
                rdoButton.IsChecked = true;
            }
        }

        private void AttachEvents()
        {
            this.txtFirstPageNumber.GotFocus += TxtFirstpageNumber_GotFocus;
            this.rdoAdjustTo.Click += Scale_Click;
            this.rdoFitTo.Click += Scale_Click;
            this.rdoPortrait.PreviewKeyDown += RdoPortrait_PreviewKeyDown;
            this.rdoLandscape.PreviewKeyDown += RdoLandscape_PreviewKeyDown;
            this.rdoAdjustTo.PreviewKeyDown += RdoAdjustTo_PreviewKeyDown;
            this.rdoFitTo.PreviewKeyDown += RdoFitTo_PreviewKeyDown;
        }

        /// <summary>
        /// The Up and Down keys move both the check and the focus from Fit To to Adjust To, then
        /// enable the matching combo box. The Adjust To handler below does the same in the other
        /// direction, so the pair works as a two-way toggle.
        /// </summary>
        private void RdoFitTo_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Down || e.Key == Key.Up)
            {
                this.rdoAdjustTo.IsChecked = true;
                e.KeyboardDevice.Focus(this.rdoAdjustTo); 
                UpdateScaleItemState(this.rdoAdjustTo);
            }
        }

        private void RdoAdjustTo_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Down || e.Key == Key.Up)
            {
                this.rdoFitTo.IsChecked = true;
                e.KeyboardDevice.Focus(this.rdoFitTo);
                UpdateScaleItemState(this.rdoFitTo);
            }

        }

        /// <summary>
        /// Left or Right flips the orientation pair; the handler does not set Handled, so the key
        /// still reaches the control afterwards.
        /// </summary>
        private void RdoLandscape_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Left || e.Key == Key.Right)
            {
                this.rdoLandscape.IsChecked = false;
                this.rdoPortrait.IsChecked = true;
            }
        }

        private void RdoPortrait_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Left || e.Key == Key.Right)
            {
                this.rdoLandscape.IsChecked = true;
                this.rdoPortrait.IsChecked = false;
            }
        }

        /// <summary>
        /// Selecting all the text lets the user type a new number over the old one, such as the
        /// "Automatic" text.
        /// </summary>
        private void TxtFirstpageNumber_GotFocus(object sender, RoutedEventArgs e)
        {
            txtFirstPageNumber.SelectAll();            
        }
       
        private void Scale_Click(object sender, RoutedEventArgs e)
        {
            UpdateScaleItemState((RadioButton)sender);
        }

        /// <summary>
        /// The buttons are matched by Name, not by reference. Adjust To enables only the percent
        /// box, Fit To enables both page-count boxes, and focus moves to the box just enabled.
        /// </summary>
        private void UpdateScaleItemState(RadioButton rdoButton)
        {
            if (rdoButton != null)
            {
                if (rdoButton.Name.Equals(this.rdoAdjustTo.Name))
                {
                    this.cboAdjustPercent.IsEnabled = true;
                    this.cboFitToPage.IsEnabled = false;
                    this.cboFitToByTail.IsEnabled = false;
                    this.cboAdjustPercent.Focusable = true;
                    Keyboard.Focus(cboAdjustPercent);
                }

                if (rdoButton.Name.Equals(this.rdoFitTo.Name))
                {
                    this.cboFitToPage.IsEnabled = true;
                    this.cboFitToByTail.IsEnabled = true;
                    this.cboAdjustPercent.IsEnabled = false;
                    this.cboFitToPage.Focusable = true;
                    Keyboard.Focus(cboFitToPage);
                }
            }            
        }

        /// <summary>
        /// Portrait is chosen when the sheet says Portrait, or says UserDefined while the printer's
        /// default ticket is Portrait or ReversePortrait. For example, UserDefined with no print
        /// queue makes printTicket null, both checks fail, and Landscape is checked.
        /// </summary>
        private void CorrectScaleItemState()
        {
            var pageSetup = _spread.ActiveSheet.PageSetup;
            var printTicket = _printQueue?.DefaultPrintTicket;
            bool isPortrait = pageSetup.Orientation == PageOrientation.Portrait
                || (pageSetup.Orientation == PageOrientation.UserDefined &&
                    (printTicket?.PageOrientation == System.Printing.PageOrientation.Portrait
                    || printTicket?.PageOrientation == System.Printing.PageOrientation.ReversePortrait));
            if (isPortrait)
            {
                rdoPortrait.IsChecked = true;
            }
            else
            {
                rdoLandscape.IsChecked = true;
            }
            // The disabled state set here matches what UpdateScaleItemState would set, so the
            // controls agree with the radio buttons before any click.
            if (pageSetup.FitToPages)
            {
                rdoFitTo.IsChecked = true;
                cboAdjustPercent.IsEnabled = false;
            }
           else
            {
                rdoAdjustTo.IsChecked = true;
                cboFitToPage.IsEnabled = false;
                cboFitToByTail.IsEnabled = false;
            }
        }

        private void InitResource()
        {
            this.txtOrientation.Text = resourceManager.GetString("Orientation");
            this.rdoPortrait.Content = resourceManager.GetString("Portrait");
            this.rdoLandscape.Content = resourceManager.GetString("Landscape");
            this.txtScaling.Text = resourceManager.GetString("Scaling");
            this.rdoAdjustTo.Content = resourceManager.GetString("AdjustTo");
            this.lblNormalSize.Content = resourceManager.GetString("NormalSize");
            this.rdoFitTo.Content = resourceManager.GetString("FitTo");
            this.lblPagesWideBy.Content = resourceManager.GetString("PagesWideBy");
            this.lblTail.Content = resourceManager.GetString("Tall");
            this.lblPaperSize.Content = resourceManager.GetString("PaperSize");
            this.lblFirstPageNumber.Content = resourceManager.GetString("FirstPageNumber");
        }

        /// <summary>
        /// With no active sheet, every control keeps its XAML default and no paper sizes are
        /// listed.
        /// </summary>
        private void Init()
        {
            if (this._spread.ActiveSheet == null)
            {
                return;
            }

            var pageSetup = _spread.ActiveSheet.PageSetup;
            cboAdjustPercent.Value = pageSetup.Zoom;
            rdoAdjustTo.IsChecked = !pageSetup.FitToPages;
            rdoFitTo.IsChecked = pageSetup.FitToPages;
            // A page count below 1 is shown as an empty box; Execute turns an empty box back into
            // -4105.
            if (pageSetup.FitToPagesWide >= 1)
            {
                cboFitToPage.Value = pageSetup.FitToPagesWide;
            }
            else
            {
                cboFitToPage.Value = null;
            }
            if(pageSetup.FitToPagesTall >= 1)
            {
                cboFitToByTail.Value = pageSetup.FitToPagesTall;
            }
            else
            {
                cboFitToByTail.Value = null;
            }
            if (_printQueue != null)
            {
                var printCapabilities = _printQueue.GetPrintCapabilities();
                ComboBoxItem item;
                int index = 0; 
                // Printer sizes that GetPaperSize maps to null are skipped, so the list holds only
                // sizes that PageSetup can store.
                var sizes = printCapabilities.PageMediaSizeCapability.ToList();
                for(int i = 0, count = sizes.Count; i < count; ++i)
                {
                    var size = sizes[i];
                    var paper = size.PageMediaSizeName.HasValue ? PageSetupHelper.GetPaperSize(size.PageMediaSizeName.Value) : null;
                    if(paper != null)
                    {
                        item = new ComboBoxItem();
                        item.Tag = paper.Item1;
                        item.Content = paper.Item2;
                        this.cboPaperSize.Items.Add(item);
                        // If the same PaperSize is listed more than once, the last match wins
                        // because index is overwritten. If nothing matches, index stays 0 and the
                        // first listed size is selected.
                        if(paper.Item1 == pageSetup.PaperSize)
                        {
                            index = this.cboPaperSize.Items.Count - 1;
                        }
                    }
                }
                this.cboPaperSize.SelectedIndex = index;
            }
            // -4105 is shown as the localized automatic text; every other value is shown as its
            // number.
            txtFirstPageNumber.Text = (pageSetup.FirstPageNumber == -4105 ? _autoText : pageSetup.FirstPageNumber.ToString());
        }

        /// <summary>
        /// Returns false without changing the sheet when the first page number fails validation.
        /// </summary>
        public bool Execute()
        {
            int firstPageNumber = -1;
            if (CheckValidateValue(out firstPageNumber))
            {
                var pageSetup = _spread.ActiveSheet.PageSetup;
                // Orientation is always written as Portrait or Landscape, so a UserDefined value
                // read in CorrectScaleItemState is replaced on save.
                pageSetup.Orientation = rdoPortrait.IsChecked.Value ? PageOrientation.Portrait : PageOrientation.Landscape;
                // In Fit To mode the zoom is reset to 100; in Adjust To mode an empty percent box
                // also gives 100.
                pageSetup.Zoom = rdoAdjustTo.IsChecked.Value ? (int)(cboAdjustPercent.Value ?? DEFAULT_ZOOM_PERCENT) : DEFAULT_ZOOM_PERCENT;
                pageSetup.FitToPagesWide = cboFitToPage.Value == null ? -4105 : (int)cboFitToPage.Value.Value;
                pageSetup.FitToPagesTall = cboFitToByTail.Value == null ? -4105 : (int)cboFitToByTail.Value.Value;
                // Fit To counts only when at least one dimension is 1 or more. For example, wide
                // empty and tall 2 give Wide -4105, Tall 2 and FitToPages true, while two empty
                // boxes leave FitToPages false even with Fit To checked.
                pageSetup.FitToPages = !rdoAdjustTo.IsChecked.Value && (pageSetup.FitToPagesTall >= 1 || pageSetup.FitToPagesWide >= 1);
                // With no paper size selected, the sheet keeps its current paper size.
                if (cboPaperSize.SelectedIndex != -1)
                {
                    var comboBoxItem = (ComboBoxItem)cboPaperSize.SelectedItem;
                    pageSetup.PaperSize = (PaperSize)comboBoxItem.Tag;
                }
                pageSetup.FirstPageNumber = firstPageNumber;
                return true;
            }            
            return false;
        }

        /// <summary>
        /// Outputs -4105 for empty text or the automatic text; otherwise it outputs the parsed
        /// integer, and after a failed parse the value is not meaningful because the method returns
        /// false.
        /// </summary>
        private bool CheckValidateValue(out int firstPageNumber)
        {
            firstPageNumber = -4105;
            // The automatic text is matched after trimming and with case ignored under the
            // invariant culture.
            if (!(string.IsNullOrWhiteSpace(txtFirstPageNumber.Text) || txtFirstPageNumber.Text.Trim().Equals(_autoText, StringComparison.InvariantCultureIgnoreCase)))
            {
                // Parsing uses the current UI culture. Text that does not parse is rejected, and
                // so is any number above 32767; values at or below that pass.
                if (!int.TryParse(txtFirstPageNumber.Text.Trim(), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.CurrentUICulture, out firstPageNumber)
                    || ((firstPageNumber != -1) && (firstPageNumber > MAX_FIRST_PAGE_NUM)))
                {
                    MessageBox.Show(resourceManager.GetString("IntegerIsNotValid"), ResourceManagers.Constants.DefaultDialogTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                    // Focus is queued at ContextIdle so it runs after the dispatcher has processed
                    // the work left pending by the message box.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.txtFirstPageNumber.Focus();
                    }), System.Windows.Threading.DispatcherPriority.ContextIdle);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The explicit interface member runs the same check as Execute but discards the parsed
        /// number, so it can report failure without writing to the sheet.
        /// </summary>
        bool IPageSetupTab.ValidateValue()
        {
            var numberValue = -1;
            return CheckValidateValue(out numberValue);           
        }
    }
}
