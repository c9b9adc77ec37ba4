/*
 * Shows the active worksheet's page setup on a ribbon tab and edits it: margins, orientation,
 * paper size, print area, page breaks, print titles, scale-to-fit and sheet options. The
 * constructor localizes every label, fills three galleries with items that each carry a designer
 * command and themselves as its parameter, and then hooks the scale box. Most edits go out through
 * DesignerCommands, but the fit-to-pages combos write to the sheet's IPageSetup directly and mark
 * the main window dirty. UpdateRibbonItems pulls the sheet's state back into the controls,
 * unhooking the scale handler while it does so. The Spread and mainWindow properties look up the
 * host window on every access, so most handlers only work once the tab sits inside a MainWindow.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using ReportDesign.Common;
using Fluent;
using GrapeCity.Wpf.SpreadSheet;
using GrapeCity.Wpf.SpreadSheet.Dialogs;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Printing;
using GrapeCity.Spreadsheet.IO.OpenXml;
using System.Reflection;
using Border = System.Windows.Controls.Border;

namespace ReportDesign.Views
{
    /// <summary>
    /// 页面布局选项卡
    /// </summary>
    internal partial class PageLayoutRibbonTabItem : RibbonTabItem
    {
        /// <summary>
        /// Upper bound of the page-count combo items. The combos hold Automatic at index 0 and then
        /// 1 to 9 pages at indexes 1 to 9, so an item's index equals its page count. Larger counts
        /// have no item and are shown as free text.
        /// </summary>
        const int FIT_TO_PAGES_MAX = 9;

        /// <summary>
        /// Set once Grid_Loaded has hidden at least one "pressedBorder" in the margins gallery, so
        /// later Loaded events skip that gallery; the next two flags do the same for orientation
        /// and size.
        /// </summary>
        private bool marginPressedNoChange;
        private bool orientationPressedNoChange;
        private bool sizePressedNoChange;
        /// <summary>
        /// True while sizeMarginButton_KeyUp has hidden the selected border of the size gallery's
        /// last item and still has to restore it; the margin flag below does the same for the
        /// margins gallery.
        /// </summary>
        private bool sizeGalleryLastItemNotHightLight;
        private bool marginGalleryLastItemNotHightLight;

        /// <summary>
        /// Casts the host window directly, so it yields null when the tab has no window and throws
        /// when the host window is of another type.
        /// </summary>
        private MainWindow mainWindow
        {
            get { return (MainWindow)Window.GetWindow(this); }
        }

        /// <summary>
        /// Uses a null-conditional access, so it yields null rather than throwing when the tab is
        /// not yet in a window; callers that dereference it still need a hosted tab.
        /// </summary>
        private BelnoRex Spread
        {
            get { return ((MainWindow)(Window.GetWindow(this)))?.MainSpread; }
        }

        /// <summary>
        /// 构造页面布局选项卡
        /// </summary>
        public PageLayoutRibbonTabItem()
        {
            // The generated InitializeComponent has to run first, because every following step
            // uses named elements from the markup; the scale handler is attached last so that
            // setup does not fire it.
            InitializeComponent();
            InitializeResource();
            this.InitRibbonPageLayout();
            this.AttachScaleEvents();
        }

        /// <summary>
        /// Attaching or detaching with a freshly built delegate works because delegates compare
        /// equal on target and method. Each attach needs a matching detach, or the handler would
        /// run more than once per change.
        /// </summary>
        private void AttachScaleEvents(bool isAttach = true)
        {
            if (isAttach)
            {
                this.scaleNumber.ValueChanged += new RoutedPropertyChangedEventHandler<double?>(this.scaleNumber_ValueChanged);
            }
            else
            {
                this.scaleNumber.ValueChanged -= new RoutedPropertyChangedEventHandler<double?>(this.scaleNumber_ValueChanged);
            }
        }

        /// <summary>
        /// 初始化资源
        /// </summary>
        private void InitializeResource()
        {
            // Fills headers and tooltips from string resources. ScreenTip fields are only set when
            // the markup already gave that control a ScreenTip; other controls get a new
            // EnhancedToolTip or ScreenTip here.
            this.grpPageSetup.Header = ResourceHelper.GetString("Ribbon_PageLayout_PageSetup", false);
            this.grpPageSetup.ToolTip = new EnhancedToolTip
            {
                Content = ResourceHelper.GetString("Ribbon_PageLayout_PageSetup", false)
            };
            ScreenTip pageSetupLauncherTip = this.grpPageSetup.LauncherToolTip as ScreenTip;
            if (pageSetupLauncherTip != null)
            {
                pageSetupLauncherTip.Title = ResourceHelper.GetString("Ribbon_PageLayout_PageSetup", false);
                pageSetupLauncherTip.Text = ResourceHelper.GetString("Ribbon_PageLayout_PageSetup_ToolTip", false);
            }
            this.btnMargin.Header = ResourceHelper.GetString("Ribbon_PageLayout_PageSetup_Margins", false);
            ScreenTip marginTip = this.btnMargin.ToolTip as ScreenTip;
            if (marginTip != null)
            {
                marginTip.Title = ResourceHelper.GetString("Ribbon_PageLayout_PageSetup_Margins", false);
                marginTip.Text = ResourceHelper.GetString("Ribbon_PageLayout_PageSetup_Margins_ToolTip", false);
            }
            this.marginMenuItem.Header = ResourceHelper.GetString("Ribbon_PageLayout_PageSetup_Margins_Custom", false);
            this.btnOrientation.Header = ResourceHelper.GetString("Ribbon_PageLayout_PageSetup_Orientation", false);
            ScreenTip orientationTip = this.btnOrientation.ToolTip as ScreenTip;
            if (orientationTip != null)
            {
                orientationTip.Title = ResourceHelper.GetString("Ribbon_PageLayout_PageSetup_Orientation_ToolTip_Title", false);
                orientationTip.Text = ResourceHelper.GetString("Ribbon_PageLayout_PageSetup_Orientation_ToolTip_Text", false);
            }
            this.btnPageSize.Header = ResourceHelper.GetString("Ribbon_PageLayout_PageSetup_Size", false);
            ScreenTip pageSizeTip = this.btnPageSize.ToolTip as ScreenTip;
            if (pageSizeTip != null)
            {
                pageSizeTip.Title = ResourceHelper.GetString("Ribbon_PageLayout_PageSetup_Size_ToolTip_Title", false);
                pageSizeTip.Text = ResourceHelper.GetString("Ribbon_PageLayout_PageSetup_Size_ToolTip_Text", false);
            }
            this.sizeMenuItem.Header = ResourceHelper.GetString("Ribbon_PageLayout_PageSetup_Size_MoreSize", false);
            this.sizeMenuItem.ToolTip = new EnhancedToolTip
            {
                Content = ResourceHelper.GetString("Ribbon_PageLayout_PageSetup_Size_More_Page_Sizes_ToolTip_Title", false)
            };
            this.btnPrintArea.Header = ResourceHelper.GetString("Ribbon_PageLayout_PageSetup_PrintAreaText", false);
            ScreenTip printAreaTip = this.btnPrintArea.ToolTip as ScreenTip;
            if (printAreaTip != null)
            {
                printAreaTip.Title = ResourceHelper.GetString("Ribbon_PageLayout_PageSetup_PrintAreaText", false);
                printAreaTip.Text = ResourceHelper.GetString("Ribbon_PageLayout_PageSetup_PrintArea_ToolTip_Text", false);
            }
            this.btnSetPrintArea.Header = ResourceHelper.GetString("Ribbon_PageLayout_PageSetup_SetPrintArea", false);
            this.btnClearPrintArea.Header = ResourceHelper.GetString("Ribbon_PageLayout_PageSetup_nClearPrintArea", false);
            this.btnAddToPrintArea.Header = ResourceHelper.GetString("Ribbon_PageLayout_PageSetup_AddToPrintArea", false);
            this.btnBreaks.Header = ResourceHelper.GetString("Ribbon_PageLayout_PageSetup_Breaks", false);
            ScreenTip breaksTip = this.btnBreaks.ToolTip as ScreenTip;
            if (breaksTip != null)
            {
                breaksTip.Title = ResourceHelper.GetString("Ribbon_PageLayout_PageSetup_Breaks", false);
                breaksTip.Text = ResourceHelper.GetString("Ribbon_PageLayout_PageSetup_Breaks_ToolTip_Text", false);
            }
            this.btnInsertPageBreak.Header = ResourceHelper.GetString("Ribbon_PageLayout_PageSetup_InsertPageBreak", false);
            this.btnRemovePageBreak.Header = ResourceHelper.GetString("Ribbon_PageLayout_PageSetup_RemovePageBreak", false);
            this.btnResetAllPageBreaks.Header = ResourceHelper.GetString("Ribbon_PageLayout_PageSetup_ResetAllPageBreaks", false);
            this.btnPrintTitles.Header = ResourceHelper.GetString("Ribbon_PageLayout_PageSetup_PrintTitles", false);
            ScreenTip printTitlesTip = this.btnPrintTitles.ToolTip as ScreenTip;
            if (printTitlesTip != null)
            {
                printTitlesTip.Title = ResourceHelper.GetString("Ribbon_PageLayout_PageSetup_PrintTitles", false);
                printTitlesTip.Text = ResourceHelper.GetString("Ribbon_PageLayout_PageSetup_PrintTitles_ToolTip_Text", false);
            }
            this.grpScaletoFit.Header = ResourceHelper.GetString("Ribbon_PageLayout_ScaletoFit", false);
            this.grpScaletoFit.ToolTip = new EnhancedToolTip
            {
                Content = ResourceHelper.GetString("Ribbon_PageLayout_ScaletoFit", false)
            };
            ScreenTip scaletoFitLauncherTip = this.grpScaletoFit.LauncherToolTip as ScreenTip;
            if (scaletoFitLauncherTip != null)
            {
                // The scale-to-fit launcher reuses the page-setup texts because
                // PageLayout_LauncherClick opens the same "PageTabItem" tab for both groups.
                scaletoFitLauncherTip.Title = ResourceHelper.GetString("Ribbon_PageLayout_PageSetup", false);
                scaletoFitLauncherTip.Text = ResourceHelper.GetString("Ribbon_PageLayout_PageSetup_ToolTip", false);
            }
            this.widthTextBlock.Text = ResourceHelper.GetString("Ribbon_PageLayout_ScaletoFit_Width", false) + ":";
            // One ScreenTip instance is shared by the image, label and combo of the width row, so
            // all three show the same tip; the height row below works the same way.
            ScreenTip widthTip = new ScreenTip
            {
                Title = ResourceHelper.GetString("Ribbon_PageLayout_ScaletoFit_Width", false),
                Text = ResourceHelper.GetString("Ribbon_PageLayout_ScaletoFit_Width_ToolTip", false)
            };
            this.widthImage.ToolTip = widthTip;
            this.widthTextBlock.ToolTip = widthTip;
            this.cmbWidth.ToolTip = widthTip;
            this.mniWidth.Header = ResourceHelper.GetString("Ribbon_PageLayout_ScaletoFit_Height_MorePages", false);
            this.heightTextBlock.Text = ResourceHelper.GetString("Ribbon_PageLayout_ScaletoFit_Height", false) + ":";
            ScreenTip heightTip = new ScreenTip
            {
                Title = ResourceHelper.GetString("Ribbon_PageLayout_ScaletoFit_Height", false),
                Text = ResourceHelper.GetString("Ribbon_PageLayout_ScaletoFit_Height_ToolTip", false)
            };
            this.heightImage.ToolTip = heightTip;
            this.heightTextBlock.ToolTip = heightTip;
            this.cmbHeight.ToolTip = heightTip;
            this.mniHeight.Header = ResourceHelper.GetString("Ribbon_PageLayout_ScaletoFit_Height_MorePages", false);
            this.scaleTextBlock.Text = ResourceHelper.GetString("Ribbon_PageLayout_ScaletoFit_Scale", false) + ":";
            this.Row_Scale.ToolTip = new ScreenTip
            {
                Title = ResourceHelper.GetString("Ribbon_PageLayout_ScaletoFit_Scale", false),
                Text = ResourceHelper.GetString("Ribbon_PageLayout_ScaletoFit_Scale_ToolTip", false)
            };
            this.grpOptions.Header = ResourceHelper.GetString("Ribbon_PageLayout_SheetOptionsText", false);
            this.grpOptions.ToolTip = new EnhancedToolTip
            {
                Content = ResourceHelper.GetString("Ribbon_PageLayout_SheetOptionsText", false)
            };
            ScreenTip optionsLauncherTip = this.grpOptions.LauncherToolTip as ScreenTip;
            if (optionsLauncherTip != null)
            {
                optionsLauncherTip.Title = ResourceHelper.GetString("Ribbon_PageLayout_Options_ToolTip_Title", false);
                optionsLauncherTip.Text = ResourceHelper.GetString("Ribbon_PageLayout_Options_ToolTip_Text", false);
            }
            this.lblGridlines.Content = ResourceHelper.GetString("Ribbon_PageLayout_Options_Gridlines", false);
            this.chkViewGridlines.Header = ResourceHelper.GetString("Ribbon_PageLayout_Options_View", false);
            ScreenTip viewGridlinesTip = this.chkViewGridlines.ToolTip as ScreenTip;
            if (viewGridlinesTip != null)
            {
                viewGridlinesTip.Title = ResourceHelper.GetString("Ribbon_PageLayout_Options_ViewGridlines_ToolTip_Title", false);
                viewGridlinesTip.Text = ResourceHelper.GetString("Ribbon_PageLayout_Options_ViewGridlines_ToolTip_Text", false);
            }
            this.chkPrintGridlines.Header = ResourceHelper.GetString("Ribbon_PageLayout_Options_Print", false);
            ScreenTip printGridlinesTip = this.chkPrintGridlines.ToolTip as ScreenTip;
            if (printGridlinesTip != null)
            {
                printGridlinesTip.Title = ResourceHelper.GetString("Ribbon_PageLayout_Options_PrintGridlines_ToolTip_Title", false);
                printGridlinesTip.Text = ResourceHelper.GetString("Ribbon_PageLayout_Options_PrintGridlines_ToolTip_Text", false);
            }
            this.lblHeadings.Content = ResourceHelper.GetString("Ribbon_PageLayout_Options_Headings", false);
            this.chkViewHeadings.Header = ResourceHelper.GetString("Ribbon_PageLayout_Options_View", false);
            ScreenTip viewHeadingsTip = this.chkViewHeadings.ToolTip as ScreenTip;
            if (viewHeadingsTip != null)
            {
                viewHeadingsTip.Title = ResourceHelper.GetString("Ribbon_PageLayout_Options_ViewHeadings_ToolTip_Title", false);
                viewHeadingsTip.Text = ResourceHelper.GetString("Ribbon_PageLayout_Options_ViewHeadings_ToolTip_Text", false);
            }
            this.chkPrintHeadings.Header = ResourceHelper.GetString("Ribbon_PageLayout_Options_Print", false);
            ScreenTip printHeadingsTip = this.chkPrintHeadings.ToolTip as ScreenTip;
            // This early return only skips the last tooltip; every other text has already been set
            // by this point.
            if (printHeadingsTip == null)
            {
                return;
            }
            printHeadingsTip.Title = ResourceHelper.GetString("Ribbon_PageLayout_Options_PrintHeadings_ToolTip_Title", false);
            printHeadingsTip.Text = ResourceHelper.GetString("Ribbon_PageLayout_Options_PrintHeadings_ToolTip_Text", false);
        }

        /// <summary>
        /// Wires the first four items to SetPagePrintMargins with the item itself as parameter, so
        /// the command receives the chosen preset. The list must hold at least four items or the
        /// indexer throws. A fifth entry added by PageLayoutDropDownButton_DropDownOpened is left
        /// as built.
        /// </summary>
        private void InitMarginsItems(List<PrintMarginsCombBoxItem> printMarginsList)
        {
            for (int i = 0, count = 4; i < count; i++)
            {
                PrintMarginsCombBoxItem item = printMarginsList[i];
                item.Command = DesignerCommands.SetPagePrintMargins;
                item.CommandParameter = item;
            }

            // Clears any local value or binding on ItemsSource before the new list is assigned, so
            // the gallery takes a fresh list even when called again with a list of equal contents.
            this.marginsGallery.ClearValue(Gallery.ItemsSourceProperty);
            this.marginsGallery.ItemsSource = printMarginsList;
            // Containers are generated later than ItemsSource is set, so the commands stored on
            // the data items are copied onto the containers in this handler once they exist.
            this.marginsGallery.ItemContainerGenerator.StatusChanged += CommandGallery_ItemContainerGenerator_StatusChanged;
        }

        /// <summary>
        /// Each gallery item gets its command and itself as CommandParameter, and the buttons get
        /// fixed string parameters. The "PabItem", "PageTabItem" and "SheetTabItem" strings choose
        /// the tab that ShowPrintDialog opens, and "Insert", "Remove" and "Reset" choose the
        /// SetPageBreak action.
        /// </summary>
        private void InitRibbonPageLayout()
        {
            //printMargins
            this.InitMarginsItems(PrintMarginsCombBoxItem.GetList());
            this.marginMenuItem.Click += MarginMenuItem_Click;

            //printOrientation
            List<PrintOrientationCombBoxItem> printOrientationList = PrintOrientationCombBoxItem.GetList();
            foreach (var item in printOrientationList)
            {
                item.Command = DesignerCommands.SetPagePrintOrientation;
                item.CommandParameter = item;
            }
            this.orientationGallery.ItemsSource = printOrientationList;
            this.orientationGallery.ItemContainerGenerator.StatusChanged += CommandGallery_ItemContainerGenerator_StatusChanged;

            //PageSize
            List<PaperSizeCombBoxItem> paperSizeItemList = PaperSizeCombBoxItem.GetList();
            foreach (var item in paperSizeItemList)
            {
                item.Command = DesignerCommands.SetPagePrintSize;
                item.CommandParameter = item;
            }
            this.sizeGallery.ItemsSource = paperSizeItemList;
            this.sizeGallery.ItemContainerGenerator.StatusChanged += CommandGallery_ItemContainerGenerator_StatusChanged;
            this.sizeMenuItem.Command = DesignerCommands.ShowPrintDialog;
            this.sizeMenuItem.CommandParameter = "PabItem";
            this.btnInsertPageBreak.Command = DesignerCommands.SetPageBreak;
            this.btnInsertPageBreak.CommandParameter = "Insert";
            this.btnRemovePageBreak.Command = DesignerCommands.SetPageBreak;
            this.btnRemovePageBreak.CommandParameter = "Remove";
            this.btnResetAllPageBreaks.Command = DesignerCommands.SetPageBreak;
            this.btnResetAllPageBreaks.CommandParameter = "Reset";
            this.btnPrintTitles.Command = DesignerCommands.ShowPrintDialog;
            this.btnPrintTitles.CommandParameter = "SheetTabItem";

            //add scaleToFit combobox items
            cmbHeight.Items.Add(ResourceHelper.GetString("Ribbon_PageLayout_ScaletoFit_Automatic", false));
            // Items are added in order so that index equals page count: index 0 is Automatic,
            // index 1 is "1 page", and the loop adds indexes 2 to 9, for example index 3 as "3
            // pages". GetPrintSizeIndex and UpdateRibbonItems rely on this mapping.
            cmbHeight.Items.Add("1 " + ResourceHelper.GetString("Ribbon_PageLayout_ScaletoFit_page", false));
            cmbWidth.Items.Add(ResourceHelper.GetString("Ribbon_PageLayout_ScaletoFit_Automatic", false));
            cmbWidth.Items.Add("1 " + ResourceHelper.GetString("Ribbon_PageLayout_ScaletoFit_page", false));
            for (int i = 2; i < FIT_TO_PAGES_MAX + 1; i++)
            {
                cmbHeight.Items.Add(i.ToString() + " " + ResourceHelper.GetString("Ribbon_PageLayout_ScaletoFit_pages", false));
                cmbWidth.Items.Add(i.ToString() + " " + ResourceHelper.GetString("Ribbon_PageLayout_ScaletoFit_pages", false));
            }
            // Both "more pages" menu items open the dialog on the page tab, where counts above
            // FIT_TO_PAGES_MAX can be entered.
            mniWidth.Command = DesignerCommands.ShowPrintDialog;
            mniWidth.CommandParameter = "PageTabItem";
            mniHeight.Command = DesignerCommands.ShowPrintDialog;
            mniHeight.CommandParameter = "PageTabItem";

            //SheetOptions
            chkViewGridlines.Command = DesignerCommands.SetSheetOptions;
            chkViewGridlines.CommandParameter = "ViewGridlines";
            chkViewHeadings.Command = DesignerCommands.SetSheetOptions;
            chkViewHeadings.CommandParameter = "ViewHeadings";
            chkPrintGridlines.Command = DesignerCommands.SetSheetOptions;
            chkPrintGridlines.CommandParameter = "PrintGridlines";
            chkPrintHeadings.Command = DesignerCommands.SetSheetOptions;
            chkPrintHeadings.CommandParameter = "PrintHeadings";
        }

        #region PageSetup

        /// <summary>
        /// Opens the built-in page-setup dialog on its Margins tab. When the factory returns no
        /// dialog, nothing happens; otherwise the Closed handler applies the follow-up once the
        /// user closes it.
        /// </summary>
        private void MarginMenuItem_Click(object sender, RoutedEventArgs e)
        {
            GrapeCity.Wpf.SpreadSheet.Dialogs.IDialog dailog = GrapeCity.Wpf.SpreadSheet.Dialogs.BuiltInDialogs.PageSetup(this.Spread, GrapeCity.Wpf.SpreadSheet.Dialogs.PageSetupTab.Margins, false);
            if (dailog == null)
            {
                return;
            }
            ((Window)dailog).Closed += new EventHandler(this.ShowPrintDialogCommandBinding_Closed);
            dailog.Show(double.NaN, double.NaN);
        }

        /// <summary>
        /// The handler unsubscribes itself before anything else, so the dialog holds no reference
        /// to this tab even when the early return below is taken.
        /// </summary>
        private void ShowPrintDialogCommandBinding_Closed(object sender, EventArgs e)
        {
            Window window = Window.GetWindow(this.Spread);
            ((Window)sender).Closed -= new EventHandler(this.ShowPrintDialogCommandBinding_Closed);
            if (window == null)
            {
                return;
            }
            bool?
            nullableValue;
            // A bool result counts as accepted only when true; any other non-null result also
            // counts as accepted, and null counts as cancelled.
            object innerValue = ((GrapeCity.Wpf.SpreadSheet.Dialogs.IDialog)sender).Value;
            bool
            nullableBoolean;
            if (innerValue is bool)
            {
                nullableValue = (bool?)innerValue;
                nullableBoolean = nullableValue == true;
            }
            else
            {
                nullableBoolean = ((GrapeCity.Wpf.SpreadSheet.Dialogs.IDialog)sender).Value != null;
            }
            if (nullableBoolean)
            {
                // The sheet keeps margins in inches while the margin items use pixels, so each
                // value is converted at 96 DPI; for example, 0.75 inch becomes 72 pixels. These
                // values are stored as the last custom margins.
                SpreadUtility.SetDesignerDirty(this.Spread);
                IPageSetup pageSetup = ((Worksheet)Spread.Workbook.ActiveSheet).PageSetup;
                PrintMarginsCombBoxItem.UpdateLastCustomMargins(new Thickness(UnitConverter.InchesToPixels(pageSetup.LeftMargin, 96), UnitConverter.InchesToPixels(pageSetup.TopMargin, 96), UnitConverter.InchesToPixels(pageSetup.RightMargin, 96), UnitConverter.InchesToPixels(pageSetup.BottomMargin, 96)), UnitConverter.InchesToPixels(pageSetup.HeaderMargin, 96), UnitConverter.InchesToPixels(pageSetup.FooterMargin, 96));
                // A count of five means the gallery already shows a custom entry beyond the four
                // presets, so the list is rebuilt to pick up the margins just stored.
                if (this.marginsGallery.Items.Count == 5)
                {
                    this.InitMarginsItems(PrintMarginsCombBoxItem.GetList());
                    this.marginsGallery.SelectedItem = 0;
                }
            }

            // Returns activation to the spreadsheet's window and focus to the sheet after the
            // modeless dialog closes, whether it was accepted or cancelled.
            window.Activate();
            this.Spread.Focus();
        }

        /// <summary>
        /// Copies the active sheet's page setup into the tab's controls. The scale handler is
        /// detached first, because setting scaleNumber.Value would otherwise run SetPrintScale and
        /// write the value straight back to the sheet. It is re-attached near the end.
        /// </summary>
        internal void UpdateRibbonItems(BelnoRex spread)
        {
            this.AttachScaleEvents(false);
            IWorksheet worksheet = spread.Workbook.ActiveSheet;
            if (worksheet == null)
            {
                return;
            }
            IPageSetup pageSetup = ((Worksheet)worksheet).PageSetup;
            // The scale box is disabled while fit-to-pages is on, because the page counts then
            // decide the scale.
            this.scaleNumber.Value = new double?((double)pageSetup.Zoom);
            this.scaleNumber.IsEnabled = !pageSetup.FitToPages;
            if (pageSetup.FitToPages)
            {
                // A count above 9 has no combo item, so it is written as text; for example, 12
                // shows as "12 pages". Counts of 1 to 9 select the item of that index, and values
                // below 1 select Automatic at index 0.
                if (pageSetup.FitToPagesWide > FIT_TO_PAGES_MAX)
                    cmbWidth.Text = pageSetup.FitToPagesWide.ToString() + " " + ResourceHelper.GetString("Ribbon_PageLayout_ScaletoFit_pages", false);
                else
                {
                    cmbWidth.SelectedIndex = pageSetup.FitToPagesWide >= 1 ? pageSetup.FitToPagesWide : 0;
                    cmbWidth.Text = cmbWidth.Text;
                }

                if (pageSetup.FitToPagesTall > FIT_TO_PAGES_MAX)
                    cmbHeight.Text = pageSetup.FitToPagesTall.ToString() + " " + ResourceHelper.GetString("Ribbon_PageLayout_ScaletoFit_pages", false);
                else
                {
                    cmbHeight.SelectedIndex = pageSetup.FitToPagesTall >= 1 ? pageSetup.FitToPagesTall : 0;
                    cmbHeight.Text = cmbHeight.Text;
                }
            }
            else
            {
                // With fit-to-pages off, both combos show Automatic.
                this.cmbHeight.SelectedIndex = this.cmbWidth.SelectedIndex = 0;
                cmbHeight.Text = cmbWidth.Text = ResourceHelper.GetString("Ribbon_PageLayout_ScaletoFit_Automatic", false);
            }

            this.chkViewGridlines.IsChecked = worksheet.View.DisplayGridlines;
            this.chkViewHeadings.IsChecked = worksheet.View.DisplayHeadings;
            this.chkPrintGridlines.IsChecked = pageSetup.PrintGridlines;
            this.chkPrintHeadings.IsChecked = pageSetup.PrintHeadings;

            this.btnMargin.IsEnabled = true;
            this.btnOrientation.IsEnabled = true;
            this.btnPageSize.IsEnabled = true;
            // The scale label and image are enabled only when both combos sit on Automatic, the
            // same rule that UpdatePrintWHSetting uses to turn fit-to-pages off.
            if (cmbWidth.SelectedIndex==0 && cmbHeight.SelectedIndex==0)
            {
                scaleImage.IsEnabled = true;
                scaleTextBlock.IsEnabled = true;
            }
            else
            {
                scaleImage.IsEnabled = false;
                scaleTextBlock.IsEnabled = false;
            }
            this.AttachScaleEvents();
            // Reads the print area through the Spread property rather than the spread argument, so
            // this line depends on the tab being hosted in the MainWindow.
            btnClearPrintArea.IsEnabled = !((Worksheet)Spread.Workbook.ActiveSheet).PageSetup.PrintArea.IsEmpty();
        }

        /// <summary>
        /// Gallery项容器生成后，为各项设置命令
        /// </summary>
        private void CommandGallery_ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            // All three galleries are checked whichever one raised the event, so every gallery
            // whose containers are ready gets its commands copied again.
            if (this.marginsGallery.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                this.InitCommandGalleryItem(this.marginsGallery);
            }
            if (this.orientationGallery.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                this.InitCommandGalleryItem(this.orientationGallery);
            }
            if (this.sizeGallery.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                return;
            }
            this.InitCommandGalleryItem(this.sizeGallery);
        }

        /// <summary>
        /// The foreach casts each data item to ICommandGalleryItemParent, so every item in the
        /// gallery must implement it. Items whose container is not generated yet return null and
        /// are skipped until a later status change.
        /// </summary>
        private void InitCommandGalleryItem(Gallery gallery)
        {
            foreach (ICommandGalleryItemParent itemParent in gallery.Items)
            {
                GalleryItem galleryItem = gallery.ItemContainerGenerator.ContainerFromItem(itemParent) as GalleryItem;
                if (galleryItem != null)
                {
                    galleryItem.Command = itemParent.Command;
                    galleryItem.CommandParameter = itemParent.CommandParameter;
                }
            }
        }

        /// <summary>
        /// Sets every option's Opacity to 0 and then the selected one to 1, so that only the
        /// selected option's marker shows. ItemsSource has to be a List of PrintHeaderOption for
        /// this to work.
        /// </summary>
        private void HeaderPrintOptionGallery_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            Gallery gallery = sender as Gallery;
            if (gallery == null)
            {
                return;
            }
            List<UniqueRuleInfoItem.PrintHeaderOption> list = gallery.ItemsSource as List<UniqueRuleInfoItem.PrintHeaderOption>;
            foreach (UniqueRuleInfoItem.PrintHeaderOption printHeaderOption in list)
            {
                printHeaderOption.Opacity = 0.0;
            }
            list[gallery.SelectedIndex].Opacity = 1.0;
        }

        /// <summary>
        /// When a drop-down opens, it selects the gallery entry that matches the active sheet. The
        /// gallery is taken as the button's first item, and its Name chooses the branch.
        /// </summary>
        private void PageLayoutDropDownButton_DropDownOpened(object sender, EventArgs e)
        {
            IPageSetup pageSetup = ((Worksheet)Spread.Workbook.ActiveSheet).PageSetup;
            Gallery gallery = (sender as DropDownButton).Items[0] as Gallery;
            if (pageSetup == null)
            {
                return;
            }
            switch (gallery.Name)
            {
                case "marginsGallery":
                    // A preset matches only when all six values agree: header, footer, top, left,
                    // right and bottom. Each value is converted from pixels to inches and rounded
                    // to two decimals before PageSetupHelper.IsEqual compares it; for example, 72
                    // pixels becomes 0.75. The first match wins.
                    List<PrintMarginsCombBoxItem> list = PrintMarginsCombBoxItem.GetList();
                    int matchIndex = -1;
                    for (int i = 0; i < list.Count; i++)
                    {
                        PrintMarginsCombBoxItem printMarginsCombBoxItem = list[i];
                        if (PageSetupHelper.IsEqual(Math.Round(UnitConverter.PixelsToInches(printMarginsCombBoxItem.HeaderMargin), 2), pageSetup.HeaderMargin) && PageSetupHelper.IsEqual(Math.Round(UnitConverter.PixelsToInches(printMarginsCombBoxItem.FooterMargin), 2), pageSetup.FooterMargin))
                        {
                            if (PageSetupHelper.IsEqual(Math.Round(UnitConverter.PixelsToInches(printMarginsCombBoxItem.Margin.Top), 2), pageSetup.TopMargin))
                            {
                                if (PageSetupHelper.IsEqual(Math.Round(UnitConverter.PixelsToInches(printMarginsCombBoxItem.Margin.Left), 2), pageSetup.LeftMargin))
                                {
                                    if (PageSetupHelper.IsEqual(Math.Round(UnitConverter.PixelsToInches(printMarginsCombBoxItem.Margin.Right), 2), pageSetup.RightMargin))
                                    {
                                        if (PageSetupHelper.IsEqual(Math.Round(UnitConverter.PixelsToInches(printMarginsCombBoxItem.Margin.Bottom), 2), pageSetup.BottomMargin))
                                        {
                                            matchIndex = i;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // When no preset matches, a custom item is built from the sheet's current
                    // margins, appended and selected. Index 4 assumes the list returned by GetList
                    // holds exactly four presets.
                    if (matchIndex == -1)
                    {
                        PrintMarginsCombBoxItem customMarginsItem = new PrintMarginsCombBoxItem();
                        PageSetupHelper.UpdateCustomMarginsItem(ref customMarginsItem, pageSetup);
                        list.Add(customMarginsItem);
                        matchIndex = 4;
                    }
                    this.InitMarginsItems(list);
                    gallery.SelectedIndex = matchIndex;
                    return;

                // Landscape selects index 1 and Portrait selects index 0, following the order of
                // PrintOrientationCombBoxItem.GetList. Any other orientation clears the selection
                // with -1.
                case "orientationGallery":
                    if (pageSetup.Orientation == PageOrientation.Landscape)
                    {
                        gallery.SelectedIndex = 1;
                        return;
                    }
                    if (pageSetup.Orientation == PageOrientation.Portrait)
                    {
                        gallery.SelectedIndex = 0;
                        return;
                    }
                    gallery.SelectedIndex = -1;
                    return;

                case "sizeGallery":
                    {
                        // Selects the first paper size equal to the sheet's size. When none
                        // matches, the loop ends and the gallery keeps whatever selection it had.
                        List<PaperSizeCombBoxItem> paperSizes = PaperSizeCombBoxItem.GetList();
                        int i = 0;
                        while (i < paperSizes.Count)
                        {
                            if (pageSetup.PaperSize == paperSizes[i].PaperSize)
                            {
                                gallery.SelectedIndex = i;
                                return;
                            }
                            else
                                i++;
                        }
                        break;

                    }

                default:
                    return;
            }
        }

        /// <summary>
        /// Only values from 10 to 400 are sent; anything outside, or an empty box, is ignored here
        /// and left for scaleNumber_PreviewLostKeyboardFocus to revert. The cast truncates, so 85.7
        /// is sent as 85.
        /// </summary>
        private void scaleNumber_ValueChanged(object sender, RoutedEventArgs e)
        {
            if (scaleNumber.Value == null)
                return;

            int value = (int)scaleNumber.Value;
            if (value < 10 || value > 400)
                return;

            DesignerCommands.SetPrintScale.Execute(value, sender as IInputElement);
        }

        #endregion PageSetup
        /// <summary>
        /// Runs for a group's launcher button. The page-setup and scale-to-fit groups both open the
        /// dialog on the page tab, and the options group opens it on the sheet tab. Unknown group
        /// names do nothing.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private void PageLayout_LauncherClick(object sender, RoutedEventArgs e)
        {
            switch ((sender as RibbonGroupBox).Name)
            {
                case "grpPageSetup":
                    DesignerCommands.ShowPrintDialog.Execute("PageTabItem", sender as IInputElement);
                    break;

                case "grpScaletoFit":
                    DesignerCommands.ShowPrintDialog.Execute("PageTabItem", sender as IInputElement);
                    break;

                case "grpOptions":
                    DesignerCommands.ShowPrintDialog.Execute("SheetTabItem", sender as IInputElement);
                    break;

                default:
                    return;
            }
        }

        #region 
        /// <summary>
        /// Runs for both print-area menu items, told apart by Name. After either action, and also
        /// when the set action is abandoned, the Clear item is enabled only while the sheet has a
        /// print area.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private void btnSetPrintArea_Click(object sender, RoutedEventArgs e)
        {
            switch ((sender as Fluent.MenuItem).Name)
            {
                case "btnSetPrintArea":
                    {
                        IRange range = Spread.Workbook.ActiveSheet.Selection;
                        // A null selection aborts. The confirmation box is only evaluated for a
                        // single cell, because && short-circuits, and choosing Cancel there
                        // aborts. Larger ranges go straight through.
                        if (range == null || (range.RowCount == 1 && range.ColumnCount == 1 && MessageBox.Show(ResourceHelper.GetString("Ribbon_PageLayout_PageSetup_Confirm_PrintArea_SingleCell", false), ResourceHelper.GetString("Message_Title", false), MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.Cancel))
                            break;

                        // The command gets an action string and a Reference spanning the
                        // selection's first and last row and column.
                        DesignerCommands.SetPageArea.Execute(new object[] { "Set", new Reference(range.Row, range.Column, range.Row2, range.Column2) }, sender as IInputElement);
                    }
                    break;

                case "btnClearPrintArea":
                    DesignerCommands.SetPageArea.Execute(new object[] { "Clear", Reference.Empty }, sender as IInputElement);
                    break;

                default:
                    break;
            }

            this.btnClearPrintArea.IsEnabled = !((Worksheet)Spread.Workbook.ActiveSheet).PageSetup.PrintArea.IsEmpty();
        }

        /// <summary>
        /// Returns the index of the item whose text equals value exactly, which by construction is
        /// also its page count. Text typed by hand, such as "12 pages", or text with a different
        /// spacing returns -1.
        /// </summary>
        int GetPrintSizeIndex(Fluent.ComboBox combobox, string value)
        {
            var count = combobox.Items.Count;
            for (int i = 0; i < count; i++)
            {
                if ((combobox.Items[i] as string) == value)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Last page counts written to the sheet for width and height. They stay -1 until the first
        /// write and serve as the fallback when the typed text matches no item.
        /// </summary>
        int _printWOld = -1;
        int _printHOld = -1;
        /// <summary>
        /// Skips the update while the combo is in the middle of a change. The Enter state is passed
        /// as isSpreadFocus, so focus only jumps to the sheet when Enter committed the text.
        /// Marking the event handled keeps it from routing further.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private void txtWidth_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!cmbWidth.IsChanging)
                UpdatePrintWHSetting(cmbWidth, e.KeyboardDevice.IsKeyDown(Key.Enter));
            e.Handled = true;
        }
        /// <summary>
        /// Closing the drop-down commits the chosen width and then moves focus to the sheet,
        /// through the default of isSpreadFocus.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private void cmbWidth_DropDownClosed(object sender, EventArgs e)
        {
            UpdatePrintWHSetting(cmbWidth);
        }
        [Obfuscation(Exclude = true)]
        private void cmbHeight_DropDownClosed(object sender, EventArgs e)
        {
            UpdatePrintWHSetting(cmbHeight);
        }
        [Obfuscation(Exclude = true)]
        private void txtHeight_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!cmbHeight.IsChanging)
                UpdatePrintWHSetting(cmbHeight, e.KeyboardDevice.IsKeyDown(Key.Enter));
            e.Handled = true;
        }

        /// <summary>
        /// Writes the combo's page count to the sheet and then works out whether fit-to-pages
        /// applies. Example for width: text "3 pages" gives index 3, so FitToPagesWide becomes 3.
        /// Unmatched text with a sheet value of 12 keeps showing "12 pages" and stores 12.
        /// Unmatched text with a sheet value of 9 or less falls back to the last stored count, or
        /// to 0 (Automatic) when nothing has been stored.
        /// </summary>
        private void UpdatePrintWHSetting(object sender, bool isSpreadFocus = true)
        {
            IPageSetup pageSetup = ((Worksheet)Spread.Workbook.ActiveSheet).PageSetup;
            bool fitToPages;
            if (sender == cmbWidth)
            {
                int intWidth = GetPrintSizeIndex(cmbWidth, cmbWidth.Text);
                if (intWidth == -1 && pageSetup.FitToPagesWide > FIT_TO_PAGES_MAX)
                {
                    cmbWidth.Text = pageSetup.FitToPagesWide.ToString() + " " + ResourceHelper.GetString("Ribbon_PageLayout_ScaletoFit_pages", false);
                    _printWOld = pageSetup.FitToPagesWide;
                }
                else
                {
                    cmbWidth.SelectedIndex = _printWOld = intWidth == -1 ? (_printWOld == -1 ? 0 : _printWOld) : intWidth;
                    cmbWidth.Text = cmbWidth.Text;
                }
                pageSetup.FitToPagesWide = _printWOld;
                // While fit-to-pages is still off, the other dimension is also reset, to -4105,
                // before FitToPages is switched on further down. The height branch below mirrors
                // this for width.
                if (!pageSetup.FitToPages)
                {
                    pageSetup.FitToPagesTall = -4105;
                }
                mainWindow.IsDirtied = true;
            }
            else
            {
                int intHeight = GetPrintSizeIndex(cmbHeight, cmbHeight.Text);
                if (intHeight == -1 && pageSetup.FitToPagesTall > FIT_TO_PAGES_MAX)
                {
                    cmbHeight.Text = pageSetup.FitToPagesTall.ToString() + " " + ResourceHelper.GetString("Ribbon_PageLayout_ScaletoFit_pages", false);
                    _printHOld = pageSetup.FitToPagesTall;
                }
                else
                {
                    cmbHeight.SelectedIndex = _printHOld = intHeight == -1 ? (_printHOld == -1 ? 0 : _printHOld) : intHeight;
                    cmbHeight.Text = cmbHeight.Text;
                }
                pageSetup.FitToPagesTall = _printHOld;

                if (!pageSetup.FitToPages)
                {
                    pageSetup.FitToPagesWide = -4105;
                }
                mainWindow.IsDirtied = true;
            }

            // Fit-to-pages stays off only when both dimensions are Automatic. A combo counts as
            // Automatic when it selects index 0, or when it selects nothing and its stored count
            // is 0.
            if ((cmbWidth.SelectedIndex == 0 || (cmbWidth.SelectedIndex == -1 && _printWOld == 0)) && (cmbHeight.SelectedIndex == 0 || (cmbHeight.SelectedIndex == -1 && _printHOld == 0)))
            {
                scaleImage.IsEnabled = true;
                scaleTextBlock.IsEnabled = true;
                scaleNumber.IsEnabled = true;
                fitToPages = false;
            }
            else
            {
                scaleImage.IsEnabled = false;
                scaleTextBlock.IsEnabled = false;
                // When fit-to-pages turns on, the scale box is reset to 100 and disabled. If that
                // changes the value, scaleNumber_ValueChanged fires and sends SetPrintScale(100).
                scaleNumber.Value = 100;
                scaleNumber.IsEnabled = false;
                fitToPages = true;
            }
            pageSetup.FitToPages = fitToPages;

            if (!isSpreadFocus)
                return;

            // Clearing focus first makes the combo lose focus before the sheet takes it.
            Keyboard.ClearFocus();
            Keyboard.Focus(Spread);
        }

        /// <summary>
        /// Last valid scale committed on focus loss; it stays -1 until the first commit.
        /// </summary>
        double _printScaleOld = -1;
        /// <summary>
        /// An in-range value is committed as an int. A null or out-of-range value reverts to the
        /// last committed scale, or to 10 when there is none. For example, 500 after an earlier 90
        /// goes back to 90. Null falls into the revert branch because lifted comparisons with null
        /// are false.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private void scaleNumber_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (scaleNumber.Value >= 10 && scaleNumber.Value <= 400)
            {
                _printScaleOld = scaleNumber.Value.Value;
                DesignerCommands.SetPrintScale.Execute((int)_printScaleOld, sender as IInputElement);
            }
            else
            {
                scaleNumber.Value = _printScaleOld == -1 ? 10 : _printScaleOld;
            }
        }

        /// <summary>
        /// Hides the "pressedBorder" template part on every generated container of each gallery. A
        /// gallery's flag is set only once a border has been found, so a gallery whose containers
        /// were not ready is tried again on the next Loaded.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            if (!marginPressedNoChange)
            {
                for (int i = 0; i < this.marginsGallery.Items.Count; i++)
                {
                    if (this.marginsGallery.ItemContainerGenerator.ContainerFromIndex(i) is GalleryItem marginItem)
                    {
                        Border marginBorder = marginItem.Template.FindName("pressedBorder", marginItem) as Border;
                        if (marginBorder != null)
                        {
                            marginBorder.Opacity = 0.0;
                            marginPressedNoChange = true;
                        }
                    }
                }
            }
            if (!orientationPressedNoChange)
            {
                for (int j = 0; j < this.orientationGallery.Items.Count; j++)
                {
                    if (this.orientationGallery.ItemContainerGenerator.ContainerFromIndex(j) is GalleryItem orientationItem)
                    {
                        Border orientationBorder = orientationItem.Template.FindName("pressedBorder", orientationItem) as Border;
                        if (orientationBorder != null)
                        {
                            orientationBorder.Opacity = 0.0;
                            orientationPressedNoChange = true;
                        }
                    }
                }
            }
            if (!sizePressedNoChange)
            {
                for (int k = 0; k < this.sizeGallery.Items.Count; k++)
                {
                    GalleryItem sizeItem = this.sizeGallery.ItemContainerGenerator.ContainerFromIndex(k) as GalleryItem;
                    if (sizeItem != null)
                    {
                        Border sizeBorder = sizeItem.Template.FindName("pressedBorder", sizeItem) as Border;
                        if (sizeBorder != null)
                        {
                            sizeBorder.Opacity = 0.0;
                            sizePressedNoChange = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keyboard handling inside the margins drop-down. Enter runs the selected item's command
        /// when it can execute and then returns focus to the sheet; otherwise Enter is left
        /// unhandled. Up and Down move the selection within bounds and are always marked handled,
        /// so the default focus navigation does not also run.
        /// </summary>
        private void btnMargin_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case System.Windows.Input.Key.Enter:
                    PrintMarginsCombBoxItem printMarginsCombBoxItem = (this.marginsGallery.SelectedItem as PrintMarginsCombBoxItem);
                    if (printMarginsCombBoxItem != null && printMarginsCombBoxItem.Command != null && printMarginsCombBoxItem.Command.CanExecute(printMarginsCombBoxItem.CommandParameter))
                    {
                        printMarginsCombBoxItem.Command.Execute(printMarginsCombBoxItem.CommandParameter);
                        e.Handled = true;
                        MainWindow mainWindow = Window.GetWindow(sender as DependencyObject) as MainWindow;
                        if (mainWindow != null)
                        {
                            mainWindow.MainSpread.Focus();
                        }
                    }
                    break;

                case System.Windows.Input.Key.Up:
                    if (this.marginsGallery.SelectedIndex > 0)
                    {
                        Selector selector = this.marginsGallery;
                        int selectedIndex = selector.SelectedIndex;
                        selector.SelectedIndex = selectedIndex - 1;
                    }
                    e.Handled = true;
                    break;

                default:
                    if (e.Key == System.Windows.Input.Key.Down)
                    {
                        if (this.marginsGallery.SelectedIndex < this.marginsGallery.Items.Count - 1)
                        {
                            Selector selector2 = this.marginsGallery;
                            int selectedIndex = selector2.SelectedIndex;
                            selector2.SelectedIndex = selectedIndex + 1;
                        }
                        e.Handled = true;
                        break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Works the same way as btnMargin_PreviewKeyDown, for the orientation gallery and its
        /// items.
        /// </summary>
        private void btnOrientation_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case System.Windows.Input.Key.Enter:
                    PrintOrientationCombBoxItem printOrientationCombBoxItem = (this.orientationGallery.SelectedItem as PrintOrientationCombBoxItem);
                    if (printOrientationCombBoxItem != null && printOrientationCombBoxItem.Command != null && printOrientationCombBoxItem.Command.CanExecute(printOrientationCombBoxItem.CommandParameter))
                    {
                        printOrientationCombBoxItem.Command.Execute(printOrientationCombBoxItem.CommandParameter);
                        e.Handled = true;
                        MainWindow mainWindow = Window.GetWindow(sender as DependencyObject) as MainWindow;
                        if (mainWindow != null)
                        {
                            mainWindow.MainSpread.Focus();
                        }
                    }
                    break;

                case System.Windows.Input.Key.Up:
                    if (this.orientationGallery.SelectedIndex > 0)
                    {
                        Selector selector = this.orientationGallery;
                        int selectedIndex = selector.SelectedIndex;
                        selector.SelectedIndex = selectedIndex - 1;
                    }
                    e.Handled = true;
                    break;

                default:
                    if (e.Key == System.Windows.Input.Key.Down)
                    {
                        if (this.orientationGallery.SelectedIndex < this.orientationGallery.Items.Count - 1)
                        {
                            Selector selector2 = this.orientationGallery;
                            int selectedIndex = selector2.SelectedIndex;
                            selector2.SelectedIndex = selectedIndex + 1;
                        }
                        e.Handled = true;
                        break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Works the same way as btnMargin_PreviewKeyDown, for the paper-size gallery and its
        /// items.
        /// </summary>
        private void btnPageSize_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case System.Windows.Input.Key.Enter:
                    PaperSizeCombBoxItem paperSizeCombBoxItem = (this.sizeGallery.SelectedItem as PaperSizeCombBoxItem);
                    if (paperSizeCombBoxItem != null && paperSizeCombBoxItem.Command != null && paperSizeCombBoxItem.Command.CanExecute(paperSizeCombBoxItem.CommandParameter))
                    {
                        paperSizeCombBoxItem.Command.Execute(paperSizeCombBoxItem.CommandParameter);
                        e.Handled = true;
                        MainWindow mainWindow = Window.GetWindow(sender as DependencyObject) as MainWindow;
                        if (mainWindow != null)
                        {
                            mainWindow.MainSpread.Focus();
                        }
                    }
                    break;

                case System.Windows.Input.Key.Up:
                    if (this.sizeGallery.SelectedIndex > 0)
                    {
                        Selector selector = this.sizeGallery;
                        int selectedIndex = selector.SelectedIndex;
                        selector.SelectedIndex = selectedIndex - 1;
                    }
                    e.Handled = true;
                    break;

                default:
                    if (e.Key == System.Windows.Input.Key.Down)
                    {
                        if (this.sizeGallery.SelectedIndex < this.sizeGallery.Items.Count - 1)
                        {
                            Selector selector2 = this.sizeGallery;
                            int selectedIndex = selector2.SelectedIndex;
                            selector2.SelectedIndex = selectedIndex + 1;
                        }
                        e.Handled = true;
                        break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Shows the menu item's "border" template part while it has focus, as a keyboard focus
        /// cue; menuItem_LostFocus hides it again.
        /// </summary>
        private void menuItem_GotFocus(object sender, RoutedEventArgs e)
        {
            Fluent.MenuItem menuItem = sender as Fluent.MenuItem;
            if (menuItem != null && menuItem.Template != null)
            {
                Border border = menuItem.Template.FindName("border", sender as FrameworkElement) as Border;
                if (border != null)
                {
                    border.Opacity = 1.0;
                }
            }
        }

        private void menuItem_LostFocus(object sender, RoutedEventArgs e)
        {
            Fluent.MenuItem menuItem = sender as Fluent.MenuItem;
            if (menuItem != null && menuItem.Template != null)
            {
                Border border = menuItem.Template.FindName("border", sender as FrameworkElement) as Border;
                if (border != null)
                {
                    border.Opacity = 0.0;
                }
            }
        }

        /// <summary>
        /// Enter in a text box hands focus back to the sheet; every other key is ignored.
        /// </summary>
        private void textBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key != System.Windows.Input.Key.Enter)
            {
                return;
            }
            this.Spread.Focus();
        }

        /// <summary>
        /// The gallery is taken as the drop-down's first item. When a key-up comes from a menu
        /// item, which sits outside the gallery, the "selectedBorder" of the gallery's last item is
        /// hidden so that two entries do not look selected. The next key-up from elsewhere shows it
        /// again. Only the margin and size buttons keep this state; any other button starts from
        /// false and stores nothing.
        /// </summary>
        private void sizeMarginButton_KeyUp(object sender, KeyEventArgs e)
        {
            DropDownButton item = sender as DropDownButton;
            Gallery gallery = item.Items[0] as Gallery;
            bool lastItemNotHightLight = false;
            if (item == this.btnMargin)
            {
                lastItemNotHightLight = this.marginGalleryLastItemNotHightLight;
            }
            else if (item == this.btnPageSize)
            {
                lastItemNotHightLight = this.sizeGalleryLastItemNotHightLight;
            }
            int index = gallery.Items.Count - 1;
            if (e.OriginalSource is Fluent.MenuItem)
            {
                GalleryItem galleryItem;
                if ((galleryItem = (gallery.ItemContainerGenerator.ContainerFromIndex(index) as GalleryItem)) != null)
                {
                    Border border = galleryItem.Template.FindName("selectedBorder", galleryItem) as Border;
                    if (border != null)
                    {
                        border.Opacity = 0.0;
                        lastItemNotHightLight = true;
                    }
                }
            }
            else if (lastItemNotHightLight)
            {
                GalleryItem galleryItem;
                if ((galleryItem = (gallery.ItemContainerGenerator.ContainerFromIndex(index) as GalleryItem)) != null)
                {
                    Border border2 = galleryItem.Template.FindName("selectedBorder", galleryItem) as Border;
                    if (border2 != null)
                    {
                        border2.Opacity = 1.0;
                        lastItemNotHightLight = false;
                    }
                }
            }
            if (item == this.btnMargin)
            {
                this.marginGalleryLastItemNotHightLight = lastItemNotHightLight;
                return;
            }
            if (item != this.btnPageSize)
            {
                return;
            }
            this.sizeGalleryLastItemNotHightLight = lastItemNotHightLight;
        }

        /// <summary>
        /// Marking right-button presses handled stops the routed event from reaching the panel's
        /// ancestors.
        /// </summary>
        private void Panel_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Moves focus to the sheet only when the click source belongs to a RepeatButton, such as
        /// the spinner arrows, and a sheet is present. Clicks in the text part leave focus in the
        /// box.
        /// </summary>
        private void scaleNumber_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (TreeHelper.FindVisualParrent<RepeatButton>(e.OriginalSource as FrameworkElement) == null || this.Spread == null)
            {
                return;
            }
            this.Spread.Focus();
        }
        #endregion
    }
}
