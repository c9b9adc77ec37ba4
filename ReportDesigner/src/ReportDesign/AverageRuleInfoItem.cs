/*
 * Turns an AverageRule into a localized description for the rules list. The constructor hands the
 * rule to the base class. GetRuleDescription reads the rule's Operator back, matches it against
 * AverageConditionType values and returns the matching resource string.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;

namespace ReportDesign
{
    class AverageRuleInfoItem : ConditionalFormatInfoItem
    {
        public AverageRuleInfoItem(AverageRule rule)
            : base(rule)
        {

        }

        protected override string GetRuleDescription()
        {
            // This relies on Rule being an AverageRule, as the constructor supplies; for any other
            // rule the as cast gives null.
            object opObj = (this.Rule as AverageRule).Operator;
            // Operator is typed object, so a type test guards the unbox: null, or a value of any
            // other type, skips the switch and falls through to an empty string.
            if (opObj is AverageConditionType)
            {
                AverageConditionType op = (AverageConditionType)opObj;
                // Each of the ten recognized conditions maps to its own resource string: the four
                // plain average comparisons, and above or below one, two or three standard
                // deviations. For example, Above2StdDev returns the Above2StdDev description.
                switch (op)
                {
                    case AverageConditionType.Above:
                        return ReportDesign.Properties.Resources.Ribbon_Home_Styles_ConditionalFormatting_ManageRules_RuleDesc_AverageRule_Above;
                    case AverageConditionType.Below:
                        return ReportDesign.Properties.Resources.Ribbon_Home_Styles_ConditionalFormatting_ManageRules_RuleDesc_AverageRule_Below;
                    case AverageConditionType.EqualOrAbove:
                        return ReportDesign.Properties.Resources.Ribbon_Home_Styles_ConditionalFormatting_ManageRules_RuleDesc_AverageRule_EqualOrAbove;
                    case AverageConditionType.EqualOrBelow:
                        return ReportDesign.Properties.Resources.Ribbon_Home_Styles_ConditionalFormatting_ManageRules_RuleDesc_AverageRule_EqualOrBelow;
                    case AverageConditionType.Above1StdDev:
                        return ReportDesign.Properties.Resources.Ribbon_Home_Styles_ConditionalFormatting_ManageRules_RuleDesc_AverageRule_Above1StdDev;
                    case AverageConditionType.Below1StdDev:
                        return ReportDesign.Properties.Resources.Ribbon_Home_Styles_ConditionalFormatting_ManageRules_RuleDesc_AverageRule_Below1StdDev;
                    case AverageConditionType.Above2StdDev:
                        return ReportDesign.Properties.Resources.Ribbon_Home_Styles_ConditionalFormatting_ManageRules_RuleDesc_AverageRule_Above2StdDev;
                    case AverageConditionType.Below2StdDev:
                        return ReportDesign.Properties.Resources.Ribbon_Home_Styles_ConditionalFormatting_ManageRules_RuleDesc_AverageRule_Below2StdDev;
                    case AverageConditionType.Above3StdDev:
                        return ReportDesign.Properties.Resources.Ribbon_Home_Styles_ConditionalFormatting_ManageRules_RuleDesc_AverageRule_Above3StdDev;
                    case AverageConditionType.Below3StdDev:
                        return ReportDesign.Properties.Resources.Ribbon_Home_Styles_ConditionalFormatting_ManageRules_RuleDesc_AverageRule_Below3StdDev;
                }
            }
            // Reached for a missing or non-enum operator and for any enum value outside the ten
            // cases, so callers get an empty description rather than an exception.
            return string.Empty;
        }
    }
}
