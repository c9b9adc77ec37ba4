namespace ReportDesign
{
    /// <summary>
    /// The base of the designer's conditional formatting rules.
    /// </summary>
    internal abstract class FormattingRuleBase
    {
        protected FormattingRuleBase()
        {
        }
    }

    /// <summary>
    /// A rule whose condition is a formula.
    /// </summary>
    internal class FormulaRule : FormattingRuleBase
    {
    }

    /// <summary>
    /// A rule that matches dates occurring in a period relative to today.
    /// </summary>
    internal class DateOccurringRule : FormattingRuleBase
    {
        public DateOccurringType Operator { get; set; }
    }

    /// <summary>
    /// A rule as the rules manager lists it, with the description its kind of rule gives.
    /// </summary>
    internal abstract class ConditionalFormatInfoItem
    {
        protected ConditionalFormatInfoItem(FormattingRuleBase rule)
        {
            Rule = rule;
        }

        public FormattingRuleBase Rule { get; }

        public string RuleDescription
        {
            get { return GetRuleDescription(); }
        }

        protected abstract string GetRuleDescription();
    }
}
