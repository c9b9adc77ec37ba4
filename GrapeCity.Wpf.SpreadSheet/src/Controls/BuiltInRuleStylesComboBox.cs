/*
 * A read-only combo box for choosing a conditional-format style. It holds localized names of
 * preset fill, text and border styles followed by a custom-format entry, and keeps that last label
 * separately.
 */
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace GrapeCity.Wpf.SpreadSheet.Controls
{
    class BuiltInRuleStylesComboBox : ComboBox
    {
        /// <summary>
        /// Holds the same localized text as the last item added, so a selected item can be compared
        /// against it to detect the custom-format choice.
        /// </summary>
        string customFormat;
        public BuiltInRuleStylesComboBox()
        {
            this.IsEditable = false;
            this.SelectedIndex = 0;
        }

        /// <summary>
        /// Adds seven entries in a fixed order: three fill-with-text presets, a fill-only, a
        /// text-only and a border-only preset, then the custom-format entry at index 6. Any code
        /// that maps a selected index to a style depends on this order.
        /// </summary>
        void InitBuiltInStyles()
        {
            this.Items.Add(UI.ResourceManagers.ConditionalFormatting.GetString("ConditionalFormat_LightRedFill_DarkRedText"));
            this.Items.Add(UI.ResourceManagers.ConditionalFormatting.GetString("ConditionalFormat_YellowFill_DrakYellowText"));
            this.Items.Add(UI.ResourceManagers.ConditionalFormatting.GetString("ConditionalFormat_GreenFill_DarkGreenText"));
            this.Items.Add(UI.ResourceManagers.ConditionalFormatting.GetString("ConditionalFormat_LightRedFill"));
            this.Items.Add(UI.ResourceManagers.ConditionalFormatting.GetString("ConditionalFormat_RedText"));
            this.Items.Add(UI.ResourceManagers.ConditionalFormatting.GetString("ConditionalFormat_RedBorder"));
            this.Items.Add(UI.ResourceManagers.ConditionalFormatting.GetString("ConditionalFormat_CustomFormat"));
            customFormat = UI.ResourceManagers.ConditionalFormatting.GetString("ConditionalFormat_CustomFormat");
        }
    }
}
