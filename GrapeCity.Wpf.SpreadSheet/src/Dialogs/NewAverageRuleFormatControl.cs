/*
 * Provides the editing panel for an average-based conditional format rule, where the user picks
 * one of ten conditions relative to the range average from a combo box. The constructor builds the
 * UI, loads localized labels, fills the combo and preselects the entry matching an existing rule,
 * or Above when none is given. When the rule is created, the selected condition is split back into
 * an AboveBelow kind and a standard-deviation count. The enum values are chosen so that this split
 * can be done by integer division.
 */
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.UI;
using static GrapeCity.Wpf.SpreadSheet.UI.ResourceManagers;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    /// <summary>
    /// A UserControl containing the properties to create a new average rule.
    /// </summary>
    internal partial class NewAverageRuleFormatControl : BaseRuleControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NewAverageRuleFormatControl"/> class.
        /// </summary>
        public NewAverageRuleFormatControl() : this(null, null, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NewAverageRuleFormatControl"/> class.
        /// </summary>
        public NewAverageRuleFormatControl(BelnoRex spreadSheet, AverageRuleData rule, Reference[] references) : base(spreadSheet, rule, references)
        {
            // InitializeComponent must run first because it creates the named controls that the
            // next two calls fill in.
            InitializeComponent();
            InitResource();
            InitAverageConditionTypesCombo();
        }

        private void InitResource()
        {
            this.formatLb.Content = ConditionalFormatting.GetString("NewAverageRule_FormatValuesThatAre");
            this.formatTb.Text = ConditionalFormatting.GetString("NewAverageRule_TheAverageForTheSelectedRange");
            // A localized value of "0" selects left-to-right layout for the condition panel, and
            // any other value, including a missing one, selects right-to-left.
            this.panelConditionTypes.FlowDirection = ConditionalFormatting.GetString($"{nameof(NewAverageRuleFormatControl)}.LeftToRight") == "0"
                ? FlowDirection.LeftToRight
                : FlowDirection.RightToLeft;
        }

        /// <summary>
        /// Items are added before a value is selected because SelectedValue can only match an item
        /// that is already in the list.
        /// </summary>
        private void InitAverageConditionTypesCombo()
        {
            comboAverageConditionTypes.Items.Add(new CellAverageRuleItem(ConditionalFormatting.GetString("NewAverageRule_Above"), AverageConditionType.Above));
            comboAverageConditionTypes.Items.Add(new CellAverageRuleItem(ConditionalFormatting.GetString("NewAverageRule_Below"), AverageConditionType.Below));
            comboAverageConditionTypes.Items.Add(new CellAverageRuleItem(ConditionalFormatting.GetString("NewAverageRule_EqualOrAbove"), AverageConditionType.EqualOrAbove));
            comboAverageConditionTypes.Items.Add(new CellAverageRuleItem(ConditionalFormatting.GetString("NewAverageRule_EqualOrBelow"), AverageConditionType.EqualOrBelow));
            comboAverageConditionTypes.Items.Add(new CellAverageRuleItem(ConditionalFormatting.GetString("NewAverageRule_StdDevAbove1"), AverageConditionType.Above1StdDev));
            comboAverageConditionTypes.Items.Add(new CellAverageRuleItem(ConditionalFormatting.GetString("NewAverageRule_StdDevBelow"), AverageConditionType.Below1StdDev));
            comboAverageConditionTypes.Items.Add(new CellAverageRuleItem(ConditionalFormatting.GetString("NewAverageRule_StdDevAbove"), AverageConditionType.Above2StdDev));
            comboAverageConditionTypes.Items.Add(new CellAverageRuleItem(ConditionalFormatting.GetString("NewAverageRule_StdDevBelow1"), AverageConditionType.Below2StdDev));
            comboAverageConditionTypes.Items.Add(new CellAverageRuleItem(ConditionalFormatting.GetString("NewAverageRule_StdDevAbove2"), AverageConditionType.Above3StdDev));
            comboAverageConditionTypes.Items.Add(new CellAverageRuleItem(ConditionalFormatting.GetString("NewAverageRule_StdDevBelow2"), AverageConditionType.Below3StdDev));

            // The combo shows each item's Text, and SelectedValue reads and writes the item's enum
            // value, so assigning an AverageConditionType selects the matching entry.
            comboAverageConditionTypes.DisplayMemberPath = nameof(CellAverageRuleItem.Text);
            comboAverageConditionTypes.SelectedValuePath = nameof(CellAverageRuleItem.AverageConditionType);

            // The parameterless constructor passes a null rule, which fails this type test and
            // falls back to Above.
            if (_rule is AverageRuleData averageRule)
                comboAverageConditionTypes.SelectedValue = Convert(averageRule._aboveBellow, averageRule._numberStdDev);
            else
                comboAverageConditionTypes.SelectedValue = AverageConditionType.Above;
        }

        /// <summary>
        /// Gets the compare type of the conditional format.
        /// </summary>
        public AverageConditionType Type => (AverageConditionType)comboAverageConditionTypes.SelectedValue;

        /// <summary>
        /// Splits a combo condition into the rule's AboveBelow kind and deviation count, and is the
        /// inverse of Convert for the ten listed conditions.
        /// </summary>
        private AboveBelow GetAboveBelow(AverageConditionType averageType, out int numStdev)
        {
            // The count stays zero for the four plain average comparisons.
            numStdev = 0;
            switch (averageType)
            {
                case AverageConditionType.Above:
                case AverageConditionType.Below:
                case AverageConditionType.EqualOrAbove:
                case AverageConditionType.EqualOrBelow:
                    // The cast keeps the numeric value, so these four conditions map
                    // number-for-number onto AboveBelow.
                    return (AboveBelow)(int)averageType;
                case AverageConditionType.Above1StdDev:
                case AverageConditionType.Above2StdDev:
                case AverageConditionType.Above3StdDev:
                    // For example, Above2StdDev is 8, so 8 / 4 gives 2, and Above3StdDev is 12, so
                    // 12 / 4 gives 3.
                    numStdev = ((int)averageType) / 4;
                    return AboveBelow.AboveStdDev;
                case AverageConditionType.Below1StdDev:
                case AverageConditionType.Below2StdDev:
                case AverageConditionType.Below3StdDev:
                    // For example, Below2StdDev is 10, so 10 / 5 gives 2, and Below3StdDev is 15,
                    // so 15 / 5 gives 3.
                    numStdev = ((int)averageType) / 5;
                    return AboveBelow.BelowStdDev;
                // Any other value yields the default AboveBelow with a count of zero.
                default: return default;
            }
        }

        private void UserControl_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // When focus lands on the control itself, it moves to the combo box so that keyboard
            // users start on the condition choice.
            if (e.NewFocus == this)
            {
                this.comboAverageConditionTypes.Focus();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Maps a stored rule back to a combo condition so the existing rule can be preselected.
        /// </summary>
        private AverageConditionType Convert(AboveBelow aboveBellow, int numStdev)
        {
            if (aboveBellow == AboveBelow.AboveStdDev)
            {
                switch (numStdev)
                {
                    case 2: return AverageConditionType.Above2StdDev;
                    case 3: return AverageConditionType.Above3StdDev;
                    // Deviation counts other than 2 or 3, including 0, fall back to the
                    // one-deviation entry.
                    default: return AverageConditionType.Above1StdDev;
                }
            }
            else if (aboveBellow == AboveBelow.BelowStdDev)
            {
                switch (numStdev)
                {
                    case 2: return AverageConditionType.Below2StdDev;
                    case 3: return AverageConditionType.Below3StdDev;
                    default: return AverageConditionType.Below1StdDev;
                }
            }
            else
            {
                // The remaining kinds are cast number-for-number, mirroring the cast in
                // GetAboveBelow.
                return (AverageConditionType)(int)aboveBellow;
            }
        }

        /// <summary>
        /// Builds a new rule from the current selection, so edits take effect only through the
        /// returned object and the rule passed in is not changed.
        /// </summary>
        internal override ICfRuleData CreateRuleInternal()
        {
            var type = GetAboveBelow(Type, out int numStdev);
            var rule = new AverageRuleData(type);
            rule._numberStdDev = numStdev;
            return rule;
        }


        /// <summary>
        /// The deviation members are multiples of 4 for above and 5 for below, so dividing by that
        /// base gives the deviation count.
        /// </summary>
        internal enum AverageConditionType
        {
            Above = 0,
            Below = 1,
            EqualOrAbove = 2,
            EqualOrBelow = 3,
            Above1StdDev = 4,
            Below1StdDev = 5,
            Above2StdDev = 8,
            Below2StdDev = 10,
            Above3StdDev = 12,
            Below3StdDev = 15,
        }

        /// <summary>
        /// Pairs a localized label with its condition for display in the combo box.
        /// </summary>
        private class CellAverageRuleItem
        {
            public CellAverageRuleItem(string text, AverageConditionType averageConditionType)
            {
                Text = text;
                AverageConditionType = averageConditionType;
            }

            public string Text { get; set; }

            public AverageConditionType AverageConditionType { get; set; }
        }

    }
}
