/*
 * Code-behind for the Home ribbon tab. It connects the clipboard, font, border, alignment,
 * number-format, cell-type, merge, named-style and sort/filter controls to commands that run
 * against the main window's spread. A typical handler reads the active sheet's selection through
 * Spread and builds either a spreadsheet-library command or a
 * DirectlyExecuteCommand/WrapperCommand aimed at the spread, then executes it; many handlers then
 * return keyboard focus to the spread. Commands are attached in three places: the constructor
 * binds routed commands, OnLoaded binds the font and number-format combos and the toggle clicks,
 * and OnApplyTemplate binds the clipboard, merge, cell-type and editing buttons before walking the
 * logical tree to report drop-down state to the main window. Some state is built lazily: the
 * colour-gallery flags, the named-style dirty flag and the cached font list. OnThemeChanged and
 * UpdateNamedStyles reset it, and it is consumed when galleries load or drop-downs open.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet;
using GrapeCity.Wpf.SpreadSheet.Controls;
using GrapeCity.Wpf.SpreadSheet.Dialogs;
using ReportDesign.Common;
using ReportDesign.Views;

namespace ReportDesign.Views
{
    [DesignTimeVisible(false)]
    internal partial class HomeRibbonTabItem : INotifyPropertyChanged
    {
        #region member data
        /// <summary>
        /// Sorted system font list built on first read of FontFamilies. A null or zero-length array
        /// causes a rebuild, so the sort runs at most once per non-empty result.
        /// </summary>
        private FontFamily[] _fontFamilies;
        /// <summary>
        /// Inclusive lower bound for a font size typed or picked in the ribbon. CheckValidateFont
        /// rejects anything below it and also places it in the localized error message.
        /// </summary>
        private const double FONT_SIZE_MIN = 1d;
        /// <summary>
        /// Inclusive upper bound checked by CheckValidateFont. A size of 409 is accepted and 409.5
        /// is rejected.
        /// </summary>
        private const double FONT_SIZE_MAX = 409d;
        /// <summary>
        /// Set once the fill-colour gallery has generated its swatches, so that later calls to
        /// ColorGallery_Loaded skip the regeneration. OnThemeChanged clears it so that the next
        /// load rebuilds the swatches.
        /// </summary>
        private bool attachFillColor = false;
        /// <summary>
        /// Same guard as attachFillColor, but for the font-colour gallery. It is also cleared by
        /// OnThemeChanged.
        /// </summary>
        private bool attachFontColor = false;
        /// <summary>
        /// Starts true so that the first opening of the named-style drop-down builds the style
        /// collection. UpdateNamedStyles sets it again, and btnNamedStyle_DropDownOpened passes it
        /// to GenerateCollection and then clears it.
        /// </summary>
        private bool isDirtyNamedStyle = true;
        /// <summary>
        /// Holds whichever workbook currentWorkbook first resolved from Spread. Once it is set, it
        /// is not refreshed if the spread later gets another workbook.
        /// </summary>
        private GrapeCity.Spreadsheet.IWorkbook _workbook = null; //for cache
        /// <summary>
        /// Static field, reassigned every time GetNamedStyleMenu builds a menu. It therefore refers
        /// to the Delete item of the most recently built menu, shared by all instances of the tab.
        /// </summary>
        private static System.Windows.Controls.MenuItem _deleteItem;
        /// <summary>
        /// Static field, assigned only when GetNamedStyleMenu builds a Table or PivotTable menu.
        /// After a Default menu is built, it still points at the item from the last maintain-style
        /// menu.
        /// </summary>
        private static System.Windows.Controls.MenuItem _setAsDefaultItem;
        #endregion

        #region Dirty
        /// <summary>
        /// set the tab is dirty or not
        /// </summary>
        /// <param name="dirtyFlag"></param>
        public void SetDirty(bool dirtyFlag)
        {
            // The flag is forwarded only when MainSpread is set. Spread itself dereferences the
            // hosting window cast to MainWindow, so this tab must already sit inside a MainWindow
            // when SetDirty is called.
            if (Spread != null)
            {
                MainWindow.IsDirtied = dirtyFlag;
            }
        }
        #endregion

        /// <summary>
        /// Only work that needs no hosting window is done here. Anything that touches Spread waits
        /// for Loaded or OnApplyTemplate, because Spread is resolved through Window.GetWindow.
        /// </summary>
        public HomeRibbonTabItem()
        {
            this.InitializeComponent();
            // The system message font's English family name is preferred for the initial font-box
            // text. If there is no en-US name, FontFamily.ToString supplies the family source
            // string instead.
            if (!SystemFonts.MessageFontFamily.FamilyNames.TryGetValue(XmlLanguage.GetLanguage("en-US"), out string fontName))
                fontName = SystemFonts.MessageFontFamily.ToString();
            cmbFontName.Text = fontName;
            // cmbFontName binds to this object, which exposes the sorted FontFamilies list.
            // NotifyChange refreshes that binding.
            cmbFontName.DataContext = this;
            // Must follow InitializeComponent, because it writes headers and tooltip text into the
            // named XAML controls.
            InitializeResource();
            // The conditional-formatting menu is left empty until its first opening, when the
            // handler fills it.
            buttonConditionalFormatting.DropDownOpened += buttonConditionalFormatting_DropDownOpened;
            this.Loaded += OnLoaded;
            // The cell-type buttons get DesignerCommands.SetCellType in OnApplyTemplate, and that
            // routed command is handled here by SetCellTypeHandler, with the button's
            // CommandParameter naming the type.
            CommandBindings.Add(new CommandBinding(DesignerCommands.SetCellType, SetCellTypeHandler));
            CommandBindings.Add(new CommandBinding(DesignerCommands.ClearCellType, ClearCellTypeHandler));
            // The merge buttons share TemplateEditCommands.Merge and distinguish themselves by a
            // string CommandParameter, which MergeHander switches on. The Unmerge button goes to
            // UnmergeHandler.
            CommandBindings.Add(new CommandBinding(TemplateEditCommands.Merge, MergeHander));
            CommandBindings.Add(new CommandBinding(TemplateEditCommands.Unmerge, UnmergeHandler));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with a null property name, which WPF data binding treats as a
        /// change to every property. Every binding on this object, such as FontFamilies, is
        /// re-read. The delegate is copied to a local first so that a handler removed in the
        /// meantime cannot cause a null invocation.
        /// </summary>
        public void NotifyChange()
        {
            var handle = PropertyChanged;
            if (handle != null)
            {
                handle(this, new PropertyChangedEventArgs(null));
            }
        }

        /// <summary>
        /// Runs once the tab is in the visual tree, so Window.GetWindow and therefore Spread can be
        /// resolved. The font and number-format combos get commands bound to that spread here.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            var parentWindow = Window.GetWindow(this);

            if (parentWindow != null)
            {
                // When the host window loses activation, WindowDeactivated closes the two colour
                // drop-downs.
                parentWindow.Deactivated += WindowDeactivated;
            }
            // Bold, italic and the six alignment buttons share one Click handler, which tells them
            // apart by Name.
            this.buttonBold.Click += FontStyle_Click;
            this.buttonItalic.Click += FontStyle_Click;
            this.buttonTop.Click += FontStyle_Click;
            this.buttonMiddle.Click += FontStyle_Click;
            this.buttonBottom.Click += FontStyle_Click;
            this.buttonLeft.Click += FontStyle_Click;
            this.buttonCenter.Click += FontStyle_Click;
            this.buttonRight.Click += FontStyle_Click;
            this.buttonWrapText.Click += ButtonWrapText_Click;
            // The font name and font size combos both drive BuiltInCommands.FontCommand. What gets
            // applied depends on the argument later passed to Execute: a family string or a
            // numeric size.
            cmbFontName.Command = new DirectlyExecuteCommand(BuiltInCommands.FontCommand, Spread);
            cmbFontSize.Command = new DirectlyExecuteCommand(BuiltInCommands.FontCommand, Spread);
            cmbNumberFormat.Command = new DirectlyExecuteCommand(BuiltInCommands.NumberFormat, Spread);
            cmbFontName.PreviewKeyDown += CmbFontName_PreviewKeyDown;
            cmbNumberFormat.PreviewKeyDown += CmbNumberFormat_PreviewKeyDown;
        }

        /// <summary>
        /// Escape in the number-format combo sends keyboard focus back to the spread. The key is
        /// marked handled so the combo does not process it as well.
        /// </summary>
        private void CmbNumberFormat_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Escape) return;
            Keyboard.Focus(Spread);
            e.Handled = true;
        }

        /// <summary>
        /// Typing M into the empty editable text of the number-format combo while its list is open
        /// opens the Format Cells dialog on its default NumberFormat tab, and the key press is
        /// swallowed. In any other state the key types normally.
        /// </summary>
        private void TextBox_NumberFormatPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (string.IsNullOrEmpty((sender as TextBox).Text) && e.Key == Key.M && cmbNumberFormat.IsDropDownOpen)
            {
                this.ProcessShowFormatCells();   //dialogue
                e.Handled = true;
            }
        }

        /// <summary>
        /// Commits a typed font name when the text box loses focus. If cmbFontName_DropDownClosed
        /// is already committing (IsChanging is true), the commit is skipped so the font command
        /// does not run twice. The false argument keeps the drop-down state untouched.
        /// </summary>
        private void TextBox_FontNameLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if(!this.cmbFontName.IsChanging)
            {
                ChangeByRibbonItemSetting(this.cmbFontName, false);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Same commit-on-lost-focus rule as the font name box, for the font size box. Sizes
        /// outside 1 to 409 show an error and revert the box, as done in ChangeByRibbonItemSetting.
        /// </summary>
        private void TextBox_FontSizeLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!this.cmbFontSize.IsChanging)
            {
                ChangeByRibbonItemSetting(this.cmbFontSize, false);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Lost-focus commit for the number-format combo, with the same IsChanging guard as the
        /// font boxes.
        /// </summary>
        private void TextBox_NumberFormatLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!this.cmbNumberFormat.IsChanging)
            {
                ChangeByRibbonItemSetting(this.cmbNumberFormat, false);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Escape in the font name combo returns focus to the spread instead of only closing or
        /// clearing the combo.
        /// </summary>
        private void CmbFontName_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Escape) { return; }
            Keyboard.Focus(Spread);
            e.Handled = true;
        }

        /// <summary>
        /// Returns the font name to show in the font box. The active cell's font is used first. If
        /// its size is not positive or its name is empty, the workbook's Normal style fills in. For
        /// example, an active cell with an empty font name returns the Normal style's font name.
        /// </summary>
        internal string GetDefaultFont(GrapeCity.Spreadsheet.IWorkbook workbook)
        {
            string fontName = null;
            double fontSize = 0d;
            GrapeCity.Spreadsheet.IWorksheet activeSheet = workbook.ActiveSheet;
            if (activeSheet != null)
            {
                GrapeCity.Spreadsheet.IRange activeCell = activeSheet.ActiveCell;
                if (activeCell != null)
                {
                    fontSize = activeCell.Font.Size;
                    fontName = activeCell.Font.Name;
                }
            }

            if (fontSize <= 0d || string.IsNullOrEmpty(fontName))
            {
                // Casts the interface to the concrete Workbook to reach Styles.NormalStyle. A
                // workbook of another implementation would throw InvalidCastException here.
                var defaultStlye = ((GrapeCity.Spreadsheet.Workbook)workbook).Styles.NormalStyle.Font;
                fontSize = fontSize <= 0d ? defaultStlye.Size : fontSize;
                fontName = string.IsNullOrEmpty(fontName) ? defaultStlye.Name : fontName;
            }

            return fontName;
        }

        /// <summary>
        /// The toggle has already flipped when Click fires, so its new IsChecked value is passed as
        /// the wrap state to apply to the active sheet's selection. Running the command through the
        /// workbook set's CommandManager keeps it with the sheet's other recorded commands.
        /// </summary>
        private void ButtonWrapText_Click(object sender, RoutedEventArgs e)
        {
            var worksheet = ((GrapeCity.Spreadsheet.Worksheet)this.Spread.Workbook.ActiveSheet);
            var command = new GrapeCity.Spreadsheet.Commands.StyleActionsCommand(this.buttonWrapText.IsChecked, worksheet, GrapeCity.Spreadsheet.Commands.FormatOption.WrapText);
            worksheet.WorkbookSet.CommandManager.Execute(command, worksheet.Workbook, true);
            Keyboard.Focus(this.Spread);
        }

        /// <summary>
        /// Matches the sender by Name against each known button. Bold and italic run the spread's
        /// font toggles directly. The alignment buttons go through GroupToggleButtonCommand with a
        /// tuple of spread, button, the alignment to set and a second alignment value. That second
        /// value is Bottom for all three vertical buttons and General for all three horizontal
        /// ones. A sender that is not a Fluent ToggleButton, or matches no name, does nothing.
        /// </summary>
        private void FontStyle_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Fluent.ToggleButton;
            if (button == null)
                return;
            ICommand command = null;
            object param = null;
            if (button.Name.Equals(buttonBold.Name) || button.Name.Equals(buttonItalic.Name))
                command = new DirectlyExecuteCommand(button.Name.Equals(buttonBold.Name) ? BuiltInCommands.FontBoldCommand : BuiltInCommands.FontItalicCommand, Spread);
            else if (button.Name.Equals(buttonTop.Name))
            {
                command = new GroupToggleButtonCommand(BuiltInCommands.AlignCells);
                param = new Tuple<UIElement, UIElement, object, object>(Spread, buttonTop, GrapeCity.Spreadsheet.VerticalAlignment.Top, GrapeCity.Spreadsheet.VerticalAlignment.Bottom);
            }
            else if (button.Name.Equals(buttonMiddle.Name))
            {
                command = new GroupToggleButtonCommand(BuiltInCommands.AlignCells);
                param = new Tuple<UIElement, UIElement, object, object>(Spread, buttonMiddle, GrapeCity.Spreadsheet.VerticalAlignment.Center, GrapeCity.Spreadsheet.VerticalAlignment.Bottom);
            }
            else if (button.Name.Equals(buttonBottom.Name))
            {
                command = new GroupToggleButtonCommand(BuiltInCommands.AlignCells);
                param = new Tuple<UIElement, UIElement, object, object>(Spread, buttonBottom, GrapeCity.Spreadsheet.VerticalAlignment.Bottom, GrapeCity.Spreadsheet.VerticalAlignment.Bottom);
            }
            else if (button.Name.Equals(buttonLeft.Name))
            {
                command = new GroupToggleButtonCommand(BuiltInCommands.AlignCells);
                param = new Tuple<UIElement, UIElement, object, object>(Spread, buttonLeft, GrapeCity.Spreadsheet.HorizontalAlignment.Left, GrapeCity.Spreadsheet.HorizontalAlignment.General);
            }
            else if (button.Name.Equals(buttonCenter.Name))
            {
                command = new GroupToggleButtonCommand(BuiltInCommands.AlignCells);
                param = new Tuple<UIElement, UIElement, object, object>(Spread, buttonCenter, GrapeCity.Spreadsheet.HorizontalAlignment.Center, GrapeCity.Spreadsheet.HorizontalAlignment.General);
            }
            else if (button.Name.Equals(buttonRight.Name))
            {
                command = new GroupToggleButtonCommand(BuiltInCommands.AlignCells);
                param = new Tuple<UIElement, UIElement, object, object>(Spread, buttonRight, GrapeCity.Spreadsheet.HorizontalAlignment.Right, GrapeCity.Spreadsheet.HorizontalAlignment.General);
            }
            // The command is null when no name matched, for example if another button were wired
            // to this handler, and then nothing runs.
            if (command != null)
                command.Execute(param);
            return;
        }

        /// <summary>
        /// Prepares the two colour split buttons when the font group loads. Each gallery generates
        /// its swatches at most once, and the font box shows the workbook's current font. Yellow
        /// fill and red font are set both on the galleries and on the split buttons, so clicking
        /// the main part of a button applies the same colour the gallery shows.
        /// </summary>
        private void grpFont_Loaded(object sender, RoutedEventArgs e)
        {
            GrapeCity.Spreadsheet.Color fillColor = GrapeCity.Spreadsheet.Color.FromArgb(System.Drawing.Color.Yellow.ToArgb());
            GrapeCity.Spreadsheet.Color fontColor = GrapeCity.Spreadsheet.Color.FromArgb(System.Drawing.Color.Red.ToArgb());
            ColorGallery_Loaded(btnFillColorGallery);
            ColorGallery_Loaded(btnFontColorGallery);
            // GetDefaultFont reads the active sheet's active cell, so this needs Spread to
            // resolve; by the time the group has loaded, the tab is inside its window.
            cmbFontName.Text = GetDefaultFont(Spread.Workbook);
            this.btnFillColorGallery.SelectedColor = fillColor;
            this.buttonFillColor.SelectedColor = fillColor;
            buttonFillColor.PreviewKeyDown += ButtonFillColor_PreviewKeyDown;
            buttonFontColor.PreviewKeyDown += ButtonFontColor_PreviewKeyDown;
            this.btnFontColorGallery.SelectedColor = fontColor;
            this.btnFontColorGallery.IsForeColor = true;
            this.buttonFontColor.SelectedColor = fontColor;
        }


        /// <summary>
        /// Keys pressed on the font-colour split button are handed to its gallery, so the keyboard
        /// acts on the swatch grid rather than only on the button.
        /// </summary>
        private void ButtonFontColor_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            btnFontColorGallery.ProcessKeyDown(sender, e);
        }

        /// <summary>
        /// Same forwarding for the fill-colour split button and its gallery.
        /// </summary>
        private void ButtonFillColor_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            btnFillColorGallery.ProcessKeyDown(sender, e);
        }

        /// <summary>
        /// Every editing, indent and number-style button gets a Tuple of the design spread and an
        /// argument, plus a wrapper command around a spreadsheet built-in command. The increase and
        /// decrease indent buttons share InsertIndent and differ only by true or false. The percent
        /// and comma buttons both run ApplyBuiltInCellStyle with their BuiltInStyle. It is called
        /// from OnApplyTemplate, so the design spread must be reachable from this element at that
        /// point.
        /// </summary>
        private void InitializeCommands()
        {
            var designSpread = SpreadUtility.GetDesignSpread(this);
            // Clear Contents reuses the Delete built-in with a null argument, acting on the design
            // spread's current selection.
            btnEditingClearContents.CommandParameter = new Tuple<UIElement, object>(designSpread, null);
            btnEditingClearContents.Command = new WrapperCommand(BuiltInCommands.Delete);
            // Ascending and descending sort share SortSelection and differ only in the SortOrder
            // argument. SingleSelectionCommand wraps them, as it does Apply Filter.
            btnEditingSortASC.CommandParameter = new Tuple<UIElement, object>(designSpread, GrapeCity.Spreadsheet.SortOrder.Ascending);
            btnEditingSortASC.Command = new SingleSelectionCommand(BuiltInCommands.SortSelection);
            btnEditingSortDES.CommandParameter = new Tuple<UIElement, object>(designSpread, GrapeCity.Spreadsheet.SortOrder.Descending);
            btnEditingSortDES.Command = new SingleSelectionCommand(BuiltInCommands.SortSelection);
            btnEditingSortCustom.CommandParameter = new Tuple<UIElement, object>(designSpread, null);
            // Custom sort wraps CheckCustomSortAvailability in CustomSortWrapperCommand, unlike
            // the other sort entries.
            btnEditingSortCustom.Command = new CustomSortWrapperCommand(BuiltInCommands.CheckCustomSortAvailability);
            btnEditingApplyFilter.CommandParameter = new Tuple<UIElement, object>(designSpread, null);
            btnEditingApplyFilter.Command = new SingleSelectionCommand(BuiltInCommands.ApplyFilterSelection);
            btnEditingReapplyFilter.CommandParameter = new Tuple<UIElement, object>(designSpread, null);
            btnEditingReapplyFilter.Command = new WrapperCommand(BuiltInCommands.ReApplySortFilterSelection);
            btnEditingClearFilter.CommandParameter = new Tuple<UIElement, object>(designSpread, null);
            btnEditingClearFilter.Command = new WrapperCommand(BuiltInCommands.ClearSortFilterSelection);
            this.buttonIncreaseIndent.CommandParameter = new Tuple<UIElement, object>(designSpread, true);
            this.buttonIncreaseIndent.Command = new WrapperCommand(BuiltInCommands.InsertIndent);
            this.buttonDecreaseIndent.CommandParameter = new Tuple<UIElement, object>(designSpread, false);
            this.buttonDecreaseIndent.Command = new WrapperCommand(BuiltInCommands.InsertIndent);
            this.percentNFButton.CommandParameter = new Tuple<UIElement, object>(designSpread, BuiltInStyle.Percent);
            this.percentNFButton.Command = new WrapperCommand(BuiltInCommands.ApplyBuiltInCellStyle);
            this.commaNFButton.CommandParameter = new Tuple<UIElement, object>(designSpread, BuiltInStyle.Comma);
            this.commaNFButton.Command = new WrapperCommand(BuiltInCommands.ApplyBuiltInCellStyle);
        }

        /// <summary>
        /// Fills the headers and tooltips from localized resources. A ScreenTip's title and text
        /// are written only when the XAML-declared ToolTip is a Fluent ScreenTip, so a control with
        /// any other kind of tooltip keeps it unchanged. Group boxes get a new EnhancedToolTip that
        /// replaces whatever they had.
        /// </summary>
        private void InitializeResource()
        {
            this.Clipboard.Header = ResourceHelper.GetString("Ribbon_Home_Clipboard");
            this.Clipboard.ToolTip = new GrapeCity.Wpf.SpreadSheet.EnhancedToolTip() { Content = ResourceHelper.GetString("Ribbon_Home_Clipboard") };
            this.pasteButton.Header = ResourceHelper.GetString("Ribbon_Home_Clipboard_Paste");
            // The pattern-matched variable is scoped to this if, so the ScreenTip is updated in
            // place and nothing is assigned when the tooltip is of another type.
            if (this.pasteButton.ToolTip is Fluent.ScreenTip screenTipPaste)
            {
                screenTipPaste.Title = ResourceHelper.GetString("Ribbon_Home_Clipboard_Paste_ToolTip_Title");
                screenTipPaste.Text = ResourceHelper.GetString("Ribbon_Home_Clipboard_Paste_ToolTip_Text");
            }

            // The five paste menu entries get headers only. Their commands and ManipulationOptions
            // arguments are attached in OnApplyTemplate.
            this.btnPasteAll.Header = ResourceHelper.GetString("Ribbon_Home_Paste_MenuItem_All");
            this.btnPasteValues.Header = ResourceHelper.GetString("Ribbon_Home_Paste_MenuItem_Values");
            this.btnPasteValuesAndNumberFormatting.Header = ResourceHelper.GetString("Ribbon_Home_Paste_MenuItem_Values_NumberFormatting");
            this.btnPasteFormating.Header = ResourceHelper.GetString("Ribbon_Home_Paste_MenuItem_Formatting");
            this.btnPasteFormulas.Header = ResourceHelper.GetString("Ribbon_Home_Paste_MenuItem_Formulas");

            this.cutButton.Header = ResourceHelper.GetString("Ribbon_Home_Clipboard_Cut");
            if (this.cutButton.ToolTip is Fluent.ScreenTip screenTipCut)
            {
                screenTipCut.Title = ResourceHelper.GetString("Ribbon_Home_Clipboard_Cut_ToolTip_Title");
                screenTipCut.Text = ResourceHelper.GetString("Ribbon_Home_Clipboard_Cut_ToolTip_Text");
            }

            this.copyButton.Header = ResourceHelper.GetString("Ribbon_Home_Clipboard_Copy");
            if (this.copyButton.ToolTip is Fluent.ScreenTip screenTipCopy)
            {
                screenTipCopy.Title = ResourceHelper.GetString("Ribbon_Home_Clipboard_Copy_ToolTip_Title");
                screenTipCopy.Text = ResourceHelper.GetString("Ribbon_Home_Clipboard_Copy_ToolTip_Text");
            }

            // Header and group tooltip share one resource key. The separate launcher ScreenTip
            // describes the Font dialog launcher handled by Font_LauncherClick.
            this.grpFont.Header = ResourceHelper.GetString("Ribbon_Home_Font");
            this.grpFont.ToolTip = new GrapeCity.Wpf.SpreadSheet.EnhancedToolTip() { Content = ResourceHelper.GetString("Ribbon_Home_Font") };
            if (this.grpFont.LauncherToolTip is Fluent.ScreenTip screenTipFontG)
            {
                screenTipFontG.Title = ResourceHelper.GetString("Ribbon_Home_Font_Launcher_Tooltip_Title");
                screenTipFontG.Text = ResourceHelper.GetString("Ribbon_Home_Font_Launcher_Tooltip_Text");
            }

            if (this.cmbFontName.ToolTip is Fluent.ScreenTip screenTipFontF)
            {
                screenTipFontF.Title = ResourceHelper.GetString("Ribbon_Home_Font_FontFace_Tooltip_Title");
                screenTipFontF.Text = ResourceHelper.GetString("Ribbon_Home_Font_FontFace_Tooltip_Text");
            }

            if (this.cmbFontSize.ToolTip is Fluent.ScreenTip screenTipFontS)
            {
                screenTipFontS.Title = ResourceHelper.GetString("Ribbon_Home_Font_FontSize_Tooltip_Title");
                screenTipFontS.Text = ResourceHelper.GetString("Ribbon_Home_Font_FontSize_Tooltip_Text");
            }

            if (this.buttonGrowFont.ToolTip is Fluent.ScreenTip screenTipIncF)
            {
                screenTipIncF.Title = ResourceHelper.GetString("Ribbon_Home_Font_IncreaseFontSize_Tooltip_Title");
                screenTipIncF.Text = ResourceHelper.GetString("Ribbon_Home_Font_IncreaseFontSize_Tooltip_Text");
            }

            if (this.buttonShrinkFont.ToolTip is Fluent.ScreenTip screenTipDecF)
            {
                screenTipDecF.Title = ResourceHelper.GetString("Ribbon_Home_Font_DecreaseFontSize_Tooltip_Title");
                screenTipDecF.Text = ResourceHelper.GetString("Ribbon_Home_Font_DecreaseFontSize_Tooltip_Text");
            }

            if (this.buttonBold.ToolTip is Fluent.ScreenTip screenTipBold)
            {
                screenTipBold.Title = ResourceHelper.GetString("Ribbon_Home_Font_Bold_Tooltip_Title");
                screenTipBold.Text = ResourceHelper.GetString("Ribbon_Home_Font_Bold_Tooltip_Text");
            }

            if (this.buttonItalic.ToolTip is Fluent.ScreenTip screenTipItalic)
            {
                screenTipItalic.Title = ResourceHelper.GetString("Ribbon_Home_Font_Italic_Tooltip_Title");
                screenTipItalic.Text = ResourceHelper.GetString("Ribbon_Home_Font_Italic_Tooltip_Text");
            }

            if (this.buttonUnderline.ToolTip is Fluent.ScreenTip screenTipUnderline)
            {
                screenTipUnderline.Title = ResourceHelper.GetString("Ribbon_Home_Font_Underline_Tooltip_Title");
                screenTipUnderline.Text = ResourceHelper.GetString("Ribbon_Home_Font_Underline_Tooltip_Text");
            }

            if (this.buttonBorder.ToolTip is Fluent.ScreenTip screenTipBorder)
            {
                screenTipBorder.Title = ResourceHelper.GetString("Ribbon_Home_Font_Border_Tooltip_Title");
                screenTipBorder.Text = ResourceHelper.GetString("Ribbon_Home_Font_Border_Tooltip_Text");
            }
            
            if (this.buttonFillColor.ToolTip is Fluent.ScreenTip screenTipFill)
            {
                screenTipFill.Title = ResourceHelper.GetString("Ribbon_Home_Font_FillColor_Tooltip_Title");
                screenTipFill.Text = ResourceHelper.GetString("Ribbon_Home_Font_FillColor_Tooltip_Text");
            }

            if (this.buttonFontColor.ToolTip is Fluent.ScreenTip screenTipFont)
            {
                screenTipFont.Title = ResourceHelper.GetString("Ribbon_Home_Font_FontColor_Tooltip_Title");
                screenTipFont.Text = ResourceHelper.GetString("Ribbon_Home_Font_FontColor_Tooltip_Text");
            }
            // Border menu headers only. The behaviour of each entry comes from its Tag string,
            // which BorderMenuItemClick and ChangeByRibbonItemSetting switch on.
            this.btnBorder_BottomBorder.Header = ResourceHelper.GetString("Ribbon_Home_Font_Border_BottomBorder");
            this.btnBorder_TopBorder.Header = ResourceHelper.GetString("Ribbon_Home_Font_Border_TopBorder");
            this.btnBorder_LeftBorder.Header = ResourceHelper.GetString("Ribbon_Home_Font_Border_LeftBorder");
            this.btnBorder_RightBorder.Header = ResourceHelper.GetString("Ribbon_Home_Font_Border_RightBorder");
            this.btnBorder_NoBorder.Header = ResourceHelper.GetString("Ribbon_Home_Font_Border_NoBorder");
            this.btnBorder_AllBorders.Header = ResourceHelper.GetString("Ribbon_Home_Font_Border_AllBorders");
            this.btnBorder_OutsideBorders.Header = ResourceHelper.GetString("Ribbon_Home_Font_Border_OutsideBorders");
            this.btnBorder_ThickBoxBorder.Header = ResourceHelper.GetString("Ribbon_Home_Font_Border_ThickBoxBorder");
            this.btnBorder_BottomDoubleBorder.Header = ResourceHelper.GetString("Ribbon_Home_Font_Border_BottomDoubleBorder");
            this.btnBorder_ThickBottomBorder.Header = ResourceHelper.GetString("Ribbon_Home_Font_Border_ThickBottomBorder");
            this.btnBorder_TopAndBottomBorder.Header = ResourceHelper.GetString("Ribbon_Home_Font_Border_TopAndBottomBorder");
            this.btnBorder_TopAndThickBottomBorder.Header = ResourceHelper.GetString("Ribbon_Home_Font_Border_TopAndThickBottomBorder");
            this.btnBorder_TTopAndDoubleBottomBorder.Header = ResourceHelper.GetString("Ribbon_Home_Font_Border_TopAndDoubleBottomBorder");
            this.btnBorder_MoreBorders.Header = ResourceHelper.GetString("Ribbon_Home_Font_Border_MoreBorders");

            // Alignment group text. The launcher opens the Alignment tab through
            // Align_LauncherClick.
            this.grpAlignment.Header = ResourceHelper.GetString("Ribbon_Home_Alignment");
            this.grpAlignment.ToolTip = new GrapeCity.Wpf.SpreadSheet.EnhancedToolTip() { Content = ResourceHelper.GetString("Ribbon_Home_Alignment") };
            if (this.grpAlignment.LauncherToolTip is Fluent.ScreenTip screenTipAlignG)
            {
                screenTipAlignG.Title = ResourceHelper.GetString("Ribbon_Home_Alignment_Launcher_Tooltip_Title");
                screenTipAlignG.Text = ResourceHelper.GetString("Ribbon_Home_Alignment_Launcher_Tooltip_Text");
            }

            if (this.buttonTop.ToolTip is Fluent.ScreenTip screenTipAlignSt)
            {
                screenTipAlignSt.Title = ResourceHelper.GetString("Ribbon_Home_Alignment_Top_Tooltip_Title");
                screenTipAlignSt.Text = ResourceHelper.GetString("Ribbon_Home_Alignment_Top_Tooltip_Text");
            }

            if (this.buttonMiddle.ToolTip is Fluent.ScreenTip screenTipAlignMi)
            {
                screenTipAlignMi.Title = ResourceHelper.GetString("Ribbon_Home_Alignment_Middle_Tooltip_Title");
                screenTipAlignMi.Text = ResourceHelper.GetString("Ribbon_Home_Alignment_Middle_Tooltip_Text");
            }

            if (this.buttonBottom.ToolTip is Fluent.ScreenTip screenTipAlignSb)
            {
                screenTipAlignSb.Title = ResourceHelper.GetString("Ribbon_Home_Alignment_Bottom_Tooltip_Title");
                screenTipAlignSb.Text = ResourceHelper.GetString("Ribbon_Home_Alignment_Bottom_Tooltip_Text");
            }

            if (this.buttonLeft.ToolTip is Fluent.ScreenTip screenTipAlignH)
            {
                screenTipAlignH.Title = ResourceHelper.GetString("Ribbon_Home_Alignment_Left_Tooltip_Title");
                screenTipAlignH.Text = ResourceHelper.GetString("Ribbon_Home_Alignment_Left_Tooltip_Text");
            }

            if (this.buttonCenter.ToolTip is Fluent.ScreenTip screenTipAlignM)
            {
                screenTipAlignM.Title = ResourceHelper.GetString("Ribbon_Home_Alignment_Center_Tooltip_Title");
                screenTipAlignM.Text = ResourceHelper.GetString("Ribbon_Home_Alignment_Center_Tooltip_Text");
            }

            if (this.buttonRight.ToolTip is Fluent.ScreenTip screenTipAlignSh)
            {
                screenTipAlignSh.Title = ResourceHelper.GetString("Ribbon_Home_Alignment_Right_Tooltip_Title");
                screenTipAlignSh.Text = ResourceHelper.GetString("Ribbon_Home_Alignment_Right_Tooltip_Text");
            }

            this.buttonWrapText.Header = ResourceHelper.GetString("Ribbon_Home_Alignment_WrapText");
            if (this.buttonWrapText.ToolTip is Fluent.ScreenTip screenTipWrap)
            {
                screenTipWrap.Title = ResourceHelper.GetString("Ribbon_Home_Alignment_WrapText_Tooltip_Title");
                screenTipWrap.Text = ResourceHelper.GetString("Ribbon_Home_Alignment_WrapText_Tooltip_Text");
            }

            this.buttonMergeCenter.Header = ResourceHelper.GetString("Ribbon_Home_Alignment_MergeAndCenter");
            if (this.buttonMergeCenter.ToolTip is Fluent.ScreenTip screenTipMerge)
            {
                screenTipMerge.Title = ResourceHelper.GetString("Ribbon_Home_Alignment_MergeAndCenter_Tooltip_Title");
                screenTipMerge.Text = ResourceHelper.GetString("Ribbon_Home_Alignment_MergeAndCenter_Tooltip_Text");
            }

            // Merge entries get Header and ScreenTip text here. Their commands and string
            // parameters for MergeHander are set in OnApplyTemplate.
            this.buttonMergeCenter_Child.Header = ResourceHelper.GetString("Ribbon_Home_Alignment_MergeAndCenter_Child_Header");
            
            if (this.buttonMergeCenter_Child.ToolTip is Fluent.ScreenTip screenTipMergeChild)
            {
                screenTipMergeChild.Title = ResourceHelper.GetString("Ribbon_Home_Alignment_MergeAndCenter_Tooltip_Text");
                screenTipMergeChild.Text = ResourceHelper.GetString("Ribbon_Home_Alignment_MergeAndCenter_Tooltip_Title");
            }

            this.buttonMergeAcross.Header = ResourceHelper.GetString("Ribbon_Home_Alignment_MergeAcross");
            if (this.buttonMergeAcross.ToolTip is Fluent.ScreenTip screenTipMergeAccross)
            {
                screenTipMergeAccross.Title = ResourceHelper.GetString("Ribbon_Home_Alignment_MergeAcross_Tooltip_Text");
                screenTipMergeAccross.Text = ResourceHelper.GetString("Ribbon_Home_Alignment_MergeAcross_Tooltip_Title");
            }

            this.buttonMergeCells.Header = ResourceHelper.GetString("Ribbon_Home_Alignment_MergeCells");
            if (this.buttonMergeCells.ToolTip is Fluent.ScreenTip screenTipMergeCells)
            {
                screenTipMergeCells.Title = ResourceHelper.GetString("Ribbon_Home_Alignment_MergeCells_Tooltip_Title");
                screenTipMergeCells.Text = ResourceHelper.GetString("Ribbon_Home_Alignment_MergeCells_Tooltip_Text");
            }

            this.buttonUnmergeCells.Header = ResourceHelper.GetString("Ribbon_Home_Alignment_UnmergeCells");
            if (this.buttonUnmergeCells.ToolTip is Fluent.ScreenTip screenTipUnmerge)
            {
                screenTipUnmerge.Title = ResourceHelper.GetString("Ribbon_Home_Alignment_UnmergeCells_Tooltip_Title");
                screenTipUnmerge.Text = ResourceHelper.GetString("Ribbon_Home_Alignment_UnmergeCells_Tooltip_Text");
            }

            if (this.buttonIncreaseIndent.ToolTip is Fluent.ScreenTip screenTipIncent)
            {
                screenTipIncent.Title = ResourceHelper.GetString("Ribbon_Home_IncreaseIndent_Tooltip_Title");
                screenTipIncent.Text = ResourceHelper.GetString("Ribbon_Home_IncreaseIndent_Tooltip_Text");
            }

            if (this.buttonDecreaseIndent.ToolTip is Fluent.ScreenTip screenTipDecent)
            {
                screenTipDecent.Title = ResourceHelper.GetString("Ribbon_Home_DecreaseIndent_Tooltip_Title");
                screenTipDecent.Text = ResourceHelper.GetString("Ribbon_Home_DecreaseIndent_Tooltip_Text");
            }

            if (this.cmbNumberFormat.ToolTip is Fluent.ScreenTip screenTipNfCmb)
            {
                screenTipNfCmb.Title = ResourceHelper.GetString("Ribbon_Home_NumberFormat_NumberFormatComboBox_Tooltip_Title");
                screenTipNfCmb.Text = ResourceHelper.GetString("Ribbon_Home_NumberFormat_NumberFormatComboBox_Tooltip_Text");
            }

            if (this.accountingNFSplitButton.ToolTip is Fluent.ScreenTip screenTipNfAccl)
            {
                screenTipNfAccl.Title = ResourceHelper.GetString("Ribbon_Home_NumberFormat_Accounting_Tooltip_Title");
                screenTipNfAccl.Text = ResourceHelper.GetString("Ribbon_Home_NumberFormat_Accounting_Tooltip_Text");
            }

            if (this.percentNFButton.ToolTip is Fluent.ScreenTip screenTipNfPer)
            {
                screenTipNfPer.Title = ResourceHelper.GetString("Ribbon_Home_NumberFormat_PercentStyle_Tooltip_Title");
                screenTipNfPer.Text = ResourceHelper.GetString("Ribbon_Home_NumberFormat_PercentStyle_Tooltip_Text");
            }

            if (this.commaNFButton.ToolTip is Fluent.ScreenTip screenTipNfComma)
            {
                screenTipNfComma.Title = ResourceHelper.GetString("Ribbon_Home_NumberFormat_CommaStyle_Tooltip_Title");
                screenTipNfComma.Text = ResourceHelper.GetString("Ribbon_Home_NumberFormat_CommaStyle_Tooltip_Text");
            }

            // The number group reads its header from a differently named resource key than the
            // other groups.
            this.grpNumber.Header = ResourceHelper.GetString("HomeRibbonNumberFormat.Category.Number");
            this.grpNumber.ToolTip = new GrapeCity.Wpf.SpreadSheet.EnhancedToolTip() { Content = ResourceHelper.GetString("HomeRibbonNumberFormat.Category.Number") };

            // Cell-type group text. Its launcher opens the cell-type dialog without a preselected
            // type through CellType_LauncherClick.
            this.grpCellType.Header = ResourceHelper.GetString("Ribbon_Home_CellType");
            this.grpCellType.ToolTip = new GrapeCity.Wpf.SpreadSheet.EnhancedToolTip() { Content = ResourceHelper.GetString("Ribbon_Home_CellType") };
            if (this.grpCellType.LauncherToolTip is Fluent.ScreenTip screenTipCellTypeG)
            {
                screenTipCellTypeG.Title = ResourceHelper.GetString("Ribbon_Home_CellType_Title");
                screenTipCellTypeG.Text = ResourceHelper.GetString("Ribbon_Home_CellType_Text");
            }

            if (this.CellType_General.ToolTip is Fluent.ScreenTip screenTipCellTypeGene)
            {
                screenTipCellTypeGene.Title = ResourceHelper.GetString("Ribbon_Home_CellType_General_ToolTip_Title");
                screenTipCellTypeGene.Text = ResourceHelper.GetString("Ribbon_Home_CellType_General_ToolTip_Text");
            }

            if (this.CellType_Button.ToolTip is Fluent.ScreenTip screenTipCellTypeButton)
            {
                screenTipCellTypeButton.Title = ResourceHelper.GetString("Ribbon_Home_CellType_Button_ToolTip_Title");
                screenTipCellTypeButton.Text = ResourceHelper.GetString("Ribbon_Home_CellType_Button_ToolTip_Text");
            }

            if (this.CellType_CheckBox.ToolTip is Fluent.ScreenTip screenTipCellTypeCheck)
            {
                screenTipCellTypeCheck.Title = ResourceHelper.GetString("Ribbon_Home_CellType_CheckBox_ToolTip_Title");
                screenTipCellTypeCheck.Text = ResourceHelper.GetString("Ribbon_Home_CellType_CheckBox_ToolTip_Text");
            }

            if (this.CellType_RadioGroup.ToolTip is Fluent.ScreenTip screenTipCellTypeRadio)
            {
                screenTipCellTypeRadio.Title = ResourceHelper.GetString("Ribbon_Home_CellType_Radio_ToolTip_Title");
                screenTipCellTypeRadio.Text = ResourceHelper.GetString("Ribbon_Home_CellType_Radio_ToolTip_Text");
            }

            if (this.CellType_Image.ToolTip is Fluent.ScreenTip screenTipCellTypeImage)
            {
                screenTipCellTypeImage.Title = ResourceHelper.GetString("Ribbon_Home_CellType_Image_ToolTip_Title");
                screenTipCellTypeImage.Text = ResourceHelper.GetString("Ribbon_Home_CellType_Image_ToolTip_Text");
            }

            if (this.CellType_TextBox.ToolTip is Fluent.ScreenTip screenTipCellTypeText)
            {
                screenTipCellTypeText.Title = ResourceHelper.GetString("Ribbon_Home_CellType_Text_ToolTip_Title");
                screenTipCellTypeText.Text = ResourceHelper.GetString("Ribbon_Home_CellType_Text_ToolTip_Text");
            }

            if (this.CellType_DateTime.ToolTip is Fluent.ScreenTip screenTipCellTypeDateTime)
            {
                screenTipCellTypeDateTime.Title = ResourceHelper.GetString("Ribbon_Home_CellType_DateTime_ToolTip_Title");
                screenTipCellTypeDateTime.Text = ResourceHelper.GetString("Ribbon_Home_CellType_DateTime_ToolTip_Text");
            }

            if (this.CellType_ComboBox.ToolTip is Fluent.ScreenTip screenTipCellTypeComboBox)
            {
                screenTipCellTypeComboBox.Title = ResourceHelper.GetString("Ribbon_Home_CellType_ComboBox_ToolTip_Title");
                screenTipCellTypeComboBox.Text = ResourceHelper.GetString("Ribbon_Home_CellType_ComboBox_ToolTip_Text");
            }
            if (this.CellType_Mask.ToolTip is Fluent.ScreenTip screenTipCellTypeMask)
            {
                screenTipCellTypeMask.Title = ResourceHelper.GetString("Ribbon_Home_CellType_Mask_ToolTip_Title");
                screenTipCellTypeMask.Text = ResourceHelper.GetString("Ribbon_Home_CellType_Mask_ToolTip_Text");
            }

            if (this.CellType_Number.ToolTip is Fluent.ScreenTip screenTipCellTypeNumber)
            {
                screenTipCellTypeNumber.Title = ResourceHelper.GetString("Ribbon_Home_CellType_Number_ToolTip_Title");
                screenTipCellTypeNumber.Text = ResourceHelper.GetString("Ribbon_Home_CellType_Number_ToolTip_Text");
            }

            this.ClearCellTypeButton.Header = ResourceHelper.GetString("Ribbon_Home_CellType_ClearCellType");
            if (this.ClearCellTypeButton.ToolTip is Fluent.ScreenTip screenTipClearCellType)
            {
                screenTipClearCellType.Title = ResourceHelper.GetString("Ribbon_Home_CellType_ClearCellType");
                screenTipClearCellType.Text = ResourceHelper.GetString("Ribbon_Home_CellType_ClearCellType_ToolTip_Text");
            }

            // Styles group text, covering the conditional-formatting menu and the named-style
            // drop-down.
            this.grpStyles.Header = ResourceHelper.GetString("Ribbon_Home_Styles");
            this.grpStyles.ToolTip = new GrapeCity.Wpf.SpreadSheet.EnhancedToolTip() { Content = ResourceHelper.GetString("Ribbon_Home_Styles") };
            this.buttonConditionalFormatting.Header = ResourceHelper.GetString("Ribbon_Home_Styles_ConditionalFormatting");
            if (this.buttonConditionalFormatting.ToolTip is Fluent.ScreenTip screenTipConForm)
            {
                screenTipConForm.Title = ResourceHelper.GetString("Ribbon_Home_Styles_ConditionalFormatting");
                screenTipConForm.Text = ResourceHelper.GetString("Ribbon_Home_Styles_ConditionalFormatting_Tooltip");
            }

            this.btnNamedStyle.Header = ResourceHelper.GetString("Ribbon_Home_Styles_NamedStyleInfo");
            if (this.btnNamedStyle.ToolTip is Fluent.ScreenTip screenTipStylInf)
            {
                screenTipStylInf.Title = ResourceHelper.GetString("Ribbon_Home_Styles_NamedStyleInfo");
                screenTipStylInf.Text = ResourceHelper.GetString("Ribbon_Home_Styles_NamedStyleInfo_ToolTip");
            }

            // Editing group text. The clear, sort and filter entries below get headers only,
            // because their commands come from InitializeCommands.
            this.tabEditing.Header = ResourceHelper.GetString("Ribbon_Home_Editing");
            this.tabEditing.ToolTip = new GrapeCity.Wpf.SpreadSheet.EnhancedToolTip() { Content = ResourceHelper.GetString("Ribbon_Home_Editing") };

            this.btnEditingClear.Header = ResourceHelper.GetString("Ribbon_Home_Editing_Clear");
            if (this.btnEditingClear.ToolTip is Fluent.ScreenTip screenTipEdit)
            {
                screenTipEdit.Title = ResourceHelper.GetString("Ribbon_Home_Editing_Clear");
                screenTipEdit.Text = ResourceHelper.GetString("Ribbon_Home_Editing_Clear_ToolTip");
            }

            this.btnEditingClearAll.Header = ResourceHelper.GetString("Ribbon_Home_Editing_Clear_All");
            this.btnEditingClearFormats.Header = ResourceHelper.GetString("Ribbon_Home_Editing_Clear_Formats");
            this.btnEditingClearContents.Header = ResourceHelper.GetString("Ribbon_Home_Editing_Clear_Contents");
            this.btnEditingSortFilter.Header = ResourceHelper.GetString("Ribbon_Home_Editing_SortAndFilter");
            if (this.btnEditingSortFilter.ToolTip is Fluent.ScreenTip screenTipEditStole)
            {
                screenTipEditStole.Title = ResourceHelper.GetString("Ribbon_Home_Editing_SortAndFilter");
                screenTipEditStole.Text = ResourceHelper.GetString("Ribbon_Home_Editing_SortAndFilter_ToolTip");
            }

            this.btnEditingSortASC.Header = ResourceHelper.GetString("Ribbon_Home_Editing_SortASC");
            this.btnEditingSortDES.Header = ResourceHelper.GetString("Ribbon_Home_Editing_SortDES");
            this.btnEditingSortCustom.Header = ResourceHelper.GetString("Ribbon_Home_Editing_SortCustom");
            this.btnEditingApplyFilter.Header = ResourceHelper.GetString("Ribbon_Home_Editing_ApplyFilter");
            this.btnEditingClearFilter.Header = ResourceHelper.GetString("Ribbon_Home_Editing_ClearFilter");
            this.btnEditingReapplyFilter.Header = ResourceHelper.GetString("Ribbon_Home_Editing_ReapplyFilter");

        }

        /// <summary>
        /// Opens Format Cells on its font tab for the current selection.
        /// </summary>
        private void Font_LauncherClick(object sender, RoutedEventArgs e)
        {
            this.ProcessShowFormatCells(FormatCellsTabs.CellFont);
        }

        /// <summary>
        /// Opens Format Cells on its alignment tab.
        /// </summary>
        private void Align_LauncherClick(object sender, RoutedEventArgs e)
        {
            this.ProcessShowFormatCells(FormatCellsTabs.Alignment);
        }

        /// <summary>
        /// Uses ProcessShowFormatCells's defaults, so the dialog opens on the NumberFormat tab with
        /// detail index 0.
        /// </summary>
        private void NumberFormat_LauncherClick(object sender, RoutedEventArgs e)
        {
            this.ProcessShowFormatCells();
        }

        /// <summary>
        /// Opens the cell-type dialog with isButton false and no preselected type.
        /// </summary>
        private void CellType_LauncherClick(object sender, RoutedEventArgs e)
        {
            this.ShowCellTypeDialog();
        }

        /// <summary>
        /// Wraps the main window in an ExecuteDirtyCommand and passes it, together with either the
        /// tab or a detail index, to the spread's FormatCells command. A nonzero detail index is
        /// sent instead of the tab only when the tab is NumberFormat. For example, (NumberFormat,
        /// 2) sends (dirty, 2), while (CellFont, 0) sends (dirty, CellFont). A detail index given
        /// with any other tab is ignored.
        /// </summary>
        private void ProcessShowFormatCells(FormatCellsTabs tab = FormatCellsTabs.NumberFormat, int activeDetailIndex = 0)
        {
            var dirtyCommand = new ExecuteDirtyCommand(MainWindow);
            if (activeDetailIndex != 0 && tab == FormatCellsTabs.NumberFormat)
            {
                BuiltInCommands.FormatCells.Execute(new Tuple<ICommand, object>(dirtyCommand, activeDetailIndex), Spread);
            }
            else
            {
                BuiltInCommands.FormatCells.Execute(new Tuple<ICommand, object>(dirtyCommand, tab), Spread);
            }
            Keyboard.Focus(Spread);
        }

        /// <summary>
        /// IsChanging is held true while the picked font is committed, so the lost-focus handler,
        /// which can fire as focus moves, does not apply the same font a second time. It is reset
        /// immediately afterwards.
        /// </summary>
        private void cmbFontName_DropDownClosed(object sender, EventArgs e)
        {
            this.cmbFontName.IsChanging = true;
            ChangeByRibbonItemSetting(sender as Control);
            this.cmbFontName.IsChanging = false;
        }

        /// <summary>
        /// Same guarded commit as the font name combo, for the font size list.
        /// </summary>
        private void cmbFontSize_DropDownClosed(object sender, EventArgs e)
        {
            this.cmbFontSize.IsChanging = true;
            ChangeByRibbonItemSetting(sender as Control);
            this.cmbFontSize.IsChanging = false;
        }

        /// <summary>
        /// Used by the grow and shrink buttons, which ChangeByRibbonItemSetting recognises by Name.
        /// Focus returns to the spread afterwards so typing continues in the grid.
        /// </summary>
        private void ChangeFont_Click(object sender, RoutedEventArgs e)
        {
            ChangeByRibbonItemSetting(sender as Control);
            Keyboard.Focus(Spread);
        }


        /// <summary>
        /// Nothing happens while a cell is being edited. The chosen item's icon and Tag are copied
        /// onto the main border button, so clicking that button later repeats this choice through
        /// ButtonBorderClick. The "moreborders" tag opens the Border tab of Format Cells, and any
        /// other non-null tag is applied through ChangeByRibbonItemSetting.
        /// </summary>
        private void BorderMenuItemClick(object sender, RoutedEventArgs e)
        {
            if (Spread.IsEditing)
            {
                return;
            }
            var item = sender as Fluent.MenuItem;
            if (item != null)
            {
                // Copied even when the item's Tag is null, in which case the main button gets the
                // icon but ButtonBorderClick then ignores clicks.
                this.buttonBorder.Icon = item.Icon;
                this.buttonBorder.Tag = item.Tag;

                if (item.Tag != null)
                {
                    if ((string)item.Tag == "moreborders")
                    {
                        var dirtyCommand = new ExecuteDirtyCommand(MainWindow);
                        BuiltInCommands.FormatCells.Execute(new Tuple<ICommand, object>(dirtyCommand, FormatCellsTabs.BorderTab), Spread);
                    }
                    else
                    {
                        ChangeByRibbonItemSetting(item);
                    }
                }
            }
            Keyboard.Focus(Spread);
        }

        /// <summary>
        /// The main border button only repeats the last menu choice. Until a menu item has given it
        /// a Tag, clicking it does nothing.
        /// </summary>
        private void ButtonBorderClick(object sender, RoutedEventArgs e)
        {
            if (this.buttonBorder.Tag == null) { return; }

            ChangeByRibbonItemSetting(this.buttonBorder);
            Keyboard.Focus(Spread);
        }

        /// <summary>
        /// Applies one ribbon control's value to the selection, chosen by the control's Name. It
        /// returns early when the active sheet is not a concrete Worksheet, when a cell is being
        /// edited, or when there is no selection. The font name, font size and grow/shrink branches
        /// each run the font command only when the value actually changes. The border section after
        /// them is a separate check that also runs for menu items whose parent is the border
        /// button.
        /// </summary>
        private void ChangeByRibbonItemSetting(Control control, bool closeDropdown = true, bool showErrorMsg = true)
        {
            var worksheet = this.Spread.Workbook.ActiveSheet as GrapeCity.Spreadsheet.Worksheet;
            if (worksheet == null) { return; }
            GrapeCity.Spreadsheet.IRange range = worksheet.Selection;
            if (Spread.IsEditing || range == null) { return; }
            if (control.Name == cmbFontName.Name)
            {
                // A command runs only when a FontFamily is selected and its Source differs from
                // the selection's font name. Typed text that matches no family leaves SelectedItem
                // null, and nothing is applied.
                var fontFamily = cmbFontName.SelectedItem as FontFamily;
                if (fontFamily != null && range.Font.Name != fontFamily.Source)
                {
                    // closeDropdown comes from the caller. The lost-focus handlers pass false, and
                    // the drop-down and click paths use the default of true.
                    IInvokableCommand command = new DirectlyExecuteCommand(BuiltInCommands.FontCommand, Spread, closeDropdown);
                    command.Execute(fontFamily.ToString());
                }
            }
            else if (control.Name == this.cmbFontSize.Name)
            {
                if (this.cmbFontSize.Text != null)
                {
                    // showErrorMsg defaults to true, so an out-of-range typed size, such as 0 or
                    // 500, shows the localized range message.
                    var fontSize = this.cmbFontSize.GetFontSize();
                    if (!CheckValidateFont(fontSize, showErrorMsg))
                    {
                        // The box is reset to the active cell's size, not to a value from the
                        // whole selection, and nothing is applied.
                        this.cmbFontSize.Text = worksheet.ActiveCell.Font.Size.ToString();
                        return;
                    }
                    if (range.Font.Size != fontSize)
                    {

                        IInvokableCommand command = new DirectlyExecuteCommand(BuiltInCommands.FontCommand, Spread, closeDropdown);
                        command.Execute(fontSize);
                    }
                }
            }
            else if (control.Name == this.buttonGrowFont.Name || control.Name == this.buttonShrinkFont.Name)
            {
                // The size is read before and after the combo steps itself up or down. The font
                // command runs only if the step changed the value, so a step that leaves the size
                // unchanged issues no command.
                var oldVal = this.cmbFontSize.GetFontSize();
                var isgrow = control.Name == this.buttonGrowFont.Name;
                this.cmbFontSize.ChangeFontSize(isgrow);
                var fontSize = this.cmbFontSize.GetFontSize();
                if (fontSize != oldVal)
                {
                    IInvokableCommand command = new DirectlyExecuteCommand(BuiltInCommands.FontCommand, Spread, closeDropdown);
                    command.Execute(fontSize);
                }
            }

            // Border menu items live under the border split button, so either the border button
            // itself or a control whose logical parent is that button reaches the border logic.
            var parent = control.Parent as Control;
            if (control.Name == this.buttonBorder.Name || (parent != null && parent.Name.Equals(this.buttonBorder.Name)))
            {
                var borderTagItem = control;

                // A control without a Tag carries no border choice and leaves the selection
                // untouched.
                if (borderTagItem.Tag == null)
                {
                    return;
                }
                var tag = (string)borderTagItem.Tag;
                // Ten line-style slots start as None, and each tag case below overwrites only the
                // slots it needs. For example, "top" leaves nine slots as None and sets t1 to
                // Thin.
                GrapeCity.Spreadsheet.BorderLineStyle l1 = GrapeCity.Spreadsheet.BorderLineStyle.None;
                GrapeCity.Spreadsheet.BorderLineStyle l7 = GrapeCity.Spreadsheet.BorderLineStyle.None;
                GrapeCity.Spreadsheet.BorderLineStyle t1 = GrapeCity.Spreadsheet.BorderLineStyle.None;
                GrapeCity.Spreadsheet.BorderLineStyle t7 = GrapeCity.Spreadsheet.BorderLineStyle.None;
                GrapeCity.Spreadsheet.BorderLineStyle r1 = GrapeCity.Spreadsheet.BorderLineStyle.None;
                GrapeCity.Spreadsheet.BorderLineStyle r7 = GrapeCity.Spreadsheet.BorderLineStyle.None;
                GrapeCity.Spreadsheet.BorderLineStyle b1 = GrapeCity.Spreadsheet.BorderLineStyle.None;
                GrapeCity.Spreadsheet.BorderLineStyle b7 = GrapeCity.Spreadsheet.BorderLineStyle.None;
                GrapeCity.Spreadsheet.BorderLineStyle h1 = GrapeCity.Spreadsheet.BorderLineStyle.None;
                GrapeCity.Spreadsheet.BorderLineStyle h7 = GrapeCity.Spreadsheet.BorderLineStyle.None;

                //if there is part of merged cells in selection, we should not apply bottom border style to those cells
                GrapeCity.Spreadsheet.Reference mergeRange = worksheet.LayoutManager.FindOverlapMergedCell(range.Row, range.Column, range.Row2, range.Column2);
                // True when the selection's bounds, from Row/Column to Row2/Column2, overlap at
                // least one merged area found by the layout manager.
                bool hasMergedCel = !mergeRange.IsEmpty();
                switch (tag)
                {
                    // Opens the Border tab of Format Cells and returns before the list command at
                    // the end of this block.
                    case "moreborders":
                        {
                            var command = new ExecuteDirtyCommand(MainWindow);
                            BuiltInCommands.FormatCells.Execute(new Tuple<ICommand, object>(command, FormatCellsTabs.BorderTab), Spread);
                            return;
                        }
                    // The four single-side tags share one outer case, and the inner switch sets
                    // only the matching slot to Thin.
                    case "bottom":
                    case "top":
                    case "left":
                    case "right":
                        switch (tag)
                        {
                            case "top": t1 = GrapeCity.Spreadsheet.BorderLineStyle.Thin; break;
                            case "right": r1 = GrapeCity.Spreadsheet.BorderLineStyle.Thin; break;
                            case "bottom": b1 = GrapeCity.Spreadsheet.BorderLineStyle.Thin; break;
                            case "left": l1 = GrapeCity.Spreadsheet.BorderLineStyle.Thin; break;
                        }
                        break;
                    // "no" sends Border.NoBorder with the tag instead of the ten-slot list, then
                    // returns.
                    case "no":
                        {
                            var border = GrapeCity.Spreadsheet.Border.NoBorder;
                            var command = new DirectlyExecuteCommand(BuiltInCommands.FontCommand, Spread, closeDropdown);
                            command.Execute(new Tuple<string, object>(tag, border));
                            return;
                        }
                    // "all" sets six slots to Thin: the four named by l, t, b and r, plus h1 and
                    // h7.
                    case "all":
                        t1 = GrapeCity.Spreadsheet.BorderLineStyle.Thin;
                        l1 = GrapeCity.Spreadsheet.BorderLineStyle.Thin;
                        b1 = GrapeCity.Spreadsheet.BorderLineStyle.Thin;
                        r1 = GrapeCity.Spreadsheet.BorderLineStyle.Thin;
                        h1 = GrapeCity.Spreadsheet.BorderLineStyle.Thin;
                        h7 = GrapeCity.Spreadsheet.BorderLineStyle.Thin;
                        break;
                    // The two tags set the same four slots. Only the style differs: Thin for
                    // "outside", Thick for "thickbox".
                    case "outside":
                    case "thickbox":
                        var style = tag == "outside" ? GrapeCity.Spreadsheet.BorderLineStyle.Thin : GrapeCity.Spreadsheet.BorderLineStyle.Thick;
                        t1 = style;
                        l1 = style;
                        b1 = style;
                        r1 = style;
                        break;
                    // Only the b1 slot is set: Double for "bottomdouble", Thick for "thickbottom".
                    case "bottomdouble":
                    case "thickbottom":
                        b1 = tag == "bottomdouble" ? GrapeCity.Spreadsheet.BorderLineStyle.Double : GrapeCity.Spreadsheet.BorderLineStyle.Thick;
                        break;
                    // All three tags set t1 to Thin. b1 follows the tag: "topandbottom" gives
                    // Thin, "topandthickbottom" gives Thick and "topanddoublebottom" gives Double.
                    case "topandbottom":
                    case "topandthickbottom":
                    case "topanddoublebottom":
                        t1 = GrapeCity.Spreadsheet.BorderLineStyle.Thin;
                        b1 = tag == "topandbottom" ? GrapeCity.Spreadsheet.BorderLineStyle.Thin :
                            tag == "topandthickbottom" ? GrapeCity.Spreadsheet.BorderLineStyle.Thick : GrapeCity.Spreadsheet.BorderLineStyle.Double;
                        break;
                }
                // The slots go to the font command in a fixed positional order, paired with the
                // tag. Reordering this list changes which slot the command reads at each position.
                // A tag matching no case sends ten None entries.
                var borderList = new List<GrapeCity.Spreadsheet.BorderLineStyle> { l1, t1, r1, b1, h1, h7, l7, t7, r7, b7 };
                var borderCommand = new DirectlyExecuteCommand(BuiltInCommands.FontCommand, Spread, closeDropdown);
                borderCommand.Execute(new Tuple<string, object>(tag, borderList));
                if (hasMergedCel)
                {
                    GrapeCity.Spreadsheet.ICell cell = worksheet.Cells[mergeRange.Row, mergeRange.Column];
                    hasMergedCel = false;
                }
            }
        }

        /// <summary>
        /// Applies the colour just chosen in a gallery, then closes its parent split button. That
        /// parent must be a Fluent SplitButton, or the cast yields null and the assignment throws.
        /// For fill, an empty colour becomes Fill.NoFill, and any other colour becomes a solid fill
        /// with an empty first colour and the chosen one second. The colour is copied onto the
        /// split button so its main part repeats it.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private void ColorGallery_SelectedColorChanged(object sender, RoutedEventArgs e)
        {
            var gallery = sender as GrapeCity.Wpf.SpreadSheet.Controls.ComboxColorControl;

            if (gallery == null)
                return;

            ((sender as GrapeCity.Wpf.SpreadSheet.Controls.ComboxColorControl).Parent as Fluent.SplitButton).IsDropDownOpen = false;
            ICommand command = new DirectlyExecuteCommand(BuiltInCommands.FontCommand, Spread);
            // Explicit cast of SelectedColor to the spreadsheet Color type. Whatever the gallery
            // stores must convert to that type, or the cast throws.
            GrapeCity.Spreadsheet.Color color = (GrapeCity.Spreadsheet.Color)gallery.SelectedColor;

            if (gallery.Name.Equals(btnFillColorGallery.Name))
            {
                command.Execute(color.IsEmpty() ? GrapeCity.Spreadsheet.Fill.NoFill : new GrapeCity.Spreadsheet.Fill(GrapeCity.Spreadsheet.PatternType.Solid, GrapeCity.Spreadsheet.Color.Empty, color));
                this.buttonFillColor.SelectedColor = color;
            }
            else
            {
                command.Execute(color);
                this.buttonFontColor.SelectedColor = color;
            }

        }

        /// <summary>
        /// Generates each gallery's swatches from the spread's workbook the first time the gallery
        /// is seen, and sets the matching flag so later calls skip it. The two galleries pass
        /// different boolean options. A sender that is not a ComboxColorControl is ignored.
        /// </summary>
        private void ColorGallery_Loaded(object sender)
        {
            var gallery = sender as GrapeCity.Wpf.SpreadSheet.Controls.ComboxColorControl;
            if (gallery == null)
            {
                return;
            }
            //fill color
            if (gallery.Name.Equals(btnFillColorGallery.Name) && !attachFillColor)
            {
                btnFillColorGallery.GenerateColorCollection(Spread, false, true, true);
                attachFillColor = true;
            }
            //pen color(font color)
            if (gallery.Name.Equals(btnFontColorGallery.Name) && !attachFontColor)
            {
                btnFontColorGallery.GenerateColorCollection(Spread, true, false, true);
                attachFontColor = true;
            }
        }

        //set the color of the font gallery list
        [Obfuscation(Exclude = true)]
        private void Color_DropDownOpened(object sender, EventArgs e)
        {
            var sbtn = sender as Fluent.SplitButton;
            if (sbtn == null)
            {
                return;
            }
            var styleformate = this.GetSelectionStyleFormat();

            //fill
            if (sbtn.Name.Equals(buttonFillColor.Name))
            {
                this.btnFillColorGallery.SelectedColor = styleformate.Fill.PatternType == GrapeCity.Spreadsheet.PatternType.Solid
                    ? styleformate.Fill.PatternColor : styleformate.Fill.BackgroundColor;
            }
            //fontcolor
            else if (sbtn.Name.Equals(buttonFontColor.Name))
            {
                this.btnFontColorGallery.SelectedColor = this.GetSelectionStyleFormat().Font.Color;
            }
        }

        /// <summary>
        /// Clears both attach flags so that the next ColorGallery_Loaded call rebuilds the
        /// swatches, presumably against the new theme. Nothing changes when the tab has no
        /// MainWindow or spread yet.
        /// </summary>
        internal void OnThemeChanged()
        {
            if (this.MainWindow == null || this.Spread == null)
            {
                return;
            }
            attachFontColor = false;
            attachFillColor = false;
        }

        private void SetRibbonGroupEnable(Fluent.RibbonGroupBox group, bool enabled)
        {
            group.IsEnabled = enabled;
        }

        private void SetRibbonEnable(UIElement elment, bool enabled)
        {
            elment.IsEnabled = enabled;
        }

        /// <summary>
        /// Changes only the displayed checked state. Setting IsChecked in code does not raise
        /// Click, so no formatting command runs.
        /// </summary>
        private void SetRibbonPressed(Fluent.ToggleButton button, bool pressed)
        {
            button.IsChecked = pressed;
        }

        /// <summary>
        /// Codes 0, 1 and 2 press Top, Middle or Bottom respectively. A known code only presses its
        /// own button and leaves the other two as they were. Any other value, for example 5,
        /// releases all three.
        /// </summary>
        private void ChangeVerticalAlignmentToolbarButtons(byte vAlign)
        {
            switch (vAlign)
            {
                case 0:
                    SetRibbonPressed(this.buttonTop, true);
                    break;
                case 1:
                    SetRibbonPressed(this.buttonMiddle, true);
                    break;
                case 2:
                    SetRibbonPressed(this.buttonBottom, true);
                    break;
                default:
                    SetRibbonPressed(this.buttonTop, false);
                    SetRibbonPressed(this.buttonMiddle, false);
                    SetRibbonPressed(this.buttonBottom, false);
                    break;
            }
        }

        /// <summary>
        /// Codes 1, 2 and 3 press Left, Center or Right. Code 0 and every other value fall to the
        /// default and release all three.
        /// </summary>
        private void ChangeAlignmentToolbarButtons(byte hAlign)
        {
            switch (hAlign)
            {
                case 1:
                    SetRibbonPressed(this.buttonLeft, true);
                    break;
                case 2:
                    SetRibbonPressed(this.buttonCenter, true);
                    break;
                case 3:
                    SetRibbonPressed(this.buttonRight, true);
                    break;
                default:
                    SetRibbonPressed(this.buttonLeft, false);
                    SetRibbonPressed(this.buttonCenter, false);
                    SetRibbonPressed(this.buttonRight, false);
                    break;
            }
        }

        /// <summary>
        /// Brings the font controls in line with a System.Drawing font. A null font changes
        /// nothing. The name is written only when it differs. A size that is one of the combo's
        /// items is selected. A size that is not in the list clears the selection and is shown as
        /// text, so 10.5 would appear as typed text with SelectedIndex -1.
        /// </summary>
        private void ChangeFontToolbarButtons(System.Drawing.Font font)
        {
            if (font is null) { return; }
            if (this.cmbFontName.Text != font.Name)
            {
                this.cmbFontName.Text = font.Name;
            }
            var fontSize = this.cmbFontSize.GetFontSize();
            if (fontSize != font.Size)
            {
                if (fontSize != font.Size)
                {
                    if (this.cmbFontSize.Items.Contains(font.Size))
                    {
                        this.cmbFontSize.SelectedValue = font.Size;
                    }
                    else
                    {
                        this.cmbFontSize.SelectedIndex = -1;
                        this.cmbFontSize.Text = font.Size.ToString();
                    }
                }
            }
            
            // The bold, italic and underline toggles reflect the font flags directly. Because
            // IsChecked is set in code, no font command is triggered.
            SetRibbonPressed(this.buttonBold, font.Bold);
            SetRibbonPressed(this.buttonItalic, font.Italic);
            SetRibbonPressed(this.buttonUnderline, font.Underline);
        }

        /// <summary>
        /// The main part of a colour split button reapplies its current SelectedColor, which holds
        /// the last colour chosen from the gallery or the default from grpFont_Loaded. Fill uses
        /// the same empty-means-NoFill rule as the gallery handlers.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private void ColorDropdown_Click(object sender, RoutedEventArgs e)
        {
            var buttontag = sender as GrapecitySplitButton;
            if (buttontag == null) { return; }
            GrapeCity.Spreadsheet.Color color = buttontag.SelectedColor;
            if (buttontag.Name.Equals(buttonFillColor.Name))
            {
                new DirectlyExecuteCommand(BuiltInCommands.FontCommand, Spread).Execute(color.IsEmpty() ? GrapeCity.Spreadsheet.Fill.NoFill : new GrapeCity.Spreadsheet.Fill(GrapeCity.Spreadsheet.PatternType.Solid, GrapeCity.Spreadsheet.Color.Empty, color));
            }
            else
            {
                new DirectlyExecuteCommand(BuiltInCommands.FontCommand, Spread).Execute(color);
            }
        }

        /// <summary>
        /// Computes the style shared by every cell in the selection's bounding rectangle
        /// (Row/Column to Row2/Column2). The out flag about whether it covers all cells is
        /// discarded.
        /// </summary>
        private GrapeCity.Spreadsheet.StyleFormat GetSelectionStyleFormat()
        {
            var range = Spread.Workbook.ActiveSheet.Selection;

            bool? forAllCell;

            return Styles.GetCommonStyle(Spread.Workbook.ActiveSheet as GrapeCity.Spreadsheet.Worksheet, range.Row, range.Column, range.Row2, range.Column2, out forAllCell);
        }

        /// <summary>
        /// Bounds are inclusive: 1 and 409 pass, while 0.5 and 410 fail. The message box appears
        /// only when showMsg is true, and focus then returns to the spread. The method returns
        /// false either way.
        /// </summary>
        private bool CheckValidateFont(double fontSize, bool showMsg = false)
        {
            if (fontSize < FONT_SIZE_MIN || fontSize > HomeRibbonTabItem.FONT_SIZE_MAX)
            {
                if (showMsg)
                {
                    MessageBox.Show(string.Format(ResourceHelper.GetString("Ribbon_Home_Font_Font_Size_Invalid"), FONT_SIZE_MIN, FONT_SIZE_MAX)
                        , ResourceHelper.GetString("Message_Title")
                        , MessageBoxButton.OK);
                    Keyboard.Focus(this.Spread);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Source for the font name combo, whose DataContext is this tab. The system families are
        /// copied, sorted with FontFamilyComparer and cached in _fontFamilies, so later reads
        /// return the same array.
        /// </summary>
        public FontFamily[] FontFamilies
        {
            get
            {
                if (_fontFamilies == null || _fontFamilies.Length == 0)
                {
                    var familyList = new List<FontFamily>(Fonts.SystemFontFamilies);
                    familyList.Sort(new FontFamilyComparer());

                    _fontFamilies = familyList.ToArray();
                }
                return _fontFamilies;
            }
        }

        /// <summary>
        /// Re-resolved on every access from the hosting window's MainSpread. If the tab is not
        /// inside a MainWindow, the as-cast yields null and reading MainSpread throws.
        /// </summary>
        private BelnoRex Spread
        {
            get
            {
                return (System.Windows.Window.GetWindow(this) as MainWindow).MainSpread;
            }
        }

        /// <summary>
        /// Direct cast of the hosting window. It is null when there is no window, and it throws
        /// InvalidCastException if the window is not a MainWindow.
        /// </summary>
        private MainWindow MainWindow
        {
            get { return (MainWindow)Window.GetWindow(this); }
        }

        private GrapeCity.Spreadsheet.IWorksheet activeSheet
        {
            get { return this.Spread.Workbook.ActiveSheet; }
        }

        /// <summary>
        /// Reads Spread only while _workbook is still null. After the first non-null result, the
        /// cached workbook is returned even if the spread's workbook changes.
        /// </summary>
        private GrapeCity.Spreadsheet.IWorkbook currentWorkbook
        {
            get
            {
                if (this._workbook == null && this.Spread != null)
                    this._workbook = this.Spread.Workbook;
                return this._workbook;
            }
        }

        /// <summary>
        /// Only marks the named-style list as stale. The rebuild happens the next time
        /// btnNamedStyle_DropDownOpened runs.
        /// </summary>
        internal void UpdateNamedStyles()
        {
            this.isDirtyNamedStyle = true;
        }

        /// <summary>
        /// Closes both colour drop-downs when the window loses activation, so neither stays open
        /// over another application.
        /// </summary>
        private void WindowDeactivated(object sender, EventArgs e)
        {
            buttonFillColor.IsDropDownOpen = false;
            buttonFontColor.IsDropDownOpen = false;
        }

        private void CommandManagerRequerySuggested(object sender, EventArgs e)
        {
        }

        private void FormatButton_DropDownOpened(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Fills the conditional-formatting button on its first opening only, because a non-empty
        /// Items collection returns at once. Each item is removed from the temporary menu before it
        /// is added here, since a WPF element can have only one logical parent and adding it while
        /// it is still in the other collection would throw.
        /// </summary>
        private void buttonConditionalFormatting_DropDownOpened(object sender, EventArgs e)
        {
            if (this.buttonConditionalFormatting.Items.Count != 0) { return; }
            var cfm = new ConditionalFormatMenuItems(this.buttonConditionalFormatting);
            while (cfm.menuItems.Items.Count > 0)
            {
                var item = cfm.menuItems.Items[0];
                cfm.menuItems.Items.RemoveAt(0);
                this.buttonConditionalFormatting.Items.Add(item);
            }
        }

        /// <summary>
        /// Asks each sort and filter command to re-evaluate whether it can run, just before the
        /// menu shows, so the entries' enabled state matches the current selection. A null command
        /// is skipped, but a command of another type would fail the cast.
        /// </summary>
        private void btnEditingSortFilter_DropDownOpened(object sender, EventArgs e)
        {
            ((IInvokableCanExecuteChanged)this.btnEditingSortASC.Command)?.InvalidateState();
            ((IInvokableCanExecuteChanged)this.btnEditingSortDES.Command)?.InvalidateState();
            ((IInvokableCanExecuteChanged)this.btnEditingSortCustom.Command)?.InvalidateState();
            ((IInvokableCanExecuteChanged)this.btnEditingApplyFilter.Command)?.InvalidateState();
            ((IInvokableCanExecuteChanged)this.btnEditingReapplyFilter.Command)?.InvalidateState();
            ((IInvokableCanExecuteChanged)this.btnEditingClearFilter.Command)?.InvalidateState();
        }    

        /// <summary>
        /// Assigns the remaining commands once the template is applied. InitializeCommands then
        /// runs, the base template logic follows, and finally the local walker subscribes to every
        /// drop-down in the logical tree. Those subscriptions keep MainWindow.HasDropDownOpened in
        /// step with whichever drop-down last opened or closed.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Recursive walk over logical children. Among controls implementing IDropDownControl,
            // only DropDownButton and ComboBox get the open/close handlers. Children that are not
            // DependencyObjects, such as plain content strings, are skipped.
            void AttachDropDownEvent(DependencyObject element)
            {
                if (element is Fluent.IDropDownControl)
                {
                    if (element is Fluent.DropDownButton dropDownButton)
                    {
                        dropDownButton.DropDownOpened += DropDownOpened;
                        dropDownButton.DropDownClosed += DropDownClosed;
                    }
                    else if (element is Fluent.ComboBox comboBox)
                    {
                        comboBox.DropDownOpened += DropDownOpened;
                        comboBox.DropDownClosed += DropDownClosed;
                    }
                }
                foreach (var child in LogicalTreeHelper.GetChildren(element))
                {
                    if (child is DependencyObject childElement)
                    {
                        AttachDropDownEvent(childElement);
                    }
                }
            }

            // Underline is bound as a command, while bold and italic are driven by
            // FontStyle_Click.
            this.buttonUnderline.Command = new DirectlyExecuteCommand(BuiltInCommands.FontUnderlineCommand, Spread);
            // Each merge string must match a case label in MergeHander. "MergeCenter" has no label
            // of its own and is handled by the default MergeCenter option.
            this.buttonMergeCenter_Child.CommandParameter = "MergeCenter";
            this.buttonMergeCenter_Child.Command = TemplateEditCommands.Merge;
            this.buttonMergeAcross.CommandParameter = "MergeAcross";
            this.buttonMergeAcross.Command = TemplateEditCommands.Merge;
            this.buttonMergeCells.CommandParameter = "MergeCells";
            this.buttonMergeCells.Command = TemplateEditCommands.Merge;
            this.buttonUnmergeCells.Command = TemplateEditCommands.Unmerge;
            // Cut and copy call different built-ins; the second tuple item is true for cut and
            // null for copy.
            this.cutButton.CommandParameter = new Tuple<UIElement, object>(Spread, true);
            this.cutButton.Command = new WrapperCommand(BuiltInCommands.CutSelectedCells);
            this.copyButton.CommandParameter = new Tuple<UIElement, object>(Spread, null);
            this.copyButton.Command = new WrapperCommand(BuiltInCommands.CopySelectedCells);
            // Each paste entry passes a ManipulationOptions value, combined with | where needed.
            // For example, Values | NumberFormats pastes values together with their number
            // formats.
            this.btnPasteAll.CommandParameter = new Tuple<UIElement, object>(Spread, GrapeCity.Spreadsheet.ManipulationOptions.PasteEverything);
            this.btnPasteAll.Command = new WrapperCommand(BuiltInCommands.PasteContentFromClipboard);
            this.btnPasteValues.CommandParameter = new Tuple<UIElement, object>(Spread, GrapeCity.Spreadsheet.ManipulationOptions.Values);
            this.btnPasteValues.Command = new WrapperCommand(BuiltInCommands.PasteContentFromClipboard);
            this.btnPasteValuesAndNumberFormatting.CommandParameter = new Tuple<UIElement, object>(Spread, GrapeCity.Spreadsheet.ManipulationOptions.Values | GrapeCity.Spreadsheet.ManipulationOptions.NumberFormats);
            this.btnPasteValuesAndNumberFormatting.Command = new WrapperCommand(BuiltInCommands.PasteContentFromClipboard);
            this.btnPasteFormating.CommandParameter = new Tuple<UIElement, object>(Spread, GrapeCity.Spreadsheet.ManipulationOptions.Formats);
            this.btnPasteFormating.Command = new WrapperCommand(BuiltInCommands.PasteContentFromClipboard);
            this.btnPasteFormulas.CommandParameter = new Tuple<UIElement, object>(Spread, GrapeCity.Spreadsheet.ManipulationOptions.Values | GrapeCity.Spreadsheet.ManipulationOptions.Formulas);
            this.btnPasteFormulas.Command = new WrapperCommand(BuiltInCommands.PasteContentFromClipboard);
            // All ten type buttons raise the same routed command. SetCellTypeHandler tells them
            // apart by each button's CommandParameter string.
            this.CellType_General.Command = DesignerCommands.SetCellType;
            this.CellType_Button.Command = DesignerCommands.SetCellType;
            this.CellType_CheckBox.Command = DesignerCommands.SetCellType;
            this.CellType_RadioGroup.Command = DesignerCommands.SetCellType;
            this.CellType_Image.Command = DesignerCommands.SetCellType;
            this.CellType_TextBox.Command = DesignerCommands.SetCellType;
            this.CellType_DateTime.Command = DesignerCommands.SetCellType;
            this.CellType_ComboBox.Command = DesignerCommands.SetCellType;
            this.CellType_Mask.Command = DesignerCommands.SetCellType;
            this.CellType_Number.Command = DesignerCommands.SetCellType;
            this.ClearCellTypeButton.Command = DesignerCommands.ClearCellType;
            InitializeCommands();
            base.OnApplyTemplate();
            // Runs last, so the walk sees the tree produced by the base template logic.
            AttachDropDownEvent(this);
        }

        #region Styles

        /// <summary>
        /// Builds a named-style context menu, and every item passes its NamedStyleModifyAction
        /// through CommandParameter to the shared itemClick handler. Default gives Apply, a
        /// separator, Modify, Duplicate and Delete (5 entries). Table adds an apply-and-maintain
        /// entry, a second separator and Set as Default (8 entries). PivotTable is the Table layout
        /// without the plain Apply entry (7 entries).
        /// </summary>
        internal static System.Windows.Controls.ContextMenu GetNamedStyleMenu(RoutedEventHandler itemClick, NameStyleMenuType type = NameStyleMenuType.Default)
        {
            var menu = new System.Windows.Controls.ContextMenu();

            // Table and PivotTable both count as maintain menus. This chooses the table resource
            // keys for Modify, Duplicate and Delete and adds the Set as Default section.
            var isMaintainMenu = type == NameStyleMenuType.Table || type == NameStyleMenuType.PivotTable;
            if (type != NameStyleMenuType.PivotTable)
            {
                var menuItemApply = new System.Windows.Controls.MenuItem()
                {
                    Header = ResourceHelper.GetString(type == NameStyleMenuType.Table
                      ? "Ribbon_Home_TableNamedStyle_Menu_Apply" : "Ribbon_Home_NamedStyle_Menu_Apply"),
                    CommandParameter = NamedStyleModifyAction.Apply,
                };

                menuItemApply.Click += itemClick;
                menu.Items.Add(menuItemApply);
            }

            if (isMaintainMenu)
            {
                var menuItemApplyAndMaintain = new System.Windows.Controls.MenuItem()
                {
                    Header = ResourceHelper.GetString(type == NameStyleMenuType.Table
                      ? "Ribbon_Home_TableNamedStyle_Menu_Apply_Maintain" : "Ribbon_Home_NamedStyle_Menu_Apply"),
                    CommandParameter = NamedStyleModifyAction.ApplyModify,
                };

                menuItemApplyAndMaintain.Click += itemClick;
                menu.Items.Add(menuItemApplyAndMaintain);
            }

            menu.Items.Add(new System.Windows.Controls.Separator());

            var menuItemModify = new System.Windows.Controls.MenuItem()
            {
                Header = ResourceHelper.GetString(isMaintainMenu
                     ? "Ribbon_Home_TableNamedStyle_Menu_Modify" : "Ribbon_Home_NamedStyle_Menu_Modify"),
                CommandParameter = NamedStyleModifyAction.Modify,
            };

            menuItemModify.Click += itemClick;
            menu.Items.Add(menuItemModify);

            var menuItemDuplicate = new System.Windows.Controls.MenuItem()
            {
                Header = ResourceHelper.GetString(isMaintainMenu
                    ? "Ribbon_Home_TableNamedStyle_Menu_Duplicate" : "Ribbon_Home_NamedStyle_Menu_Duplicate"),
                CommandParameter = NamedStyleModifyAction.Duplicate,
            };

            menuItemDuplicate.Click += itemClick;
            menu.Items.Add(menuItemDuplicate);

            var menuItemDelete = new System.Windows.Controls.MenuItem()
            {
                Header = ResourceHelper.GetString(isMaintainMenu
                    ? "Ribbon_Home_TableNamedStyle_Menu_Delete" : "Ribbon_Home_NamedStyle_Menu_Delete"),
                CommandParameter = NamedStyleModifyAction.Delete
            };
            menuItemDelete.Click += itemClick;
            menu.Items.Add(menuItemDelete);

            // The static reference is overwritten on every call, so it points at the newest menu's
            // Delete item.
            _deleteItem = menuItemDelete;

            if (isMaintainMenu)
            {
                menu.Items.Add(new System.Windows.Controls.Separator());

                var menuSetAsDefault = new System.Windows.Controls.MenuItem()
                {
                    Header = ResourceHelper.GetString("Ribbon_Home_NamedStyle_Menu_SetAsDefault"),
                    CommandParameter = NamedStyleModifyAction.SetAsDefault
                };

                menuSetAsDefault.Click += itemClick;
                menu.Items.Add(menuSetAsDefault);
                _setAsDefaultItem = menuSetAsDefault;
            }

            return menu;
        }

        /// <summary>
        /// Shows a modal style dialog for the spread, action and style name in the tuple. It
        /// returns false when the dialog is cancelled. On OK, Modify rebuilds the style through a
        /// CellStyleCommand, while every other action goes to ApplyNamedStyle.
        /// </summary>
        private bool ShowNamedStyleDialog(Tuple<GrapeCity.Wpf.SpreadSheet.BelnoRex, ReportDesign.Controls.NamedStyleCreateAction, string> para)
        {            
            var dlg = new ReportDesign.Dialogs.DialogWindow();
            var namedStyleControl = new ReportDesign.Controls.NamedStyleCreateConrol(para.Item1, para.Item2, para.Item3);

            dlg.Title = ResourceHelper.GetString("Ribbon_Style_Text");
            dlg.DialogControl = namedStyleControl;

            if (dlg.ShowDialog().Value)
            {
                if (para.Item2 == ReportDesign.Controls.NamedStyleCreateAction.Modify)
                {
                    var workbook = para.Item1.Workbook;

                    ReportDesign.Controls.NamedStyleInfo styleInfo = (ReportDesign.Controls.NamedStyleInfo)dlg.DialogControl.Value;
                    // Starts with no include flags and ORs one in for each part the dialog marked
                    // as included. For example, font and border give Font | Border.
                    GrapeCity.Spreadsheet.Commands.CellStyleCommand.IncludeStyle includes = 0;
                    if (styleInfo.IncludeAlignment) includes |= GrapeCity.Spreadsheet.Commands.CellStyleCommand.IncludeStyle.Alignment;
                    if (styleInfo.IncludeBorder) includes |= GrapeCity.Spreadsheet.Commands.CellStyleCommand.IncludeStyle.Border;
                    if (styleInfo.IncludeFont) includes |= GrapeCity.Spreadsheet.Commands.CellStyleCommand.IncludeStyle.Font;
                    if (styleInfo.IncludeNumber) includes |= GrapeCity.Spreadsheet.Commands.CellStyleCommand.IncludeStyle.NumberFormat;
                    if (styleInfo.IncludePatterns) includes |= GrapeCity.Spreadsheet.Commands.CellStyleCommand.IncludeStyle.Pattern;
                    if (styleInfo.IncludeProtection) includes |= GrapeCity.Spreadsheet.Commands.CellStyleCommand.IncludeStyle.Protection;                    

                    // Passes both the style name the dialog opened with and the name now in its
                    // text box, together with the edited format and the include flags. The command
                    // runs through the design workbook's CommandManager.
                    GrapeCity.Spreadsheet.Commands.Command designCommand = new GrapeCity.Spreadsheet.Commands.CellStyleCommand(workbook, namedStyleControl._styleName, styleInfo.StyleFormat, namedStyleControl.txtStyleName.Text, includes);
                    workbook.WorkbookSet.CommandManager.Execute(designCommand, workbook, true);

                    //HACK: namedStyleViewControl 的 workbook 与design的workbook不一致
                    var book = namedStyleViewControl.spread.Workbook;
                    GrapeCity.Spreadsheet.Commands.Command styleListCommand = new GrapeCity.Spreadsheet.Commands.CellStyleCommand(book, namedStyleControl._styleName, styleInfo.StyleFormat, namedStyleControl.txtStyleName.Text, includes);
                    book.WorkbookSet.CommandManager.Execute(styleListCommand, book, true);
                }
                else
                {
                    ApplyNamedStyle(para.Item1, para.Item2, (ReportDesign.Controls.NamedStyleInfo)dlg.DialogControl.Value);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Create and Duplcate add a new style under the dialog's name, based on DuplicatedStyle.
        /// Any other action looks up the existing style by that name. The format is then written
        /// through the concrete Styles.Modify, and the six include flags are copied onto the style.
        /// A null info object leaves the workbook untouched.
        /// </summary>
        private static void ApplyNamedStyle(GrapeCity.Wpf.SpreadSheet.BelnoRex spread, ReportDesign.Controls.NamedStyleCreateAction action, ReportDesign.Controls.NamedStyleInfo namedStyleInfo)
        {
            if (namedStyleInfo == null) return;

            GrapeCity.Spreadsheet.IStyle style = action == ReportDesign.Controls.NamedStyleCreateAction.Create || action == ReportDesign.Controls.NamedStyleCreateAction.Duplcate ?
               spread.Workbook.Styles.Add(namedStyleInfo.Name, namedStyleInfo.DuplicatedStyle) : spread.Workbook.Styles[namedStyleInfo.Name];

            (spread.Workbook.Styles as GrapeCity.Spreadsheet.Styles).Modify(namedStyleInfo.Name, namedStyleInfo.StyleFormat, false);
            style.IncludeNumber = namedStyleInfo.IncludeNumber;
            style.IncludeAlignment = namedStyleInfo.IncludeAlignment;
            style.IncludeFont = namedStyleInfo.IncludeFont;
            style.IncludeBorder = namedStyleInfo.IncludeBorder;
            style.IncludePatterns = namedStyleInfo.IncludePatterns;
            style.IncludeProtection = namedStyleInfo.IncludeProtection;
        }

        /// <summary>
        /// Opens the create dialog seeded with the Normal style's name. The style list is marked
        /// stale only when the dialog is accepted.
        /// </summary>
        private void menuItemNewStyleInfo_Click(object sender, RoutedEventArgs e)
        {
            var selsection = Spread.Workbook.Styles[BuiltInStyle.Normal].Name;
            var para = new Tuple<GrapeCity.Wpf.SpreadSheet.BelnoRex, ReportDesign.Controls.NamedStyleCreateAction, string>(Spread, ReportDesign.Controls.NamedStyleCreateAction.Create, selsection);
            if (!ShowNamedStyleDialog(new Tuple<GrapeCity.Wpf.SpreadSheet.BelnoRex, ReportDesign.Controls.NamedStyleCreateAction, string>(Spread, ReportDesign.Controls.NamedStyleCreateAction.Create, selsection)))
            {
                return;
            }
            UpdateNamedStyles();
        }

        /// <summary>
        /// Handles an action chosen for the hovered style in the named-style gallery. The sender is
        /// the NamedStyleModifyAction value itself, and the style name comes from
        /// ProcessingStyleName. The drop-down is closed first, even when Spread is not available.
        /// </summary>
        private void namedStyleViewControl_OnExecuteHoveredItem(object sender, EventArgs e)
        {
            this.btnNamedStyle.IsDropDownOpen = false;

            if (Spread == null) { return; }

            // Unboxing cast: a sender that is not a NamedStyleModifyAction throws here.
            var action = (NamedStyleModifyAction)sender;
            
            var name = this.namedStyleViewControl.ProcessingStyleName;
            switch (action)
            {
                case NamedStyleModifyAction.Apply:
                    // The style is applied to every selected range of the design sheet through a
                    // CellStyleCommand run by the workbook set's CommandManager.
                    var designWorkSheet = (GrapeCity.Spreadsheet.Worksheet)this.MainWindow.MainSpread.Workbook.ActiveSheet;
                    var sheet = designWorkSheet;
                    var selection = designWorkSheet.View.GetSelections(false);
                    var command = GrapeCity.Spreadsheet.Commands.CellStyleCommand.Apply(designWorkSheet, selection, name);
                    sheet.Workbook.WorkbookSet.CommandManager.Execute(command, sheet.Workbook, true);
                    break;
                case NamedStyleModifyAction.Modify:
                case NamedStyleModifyAction.Duplicate:
                    //新建样式
                    if (string.IsNullOrEmpty(name))
                    {
                        // An empty name means no existing style was hovered, so Modify or
                        // Duplicate opens the create dialog seeded with the Normal style instead.
                        var selsection = Spread.Workbook.Styles[BuiltInStyle.Normal].Name;
                        var para = new Tuple<GrapeCity.Wpf.SpreadSheet.BelnoRex, ReportDesign.Controls.NamedStyleCreateAction, string>(Spread, ReportDesign.Controls.NamedStyleCreateAction.Create, selsection);
                        if (!ShowNamedStyleDialog(new Tuple<GrapeCity.Wpf.SpreadSheet.BelnoRex, ReportDesign.Controls.NamedStyleCreateAction, string>(Spread, ReportDesign.Controls.NamedStyleCreateAction.Create, selsection)))
                        {
                            return;
                        }
                        // After the style list changes, the workbook set's CommandManager is
                        // cleared, and then the list is marked stale.
                        Spread.Workbook.WorkbookSet.CommandManager.Clear();
                        UpdateNamedStyles();

                        return;
                    }

                    // Modify maps to the dialog's Modify action and Duplicate to Duplcate. When
                    // the dialog is accepted, the gallery regenerates immediately with the
                    // processed style name.
                    if (ShowNamedStyleDialog(new Tuple<GrapeCity.Wpf.SpreadSheet.BelnoRex, ReportDesign.Controls.NamedStyleCreateAction, string>(Spread, action == NamedStyleModifyAction.Modify ?
                           ReportDesign.Controls.NamedStyleCreateAction.Modify : ReportDesign.Controls.NamedStyleCreateAction.Duplcate, name)))
                    {
                        Spread.Workbook.WorkbookSet.CommandManager.Clear();
                        this.namedStyleViewControl.GenerateCollection(Spread, false, name);
                    }

                    break;
                case NamedStyleModifyAction.Delete:
                    // Deletes the style by name, clears the CommandManager, marks the list stale
                    // and sets the main window dirty directly.
                    Spread.Workbook.Styles[name].Delete();
                    Spread.Workbook.WorkbookSet.CommandManager.Clear();
                    UpdateNamedStyles();
                    this.MainWindow.IsDirtied = true;
                    break;
                default:
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Regenerates the gallery only in the way the dirty flag asks, then highlights the
        /// selection's style name (null when the selection has no style) and clears the flag. Any
        /// hover left from the previous opening is removed.
        /// </summary>
        private void btnNamedStyle_DropDownOpened(object sender, EventArgs e)
        {
            this.namedStyleViewControl.GenerateCollection(Spread, this.isDirtyNamedStyle);
            namedStyleViewControl.SetSelection(Spread.Workbook.ActiveSheet.Selection.Style?.Name);
            this.isDirtyNamedStyle = false;
            this.namedStyleViewControl.ClearHoverNamedStyle();
        }

        #region Cell Type
        /// <summary>
        /// Maps the button's parameter string to a cell-type class, and any other string leaves the
        /// type null. It then opens the modal cell-type dialog. Afterwards it checks the button
        /// that matches the type the selection now has. When that type matches none of the eight,
        /// their IsChecked is set to null; the General and RadioGroup buttons are not touched.
        /// </summary>
        private void SetCellTypeHandler(object sender, ExecutedRoutedEventArgs e)
        {
            Type type = null;
            // The parameter must be a string or null, because any other object fails this cast.
            switch ((string)(e.Parameter))
            {
                case "Button":
                    type = typeof(GrapeCity.Wpf.SpreadSheet.CellType.ButtonCellType);
                    break;
                case "CheckBox":
                    type = typeof(GrapeCity.Wpf.SpreadSheet.CellType.CheckBoxCellType);
                    break;
                case "Text":
                    type = typeof(GrapeCity.Wpf.SpreadSheet.CellType.TextCellType);
                    break;
                case "DateTime":
                    type = typeof(GrapeCity.Wpf.SpreadSheet.CellType.DateTimeCellType);
                    break;
                case "ComboBox":
                    type = typeof(GrapeCity.Wpf.SpreadSheet.CellType.ComboBoxCellType);
                    break;
                case "Number":
                    type = typeof(GrapeCity.Wpf.SpreadSheet.CellType.NumberCellType);
                    break;
                case "Mask":
                    type = typeof(GrapeCity.Wpf.SpreadSheet.CellType.MaskCellType);
                    break;
                case "Image":
                    type = typeof(GrapeCity.Wpf.SpreadSheet.CellType.ImageCellType);
                    break;
            }
            this.ShowCellTypeDialog(true, type);
            // Read after ShowDialog returns, so the check marks reflect what the dialog left on
            // the selection, not the button that was pressed.
            GrapeCity.Spreadsheet.ICellType cellType = this.Spread.Workbook.ActiveSheet.Selection.CellType;
            switch (cellType)
            {
                case GrapeCity.Wpf.SpreadSheet.CellType.ButtonCellType buttonCellType:
                    this.CellType_Button.IsChecked = true;
                    break;
                case GrapeCity.Wpf.SpreadSheet.CellType.CheckBoxCellType checkBoxCellType:
                    this.CellType_CheckBox.IsChecked = true;
                    break;
                case GrapeCity.Wpf.SpreadSheet.CellType.TextCellType textCellType:
                    this.CellType_TextBox.IsChecked = true;
                    break;
                case GrapeCity.Wpf.SpreadSheet.CellType.DateTimeCellType dateTimeCellType:
                    this.CellType_DateTime.IsChecked = true;
                    break;
                case GrapeCity.Wpf.SpreadSheet.CellType.ComboBoxCellType comboBoxCellType:
                    this.CellType_ComboBox.IsChecked = true;
                    break;
                case GrapeCity.Wpf.SpreadSheet.CellType.NumberCellType numberCellType:
                    this.CellType_Number.IsChecked = true;
                    break;
                case GrapeCity.Wpf.SpreadSheet.CellType.MaskCellType maskCellType:
                    this.CellType_Mask.IsChecked = true;
                    break;
                case GrapeCity.Wpf.SpreadSheet.CellType.ImageCellType imageCellType:
                    this.CellType_Image.IsChecked = true;
                    break;
                default:
                    this.CellType_Button.IsChecked = null;
                    this.CellType_CheckBox.IsChecked = null;
                    this.CellType_TextBox.IsChecked = null;
                    this.CellType_DateTime.IsChecked = null;
                    this.CellType_ComboBox.IsChecked = null;
                    this.CellType_Number.IsChecked = null;
                    this.CellType_Mask.IsChecked = null;
                    this.CellType_Image.IsChecked = null;
                    break;
            }
        }

        /// <summary>
        /// Clears only the cell type, using the Celltype manipulation option, from the selected
        /// ranges, or from the active cell when nothing is selected.
        /// </summary>
        private void ClearCellTypeHandler(object sender, ExecutedRoutedEventArgs e)
        {
            var worksheet = (GrapeCity.Spreadsheet.Worksheet)this.Spread.Workbook.ActiveSheet;                    
            var selections = GetCurrentSelections();
            var clearCommand = new GrapeCity.Spreadsheet.Commands.RangeActionsCommand(worksheet, selections,
                                GrapeCity.Spreadsheet.ManipulationOptions.Celltype);
            worksheet.WorkbookSet.CommandManager.Execute(clearCommand, worksheet.Workbook, true);
        }
        #endregion
        /// <summary>
        /// Any enabled-state change of a sort button triggers a full binding refresh through
        /// NotifyChange.
        /// </summary>
        private void btnEditingSort_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.NotifyChange();
        }
        #region Merge

        /// <summary>
        /// Merges and centres every selected range, or the active cell alone when there is no
        /// selection.
        /// </summary>
        private void buttonMergeCenter_Click(object sender, RoutedEventArgs e)
        {
            var worksheet = (GrapeCity.Spreadsheet.Worksheet)this.Spread.Workbook.ActiveSheet;
            var selections = GetCurrentSelections();
            var mergeCommand = new GrapeCity.Spreadsheet.Commands.RangeActionsCommand(worksheet, selections,
                                GrapeCity.Spreadsheet.Commands.RangeActionsCommand.MergeOption.MergeCenter);
            worksheet.WorkbookSet.CommandManager.Execute(mergeCommand, worksheet.Workbook, true);
        }

        /// <summary>
        /// Returns the view's selected ranges. When there are none, it falls back to a single-cell
        /// reference at the active cell; an active cell at row 3, column 2 gives one reference (3,
        /// 2, 3, 2).
        /// </summary>
        private GrapeCity.Spreadsheet.Reference[] GetCurrentSelections()
        {
            var worksheet = (GrapeCity.Spreadsheet.Worksheet)this.Spread.Workbook.ActiveSheet;
            GrapeCity.Spreadsheet.Reference[] references = worksheet.View.GetSelections(false);
            if (references == null || references.Length == 0)
            {
                int row = 0;
                int column = 0;
                worksheet.View.GetActiveCell(out row, out column);
                references = new GrapeCity.Spreadsheet.Reference[] { new GrapeCity.Spreadsheet.Reference(row, column, row, column) };
            }

            return references; 
        }

        /// <summary>
        /// Chooses the merge option from the string parameter. "MergeAcross" and "MergeCells" have
        /// their own options, and anything else, including "MergeCenter", uses MergeCenter. It then
        /// merges the selected ranges, falling back to the active cell exactly as
        /// GetCurrentSelections does.
        /// </summary>
        private void MergeHander(object sender, ExecutedRoutedEventArgs e)
        {
            var mergeOption = GrapeCity.Spreadsheet.Commands.RangeActionsCommand.MergeOption.MergeCenter;
            var para = (string)e.Parameter;
            switch (para)
            {
                case "MergeAcross":
                    mergeOption = GrapeCity.Spreadsheet.Commands.RangeActionsCommand.MergeOption.MergeAcross;
                    break;
                case "MergeCells":
                    mergeOption = GrapeCity.Spreadsheet.Commands.RangeActionsCommand.MergeOption.MergeCells;
                    break;
                default:
                    break;
            }

            var worksheet = (GrapeCity.Spreadsheet.Worksheet)this.Spread.Workbook.ActiveSheet;
            GrapeCity.Spreadsheet.Reference[] references = worksheet.View.GetSelections(false);
            if (references == null || references.Length == 0)
            {
                int row = 0;
                int column = 0;
                worksheet.View.GetActiveCell(out row, out column);
                references = new GrapeCity.Spreadsheet.Reference[] { new GrapeCity.Spreadsheet.Reference(row, column, row, column) };
            }
            var mergeCommand = new GrapeCity.Spreadsheet.Commands.RangeActionsCommand(worksheet, references, mergeOption);
            worksheet.WorkbookSet.CommandManager.Execute(mergeCommand, worksheet.Workbook, true);
        }

        /// <summary>
        /// Unmerges the selected ranges, or the active cell, and releases the Merge &amp; Center
        /// toggle so it no longer shows as pressed.
        /// </summary>
        private void UnmergeHandler(object sender, ExecutedRoutedEventArgs e)
        {
            var worksheet = (GrapeCity.Spreadsheet.Worksheet)this.Spread.Workbook.ActiveSheet;
            GrapeCity.Spreadsheet.Reference[] references = worksheet.View.GetSelections(false);
            if (references == null || references.Length == 0)
            {
                int row = 0;
                int column = 0;
                worksheet.View.GetActiveCell(out row, out column);
                references = new GrapeCity.Spreadsheet.Reference[] { new GrapeCity.Spreadsheet.Reference(row, column, row, column) };
            }
            var param = GrapeCity.Spreadsheet.Commands.RangeActionsCommand.MergeOption.Unmerge;
            var mergeCommand = new GrapeCity.Spreadsheet.Commands.RangeActionsCommand(worksheet, references, param);
            worksheet.WorkbookSet.CommandManager.Execute(mergeCommand, worksheet.Workbook, true);
            this.buttonMergeCenter.IsChecked = false;
        }

        #endregion
        #region Clipboard
        /// <summary>
        /// Paste is checked against CanExecute first, so a clipboard the spread cannot take causes
        /// no call. When it can, everything from the clipboard is pasted into the spread.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private void pasteButton_Click(object sender, RoutedEventArgs e)
        {
            if (!BuiltInCommands.PasteContentFromClipboard.CanExecute(GrapeCity.Spreadsheet.ManipulationOptions.PasteEverything, Spread))
            {
                return;
            }
            BuiltInCommands.PasteContentFromClipboard.Execute(GrapeCity.Spreadsheet.ManipulationOptions.PasteEverything, Spread);
        }
        #endregion
        #region Number format

        /// <summary>
        /// Same colour application as ColorGallery_SelectedColorChanged, but the split button's
        /// SelectedColor is not updated. A later click on the button's main part keeps its previous
        /// colour.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private void ColorGallery_ItemClicked(object sender, RoutedEventArgs e)
        {
            var gallery = sender as GrapeCity.Wpf.SpreadSheet.Controls.ComboxColorControl;

            if (gallery == null)
                return;

            ((sender as GrapeCity.Wpf.SpreadSheet.Controls.ComboxColorControl).Parent as Fluent.SplitButton).IsDropDownOpen = false;
            ICommand command = new DirectlyExecuteCommand(BuiltInCommands.FontCommand, Spread);
            GrapeCity.Spreadsheet.Color color = (GrapeCity.Spreadsheet.Color)gallery.SelectedColor;

            if (gallery.Name.Equals(btnFillColorGallery.Name))
            {
                command.Execute(color.IsEmpty() ? GrapeCity.Spreadsheet.Fill.NoFill : new GrapeCity.Spreadsheet.Fill(GrapeCity.Spreadsheet.PatternType.Solid, GrapeCity.Spreadsheet.Color.Empty, color));
            }
            else
            {
                command.Execute(color);
            }
        }

        /// <summary>
        /// Builds a new modal cell-type dialog for the spread each time. isButton and the optional
        /// preselected type are forwarded to the dialog control, and its result is not inspected
        /// here.
        /// </summary>
        private void ShowCellTypeDialog(bool isButton = false, Type cellType = null)
        {
            GrapeCity.Wpf.SpreadSheet.CellType.CellTypeDialog.CellTypeDialogWindow dlg = new GrapeCity.Wpf.SpreadSheet.CellType.CellTypeDialog.CellTypeDialogWindow();
            GrapeCity.Wpf.SpreadSheet.CellType.CellTypeDialog.CellTypeControl ctrl = new GrapeCity.Wpf.SpreadSheet.CellType.CellTypeDialog.CellTypeControl(this.Spread, isButton, cellType);
            dlg.DialogControl = ctrl;
            dlg.ShowDialog();
        }
        #endregion


        /// <summary>
        /// Re-evaluates whether each button's command can run when the tab becomes enabled, and
        /// does nothing when it becomes disabled. A button whose Command is null is skipped by the
        /// null-conditional call.
        /// </summary>
        private void homeTabItem_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!this.IsEnabled)
            {
                return;
            }

            ((IInvokableCanExecuteChanged)this.buttonBold.Command)?.InvalidateState();
            ((IInvokableCanExecuteChanged)this.buttonItalic.Command)?.InvalidateState();
            ((IInvokableCanExecuteChanged)this.buttonUnderline.Command)?.InvalidateState();
            ((IInvokableCanExecuteChanged)this.buttonTop.Command)?.InvalidateState();
            ((IInvokableCanExecuteChanged)this.buttonMiddle.Command)?.InvalidateState();
            ((IInvokableCanExecuteChanged)this.buttonBottom.Command)?.InvalidateState();
            ((IInvokableCanExecuteChanged)this.buttonLeft.Command)?.InvalidateState();
            ((IInvokableCanExecuteChanged)this.buttonCenter.Command)?.InvalidateState();
            ((IInvokableCanExecuteChanged)this.buttonRight.Command)?.InvalidateState();
            ((IInvokableCanExecuteChanged)this.buttonWrapText.Command)?.InvalidateState();
            ((IInvokableCanExecuteChanged)this.cutButton.Command)?.InvalidateState();
            ((IInvokableCanExecuteChanged)this.copyButton.Command)?.InvalidateState();
            ((IInvokableCanExecuteChanged)this.buttonIncreaseIndent.Command)?.InvalidateState();
            ((IInvokableCanExecuteChanged)this.buttonDecreaseIndent.Command)?.InvalidateState();
            ((IInvokableCanExecuteChanged)this.percentNFButton.Command)?.InvalidateState();
            ((IInvokableCanExecuteChanged)this.commaNFButton.Command)?.InvalidateState();
        }

        /// <summary>
        /// Fills the number-format combo and the accounting menu when the tab loads. Both methods
        /// return early once their lists have items, so repeated Loaded events do not duplicate
        /// entries.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private void homeTabItem_Loaded(object sender, RoutedEventArgs e)
        {
            InitComboBoxNumberFormat();
            InitAccountingNFSplitButton();
        }

        #region Number Format
        /// <summary>
        ///     Initialize the combobox item for number format.
        /// </summary>
        [Obfuscation(Exclude = true)]
        internal void InitComboBoxNumberFormat()
        {
            // Builds the list once, with items previewed against the active cell's value. The
            // first item is the parameterless one, followed by one item for each predefined format
            // from Decimal through PhoneNumber; the f++ loop relies on those enum values being
            // contiguous. The last item is a special entry. If that range spans N values, the
            // combo holds N + 2 items.
            if (this.cmbNumberFormat.Items.Count > 0) return;
            var activeWorksheet = this.Spread.Workbook.ActiveSheet as GrapeCity.Spreadsheet.Worksheet;
            if (activeWorksheet == null) return;            
            int row, column;
            activeWorksheet.View.GetActiveCell(out row, out column);
            var value = activeWorksheet.Cells[row, column]?.Value;
            this.cmbNumberFormat.Items.Add(new NumberFormatComboboxItem());
            for (GrapeCity.Spreadsheet.PredefinedNumberFormats f = GrapeCity.Spreadsheet.PredefinedNumberFormats.Decimal;
                f <= GrapeCity.Spreadsheet.PredefinedNumberFormats.PhoneNumber; f++)
            {
                // Each predefined format is resolved for the workbook set's culture by
                // GetDefaultUINumberFormats, then turned into a formatter for the current UI
                // culture. The Japanese-calendar flag is passed to the item as well.
                var format = GetDefaultUINumberFormats(activeWorksheet, f).GetFormatter(this._workbook, System.Globalization.CultureInfo.CurrentCulture);
                this.cmbNumberFormat.Items.Add(new NumberFormatComboboxItem(f, format, value, System.Globalization.CultureInfo.CurrentCulture.Calendar is System.Globalization.JapaneseCalendar));
            }
            // The special item is marked with an out-of-range enum value of -1.
            // cmbNumberFormat_DropDownClosed opens the Format Cells dialog for any item whose
            // IsSpecialItem is true.
            this.cmbNumberFormat.Items.Add(new NumberFormatComboboxItem(true) { PredefinedNumberFormat = (GrapeCity.Spreadsheet.PredefinedNumberFormats)(-1) });
            this.cmbNumberFormat.SelectedIndex = 0;
            // After index 0 is selected, the visible text is set to the localized General category
            // name.
            this.cmbNumberFormat.Text = ResourceHelper.GetString("HomeRibbonNumberFormat.Category.General");
        }

        /// <summary>
        /// Adds one currency entry for each PresetCultureInfo value. For a workbook culture of
        /// ja-JP, the single-section codes are used; otherwise the codes have four sections
        /// separated by semicolons. An entry whose code string is null or empty gets
        /// NumberFormat.Empty.
        /// </summary>
        [Obfuscation(Exclude = true)]
        internal void InitAccountingNFSplitButton()
        {
            if (this.accountingNFSplitButton.Items.Count > 0) { return; }
            var worksheet = this.Spread.Workbook.ActiveSheet as GrapeCity.Spreadsheet.Worksheet;
            if (worksheet == null)
            {
                return;
            }
            String custom = null;
            // Compares the workbook set's culture name, not the UI culture, so the same machine
            // can show either set depending on the workbook.
            bool isJp = worksheet.WorkbookSet.Culture.Name == "ja-JP";
            foreach (CurrencyInfo.PresetCultureInfo cultureInfo in System.Enum.GetValues(typeof(CurrencyInfo.PresetCultureInfo)))
            {
                if(isJp)
                {
                    switch (cultureInfo)
                    {
                        case CurrencyInfo.PresetCultureInfo.UnitedStates:
                            custom = "[$$-en-US]#,##0.00";
                            break;
                        case CurrencyInfo.PresetCultureInfo.Japan:
                            custom = "[$¥-ja-JP]#,##0.00";
                            break;
                        case CurrencyInfo.PresetCultureInfo.Chinese:
                            custom = "[$¥-zh-CN]#,##0.00";
                            break;
                        case CurrencyInfo.PresetCultureInfo.Korean:
                            custom = "[$₩-ko-KR]#,##0.00";
                            break;
                    }
                }
                else
                {
                    switch (cultureInfo)
                    {
                        case CurrencyInfo.PresetCultureInfo.UnitedStates:
                            custom = "_([$$-en-US]* #,##0.00_);_([$$-en-US]* (#,##0.00);_([$$-en-US]* \"-\"??_);_(@_)";
                            break;
                        case CurrencyInfo.PresetCultureInfo.Japan:
                            custom = "_-[$¥-ja-JP]* #,##0.00_-;-[$¥-ja-JP]* #,##0.00_-;_-[$¥-ja-JP]* \"-\"??_-;_-@_-";
                            break;
                        case CurrencyInfo.PresetCultureInfo.Chinese:
                            custom = "_ [$¥-zh-CN]* #,##0.00_ ;_ [$¥-zh-CN]* -#,##0.00_ ;_ [$¥-zh-CN]* \"-\"??_ ;_ @_ ";
                            break;
                        case CurrencyInfo.PresetCultureInfo.Korean:
                            custom = "_-[$₩-ko-KR]* #,##0.00_-;-[$₩-ko-KR]* #,##0.00_-;_-[$₩-ko-KR]* \"-\"??_-;_-@_-";
                            break;
                    }
                }
                this.accountingNFSplitButton.Items.Add(new CurrencyInfo(cultureInfo, String.IsNullOrEmpty(custom) ? GrapeCity.Spreadsheet.NumberFormat.Empty : new GrapeCity.Spreadsheet.NumberFormat(custom)));
            }
        }

        /// <summary>
        /// A menu entry carries its CurrencyInfo as DataContext. A real culture applies its number
        /// format directly. The None entry closes the menu and opens Format Cells on the
        /// NumberFormat tab with detail index 2. Either way the number-format combo is then set to
        /// index 3.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            CurrencyInfo info = (sender as FrameworkElement).DataContext as CurrencyInfo;
            if (info.CultureInfo != CurrencyInfo.PresetCultureInfo.None)
            {
                new DirectlyExecuteCommand(BuiltInCommands.NumberFormat, Spread).Execute(info.NumberFormat);
            }
            else
            {
                this.accountingNFSplitButton.IsDropDownOpen = false;
                ProcessShowFormatCells(tab: FormatCellsTabs.NumberFormat, activeDetailIndex: 2);
            }
            
            this.cmbNumberFormat.SelectedIndex = 3;
        }

        /// <summary>
        /// The main part of the accounting button applies a built-in number format chosen by the
        /// workbook culture: id 8 for ja-JP, 44 otherwise. It then sets the combo to index 3, as
        /// the menu entries do.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private void accountingNFSplitButton_Click(object sender, RoutedEventArgs e)
        {
            CurrencyInfo info = new CurrencyInfo(CurrencyInfo.PresetCultureInfo.UnitedStates,
                GrapeCity.Spreadsheet.BuiltInNumberFormats.GetBuiltInNumberFormat((this.Spread.Workbook.ActiveSheet as GrapeCity.Spreadsheet.Worksheet).WorkbookSet.Culture.Name == "ja-JP" ? 8 : 44));
            new DirectlyExecuteCommand(BuiltInCommands.NumberFormat, Spread).Execute(info.NumberFormat);

            this.cmbNumberFormat.SelectedIndex = 3;
        }

        /// <summary>
        /// Refreshes every item's preview text with the active cell's current value, then clears
        /// the text and selection inside an InSilentMode window. If the list then closes without a
        /// pick, cmbNumberFormat_DropDownClosed sees a null SelectedItem and re-selects from the
        /// active cell's format. The sender must be a NumberFormatCombobox.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private void numberFormatComboBox_DropDownOpened(object sender, EventArgs e)
        {
            var combobox = sender as NumberFormatCombobox;
            var range = Spread.Workbook.ActiveSheet.ActiveCell;
            if (range == null)
            {
                return;
            }
            var value = range.Value;

            for (int i = 0; i < combobox.Items.Count; i++)
            {
                var item = combobox.Items[i] as NumberFormatComboboxItem;
                if (item != null)
                {
                    item.UpdateText(value);
                }
            }

            combobox.InSilentMode = true;
            combobox.Text = string.Empty;
            combobox.SelectedItem = null;
            combobox.InSilentMode = false;
        }

        /// <summary>
        /// Returns the predefined format for the given culture, falling back to the workbook set's
        /// culture when none is passed. The third argument is fixed at 2 for every call.
        /// </summary>
        internal GrapeCity.Spreadsheet.NumberFormat GetDefaultUINumberFormats(GrapeCity.Spreadsheet.Worksheet activeWorksheet,
            GrapeCity.Spreadsheet.PredefinedNumberFormats format, System.Globalization.CultureInfo cultureInfo = null)
        {
            var culture = cultureInfo == null ? activeWorksheet.WorkbookSet.Culture : cultureInfo;
            return GrapeCity.Spreadsheet.BuiltInNumberFormats.GetPredefinedNumberFormat(format, culture, 2);
        }

        /// <summary>
        /// Maps a preset currency culture to a CultureInfo and delegates to the other overload.
        /// None, and any value without a case, returns NumberFormat.Empty.
        /// </summary>
        internal GrapeCity.Spreadsheet.NumberFormat GetDefaultUINumberFormats(GrapeCity.Spreadsheet.Worksheet activeWorksheet,
            GrapeCity.Spreadsheet.PredefinedNumberFormats format, CurrencyInfo.PresetCultureInfo cultureInfo)
        {
            switch (cultureInfo)
            {
                case CurrencyInfo.PresetCultureInfo.UnitedStates:
                    return GetDefaultUINumberFormats(activeWorksheet, format, new System.Globalization.CultureInfo("en-US"));
                case CurrencyInfo.PresetCultureInfo.Japan:
                    return GetDefaultUINumberFormats(activeWorksheet, format, new System.Globalization.CultureInfo("ja-JP"));
                case CurrencyInfo.PresetCultureInfo.Chinese:
                    return GetDefaultUINumberFormats(activeWorksheet, format, new System.Globalization.CultureInfo("zh-CN"));
                case CurrencyInfo.PresetCultureInfo.Korean:
                    return GetDefaultUINumberFormats(activeWorksheet, format, new System.Globalization.CultureInfo("ko-KR"));
                case CurrencyInfo.PresetCultureInfo.None:
                    return GrapeCity.Spreadsheet.NumberFormat.Empty;
                default:
                    return GrapeCity.Spreadsheet.NumberFormat.Empty;
            }
        }

        /// <summary>
        /// Selects the first item whose format code equals the given code exactly. When nothing
        /// matches, it falls back to index 0, the item added first by InitComboBoxNumberFormat.
        /// </summary>
        internal void cmbNumberFormat_SetSelect(string formatCode)
        {
            foreach (var item in this.cmbNumberFormat.Items)
            {
                if ((item as NumberFormatComboboxItem).NumberFormatCode == formatCode)
                {
                    this.cmbNumberFormat.SelectedItem = item;
                    return;
                }
            }

            this.cmbNumberFormat.SelectedIndex = 0;
        }

        private void DropDownClosed(object sender, EventArgs e)
        {
            HasDropDownOpened(false);
        }

        private void DropDownOpened(object sender, EventArgs e)
        {
            HasDropDownOpened(true);
        }

        /// <summary>
        /// A single flag on the main window, set true by any drop-down opening and false by any
        /// closing, so it follows the most recent event.
        /// </summary>
        private void HasDropDownOpened(bool open)
        {
            this.MainWindow.HasDropDownOpened = open;
        }

        /// <summary>
        /// Three outcomes when the list closes. No selection (the user clicked elsewhere) re-syncs
        /// the combo to the active cell's format. A regular item writes its text silently and
        /// applies its code, if the command allows it. The special item opens Format Cells and then
        /// re-syncs from whatever format the dialog left.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private void cmbNumberFormat_DropDownClosed(object sender, EventArgs e)
        {
            var control = sender as Fluent.ComboBox;
            var spread = SpreadUtility.GetDesignSpread(control);
            if (control.SelectedItem == null)
            {
                //当点击Ribbon选项卡中的其它地方时
                this.cmbNumberFormat_SetSelect(spread.Workbook.ActiveSheet.ActiveCell.NumberFormat);
                return;
            }
            NumberFormatComboboxItem item = control.SelectedItem as NumberFormatComboboxItem;
            if (item == null)
            {
                return;
            }
            else
            {
                if (!item.IsSpecialItem)
                {
                    (sender as NumberFormatCombobox).InSilentMode = true;
                    NumberFormatCombobox ctrl = sender as NumberFormatCombobox;
                    ctrl.Text = item.Text;
                    ctrl.InSilentMode = false;
                    // The command targets the design spread found from the combo rather than the
                    // Spread property, and it does nothing when CanExecute refuses the new format.
                    var command = new DirectlyExecuteCommand(BuiltInCommands.NumberFormat, spread);
                    var par = new GrapeCity.Spreadsheet.NumberFormat(item.NumberFormatCode);
                    if (!command.CanExecute(par))
                    {
                        return;
                    }
                    command.Execute(par);
                }
                else
                {
                    ProcessShowFormatCells(tab: FormatCellsTabs.NumberFormat);
                    this.cmbNumberFormat_SetSelect(spread.Workbook.ActiveSheet.ActiveCell.NumberFormat);
                }
            }
        }

        /// <summary>
        /// The percent style itself is applied by the button's Command from InitializeCommands.
        /// This handler only moves the combo to index 7, and it skips even that when the workbook
        /// has no style named Percent.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private void percentNFButton_Click(object sender, RoutedEventArgs e)
        {
            if (Spread.Workbook.Styles["Percent"] == null)
            {
                return;
            }
            this.cmbNumberFormat.SelectedIndex = 7;
        }

        /// <summary>
        /// As with the percent button, the comma style is applied by the Command, and this handler
        /// only moves the combo to index 1.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private void commaNFButton_Click(object sender, RoutedEventArgs e)
        {
            this.cmbNumberFormat.SelectedIndex = 1;
        }
        #endregion

        /// <summary>
        /// Keys pressed on the named-style button move focus into the style gallery and are handed
        /// to it, so navigation continues inside the gallery.
        /// </summary>
        private void btnNamedStyle_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            Keyboard.Focus(this.namedStyleViewControl);
            this.namedStyleViewControl.ProcessKeyDown(sender, e);
        }

        /// <summary>
        /// Resets the combo to its first item before clearing everything from the selection, so it
        /// does not keep showing a format that no longer applies.
        /// </summary>
        private void btnEditingClearAll_Click(object sender, RoutedEventArgs e)
        {
            this.cmbNumberFormat.SelectedIndex = 0;
            new DirectlyExecuteCommand(BuiltInCommands.ClearAll, Spread).Execute(new Tuple<UIElement, object>(Spread, null));
        }

        /// <summary>
        /// Same reset to the first combo item, followed by clearing formats only and keeping
        /// values.
        /// </summary>
        private void btnEditingClearFormats_Click(object sender, RoutedEventArgs e)
        {
            this.cmbNumberFormat.SelectedIndex = 0;
            new DirectlyExecuteCommand(BuiltInCommands.ClearFormat, Spread).Execute(new Tuple<UIElement, object>(Spread, null));
        }
    }
}
