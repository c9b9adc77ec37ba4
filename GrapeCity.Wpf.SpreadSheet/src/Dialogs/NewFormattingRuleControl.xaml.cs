/*
 * Hosts the new-formatting-rule editor: a list of rule categories, a container that shows the
 * editor for the selected category, and a style preview. Selecting a category builds a fresh
 * editor; when an existing rule is edited, its category is worked out from the rule's type. On
 * Execute, the current editor builds the rule, the preview's format is copied onto it, and the
 * command runs with it if one is set. The hosting ModelessWindow arrives later through
 * AttachToDialogWindow; it is handed to the cell-value editor and used on each layout update to
 * hook formula control events.
 */
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.DesignerCommands;
using GrapeCity.Wpf.SpreadSheet.UI;
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    /// <summary>
    /// Interaction logic for NewFormattingRuleControl.xaml
    /// </summary>
    partial class NewFormattingRuleControl : UserControl, IDialogControl
    {
        /// <summary>
        /// Created in the constructor only for a new rule, or set through IDialogControl.Command;
        /// while null, Execute still builds the rule but runs nothing.
        /// </summary>
        private ICommand _command;
        /// <summary>
        /// Assigned with "as" on every selection change, so it is null whenever the shown control
        /// does not implement IRuleControl.
        /// </summary>
        private IRuleControl _currentRuleCreater;
        private ICfRuleData _rule;
        private BelnoRex _spread;
        private Worksheet _worksheet;
        private Reference[] _ranges;
        private ModelessWindow _window;
        /// <summary>
        /// Reaches only the first editor built; ListBoxRuleCategories_SelectionChanged resets it to
        /// 0 afterwards.
        /// </summary>
        private int _formatStyleIndex;

        public NewFormattingRuleControl(BelnoRex belnoRex, ICfRuleData rule, Reference[] ranges, FormattingRuleCategory ruleCategory = FormattingRuleCategory.BasedOnCellValue, int formatStyleIndex = 0)
        {
            InitializeComponent();
            InitResource();
            _spread = belnoRex;
            _rule = rule;
            _ranges = ranges;

            if (_rule == null)
            {
                // Dereferences belnoRex, so the parameterless constructor, which passes null
                // for it, will throw here.
                _command = new GrapeCity.Wpf.SpreadSheet.Dialogs.ConditionalFormat.CreateCFCommand(belnoRex.ActiveSheet, ranges);
            }

            // Must be set before InitUIValues, because setting SelectedValue there raises
            // SelectionChanged, which reads _formatStyleIndex, _spread, _rule and _ranges to build
            // the first editor.
            _formatStyleIndex = formatStyleIndex;
            InitCategoriesListBox();
            InitUIValues(ruleCategory);
            stylePreviewControl.AttachSpread(_spread);

            // LayoutUpdated can fire many times, so formula control events are re-attached on
            // every layout pass once a window is known.
            this.LayoutUpdated += NewFormattingRuleControl_LayoutUpdated;
            listBoxRuleCategories.GotKeyboardFocus += ListBoxRuleCategories_GotKeyboardFocus;
        }

        /// <summary>
        /// When the ListBox itself takes keyboard focus, focus moves to the selected item's
        /// container, or to the first item's if nothing is selected. Arrow keys then start from an
        /// item. The ?. calls skip the move when no container has been generated.
        /// </summary>
        private void ListBoxRuleCategories_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            ListBox listBox = this.listBoxRuleCategories;
            if (listBox.IsKeyboardFocused)
            {
                if (listBox.SelectedItem != null)
                {
                    (listBox.ItemContainerGenerator.ContainerFromItem(listBox.SelectedItem) as UIElement)?.Focus();
                }
                else
                {
                    if (listBox.Items.Count > 0)
                    {
                        (listBox.ItemContainerGenerator.ContainerFromIndex(0) as UIElement)?.Focus();
                    }
                }
            }
        }

        private void NewFormattingRuleControl_LayoutUpdated(object sender, EventArgs e)
        {
            if (_window != null)
            {
                // Editors are created as UserControl subclasses, so _currentRuleCreater can be
                // cast back to hand it to the window.
                _window.AttachFormulaControlEvents((UserControl)_currentRuleCreater);
            }
        }

        private void InitResource()
        {
            ruleTypeLb.Content = ResourceManagers.ConditionalFormatting.GetString("NewFormatRule_SelectARuleType");
            editRuleLb.Content = ResourceManagers.ConditionalFormatting.GetString("NewFormatRule_EditTheRuleDescription");
        }

        public NewFormattingRuleControl()
            : this(null, null, null)
        {
        }

        private void InitCategoriesListBox()
        {
            listBoxRuleCategories.Items.Add(new RulesCategoryItem(FormattingRuleCategory.BasedOnCellValue, ResourceManagers.ConditionalFormatting.GetString("NewFormatRule_FormatAllCellsBasedOnTheirValues")));
            listBoxRuleCategories.Items.Add(new RulesCategoryItem(FormattingRuleCategory.CellValueContains, ResourceManagers.ConditionalFormatting.GetString("NewFormatRule_FormatOnlyCellsThatContain")));
            listBoxRuleCategories.Items.Add(new RulesCategoryItem(FormattingRuleCategory.TopBottom, ResourceManagers.ConditionalFormatting.GetString("NewFormatRule_FormatOnlyTopOrBottomRankedValues")));
            listBoxRuleCategories.Items.Add(new RulesCategoryItem(FormattingRuleCategory.Average, ResourceManagers.ConditionalFormatting.GetString("NewFormatRule_FormatOnlyValuesThatAreAboveOrBelowAverage")));
            listBoxRuleCategories.Items.Add(new RulesCategoryItem(FormattingRuleCategory.Duplicate, ResourceManagers.ConditionalFormatting.GetString("NewFormatRule_FormatOnlyUniqueOrDuplicateValues")));
            listBoxRuleCategories.Items.Add(new RulesCategoryItem(FormattingRuleCategory.Formula, ResourceManagers.ConditionalFormatting.GetString("NewFormatRule_UseAFormulaToDetermineWhichCellsToFormat")));
            // With this path, SelectedValue is compared against FormattingRuleCategory values,
            // which lets InitUIValues select an item by category.
            listBoxRuleCategories.SelectedValuePath = nameof(RulesCategoryItem.Category);
            // Subscribed before InitUIValues sets SelectedValue, so the initial selection already
            // builds and shows an editor.
            listBoxRuleCategories.SelectionChanged += ListBoxRuleCategories_SelectionChanged;
        }

        private void InitUIValues(FormattingRuleCategory ruleCategory)
        {
            if (_rule != null)
            {
                listBoxRuleCategories.SelectedValue = GetRuleCategory();
            }
            else
            {
                listBoxRuleCategories.SelectedValue = ruleCategory;
            }
            // The existing rule's format is pushed into the preview only once the preview has
            // loaded, not during construction.
            stylePreviewControl.Loaded += StylePreviewControl_Loaded;
        }

        private void StylePreviewControl_Loaded(object sender, RoutedEventArgs e)
        {
            InitStylePreviewControl();
        }

        /// <summary>
        /// The checks run in order: data bar, icon set and color scale all map to BasedOnCellValue,
        /// and any rule matching none of the listed types falls through to Formula.
        /// </summary>
        private FormattingRuleCategory GetRuleCategory()
        {
            ICfRuleData rule = _rule;
            if (rule is DatabarCfRuleData || rule is IconSetCfRuleData || rule is ColorScaleCfRuleData)
                return FormattingRuleCategory.BasedOnCellValue;

            CellValueRuleData rule1 = rule as CellValueRuleData;
            if (rule1 != null)
                return FormattingRuleCategory.CellValueContains;

            if (rule is TopBotomRuleData)
                return FormattingRuleCategory.TopBottom;

            if (rule is AverageRuleData)
                return FormattingRuleCategory.Average;

            if (rule is DuplicateRuleData)
                return FormattingRuleCategory.Duplicate;

            return FormattingRuleCategory.Formula;
        }

        private void InitStylePreviewControl()
        {
            // Only a CfRuleData carries a Format; any other rule, or none, leaves the preview at
            // its default.
            CfRuleData rule = _rule as CfRuleData;
            if (rule != null)
            {
                stylePreviewControl.StyleFormat = rule.Format;
            }
        }

        private void ListBoxRuleCategories_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Passes the pending style index and then clears it. For example, a constructor value
            // of 2 reaches the first editor, and every later category switch passes 0.
            var control = GetCurrentEditingRuleControl(_formatStyleIndex);
            this.formatingRuleControlContainer.Content = control;
            _currentRuleCreater = control as IRuleControl;
            _formatStyleIndex = 0;
        }

        private UserControl GetCurrentEditingRuleControl(int _formatStyleIndex)
        {
            // Every item added in InitCategoriesListBox is a RulesCategoryItem, so this cast
            // relies on a selection being present.
            var category = (this.listBoxRuleCategories.SelectedItem as RulesCategoryItem).Category;
            switch (category)
            {
                case FormattingRuleCategory.BasedOnCellValue:
                    // Only this category hides the style preview and separator; every other
                    // category shows them.
                    HideStylePreviewControl();
                    var rulecontrol = new NewRuleBasedOnCellValuesControl(_spread, _rule, _ranges, _formatStyleIndex);
                    // _window is still null when this runs from the constructor, so
                    // AttachToDialogWindow also pushes the window to the current editor.
                    rulecontrol._window = _window;
                    return rulecontrol;
                case FormattingRuleCategory.CellValueContains:
                    ShowStylePreviewControl();
                    // The "as" cast passes null when the existing rule belongs to another
                    // category, so that editor starts with empty values.
                    return new NewCellValueContainsRuleControl(_spread, _rule as CellValueRuleData, _ranges);
                case FormattingRuleCategory.TopBottom:
                    ShowStylePreviewControl();
                    return new NewTopBottomRuleControl(_spread, _rule as TopBotomRuleData, _ranges);
                case FormattingRuleCategory.Average:
                    ShowStylePreviewControl();
                    return new NewAverageRuleFormatControl(_spread, _rule as AverageRuleData, _ranges);
                case FormattingRuleCategory.Duplicate:
                    ShowStylePreviewControl();
                    return new NewDuplicateValuesFormatControl(_spread, _rule as DuplicateRuleData, _ranges);
                case FormattingRuleCategory.Formula:
                    ShowStylePreviewControl();
                    return new NewFormulaRuleControl(_spread, _rule as FormulaRuleData, _ranges);
                default:
                    return new UserControl();
            }
        }

        private void ShowStylePreviewControl()
        {
            this.rectangleSeperator.Visibility = Visibility.Visible;
            this.stylePreviewControl.Visibility = Visibility.Visible;
        }

        private void HideStylePreviewControl()
        {
            this.rectangleSeperator.Visibility = Visibility.Collapsed;
            this.stylePreviewControl.Visibility = Visibility.Collapsed;
        }

        ICommand IDialogControl.Command
        {
            get
            {
                return _command;
            }
            set
            {
                _command = value;
            }
        }

        object IDialogControl.Value
        {
            get
            {
                // Builds the rule with false as the flag, where Execute passes true. The setter
                // below ignores assigned values.
                _currentRuleCreater.CreateRule(out ICfRuleData rule, false);
                return rule;
            }

            set
            {
            }
        }

        bool IDialogControl.ValidateValue()
        {
            return true;
        }

        bool IDialogControl.Execute()
        {
            // If the editor cannot build a rule, Execute returns false and the command is not run.
            if (_currentRuleCreater.CreateRule(out ICfRuleData rule, true))
            {
                CfRuleData data = rule as CfRuleData;
                if(data !=null)
                {
                    // The preview's format replaces whatever format the editor set on the rule.
                    data.Format = this.stylePreviewControl.StyleFormat;
                }

                if (_command != null)
                {
                    _command.Execute(rule);
                }
                return true;
            }
            return false;
        }

        void IDialogControl.AttachToDialogWindow(DesignerDialogBase dialog)
        {
            // _window becomes null for any dialog that is not a ModelessWindow.
            this._window = dialog as ModelessWindow;
            NewRuleBasedOnCellValuesControl ruleControl = _currentRuleCreater as NewRuleBasedOnCellValuesControl;
            if (ruleControl != null)
            {
                ruleControl._window = _window;
            }
        }

        void IDialogControl.OnClosing()
        {
        }

        public void OnShown()
        {
        }

        private void NewFormattingRuleControl_loaded(object sender, RoutedEventArgs e)
        {
            // Together with ListBoxRuleCategories_GotKeyboardFocus, this moves initial focus onto
            // a category item.
            this.listBoxRuleCategories.Focus();
        }
    }
}
