/*
 * Edits a print header or footer across up to three tabs: the main one, a first-page one and an
 * even-page one, each hosting a HeaderFooter_Sections built over the matching IPageSetup (the main
 * setup, its FirstPage or its EvenPage). The constructor only stores its arguments, and the tabs
 * are built when the control is loaded. Value, ValidateValue and Execute visit the main section,
 * then the first-page section, then the even-page section. Validation and execution stop at the
 * first section that reports an error.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Printing;
using SpreadSheetResources = GrapeCity.Wpf.SpreadSheet.UI.ResourceManagers;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    /// <summary>
    /// HeaderFooter_Custom.xaml 的交互逻辑
    /// </summary>
    internal partial class HeaderFooter_Custom : UserControl, IDialogControl
    {
        BelnoRex _spread;
        IPageSetup _pageSetup;
        /// <summary>
        /// Handed to each section next to the matching part of _pageSetup.
        /// </summary>
        IPageSetup _orgPageSetup;
        /// <summary>
        /// Together with _difFirstPage, this decides which extra tabs Init creates and how it
        /// orders them.
        /// </summary>
        bool _difOddEven;
        bool _difFirstPage;
        HeaderFooter_Sections _firstSection;
        HeaderFooter_Sections _evenSection;

        public ICommand Command { get; set; }

        public object Value
        {
            get
            {
                // Each read replaces _pageSetup with the main section's setup, so whatever the
                // setter stored is overwritten here. The first-page and even-page edits are then
                // merged into that setup.
                _pageSetup = (IPageSetup)mainSection.Value;
                // A section is merged only if it was created, its tab is visible and it has a
                // value.
                if (_firstSection != null && tabFirstPage.Visibility == Visibility.Visible && _firstSection.Value != null)
                {
                    PageSetup_HeaderFooter.CopyHeaderFooterData((IPageSetup)_firstSection.Value, _pageSetup.FirstPage);
                }
                if (_evenSection != null && tabEvenPage.Visibility == Visibility.Visible && _evenSection.Value != null)
                {
                    PageSetup_HeaderFooter.CopyHeaderFooterData((IPageSetup)_evenSection.Value, _pageSetup.EvenPage);
                }
                return _pageSetup;
            }
            set
            {
                _pageSetup = (IPageSetup)value;
            }
        }

        System.Resources.ResourceManager resourceManager => SpreadSheetResources.PageSetup;

        public HeaderFooter_Custom(BelnoRex spread, IPageSetup pageSetup, IPageSetup orgPageSetup, bool difOddEven, bool difFirstPage, bool isHeader = true)
            : this()
        {
            InitializeComponent();
            _spread = spread;
            _pageSetup = pageSetup;
            _orgPageSetup = orgPageSetup;
            _isHeader = isHeader;
            _difOddEven = difOddEven;
            _difFirstPage = difFirstPage;
            // Tabs and sections need the XAML parts, so building them waits for Loaded.
            this.Loaded += HeaderFooter_Custom_Loaded;
        }

        bool _isHeader = true;

        public HeaderFooter_Custom()
        {
        }

        private void HeaderFooter_Custom_Loaded(object sender, RoutedEventArgs e)
        {
            // InitResource must run first, because Init relabels the main tab as "odd page" when
            // odd and even pages differ, and that label must win.
            InitResource();
            Init();
        }
        private void Init()
        {
            // The main section always exists; the extra tabs start collapsed and appear only when
            // their flag is set.
            mainSection = new HeaderFooter_Sections(_spread, _pageSetup, _orgPageSetup, _isHeader);
            tabMainPage.Content = mainSection;
            tabFirstPage.Visibility = Visibility.Collapsed;
            tabEvenPage.Visibility = Visibility.Collapsed;
            if (_difFirstPage)
            {
                tabFirstPage.Visibility = Visibility.Visible;
                _firstSection = new HeaderFooter_Sections(_spread, _pageSetup.FirstPage, _orgPageSetup.FirstPage, _isHeader);
                tabFirstPage.Content = _firstSection;
            }
            if (_difOddEven)
            {
                tabMainPage.Header = _isHeader ? resourceManager.GetString("OddPageHeader") : resourceManager.GetString("OddPageFooter");
                tabEvenPage.Visibility = Visibility.Visible;
                _evenSection = new HeaderFooter_Sections(_spread, _pageSetup.EvenPage, _orgPageSetup.EvenPage, _isHeader);
                tabEvenPage.Content = _evenSection;
            }
            // Resulting tab order: if both flags are set, first, odd, even. If only the first page
            // differs, main, first, and a still-collapsed even tab. If only odd and even differ,
            // odd, even.
            if (_difOddEven || _difFirstPage)
            {
                //清空
                tabMainControl.Items.Clear();
                if (_difOddEven && _difFirstPage)
                {
                    tabMainControl.Items.Add(tabFirstPage);
                    tabMainControl.Items.Add(tabMainPage);
                }
                else if (!_difOddEven && _difFirstPage)
                {
                    tabMainControl.Items.Add(tabMainPage);
                    tabMainControl.Items.Add(tabFirstPage);
                }
                else
                {
                    tabMainControl.Items.Add(tabMainPage);
                }

                // Added in every branch, so with the first-page flag alone the even tab is present
                // but hidden.
                tabMainControl.Items.Add(tabEvenPage);
            }
            // Index 0 makes SelectedContent the leftmost tab's section, which is the only section
            // hooked for ProcessOnLoaded here.
            tabMainControl.SelectedIndex = 0;
            //需要挪到tabControl的加载完全结束，要不然 在TextChange时取不到值
            ((HeaderFooter_Sections)tabMainControl.SelectedContent).Loaded += FirstSectionTab_Load;
        }
        /// <summary>
        /// Runs once that section has finished loading, so its fields can be read.
        /// </summary>
        private void FirstSectionTab_Load(object sender, RoutedEventArgs e)
        {
            ((HeaderFooter_Sections)sender).ProcessOnLoaded();
        }

        void InitResource()
        {
            tabMainPage.Header = _isHeader ? resourceManager.GetString("HeaderText") : resourceManager.GetString("FooterText");
            tabFirstPage.Header = _isHeader ? resourceManager.GetString("FirstPageHeader") : resourceManager.GetString("FirstPageFooter");
            tabEvenPage.Header = _isHeader ? resourceManager.GetString("EvenPageHeader") : resourceManager.GetString("EvenPageFooter");
        }

        #region IDialogControl
        public void AttachToDialogWindow(DesignerDialogBase dialog)
        {
            if (dialog != null)
            {
                // A null dialog is ignored; otherwise its title follows the header or footer mode
                // and it sizes to fit this control.
                dialog.Title = _isHeader ? resourceManager.GetString("HeaderText") : resourceManager.GetString("FooterText");
                dialog.SizeToContent = SizeToContent.WidthAndHeight;
                dialog.ResizeMode = ResizeMode.NoResize;
            }
        }
        public bool Execute()
        {
            // Every section is validated before any is executed, so an invalid later tab prevents
            // the main section from being applied.
            if (ValidateValue())
            {
                // Each later section runs only if the earlier ones succeeded, under the same
                // visibility and value checks as the Value getter.
                var noErr = mainSection.Execute();
                if (noErr && _firstSection != null && tabFirstPage.Visibility == Visibility.Visible && _firstSection.Value != null)
                {
                    noErr = _firstSection.Execute();
                }
                if (noErr && _evenSection != null && tabEvenPage.Visibility == Visibility.Visible && _evenSection.Value != null)
                {
                    noErr = _evenSection.Execute();
                }
                return noErr;
            }

            return false;
        }
        public void OnClosing()
        {
        }
        public void OnShown()
        {
        }
        public bool ValidateValue()
        {
            // The result is true only if every present section passes; the first failure skips the
            // remaining checks.
            var noErr = mainSection.ValidateValue();
            if (noErr && _firstSection != null && tabFirstPage.Visibility == Visibility.Visible && _firstSection.Value != null)
            {
                noErr = _firstSection.ValidateValue();
            }
            if (noErr && _evenSection != null && tabEvenPage.Visibility == Visibility.Visible && _evenSection.Value != null)
            {
                noErr = _evenSection.ValidateValue();
            }
            return noErr;
        }
        #endregion
    }
}
