/*
 * Chooses the preview template for a conditional formatting row by the type of its rule, looking
 * each template up as a resource from the container. Items that are not ConditionalFormatInfoItem,
 * or whose rule matches none of the listed types, get the cell styles template.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    internal class PreviewColumnCellTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(Object item, DependencyObject container)
        {
            // The lookups below assume the container is a ContentPresenter; otherwise element is
            // null.
            var element = container as ContentPresenter;
            var conditionItem = item as ConditionalFormatInfoItem;
            if (conditionItem != null)
            {
                var ruleData = conditionItem.Rule as ICfRuleData;
                // The type tests run in order, and the first match wins.
                if (ruleData is ColorScaleCfRuleData)
                {
                    return element.FindResource("colorScalePreviewDateTemplate") as DataTemplate;
                }
                else if (ruleData is CfRuleData)
                {
                    return element.FindResource("cellStylesPreviewDateTemplate") as DataTemplate;
                }
                else if (ruleData is DatabarCfRuleData)
                {
                    return element.FindResource("dataBarPreviewDataTemplate") as DataTemplate;
                }
                else if (ruleData is IconSetCfRuleData)
                {
                    return element.FindResource("iconSetRulePreviewDataTemplate") as DataTemplate;
                }
            }
            return element.FindResource("cellStylesPreviewDateTemplate") as DataTemplate;
        }
    }
}
