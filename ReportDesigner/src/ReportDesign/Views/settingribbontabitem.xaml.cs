/*
 * Localizes the captions and screen tips of a settings ribbon tab from string resources, and
 * supplies WPF command bindings that open spreadsheet dialogs against the main spread control.
 * SpreadCommandBinding is the shared base: it routes CanExecute and Executed to virtual methods,
 * swallows any exception thrown from OnExecuted, and by default enables a command only when the
 * selection count is positive. The dialog bindings subscribe to the dialog's Closed event before
 * showing it; on close the handler unsubscribes itself and reactivates the hosting window.
 * SplitButtonCommandHelper is an attached property that connects a command to a Fluent SplitButton
 * through a connector kept in the button's Tag, which runs the command on click and folds bursts
 * of CanExecuteChanged into one idle-time refresh of IsEnabled and IsChecked.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using CommandBinding = System.Windows.Input.CommandBinding;

namespace ReportDesign.Views
{
    [DesignTimeVisible(false)]
    internal partial class SettingsRibbonTabItem : Fluent.RibbonTabItem
    {
        public SettingsRibbonTabItem()
        {
            // InitializeComponent creates the named XAML elements (grpSpread, btnEdit and the
            // rest), so it has to run before InitializeResource, which dereferences those fields.
            this.InitializeComponent();
            this.InitializeResource();
        }

        /// <summary>
        /// Sets each group's Header and each button's Header from resource keys. A button's
        /// ScreenTip title and text are set only when its XAML ToolTip is a Fluent.ScreenTip, so a
        /// button whose tooltip is missing or of another type keeps only its header.
        /// </summary>
        void InitializeResource()
        {
            // Keys are looked up by exact name, so renaming a key here needs the same change in
            // the resource strings.
            this.grpSpread.Header = Common.ResourceHelper.GetString("Ribbon_Settings_SpreadSettings");
            this.btnSpreadGeneral.Header = Common.ResourceHelper.GetString("Ribbon_Settings_General");
            if (this.btnSpreadGeneral.ToolTip is Fluent.ScreenTip spreadGeneralST)
            {
                spreadGeneralST.Title = Common.ResourceHelper.GetString("Ribbon_Settings_General");
                spreadGeneralST.Text = Common.ResourceHelper.GetString("Ribbon_Settings_SpreadGeneralTooltip");
            }
            this.btnEdit.Header = Common.ResourceHelper.GetString("Ribbon_Settings_Edit");
            if (this.btnEdit.ToolTip is Fluent.ScreenTip editST)
            {
                editST.Title = Common.ResourceHelper.GetString("Ribbon_Settings_Edit");
                editST.Text = Common.ResourceHelper.GetString("Ribbon_Settings_EditTooltip");
            }
            this.btnScrollBars.Header = Common.ResourceHelper.GetString("Ribbon_Settings_ScrollBars");
            if (this.btnScrollBars.ToolTip is Fluent.ScreenTip scrollST)
            {
                scrollST.Title = Common.ResourceHelper.GetString("Ribbon_Settings_ScrollBars");
                scrollST.Text = Common.ResourceHelper.GetString("Ribbon_Settings_ScrollBarsTooltip");
            }
            // Unlike most buttons, the split box, skin, focus indicator and tab strip tips take
            // their titles from separate TooltipTitle keys rather than reusing the header key.
            this.btnSplitBox.Header = Common.ResourceHelper.GetString("Ribbon_Settings_SplitBox");
            if (this.btnSplitBox.ToolTip is Fluent.ScreenTip splitBoxST)
            {
                splitBoxST.Title = Common.ResourceHelper.GetString("Ribbon_Settings_SplitBoxTooltipTitle");
                splitBoxST.Text = Common.ResourceHelper.GetString("Ribbon_Settings_SplitBoxTooltip");
            }
            this.btnView.Header = Common.ResourceHelper.GetString("Ribbon_Settings_View");
            if (this.btnView.ToolTip is Fluent.ScreenTip viewST)
            {
                viewST.Title = Common.ResourceHelper.GetString("Ribbon_Settings_View");
                viewST.Text = Common.ResourceHelper.GetString("Ribbon_Settings_ViewTooltip");
            }
            this.btnTitles.Header = Common.ResourceHelper.GetString("Ribbon_Settings_Title");
            if (this.btnTitles.ToolTip is Fluent.ScreenTip titleST)
            {
                titleST.Title = Common.ResourceHelper.GetString("Ribbon_Settings_Title");
                titleST.Text = Common.ResourceHelper.GetString("Ribbon_Settings_TitleTooltip");
            }
            this.grpSheet.Header = Common.ResourceHelper.GetString("Ribbon_Settings_SheetSettings");
            this.btnSheetGeneral.Header = Common.ResourceHelper.GetString("Ribbon_Settings_General");
            if (this.btnSheetGeneral.ToolTip is Fluent.ScreenTip sheetGeneralST)
            {
                sheetGeneralST.Title = Common.ResourceHelper.GetString("Ribbon_Settings_General");
                sheetGeneralST.Text = Common.ResourceHelper.GetString("Ribbon_Settings_SheetGeneralTooltip");
            }
            this.btnColors.Header = Common.ResourceHelper.GetString("Ribbon_Settings_Colors");
            if (this.btnColors.ToolTip is Fluent.ScreenTip colorsST)
            {
                colorsST.Title = Common.ResourceHelper.GetString("Ribbon_Settings_Colors");
                colorsST.Text = Common.ResourceHelper.GetString("Ribbon_Settings_ColorsTooltip");
            }
            this.btnHeaders.Header = Common.ResourceHelper.GetString("Ribbon_Settings_Headers");
            if (this.btnHeaders.ToolTip is Fluent.ScreenTip headerST)
            {
                headerST.Title = Common.ResourceHelper.GetString("Ribbon_Settings_Headers");
                headerST.Text = Common.ResourceHelper.GetString("Ribbon_Settings_HeadersTooltip");
            }
            this.btnGridlines.Header = Common.ResourceHelper.GetString("Ribbon_Settings_GridLines");
            if (this.btnGridlines.ToolTip is Fluent.ScreenTip gridLinesST)
            {
                gridLinesST.Title = Common.ResourceHelper.GetString("Ribbon_Settings_GridLines");
                gridLinesST.Text = Common.ResourceHelper.GetString("Ribbon_Settings_GridLinesTooltip");
            }
            this.btnCalculation.Header = Common.ResourceHelper.GetString("Ribbon_Settings_Calculation");
            if (this.btnCalculation.ToolTip is Fluent.ScreenTip calculationST)
            {
                calculationST.Title = Common.ResourceHelper.GetString("Ribbon_Settings_Calculation");
                calculationST.Text = Common.ResourceHelper.GetString("Ribbon_Settings_CalculationTooltip");
            }
            this.btnFonts.Header = Common.ResourceHelper.GetString("Ribbon_Settings_Fonts");
            if (this.btnFonts.ToolTip is Fluent.ScreenTip fontST)
            {
                fontST.Title = Common.ResourceHelper.GetString("Ribbon_Settings_Fonts");
                fontST.Text = Common.ResourceHelper.GetString("Ribbon_Settings_FontsTooltip");
            }
            this.grpAppearance.Header = Common.ResourceHelper.GetString("Ribbon_Settings_AppearanceSettings");
            this.btnSpreadSkin.Header = Common.ResourceHelper.GetString("Ribbon_Settings_SpreadSkin");
            if (this.btnSpreadSkin.ToolTip is Fluent.ScreenTip spreadSkinST)
            {
                spreadSkinST.Title = Common.ResourceHelper.GetString("Ribbon_Settings_SpreadSkinTooltipTitle");
                spreadSkinST.Text = Common.ResourceHelper.GetString("Ribbon_Settings_SpreadSkinTooltip");
            }
            this.btnSheetSkin.Header = Common.ResourceHelper.GetString("Ribbon_Settings_ShhetSkin");
            if (this.btnSheetSkin.ToolTip is Fluent.ScreenTip sheetSkinST)
            {
                sheetSkinST.Title = Common.ResourceHelper.GetString("Ribbon_Settings_ShhetSkinTooltipTitle");
                sheetSkinST.Text = Common.ResourceHelper.GetString("Ribbon_Settings_ShhetSkinTooltip");
            }
            this.btnFocusIndicator.Header = Common.ResourceHelper.GetString("Ribbon_Settings_FocusIndicator");
            if (this.btnFocusIndicator.ToolTip is Fluent.ScreenTip focusIndicatorST)
            {
                focusIndicatorST.Title = Common.ResourceHelper.GetString("Ribbon_Settings_FocusIndicatorTooltipTitle");
                focusIndicatorST.Text = Common.ResourceHelper.GetString("Ribbon_Settings_FocusIndicatorTooltip");
            }
            this.btnStyle.Header = Common.ResourceHelper.GetString("Ribbon_Settings_Style");
            if (this.btnStyle.ToolTip is Fluent.ScreenTip styleST)
            {
                styleST.Title = Common.ResourceHelper.GetString("Ribbon_Settings_Style");
                styleST.Text = Common.ResourceHelper.GetString("Ribbon_Settings_StyleTooltip");
            }
            this.btnTabStrip.Header = Common.ResourceHelper.GetString("Ribbon_Settings_TabStrip");
            if (this.btnTabStrip.ToolTip is Fluent.ScreenTip tabstripST)
            {
                tabstripST.Title = Common.ResourceHelper.GetString("Ribbon_Settings_TabStripTooltipTitle");
                tabstripST.Text = Common.ResourceHelper.GetString("Ribbon_Settings_TabStripTooltip");
            }
            this.btnAlternatingRow.Header = Common.ResourceHelper.GetString("Ribbon_Settings_AlternatingRow");
            if (this.btnAlternatingRow.ToolTip is Fluent.ScreenTip alternatingRowST)
            {
                alternatingRowST.Title = Common.ResourceHelper.GetString("Ribbon_Settings_AlternatingRow");
                alternatingRowST.Text = Common.ResourceHelper.GetString("Ribbon_Settings_AlternatingRowTooltip");
            }
            this.grpOther.Header = Common.ResourceHelper.GetString("Ribbon_Settings_OtherSettings");
            this.btnGroupInfo.Header = Common.ResourceHelper.GetString("Ribbon_Settings_GroupInfo");
            if (this.btnGroupInfo.ToolTip is Fluent.ScreenTip groupInfoST)
            {
                groupInfoST.Title = Common.ResourceHelper.GetString("Ribbon_Settings_GroupInfo");
                groupInfoST.Text = Common.ResourceHelper.GetString("Ribbon_Settings_GroupInfoTooltip");
            }
            this.btnCellsColsRows.Header = Common.ResourceHelper.GetString("Ribbon_Settings_CellsColsRows");
            if (this.btnCellsColsRows.ToolTip is Fluent.ScreenTip cellsColsRowsST)
            {
                cellsColsRowsST.Title = Common.ResourceHelper.GetString("Ribbon_Settings_CellsColsRows");
                cellsColsRowsST.Text = Common.ResourceHelper.GetString("Ribbon_Settings_CellsColsRowsTooltip");
            }
            this.btnInputMap.Header = Common.ResourceHelper.GetString("Ribbon_Settings_InputMap");
            if (this.btnInputMap.ToolTip is Fluent.ScreenTip inputMapST)
            {
                inputMapST.Title = Common.ResourceHelper.GetString("Ribbon_Settings_InputMap");
                inputMapST.Text = Common.ResourceHelper.GetString("Ribbon_Settings_InputMapTooltip");
            }
            this.grpDesigner.Header = Common.ResourceHelper.GetString("Ribbon_Settings_DesignerSettings");
            this.btnPreferences.Header = Common.ResourceHelper.GetString("Ribbon_Settings_Preferences");
            if (this.btnPreferences.ToolTip is Fluent.ScreenTip preferencesST)
            {
                preferencesST.Title = Common.ResourceHelper.GetString("Ribbon_Settings_Preferences");
                preferencesST.Text = Common.ResourceHelper.GetString("Ribbon_Settings_PreferencesTooltip");
            }
            // The designer option buttons from here on get only a header; no screen tip text is
            // assigned to them.
            this.btnShowStartUpScreen.Header = Common.ResourceHelper.GetString("Ribbon_Settings_ShowStartup");
            this.btnAllowDesignerDragFill.Header = Common.ResourceHelper.GetString("Ribbon_Settings_AllowDesignerDragFill");
            this.btnAutoLaunch.Header = Common.ResourceHelper.GetString("Ribbon_Settings_AutoLanch");
            this.btnSaveSplitBar.Header = Common.ResourceHelper.GetString("Ribbon_Settings_SaveSplitBar");
            this.btnSelectMenuAuto.Header = Common.ResourceHelper.GetString("Ribbon_Settings_SelectContectMenu");
            this.btnShowAllTypeCF.Header = Common.ResourceHelper.GetString("Ribbon_Settings_ShowAllCF");
        }
    }

    /// <summary>
    /// Binds DesignerCommands.SetValidation so that it opens the spreadsheet's built-in data
    /// validation dialog for the main spread.
    /// </summary>
    internal class SetValidationCommandBinding : SpreadCommandBinding
    {
        public SetValidationCommandBinding()
        {
            this.Command = DesignerCommands.SetValidation;
        }

        /// <summary>
        /// Disables the command when there is no main spread or active sheet, when the sheet has
        /// zero rows or zero columns, or when the active cell belongs to a pivot table. Otherwise
        /// the base rule still applies, so at least one selection is also required.
        /// </summary>
        protected override void OnCanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            GrapeCity.Wpf.SpreadSheet.BelnoRex spreadsheet = SpreadUtility.GetMainSpread();
            GrapeCity.Spreadsheet.IWorksheet worksheet = spreadsheet?.Workbook.ActiveSheet;
            // If spreadsheet is null, the null-conditional access makes worksheet null and the
            // first test catches it. If ActiveCell is null, the pivot test evaluates to false and
            // does not block the command.
            if (worksheet == null || worksheet.RowCount == 0 || worksheet.ColumnCount == 0 || worksheet.ActiveCell?.PivotTable != null)
            {
                e.CanExecute = false;
                return;
            }
            base.OnCanExecute(sender, e);
        }

        /// <summary>
        /// Ends any in-progress cell editing on the active sheet before the dialog is created.
        /// </summary>
        protected override void OnExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            GrapeCity.Wpf.SpreadSheet.BelnoRex spreadsheet = SpreadUtility.GetMainSpread();
            if (spreadsheet != null)
            {
                if (spreadsheet.Workbook.ActiveSheet != null)
                {
                    GrapeCity.Wpf.SpreadSheet.BuiltInCommands.StopEditing.Execute(null, spreadsheet);
                }
            }

            // A null dialog leaves nothing to show, so the method returns without attaching the
            // Closed handler.
            GrapeCity.Wpf.SpreadSheet.Dialogs.IDialog dlg = GrapeCity.Wpf.SpreadSheet.Dialogs.BuiltInDialogs.DataValidation(spreadsheet, true);
            if (dlg == null)
            {
                return;
            }

            ((System.Windows.Window)dlg).Closed += SetValidationCommandBinding_Closed;

            // The Closed handler is attached before Show, so the window reactivation happens in
            // SetValidationCommandBinding_Closed rather than here.
            dlg.Show();
        }

        /// <summary>
        /// Removes itself from the dialog's Closed event, so the closed dialog no longer references
        /// this binding, and each new dialog gets its own subscription. It then activates the
        /// window that hosts the main spread, if one is found.
        /// </summary>
        private void SetValidationCommandBinding_Closed(object sender, EventArgs e)
        {
            System.Windows.Window window = System.Windows.Window.GetWindow(SpreadUtility.GetMainSpread());
            ((System.Windows.Window)sender).Closed -= SetValidationCommandBinding_Closed;
            if (window == null)
            {
                return;
            }
            window.Activate();

        }
    }

    /// <summary>
    /// Binds DesignerCommands.ShowPrintDialog so that it opens the page setup dialog on the tab
    /// named by the command parameter.
    /// </summary>
    internal class ShowPrintDialogCommandBinding : SpreadCommandBinding
    {
        public ShowPrintDialogCommandBinding() : base()
        {
            this.Command = DesignerCommands.ShowPrintDialog;
        }

        /// <summary>
        /// Replaces the base selection-count rule entirely: the command is available whenever a
        /// main spread exists.
        /// </summary>
        protected override void OnCanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            GrapeCity.Wpf.SpreadSheet.BelnoRex spreadsheet = SpreadUtility.GetMainSpread();
            e.CanExecute = (spreadsheet != null);
        }

        protected override void OnExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            base.OnExecuted(sender, e);
            // The parameter's text selects the tab. For example, "HeaderFooterTabItem" opens
            // HeaderFooterIndex, and an unrecognized tag keeps the PageIndex default. A null
            // parameter throws here, and the base Executed wrapper swallows the exception, so no
            // dialog appears.
            string tag = e.Parameter.ToString();
            GrapeCity.Wpf.SpreadSheet.BelnoRex spreadsheet = SpreadUtility.GetMainSpread();
            if (spreadsheet == null)
            {
                return;
            }
            GrapeCity.Wpf.SpreadSheet.Dialogs.PageSetupTab pageSetupTab = GrapeCity.Wpf.SpreadSheet.Dialogs.PageSetupTab.PageIndex;
            switch (tag)
            {
                case "PageTabItem":
                    pageSetupTab = GrapeCity.Wpf.SpreadSheet.Dialogs.PageSetupTab.PageIndex;
                    break;
                case "HeaderFooterTabItem":
                    pageSetupTab = GrapeCity.Wpf.SpreadSheet.Dialogs.PageSetupTab.HeaderFooterIndex;
                    break;
                case "SheetTabItem":
                    pageSetupTab = GrapeCity.Wpf.SpreadSheet.Dialogs.PageSetupTab.SheetIndex;
                    break;
            }
            // As with the validation dialog, a null result returns before any handler is attached.
            GrapeCity.Wpf.SpreadSheet.Dialogs.IDialog dlg = GrapeCity.Wpf.SpreadSheet.Dialogs.BuiltInDialogs.PageSetup(spreadsheet, pageSetupTab);
            if (dlg == null)
            {
                return;
            }

            ((System.Windows.Window)dlg).Closed += ShowPrintDialogCommandBinding_Closed;
            dlg.Show();
        }

        /// <summary>
        /// On close, the handler unsubscribes itself and resolves the owner window from
        /// SpreadWrapper, the property set on this binding, not from GetMainSpread. If the dialog
        /// was accepted, it marks the designer dirty and records the sheet's margins as the last
        /// custom margins. It always reactivates the owner window and refocuses the spread unless
        /// no window is found.
        /// </summary>
        private void ShowPrintDialogCommandBinding_Closed(object sender, EventArgs e)
        {
            System.Windows.Window ownerWindow = System.Windows.Window.GetWindow(this.SpreadWrapper);
            ((System.Windows.Window)sender).Closed -= ShowPrintDialogCommandBinding_Closed;
            if (ownerWindow == null)
            {
                return;
            }
            // Acceptance test: a bool Value is used as is; any other Value counts as accepted when
            // it is non-null. For example, false or null skip the update, while true or a non-null
            // object apply it.
            if (((GrapeCity.Wpf.SpreadSheet.Dialogs.IDialog)sender).Value is bool b ? b : ((GrapeCity.Wpf.SpreadSheet.Dialogs.IDialog)sender).Value != null)
            {
                SpreadUtility.SetDesignerDirty(this.SpreadWrapper);
                // Casts the active sheet to the concrete Worksheet type to read its PageSetup. The
                // margins there are in inches.
                GrapeCity.Spreadsheet.Printing.IPageSetup pageSetup = ((GrapeCity.Spreadsheet.Worksheet)this.SpreadWrapper.Workbook.ActiveSheet).PageSetup;
                // Converts each margin from inches to pixels. Left, top, right and bottom go into
                // one Thickness, and the header and footer margins are passed separately.
                PrintMarginsCombBoxItem.UpdateLastCustomMargins(new System.Windows.Thickness(GrapeCity.Spreadsheet.IO.OpenXml.UnitConverter.InchesToPixels(pageSetup.LeftMargin), GrapeCity.Spreadsheet.IO.OpenXml.UnitConverter.InchesToPixels(pageSetup.TopMargin), GrapeCity.Spreadsheet.IO.OpenXml.UnitConverter.InchesToPixels(pageSetup.RightMargin), GrapeCity.Spreadsheet.IO.OpenXml.UnitConverter.InchesToPixels(pageSetup.BottomMargin)), GrapeCity.Spreadsheet.IO.OpenXml.UnitConverter.InchesToPixels(pageSetup.HeaderMargin), GrapeCity.Spreadsheet.IO.OpenXml.UnitConverter.InchesToPixels(pageSetup.FooterMargin));
            }
            // Activates the owner window first, then gives keyboard focus to the spread inside it.
            ownerWindow.Activate();
            this.SpreadWrapper.Focus();
        }
    }

    /// <summary>
    /// Attached-property helper that lets XAML bind an ICommand to a Fluent SplitButton through
    /// SplitButtonCommandHelper.Command.
    /// </summary>
    internal class SplitButtonCommandHelper
    {
        /// <summary>
        /// Registered with CommandPropertyChanged as its change callback. Setting the property on
        /// an element that is not a SplitButton stores the value but wires nothing.
        /// </summary>
        public static readonly System.Windows.DependencyProperty CommandProperty = System.Windows.DependencyProperty.RegisterAttached(
            "Command", typeof(ICommand), typeof(SplitButtonCommandHelper), new System.Windows.PropertyMetadata(CommandPropertyChanged));

        public static ICommand GetCommand(System.Windows.DependencyObject obj)
        {
            return (ICommand)obj.GetValue(CommandProperty);
        }

        public static void SetCommand(System.Windows.DependencyObject d, ICommand value)
        {
            d.SetValue(CommandProperty, value);
        }

        /// <summary>
        /// Runs whenever the attached Command changes. A non-null command stores a new connector in
        /// the button's Tag. Null disposes the connector found in Tag, if there is one. A replaced
        /// command disposes the previous connector first.
        /// </summary>
        private static void CommandPropertyChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            Fluent.SplitButton button = d as Fluent.SplitButton;
            // Reads the new value back through GetCommand, so it matches e.NewValue at this point.
            ICommand command = GetCommand(d);

            // This check stops the wiring for elements that are not SplitButtons.
            if (button == null) return;

            if (command != null)
            {
                (button.Tag as SplitButtonCommandConnector)?.Dispose();
                // Any earlier connector is disposed first, so the button never runs two commands
                // on one click.
                button.Tag = new SplitButtonCommandConnector(button, command);
            }
            else
            {
                // When the command is cleared, the connector is disposed but stays in Tag until a
                // later non-null command replaces it.
                SplitButtonCommandConnector connector = button.Tag as SplitButtonCommandConnector;
                if (connector == null) return;
                connector.Dispose();
            }
        }

        /// <summary>
        /// Owns the two-way link between one button and one command: clicks run the command, and
        /// CanExecuteChanged schedules a state refresh. Dispose removes both subscriptions.
        /// </summary>
        internal class SplitButtonCommandConnector : IDisposable
        {
            private Fluent.SplitButton _button;
            private ICommand _command;
            /// <summary>
            /// Keeps the exact delegate that was subscribed so Dispose can remove it. If a command
            /// forwards this event to CommandManager.RequerySuggested, which holds handlers weakly,
            /// this field also keeps the handler alive.
            /// </summary>
            private EventHandler _eventHandler;
            /// <summary>
            /// The refresh queued but not yet run. Used to coalesce notifications and to cancel the
            /// refresh on Dispose.
            /// </summary>
            private System.Windows.Threading.DispatcherOperation _dispatcherOperation;

            public SplitButtonCommandConnector(Fluent.SplitButton button, ICommand command)
            {
                _button = button;
                _command = command;
                _button.Click += ButtonClick;
                _eventHandler = new EventHandler(CommandCanExecuteChanged);
                _command.CanExecuteChanged += _eventHandler;
            }

            /// <summary>
            /// Passes the button's current IsChecked to the command inside a
            /// ButtonCommandParameter.
            /// </summary>
            private void ButtonClick(object sender, System.Windows.RoutedEventArgs e)
            {
                CommandHelper.ExecuteCommand(_command, new ButtonCommandParameter()
                {
                    IsChecked = _button.IsChecked
                }, _button);
            }

            /// <summary>
            /// Queues at most one refresh at a time. For example, three CanExecuteChanged events
            /// raised before the dispatcher goes idle produce a single RefreshStatus call. Once
            /// that call has run, the next event queues a new one. The refresh runs at SystemIdle
            /// priority on the dispatcher of the thread that raised the event.
            /// </summary>
            private void CommandCanExecuteChanged(object sender, EventArgs e)
            {
                if (_dispatcherOperation != null && _dispatcherOperation.Status == System.Windows.Threading.DispatcherOperationStatus.Pending)
                    return;

                _dispatcherOperation = System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.SystemIdle, new Action(RefreshStatus));
            }

            /// <summary>
            /// Uses a fresh parameter for the query. IsEnabled follows CanExecuteCommand, and
            /// whatever IsChecked the parameter holds after the call is copied to the button.
            /// </summary>
            private void RefreshStatus()
            {
                ButtonCommandParameter parameter = new ButtonCommandParameter();
                _button.IsEnabled = CommandHelper.CanExecuteCommand(_command, parameter, _button);
                _button.IsChecked = parameter.IsChecked;
            }

            /// <summary>
            /// Aborts a pending refresh so that it cannot update the button after disposal, then
            /// unsubscribes from both the click and the command events.
            /// </summary>
            public void Dispose()
            {
                if (_dispatcherOperation != null)
                {
                    _dispatcherOperation.Abort();
                    _dispatcherOperation = null;
                }

                _button.Click -= ButtonClick;
                _command.CanExecuteChanged -= _eventHandler;
                _eventHandler = null;
            }
        }
    }

    /// <summary>
    /// Base for the designer's spread command bindings. Subclasses set Command in their
    /// constructors and override OnCanExecute and OnExecuted.
    /// </summary>
    internal class SpreadCommandBinding : CommandBinding
    {
        /// <summary>
        /// Backing field for SpreadWrapper. ShowPrintDialogCommandBinding reads it when a dialog
        /// closes, so it must be assigned from outside before then.
        /// </summary>
        private GrapeCity.Wpf.SpreadSheet.BelnoRex _SpreadsheetWrapper;
        public virtual GrapeCity.Wpf.SpreadSheet.BelnoRex SpreadWrapper
        {
            get { return _SpreadsheetWrapper; }
            set { this._SpreadsheetWrapper = value; }
        }

        public SpreadCommandBinding()
        {
            // CanExecute is routed straight to the virtual method. Executed goes through a wrapper
            // whose empty catch absorbs any exception from OnExecuted, so a failing command simply
            // does nothing.
            this.CanExecute += OnCanExecute;
            this.Executed += (o, args) =>
            {
                try
                {
                    this.OnExecuted(o, args);
                }
                catch
                {

                }
                return;
            };

        }

        /// <summary>
        /// Default availability rule: enabled only when the selection count is greater than zero,
        /// so zero or a negative count disables the command.
        /// </summary>
        protected virtual void OnCanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = SpreadUtility.GetSelectionCount() > 0 ? true : false;
        }

        /// <summary>
        /// Does nothing by default. Subclasses put the command's work here, and any exception they
        /// throw is absorbed by the constructor's Executed wrapper.
        /// </summary>
        protected virtual void OnExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {

        }
    }
}
