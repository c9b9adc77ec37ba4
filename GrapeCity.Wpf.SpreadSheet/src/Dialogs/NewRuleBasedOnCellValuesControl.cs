/*
 * Hosts one of four format-style editors, chosen from a combo box, and hands rule creation to
 * whichever editor is showing. The entries are a two-color scale, a three-color scale, a data bar
 * and an icon set. SelectionChanged is wired before the first SelectedIndex is set, so that first
 * selection already builds and shows an editor. On each change, switching between the two
 * color-scale entries reuses the current color-scale editor and only flips its three-color flag.
 * Data bar and icon set editors are built anew every time. An existing rule preselects its
 * matching entry and is passed to new editors of its own type; editors of other types get null.
 */
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.UI;
using ConditionalFormatting = GrapeCity.Wpf.SpreadSheet.UI.ResourceManagers.ConditionalFormatting;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    internal partial class NewRuleBasedOnCellValuesControl : BaseRuleControl, IRuleControl
    {
        /// <summary>
        /// The editor currently shown. CreateRule forwards to it, so a selection must have set it
        /// before a rule is created.
        /// </summary>
        private IRuleControl _currentRuleCreater;

        /// <summary>
        /// When set, each newly shown editor has formula-control events attached through this
        /// window; while null, that step is skipped.
        /// </summary>
        internal ModelessWindow _window;

        public NewRuleBasedOnCellValuesControl(BelnoRex spreadSheet, ICfRuleData rule,
            Reference[] references, int formatStyleIndex = 0) : base(spreadSheet, rule, references)
        {
            this.InitializeComponent();
            this.InitResource();
            this.InitFormatStylesCombo(formatStyleIndex);
        }

        private void InitResource()
        {
            this.cellsRuleLb.Content = ConditionalFormatting.GetString("NewRuleBaseCellValue_Description");
            this.formatStlye.Content = ConditionalFormatting.GetString("NewRuleBaseCellValue_FormatStyle");
        }

        public NewRuleBasedOnCellValuesControl() : this(null /*spreadSheet*/, null /*rule*/, null /*references*/, 0)
        {
        }

        public double GridColumnWidth
        {
            get { return this.grid1.ColumnDefinitions[0].ActualWidth; }
            set
            {
                // Zero means auto sizing: a default GridLength has unit type Auto, whereas new
                // GridLength(0) would give a zero-pixel column.
                if ((value == 0.0))
                {
                    this.grid1.ColumnDefinitions[0].Width = new GridLength();
                    return;
                }
                this.grid1.ColumnDefinitions[0].Width = new GridLength(value);
            }
        }

        private void InitFormatStylesCombo(int formatStyleIndex)
        {
            this.comboFormatStyles.Items.Add(ConditionalFormatting.GetString("NewRuleBaseOnCellValue_ColorScale"));
            this.comboFormatStyles.Items.Add(ConditionalFormatting.GetString("NewRuleBaseOnCellValue_ColorScale1"));
            this.comboFormatStyles.Items.Add(ConditionalFormatting.GetString("NewRuleBaseOnCellValue_DataBar"));
            this.comboFormatStyles.Items.Add(ConditionalFormatting.GetString("NewRuleBaseOnCellValue_IconSets"));
            // Subscribing before SelectedIndex is assigned means the assignment below raises
            // SelectionChanged and loads the first editor.
            this.comboFormatStyles.SelectionChanged += this.ComboFormatStyles_SelectionChanged;
            if ((this._rule != null))
            {
                this.comboFormatStyles.SelectedIndex = this.GetIndexFromRuleType();
                return;
            }
            this.comboFormatStyles.SelectedIndex = formatStyleIndex;
        }

        private void ComboFormatStyles_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var userControl = this.GetCurrentStyleEditingControl();
            // When the same color-scale instance comes back with only its flag changed, the
            // content and the attached events stay as they are.
            if ((userControl == this._currentRuleCreater))
            {
                return;
            }
            this.formatStyleEditingControl.Content = userControl;
            this._currentRuleCreater = userControl as IRuleControl;
            if ((this._window == null))
            {
                return;
            }
            this._window.AttachFormulaControlEvents(userControl);
        }

        /// <summary>
        /// Maps a rule to a combo index: two-color scale 0, three-color scale 1, data bar 2, icon
        /// set 3. Any other rule type falls back to 0.
        /// </summary>
        private int GetIndexFromRuleType()
        {
            var colorRule = this._rule as ColorScaleCfRuleData;
            if ((colorRule != null))
            {
                if (colorRule.IsThreeColor)
                {
                    return 1;
                }
                return 0;
            }
            if ((this._rule is DatabarCfRuleData))
            {
                return 2;
            }
            if ((this._rule is IconSetCfRuleData))
            {
                return 3;
            }
            return 0;
        }

        private UserControl GetCurrentStyleEditingControl()
        {
            int index = this.comboFormatStyles.SelectedIndex;
            // Resets the first column to auto before each switch.
            this.GridColumnWidth = 0;
            if ((index == 0))
            {
                var userControl = this._currentRuleCreater as NewColorScaleRuleControl;
                if ((userControl != null))
                {
                    userControl.IsThreeColor = false;
                    return userControl;
                }
                // The existing rule reaches the new editor only if it is a color scale; otherwise
                // the editor gets null.
                return new NewColorScaleRuleControl(this._spreadSheet, this._rule as ColorScaleCfRuleData,
                    false, this._references);
            }
            if ((index == 1))
            {
                var userControl = this._currentRuleCreater as NewColorScaleRuleControl;
                if ((userControl != null))
                {
                    userControl.IsThreeColor = true;
                    return userControl;
                }
                return new NewColorScaleRuleControl(this._spreadSheet, this._rule as ColorScaleCfRuleData,
                    true, this._references);
            }
            if ((index == 2))
            {
                var userControl = new NewDataBarRuleControl(this._spreadSheet, this._rule as DatabarCfRuleData,
                    this._references);
                // The new editor gets a back-reference to this host. Because these editors are
                // rebuilt on every switch, leaving and returning to this entry discards edits made
                // in the earlier instance.
                userControl.control = this;
                return userControl;
            }
            if ((index == 3))
            {
                var userControl =
                    new NewIconSetRuleControl(this._spreadSheet, this._rule as IconSetCfRuleData, this._references);
                userControl.control = this;
                return userControl;
            }
            // A selection of -1 yields null, which empties the content and clears the current
            // editor.
            return null;
        }

        bool IRuleControl.CreateRule(out ICfRuleData rule, bool showMessageValid)
        {
            // Validation and creation are done entirely by the displayed editor; this control adds
            // no checks of its own.
            return this._currentRuleCreater.CreateRule(out rule, showMessageValid);
        }

        /// <summary>
        /// When focus lands on the control itself, it is moved to the style combo so that keyboard
        /// input starts at the first field.
        /// </summary>
        private void UserControl_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if ((e.NewFocus != this))
            {
                return;
            }
            this.comboFormatStyles.Focus();
            e.Handled = true;
        }
    }
}
