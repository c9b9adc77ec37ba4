/*
 * Provides the WPF panel for editing an icon-set conditional formatting rule: the user picks an
 * icon set, then edits one threshold row per icon. Each combo selection rebuilds
 * `_iconValueControls`, one `IconValueControl` per sub-item, and fills their icons. Edits in a row
 * push bounds into the row before it, and changing an icon switches the combo to Custom.
 * `ValidateValueInternal` checks each row and that numeric thresholds never decrease, and
 * `ExecuteInternal` copies the rows into a new `IconSetCfRuleData`. `CFIconConverter` turns items
 * or icons into images through the `SharedObjects` that `InitIconTypesCombo` assigns.
 */
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.UI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    /// <summary>
    /// Provides UI for creating new rule for iconset.
    /// </summary>
    internal partial class NewIconSetRuleControl : BaseEditRuleControl
    {
        /// <summary>
        /// Holds the requested reversal; `ReverseIconOrder` reports it only while a non-Custom icon
        /// set is selected.
        /// </summary>
        private bool _reverse;

        /// <summary>
        /// Shares the first column width with another panel in `NewIconSetRuleControl_Loaded`, so
        /// whichever grid is wider sets the width for both.
        /// </summary>
        internal NewRuleBasedOnCellValuesControl control;

        /// <summary>
        /// Initializes a new instance of the <see cref="NewIconSetRuleControl"/> class.
        /// </summary>
        public NewIconSetRuleControl()
            : this(null, null, null)
        {
        }

        /// <summary>
        /// One control per icon of the selected set, where index 0 is the first sub-item and is
        /// shown in the bottom row; it is cleared and refilled on every combo selection change.
        /// </summary>
        private List<IconValueControl> _iconValueControls = new List<IconValueControl>();

        /// <summary>
        /// Initializes a new instance of the <see cref="NewIconSetRuleControl"/> class.
        /// </summary>
        public NewIconSetRuleControl(BelnoRex spreadSheet, IconSetCfRuleData iconSetRule, Reference[] references)
            : base(spreadSheet, iconSetRule, references)
        {
            // Registered before `InitializeComponent` so that markup loaded by it can resolve this
            // key.
            this.Resources.Add("sharedObjects", spreadSheet.SharedObjects);
            this.InitializeComponent();
            this.InitResource();
            // The combo's selection handler is attached here, before `InitUIValues` sets
            // `SelectedValue`, so setting the value builds the threshold rows.
            this.InitIconTypesCombo();

            // The reverse flag is stored before `InitUIValues` selects a type, so the selection
            // handler it triggers already lays the icons out in reversed order.
            if (iconSetRule != null)
            {
                this.ShowIconOnly = iconSetRule._showIconOnly;
                this.ReverseIconOrder = iconSetRule._reverseIconOrder;
            }

            Loaded += new RoutedEventHandler(NewIconSetRuleControl_Loaded);


            this.InitUIValues();
        }

        /// <summary>
        /// When this column is narrower it is widened to the shared width, otherwise its width
        /// becomes the shared one; e.g. 80 against a shared 120 makes it 120, and 150 against 120
        /// stores 150.
        /// </summary>
        private void NewIconSetRuleControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.grid1.ColumnDefinitions[0].ActualWidth < control.GridColumnWidth)
            {
                this.grid1.ColumnDefinitions[0].Width = new GridLength(this.control.GridColumnWidth);
            }
            else
            {
                this.control.GridColumnWidth = this.grid1.ColumnDefinitions[0].ActualWidth;
            }
        }

        private void InitResource()
        {
            this.newIconLb.Content = ResourceManagers.ConditionalFormatting.GetString("NewIconSetRule_IconStyle");
            this.showIconOnlyChx.Content = ResourceManagers.ConditionalFormatting.GetString("NewIconSetRule_ShowIconOnly");
            this.reverseIconOrder.Content = ResourceManagers.ConditionalFormatting.GetString("NewIconSetRule_ReverseIconOrder");
            this.displayLb.Text = ResourceManagers.ConditionalFormatting.GetString("NewIconSetRule_DisplayEachIconAccordingToTheseRules");
        }

        private void InitUIValues()
        {
            IconSetCfRuleData iconSetRule = this._ruleData as IconSetCfRuleData;
            if (iconSetRule != null)
            {
                // A built-in set is selected directly; a Custom rule selects the generic three,
                // four or five icon entry by its icon count, and any other count leaves the
                // selection unchanged.
                if (iconSetRule._iconType != IconSetType.Custom)
                {
                    comboIconTypes.SelectedValue = iconSetRule._iconType;
                }
                else
                {
                    int iconCount = iconSetRule._icons.Length;
                    if (iconCount == 3)
                    {
                        comboIconTypes.SelectedValue = IconSetType.ThreeIconSet;                        
                    }
                    else if (iconCount == 4)
                    {
                        comboIconTypes.SelectedValue = IconSetType.FourIconSet;
                    }
                    else if (iconCount == 5)
                    {
                        comboIconTypes.SelectedValue = IconSetType.FiveIconSet;
                    }
                }
                showIconOnlyChx.IsChecked = iconSetRule._showIconOnly;
                // Saved thresholds are applied only when their count matches the rows the
                // selection built; on a mismatch the rows keep their defaults.
                if (iconSetRule._values.Length == _iconValueControls.Count)
                {
                    bool isCustom = iconSetRule._iconType == IconSetType.Custom;
                    for (int iconIndex = 0; iconIndex < iconSetRule._values.Length; iconIndex++)
                    {
                        IconValueControl control = _iconValueControls[iconIndex];
                        // The stored flag is the inverse of the control's "greater than or equal"
                        // flag, and `ExecuteInternal` reads it back through the control's item.
                        control.IsGreaterThanOrEqualToMin = !iconSetRule._isGreaterThans[iconIndex];
                        control.IconValueType = iconSetRule._valueTypes[iconIndex];
                        control.MinValue = iconSetRule._values[iconIndex];
                        if (isCustom)
                        {
                            // Saved icons are restored only for Custom rules; built-in sets keep
                            // the icons the selection handler already filled in.
                            control.SelectedIcon = iconSetRule._icons[iconIndex];
                        }
                    }
                }
            }
            else
            {
                // A new rule starts with the three traffic lights set, which also builds three
                // rows through the selection handler.
                this.comboIconTypes.SelectedValue = IconSetType.ThreeTrafficLights1;
            }
        }

        private void InitIconTypesCombo()
        {
            this.comboIconTypes.Items.Clear();
            // `SelectedValuePath` makes `SelectedValue` match on each item's `IconSetType`, which
            // is how `InitUIValues` selects by enum.
            this.comboIconTypes.ItemsSource = BuiltInIconSetManager.Instance.BuiltInIconSetItems.Values;
            this.comboIconTypes.SelectedValuePath = "IconSetType";
            this.comboIconTypes.SelectionChanged += new SelectionChangedEventHandler(ComboIconTypes_SelectionChanged);
            ((CFIconConverter)Resources["RFF_CFIconConverter"]).SharedObject = this._spreadSheet.SharedObjects;
        }

        /// <summary>
        /// Discards every existing row and builds fresh ones, so any edits in the old rows are
        /// lost.
        /// </summary>
        private void ComboIconTypes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            IconSetConditionalFormattingItem iconItem = this.comboIconTypes.SelectedItem as IconSetConditionalFormattingItem;
            
            _iconValueControls.Clear();
            gridIconValueContros.Children.Clear();
            int subItemCount = iconItem.SubItems.Count;
            this.comboIconTypes.Tag = null;
            for (int i = 0; i < subItemCount; i++)
            {
                IconSetConditionalFormattingItem icon = null;                
                icon = iconItem.SubItems[i];
                // The final flag marks the last sub-item's control.
                IconValueControl control = new IconValueControl(this._spreadSheet, icon, subItemCount, this._referens, (i == (subItemCount - 1)));
                control.Margin = new Thickness(2);
                _iconValueControls.Add(control);
                // Inserted at the front and placed in row `count - i - 1`, so with three items i=0
                // lands in row 2 (bottom) and i=2 in row 0 (top).
                this.gridIconValueContros.Children.Insert(0, control);
                Grid.SetRow(control, subItemCount - i - 1);
                control.PropertyChanged += new PropertyChangedEventHandler(IconValueControl_PropertyChanged);
                this.comboIconTypes.ItemTemplate = (DataTemplate)Resources["galleryColorScaleFormattingIconSetItemTemplate"];
            }

            // Cloned so that reversing does not reorder the icon array held by the built-in item.
            CfIcon[] tmpIcons = (CfIcon[])iconItem.Icons.Clone();
            if (ReverseIconOrder)
            {
                System.Array.Reverse(tmpIcons);
            }
            FillCfIcon(tmpIcons);
        }

        private void IconValueControl_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A threshold change in row i becomes the upper bound of row i-1; the first row has no
            // previous row to update.
            if (e.PropertyName == "MinValue" || e.PropertyName == "IsGreaterThanOrEqualToMin")
            {
                IconValueControl newControl = sender as IconValueControl;
                int index = _iconValueControls.IndexOf(newControl);
                int previousIndex = index - 1;
                if (previousIndex >= 0)
                {
                    IconValueControl control = _iconValueControls[previousIndex];

                    control.IsPreviousFormulaConditon = newControl.IsFormulaCondition;
                    control.SetMaxValue(newControl.MinValue, newControl.MinValueType, !newControl.IsGreaterThanOrEqualToMin);
                }
            }
            else if (e.PropertyName == "IconChanged")
            {
                // The handler is detached so that switching the combo to Custom does not rebuild
                // the rows and discard the icon just chosen.
                this.comboIconTypes.SelectionChanged -= ComboIconTypes_SelectionChanged;
                this.comboIconTypes.ItemTemplate = null;
                this.comboIconTypes.ItemTemplateSelector = (DataTemplateSelector)Resources["RFF_template1"];
                // The selected index is cleared before Custom is set, and the template selector
                // replaces the gallery template for the custom display.
                this.comboIconTypes.ClearValue(Selector.SelectedIndexProperty);
                this.comboIconTypes.SelectedValue = IconSetType.Custom;
                this.comboIconTypes.SelectionChanged += ComboIconTypes_SelectionChanged;
            }
        }


        /// <summary>
        /// Rows from index 1 onward are validated individually; row 0 is not checked here. Then
        /// thresholds that parse to numbers must not decrease from one row to the next.
        /// </summary>
        protected internal override bool ValidateValueInternal(bool showMessageValid)
        {
            Worksheet activeSheet = this._spreadSheet.ActiveSheet;
            int top, left;
            ArrayHelper.FindTopLeft(this._referens, out top, out left);
            int count = _iconValueControls.Count;
            for (int i = 1; i < count; i++)
            {
                if (!_iconValueControls[i].IsValid(top, left, showMessageValid))
                {
                    return false;
                }
            }

            try
            {
                // A value stays Undefined and its type is treated as Formula when its type is
                // Formula or its text starts with "="; such values take no part in the order
                // comparison.
                CfValue prevalue = CfValue.Undefined;
                CfValueType prevalueType = _iconValueControls[1].MinValueType;
                string curValue = _iconValueControls[1].MinValue;
                if (prevalueType != CfValueType.Formula && !curValue.Trim().StartsWith("="))
                {
                    prevalue = ConditionalFormatting.GetCfValue(activeSheet, top, left, _iconValueControls[1].MinValue, GrapeCity.Spreadsheet.UI.ParseInputMode.ExternalFunction, _iconValueControls[1].MinValueType);
                }
                else
                {
                    prevalueType = CfValueType.Formula;
                }
                // For example, thresholds 33 then 20 give 20 < 33, which throws; the catch shows
                // the message when asked and returns false.
                for (int i = 2; i < count; i++)
                {
                    CfValueType curValueType = _iconValueControls[i].MinValueType;
                    curValue = _iconValueControls[i].MinValue;
                    CfValue curCfValue = CfValue.Undefined;
                    if (curValueType != CfValueType.Formula && !curValue.Trim().StartsWith("="))
                    {
                        curCfValue = ConditionalFormatting.GetCfValue(activeSheet, top, left, curValue, GrapeCity.Spreadsheet.UI.ParseInputMode.ExternalFunction, _iconValueControls[i].MinValueType);
                    }
                    else
                    {
                        curValueType = CfValueType.Formula;
                    }
                    if (prevalueType != CfValueType.Formula && curValueType != CfValueType.Formula)
                    {
                        if (prevalue.ValueType != CfValueType.Undefined
                            && prevalue.ValueType != CfValueType.Formula
                            && prevalue.Value != null
                            && prevalue.Value.ValueType == GrapeCity.CalcEngine.PrimitiveValueType.Number
                            && curCfValue.ValueType != CfValueType.Formula
                            && curCfValue.Value != null
                            && curCfValue.Value.ValueType == GrapeCity.CalcEngine.PrimitiveValueType.Number
                            && curCfValue.Value.GetNumber(null, true) < prevalue.Value.GetNumber(null, true))
                        {
                            throw new ArgumentException(ResourceManagers.ConditionalFormatting.GetString("IconSetConditionalFormattingRule.OrderValueExeption"));
                        }
                    }
                    // A formula still becomes the previous value, so the pair after it is not
                    // compared: 10, =A1, 5 passes.
                    prevalueType = curValueType;
                    prevalue = curCfValue;
                }
            }
            catch (Exception e)
            {
                if (showMessageValid)
                {
                    MessageBox.Show(e.Message.ToString(), BaseRuleFormatControl.DESIGNER_CAPTION, MessageBoxButton.OK, MessageBoxImage.Error);
                }
                return false;
            }
            return true;
        }

        private IconSetType IconSetType
        {
            get
            {
                return (this.comboIconTypes.SelectedItem as IconSetConditionalFormattingItem).IconSetType;
            }
        }

        /// <summary>
        /// Fills the rule arrays in row order, where index 0 is the first sub-item, and each value
        /// is corrected against the active sheet and referenced ranges.
        /// </summary>
        internal override void ExecuteInternal(out ICfRuleData rule)
        {
            IconSetType iconSetType = this.IconSetType;
            int subItemCount = _iconValueControls.Count;
            IconSetCfRuleData newRule = new IconSetCfRuleData(iconSetType, this.ShowIconOnly, this.ReverseIconOrder);
            newRule._values = new string[subItemCount];
            newRule._valueTypes = new CfValueType[subItemCount];
            newRule._isGreaterThans = new bool[subItemCount];
            newRule._icons = new CfIcon[subItemCount];
            for (int i = 0; i < subItemCount; i++)
            {
                IconValueControl subItem = _iconValueControls[i];
                IconItem item = subItem.Item;
                newRule._values[i] = CfRuleData.CorrectValue(this._spreadSheet.ActiveSheet, this._referens, item._value, item._valueType);
                newRule._valueTypes[i]= item._valueType;
                newRule._icons[i] = item._icon;
                newRule._isGreaterThans[i] = item._isGreaterThan;
            }
            rule = newRule;
        }

        /// <returns>Вернет <b>true</b> если ввод корректен</returns>
        public bool ValidateRule()
        {
            return true;
        }

        private bool ShowIconOnly
        {
            get
            {
                // An indeterminate checkbox counts as unchecked.
                if (this.showIconOnlyChx.IsChecked == null)
                {
                    return false;
                }
                return (bool)this.showIconOnlyChx.IsChecked;
            }
            set
            {
                this.showIconOnlyChx.IsChecked = value;
            }
        }

        private bool ReverseIconOrder
        {
            get
            {
                // A Custom selection never reports reversed, so the saved rule stores false and
                // the selection handler does not reverse.
                if (!this._reverse)
                {
                    return false;
                }
                return this.IconSetType != IconSetType.Custom;
            }
            set
            {
                this._reverse = value;
            }
        }

        private void ReverseIconOrderChx_Click(object sender, RoutedEventArgs e)
        {
            // The current row icons are read and reversed, e.g. [A, B, C] becomes [C, B, A],
            // whatever the flag's new value.
            this.ReverseIconOrder = !this.ReverseIconOrder;
            CfIcon[] icons = new CfIcon[_iconValueControls.Count];
            for (int i = 0; i < _iconValueControls.Count; i++)
            {
                icons[i] = _iconValueControls[i].SelectedIcon;
            }
            System.Array.Reverse(icons);
            FillCfIcon(icons);
        }

        /// <summary>
        /// Applies `icons[i]` to row i, so the array must have at least as many entries as there
        /// are rows.
        /// </summary>
        private void FillCfIcon(CfIcon[] icons)
        {
            for (int i = 0; i < this._iconValueControls.Count; i++)
            {
                this._iconValueControls[i].ChangeComboMinCfIcon(icons[i]);
            }
        }

    }

    /// <summary>
    /// Produces an image source for an icon-set item's own icon or for a bare `CfIcon`; anything
    /// else yields null.
    /// </summary>
    internal class CFIconConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Size value passed to `GetCfIconImageSource` for each image.
        /// </summary>
        int itemHeigth = 16;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            SharedObjects sharedObject = this.SharedObject;
            if (value is IconSetConditionalFormattingItem)
            {
                IconSetConditionalFormattingItem item = value as IconSetConditionalFormattingItem;
                // `NoIcon`, or a missing `SharedObject`, leads to a null result.
                if (item.Icon != CfIcon.NoIcon)
                {
                    CfIcon gcIcon = item.Icon;
                    if (sharedObject != null)
                    {
                        return sharedObject.GetCfIconImageSource(itemHeigth, ref gcIcon);
                    }
                }
            }
            else if (value is CfIcon)
            {
                CfIcon gcIcon = (CfIcon)value;
                if (gcIcon != CfIcon.NoIcon && sharedObject != null)
                {
                    return sharedObject.GetCfIconImageSource(itemHeigth, ref gcIcon);
                }
            }
            return null;
        }

        public int ItemHeigth
        {
            get
            {
                return this.itemHeigth;
            }
            set
            {
                this.itemHeigth = value;
            }
        }

        /// <summary>
        /// Assigned in `InitIconTypesCombo` from the spreadsheet; while it is null, `Convert`
        /// returns null.
        /// </summary>
        internal SharedObjects SharedObject
        {
            get;
            set;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only one-way conversion is supported.
            throw new NotImplementedException();
        }
    }
}
