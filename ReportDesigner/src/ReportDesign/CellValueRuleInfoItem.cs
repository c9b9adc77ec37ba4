/*
 * Wraps a CellValueRule for the rules list and exposes it through a typed private accessor; its
 * rule description is always an empty string.
 */
using System.Windows;

namespace ReportDesign
{
    class CellValueRuleInfoItem : ConditionalFormatInfoItem
    {
        public CellValueRuleInfoItem(CellValueRule rule)
            : base(rule)
        {

        }

        private CellValueRule CellValueRule
        {
            get
            {
                return this.Rule as CellValueRule;
            }
        }

        protected override string GetRuleDescription()
        {
            return string.Empty;
        }


    }
}
