
/*
 * Sealed conditional formatting rule that adds nothing to the shared rule base.
 */
namespace ReportDesign
{
    sealed class CellValueRule : FormattingRuleBase
    {
        public CellValueRule()
            : base()
        {

        }
    }
}
