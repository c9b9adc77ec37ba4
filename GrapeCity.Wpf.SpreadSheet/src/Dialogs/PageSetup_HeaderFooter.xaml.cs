/*
 * Runs the header and footer tab of a page setup dialog. It copies the active sheet's header,
 * footer, first-page and even-page settings into the page setup of tmpSpread's active sheet, and
 * offers predefined codes in two combo boxes or a custom editor window. Each section is previewed
 * as rendered text blocks. Predefined combo items carry their code in ContentStringFormat, while
 * the single custom item is marked by ContentStringFormat "-1" and a Tag holding its three preview
 * blocks. Text edits stay in the working copy until Execute copies them back, but picture resets
 * go straight to the source sheet's page setup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Printing;
using GrapeCity.Wpf.SpreadSheet.Printing;
using GrapeCity.Wpf.SpreadSheet.UI;
using Border = System.Windows.Controls.Border;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using VerticalAlignment = System.Windows.VerticalAlignment;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    /// <summary>
    /// Interaction logic for PageSetup_HeaderFooter.xaml
    /// </summary>
    internal partial class PageSetup_HeaderFooter : UserControl, IPageSetupTab
    {
        /// <summary>
        /// Source control: its active sheet's page setup is loaded in Init and written back in
        /// Execute, and its workbook drives every preview render.
        /// </summary>
        private BelnoRex _spread;
        /// <summary>
        /// Date and time text taken from the sample render in GetPredefineHeaderFooterItem, passed
        /// to later renders so previews after a custom edit show the same values as the combo
        /// labels.
        /// </summary>
        private string _loadDate;
        private string _loadTime;        
        /// <summary>
        /// Source of every label, localized format string and the localized picture code used
        /// below.
        /// </summary>
        private static ResourceManager rsManager
        {
            get { return ResourceManagers.PageSetup; }
        }
        /// <summary>
        /// Long picture field of the form &amp;[name], with name from the PictureCode resource;
        /// GetHeaderFooterComboText emits it for pictures and IsContainPictureCode searches for it.
        /// </summary>
        private string PICTURE_CODE = $@"&[{rsManager.GetString("PictureCode")}]";
        /// <summary>
        /// Single-letter field codes for page number, page count, date, file path, file name and
        /// sheet name, spliced into the predefined codes.
        /// </summary>
        private string PAGE_SHORT_CODE = "&P";
        private string PAGES_SHORT_CODE = "&N";
        private string DATE_SHORT_CODE = "&D";
        private string FILE_PATH_SHORT_CODE = "&Z";
        private string FILE_NAME_SHORT_CODE = "&F";
        private string SHEET_NAME_SHORT_CODE = "&A";
        public PageSetup_HeaderFooter()
        {
        }

        /// <summary>
        /// Order matters here: _spread must be set before Init reads its active sheet, and Init
        /// fills the combos and previews before the handlers are attached.
        /// </summary>
        public PageSetup_HeaderFooter(BelnoRex spread)
        {
            InitializeComponent();
            _spread = spread;
            Init();
            InitResource();
            AttachEvents();     
            
            if(_spread != null)
            {
                // Gives tmpSpread's workbook the source workbook's theme and styles, so the custom
                // editor, which receives tmpSpread, shows the same formatting.
                tmpSpread.Workbook.ApplyTheme(_spread.Workbook.Theme);
                tmpSpread.Workbook.Styles.Merge(_spread.Workbook, default(YesNoCancel));
            }
        }

        private void AttachEvents()
        {
            // Both combos share one handler, which tells them apart by control name.
            cboHeader.SelectionChanged += HeaderFooter_SelectionChanged;
            cboFooter.SelectionChanged += HeaderFooter_SelectionChanged;
            btnCustomHeader.Click += BtnCustomHeader_Click;
            btnCustomFooter.Click += BtnCustomFooter_Click;
            // Both checkboxes share one handler because the combo enable rule depends on both of
            // them.
            chkDifOddEven.Click += ChkDifOddEven_Checked;
            chkDifFirst.Click += ChkDifOddEven_Checked;
        }
        
        private void ChkDifOddEven_Checked(object sender, RoutedEventArgs e)
        {
            // Combos stay usable only while neither variant box is on; e.g. checking either box
            // disables both combos, and unchecking both enables them again.
            cboHeader.IsEnabled = cboFooter.IsEnabled = 
                                      !(chkDifOddEven.IsChecked.Value ||
                                        chkDifFirst.IsChecked.Value);
        }

        private void BtnCustomFooter_Click(object sender, RoutedEventArgs e)
        {
            OpenCustomForm(tmpSpread, false);
            // Marks the click handled so it does not route further up the element tree.
            e.Handled = true;
        }

        private void BtnCustomHeader_Click(object sender, RoutedEventArgs e)
        {
            OpenCustomForm(tmpSpread);
            e.Handled = true;
        }

        /// <summary>
        /// Working sheet whose page setup holds the in-progress header and footer texts until
        /// Execute copies them out.
        /// </summary>
        private Worksheet tmpSheet => tmpSpread.ActiveSheet;
        
        /// <summary>
        /// Section texts saved before a predefined code overwrites them in OpenCustomForm, so a
        /// cancelled editor can put them back; null means there is nothing to restore.
        /// </summary>
        private string[] _bkHeaderTexts;
        private string[] _bkFooterTexts;
        /// <summary>
        /// With isBackup true, stores the left, center and right texts of the header or footer in a
        /// fresh three-slot array. With isBackup false, writes them back in the same order, doing
        /// nothing if no backup was taken.
        /// </summary>
        private void BackupRestoreHeaderFooter(IPageSetup pageSetup, bool isHeader=true, bool isBackup = true)
        {
            if (isBackup)
            {
                if (isHeader)
                {
                    _bkHeaderTexts = new string[3];
                    _bkHeaderTexts[0] = pageSetup.LeftHeader;
                    _bkHeaderTexts[1] = pageSetup.CenterHeader;
                    _bkHeaderTexts[2] = pageSetup.RightHeader;
                }
                else
                {
                    _bkFooterTexts = new string[3];
                    _bkFooterTexts[0] = pageSetup.LeftFooter;
                    _bkFooterTexts[1] = pageSetup.CenterFooter;
                    _bkFooterTexts[2] = pageSetup.RightFooter;
                }
            }
            else //restore
            {
                if (isHeader)
                {
                    // Stays null after OpenCustomForm when the custom item was chosen, because
                    // nothing was overwritten then.
                    if (_bkHeaderTexts != null)
                    {
                        pageSetup.LeftHeader = _bkHeaderTexts[0];
                        pageSetup.CenterHeader = _bkHeaderTexts[1];
                        pageSetup.RightHeader = _bkHeaderTexts[2];
                    }
                }
                else
                {
                    if (_bkFooterTexts != null)
                    {
                        pageSetup.LeftFooter = _bkFooterTexts[0];
                        pageSetup.CenterFooter = _bkFooterTexts[1];
                        pageSetup.RightFooter = _bkFooterTexts[2];
                    }
                }
            }
        }
        /// <summary>
        /// Opens the custom editor for the header or footer currently chosen in its combo, and
        /// returns at once when nothing is selected there.
        /// </summary>
        private void OpenCustomForm(BelnoRex spread, bool isHeader=true)
        {
            if (isHeader && (cboHeader.SelectedIndex == -1) ||
                !isHeader && (cboFooter.SelectedIndex == -1))
            {
                return;
            }
            var tmpPageSetup = tmpSheet.PageSetup;
            var selItem = isHeader ? cboHeader.SelectedItem : cboFooter.SelectedItem;
            var comboItem = (ComboBoxItem)(selItem);
            // Old backups are dropped so that a cancel restores only what this call overwrote.
            _bkHeaderTexts = _bkFooterTexts = null;
            // A predefined choice is written into the working page setup first so the editor
            // starts from it; for the custom item the texts are already there.
            if (!(comboItem.Tag is object[]))
            {

                // The predefined code, such as a centre section holding &A, is read from the
                // item's ContentStringFormat.
                var code = comboItem.ContentStringFormat;
                // Splits the combined code into its left, center and right parts.
                var headerFooterParser = new TextHeaderFooterParser(spread.WorkbookInternal, code, true);
                headerFooterParser.ParseSection(HeaderFooterParser.Section.All);
                // The backup must come before the three assignments below, or a cancel would
                // restore the new texts.
                BackupRestoreHeaderFooter(tmpPageSetup, isHeader);
                if (isHeader)
                {
                    tmpPageSetup.LeftHeader = headerFooterParser.LeftCode;
                    tmpPageSetup.CenterHeader = headerFooterParser.CenterCode;
                    tmpPageSetup.RightHeader = headerFooterParser.RightCode;
                }
                else
                {
                    tmpPageSetup.LeftFooter = headerFooterParser.LeftCode;
                    tmpPageSetup.CenterFooter = headerFooterParser.CenterCode;
                    tmpPageSetup.RightFooter = headerFooterParser.RightCode;
                }                
                // A predefined code carries no picture, so the matching picture slots on the
                // source sheet are reset.
                ClearHeaderFooterPictures(_spread.Workbook.ActiveSheet.PageSetup, isHeader);
            }

            //Here open custom form
            var form = new HeaderFooter_Custom(spread, tmpPageSetup, _spread.Workbook.ActiveSheet.PageSetup, chkDifOddEven.IsChecked.Value, chkDifFirst.IsChecked.Value, isHeader);
            // The Closed handler is attached before ShowDialog, which blocks until the window
            // closes, so the header or footer handler has run by the time this method returns.
            var window = new ModelessWindow(spread, false, true, true, false);
            if (window != null)
            {
                window.Owner = Window.GetWindow(spread);
                window.DialogControl = form;

                if (isHeader)
                {
                    window.Closed += HeaderCustomForm_Closed;
                }
                else
                {
                    window.Closed += FooterCustomForm_Closed;
                }

                // The window is registered on the control only when none is registered already.
                if (spread.ModelessWindow == null)
                {
                    spread.ModelessWindow = window;
                }
                window.ShowDialog();
            }
        }

        /// <summary>
        /// On OK the edited page setup replaces the working copy and the footer preview is rebuilt;
        /// otherwise the backup is restored and stray pictures are cleaned up.
        /// </summary>
        private void FooterCustomForm_Closed(object sender, EventArgs e)
        {
            var window = sender as ModelessWindow;
            if (window != null && window.IsOkay)
            {
                // A dialog value that is not an IPageSetup leaves the working copy unchanged.
                var pageSetup = window.DialogControl.Value as IPageSetup;
                if (pageSetup != null)
                {
                    UpdateHeaderFooterSetting(pageSetup,false);
                }
            }
            else //Cancel
            {
                //Restore old HeaderFooter
                BackupRestoreHeaderFooter(tmpSheet.PageSetup, false, false);
                
                // A footer section whose restored text lacks a picture code loses its picture on
                // the source sheet. E.g. a restored LeftFooter of "&A" holds neither &G nor the
                // long code, so LeftFooterPicture is reset, while a text containing &G keeps its
                // picture.
                var pageSetup = _spread.Workbook.ActiveSheet.PageSetup;
                if (!IsContainPictureCode(tmpSheet.PageSetup.LeftFooter))
                {
                    ClearHeaderFooterPicture(pageSetup.LeftFooterPicture);
                }
                if (!IsContainPictureCode(tmpSheet.PageSetup.CenterFooter))
                {
                    ClearHeaderFooterPicture(pageSetup.CenterFooterPicture);
                }
                if (!IsContainPictureCode(tmpSheet.PageSetup.RightFooter))
                {
                    ClearHeaderFooterPicture(pageSetup.RightFooterPicture);
                }
            }
        }

        /// <summary>
        /// Header counterpart of FooterCustomForm_Closed, taking the same OK and cancel paths for
        /// the header sections.
        /// </summary>
        private void HeaderCustomForm_Closed(object sender, EventArgs e)
        {
            var window = sender as ModelessWindow;
            if (window != null && window.IsOkay)
            {
                var pageSetup = window.DialogControl.Value as IPageSetup;
                if (pageSetup != null)
                {
                    UpdateHeaderFooterSetting(pageSetup);
                }
            }
            else //Cancel
            {                
                //Restore old HeaderFooter
                BackupRestoreHeaderFooter(tmpSheet.PageSetup, isBackup:false);
                var pageSetup = _spread.Workbook.ActiveSheet.PageSetup;
                if (!IsContainPictureCode(tmpSheet.PageSetup.LeftHeader))
                {
                    ClearHeaderFooterPicture(pageSetup.LeftHeaderPicture);
                }
                if (!IsContainPictureCode(tmpSheet.PageSetup.CenterHeader))
                {
                    ClearHeaderFooterPicture(pageSetup.CenterHeaderPicture);
                }
                if (!IsContainPictureCode(tmpSheet.PageSetup.RightHeader))
                {
                    ClearHeaderFooterPicture(pageSetup.RightHeaderPicture);
                }
            }
        }

        /// <summary>
        /// Copies all six section texts and the four flags from the edited setup into the working
        /// one. It then rebuilds only the given side's preview and custom combo item, using the
        /// captured date and time.
        /// </summary>
        private void UpdateHeaderFooterSetting(IPageSetup pageSetup, bool isHeader = true)
        {
            CopyHeaderFooterData(pageSetup, tmpSheet.PageSetup);
            FillData(tmpSheet.PageSetup, isHeader, _loadDate, _loadTime);
        }

        private void InitResource()
        {
            lblHeader.Content = rsManager.GetString("Header");
            lblFooter.Content = rsManager.GetString("Footer");
            btnCustomHeader.Content = rsManager.GetString("CustomHeader");
            btnCustomFooter.Content = rsManager.GetString("CustomFooter");
            chkDifOddEven.Content = rsManager.GetString("DifOddEven");
            chkDifFirst.Content = rsManager.GetString("DifFirst");
            chkScale.Content = rsManager.GetString("ScaleWithDocument");
            chkAlign.Content = rsManager.GetString("AlignWithPageMargins");
        }

        /// <summary>
        /// Builds the predefined combo items. A sample render of
        /// &amp;L&amp;D,&amp;T,&amp;F,&amp;A,&amp;Z yields comma-separated date, time, file name,
        /// sheet name and file path, which become the display texts. Each item's
        /// ContentStringFormat holds the code applied when it is used. Returns an empty list if the
        /// render yields no inlines.
        /// </summary>
        private List<ComboBoxItem> GetPredefineHeaderFooterItem(BelnoRex spread)
        {
            var lstComboBoxItems = new List<ComboBoxItem>();
            var cboItem = new ComboBoxItem();
            var code = "&L&D,&T,&F,&A,&Z";
            PrintPage sheet = new PrintPage(0, spread.ActiveSheet.PageSetup);
            DisplayHeaderFooterParser display = new DisplayHeaderFooterParser((Workbook)_spread.Workbook, code, true, sheet);
            display.ParseSection(HeaderFooterParser.Section.Left);
            if (display.LeftRenderElement != null && (display.LeftRenderElement.Inlines.Count > 0))
            {
                // Splitting on commas gives the five values in the code's order: index 0 date, 1
                // time, 2 file name, 3 sheet name, 4 file path.
                string[] renderText = GetHeaderFooterComboText(display.LeftRenderElement).Split(',');
                string pageText = rsManager.GetString("Page");
                string pageLeftText = string.Format(rsManager.GetString("Predefined_PageText"), pageText, 1);
                string pageLeftCode = string.Format(rsManager.GetString("Predefined_PageCode"), pageText, PAGE_SHORT_CODE);
                // Kept for later renders so that previews match these labels.
                _loadDate = renderText[0];
                _loadTime = renderText[1];
                string fileName = renderText[2];
                string sheetName = renderText[3];
                string filePath = renderText[4];
                // The first item shows None and has no code. Its null ContentStringFormat renders
                // as an empty preview, and FillData falls back to index 0 when the texts are
                // empty.
                cboItem.Tag = "";
                cboItem.Content = rsManager.GetString("None");
                lstComboBoxItems.Add(cboItem);
                cboItem = new ComboBoxItem();
                // String tags keep these items apart from the custom item, whose Tag is an object
                // array.
                cboItem.Tag = $",{pageLeftText},";
                cboItem.Content = pageLeftText;
                cboItem.ContentStringFormat = string.Format(rsManager.GetString("Predefined_CenterCode"), pageLeftCode);                
                lstComboBoxItems.Add(cboItem);
                cboItem = new ComboBoxItem();
                // The Tag uses a page count of 1, while the label shows ? for the total.
                cboItem.Tag = $",{string.Format(rsManager.GetString("Predefined_NumberOfPagesText"), pageText, 1, 1)},";
                cboItem.Content = string.Format(rsManager.GetString("Predefined_NumberOfPagesText"), pageText, 1, "?");
                cboItem.ContentStringFormat = string.Format(rsManager.GetString("Predefined_CenterCode"), string.Format(rsManager.GetString("Predefined_NumberOfPagesCode"), pageText, PAGE_SHORT_CODE, PAGES_SHORT_CODE));
                lstComboBoxItems.Add(cboItem);
                cboItem = new ComboBoxItem();
                cboItem.Tag = $",{sheetName},";
                cboItem.Content = sheetName;
                cboItem.ContentStringFormat = string.Format(rsManager.GetString("Predefined_CenterCode"), SHEET_NAME_SHORT_CODE);
                lstComboBoxItems.Add(cboItem);
                cboItem = new ComboBoxItem();
                // This item and some others below get no Tag; only the object array check reads
                // Tags, so null works the same as a string.
                cboItem.Content = string.Format(rsManager.GetString("Predefined_LeftCenterRightText"), rsManager.GetString("Confidential"), _loadDate, pageLeftText);
                cboItem.ContentStringFormat = string.Format(rsManager.GetString("Predefined_LeftCenterRightCode"), rsManager.GetString("ConfidentialCode"), DATE_SHORT_CODE, pageLeftCode);
                lstComboBoxItems.Add(cboItem);
                cboItem = new ComboBoxItem();
                cboItem.Content = fileName;                
                cboItem.Tag = $",{cboItem.Content},";
                cboItem.ContentStringFormat = string.Format(rsManager.GetString("Predefined_CenterCode"), FILE_NAME_SHORT_CODE);
                lstComboBoxItems.Add(cboItem);
                // Path-based items are added only when the path is non-empty, so the item count
                // varies; e.g. with an empty path all three path items are skipped.
                if (!string.IsNullOrEmpty(filePath))
                {
                    cboItem = new ComboBoxItem();
                    cboItem.Content = $"{filePath}{fileName}";
                    cboItem.Tag = $",{cboItem.Content},";
                    cboItem.ContentStringFormat = string.Format(rsManager.GetString("Predefined_CenterCode"), $"{FILE_PATH_SHORT_CODE}{FILE_NAME_SHORT_CODE}");
                    lstComboBoxItems.Add(cboItem);
                }
                cboItem = new ComboBoxItem();
                cboItem.Tag = $",{sheetName},{pageLeftText}";
                cboItem.Content = $"{sheetName}, {pageLeftText}";
                cboItem.ContentStringFormat = string.Format(rsManager.GetString("Predefined_CenterRightCode"), SHEET_NAME_SHORT_CODE, pageLeftCode);
                lstComboBoxItems.Add(cboItem);
                cboItem = new ComboBoxItem();
                cboItem.Content = string.Format(rsManager.GetString("Predefined_LeftCenterRightText"), sheetName, rsManager.GetString("Confidential"), pageLeftText);
                cboItem.ContentStringFormat = string.Format(rsManager.GetString("Predefined_LeftCenterRightCode"), SHEET_NAME_SHORT_CODE, rsManager.GetString("ConfidentialCode"), pageLeftCode);
                lstComboBoxItems.Add(cboItem);
                cboItem = new ComboBoxItem();
                cboItem.Tag = $",{fileName},{pageLeftText}";
                cboItem.Content = $"{fileName}, {pageLeftText}";
                cboItem.ContentStringFormat = string.Format(rsManager.GetString("Predefined_CenterRightCode"), FILE_NAME_SHORT_CODE, pageLeftCode);
                lstComboBoxItems.Add(cboItem);
                if (!string.IsNullOrEmpty(filePath))
                {
                    cboItem = new ComboBoxItem();
                    cboItem.Tag = $",{filePath}{fileName},{pageLeftText}";
                    cboItem.Content = $"{filePath}{fileName}, {pageLeftText}";
                    cboItem.ContentStringFormat = string.Format(rsManager.GetString("Predefined_CenterRightCode"), $"{FILE_PATH_SHORT_CODE}{FILE_NAME_SHORT_CODE}", pageLeftCode);
                    lstComboBoxItems.Add(cboItem);
                }
                cboItem = new ComboBoxItem();
                cboItem.Tag = $",{pageLeftText},{sheetName}";
                cboItem.Content = $"{pageLeftText}, {sheetName}";
                cboItem.ContentStringFormat = string.Format(rsManager.GetString("Predefined_CenterRightCode"), pageLeftCode, SHEET_NAME_SHORT_CODE);
                lstComboBoxItems.Add(cboItem);
                cboItem = new ComboBoxItem();
                cboItem.Tag = $",{pageLeftText},{fileName}";
                cboItem.Content = $"{pageLeftText}, {fileName}";
                cboItem.ContentStringFormat = string.Format(rsManager.GetString("Predefined_CenterRightCode"), pageLeftCode, FILE_NAME_SHORT_CODE);
                lstComboBoxItems.Add(cboItem);
                if (!string.IsNullOrEmpty(filePath))
                {
                    cboItem = new ComboBoxItem();
                    cboItem.Tag = $",{pageLeftText},{filePath}{fileName}";
                    cboItem.Content = $"{pageLeftText}, {filePath}{fileName}";
                    cboItem.ContentStringFormat = string.Format(rsManager.GetString("Predefined_CenterRightCode"), pageLeftCode, $"{FILE_PATH_SHORT_CODE}{FILE_NAME_SHORT_CODE}");
                    lstComboBoxItems.Add(cboItem);
                }
                // Username
                var userName = Environment.UserName;
                // The user name goes into the code as literal text, not a field code, so it stays
                // fixed once applied.
                cboItem = new ComboBoxItem();
                cboItem.Content = string.Format(rsManager.GetString("Predefined_LeftCenterRightText"), userName, pageLeftText, _loadDate);
                cboItem.ContentStringFormat = string.Format(rsManager.GetString("Predefined_LeftCenterRightCode"), userName, pageLeftCode, DATE_SHORT_CODE);
                lstComboBoxItems.Add(cboItem);
                cboItem = new ComboBoxItem();
                // The label shows the sampled date, while the code form keeps the &D field in its
                // place.
                cboItem.Tag = $",{string.Format(rsManager.GetString("Predefined_PreparedByText"), rsManager.GetString("PreparedBy"), userName, _loadDate)},{pageLeftText}";
                cboItem.Content = string.Format(rsManager.GetString("Predefined_PreparedByPageText"), rsManager.GetString("PreparedBy"), userName, _loadDate, pageLeftText);
                cboItem.ContentStringFormat = string.Format(rsManager.GetString("Predefined_CenterRightCode"), string.Format(rsManager.GetString("Predefined_PreparedByText"), rsManager.GetString("PreparedBy"), userName, DATE_SHORT_CODE), pageLeftCode);
                lstComboBoxItems.Add(cboItem);
            }
            return lstComboBoxItems;
        }

        /// <summary>
        /// Appends the predefined items to a combo and selects None. Does nothing without a source
        /// workbook.
        /// </summary>
        private void InitComboData(ComboBox combo)
        {
            if (_spread == null || _spread.Workbook == null)
                return;

            // Called once per combo, so the sample render, and with it _loadDate and _loadTime, is
            // recomputed each time.
            var lstCombobox = GetPredefineHeaderFooterItem(_spread);
            if (lstCombobox.Count > 0)
            {
                for (int i = 0, totalCount = lstCombobox.Count; i < totalCount; i++)
                {
                    combo.Items.Add(lstCombobox[i]);
                }

                combo.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Refreshes the header or footer preview for the new selection without writing to any page
        /// setup; predefined codes are committed only in OpenCustomForm or Execute.
        /// </summary>
        private void HeaderFooter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            var combobox = (ComboBox)sender;
            if (combobox != null)
            {
                if (combobox.SelectedIndex != -1)
                {   
                    // The side is chosen by control name, so the two combos must keep distinct
                    // names.
                    bool isHeader = combobox.Name.Equals(cboHeader.Name);
                    var comboItem = (ComboBoxItem)(combobox.SelectedItem);
                    // The custom item is rendered again from the working page setup's current
                    // texts instead of from its stored blocks.
                    if (comboItem.Tag is object[])
                    {
                        string leftText = isHeader ? tmpSheet.PageSetup.LeftHeader : tmpSheet.PageSetup.LeftFooter;
                        string centerText = isHeader ? tmpSheet.PageSetup.CenterHeader : tmpSheet.PageSetup.CenterFooter;
                        string rightText = isHeader ? tmpSheet.PageSetup.RightHeader : tmpSheet.PageSetup.RightFooter;

                        var code = GetFormatCode(leftText, centerText, rightText);

                        RenderHeaderFooter((Workbook)_spread.Workbook, code, isHeader, out var leftTextBlock, out var centerTextBlock, out var rightTextBlock, _loadDate, _loadTime);
                        AddPreviewTextBlocks(leftTextBlock, centerTextBlock, rightTextBlock, isHeader);
                        return;
                    }
                    else
                    {
                        var headerCode = comboItem.ContentStringFormat;
                        RenderHeaderFooter((Workbook)_spread.Workbook, headerCode, isHeader, out var leftTextBlock, out var centerTextBlock, out var rightTextBlock, _loadDate, _loadTime);
                        AddPreviewTextBlocks(leftTextBlock, centerTextBlock, rightTextBlock, isHeader);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the content of one preview panel with the block, aligned to its section, with
        /// header blocks at the top and footer blocks at the bottom. A null block just empties the
        /// panel.
        /// </summary>
        private void AddPreviewTextBlock(HeaderFooterParser.Section section, TextBlock block, bool isHeader)
        {
            switch (section)
            {
                case HeaderFooterParser.Section.Left:
                    (isHeader ? pnlHeaderLeft : pnlFooterLeft).Children.Clear();
                    if (block != null)
                    {
                        block.TextWrapping = TextWrapping.Wrap;
                        block.TextAlignment = TextAlignment.Left;
                        block.HorizontalAlignment = HorizontalAlignment.Left;
                        block.VerticalAlignment = isHeader ? VerticalAlignment.Top : VerticalAlignment.Bottom;
                        (isHeader ? pnlHeaderLeft : pnlFooterLeft).Children.Add(block);
                    }
                    break;
                case HeaderFooterParser.Section.Center:
                    (isHeader ? pnlHeaderCenter : pnlFooterCenter).Children.Clear();
                    if (block != null)
                    {
                        block.TextWrapping = TextWrapping.Wrap;
                        block.TextAlignment = TextAlignment.Center;
                        block.HorizontalAlignment = HorizontalAlignment.Center;
                        block.VerticalAlignment = isHeader ? VerticalAlignment.Top : VerticalAlignment.Bottom;
                        (isHeader ? pnlHeaderCenter : pnlFooterCenter).Children.Add(block);
                    }
                    break;
                case HeaderFooterParser.Section.Right:
                    (isHeader ? pnlHeaderRight : pnlFooterRight).Children.Clear();
                    if (block != null)
                    {
                        block.TextWrapping = TextWrapping.Wrap;
                        block.TextAlignment = TextAlignment.Right;
                        block.HorizontalAlignment = HorizontalAlignment.Right;
                        block.VerticalAlignment = isHeader ? VerticalAlignment.Top : VerticalAlignment.Bottom;
                        (isHeader ? pnlHeaderRight : pnlFooterRight).Children.Add(block);
                    }
                    break;
            }
        }
        /// <summary>
        /// Joins the three section texts into one code, prefixing only non-empty ones; e.g. left
        /// "Title", empty center and right "&amp;P" give "&amp;LTitle&amp;R&amp;P".
        /// </summary>
        private string GetFormatCode(string leftText, string centerText, string rightText)
        {
            var arrTexts = new[]
            {
                string.IsNullOrEmpty(leftText)?string.Empty:"&L",
                leftText,
                string.IsNullOrEmpty(centerText)?string.Empty:"&C",
                centerText,
                string.IsNullOrEmpty(rightText)?string.Empty:"&R",
                rightText
            };
            return string.Join("", arrTexts);
        }
        /// <summary>
        /// Fills all three panels for one side. A missing block is replaced by an empty TextBlock,
        /// so content left from the previous selection is cleared.
        /// </summary>
        private void AddPreviewTextBlocks(TextBlock left, TextBlock center, TextBlock right, bool isHeader)
        {
            if (left != null)
            {
                AddPreviewTextBlock(HeaderFooterParser.Section.Left, left, isHeader);
            }
            else
            {
                AddPreviewTextBlock(HeaderFooterParser.Section.Left, new TextBlock(), isHeader);
            }

            if (center != null)
            {
                AddPreviewTextBlock(HeaderFooterParser.Section.Center, center, isHeader);
            }
            else
            {
                AddPreviewTextBlock(HeaderFooterParser.Section.Center, new TextBlock(), isHeader);
            }

            if (right != null)
            {
                AddPreviewTextBlock(HeaderFooterParser.Section.Right, right, isHeader);
            }
            else
            {
                AddPreviewTextBlock(HeaderFooterParser.Section.Right, new TextBlock(), isHeader);
            }
        }

        /// <summary>
        /// init all data for header and footer section
        /// </summary>
        private void Init()
        {
            // Three copies are needed because first-page and even-page settings live in separate
            // page setup objects.
            CopyHeaderFooterData(_spread.ActiveSheet.PageSetup, tmpSheet.PageSetup);
            CopyHeaderFooterData(_spread.ActiveSheet.PageSetup.FirstPage, tmpSheet.PageSetup.FirstPage);
            CopyHeaderFooterData(_spread.ActiveSheet.PageSetup.EvenPage, tmpSheet.PageSetup.EvenPage);

            // Checkboxes mirror the working copy, which equals the source after the copies above.
            chkDifOddEven.IsChecked = tmpSheet.PageSetup.OddAndEvenPagesHeaderFooter;
            chkDifFirst.IsChecked = tmpSheet.PageSetup.DifferentFirstPageHeaderFooter;
            chkScale.IsChecked = tmpSheet.PageSetup.ScaleWithDocHeaderFooter;
            chkAlign.IsChecked = tmpSheet.PageSetup.AlignMarginsHeaderFooter;            
            cboHeader.IsEnabled = cboFooter.IsEnabled = 
                                      !(chkDifOddEven.IsChecked.Value || 
                                      chkDifFirst.IsChecked.Value);

            // Combos must be filled before FillData, so the custom item is appended after the
            // predefined ones and index 0 is None.
            InitComboData(cboHeader);
            InitComboData(cboFooter);
            // No date or time is passed here, unlike the call made after a custom edit.
            FillData(tmpSheet.PageSetup, true);
            FillData(tmpSheet.PageSetup, false);
        }

        /// <summary>
        /// Flattens a rendered block back into text. Runs give their text, pictures (an Image
        /// directly or inside a Border) give PICTURE_CODE, and line breaks give \n; other inlines
        /// add nothing. A null or empty block gives an empty string.
        /// </summary>
        private string GetHeaderFooterComboText(TextBlock block)
        {
            if (block == null || block.Inlines.Count == 0)
                return string.Empty;

            StringBuilder sb = new StringBuilder();
            if (block.Inlines.Count > 0)
            {
                var inlines = block.Inlines;
                for (Inline inl = inlines.FirstInline; inl != null; inl = inl.NextInline)
                {
                    Run run = inl as Run;
                    if (run != null)
                    {
                        if (run is Run run1)
                            sb.Append(run1.Text);
                    }
                    else if (inl is InlineUIContainer uiContainer)
                    {
                        if (uiContainer.Child != null)
                        {
                            bool isPicture = uiContainer.Child is System.Windows.Controls.Image;
                            if (!isPicture)
                            {
                                var border = uiContainer.Child as Border;
                                if (border != null)
                                {
                                    isPicture = border.Child is Image;
                                }
                            }
                            if (isPicture)
                            {
                                sb.Append(PICTURE_CODE);
                            }
                        }
                    }
                    else if (inl is LineBreak)
                    {
                        sb.Append('\n');
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Parses a combined code into three rendered blocks; a null or empty code gives three
        /// nulls.
        /// </summary>
        private void RenderHeaderFooter(Workbook workbook, string code, bool isHeader, out TextBlock left, out TextBlock center, out TextBlock right, string date = null, string time = null, bool showPagesMark = false)
        {
            if (code == null || string.IsNullOrEmpty(code))
            {
                left = center = right = null;
                return;
            }

            var sheet = new PrintPage(0, workbook.ActiveSheet.PageSetup);
            var display = new DisplayHeaderFooterParser(workbook, code, isHeader, sheet, date, time, showPagesMark);
            // Parses all sections at once, so the left, center and right blocks are all filled.
            display.ParseSection(HeaderFooterParser.Section.All);
            left = display.LeftRenderElement;
            center = display.CenterRenderElement;
            right = display.RightRenderElement;
        }

        /// <summary>
        /// Renders one side of the page setup into the preview panels. It then creates, updates or
        /// removes the custom combo item to match.
        /// </summary>
        private void FillData(IPageSetup pageSetup, bool isHeader = true, string date = null, string time = null)
        {
            string leftText = isHeader ? pageSetup.LeftHeader : pageSetup.LeftFooter;
            string centerText = isHeader ? pageSetup.CenterHeader : pageSetup.CenterFooter;
            string rightText = isHeader ? pageSetup.RightHeader : pageSetup.RightFooter;            
            
            var code = GetFormatCode(leftText, centerText, rightText);

            RenderHeaderFooter((Workbook)_spread.Workbook, code, isHeader, out var leftTextBlock, out var centerTextBlock, out var rightTextBlock, date, time);
            // Reset so that sections without a rendered block count as empty when the custom label
            // is built.
            leftText = centerText = rightText = string.Empty;
            // The preview is set here directly because the selection below may not change, and
            // then no SelectionChanged fires.
            AddPreviewTextBlocks(leftTextBlock, centerTextBlock, rightTextBlock, isHeader);

            // A second render with showPagesMark set produces blocks used only for the combo
            // label; the preview blocks from the first render go into the item's Tag.
            RenderHeaderFooter((Workbook)_spread.Workbook, code, isHeader, out var leftTextBlock1, out var centerTextBlock1, out var rightTextBlock1, date, time, true);
            if (leftTextBlock1 != null)
            {
                leftText = GetHeaderFooterComboText(leftTextBlock1);
            }
            if (centerTextBlock1 != null)
            {
                centerText = GetHeaderFooterComboText(centerTextBlock1);
            }
            if (rightTextBlock1 != null)
            {
                rightText = GetHeaderFooterComboText(rightTextBlock1);
            }

            var cbo = isHeader ? cboHeader : cboFooter;
            // The custom item is found by its "-1" marker and non-null Tag. There is at most one
            // per combo, since it is added only below and only when none is found.
            var oldItem = cbo.Items.Cast<ComboBoxItem>().Where(e => e.Tag != null && e.ContentStringFormat == "-1")
                .FirstOrDefault();
            if (oldItem == null)
            {
                oldItem = GetCustomItemContent(leftText, centerText, rightText);
                if (oldItem != null)
                {
                    oldItem.Tag = new []{ leftTextBlock, centerTextBlock, rightTextBlock };
                    cbo.Items.Add(oldItem);
                    // The custom item always follows the predefined ones, so the last index
                    // selects it.
                    cbo.SelectedIndex = cbo.Items.Count - 1;
                }
                else
                {
                    cbo.SelectedIndex = 0;
                }
            }
            else
            {
                var newItem = GetCustomItemContent(leftText, centerText, rightText);
                if (newItem != null)
                {
                    oldItem.Tag = new[] { leftTextBlock, centerTextBlock, rightTextBlock };
                    oldItem.Content = newItem.Content;
                    oldItem.ContentStringFormat = newItem.ContentStringFormat;
                    cbo.SelectedIndex = cbo.Items.Count - 1;
                }
                else
                {
                    // Empty texts remove the custom item and select None.
                    cbo.Items.Remove(oldItem);
                    cbo.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// Builds the custom item's label by joining non-empty section texts with ", " and removing
        /// newlines; e.g. left "Sheet1", empty center and right "Page\n1" give "Sheet1, Page1".
        /// Returns null when all three texts are empty.
        /// </summary>
        private ComboBoxItem GetCustomItemContent(string leftText, string centerText, string rightText)
        {
            if (!string.IsNullOrEmpty(leftText) || !string.IsNullOrEmpty(centerText) || !string.IsNullOrEmpty(rightText))
            {
                string tempLeft = string.Empty;
                string tempCenter = string.Empty;
                string tempRight = string.Empty;
                // temp keeps the newlines and only decides whether an item is made; temp1 becomes
                // the label.
                string temp = string.Empty;
                string temp1 = string.Empty;
                if (!string.IsNullOrEmpty(leftText))
                {
                    tempLeft = leftText.Replace("\n", "");
                    temp += leftText;
                    temp1 = tempLeft;                    
                }
                if (!string.IsNullOrEmpty(centerText))
                {
                    tempCenter = centerText.Replace("\n", "");
                    temp += $"{(string.IsNullOrEmpty(temp) ? "" : ", ")}{centerText}";
                    temp1 += $"{(string.IsNullOrEmpty(temp1) ? "" : ", ")}{tempCenter}";
                }
                if (!string.IsNullOrEmpty(rightText))
                {
                    tempRight = rightText.Replace("\n", "");
                    temp += $"{(string.IsNullOrEmpty(temp) ? "" : ", ")}{rightText}";
                    temp1 += $"{(string.IsNullOrEmpty(temp1) ? "" : ", ")}{tempRight}";
                }

                if (!string.IsNullOrEmpty(temp))
                {
                    var item = new ComboBoxItem();
                    // Marker by which FillData finds this item later.
                    item.ContentStringFormat = "-1";
                    item.Content = temp1.Replace("\n","");
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Writes a predefined combo choice into the given page setup and resets that side's
        /// pictures. The custom item is left alone, since its texts are already in the working
        /// copy.
        /// </summary>
        private void UpdatePageSetupSettings(IPageSetup pageSetup, bool isHeader)
        {
            var cbo = isHeader ? cboHeader : cboFooter;
            // Nothing is written while no item is selected.
            if (cbo.SelectedIndex != -1)
            {
                var selectedItem = (ComboBoxItem)cbo.SelectedItem;
                if (!(selectedItem.Tag is object[]))
                {
                    string code = selectedItem.ContentStringFormat;
                    var headerFooter = new TextHeaderFooterParser(_spread.Workbook, code, true);
                    headerFooter.ParseSection(HeaderFooterParser.Section.All);

                    if (isHeader)
                    {
                        pageSetup.LeftHeader = headerFooter.LeftCode;
                        pageSetup.CenterHeader = headerFooter.CenterCode;
                        pageSetup.RightHeader = headerFooter.RightCode;
                    }
                    else
                    {
                        pageSetup.LeftFooter = headerFooter.LeftCode;
                        pageSetup.CenterFooter = headerFooter.CenterCode;
                        pageSetup.RightFooter = headerFooter.RightCode;
                    }
                    ClearHeaderFooterPictures(pageSetup,isHeader);
                }
            }
        }
        /// <summary>
        /// Commits the combo choices to the working copy, then copies it and its first-page and
        /// even-page parts back to the source sheet. Finally sets the four flags from the
        /// checkboxes. Always returns true.
        /// </summary>
        public bool Execute()
        {
            UpdatePageSetupSettings(tmpSheet.PageSetup, true);
            UpdatePageSetupSettings(tmpSheet.PageSetup, false);

            CopyHeaderFooterData(tmpSheet.PageSetup, _spread.ActiveSheet.PageSetup);
            CopyHeaderFooterData(tmpSheet.PageSetup.FirstPage, _spread.ActiveSheet.PageSetup.FirstPage);
            CopyHeaderFooterData(tmpSheet.PageSetup.EvenPage, _spread.ActiveSheet.PageSetup.EvenPage);

            // Checkbox values override the flags copied just above.
            _spread.ActiveSheet.PageSetup.OddAndEvenPagesHeaderFooter = chkDifOddEven.IsChecked.Value;
            _spread.ActiveSheet.PageSetup.DifferentFirstPageHeaderFooter = chkDifFirst.IsChecked.Value;
            _spread.ActiveSheet.PageSetup.ScaleWithDocHeaderFooter = chkScale.IsChecked.Value;
            _spread.ActiveSheet.PageSetup.AlignMarginsHeaderFooter = chkAlign.IsChecked.Value;

            return true;
        }

        /// <summary>
        /// This tab has no input that can fail validation.
        /// </summary>
        bool IPageSetupTab.ValidateValue()
        {
            return true;
        }

        /// <summary>
        /// Case-insensitive check for either picture field form; e.g. "&amp;lLogo&amp;g" becomes
        /// "&amp;LLOGO&amp;G" and contains "&amp;G", so it counts. Null or empty text returns
        /// false.
        /// </summary>
        private bool IsContainPictureCode(string code)
        {
            if (string.IsNullOrEmpty(code))
                return false;

            var shortPictureCode = $"&{new string('G', 1)}";
            return code.ToUpper().Contains(PICTURE_CODE.ToUpper()) || code.ToUpper().Contains(shortPictureCode);
        }

        /// <summary>
        /// Copies the four header and footer flags and the six section texts from source to desc;
        /// pictures are not copied. A null argument makes it a no-op. FirstPage and EvenPage need
        /// their own calls.
        /// </summary>
        public static void CopyHeaderFooterData(IPageSetup source, IPageSetup desc)
        {
            if (source == null || desc == null)
            {
                return;
            }

            desc.OddAndEvenPagesHeaderFooter = source.OddAndEvenPagesHeaderFooter;
            desc.DifferentFirstPageHeaderFooter = source.DifferentFirstPageHeaderFooter;
            desc.ScaleWithDocHeaderFooter = source.ScaleWithDocHeaderFooter;
            desc.AlignMarginsHeaderFooter = source.AlignMarginsHeaderFooter;
            desc.LeftHeader = source.LeftHeader;
            desc.CenterHeader = source.CenterHeader;
            desc.RightHeader = source.RightHeader;
            desc.LeftFooter = source.LeftFooter;
            desc.CenterFooter = source.CenterFooter;
            desc.RightFooter = source.RightFooter;
        }

        /// <summary>
        /// Turns a graphic's media data into a bitmap. Returns null when the graphic is not media,
        /// has no data, or the conversion throws.
        /// </summary>
        internal static BitmapSource GetGraphicImage(IGraphic picture)
        {
            BitmapSource imgGraphic = null;
            IMedia media = picture as IMedia;
            if (media != null && media.Data != null)
            {
                try
                {
                    imgGraphic = ControlUIHelper.GetBitmapImage(media.Data, true, true);
                }
                catch { }
            }
            return imgGraphic;
        }

        /// <summary>
        /// Resets the left, center and right pictures of either the header or the footer.
        /// </summary>
        private static void ClearHeaderFooterPictures(IPageSetup pageSetup, bool isHeader)
        {
            if (isHeader)
            {
                ClearHeaderFooterPicture(pageSetup.LeftHeaderPicture);                
                ClearHeaderFooterPicture(pageSetup.CenterHeaderPicture);
                ClearHeaderFooterPicture(pageSetup.RightHeaderPicture);
            }
            else
            {
                ClearHeaderFooterPicture(pageSetup.LeftFooterPicture);
                ClearHeaderFooterPicture(pageSetup.CenterFooterPicture);
                ClearHeaderFooterPicture(pageSetup.RightFooterPicture);
            }
        }

        internal static void ClearHeaderFooterPicture(IGraphic picture)
        {            
            picture.Reset();            
        }
    }
}
