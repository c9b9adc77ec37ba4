/*
 * Pairs a rule category with its display text; the category list uses Category as the selected
 * value.
 */
namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    internal class RulesCategoryItem
    {
        public RulesCategoryItem(FormattingRuleCategory category, string text)
        {
            this.Category = category;
            this.Text = text;
        }

        public FormattingRuleCategory Category { get; set; }
        public string Text { get; set; }
    }
}
