/*
 * Hosts the four page-setup tabs (Page, Margins, Header/Footer, Sheet) for the active worksheet
 * inside a dialog window. AttachToDialogWindow stores the window and sets its title and sizing. On
 * Loaded, the tab controls are built, their captions are read from resources and the handlers are
 * attached. Switching tabs validates the tab being left and keeps it selected if it is invalid.
 * Execute applies every tab in turn, and OnClosing removes header and footer pictures whose
 * section text no longer holds a picture code.
 */
using System;
using System.Linq;
using System.Printing;
using GrapeCity.Wpf.SpreadSheet.UI;
using GrapeCity.Wpf.SpreadSheet.UI.Commands;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    /// <summary>
    /// PageSetupControl.xaml 的交互逻辑
    /// </summary>
    internal partial class PageSetupControl : IDialogControl
    {
        private BelnoRex _spread;
        private PrintQueue _printQueue;
        /// <summary>
        /// Set only in AttachToDialogWindow, and null when the dialog is not a ModelessWindow; Init
        /// passes it to the Sheet tab.
        /// </summary>
        private Dialogs.ModelessWindow _window;
        /// <summary>
        /// Cast to int in Init and used as the starting tab index.
        /// </summary>
        private PageSetupTab _activeTab;
        private bool _isPrint;
        /// <summary>
        /// Becomes true only when Execute returns false; while it stays false, OnClosing clears
        /// header and footer pictures.
        /// </summary>
        private bool _isExecuted;

        #region IDialogControl
        public System.Windows.Input.ICommand Command { get; set; }

        public object Value { get; set; }

        #endregion

        #region constructor

        /// <summary>
        /// Chains to the parameterless constructor so the XAML is built and Loaded is hooked before
        /// the arguments are stored.
        /// </summary>
        public PageSetupControl(BelnoRex spread, PrintQueue printQueue = null, PageSetupTab activeTab = PageSetupTab.Page, bool isPrint = false)
            : this()
        {
            this._spread = spread;
            this._printQueue = printQueue;
            this._activeTab = activeTab;
            this._isPrint = isPrint;
        }

        #endregion

        #region Property

        private static System.Resources.ResourceManager resourceManager
        {
            get
            {
                return ResourceManagers.PageSetup;
            }
        }

        #endregion

        /// <summary>
        /// Localized picture placeholder of the form &amp;[name], built once per instance and
        /// compared case-insensitively in IsContainPictureCode.
        /// </summary>
        private string PICTURE_CODE = string.Format("&[{0}]", resourceManager.GetString("PictureCode"));

        public PageSetupControl()
        {
            InitializeComponent();
            this.Loaded += new System.Windows.RoutedEventHandler(PageSetupControl_Loaded);
        }

        #region event

        private void BtnOptions_Click(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        [global::System.Reflection.Obfuscation(Exclude = true)]
        private void TabControl_TabSelected(object sender, System.Windows.RoutedEventArgs e)
        {
            // Acts only on TabItem sources after loading, because the tab contents are created in
            // the Loaded handler.
            if (e.Source is System.Windows.Controls.TabItem && this.IsLoaded)
            {
                System.Windows.Controls.TabItem item = (System.Windows.Controls.TabItem)sender;
                if (item == this.tabMargins)
                {
                    // Each time the Margins tab is selected, it takes the current orientation and
                    // paper size from the Page tab, so margins are shown for the chosen page.
                    this.ctlMargins.IsLandscape = this.ctlPage.IsLandscape;
                    this.ctlMargins.PaperSize = this.ctlPage.PaperSize;
                }
                item.Focus();
            }
        }

        private void tabMainControl_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Only the tab being left is validated; before loading, its content may not be an
            // IPageSetupTab yet.
            if (e.RemovedItems.Count > 0 && this.IsLoaded)
            {
                var item = e.RemovedItems[0] as System.Windows.Controls.TabItem;
                if (item != null && !((IPageSetupTab)item.Content).ValidateValue())
                {
                    // Marking the event handled and reselecting the old item keeps the user on the
                    // tab that failed validation.
                    e.Handled = true;
                    this.tabMainControl.SelectedItem = item;
                    item.Focus();
                    return;
                }
            }
            if (e.AddedItems.Count > 0)
            {
                var item = e.AddedItems[0] as System.Windows.Controls.TabItem;
                if (item != null)
                {
                    item.Focus();
                }
            }
        }

        void PageSetupControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Init must run first: it creates the tab contents that the resource and event steps
            // rely on. Attaching SelectionChanged last means the initial SelectedIndex set in Init
            // does not trigger tab validation.
            this.Init();
            this.InitResource();
            this.AttachEvents();
        }

        #endregion

        #region private methods

        private void AttachEvents()
        {
            this.btnOptions.Click += new System.Windows.RoutedEventHandler(BtnOptions_Click);
            this.tabMainControl.SelectionChanged += tabMainControl_SelectionChanged;
        }

        private void Init()
        {           
            this.ctlPage = new PageSetup_Page(_spread, _printQueue);
            this.tabPage.Content = this.ctlPage;

            this.ctlMargins = new PageSetup_Margins(_spread);
            this.tabMargins.Content = this.ctlMargins;

            this.ctlHeaderFooter = new PageSetup_HeaderFooter(_spread);
            this.tabHeaderFooter.Content = this.ctlHeaderFooter;

            // Receives _window, so AttachToDialogWindow must have run before Loaded or the Sheet
            // tab gets null.
            this.ctlSheet = new PageSetup_Sheet(_spread, _window, _isPrint);
            this.tabSheet.Content = this.ctlSheet;

            // The enum's numeric value is used as the tab index, so PageSetupTab values must match
            // the tab order in the XAML.
            this.tabMainControl.SelectedIndex = (int)this._activeTab;
        }

        private void InitResource()
        {
            this.tabPage.Header = resourceManager.GetString("Page");
            this.tabMargins.Header = resourceManager.GetString("Margins");
            this.tabHeaderFooter.Header = resourceManager.GetString("HeaderFooter");
            this.tabSheet.Header = resourceManager.GetString("Sheet");
            this.btnOptions.Content = resourceManager.GetString("Options");
        }

        #endregion

        #region IDialogControl
        void IDialogControl.AttachToDialogWindow(DesignerDialogBase dialog)
        {
            if (dialog != null)
            {
                this._window = dialog as ModelessWindow;
                dialog.Title = resourceManager.GetString("Control_Title");
                dialog.SizeToContent = System.Windows.SizeToContent.WidthAndHeight;
                dialog.ResizeMode = System.Windows.ResizeMode.NoResize;
            }
        }

        public bool Execute()
        {
            var validateValue = this.ValidateValue();
            // Only the selected tab is validated. Then each tab applies its settings in order:
            // Page, Margins, HeaderFooter, Sheet. The && chain stops at the first tab that returns
            // false, so later tabs are not applied.
            if (validateValue && this.ctlPage.Execute() && this.ctlMargins.Execute() && this.ctlHeaderFooter.Execute() && this.ctlSheet.Execute())
            {
                this.Value = true;
                return true;
            }
            // Reached only on failure, so OnClosing then skips the picture cleanup.
            _isExecuted = true;

            return false;
        }

        public void OnClosing()
        {
            if (!_isExecuted)
            {
                // Each of the six header and footer sections is checked separately, and its
                // picture is cleared when its text lacks a picture code.
                var pageSetup = ((GrapeCity.Spreadsheet.Worksheet)this._spread.Workbook.ActiveSheet).PageSetup;

                if (!IsContainPictureCode(pageSetup.LeftHeader))
                {
                    PageSetup_HeaderFooter.ClearHeaderFooterPicture(pageSetup.LeftHeaderPicture);
                }
                if (!IsContainPictureCode(pageSetup.CenterHeader))
                {
                    PageSetup_HeaderFooter.ClearHeaderFooterPicture(pageSetup.CenterHeaderPicture);
                }
                if (!IsContainPictureCode(pageSetup.RightHeader))
                {
                    PageSetup_HeaderFooter.ClearHeaderFooterPicture(pageSetup.RightHeaderPicture);
                }
                if (!IsContainPictureCode(pageSetup.LeftFooter))
                {
                    PageSetup_HeaderFooter.ClearHeaderFooterPicture(pageSetup.LeftFooterPicture);
                }
                if (!IsContainPictureCode(pageSetup.CenterFooter))
                {
                    PageSetup_HeaderFooter.ClearHeaderFooterPicture(pageSetup.CenterFooterPicture);
                }
                if (!IsContainPictureCode(pageSetup.RightFooter))
                {
                    PageSetup_HeaderFooter.ClearHeaderFooterPicture(pageSetup.RightFooterPicture);
                }
            }
        }

        private bool IsContainPictureCode(string code)
        {
            // Null or empty text counts as having no picture code, so the matching picture is
            // cleared.
            if (string.IsNullOrEmpty(code))
            {
                return false;
            }
            // The short form "&G" is matched alongside the localized placeholder; both sides are
            // upper-cased so case does not matter.
            string PICTURE_CODE2 = "&" + new String('G', 1);
            return code.ToUpper().Contains(this.PICTURE_CODE.ToUpper()) || code.ToUpper().Contains(PICTURE_CODE2);
        }

        public void OnShown()
        {
        }

        public bool ValidateValue()
        {
            // Checks only the currently selected tab's content, not all four tabs.
            return ((IPageSetupTab)tabMainControl.SelectedContent).ValidateValue();
        }
        #endregion
    }
}
