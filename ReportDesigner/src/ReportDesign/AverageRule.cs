/*
 * Conditional formatting rule that carries an untyped comparison operator on top of the shared
 * rule base.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;

namespace ReportDesign
{
    class AverageRule : FormattingRuleBase
    {
        public AverageRule()
            : base()
        {

        }

        internal object Operator { get; set; }
    }
}
