/*
 * Holds the shared state of a conditional-formatting rule editor, which is the spreadsheet, any
 * existing rule and the target references. It builds a rule in two steps, validate then create,
 * through two virtual hooks that subclasses override.
 */
using System.Windows;
using System.Windows.Controls;
using GrapeCity.Spreadsheet;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    internal class BaseRuleControl : UserControl, IRuleControl
    {
        internal ICfRuleData _rule = null;

        internal Reference[] _references = null;

        internal BelnoRex _spreadSheet;

        public BaseRuleControl()
        {
        }

        public BaseRuleControl(BelnoRex spread, ICfRuleData rule, Reference[] referenes) : this()
        {
            _rule = rule;
            _spreadSheet = spread;
            _references = referenes;
        }

        /// <summary>
        /// Returns true only when validation passes and the built rule is non-null. With the
        /// default hooks validation passes but no rule is built, so a plain instance yields false
        /// and a null rule.
        /// </summary>
        bool IRuleControl.CreateRule(out ICfRuleData rule, bool showMessageValid)
        {
            rule = null;
            if ((ValidateValueInternal(showMessageValid) != false))
            {
                rule = CreateRuleInternal();
                return (rule != null);
            }
            return false;
        }

        protected internal virtual bool ValidateValueInternal(bool showMessageValid)
        {
            return true;
        }

        internal virtual ICfRuleData CreateRuleInternal()
        {
            return null;
        }
    }
}
